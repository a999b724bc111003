/*
 * Holds the game as a singleton, reachable through Get, and owns the save, the rankings, the bloom
 * component and the audio helpers. The constructor registers text, sound and drawing callbacks
 * with fgInterface and starts in main menu mode. CreateGameMode then turns mode ids into game mode
 * objects. LoadedCbk takes a loaded save, grows its level array if needed and applies its
 * resolution. SaveGame copies the current resolution back into the save before fgSave writes it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using velralix;
using System.Linq;

namespace telvavo
{
	public class Game1 : fgGame
	{
		private static Game1	_this;
		public static Game1 Get { get { return _this; } }

		private Globals			_globals;
		private Save			_save;
		private BloomComponent	_bloom_comp;
		
		private Rankings		_rankings;

		public Save Save
		{ get { return _save; } }
		public Rankings Rankings
		{ get { return _rankings; } }

		private int _cur_song;

		public const int GAME_MODE_GAME					= 0;
		public const int GAME_MODE_INTERFACE_EDITOR		= 1;
		public const int GAME_MODE_MAINMENU				= 2;
		public const int GAME_MODE_LEVEL_SELECT			= 3;
		public const int GAME_MODE_MULTI_SELECT_PLAYERS	= 4;

		/// <summary>
		/// Patate and Beurre hand the save's stored mail and serial text to the base class.
		/// </summary>
		public override string Patate()
		{
			return Save.Mail;
		}

		public override string Beurre()
		{
			return Save.GetSerialText();
		}

		public override string GetNickName()
		{
			return "SUH";
		}

		public override string GetName()
		{
			return "Spring Up Harmony";
		}

		public override int	GetVersion()
		{
			return 14;
		}

		public override string GetVersionSecretID()
		{
			return "Pelnovik";
		}

		public override string GetString(string str)
		{
			// A missing string key yields "[ERR]" plus the key; for example, a missing
			// "GameBought" gives "[ERR]GameBought".
			string ret = Strings.ResourceManager.GetString(str, Strings.Culture);
			if (ret == null) return "[ERR]" + str;
			return ret;
		}

		public Game1()
		{
			// _this is set first so that Game1.Get works for the rest of construction.
			_this		= this;
			_globals	= new Globals();
			_save		= new Save();
			fgPhys.Get.Threaded = ThreadUpdate1.Threaded = true;
			fgDraw.Get.NB_ROUND_LINES = 128;
			fgSave.Get.DeviceRemovedText = fgGame.Get.GetString("DeviceRemovedText");
			fgSave.Get.DeviceRemovedTitle = fgGame.Get.GetString("DeviceRemovedTitle");
			fgSave.Get.DeviceRemovedButtons.Clear();
			fgSave.Get.DeviceRemovedButtons.Add(fgGame.Get.GetString("DeviceRemovedTryAgain"));
			fgInterface.Get.TranslatedTextFromId = GetString;
			fgInterface.Get.GameTextsCallback = GameTextsCallback;
			fgInterface.Get.PlaySound = PlaySoundUI;

			_bloom_comp = new BloomComponent();
			fgPlayers.NB_PLAYERS = Globals.MAX_PLAYERS;
			fgPlayers.ResetDefault();
			_rankings = new Rankings();

			// The game always starts in main menu mode.
			SetGameModeId(GAME_MODE_MAINMENU);
		}

		public override fgGameMode CreateGameMode(int gmid)
		{
			switch (gmid)
			{
				case GAME_MODE_GAME:					return new GMGame();
				case GAME_MODE_MAINMENU:				return new GMMainMenu();
				case GAME_MODE_LEVEL_SELECT:			return new GMLevelSelect();
				case GAME_MODE_MULTI_SELECT_PLAYERS:	return new GMMultiPlayerSelect();
				// GAME_MODE_INTERFACE_EDITOR and any unknown id fall through to null.
				default:								return null;
			}
		}

		protected override void LoadContent()
		{
			base.LoadContent();

			_bloom_comp.LoadContent();

			_rankings.LoadContent();
		}

		protected override void Initialize()
		{
			// Fonts and button sprites are set before base.Initialize, which in XNA goes on to
			// call LoadContent. The three button sprites are separate rectangles of the one dlg/ui
			// texture.
			fgInterface.Get.FontLarge = Content.Load<SpriteFont>("font/font_large");
			fgInterface.Get.FontLarge.Spacing = -5;
			fgInterface.Get.FontSmall = Content.Load<SpriteFont>("font/font_small");
			fgInterface.Get.FontSmall.Spacing = -5;
			fgInterface.Get.ButtonSprite			= new fgDrawSprite(Content.Load<Texture2D>("dlg/ui"), new Rectangle(0, 0, 256, 64));
			fgInterface.Get.ButtonSpriteOver		= new fgDrawSprite(Content.Load<Texture2D>("dlg/ui"), new Rectangle(0, 64, 256, 64));
			fgInterface.Get.ButtonSpriteOverGlow	= new fgDrawSprite(Content.Load<Texture2D>("dlg/ui"), new Rectangle(0, 152, 256, 80));
			base.Initialize ();
		}

		protected override void UnloadContent()
		{
			base.UnloadContent();
			this.Content.Unload();
		}

		protected override void Update(GameTime gameTime)
		{
			// Copying the current fullscreen flag every frame keeps the save in step with toggles
			// made elsewhere.
			_save.FullScreen = Resolution.FullScreen;
			base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
		}

		public override void	DebugDraw()
		{
			base.DebugDraw();
			
			if (fgPhys.Get.DebugDrawOn)
			{
				fgPhys.Get.DebugDraw();
			}
		}

		public void		SaveGame()
		{
			if (_save != null)
			{
				_save.ResolutionX	= Resolution.RealWidth;
				_save.ResolutionY	= Resolution.RealHeight;
				_save.FullScreen	= Resolution.FullScreen;
			}
			fgSave.Get.Save(_save);
		}

		public void		LoadedCbk(System.Object o)
		{
			if (o != null) _save = (Save)o;
			// A ResolutionX of 0 means the save holds no stored resolution, so the best fullscreen
			// display mode is chosen instead.
			if (_save == null || _save.ResolutionX == 0)
			{
				int ResolutionX = 0, ResolutionY = 0;
				bool FullScreen = true;
				Resolution.FindBestDisplayMode(FullScreen, ref ResolutionX, ref ResolutionY);
				Resolution.SetResolution(ResolutionX, ResolutionY, FullScreen);
			}
			else
			{
				// A save with fewer level entries than NB_SOLO_LEVELS is grown. For example, with
				// 3 stored entries and a limit of 5, entries 0 to 2 are copied and entries 3 and 4
				// are new.
				if (_save.Levels.Length < Globals.NB_SOLO_LEVELS)
				{
					LevelSave[] l = _save.Levels;
					_save.Levels = new LevelSave[Globals.NB_SOLO_LEVELS];
					for (int i = 0; i < l.Length; ++i) _save.Levels[i] = l[i];
					for (int i = l.Length; i < Globals.NB_SOLO_LEVELS; ++i) _save.Levels[i] = new LevelSave();
				}
				Resolution.SetResolution(_save.ResolutionX, _save.ResolutionY, _save.FullScreen);
			}
		}

		public string GameTextsCallback(fgMenuDialog dialog, fgMenuText menu_text, SpriteBatch sb, Vector2 pos_dlg, byte alpha)
		{
			if (menu_text.Id == "g_AchLogo")
			{
				// For the logo item the text comes from the dialog variable g_RewChar and is drawn
				// in the rewards icon font.
				fgTextVariables tv = dialog.FindVariable("g_RewChar");
				string s = tv.Value;
				if (s != null)
				{
					fgInterface.Get.DrawText(sb, GMGame.Get.Rewards.IconsFont, menu_text.Pos + pos_dlg, s, menu_text.TextAlignment, new Color(255, 255, 255, (int)alpha));
				}
				return null;
			}
			// Other ids containing g_AchLogo draw nothing.
			if (menu_text.Id.Contains("g_AchLogo")) return null;
			if (menu_text.Id.StartsWith("g_GamerPicture"))
			{
				// The player index comes from the id's last digit: "g_GamerPicture2" gives '2' -
				// '0' - 1 = 1, so PlayersList[1]. Only a single final digit is read.
				int player = menu_text.Id[menu_text.Id.Length-1] - '0' - 1;
				Texture2D tex = fgPlayers.PlayersList[player].GamerPicture;
				if (tex != null) sb.Draw(tex, menu_text.Pos + pos_dlg - new Vector2(tex.Width / 2, tex.Height / 2), new Color(255, 255, 255, (int)alpha));
				return null;
			}
			if (menu_text.Id.StartsWith("g_GamerTag"))
			{
				int player = menu_text.Id[menu_text.Id.Length-1] - '0' - 1;
				return fgPlayers.PlayersList[player].Name;
			}
			
			// Any other id gets placeholder text back.
			return "TO DO IN GAMETEXTSCALLBACK";
		}

		public SoundEffectInstance PlaySound(string rsc, float volume, float pitch, float pan, bool b_loop)
		{
			// Sound plays only while SFXVolume is 0 or more, and pan is clamped to the range 0 to
			// 1.
			if (Save.SFXVolume >= 0)
			{
				pan = fgMath.Clamp(pan, 0f, 1f);
				return fgAudio.Get.PlaySound(rsc, volume, pitch, pan, b_loop);
			}
			return null;
		}
		public SoundEffectInstance PlaySoundUI(string rsc)			{ return PlaySound("snd/" + rsc, 1, 0, 0, false); }
		public SoundEffectInstance PlaySound(string rsc)			{ return PlaySound(rsc, 1, 0, 0, false); }
		public SoundEffectInstance PlaySound(string rsc, bool b_loop)	{ return PlaySound(rsc, 1, 0, 0, b_loop); }

		public void PlaySong(int i)
		{
			// Volumes are refreshed from the save before each song starts.
			SetUpVolumes();
			_cur_song = i;
			fgAudio.Get.PlaySong("song/" + ContentList.Songs[i], true);
		}

		public void PlayNextSong()
		{
			// The song index wraps around; with 4 songs, index 3 moves on to 0.
			_cur_song = (_cur_song + 1) % ContentList.Songs.Length;
			PlaySong(_cur_song);
		}

		public void SetUpVolumes()
		{
			// The float casts avoid integer division; for example, volume 5 with a MAX_VOLUME of
			// 10 gives 0.5 rather than 0.
			fgAudio.Get.MusicVolume = (float)Save.MusicVolume / (float)Save.MAX_VOLUME;
			fgAudio.Get.SoundVolume = (float)Save.SFXVolume  / (float)Save.MAX_VOLUME;
		}
	}
}
