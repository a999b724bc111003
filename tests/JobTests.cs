using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using swg12Shared;
using telvavo;
using velralix;
using Xunit;

namespace tests
{
    /// <summary>
    /// The jobs of the game, played in the running game with the mouse and the keyboard.
    /// </summary>
    [Collection("Game")]
    public class JobTests
    {
        readonly GameHost _game;

        public JobTests(GameHost game)
        {
            _game = game;
        }

        fgMenuDialog OpenDialog(string name)
        {
            return _game.Get(() => fgInterface.Get.Dialogs.LastOrDefault(d => d.IsOpen && d.Name == name));
        }

        bool IsOpen(string name)
        {
            return OpenDialog(name) != null;
        }

        /// Clicks the button of an open dialog that sends the message, where the player sees it.
        void ClickButton(string dialog, string message)
        {
            Rectangle r = _game.Get(() => OpenDialog(dialog).FindButtonByMessage(message).ComputeBoundingRectangle());
            _game.Click(r.Center.X, r.Center.Y);
        }

        /// The main menu with a named player and no dialog above it.
        void MainMenu()
        {
            _game.Do(() => { if (!(fgGame.Get.GameMode is GMMainMenu)) fgGame.Get.SetGameModeId(Game1.GAME_MODE_MAINMENU); });
            Assert.True(_game.WaitFor(() => IsOpen("MainMenuPC"), 30));
            _game.Do(() => { foreach (fgMenuDialog d in fgInterface.Get.Dialogs.Where(d => d.IsOpen && d.Name != "MainMenuPC" && d.Name != "EnterName").ToList()) d.Close(); });
            if (_game.Get(() => Game1.Get.Save.Name == ""))
            {
                _game.Do(() => ((fgTextInput)OpenDialog("EnterName").FindItemById("Name")).SetText("Tester"));
                _game.Press(Keys.Enter);
            }
            Assert.True(_game.WaitFor(() => fgInterface.Get.Dialogs.Last(d => d.IsOpen).Name == "MainMenuPC"));
        }


        /// Solo level 1 from the main menu ("play" on a save with no level done), past the how-to-play pages.
        void PlayFirstLevel()
        {
            MainMenu();
            _game.Do(() => { for (int i = 0; i < 35; ++i) Game1.Get.Save.Levels[i] = new LevelSave(); Game1.Get.Save.GfxQuality = false; });
            ClickButton("MainMenuPC", "play");
            Assert.True(_game.WaitFor(() => GMGame.Get != null && fgGame.Get.GameMode == GMGame.Get, 30));
            while (IsOpen("HTPPC") || IsOpen("HTP2PC"))
                ClickButton(IsOpen("HTPPC") ? "HTPPC" : "HTP2PC", "next");
            Assert.True(_game.WaitFor(() => Launcher().HasBall()), _game.Get(() => string.Join(",", fgInterface.Get.Dialogs.Where(d => d.IsOpen).Select(d => d.Name))));
        }

        static Launcher Launcher(int i = 0)
        {
            return GMGame.Get.Launchers.LaunchersList[i];
        }

        static Ball BallOnLauncher(int i = 0)
        {
            return GMGame.Get.Balls.BallsList.First(b => b.PosType == EPosType.PT_ONLAUNCHER && b != Launcher(i).GetNextBall());
        }

