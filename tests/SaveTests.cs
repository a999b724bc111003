using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using telvavo;
using velralix;
using Xunit;

namespace tests
{
    /// <summary>
    /// The save as the game keeps it, in a fresh data directory: Game1.LoadedCbk gets what fgSave loads and
    /// Game1.SaveGame queues what fgSave writes. There is one fgSave per process, as each one changes the key
    /// (fgSave.cs:45), so a restart is replayed on the running Game1 and fgSave.
    /// </summary>
    [Collection("Game")]
    public class SaveTests
    {
        readonly GameHost _game;
        readonly string _file;

        public SaveTests(GameHost game)
        {
            _game = game;
            _file = Path.Combine(game.DataFolder, fgGame.Get.GetName(), "save.sav");
        }

        /// A start as the game makes one (Game1 with a new Save, fgSave set up as GMMainMenu does, loading on Update),
        /// replayed on the running Game1 and fgSave.
        void Start()
        {
            _game.Do(() =>
            {
                typeof(Game1).GetField("_save", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game1.Get, new Save());
                typeof(fgSave).GetField("_b_loaded", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(fgSave.Get, false);
                fgSave.Get.Setup(Game1.Get.Save.GetType(), Game1.Get.LoadedCbk, fgGame.Get.DefaultPlayer);
            });
            Assert.True(_game.WaitFor(() => fgSave.Get.Loaded));
        }

        void SaveGame()
        {
            _game.Do(() => Game1.Get.SaveGame());
            _game.Frames(1);
        }

        [Fact]
        public void SaveSurvivesARestart()
        {
            Start();
            _game.Do(() =>
            {
                Game1.Get.Save.Name = "Tester";
                Game1.Get.Save.MusicVolume = 7;
                Game1.Get.Save.Levels[3].best_score = 1234;
            });
            SaveGame();
            Assert.DoesNotContain("Tester", File.ReadAllText(_file));

            Start();
            Assert.Equal("Tester", _game.Get(() => Game1.Get.Save.Name));
            Assert.Equal(7, _game.Get(() => Game1.Get.Save.MusicVolume));
            Assert.Equal(1234, _game.Get(() => Game1.Get.Save.Levels[3].best_score));
        }

        [Fact]
        public void DamagedSaveGivesAFreshOne()
        {
            Start();
            _game.Do(() => Game1.Get.Save.Name = "Tester");
            SaveGame();
            File.WriteAllBytes(_file, File.ReadAllBytes(_file)[..100]);

            Start();
            Assert.Equal("", _game.Get(() => Game1.Get.Save.Name));
            // The damaged file is closed again.
            Assert.DoesNotContain(_file, new DirectoryInfo("/proc/self/fd").GetFiles().Select(fd => fd.LinkTarget));
        }
    }
}
