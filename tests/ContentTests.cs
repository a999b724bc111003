/*
 * Runs against the running game, reached through the GameHost fixture that the "Game" collection
 * shares. One test loads every content name the code uses as the type the code uses and gathers
 * the names that throw ContentLoadException. The other loads each solo and multiplayer level in
 * turn and checks that its targets, launchers and bloom balls allow it to be won. Work that
 * touches the game goes through GameHost's Get and Do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using ProjectMercury;
using telvavo;
using velralix;
using Xunit;

namespace tests
{
    /// <summary>
    /// The built content as the game loads it, in the running game.
    /// </summary>
    [Collection("Game")]
    public class ContentTests
    {
        readonly GameHost _game;

        public ContentTests(GameHost game)
        {
            _game = game;
        }

        static IEnumerable<string> In(string folder, IEnumerable<string> names)
        {
            return names.Select(n => folder + n);
        }

        /// Each name the code loads, as the type it loads it as (the lists of ContentList and the names in the code).
        [Fact]
        public void EveryAssetTheCodeLoadsLoads()
        {
            // Level names are "01" to "35" for solo and "M01" to "M05" for multiplayer. Each has a
            // screenshot under levels_ss/.
            string[] levels = Enumerable.Range(1, 35).Select(i => i.ToString("00")).Concat(Enumerable.Range(1, 5).Select(i => "M" + i.ToString("00"))).ToArray();
            var assets = new List<(string, Func<ContentManager, string, object>)>();
            // Pairs each name with the loader for its type, so a single loop can load all of them.
            void Add(IEnumerable<string> names, Func<ContentManager, string, object> load) { assets.AddRange(names.Select(n => (n, load))); }
            Add(new[] { "blank", "dlg/ui", "dlg/startbg", "dlg/menu_bg" }.Concat(In("img/", ContentList.Images)).Concat(In("levels_ss/", ContentList.LevelSS.Concat(levels))), (c, n) => c.Load<Texture2D>(n));
            Add(In("font/", ContentList.Fonts.Append("DebugFont")), (c, n) => c.Load<SpriteFont>(n));
            Add(In("fx/", ContentList.Fxs), (c, n) => c.Load<Effect>(n));
            Add(In("lmi/", ContentList.LMIs), (c, n) => c.Load<float[]>(n));
            Add(In("AnimTexts/", ContentList.AnimTexts), (c, n) => c.Load<Curve>(n));
            Add(In("snd/", ContentList.Sounds.Concat(Enumerable.Range(0, 10).Select(i => "ball_match" + i)).Concat(new[] { "ui_move", "ui_valid", "ui_cancel" })), (c, n) => c.Load<SoundEffect>(n));
            Add(In("song/", ContentList.Songs), (c, n) => c.Load<Song>(n));
            // Emitter textures are not part of the loaded effect, so the texture each emitter
            // names is also loaded from prt/ to check it is there.
            Add(In("prt/", new[] { "shinyball", "wind", "newletter", "bonus", "ball_hit", "blackhole", "ball_destroy" }), (c, n) =>
            {
                ParticleEffect effect = c.Load<ParticleEffect>(n);
                foreach (var emitter in effect)
                    c.Load<Texture2D>("prt/" + emitter.ParticleTextureAssetName);
                return effect;
            });

            List<string> failed = _game.Get(() =>
            {
                // A separate ContentManager has its own cache, so every asset is really read from
                // disk here. Unloading it at the end leaves the game's own content alone.
                ContentManager content = new ContentManager(fgGame.Get.Content.ServiceProvider, fgGame.Get.Content.RootDirectory);
                List<string> missing = new List<string>();
                foreach (var (name, load) in assets)
                {
                    try { load(content, name); }
                    catch (ContentLoadException) { missing.Add(name); }
                }
                content.Unload();
                return missing;
            });
            // On failure the assertion shows the list of missing names.
            Assert.Empty(failed);
        }
    
        /// Every level of level select (solo 1 to 35, multiplayer 1 to 5) loads into a Level that can be won: at least
        /// seven targets for the harmony balls in solo, an even count of at least four split between the two players.
        [Fact]
        public void EveryLevelLoadsIntoAPlayableLevel()
        {
            _game.Level(0);
            foreach (bool multi in new[] { false, true })
            {
                for (int i = 0; i < (multi ? 5 : 35); ++i)
                {
                    int targets = _game.Get(() =>
                    {
                        if (multi) fgPlayers.SetMulti(); else fgPlayers.ResetDefault();
                        // The player mode is set before each load, so a level is loaded with the
                        // players it expects.
                        GMGame.Get.LoadLevel(i);
                        return GMGame.Get.Balls.GetNbTargets();
                    });
                    if (multi)
                        Assert.True(targets >= 4 && targets % 2 == 0 && _game.Get(() => GMGame.Get.Launchers.LaunchersList.Count) == 2, GMGame.GetLevelName(i, true));
                    else
                        Assert.True(targets >= 7 && _game.Get(() => GMGame.Get.Balls.BallsList.Count(b => b.BloomBall)) == Score.NB_BLOOMBALLS, GMGame.GetLevelName(i, false));
                }
            }
            // Puts back the default players and the main menu mode, so later tests in the shared
            // game start from there.
            _game.Do(() => { fgPlayers.ResetDefault(); fgGame.Get.SetGameModeId(Game1.GAME_MODE_MAINMENU); });
        }
    }
}
