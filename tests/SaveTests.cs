using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using telvavo;
using velralix;
using Xunit;

namespace tests
{
    /// <summary>
    /// The save as the game keeps it, in a fresh data directory: Game1.LoadedCbk gets what fgSave loads and
    /// Game1.SaveGame queues what fgSave writes. Needs Game1 (an X server); there is one fgSave per process, as each
    /// one changes the key (fgSave.cs:45), so a restart is replayed on the same Game1 and fgSave.
    /// </summary>
    [Collection("Game")]
    public class SaveTests
    {
        readonly string _file;

        public SaveTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            if (Game1.Get == null)
                new Game1();
            _file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), fgGame.Get.GetName(), "save.sav");
        }

        /// A start as the game makes one (Game1 with a new Save, fgSave set up as GMMainMenu does, loading on Update),
        /// replayed on the same Game1 and fgSave.
        static void Start()
        {
            typeof(Game1).GetField("_save", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game1.Get, new Save());
            typeof(fgSave).GetField("_b_loaded", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(fgSave.Get, false);
            fgSave.Get.Setup(Game1.Get.Save.GetType(), Game1.Get.LoadedCbk, fgGame.Get.DefaultPlayer);
            while (!fgSave.Get.Loaded)
                fgSave.Get.Update(new GameTime());
        }

        static void SaveGame()
        {
            Game1.Get.SaveGame();
            fgSave.Get.Update(new GameTime());
        }

        [Fact]
        public void SaveSurvivesARestart()
        {
            Start();
            Game1.Get.Save.Name = "Tester";
            Game1.Get.Save.MusicVolume = 7;
            Game1.Get.Save.Levels[3].best_score = 1234;
            SaveGame();
            Assert.DoesNotContain("Tester", File.ReadAllText(_file));

            Start();
            Assert.Equal("Tester", Game1.Get.Save.Name);
            Assert.Equal(7, Game1.Get.Save.MusicVolume);
            Assert.Equal(1234, Game1.Get.Save.Levels[3].best_score);
        }

        [Fact]
        public void DamagedSaveGivesAFreshOne()
        {
            Start();
            Game1.Get.Save.Name = "Tester";
            SaveGame();
            File.WriteAllBytes(_file, File.ReadAllBytes(_file)[..100]);

            Start();
            Assert.Equal("", Game1.Get.Save.Name);
        }
    }
}