        /// Aims the first launcher with the mouse so that the shot, falling under the ball gravity, meets the point.
        Vector2 AimAt(Vector2 target)
        {
            Vector2 from = _game.Get(() => BallOnLauncher().Position);
            float speed = _game.Get(() => Launcher().LaunchPower), g = _game.Get(() => GMGame.Get.BallGravity.Y);
            Vector2 d = target - from;
            float best = float.MaxValue, angle = 0;
            for (float a = -MathHelper.Pi; a < MathHelper.Pi; a += 0.0005f)
            {
                float t = Math.Abs(Math.Cos(a)) < 1e-3 ? (d.Y > 0 ? 0 : -1) : d.X / (speed * (float)Math.Cos(a));
                float miss = t < 0 ? float.MaxValue : Math.Abs(speed * (float)Math.Sin(a) * t + g * t * t / 2 - d.Y) + t;
                if (miss < best) { best = miss; angle = a; }
            }
            Vector2 launcher = _game.Get(() => GMGame.Get.Launchers.LaunchersList[0].LauncherX) * Vector2.UnitX + 115 * Vector2.UnitY;
            return launcher + 200 * new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        /// Shoots the launcher's ball at a target of its colour, swapping balls first when only the next one matches.
        Ball ShootAMatchingTarget(out Ball shot)
        {
            Func<EBallColor, Ball> target = c => GMGame.Get.Balls.BallsList.Where(b => b.IsATarget && b.BallColor == c && b.Position.Y < 300 && !b.IsBumper).OrderBy(b => Math.Abs(b.Position.X - 640)).FirstOrDefault();
            Ball aim = _game.Get(() => target(BallOnLauncher().BallColor));
            if (aim == null && _game.Get(() => target(Launcher().GetNextBall().BallColor)) != null)
            {
                _game.Press(Keys.Space);
                aim = _game.Get(() => target(BallOnLauncher().BallColor));
            }
            Assert.NotNull(aim);
            shot = _game.Get(() => BallOnLauncher());
            Vector2 mouse = AimAt(_game.Get(() => aim.Position));
            _game.Click(mouse.X, mouse.Y);
            return aim;
        }

        [Fact]
        public void StartReachesTheMainMenu()
        {
            Assert.True(_game.WaitFor(() => fgGame.Get.GameMode is GMMainMenu && IsOpen("MainMenuPC"), 30));
            Assert.True(_game.Get(() => fgSave.Get.Loaded));
        }

        [Fact]
        public void FirstRunAsksForANameAndFiltersIt()
        {
            _game.Do(() => Game1.Get.Save.Name = "");
            _game.Do(() => { if (!(fgGame.Get.GameMode is GMMainMenu)) fgGame.Get.SetGameModeId(Game1.GAME_MODE_MAINMENU); });
            Assert.True(_game.WaitFor(() => IsOpen("EnterName"), 30));
            fgTextInput input = _game.Get(() => (fgTextInput)OpenDialog("EnterName").FindItemById("Name"));
            _game.Do(() => input.SetText(""));
            _game.Press(Keys.Enter);
            Assert.True(IsOpen("EnterName"));
            foreach (char c in "Bob the 2nd!-_and_more")
                _game.Do(() => input.OnTextInput(null, new TextInputEventArgs(c)));
            _game.Frames(2);
            Assert.Equal("Bobthe2nd-_and_", _game.Get(() => input.GeneratedText));
            ClickButton("EnterName", "entername");
            Assert.True(_game.WaitFor(() => !IsOpen("EnterName")));
            Assert.Equal("Bobthe2nd-_and_", _game.Get(() => Game1.Get.Save.Name));
        }

        [Fact]
        public void OptionsChangeTheVolumesAndBackSaves()
        {
            MainMenu();
            ClickButton("MainMenuPC", "options");
            Assert.True(_game.WaitFor(() => IsOpen("OptionsPC")));
            int sfx = _game.Get(() => Game1.Get.Save.SFXVolume);
            ClickButton("OptionsPC", "sfx");
            Assert.Equal((sfx + 1) % (Save.MAX_VOLUME + 1), _game.Get(() => Game1.Get.Save.SFXVolume));
            Assert.Equal(_game.Get(() => Game1.Get.Save.SFXVolume).ToString(), _game.Get(() => OpenDialog("OptionsPC").FindVariable("m_SFXVolume").Value));
            int music = _game.Get(() => Game1.Get.Save.MusicVolume);
            ClickButton("OptionsPC", "music");
            _game.Press(Keys.Left);
            Assert.Equal(music, _game.Get(() => Game1.Get.Save.MusicVolume));
            string file = Path.Combine(_game.DataFolder, fgGame.Get.GetName(), "save.sav");
            if (File.Exists(file))
                File.Delete(file);
            ClickButton("OptionsPC", "back");
            Assert.True(_game.WaitFor(() => !IsOpen("OptionsPC") && File.Exists(file)));
        }

        [Fact]
        public void HowToPlayCreditsAndRewardsOpenAndClose()
        {
            MainMenu();
            ClickButton("MainMenuPC", "howtoplay");
            Assert.True(_game.WaitFor(() => IsOpen("HTPPC")));
            ClickButton("HTPPC", "next");
            Assert.True(_game.WaitFor(() => IsOpen("HTP2PC")));
            ClickButton("HTP2PC", "next");
            Assert.True(_game.WaitFor(() => !IsOpen("HTP2PC") && !IsOpen("HTPPC")));

            ClickButton("MainMenuPC", "credits");
            Assert.True(_game.WaitFor(() => IsOpen("Credits")));
            _game.Press(Keys.Escape);
            Assert.True(_game.WaitFor(() => !IsOpen("Credits")));

            _game.Do(() => { Game1.Get.Save.RewardsUnlocked[0] = true; Game1.Get.Save.RewardsUnlockedDate[0] = System.DateTime.Now.Ticks; });
            ClickButton("MainMenuPC", "rewards");
            Assert.True(_game.WaitFor(() => IsOpen("RewardsPC")));
            fgMenuText first = _game.Get(() => OpenDialog("RewardsPC").Items.First(i => i.Id.StartsWith("g_AchLogo")));
            _game.MoveMouse(first.Pos.X, first.Pos.Y - 114);
            Assert.Equal(_game.Get(() => Game1.Get.GetString("AchBegT")), _game.Get(() => OpenDialog("RewardsPC").FindVariable("m_AchT").Value));
            ClickButton("RewardsPC", "back");
            Assert.True(_game.WaitFor(() => !IsOpen("RewardsPC")));
        }
    
        [Fact]
        public void SoloLevelLaunchedBallFliesAndAMatchScores()
        {
            PlayFirstLevel();
            Assert.Equal(17, _game.Get(() => GMGame.Get.Balls.BallsList.Count(b => b.IsATarget)));
            Ball shot;
            Ball target = ShootAMatchingTarget(out shot);
            Assert.Equal(EObjectType.OT_BALL, _game.Get(() => shot.ObjectType));
            Assert.Equal(EPosType.PT_STANDARD, _game.Get(() => shot.PosType));
            Assert.True(_game.WaitFor(() => target.ObjectType == EObjectType.OT_BALL, 5));
            Assert.True(_game.Get(() => GMGame.Get.Score.BallStat.Score + GMGame.Get.Score.LevelStat.Score) > 0);
        }
    }
}
