/*
 * Drives the title screen through a sequence of states. It sets up the save system, fades in a
 * logo, then queues and streams all game content. Next it shows a pulsing press-start prompt until
 * the save finishes loading, and finally opens the main menu with its side dialogs and online
 * rankings. _SetState ends the old state and begins the new one, and _BeginState may itself chain
 * straight into another state. Update advances the timed and polled transitions, PostDraw renders
 * the logo, loading bar and prompt for the current state, and UICallback routes menu messages to
 * other game modes or dialogs. The content loader and the first-visit flag are static, so they
 * outlive a single menu instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace telvavo
{
	using velralix;

	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;

	public class GMMainMenu : fgGameMode
	{
		/// <summary>
		/// On a first visit the states run in declaration order, but NONE jumps directly to
		/// PRESS_START when the static loader already holds everything, skipping the logo and
		/// loading steps.
		/// </summary>
		private enum EStates
		{
			NONE,
			LOGO_RES_LOADING,
			LOGO,
			ALL_RES_LOADING,
			PRESS_START,
			MENU
		}

		/// <summary>
		/// Static so that only the first ranking request after launch is tagged GAMESTART; every
		/// later menu instance sends MAINMENU.
		/// </summary>
		static bool FirstTimeMainMenu = true;
		/// <summary>
		/// Static so that content loaded once is still reported as FullyLoaded when the menu is
		/// created again.
		/// </summary>
		static fgContentLoader _content_loader = null;

		static readonly Vector2[] LettersPos = new Vector2[]
		{
			new Vector2(120, 600),
			new Vector2(220, 500),
			new Vector2(320, 570),
			new Vector2(420, 590),
			new Vector2(520, 520),
			new Vector2(620, 600),
			new Vector2(720, 550)
		};

		fgMenuDialog _menus;
		fgMenuDialog _press_start;
		fgMenuDialog _credits;
		fgMenuDialog _enter_name;
		Rewards _rewards;
		Options _options;
		HowToPlay _htp;
		Buy _buy;
		Texture2D _logo;
		/// <summary>
		/// Seconds spent in the current state; it is zeroed in _BeginState and increased at the end
		/// of each Update, and it times the logo fade and the prompt pulse.
		/// </summary>
		float _time_in_cur_state;
		/// <summary>
		/// Stops the title song from being restarted every frame once it has begun playing.
		/// </summary>
		bool _song_started = false;
		/// <summary>
		/// Stays non-null after the first request, so rankings are asked for once per menu
		/// instance.
		/// </summary>
		RankingRequest _rankings_request = null;
		/// <summary>
		/// The logo fades in over this many seconds, after which the LOGO state moves on to
		/// loading.
		/// </summary>
		const float _time_fade_in_logo_end = .7f;
		const float _time_press_start_fade_in_end = .5f;
		/// <summary>
		/// Anchor shared by the loading text, its progress bar and the press-start prompt, so they
		/// all appear in the same spot.
		/// </summary>
		Vector2 LoadingTextPos = new Vector2(950, 410f);

		public const string DialogName = "MainMenuPC";

		const int NB_RANKINGS_LINES = 5;

		const int NB_LETTERS = 7;

		const int MaxNameLength = 15;

		EStates _cur_state;

		const string Off = " !\"#$%&";

		const string On = "()*+,-.";

		bool[] LetterState = new bool[NB_LETTERS];
		float[] LetterTimeForChange = new float[NB_LETTERS];

		float _cheat_time;

		/// <summary>
		/// Button sequence that toggles Globals.Cheat; _cheat_cur is the index of the next expected
		/// button and _cheat_time the seconds since the last reset.
		/// </summary>
		Buttons[] _cheat_keys = { Buttons.LeftStick, Buttons.RightStick, Buttons.LeftStick, Buttons.RightStick, Buttons.LeftStick, Buttons.LeftStick, Buttons.LeftStick };
		int _cheat_cur;

		Texture2D _start_bg;

		/// <summary>
		/// The old state is ended before the field changes, so _EndState sees the state being left.
		/// </summary>
		private void _SetState(EStates stt)
		{
			_EndState(_cur_state);
			_cur_state = stt;
			_BeginState(_cur_state);
		}

		private void _BeginState(EStates cur)
		{
			// Reset first because the cases below may call _SetState again, which then resets the
			// timer for the chained state.
			_time_in_cur_state = 0;
			switch (cur)
			{
				case EStates.NONE:
					{
						fgSave.Get.Setup(Game1.Get.Save.GetType(), Game1.Get.LoadedCbk, fgGame.Get.DefaultPlayer);
						if (_content_loader != null && _content_loader.FullyLoaded)
						{
							_SetState(EStates.PRESS_START);
						}
						else
						{
							_SetState(EStates.LOGO_RES_LOADING);
						}
					}
					break;
				case EStates.LOGO_RES_LOADING:
					{
						// Only the logo and start background are loaded synchronously here, so the
						// logo can fade in before the rest is queued.
						_LoadLogoContent();
						_SetState(EStates.LOGO);
					}
					break;
				case EStates.ALL_RES_LOADING:
					{
						// Queues every asset path without loading anything; the loader is stepped
						// once per frame from Update through _LoadContent.
						_content_loader = new fgContentLoader(fgGame.Get.Content);
						_content_loader.Add(ContentList.AnimTexts.ToList(), "AnimTexts/");
						_content_loader.Add(ContentList.Dialogs.ToList(), "dlg/");
						_content_loader.Add(ContentList.Fonts.ToList(), "font/");
						_content_loader.Add(ContentList.Fxs.ToList(), "fx/");
						_content_loader.Add(ContentList.Images.ToList(), "img/");
						_content_loader.Add(ContentList.LevelSS.ToList(), "levels_ss/");
						for (int i = 0; i < Globals.NB_SOLO_LEVELS; ++i)
						{
							// Each solo level adds a screenshot and a level file with two-digit
							// numbers, e.g. i = 0 gives levels_ss/01 and lvl/level01; the first
							// NB_DUO_LEVELS levels also add the M-prefixed pair.
							_content_loader.Add(string.Format("levels_ss/{0:00}", i+1));
							_content_loader.Add(string.Format("lvl/level{0:00}", i+1));

							if (i < Globals.NB_DUO_LEVELS)
							{
								_content_loader.Add(string.Format("levels_ss/M{0:00}", i+1));
								_content_loader.Add(string.Format("lvl/levelM{0:00}", i+1));
							}
						}
						_content_loader.Add(ContentList.LMIs.ToList(), "lmi/");

						// Ten numbered match sounds, snd/ball_match0 through snd/ball_match9.
						for (int i = 0; i < 10; ++i)
						{
							_content_loader.Add("snd/ball_match" + i);
						}

						_content_loader.Add(ContentList.Sounds.ToList(), "snd/");
						_content_loader.Add(ContentList.Particles.ToList(), "prt/");
						_content_loader.Add(ContentList.Songs.ToList(), "song/");
					}
					break;
				case EStates.PRESS_START:
					{
						// Reloaded because the NONE shortcut reaches this state without passing
						// through LOGO_RES_LOADING, and PostDraw needs both textures.
						_LoadLogoContent();

						_press_start = Content.Load<fgMenuDialog>("dlg/PressStart");
						// The prompt's first item is moved onto the loading-text anchor, so it
						// replaces the loading text in place.
						_press_start.Items[0].Pos = LoadingTextPos;
						_press_start.Open(UICallback, EBGFX.NONE);
					}
					break;
				case EStates.MENU:
					{
						_menus = Content.Load<fgMenuDialog>("dlg/" + DialogName);
						_menus.LoadContent();
						
						_credits = Content.Load<fgMenuDialog>("dlg/Credits");
						_credits.LoadContent();

						// Clicking the new-version line sends the dlurl message, which UICallback
						// handles.
						_menus.FindItemById("m_NewVersion").SetMenuInteraction(fgMenuInteraction.EAnimType.CHANGE_COLOR, 0, true, Color.CornflowerBlue, "dlurl");
						
						_enter_name = Content.Load<fgMenuDialog>("dlg/EnterName");
						_enter_name.LoadContent();

						// The ranking items stay hidden until RankingsLoaded reports back.
						_ShowRankingsAndVersion(false);

						_credits.FindItemById("A").Visible = false;
						_credits.FindItemById("Ok").Visible = false;
						_credits.FindItemById("§www.pelnovik.com").SetMenuInteraction(fgMenuInteraction.EAnimType.CHANGE_COLOR, 0, false, Color.CornflowerBlue, "url:PelnovikUrl");
						_credits.FindItemById("pelnovik").SetMenuInteraction(fgMenuInteraction.EAnimType.CHANGE_COLOR, 0, false, Color.LightBlue, "url:PelnovikUrl");

						_menus.SetVariable("m_Version", Game1.Get.GetStringVersion());
						// A player with no saved name gets no welcome line; Update opens the name
						// dialog instead.
						if (Game1.Get.Save.Name != "")
						{
							_menus.SetVariable("Welcome0", Game1.Get.Save.Name);
						}
						else
						{
							_menus.FindItemById("Welcome").Visible = false;
						}

						_menus.Open(UICallback, EBGFX.NONE);
							
						// Only rewards is registered with AddManager; options and how-to-play are
						// updated by hand in the MENU case, and buy is updated in every state once
						// it exists.
						AddManager(_rewards = new Rewards());
						_rewards.LoadContent();

						_options = new Options();
						_htp = new HowToPlay();
						_htp.LoadContent();

						_buy = new Buy();
						_buy.LoadContent();
					}
					break;
			}
		}

		/// <summary>
		/// Callback for the request sent in Update; it runs on both success and failure, and it
		/// shows the ranking block either way.
		/// </summary>
		private void RankingsLoaded(bool success, object user, RankingRequest rr)
		{
			_ShowRankingsAndVersion(true);

			// Fills two lists from the same page, the top entries and the entries around the local
			// player, each NB_RANKINGS_LINES long.
			Rankings.FillVars(rr.RankingPage, Rankings.EFocus.FIRST, NB_RANKINGS_LINES, _menus, 0);
			Rankings.FillVars(rr.RankingPage, Rankings.EFocus.ME, NB_RANKINGS_LINES, _menus, 2);

			// A rank of -1 means the local player has no entry: a successful reply shows NotRanked
			// in the personal list, while a failed one shows NoInternet in the top list.
			if (rr.RankingPage.LocalPlayerRank == -1)
			{
				if (success)
				{
					_menus.FindVariable("m2_name3").Value = Game1.Get.GetString("NotRanked");
				}
				else
				{
					_menus.FindVariable("m_name3").Value = Game1.Get.GetString("NoInternet");
				}
			}

			// The new-version text appears only when the server reports a higher version than the
			// running one; otherwise a single space is set.
			_menus.SetVariable("m_NewVersion", rr.RankingPage.GameVersion > fgGame.Get.GetVersion() ? Game1.Get.GetString("NewVersion") : " ");

			_menus.GenerateTexts();
		}

		/// <summary>
		/// Only the first row's item ids are listed here; showing them also passes the menu to
		/// Rankings.DuplicateLines with the line count.
		/// </summary>
		private void _ShowRankingsAndVersion(bool show)
		{
			string[] rankingButtons = new string[] { "ClickRankings", "mainmenu_rankings", "m_pos1", "m_name1", "m_score1", "m2_pos1", "m2_name1", "m2_score1", "BestPlayers", "YourRank", "m_NewVersion" };
			for (int i = 0; i < rankingButtons.Length; ++i)
			{
				_menus.FindItemById(rankingButtons[i]).Visible = show;
			}

			if (show)
			{
				Rankings.DuplicateLines(_menus, NB_RANKINGS_LINES);
			}
		}

		private void _LoadLogoContent()
		{
			_logo = Content.Load<Texture2D>("img/sup_logo");

			_start_bg = Content.Load<Texture2D>("dlg/startbg");
		}

		/// <summary>
		/// Only PRESS_START needs teardown: its prompt dialog is closed so that it does not stay
		/// open over the menu.
		/// </summary>
		private void _EndState(EStates cur)
		{
			switch (cur)
			{
				case EStates.PRESS_START:
					{
						_press_start.Close();
					}
					break;
			}
		}

		public GMMainMenu()
		{
			// Players are reset before the state machine starts, because entering NONE immediately
			// sets up the save with the default player.
			fgPlayers.ResetDefault();

			_SetState(EStates.NONE);
		}

		public override void LoadContent()
		{
			base.LoadContent();
		}

		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
			float delta_time = (float)gameTime.ElapsedGameTime.TotalSeconds;

			// The cheat sequence is polled in every state, before any state logic runs.
			_RefreshCheat(delta_time);

			if (_buy != null)
			{
				_buy.Update(delta_time);
			}

			if (fgSave.Get.Loaded)
			{
				if (_song_started == false && fgAudio.Get.IsSongActive == false)
				{
					_song_started = true;
					Game1.Get.PlaySong(0);
				}

				// A loaded save that has no identifier receives a fresh Guid once.
				if (Game1.Get.Save.Guid == Guid.Empty)
				{
					Game1.Get.Save.Guid = Guid.NewGuid();
				}
			}
			switch (_cur_state)
			{
				case EStates.LOGO:
					{
						if (_time_in_cur_state > _time_fade_in_logo_end)
						{
							_SetState(EStates.ALL_RES_LOADING);
						}
					}break;
				case EStates.ALL_RES_LOADING:
					{
						// Steps the loader once per frame until it is full.
						_LoadContent();
					}break;
				case EStates.PRESS_START:
					{
						// Waits for the save to finish loading before opening the menu, which
						// reads the saved name and mail.
						if (fgSave.Get.Loaded)
						{
							_SetState(EStates.MENU);
						}
					}break;
				case EStates.MENU:
					{
						#region MENU

						if (_menus != null)
						{
							_menus.FindButtonByMessage("buy").Enabled = fgGame.Get.IsTrialMode();
						}

						const string name = "m_Registered";
						if (fgGame.Get.IsTrialMode())
						{
							_menus.SetVariable(name, Game1.Get.GetString("Unregistered"));
						}
						else
						{
							_menus.SetVariable(name, string.Format(Game1.Get.GetString("RegisteredTo"), Game1.Get.Save.Mail));
						}

						_menus.GenerateSingleText(name);
						_options.Update(delta_time);
						_htp.Update(delta_time);

						// While no name is saved, the name dialog is kept open and prefilled with
						// the localized default Player text.
						if (Game1.Get.Save.Name == "")
						{
							if (_enter_name.IsOpen == false)
							{
								_enter_name.Open(UICallback);
								fgTextInput name_input = _enter_name.FindItemById("Name") as fgTextInput;
								name_input.SetText(Game1.Get.GetString("Player"), true);
							}
							fgTextInput name_input2 = _enter_name.FindItemById("Name") as fgTextInput;
							// Once the player has typed something else, the text is filtered every
							// frame to ASCII letters, digits, hyphen and underscore and cut to
							// MaxNameLength, e.g. "Al ex!" becomes "Alex".
							if (name_input2 != null && name_input2.GeneratedText != Game1.Get.GetString("Player"))
							{
								string test = name_input2.GeneratedText;

								for (int i = 0; i < test.Length; ++i)
								{
									char c = test[i];

									if (
										(c < 'A' || c > 'Z')
										&& (c < 'a' || c > 'z')
										&& (c < '0' || c > '9')
										&& (c != '-' && c != '_'))
									{
										test = test.Remove(i, 1);
										// Step back so that the character which slid into index i
										// is tested too.
										i--;
									}
								}

								if (test.Length > MaxNameLength)
								{
									test = test.Remove(MaxNameLength);
								}

								name_input2.SetText(test);
							}
						}

						// The request is sent only after a name exists, and only once per instance
						// because the field is never cleared.
						if (_rankings_request == null && Game1.Get.Save.Name != "")
						{
							_rankings_request = new RankingRequest();
							_rankings_request.SendRequest(-1, RankingsLoaded, Game1.Get.Save.GenerateGlobalLevelSave(), FirstTimeMainMenu ? "GAMESTART" : "MAINMENU");
							FirstTimeMainMenu = false;
						}

						#endregion
					} break;
			}

			_time_in_cur_state += delta_time;
		}

		/// <summary>
		/// Polls the static loader: once it is FullyLoaded the menu moves to PRESS_START, otherwise
		/// loading advances by one step.
		/// </summary>
		private void _LoadContent()
		{
			if (_content_loader.FullyLoaded)
			{
				_SetState(EStates.PRESS_START);
			}
			else
			{
				_content_loader.Update();
			}
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);

			if (Globals.Cheat)
			{
				fgDebug.Get.DrawText(new Vector2(100, 100), "CHEATS ENABLED");
			}
		}

		public override void PostDraw(float delta_time)
		{
			base.PostDraw(delta_time);

			SpriteBatch sb = fgGame.Get.SpriteBatch;
			sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Resolution.GetTransformationMatrix());
			
			// No logo is drawn while it is still being loaded.
			if (_cur_state != EStates.LOGO_RES_LOADING)
			{
				float alpha = 1f;
				if (_cur_state == EStates.LOGO)
				{
					// Fades the logo in over _time_fade_in_logo_end seconds, e.g. 0.35 seconds
					// into LOGO gives alpha 0.5; every other state draws it fully opaque.
					alpha = fgMath.LerpClamp(_time_in_cur_state, 0, _time_fade_in_logo_end, 0, 1);
				}
				sb.Draw(_logo, new Vector2(0, 0), new Color(255f, 255f, 255f, alpha));
			}

			if (_cur_state == EStates.PRESS_START || _cur_state == EStates.ALL_RES_LOADING)
			{
				Vector2 pos_bg = new Vector2(800, 320);
				sb.Draw(_start_bg, pos_bg, Color.White);
			}
			
			sb.End();

			switch (_cur_state)
			{
				case EStates.ALL_RES_LOADING:
					{
						float alpha = fgMath.Lerp(_time_in_cur_state, 0, .5f, 0, 1);

						string loading = fgGame.Get.GetString("Loading");
						Vector2 vs = fgInterface.Get.FontSmall.MeasureString(loading);
						Vector2 pos_text = LoadingTextPos;

						// Centers the text horizontally on the anchor and raises it by its height.
						// The grey bar is LoadedValue times the text width wide, e.g. half loaded
						// with a 100 pixel wide text gives a 50 pixel bar.
						pos_text.X -= (int)(vs.X / 2);
						pos_text.Y -= vs.Y;
						Rectangle r = new Rectangle((int)pos_text.X, (int)pos_text.Y, (int)(_content_loader.LoadedValue * vs.X), (int)vs.Y);
						fgDebug.Get.DrawFillRectangle(r, new Color(80, 80, 80), false);

						fgDebug.Get.DrawText(pos_text + new Vector2(0, 15), loading, new Color(255f, 255f, 255f, alpha), TextAlignment.Left, fgInterface.Get.FontSmall);

					} break;

				case EStates.PRESS_START:
					{
						float alpha = 1;
						if (_time_in_cur_state > _time_press_start_fade_in_end)
						{
							// After a linear fade-in over 0.5 seconds, alpha pulses as cos(t ×
							// 5.5) × 0.4 + 0.6, swinging between 0.2 and 1 with a period of about
							// 1.14 seconds; at the switch cos(0) = 1, so it carries on from full
							// opacity.
							alpha = (float)Math.Cos((_time_in_cur_state - _time_press_start_fade_in_end) * 5.5f ) * .4f + .6f;
						}
						else
						{
							alpha = fgMath.Lerp(_time_in_cur_state, 0, _time_press_start_fade_in_end, 0, 1);
						}
						_press_start.Items[0].SetAlpha(alpha);

					}break;
			}
		}

		public override void UnloadContent()
		{
			if (_menus != null && _menus.IsOpen)
			{
				_menus.Close();
			}

			base.UnloadContent();
		}

		/// <summary>
		/// Returns true when the message was handled and false for unknown ones.
		/// </summary>
		public bool UICallback(fgMenuDialog sender, string message)
		{
			if (message == "play")
			{
				// A player with no completed level goes straight into level 0; everyone else picks
				// from the level select.
				if (Game1.Get.Save.NbLevelsCompleted == 0)
				{
					GMGame.LevelId = 0;
					fgGame.Get.SetGameModeId(Game1.GAME_MODE_GAME);
				}
				else
				{
					fgGame.Get.SetGameModeId(Game1.GAME_MODE_LEVEL_SELECT);
				}
				return true;
			}
			else if (message == "rewards")
			{
				_rewards.OpenFullPage();
				return true;
			}
			else if (message == "rankings")
			{
				Game1.Get.Rankings.Open(-1);
				return true;
			}
			else if (message == "buy")
			{
				_buy.Open();
				return true;
			}
			else if (message == "quit")
			{
				// In trial mode, quitting and the multiplayer entry both open the buy dialog
				// instead of their normal action.
				if (fgGame.Get.IsTrialMode())
				{
					_buy.Open(true, false, null);
				}
				else
				{
					Game1.Get.Exit();
				}
				return true;
			}
			else if (message == "multi")
			{
				if (fgGame.Get.IsTrialMode())
				{
					_buy.Open();
				}
				else
				{
					fgPlayers.SetMulti();
					fgGame.Get.SetGameModeId(Game1.GAME_MODE_LEVEL_SELECT);
				}
				return true;
			}
			else if (message == "options")
			{
				_options.Open(EBGFX.FADE);
				return true;
			}
			else if (message == "bmsg")
			{
				// Consumed with no action.
				return true;
			}
			else if (message == "credits")
			{
				_credits.Open(UICallback, EBGFX.FADE);
				return true;
			}
			else if (message == "back")
			{
				// Closes whichever dialog sent the message.
				sender.Close();
				return true;
			}
			else if (message == "howtoplay")
			{
				_htp.Open();
				return true;
			}
			else if (message == "entername")
			{
				fgTextInput name_input2 = _enter_name.FindItemById("Name") as fgTextInput;
				// An empty name is ignored and the dialog stays open; otherwise the name is saved
				// at once and the dialog closes.
				if (name_input2.GeneratedText != "")
				{
					Game1.Get.Save.Name = name_input2.GeneratedText;
					Game1.Get.SaveGame();
					_enter_name.Close();
				}
				return true;
			}
			else if (message == "dlurl")
			{
				fgGenerics.ShellExecute(Game1.Get.GetString("DLUrl"));
				return true;
			}

			return false;
		}

		/// <summary>
		/// Each frame checks the listed pad buttons. A press matching the next expected key
		/// advances the sequence, any other listed button resets it, and buttons outside the list
		/// are ignored. The timer is zeroed only on a reset, so the whole sequence must be entered
		/// within 2.5 seconds of the last reset or it starts over. Completing the sequence toggles
		/// Globals.Cheat and resets.
		/// </summary>
		private void _RefreshCheat(float delta_time)
		{
			Buttons[] cheat_key_list = new Buttons[]
				{
					Buttons.A, Buttons.B,
					Buttons.Back,
					Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight, Buttons.DPadUp,
					Buttons.LeftShoulder, Buttons.LeftStick, Buttons.LeftTrigger,
					Buttons.RightShoulder, Buttons.RightStick, Buttons.RightTrigger,
					Buttons.Start,
					Buttons.X, Buttons.Y
				};

            bool no_input = false;

            if (_cheat_time > 2.5f)
			{
                no_input = true;
			}

            if (!no_input)
            {
                foreach (Buttons b in cheat_key_list)
                {
                    if (fgInput.Get.IsButtonPressed(b))
                    {
                        if (b == _cheat_keys[_cheat_cur])
                        {
                            _cheat_cur++;
                            if (_cheat_cur == _cheat_keys.Length)
                            {
                                Globals.Cheat = !Globals.Cheat;
                                no_input = true;
                                break;
                            }
                        }
                        else
                        {
                            no_input = true;
                            break;
                        }
                    }
                }
            }

			_cheat_time += delta_time;
			if (no_input)
			{
				_cheat_time = 0;
				_cheat_cur = 0;
			}
		}
	}
}
