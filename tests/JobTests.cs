/*
 * Drives the running game through the shared GameHost as a player would, with mouse clicks and key
 * presses. Helpers read the open dialogs on the game thread, click buttons at the centre of their
 * on-screen rectangle, and bring the game to a named main menu or into solo level 1. AimAt chooses
 * a launch angle by searching under the ball gravity, and ShootAMatchingTarget uses it to hit a
 * target of the loaded ball's colour. Every test in the "Game" collection shares one game and one
 * save, so each one starts from MainMenu or PlayFirstLevel, which switch the game mode and close
 * leftover dialogs. Private fields are read or set by reflection to reach end states such as time
 * out or every harmony ball found.
 */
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
        /// <summary>
        /// The one game shared by every test of the collection; modes, dialogs and the save carry
        /// over from one test to the next.
        /// </summary>
        readonly GameHost _game;

        public JobTests(GameHost game)
        {
            _game = game;
        }

        fgMenuDialog OpenDialog(string name)
        {
            // LastOrDefault returns the most recently opened instance when the same dialog is open
            // twice, and null when none is open; the search runs on the game thread.
            return _game.Get(() => fgInterface.Get.Dialogs.LastOrDefault(d => d.IsOpen && d.Name == name));
        }

        bool IsOpen(string name)
        {
            return OpenDialog(name) != null;
        }

        /// Clicks the button of an open dialog that sends the message, where the player sees it.
        void ClickButton(string dialog, string message)
        {
            // The rectangle is read on the game thread in the 1280x720 coordinates that Click
            // expects. A closed dialog or a missing message throws there, and Get rethrows the
            // error on the test thread.
            Rectangle r = _game.Get(() => OpenDialog(dialog).FindButtonByMessage(message).ComputeBoundingRectangle());
            _game.Click(r.Center.X, r.Center.Y);
        }

        /// The main menu with a named player and no dialog above it.
        void MainMenu()
        {
            _game.Do(() =>
            {
                // The mode is switched only outside the main menu, so a main menu that is already
                // up is not rebuilt.
                if (!(fgGame.Get.GameMode is GMMainMenu))
                {
                    GameHost.CloseDialogs();
                    fgGame.Get.SetGameModeId(Game1.GAME_MODE_MAINMENU);
                }
            });
            Assert.True(_game.WaitFor(() => IsOpen("MainMenuPC"), 30));
            // Everything above the main menu is closed except EnterName, which the name step below
            // still needs.
            _game.Do(() => GameHost.CloseDialogs(d => d.Name == "MainMenuPC" || d.Name == "EnterName"));
            // An empty name is what makes the game open EnterName.
            if (_game.Get(() => Game1.Get.Save.Name == ""))
            {
                Assert.True(_game.WaitFor(() => IsOpen("EnterName")));
                // SetText fills the field, and the Enter key then confirms it through the dialog.
                _game.Do(() => ((fgTextInput)OpenDialog("EnterName").FindItemById("Name")).SetText("Tester"));
                _game.Press(Keys.Enter);
            }
            // Done once the main menu is the top open dialog.
            Assert.True(_game.WaitFor(() => fgInterface.Get.Dialogs.Last(d => d.IsOpen).Name == "MainMenuPC"));
            // The velocity grid is drawn by the software renderer here: low quality keeps the frames quick.
            _game.Do(() => Game1.Get.Save.GfxQuality = false);
        }


        /// Solo level 1 from the main menu ("play" on a save with no level done), past the how-to-play pages.
        void PlayFirstLevel()
        {
            MainMenu();
            // Blank level saves make the save look untouched, so "play" leads to level 1, possibly
            // through the how-to-play pages.
            _game.Do(() => { for (int i = 0; i < 35; ++i) Game1.Get.Save.Levels[i] = new LevelSave(); });
            ClickButton("MainMenuPC", "play");
            Assert.True(_game.WaitFor(() => GMGame.Get != null && fgGame.Get.GameMode == GMGame.Get, 30));
            // Clicks "next" on whichever how-to-play page is open until both are closed.
            while (IsOpen("HTPPC") || IsOpen("HTP2PC"))
                ClickButton(IsOpen("HTPPC") ? "HTPPC" : "HTP2PC", "next");
            // On failure, the message lists the names of the dialogs still open.
            Assert.True(_game.WaitFor(() => Launcher().HasBall()), _game.Get(() => string.Join(",", fgInterface.Get.Dialogs.Where(d => d.IsOpen).Select(d => d.Name))));
        }

        static Launcher Launcher(int i = 0)
        {
            // Index 0 is the solo launcher or player 1's, and index 1 is player 2's in
            // multiplayer. This reads game state, so call it only inside Get or Do.
            return GMGame.Get.Launchers.LaunchersList[i];
        }

        static Ball BallOnLauncher(int i = 0)
        {
            // The ball on the launcher is on-launcher, is not the next ball, and sits within 1
            // unit of LauncherX. First throws when no ball matches.
            return GMGame.Get.Balls.BallsList.First(b => b.PosType == EPosType.PT_ONLAUNCHER && b != Launcher(i).GetNextBall() && Math.Abs(b.Position.X - Launcher(i).LauncherX) < 1);
        }

        /// Aims the first launcher with the mouse so that the shot, falling under the ball gravity, meets the point.
        Vector2 AimAt(Vector2 target)
        {
            Vector2 from = _game.Get(() => BallOnLauncher().Position);
            float speed = _game.Get(() => Launcher().LaunchPower), g = _game.Get(() => GMGame.Get.BallGravity.Y);
            Vector2 d = target - from;
            float best = float.MaxValue, angle = 0;
            // Brute force over every angle in 0.0005-radian steps, about 12,566 in all. For each
            // angle, t is the time to cover d.X at horizontal speed speed·cos a, and miss is the
            // vertical error at t plus t itself, so of two equal fits the quicker one wins. For
            // example, with g 0 and d (100, 0) at speed 1000, angle 0 gives t 0.1 and miss 0.1,
            // while angle π gives t −0.1, which is rejected.
            for (float a = -MathHelper.Pi; a < MathHelper.Pi; a += 0.0005f)
            {
                // Near-vertical angles have no usable t: they count as an instant shot when the
                // target lies below (d.Y > 0) and are rejected otherwise.
                float t = Math.Abs(Math.Cos(a)) < 1e-3 ? (d.Y > 0 ? 0 : -1) : d.X / (speed * (float)Math.Cos(a));
                float miss = t < 0 ? float.MaxValue : Math.Abs(speed * (float)Math.Sin(a) * t + g * t * t / 2 - d.Y) + t;
                if (miss < best) { best = miss; angle = a; }
            }
            // The mouse goes 200 units from (LauncherX, 115) along the chosen angle.
            Vector2 launcher = _game.Get(() => GMGame.Get.Launchers.LaunchersList[0].LauncherX) * Vector2.UnitX + 115 * Vector2.UnitY;
            return launcher + 200 * new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        /// Shoots the launcher's balls at the nearest target of their colour (swapping the two balls when only the
        /// next one has a target) until one hits its target; returns the ball that hit.
        Ball ShootAMatchingTarget()
        {
            // A target is a static target ball of colour c, nearest to the ball on the launcher;
            // FirstOrDefault gives null when the colour has none.
            Func<EBallColor, Ball> target = c => GMGame.Get.Balls.BallsList.Where(b => b.IsATarget && b.BallColor == c && b.Dyna.BodyType == Box2D.XNA.BodyType.Static)
                .OrderBy(b => Vector2.Distance(b.Position, BallOnLauncher().Position)).FirstOrDefault();
            for (int shots = 0; shots < 4; ++shots)
            {
                // Shooting waits until a ball is loaded and no dialog has focus, since a click
                // would otherwise go to the interface.
                Assert.True(_game.WaitFor(() => Launcher().HasBall() && !fgInterface.Get.HasFocus, 20));
                // Space swaps the two balls when the loaded one has no target, so the aim is read
                // again after it.
                if (_game.Get(() => target(BallOnLauncher().BallColor)) == null)
                    _game.Press(Keys.Space);
                Ball aim = _game.Get(() => target(BallOnLauncher().BallColor));
                Ball shot = _game.Get(() => BallOnLauncher());
                Vector2 mouse = AimAt(_game.Get(() => aim.Position));
                _game.Click(mouse.X, mouse.Y);
                // The click must have launched the ball right away.
                Assert.Equal(EPosType.PT_STANDARD, _game.Get(() => shot.PosType));
                // A hit shows as the target turning into a plain ball within 4 s of game time;
                // otherwise the next shot is tried.
                if (_game.WaitFor(() => aim.ObjectType == EObjectType.OT_BALL, 4))
                    return shot;
            }
            // Assert.Fail throws, so the return only satisfies the compiler.
            Assert.Fail("no shot hit its target");
            return null;
        }

        [Fact]
        public void StartPreloadsTheContentAndReachesTheMainMenu()
        {
            MainMenu();
            // GMMainMenu's private static loader is read by reflection on the test thread.
            fgContentLoader loader = (fgContentLoader)typeof(GMMainMenu).GetField("_content_loader", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.True(loader.FullyLoaded);
            Assert.True(_game.Get(() => fgSave.Get.Loaded));
        }

        [Fact]
        public void FirstRunAsksForANameAndFiltersIt()
        {
            // Emptying the saved name makes the main menu ask for one again.
            _game.Do(() => Game1.Get.Save.Name = "");
            _game.Do(() => { if (!(fgGame.Get.GameMode is GMMainMenu)) fgGame.Get.SetGameModeId(Game1.GAME_MODE_MAINMENU); });
            Assert.True(_game.WaitFor(() => IsOpen("EnterName"), 30));
            fgTextInput input = _game.Get(() => (fgTextInput)OpenDialog("EnterName").FindItemById("Name"));
            _game.Do(() => input.SetText(""));
            // An empty name is refused, so the dialog stays open after Enter.
            _game.Press(Keys.Enter);
            Assert.True(IsOpen("EnterName"));
            // Moving the focus on, with one input only, comes back to it.
            _game.Do(() => OpenDialog("EnterName").ChangeTextInputFocus(null));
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
            // Each click raises the volume by one and wraps to 0 after MAX_VOLUME, and m_SFXVolume
            // shows the new number.
            Assert.Equal((sfx + 1) % (Save.MAX_VOLUME + 1), _game.Get(() => Game1.Get.Save.SFXVolume));
            Assert.Equal(_game.Get(() => Game1.Get.Save.SFXVolume).ToString(), _game.Get(() => OpenDialog("OptionsPC").FindVariable("m_SFXVolume").Value));
            int music = _game.Get(() => Game1.Get.Save.MusicVolume);
            ClickButton("OptionsPC", "music");
            _game.Press(Keys.Left);
            // A click on music followed by Left must bring MusicVolume back to where it started.
            Assert.Equal(music, _game.Get(() => Game1.Get.Save.MusicVolume));
            // GameHost pointed XDG_DATA_HOME at DataFolder, so the save lives under it. Deleting
            // it first means its presence afterwards proves that Back wrote it.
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
            // "next" on the second page closes both pages.
            ClickButton("HTP2PC", "next");
            Assert.True(_game.WaitFor(() => !IsOpen("HTP2PC") && !IsOpen("HTPPC")));

            ClickButton("MainMenuPC", "credits");
            Assert.True(_game.WaitFor(() => IsOpen("Credits")));
            _game.Press(Keys.Escape);
            Assert.True(_game.WaitFor(() => !IsOpen("Credits")));

            // Reward 0 is unlocked with a date so the rewards dialog shows it as won.
            _game.Do(() => { Game1.Get.Save.RewardsUnlocked[0] = true; Game1.Get.Save.RewardsUnlockedDate[0] = System.DateTime.Now.Ticks; });
            ClickButton("MainMenuPC", "rewards");
            Assert.True(_game.WaitFor(() => IsOpen("RewardsPC")));
            fgMenuText first = _game.Get(() => OpenDialog("RewardsPC").Items.First(i => i.Id.StartsWith("g_AchLogo")));
            // Hovering the first logo must fill m_AchT with the title of that reward.
            _game.MoveMouse(first.Pos.X, first.Pos.Y - 114);
            Assert.Equal(_game.Get(() => Game1.Get.GetString("AchBegT")), _game.Get(() => OpenDialog("RewardsPC").FindVariable("m_AchT").Value));
            ClickButton("RewardsPC", "back");
            Assert.True(_game.WaitFor(() => !IsOpen("RewardsPC")));
        }
    
        [Fact]
        public void SoloLevelLaunchedBallFliesAndAMatchScores()
        {
            PlayFirstLevel();
            // Level 1 starts with 17 targets.
            Assert.Equal(17, _game.Get(() => GMGame.Get.Balls.BallsList.Count(b => b.IsATarget)));
            ShootAMatchingTarget();
            // The score counts both the ball stats and the level stats.
            Assert.True(_game.Get(() => GMGame.Get.Score.BallStat.Score + GMGame.Get.Score.LevelStat.Score) > 0);
        }
    
        /// As if the seven harmony balls had been hit: found, and none left on the board.
        static void AllHarmonyBallsFound()
        {
            // Score's private flags array is set through reflection, its length taken from the
            // array itself, and no ball is left as a bloom ball.
            bool[] found = (bool[])typeof(Score).GetField("_bloom_ball_found", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GMGame.Get.Score);
            for (int i = 0; i < found.Length; ++i)
                found[i] = true;
            foreach (Ball b in GMGame.Get.Balls.BallsList)
                b.SetBloomBall(false);
        }

        [Fact]
        public void EndOfLevelShowsTheStatsSavesTheBestScoreAndGoesOn()
        {
            PlayFirstLevel();
            ShootAMatchingTarget();
            _game.Do(AllHarmonyBallsFound);
            Assert.True(_game.WaitFor(() => IsOpen("EOLStatsPC"), 20));
            Assert.True(_game.Get(() => Game1.Get.Save.Levels[0].best_score) > 0);
            // Up to ten presses of Enter walk through the end-of-level dialogs until LevelId
            // leaves 0, the first level's index.
            for (int i = 0; i < 10 && _game.Get(() => GMGame.LevelId) == 0; ++i)
                _game.Press(Keys.Enter);
            Assert.True(_game.WaitFor(() => GMGame.LevelId == 1 && !fgInterface.Get.HasFocus && Launcher().HasBall()));
        }

        [Fact]
        public void TimeOutLosesAndRetryRestartsTheLevel()
        {
            PlayFirstLevel();
            // The level clock is jumped forward through the private _elapsed_time so that the time
            // runs out.
            _game.Do(() => typeof(Score).GetField("_elapsed_time", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(GMGame.Get.Score, 1000f));
            // A ball caught in the receiver gives time back: shoot until the time is out with nothing moving.
            for (int i = 0; i < 5 && !IsOpen("Lose"); ++i)
            {
                _game.Click(300, 200);
                _game.WaitFor(() => IsOpen("Lose") || Launcher().HasBall(), 20);
            }
            Assert.True(IsOpen("Lose"));
            ClickButton("Lose", "retry");
            // After retry, more than 100 seconds of remaining time shows that the level clock was
            // reset.
            Assert.True(_game.WaitFor(() => !IsOpen("Lose") && GMGame.Get.Score.RemainingTime > 100 && Launcher().HasBall()));
        }

        [Fact]
        public void EscapePausesAndResumeGoesOn()
        {
            PlayFirstLevel();
            Ball shot = _game.Get(() => BallOnLauncher());
            // A ball is shot first, so the pause can be seen freezing its flight.
            _game.Click(640, 400);
            _game.Press(Keys.Escape);
            Assert.True(_game.WaitFor(() => IsOpen("Pause")));
            Vector2 at = _game.Get(() => shot.Position);
            _game.Frames(10);
            // An exact Vector2 match over 10 frames means the ball did not move at all while
            // paused.
            Assert.Equal(at, _game.Get(() => shot.Position));
            ClickButton("Pause", "resume");
            Assert.True(_game.WaitFor(() => !IsOpen("Pause") && shot.Position != at));
        }

        [Fact]
        public void MultiplayerGivesEachPlayerALauncher()
        {
            MainMenu();
            ClickButton("MainMenuPC", "multi");
            Assert.True(_game.WaitFor(() => IsOpen("LevelSelectMultiPC"), 20));
            ClickButton("LevelSelectMultiPC", "vali");
            // Waits until the level is loaded and player 2's launcher holds a ball.
            Assert.True(_game.WaitFor(() => GMGame.Get != null && GMGame.Get.Level != null && fgGame.Get.GameMode == GMGame.Get && Launcher(1).HasBall(), 30));
            Assert.Equal(2, _game.Get(() => GMGame.Get.Launchers.LaunchersList.Count));
            Ball second = _game.Get(() => BallOnLauncher(1));
            // Enter shoots player 2's ball while player 1's ball stays on its launcher.
            _game.Press(Keys.Enter);
            Assert.Equal(EPosType.PT_STANDARD, _game.Get(() => second.PosType));
            Assert.True(_game.Get(() => BallOnLauncher(0).PosType == EPosType.PT_ONLAUNCHER));

            // Once no target of player 1's colours is left, player 1 wins.
            _game.Do(() =>
            {
                // The targets are copied to a list before any of them is turned into a plain
                // object.
                foreach (Ball b in GMGame.Get.Balls.BallsList.Where(b => b.IsATarget && Launcher(0).ColorList.Contains(b.BallColor)).ToList())
                    b.SetObjectType(EObjectType.OT_OBJECT);
            });
            // A mid-screen click shoots for player 1, after which the multiplayer end-of-level
            // dialog must open.
            _game.Click(640, 300);
            Assert.True(_game.WaitFor(() => IsOpen(EOLDialog.DialogNameMulti), 30));
            Assert.Equal(_game.Get(() => fgPlayers.PlayersList[0].Name), _game.Get(() => OpenDialog(EOLDialog.DialogNameMulti).FindVariable("PlayerWins0").Value));
        }

        [Fact]
        public void BuyDialogFormatsTheKeyAndClosesOnceRegistered()
        {
            MainMenu();
            // The menu's buy button is disabled, so its callback is called directly on the game
            // thread.
            Assert.False(_game.Get(() => OpenDialog("MainMenuPC").FindButtonByMessage("buy").Enabled));
            _game.Do(() =>
            {
                ((GMMainMenu)fgGame.Get.GameMode).UICallback(OpenDialog("MainMenuPC"), "buy");
                ((fgTextInput)OpenDialog("buyPC").FindItemById("ti_key")).SetText("abcde-fghij#klmnpq");
            });
            _game.Frames(1);
            Assert.False(IsOpen("buyPC"));
            // The dialog is already closed, so it is found by name among all dialogs. The letters
            // abcdefghijklmnpq are uppercased, "#" and "i" are dropped, and the remaining 15
            // letters are grouped by five: ABCDE-FGHJK-LMNPQ.
            Assert.Equal("ABCDE-FGHJK-LMNPQ", _game.Get(() => ((fgTextInput)fgInterface.Get.Dialogs.Last(d => d.Name == "buyPC").FindItemById("ti_key")).GeneratedText));

            // The key's answer, after an earlier one, shows its own text.
            string bought = _game.Get(() => Game1.Get.GetString("GameBought"));
            _game.Do(() =>
            {
                // The first box is built but never opened; the opened second one must still show
                // its own text.
                new fgMsgBox(Game1.Get.GetString("InvalidKey"), "");
                new fgMsgBox(bought, "").Open(null);
            });
            Assert.Equal(bought, _game.Get(() => OpenDialog("MsgBox").FindVariable("m_msg").Value));
            ClickButton("MsgBox", "ok");
            // Click already lets frames pass, so the box must be closed at once.
            Assert.False(IsOpen("MsgBox"));
        }

        [Fact]
        public void ScreenshotFullscreenAndQuit()
        {
            MainMenu();
            // Older screenshots are deleted so the next one is numbered 01.
            foreach (string old in Directory.GetFiles(".", "screenshot*.png"))
                File.Delete(old);
            _game.Press(Keys.PrintScreen);
            Assert.True(File.Exists("screenshot01.png"));
            File.Delete("screenshot01.png");
            _game.Do(() => fgGame.Get.RenderInTarget = true);
            _game.Frames(1);
            // With RenderInTarget set, one frame is enough to dispose the back buffer.
            Assert.True(_game.Get(() => fgDraw.Get.BackBuffer.IsDisposed));
            _game.Do(() => fgGame.Get.RenderInTarget = false);

            bool full = _game.Get(() => Resolution.FullScreen);
            // Alt+Enter toggles full screen, and the main menu must stay open.
            _game.Press(Keys.LeftAlt, Keys.Enter);
            Assert.Equal(!full, _game.Get(() => Resolution.FullScreen));
            Assert.True(IsOpen("MainMenuPC"));

            ClickButton("MainMenuPC", "quit");
            // The quit is only noted; GameHost holds it back so the game keeps running for the
            // other tests.
            Assert.True(_game.ExitAsked);
        }
    }
}
