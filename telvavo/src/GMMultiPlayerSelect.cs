/*
 * Runs a two-column join screen for local multiplayer. Each frame it polls every gamepad: a pad
 * other than the default one takes the first free player slot with A, any pad leaves its slot with
 * B, and Start opens level select once every slot is filled. The slots live in the shared
 * fgPlayers list, which the constructor resets. Draw renders a background, one box per slot cut
 * from a single sprite sheet, and join, leave or start hints beneath each slot.
 */
using System.Text;

namespace telvavo
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using velralix;

	public class GMMultiPlayerSelect : fgGameMode
	{
		Texture2D _bg;

		/// <summary>
		/// One sheet holds every box and marker; LoadContent cuts 448 × 320 box cells and two 48 ×
		/// 72 markers from it.
		/// </summary>
		Texture2D _select_items;

		fgDrawSprite _box_empty;

		fgDrawSprite _box_p1;

		fgDrawSprite _box_p2;

		fgDrawSprite _d1;

		fgDrawSprite _d2;

		public GMMultiPlayerSelect()
			: base()
		{
			fgPlayers.ResetDefault();
		}

		public override void LoadContent()
		{
			base.LoadContent();

			_bg = Content.Load<Texture2D>("dlg/menu_bg");

			_select_items = Content.Load<Texture2D>("img/multiplayerselect");
			int w = 448;
			int h = 320;
			// The empty box sits at the top left, the first-player box to its right, and the
			// second-player box below the empty one; the markers sit at y 320 beside them.
			_box_empty = new fgDrawSprite(_select_items, new Rectangle(0, 0, w, h));
			_box_p1 = new fgDrawSprite(_select_items, new Rectangle(w, 0, w, h));
			_box_p2 = new fgDrawSprite(_select_items, new Rectangle(0, h, w, h));

			_d1 = new fgDrawSprite(_select_items, new Rectangle(448, 320, 48, 72));
			_d2 = new fgDrawSprite(_select_items, new Rectangle(512, 320, 48, 72));
		}

		/// <summary>
		/// True only when every slot holds a pad index.
		/// </summary>
		public bool IsEveryoneReady
		{
			get
			{
				for (int i = 0; i < fgPlayers.NB_PLAYERS; ++i)
				{
					if (fgPlayers.PlayersList[i].PlayerIndex.HasValue == false)
					{
						return false;
					}
				}
				return true;
			}
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			for (PlayerIndex pi = PlayerIndex.One; pi <= PlayerIndex.Four; ++pi)
			{
				// The default pad cannot join with A; any other pad takes the first empty slot
				// found, but only if it is not already seated elsewhere.
				if (pi != fgGame.Get.DefaultPlayer && fgInput.Get.IsButtonPressed(pi, Buttons.A))
				{
					int nb_player_insert = -1;
					bool already_inside = false;
					for (int i = 0; i < fgPlayers.NB_PLAYERS; ++i)
					{
						if (fgPlayers.PlayersList[i].PlayerIndex == null && nb_player_insert == -1)
						{
							nb_player_insert = i;
							// Keep scanning after finding a free slot, so that a later slot
							// already holding this pad is still detected.
							continue;
						}

						if (fgPlayers.PlayersList[i].PlayerIndex == pi)
						{
							already_inside = true;
							break;
						}
					}
					if (already_inside == false && nb_player_insert != -1)
					{
						fgPlayers.PlayersList[nb_player_insert].PlayerIndex = pi;
					}
				}

				if (fgInput.Get.IsButtonPressed(pi, Buttons.B))
				{
					for (int i = 0; i < fgPlayers.NB_PLAYERS; ++i)
					{
						if (fgPlayers.PlayersList[i].PlayerIndex == pi)
						{
							// Leaving from slot 0 also returns to the main menu.
							if (i == 0)
							{
								fgGame.Get.SetGameModeId(Game1.GAME_MODE_MAINMENU);
							}
							fgPlayers.PlayersList[i].PlayerIndex = null;
							break;
						}
					}
				}

				// Any pad can press Start, including one that is not seated.
				if (fgInput.Get.IsButtonPressed(pi, Buttons.Start) && IsEveryoneReady)
				{
					fgGame.Get.SetGameModeId(Game1.GAME_MODE_LEVEL_SELECT);
				}
			}
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);

			SpriteBatch sb = fgGame.Get.SpriteBatch;
			sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Resolution.GetTransformationMatrix());

			sb.Draw(_bg, Vector2.Zero, Color.White);

			for (int i = 0; i < fgPlayers.NB_PLAYERS; ++i)
			{
				// Slot 0 uses the first-player box and every later slot the second-player box,
				// replaced by the empty box when the slot has no pad.
				fgDrawSprite ds = i == 0 ? _box_p1 : _box_p2;
				if (fgPlayers.PlayersList[i].PlayerIndex == null)
				{
					ds = _box_empty;
				}
				// Boxes sit half a safe-area width apart, plus 32 pixels; e.g. safe area X 40 and
				// width 1200 place slot 0 at 72 and slot 1 at 672.
				Vector2 pos = new Vector2(fgGame.TitleSafeArea.X + (fgGame.TitleSafeArea.Width * i) / 2f + 32f, 150);
				ds.Draw(sb, pos);

				ds = i == 0 ? _d1 : _d2;
				ds.Draw(sb, pos + new Vector2(10, 10));
				
				Texture2D t = fgPlayers.PlayersList[i].GamerPicture;
				if (t != null)
				{
					sb.Draw(t, pos + new Vector2(369, 15), Color.White);
				}
			}

			sb.End();

			bool ready = IsEveryoneReady;

			Vector2 pos_add_y = new Vector2(0, 25);
			Vector2 joy_pos_shift = new Vector2(-20, 10);
			Vector2 shift_players = new Vector2(-100, 0);

			for (int i = 0; i < fgPlayers.NB_PLAYERS; ++i)
			{
				Vector2 pos = new Vector2(0, 250);

				if (i == 0)
				{
					// The hint columns are centered on the quarter and three-quarter points of the
					// safe area.
					pos.X = fgGame.TitleSafeArea.Width / 4f + fgGame.TitleSafeArea.X;
				}
				else
				{
					pos.X = (fgGame.TitleSafeArea.Width * 3) / 4f + fgGame.TitleSafeArea.X;
				}
				if (fgPlayers.PlayersList[i].PlayerIndex != null)
				{
					string name = fgPlayers.PlayersList[i].Name;

					fgDebug.Get.DrawText(pos, name, Color.White, TextAlignment.Center, fgInterface.Get.FontLarge);

					fgDebug.Get.DrawText(pos + pos_add_y * 3 + shift_players, fgGame.Get.GetString("LeaveGame"), Color.White, TextAlignment.Left, fgInterface.Get.FontSmall);
					// Button icons are drawn 20 pixels left of and 10 pixels below their text
					// line.
					fgInterface.Get.DrawButton(pos + joy_pos_shift + pos_add_y * 3 + shift_players, Buttons.B);

					if (ready)
					{
						fgDebug.Get.DrawText(pos + pos_add_y * 5 + shift_players, fgGame.Get.GetString("PressStartToPlay"), Color.White, TextAlignment.Left, fgInterface.Get.FontSmall);
						fgInterface.Get.DrawButton(pos + joy_pos_shift + pos_add_y * 5 + shift_players, Buttons.Start);
					}
				}
				else
				{
					fgDebug.Get.DrawText(pos + pos_add_y * 3 + shift_players, fgGame.Get.GetString("JoinGame"), Color.White, TextAlignment.Left, fgInterface.Get.FontSmall);
					fgInterface.Get.DrawButton(pos + joy_pos_shift + pos_add_y * 3 + shift_players, Buttons.A);
				}
			}

		}
	}
}
