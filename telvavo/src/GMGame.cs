/*
 * Runs the in-game mode. It loads a level definition into its own content manager, resets the
 * per-level managers and builds physics walls, plus floors on gravity-free levels. Each frame it
 * then decides when each launcher gets a new ball and when the level is won or lost. At end of
 * level it builds an ordered list of dialogs (stats, one per reward, then a closing dialog), and
 * UICallback steps through them by message. Contact sounds are chosen in PlayContactSound from the
 * types of the two touching objects and panned by contact x. LoadContent must run before
 * LoadLevel, since PrepareForGame uses the managers it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;
using velralix;
using swg12Shared;
using ProjectMercury;

namespace telvavo
{
    /// <summary>
    /// Game mode that owns the level and its managers. The constructor registers the instance
    /// returned by the static Get, and UnloadContent clears it.
    /// </summary>
    public class GMGame : fgGameMode
    {
        #region members
        //balls global variables
        public Vector2 BallGravity = new Vector2(0.0f,Globals.GRAVITY_POWER);

        //levels
        private Level _level;
        public Level Level { get { return _level; } set { _level = value; } }
        private Receivers _receivers;
        private Launchers _launchers;
        private Bonuses _bonuses;
        private Balls _balls;
        private Joints _joints;
        private Score _score;
        private VelocityGrid _velocity_grid;
        private Items _items;
        private Rewards _rewards;
        private AnimTexts _anim_texts;
        /// <summary>
        /// Separate content manager sharing the game's service provider and root folder, so
        /// _LoadLevel can unload the previous level's assets without releasing anything loaded
        /// through the mode's own Content. It is built in a field initializer, so fgGame.Get must
        /// already exist when GMGame is constructed.
        /// </summary>
        private ContentManager _level_content = new ContentManager(fgGame.Get.Content.ServiceProvider, fgGame.Get.Content.RootDirectory);
        
        public Balls Balls { get { return _balls; } }
        public Joints Joints { get { return _joints; } }
        public Launchers Launchers { get { return _launchers; } }
        public Score Score { get { return _score; } }
        public Receivers Receivers { get { return _receivers; } }
        public VelocityGrid VelocityGrid { get { return _velocity_grid; } }
        public Items Items { get { return _items; } }
        public Rewards Rewards { get { return _rewards; } }
        public Bonuses Bonuses { get { return _bonuses; } }
        public AnimTexts AnimTexts { get { return _anim_texts; } }

        //collision group management
        private Box2D.XNA.Filter[] _collision_groups;
        /// <summary>
        /// One filter per CollisionGroup value, indexed by the enum's integer; the table is only
        /// built in LoadContent. Its elements are assigned field by field without being allocated,
        /// so Filter is a value type and callers get a copy that they can pass to SetFilter without
        /// altering the table.
        /// </summary>
        public Box2D.XNA.Filter GetCollisionGroup(CollisionGroup g){ return _collision_groups[(int)g]; }

        //walls
        private List<fgPhysDyna> _walls = new List<fgPhysDyna>();
        /// <summary>
        /// Floor bodies exist only on gravity-free levels; PrepareForGame terminates them through
        /// _TermFloor and rebuilds them for each level.
        /// </summary>
        private List<fgPhysDyna> _floor = new List<fgPhysDyna>();
        /// <summary>
        /// Holds two horizontal lines at the gravity-free top and bottom bounds; they are rebuilt
        /// in PrepareForGame and exposed through NoGravityBorders.
        /// </summary>
        private List<RoundLine> _no_gravity_borders = new List<RoundLine>();  //so we don't waste renderling on level with gravity (backgrounds)
        public List<RoundLine> NoGravityBorders { get { return _no_gravity_borders; } }

        //end of level
        private EOLDialog _EOL_stats = new EOLDialog();
        private fgMenuDialog _EOL_stats_multi;
        private fgMenuDialog _EOL_menu;
        private fgMenuDialog _EOL_EOG;
        private fgMenuDialog _EOL_menu_multi;

        //score stats
        private List<fgMenuDialog> _eol_dialogs = new List<fgMenuDialog>();
        /// <summary>
        /// Index into _eol_dialogs of the dialog now shown. An empty list means the level has not
        /// ended, and both end-of-level methods check this before building it again.
        /// </summary>
        private int _cur_eol_dialog;
        fgMenuDialog _pause;
        fgMenuDialog _lose_dialog;

        //options
        private bool _options_closed = false;
        /// <summary>
        /// Options reports closing through OptionsClosed, which sets _options_closed; Update then
        /// reopens the pause dialog.
        /// </summary>
        private Options _options;

        //how to play
        private HowToPlay _htp;
        private Buy _buy;

        //stupid loopin sound
        private string _string_sound = null;
        /// <summary>
        /// Reused for every contact sound name so the name is built in place. Initial and maximum
        /// capacity are both 32 characters; the longest name built here, snd/ball_match9, has 15.
        /// </summary>
        private StringBuilder _string_builder_sound = new StringBuilder(32,32);

        //for coming back from trial state (hack)
        private bool _ignore_this_resume = false;

        //ranking requests
        RankingRequest _update_rankings;
        /// <summary>
        /// _GlobalRankingsCbk reads the rank back from this field when it fills the end-of-game
        /// dialog.
        /// </summary>
        RankingRequest _global_rankings;

        //particle systems
        public ParticleEffect SparkleFX;
        public ParticleEffect WindFX;
        public ParticleEffect NewLetterFX;
        public ParticleEffect BonusFX;
        public ParticleEffect BallHitFX;
        public ParticleEffect BallDestroyFX;
        public ParticleEffect BlackHoleFX;

        //threaded update!
        public ThreadUpdate1 ThreadUpdate1;
        #endregion

        /// <summary>
        /// Idle time in seconds for each launcher index since the last launch check fired; -1 means
        /// the next check fires at once. Update indexes it by launcher position, so there must be
        /// no more launchers than Globals.MAX_PLAYERS.
        /// </summary>
        private float[] _time_with_nothing_moving = new float[Globals.MAX_PLAYERS];

        private Vector2 p0 = new Vector2(100f,100f);
        private Vector2 p1 = new Vector2(980f, 420f);

        public GMGame()
        {
            // Stores this instance for Get. A threaded updater is created only when
            // ThreadUpdate1.Threaded is set; otherwise the field stays null and UnloadContent
            // skips aborting it.
            _this = this;

            //threaded update
            if (telvavo.ThreadUpdate1.Threaded)
                ThreadUpdate1 = new ThreadUpdate1();
        }

        #region levels
        /// <summary>
        /// Builds the asset name from a zero-based index: "level", then "M" for multiplayer, then
        /// index+1 padded to two digits. So (0, false) gives "level01" and (4, true) gives
        /// "levelM05".
        /// </summary>
        public static string GetLevelName(int i, bool multi){
            string s = "level";
            if(multi) s += "M";
            s += (i + 1).ToString("D2");
            return s;
        }
        public string GetLevelName() { return GetLevelName(_ilevel, fgPlayers.IsMultiplayer); }
        /// <summary>
        /// The level index is static, so it survives across GMGame instances and can be set through
        /// LevelId before the mode starts; Update loads that level lazily when no level exists yet.
        /// </summary>
        public static int LevelId { get { return _ilevel; } set { _ilevel = value; } }
        /// <summary>
        /// Stores the index and ends the current level. It then loads "lvl/" plus the name built
        /// for the current multiplayer state, and resets every manager for play. PrepareForGame
        /// must follow _LoadLevel because it reads the new Level's InitialTime and gravity setting.
        /// </summary>
        public void LoadLevel(int level)
        {
            _ilevel = level;     
            if (this.Level != null)
                this.Level.Term();
            _LoadLevel("lvl/" + GetLevelName(level, fgPlayers.IsMultiplayer));
            PrepareForGame();
        }

        public void PrepareForGame()
        {
            // Every launcher timer starts at -1, so Update prepares the first launch on its first
            // pass without waiting.
            for (int i = 0; i < _time_with_nothing_moving.Length; ++i)
                _time_with_nothing_moving[i] = -1;

            // Emptying the list lets the end-of-level methods run again for this level, since both
            // return early while it holds dialogs.
            _eol_dialogs.Clear();

            //prepare num peers
            this.Receivers.PrepareForGame();

            //prepare num peers
            this.Items.PrepareForGame();

            //prepare ball before level
            this.Balls.PrepareForGame();

            //prepare score parameters
            this.Score.PrepareForGame(this.Level.InitialTime);

            //velocity grid may have to be reset
            this.VelocityGrid.PrepareForGame();

            //reset anim texts
            _rewards.PrepareForGame();
            _bonuses.PrepareForGame();
            _anim_texts.PrepareForGame();

            //floor crap
            _TermFloor();
            // Gravity-free levels get two bodies 10 high and as wide as the space between the
            // borders. The bottom one is centered 5 past BOTTOM_BORDER_WHEN_NO_GRAVITY and the top
            // one 5 before TOP_BORDER_WHEN_NO_GRAVITY. Both use the FLOOR filter, and the two
            // RoundLines mark the same y values across the border width.
            if (this.Level.EGravity == EGravity.NONE)
            {
                //bottom floor
                fgPhysDyna f = new fgPhysDyna();
                float h = 10f;
                f.InitRectangle(0f, GetRightBorder() - GetLeftBorder(), h);
                f.Position = new Vector2(fgGame.TitleSafeArea.Center.X, Globals.BOTTOM_BORDER_WHEN_NO_GRAVITY + h/2.0f);
                f.SetFilter(GetCollisionGroup(CollisionGroup.FLOOR));
                _floor.Add(f);

                //top floor
                f = new fgPhysDyna();
                f.InitRectangle(0f, GetRightBorder() - GetLeftBorder(), h);
                f.Position = new Vector2(fgGame.TitleSafeArea.Center.X, Globals.TOP_BORDER_WHEN_NO_GRAVITY - h/2.0f);
                f.SetFilter(GetCollisionGroup(CollisionGroup.FLOOR));
                _floor.Add(f);

                //prevent borders from spawning on those floors
                _no_gravity_borders.Clear();
                _no_gravity_borders.Add( new RoundLine(new Vector2(Get.GetLeftBorder(), Globals.BOTTOM_BORDER_WHEN_NO_GRAVITY), new Vector2(Get.GetRightBorder(), Globals.BOTTOM_BORDER_WHEN_NO_GRAVITY)));
                _no_gravity_borders.Add( new RoundLine(new Vector2(Get.GetLeftBorder(), Globals.TOP_BORDER_WHEN_NO_GRAVITY), new Vector2(Get.GetRightBorder(), Globals.TOP_BORDER_WHEN_NO_GRAVITY)));
            }

            //clean song statics
            Game1.Get.PlayNextSong();
            // Starts the next song, then forces a full garbage collection while the level is still
            // loading.
            System.GC.Collect();
        }

        /// <summary>
        /// Calls Term on each floor body, then empties the list; with no floors it does nothing.
        /// </summary>
        private void _TermFloor(){
            for (int i = 0; i < _floor.Count; ++i)
            {
                _floor[i].Term();
            }
            _floor.Clear();
        }

        /// <summary>
        /// Unloading first releases the previous level's assets from the level content manager. The
        /// loaded LevelDef is then wrapped in a new Level that replaces the old one.
        /// </summary>
        private void _LoadLevel(string name){
            _level_content.Unload();
            LevelDef ld = _level_content.Load<LevelDef>(name);
            _level = new Level(ld);
            fgLogger.Log("LoadLevel " + name);
        }
        #endregion

        #region fgGameMode implementation

        public override void LoadContent()
        {
            // World gravity is zeroed on every level, including ones with gravity; Update calls
            // Balls.UpdateGravity and Bonuses.UpdateGravity every frame.
            fgPhys.Get.Gravity = new Vector2(0f, 0f);

            //preload globals
            if (!Globals.Get.Inited)
                Globals.Get.Init();

            //load particle systems
            SparkleFX = Content.Load<ParticleEffect>("prt/shinyball");
            // Each effect's first emitter gets its texture loaded by hand from prt/ plus the
            // emitter's asset name. The sparkle effect uses a fixed texture name instead, and the
            // new-letter effect has a second emitter that needs the same step.
            SparkleFX[0].ParticleTexture = Content.Load<Texture2D>("prt/sparkle");

            WindFX = Content.Load<ParticleEffect>("prt/wind");
            WindFX[0].ParticleTexture = Content.Load<Texture2D>("prt/" + WindFX[0].ParticleTextureAssetName);

            NewLetterFX = Content.Load<ParticleEffect>("prt/newletter");
            NewLetterFX[0].ParticleTexture = Content.Load<Texture2D>("prt/" + NewLetterFX[0].ParticleTextureAssetName);
            NewLetterFX[1].ParticleTexture = Content.Load<Texture2D>("prt/" + NewLetterFX[1].ParticleTextureAssetName);

            BonusFX = Content.Load<ParticleEffect>("prt/bonus");
            BonusFX[0].ParticleTexture = Content.Load<Texture2D>("prt/" + BonusFX[0].ParticleTextureAssetName);

            BallHitFX = Content.Load<ParticleEffect>("prt/ball_hit");
            BallHitFX[0].ParticleTexture = Content.Load<Texture2D>("prt/" + BallHitFX[0].ParticleTextureAssetName);
            // A minimum trigger period of 0 lets the hit effect fire again on every contact, with
            // no gap enforced between triggers.
            BallHitFX[0].MinimumTriggerPeriod = 0f;

            BlackHoleFX = Content.Load<ParticleEffect>("prt/blackhole");
            BlackHoleFX[0].ParticleTexture = Content.Load<Texture2D>("prt/" + BlackHoleFX[0].ParticleTextureAssetName);

            BallDestroyFX = Content.Load<ParticleEffect>("prt/ball_destroy");
            BallDestroyFX[0].ParticleTexture = Content.Load<Texture2D>("prt/" + BallDestroyFX[0].ParticleTextureAssetName);

            // The collision table must exist before _InitWalls and before any level body asks for
            // a filter through GetCollisionGroup.
            _InitCollisionGroups();

            //options
            _options = new Options();
            // The delegate only raises _options_closed; Update handles reopening the pause dialog.
            _options.OptionsClosed = new Options.OptionsClosedFunc(OptionsClosed);

            //how to play
            _htp = new HowToPlay();
            _htp.LoadContent();

            //buy
            _buy = new Buy();
            _buy.LoadContent();

            //Manager
            AddManager(_velocity_grid = new VelocityGrid());
            AddManager(_joints = new Joints());
            AddManager(_launchers = new Launchers());
            AddManager(_receivers = new Receivers());
            AddManager(_bonuses = new Bonuses());
            AddManager(_balls = new Balls());
            AddManager(new Background());
            AddManager(_score = new Score());
            AddManager(_items = new Items());
            AddManager(_anim_texts = new AnimTexts());
            AddManager(_rewards = new Rewards());
            // Walls use the WALLS filter and the border values, so they are built after the
            // collision table.
            _InitWalls();

            //end of level stats
            _EOL_stats.SetDialog(Content.Load<fgMenuDialog>("dlg/" + EOLDialog.DialogName));
            _EOL_stats.LoadContent();

            //end of level stats MULTI
            _EOL_stats_multi = Content.Load<fgMenuDialog>("dlg/" + EOLDialog.DialogNameMulti);
            // The multiplayer stats dialog is used directly, while the solo one is wrapped in
            // EOLDialog, which fills its values through Setup and RankingsUpdated.
            _EOL_stats_multi.LoadContent();

            //end of level stats
            _EOL_menu = Content.Load<fgMenuDialog>("dlg/EOLMenu");
            _EOL_menu.LoadContent();

            //end of level stats MULTI
            _EOL_menu_multi = Content.Load<fgMenuDialog>("dlg/EOLMenuMulti");
            _EOL_menu_multi.LoadContent();

            //pause dialog
            _pause = Content.Load<fgMenuDialog>("dlg/Pause");
            _pause.LoadContent();

            //pause dialog
            _lose_dialog = Content.Load<fgMenuDialog>("dlg/Lose");
            _lose_dialog.LoadContent();

            //end of level stats
            _EOL_EOG = Content.Load<fgMenuDialog>("dlg/" + EOLDialog.DialogNameEOG);
            _EOL_EOG.LoadContent();

            base.LoadContent();

            //show htp
            if (Game1.Get.Save.NbLevelsCompleted == 0 && !HowToPlay.ReadThisRun)
                _htp.Open();
        }

        public override void UnloadContent()
        {
            // After the base unload the cursor goes back to full opacity, since Update dims it to
            // 100 while no dialog is open.
            base.UnloadContent();

            //dispose shit brah
            fgInterface.Get.CursorAlpha = 255;

            // Releases the level, the level content, the walls and the floors, in that order; the
            // wall list is cleared only after each wall has been terminated.
            if (this.Level != null)
                this.Level.Term();
            _level_content.Unload();
            foreach (var w in _walls) w.Term();
            _TermFloor();
            _walls.Clear();

            //abort
            if(ThreadUpdate1 != null)
                ThreadUpdate1.Abort();

            // Get returns null from here on, so code that reaches the mode through Get must not
            // run once the mode is unloaded.
            _this = null;
        }

        /// <summary>
        /// Each group gets its own category bit (group 0 gets 1, group 3 gets 8) and an empty mask,
        /// so at first nothing collides; each _AddCollisionGroup pair then allows contact both
        /// ways. With groupIndex 0, Box2D decides contact from category and mask alone. Category
        /// bits are cast to ushort, so at most 16 groups fit.
        /// </summary>
        private void _InitCollisionGroups()
        {
            _collision_groups = new Box2D.XNA.Filter[(int)CollisionGroup.NB_COLLISION_GROUPS];

            //default goes against all
            for (int i = 0; i < (int)CollisionGroup.NB_COLLISION_GROUPS; ++i)
            {
                _collision_groups[i].categoryBits = (ushort)(0x1 << i);
                _collision_groups[i].maskBits = (ushort)(0x0);
                _collision_groups[i].groupIndex = 0;
            }

            // The pairs listed here are the only contacts. For instance, balls touch walls but
            // never the floor, and BONUS_PENETRATION touches only walls and buckets. Listing a
            // pair in either order has the same effect.
            _AddCollisionGroup(CollisionGroup.BALL, CollisionGroup.WALLS);
            _AddCollisionGroup(CollisionGroup.BALL, CollisionGroup.BALL);
            _AddCollisionGroup(CollisionGroup.BALL, CollisionGroup.TARGET);
            _AddCollisionGroup(CollisionGroup.BALL, CollisionGroup.OBJECT);
            _AddCollisionGroup(CollisionGroup.BALL, CollisionGroup.CIRCLE_CONC);
            _AddCollisionGroup(CollisionGroup.BALL, CollisionGroup.BUCKET);

            _AddCollisionGroup(CollisionGroup.OBJECT, CollisionGroup.FLOOR);
            _AddCollisionGroup(CollisionGroup.OBJECT, CollisionGroup.WALLS);
            _AddCollisionGroup(CollisionGroup.OBJECT, CollisionGroup.TARGET);
            _AddCollisionGroup(CollisionGroup.OBJECT, CollisionGroup.OBJECT);
            _AddCollisionGroup(CollisionGroup.OBJECT, CollisionGroup.CIRCLE_CONC);
            _AddCollisionGroup(CollisionGroup.OBJECT, CollisionGroup.BUCKET);

            _AddCollisionGroup(CollisionGroup.TARGET, CollisionGroup.TARGET);
            _AddCollisionGroup(CollisionGroup.TARGET, CollisionGroup.BUCKET);
            _AddCollisionGroup(CollisionGroup.TARGET, CollisionGroup.FLOOR);
            _AddCollisionGroup(CollisionGroup.TARGET, CollisionGroup.WALLS);

            _AddCollisionGroup(CollisionGroup.CIRCLE_CONC, CollisionGroup.WALLS);
            _AddCollisionGroup(CollisionGroup.CIRCLE_CONC, CollisionGroup.TARGET);
            _AddCollisionGroup(CollisionGroup.CIRCLE_CONC, CollisionGroup.BUCKET);

            _AddCollisionGroup(CollisionGroup.BALL_ONLY_BUCKET, CollisionGroup.WALLS);
            _AddCollisionGroup(CollisionGroup.BALL_ONLY_BUCKET, CollisionGroup.BALL);
            _AddCollisionGroup(CollisionGroup.BALL_ONLY_BUCKET, CollisionGroup.BUCKET);
            _AddCollisionGroup(CollisionGroup.BALL_ONLY_BUCKET, CollisionGroup.BALL_ONLY_BUCKET);

            _AddCollisionGroup(CollisionGroup.BONUS, CollisionGroup.WALLS);
            _AddCollisionGroup(CollisionGroup.BONUS, CollisionGroup.BALL);
            _AddCollisionGroup(CollisionGroup.BONUS, CollisionGroup.TARGET);
            _AddCollisionGroup(CollisionGroup.BONUS, CollisionGroup.OBJECT);
            _AddCollisionGroup(CollisionGroup.BONUS, CollisionGroup.CIRCLE_CONC);
            _AddCollisionGroup(CollisionGroup.BONUS, CollisionGroup.BUCKET);
            _AddCollisionGroup(CollisionGroup.BONUS, CollisionGroup.BALL_ONLY_BUCKET);
            _AddCollisionGroup(CollisionGroup.BONUS, CollisionGroup.BONUS);

            _AddCollisionGroup(CollisionGroup.BONUS_PENETRATION, CollisionGroup.WALLS);
            _AddCollisionGroup(CollisionGroup.BONUS_PENETRATION, CollisionGroup.BUCKET);
        }

        /// <summary>
        /// Adds each group's category bit to the other's mask. Box2D needs both masks to accept the
        /// other side before a contact happens, which is why both sides are set. A group paired
        /// with itself, such as BALL with BALL, gets its own bit in its own mask.
        /// </summary>
        private void _AddCollisionGroup(CollisionGroup g1, CollisionGroup g2)
        {
            _collision_groups[(int)g1].maskBits |= _collision_groups[(int)g2].categoryBits;
            _collision_groups[(int)g2].maskBits |= _collision_groups[(int)g1].categoryBits;
        }

        /// <summary>
        /// Builds two walls, left then right. Each is 200 wide and centered 100 beyond its border.
        /// The height is 1.5 times the screen height, and the center y works out to
        /// Receiver.YGuardBottom minus 0.75 of the screen height. With a 720-high screen that is a
        /// height of 1080, centered at YGuardBottom - 540.
        /// </summary>
        private void _InitWalls(){
            for (int i = 0; i < 2; ++i)
            {

                int w = fgGame.ScreenSize.Width;
                int h = fgGame.ScreenSize.Height;
                float wall_bump = 0.5f;

                float bottomy = h - Receiver.YGuardBottom;
                float bump_width = h*wall_bump;
                float bump_height = (h + bump_width);

                float[] xs = new float[]{ GetLeftBorder() - 100f, GetRightBorder() + 100 };
                float[] ys = new float[]{ h/2f - bottomy - bump_width*0.5f, h/2f - bottomy - bump_width*0.5f };
                float[] ws = new float[]{ 200f, 200f };
                float[] hs = new float[]{ bump_height, bump_height };

                fgPhysDyna wall = new fgPhysDyna();
                wall.InitRectangle(0f, ws[i], hs[i]);
                wall.Position = new Vector2(xs[i], ys[i]);
                wall.SetFilter( GetCollisionGroup(CollisionGroup.WALLS) );
                _walls.Add(wall);
            }
        }

        /// <summary>
        /// The left border sits a fixed 172 from the screen edge and the right border mirrors it,
        /// so on a 1280-wide screen the play area runs from 172 to 1108.
        /// </summary>
        public float GetLeftBorder()
        {
            return 172.0f;
        }

        public float GetRightBorder()
        {
            return fgGame.ScreenSize.Width - GetLeftBorder();
        }

        #endregion

        /// <summary>
        /// Sets the paused flag and disables physics and particles together. Opening the pause
        /// dialog does not call this; only losing focus to another screen does, in Update.
        /// </summary>
        private void _Pause()
        {
            _b_paused = true;
            fgPhys.Get.Enabled = false;
            fgParticles.Get.Enabled = false;
        }

        /// <summary>
        /// Dialog messages go to UICallback, and the buy button is enabled only in trial mode.
        /// </summary>
        private void _OpenPauseDialog()
        {
            _pause.Open(new fgUIMessageCbk(UICallback));
            _pause.FindButtonByMessage("buy").Enabled = fgGame.Get.IsTrialMode();
        }

        private void _UnPause()
        {
            _b_paused = false;
            fgParticles.Get.Enabled = true;
            fgPhys.Get.Enabled = true;
        }

        private void _ClosePauseDialog()
        {
            _pause.Close();
        }

        /// <summary>
        /// True while the how-to-play, buy or pause dialog, or any end-of-level dialog, is open;
        /// the options screen and the lose dialog are not checked. Update uses it to set the cursor
        /// opacity.
        /// </summary>
        public bool IsAnyDialogOpen
        {
            get
            {
                if (_htp.IsOpen) return true;
                if (_buy.IsOpen) return true;
                if (_pause.IsOpen) return true;
                for (int i = 0; i < _eol_dialogs.Count; ++i)
                    if (_eol_dialogs[i].IsOpen) return true;
                return false;
            }
        }

        /// <summary>
        /// Caches the trial-mode answer: UNK means not yet asked, YESTRI means trial, NOTRI means
        /// not trial.
        /// </summary>
        enum EPatateCache{
            UNK, // game start
            YESTRI,
            NOTRI
        };
        private EPatateCache _patate_cache;
        /// <summary>
        /// The instance returned by Get.
        /// </summary>
        private static GMGame _this;

        /// <summary>
        /// Dialogs update on every frame, even while another screen has focus. The level, gravity,
        /// launch decisions and the base update of the managers run only when no other screen has
        /// focus.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            ProfInfo pi = fgProfile.Get.BeginProf("GMGame.U");

            //draw cursor if dialog not open
            fgInterface.Get.CursorAlpha = IsAnyDialogOpen ? (byte)255 : (byte)100;

            //trial patate
            if(_patate_cache == EPatateCache.UNK)
                _patate_cache = fgGame.Get.IsTrialMode() ? EPatateCache.YESTRI : EPatateCache.NOTRI;
            // In trial mode, once LevelId passes 5 and unless the new game mode id is 2, the buy
            // screen is opened.
            if (_patate_cache == EPatateCache.YESTRI && LevelId > 5 && !_buy.IsOpen && fgGame.Get.NewGameModeId != 2)
            {
                _buy.Open(false, true, null);
            }
            // While the buy screen is open the cache is reset each frame, so the trial state is
            // asked again. Once IsTrialMode returns false the cache becomes NOTRI and the screen
            // stops being reopened.
            if (_buy.IsOpen)
                _patate_cache = EPatateCache.UNK;

            #region cheat_spoiled_bastards
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // With Globals.Cheat set and outside trial mode, the triggers reload the previous or
            // next level; the left trigger stops at level 0.
            if (Globals.Cheat && !fgGame.Get.IsTrialMode())
            {
                if (fgInput.Get.IsButtonPressed(Buttons.LeftTrigger) && _ilevel > 0)
                    LoadLevel(_ilevel - 1);
                if (fgInput.Get.IsButtonPressed(Buttons.RightTrigger) && _ilevel <= 30)
                    LoadLevel(_ilevel + 1);
            }
            #endregion

            #region pause
            //we should pause
            if (otherScreenHasFocus && !_b_paused)
                _Pause();

            //we should unpause
            if (!otherScreenHasFocus && _b_paused)
                _UnPause();

            //update options first
            _options.Update(dt);

            //update htp
            _htp.Update(dt);

            //update eol stats
            _EOL_stats.Update(dt);

            //update buy
            _buy.Update(dt);

            //pause ?
            if (!_options_closed)
            {
                //if pause, give focus to pause dialog
                if (_pause.IsOpen)
                {
                    // While the pause dialog is open, the unpause input acts as if the dialog's
                    // GlobalBMessage had been chosen and sends it through UICallback.
                    if (fgInterface.UnPauseIsPressed())
                    {
                        UICallback(_pause, _pause.GlobalBMessage);
                    }
                }
            }
            else
            {
                // The options screen closed since the last frame, so the pause dialog it was
                // opened from is shown again and the flag is cleared.
                _OpenPauseDialog();
                _options_closed = false;
            }
            #endregion

            //is there no open dialogs
            if (!otherScreenHasFocus)
            {

                //open dialog
                if (!_pause.IsOpen && fgInterface.PauseIsPressed())
                    _OpenPauseDialog();
                
                //obligatory load level 0
                if (_level == null)
                    LoadLevel(_ilevel);

                //update item level wapper
                if (Level != null)
                    Level.Refresh(dt);

                //launcher gravity
                Balls.UpdateGravity();

                //bonus gravity
                Bonuses.UpdateGravity();

                //verify if we should lauch next ball
                for(int i=0; i < Launchers.LaunchersList.Count; ++i){
                    // Launcher i, timer i and receiver i share one index. A launcher is only
                    // considered once it holds no ball and no non-bucket ball of its colors is
                    // moving.
                    Launcher l = Launchers.LaunchersList[i];

                    //if launcher has no ball, and no non bucket balls are moving
                    if (!l.HasBall() && !Balls.IsAnyNonBucketBallMovingOfGivenColors(l.ColorList))
                    {
                        //test if enough time passed (1 or 2.5 seconds)
                        bool all_bloom_found = Score.AllBloomBallsFound;
                        // The timer advances only while this idle condition holds. Movement pauses
                        // it without clearing it, and it returns to 0 only when it fires.
                        if (_time_with_nothing_moving[i] != -1)
                        {
                            _time_with_nothing_moving[i] += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        }
                        // Fires when the timer is -1 (the first pass after PrepareForGame) or has
                        // passed TIME_BEFORE_END_OF_LEVEL. While bloom balls remain, it also fires
                        // once the timer passes TIME_BEFORE_PREPARING_A_NEW_LAUNCH. Once all bloom
                        // balls are found, only the end-of-level wait applies.
                        if ((_time_with_nothing_moving[i] > Globals.TIME_BEFORE_PREPARING_A_NEW_LAUNCH && !all_bloom_found) || (_time_with_nothing_moving[i] > Globals.TIME_BEFORE_END_OF_LEVEL || _time_with_nothing_moving[i] == -1f))
                        {
                            _time_with_nothing_moving[i] = 0f;

                            bool launch = true;

                            //prepare launch
                            Receivers.ReceiversList[i].PrepareNewLaunch();

                            //multiplayer lan
                            if (fgPlayers.IsMultiplayer)
                            {
                                // In multiplayer the launch still goes ahead. A player whose
                                // colors have no targets left wins, and the end-of-level method
                                // ignores later calls while its dialogs exist.
                                if (!Balls.IsAnyTargetRemainingOfGivenColors(l.ColorList))
                                {
                                    _LaunchEndOfLevelDialogsAndSaveMulti(i);
                                }
                            }
                            else
                            {
                                Score.PrepareNewLaunch();

                                //all board are cleared
                                if (all_bloom_found)
                                {
                                    // Solo ends in a win as soon as all bloom balls are found, and
                                    // no further launch is prepared.
                                    _LaunchEndOfLevelDialogsAndSaveSolo();
                                    launch = false;
                                }
                                //check time before launch
                                else if (this.Score.RemainingTime <= 0 && !Balls.BallInBucketGivingTime)
                                {
                                    // Time ran out with no ball in a bucket giving time. The lose
                                    // dialog and its sound come only once, guarded by IsOpen,
                                    // because this check fires again after every idle wait while
                                    // the dialog is open.
                                    if (!_lose_dialog.IsOpen)
                                    {
                                        _lose_dialog.Open(new fgUIMessageCbk(UICallback));
                                        Game1.Get.PlaySound("snd/eol_lose");
                                    }

                                    //prevent ball launch
                                    launch = false;
                                }
                            }

                            //prepare launch balls & launcher
                            if (launch)
                            {
                                // Balls are prepared before the launcher, and only when no end
                                // condition blocked the launch.
                                Balls.PrepareNewLaunch();
                                l.PrepareNewLaunch();
                            }
                        }
                    }
                }
                // Managers update only while no other screen has focus, so they stop together with
                // the pause set at the top of Update.
                base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            }

            pi.EndProf();
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        #region dialogs
        /// <summary>
        /// Backing out of the buy screen marks the next "resume" message to be ignored once, so
        /// that resume leaves the pause dialog open.
        /// </summary>
        public void BuyCallback(string msg)
        {
            if (msg == "back")
            {
                //we still don't play yet so don't resume
                _ignore_this_resume = true;
            }
        }

        /// <summary>
        /// Handles each dialog message and returns true when it is recognised, false otherwise;
        /// some messages recurse into another branch with the same sender.
        /// </summary>
        public bool UICallback(fgMenuDialog sender, string msg)
        {
            //end of level dialogs navigation
            if (msg.Contains("eol "))
            {
                // Any message containing "eol " closes the sender; "eol next" and "eol prev" move
                // the index, and every such message then reopens the dialog at that index. With
                // three dialogs at index 2, "eol next" gives 3, which is past the end, so it is
                // handled as "nextlevel".
                sender.Close();

                //logic insane i know
                if (msg == "eol next")
                {
                    _cur_eol_dialog++;
                    if (_cur_eol_dialog >= _eol_dialogs.Count)
                    {
                        return UICallback(sender, "nextlevel");
                    }
                }
                else if (msg == "eol prev")
                    _cur_eol_dialog--;

                _OpenEOLDialog();
                return true;
            }

            //next level
            if (msg == "nextlevel" || msg == "skip")
            {
                if (fgPlayers.IsMultiplayer)
                {
                    // Multiplayer wraps past the last duo level back to level 0 through the
                    // modulo.
                    LoadLevel((_ilevel + 1) % Globals.NB_DUO_LEVELS);
                    sender.Close();
                    return true;
                }
                else
                {
                    // Solo advances while the index is below 34; from 34 on it goes the main-menu
                    // way.
                    if (_ilevel < 34)
                    {
                        LoadLevel(_ilevel + 1);
                        sender.Close();
                        return true;
                    }
                    else
                        return UICallback(sender, "mainmenu");
                }
            }

            // "retry", "replaylevel" and "restart" all reload the current index; "restart" closes
            // the pause dialog instead of the sender.
            if (msg == "retry")
            {
                LoadLevel(_ilevel);
                sender.Close();
                return true;
            }

            if (msg == "replaylevel")
            {
                LoadLevel(_ilevel);
                sender.Close();
                return true;
            }

            if (msg == "resume")
            {
                // A resume that follows backing out of the buy screen only clears the flag, so the
                // pause dialog stays open.
                if (_ignore_this_resume)
                {
                    _ignore_this_resume = false;
                }
                else
                {
                    _ClosePauseDialog();
                }
                return true;
            }


            if (msg == "restart")
            {
                LoadLevel(_ilevel);
                _ClosePauseDialog();
                return true;
            }

            if (msg == "mainmenu")
            {
                sender.Close();
                fgGame.Get.SetGameModeId(Game1.GAME_MODE_MAINMENU);
                return true;
            }

            if (msg == "options")
            {
                //will reopen when we come back
                _options_closed = false;

                _pause.Close();
                _options.Open(EBGFX.BLOOM);
                return true;
            }


            if (msg == "buy")
            {
                _buy.Open(false, false, BuyCallback);
                return true;
            }

            if (msg == "howtoplay")
            {
                _htp.Open();
                return true;
            }

            if (msg == "random")
            {
                if (fgPlayers.IsMultiplayer)
                {
                    // RangeRand(0,4) picks from the multiplayer maps, matching the % NB_DUO_LEVELS
                    // wrap above.
                    _ilevel = fgMath.RangeRand(0,4);
                }
                // In solo the current index is reloaded unchanged.
                LoadLevel(_ilevel);
                sender.Close();
                _ClosePauseDialog();
                return true;
            }

            if (msg == "rankings")
            {
                // While the end-of-game dialog is open, -1 is passed, the same index used for the
                // global rankings request; otherwise the current level's rankings open.
                Game1.Get.Rankings.Open(_EOL_EOG.IsOpen ? -1 : _ilevel);
                return true;
            }
            

            return false;
        }

        /// <summary>
        /// Runs only once per level: while _eol_dialogs holds anything it returns at once. It
        /// credits the win, counts the game and saves. It then builds the sequence of multiplayer
        /// stats, one reward dialog per reward and the multiplayer menu, fills the stats values and
        /// opens the first dialog.
        /// </summary>
        private void _LaunchEndOfLevelDialogsAndSaveMulti(int winner){
            if (_eol_dialogs.Count != 0)
                return;

            Score.Players[winner].AddWin();
            Game1.Get.Save.MultiplayersGames++;

            //add dialogs
            int nb_rewards = Rewards.LevelCompleted();
            Game1.Get.SaveGame();

            _eol_dialogs.Add(_EOL_stats_multi);
            for (int i = 0; i < nb_rewards; ++i)
            {
                fgMenuDialog d = new fgMenuDialog(Rewards.Dialog);
                d.LoadContent();
                _eol_dialogs.Add(d);
            }
            _eol_dialogs.Add(_EOL_menu_multi);

            //set variables
            _EOL_stats_multi.Variables.Clear();
            _EOL_stats_multi.Variables.Add(new fgTextVariables("PlayerWins0", fgPlayers.PlayersList[winner].Name));
            _EOL_stats_multi.Variables.Add(new fgTextVariables("m_Time", fgGenerics.TimePrettyPrintMS(GMGame.Get.Score.ElapsedTime, false)));
            // Per-player values get a 1-based suffix, so player 0 fills m_RemBalls1, m_Wins1,
            // m_Shots1 and m_ObjCaught1; launcher i supplies the colors counted for player i.
            for (int i = 0; i < fgPlayers.NB_PLAYERS; ++i)
            {
                string n = (i + 1).ToString();
                _EOL_stats_multi.Variables.Add(new fgTextVariables("m_RemBalls" + n, Balls.GetNbTargetsOfGivenColors(Launchers.LaunchersList[i].ColorList).ToString()));
                _EOL_stats_multi.Variables.Add(new fgTextVariables("m_Wins" + n, Score.Players[i].Wins.ToString()));
                _EOL_stats_multi.Variables.Add(new fgTextVariables("m_Shots" + n, Score.Players[i].Shots.ToString()));
                _EOL_stats_multi.Variables.Add(new fgTextVariables("m_ObjCaught" + n, Score.Players[i].Caughts.ToString()));
            }

            //fade out song
            fgAudio.Get.FadeSong(0, TimeSpan.FromSeconds(0.5));

            _cur_eol_dialog = 0;
            _OpenEOLDialog();
        }

        /// <summary>
        /// Also runs only once per level. It places the stats dialog first, records a new best
        /// score and sends the local ranking request. It then adds one dialog per reward, plus the
        /// end-of-game dialog when a reward is THE_END, saves, and opens the first dialog.
        /// </summary>
        private void _LaunchEndOfLevelDialogsAndSaveSolo()
        {
            if (_eol_dialogs.Count != 0)
                return;

            _eol_dialogs.Add(_EOL_stats.Dialog);

            //save new alltime over the actual level
            _EOL_stats.Setup(Score, Level, _ilevel);

            int nb_rewards = 0;

            //save new best score
            if (_ilevel >= 0)
            {
                LevelSave ls = Game1.Get.Save.Levels[_ilevel];
                // A stored best of 0 counts as no best yet, so any score replaces it; otherwise
                // only a higher score does. The other stats are written only together with a new
                // best.
                if (ls.best_score == 0 || ls.best_score < Score.LevelStat.Score)
                {
                    ls.best_score = Score.LevelStat.Score;

                    int total = Get.Score.LevelStat.MissedBalls + Get.Score.LevelStat.CaughtBalls;
                    // The caught percentage uses integer division: 7 caught and 3 missed give 700
                    // / 10 = 70. With no balls at all the total becomes 1, giving 0 instead of a
                    // division by zero.
                    if (total == 0) total = 1;
                    int percd = Get.Score.LevelStat.CaughtBalls * 100 / total;

                    ls.caught_percentage = percd;
                    ls.shots = Score.LevelStat.LaunchedBalls;
                    // The elapsed time is stored truncated to whole units by the int cast.
                    ls.time = (int)Score.ElapsedTime;
                }

                //add dialogs
                nb_rewards = Rewards.LevelCompleted();

                //save to local rankings
                _update_rankings = new RankingRequest();
                // The level save is sent as the request data, and the callback hands the resulting
                // page to the stats dialog when the request finishes.
                _update_rankings.SendRequest(_ilevel, delegate(bool success, object user, RankingRequest rr)
                {
                    _EOL_stats.RankingsUpdated(success, rr.RankingPage);
                }, ls, "EOL");
            }

            //eog ?
            bool eog = false;
            for (int i = 0; i < nb_rewards; ++i)
            {
                fgMenuDialog d = new fgMenuDialog(Rewards.Dialog);
                d.LoadContent();
                _eol_dialogs.Add(d);
                // A THE_END reward among this level's rewards adds the end-of-game dialog after
                // all reward dialogs.
                if (Rewards.GetRewardUnlockedThisLevel(i) == ERewards.THE_END)
                {
                    eog = true;
                }
            }

            //benefit
            if (eog)
            {
                _eol_dialogs.Add(_EOL_EOG);
                // The rank shows "--" until _GlobalRankingsCbk receives a valid rank from the
                // global request sent with index -1.
                _EOL_EOG.SetVariable("m_Rank", "--");

                _global_rankings = new RankingRequest();
                _global_rankings.SendRequest(-1, _GlobalRankingsCbk, Game1.Get.Save.GenerateGlobalLevelSave(), "EOG");
            }

            //save :P
            Game1.Get.SaveGame();

            fgLogger.Log("End of Level" + (eog ? "EOG!" : ""));
            fgLogger.Log("Stats: " + Score.LevelStat);
            fgLogger.Log("Save:  " + Game1.Get.Save.Levels[_ilevel]);

            _cur_eol_dialog = 0;

            //fade out song
            fgAudio.Get.FadeSong(0, TimeSpan.FromSeconds(0.5));

            _OpenEOLDialog();
        }

        private void _GlobalRankingsCbk(bool success, object user, RankingRequest rr)
        {
            // The rank is written only on success with a page whose local rank is not -1;
            // otherwise "--" stays.
            if (success && rr.RankingPage != null && rr.RankingPage.LocalPlayerRank != -1)
            {
                _EOL_EOG.SetVariable("m_Rank", "#" + _global_rankings.RankingPage.LocalPlayerRank.ToString());
            }
        }

        /// <summary>
        /// Index 0 is the stats dialog, and index k of 1 or more maps to reward k-1; for [stats,
        /// reward, reward, menu], index 2 shows reward 1. When that reward is not UNKNOWN, the
        /// dialog's variables are replaced with its title and description and the reward sound
        /// plays.
        /// </summary>
        private void _OpenEOLDialog()
        {
            fgMenuDialog d = _eol_dialogs[_cur_eol_dialog];

            //modify reward unlocked
            if (_cur_eol_dialog >= 1 && _cur_eol_dialog < _eol_dialogs.Count)
            {
                ERewards r = Rewards.GetRewardUnlockedThisLevel(_cur_eol_dialog - 1);
                if (r != ERewards.UNKNOWN)
                {
                    d.Variables.Clear();
                    Rewards.AddTitleDescVariables(d, r);
                    Game1.Get.PlaySound("snd/reward");
                }
            }

            d.Open(new fgUIMessageCbk(UICallback));
        }
        #endregion

        private void OptionsClosed()
        {
            _options_closed = true;
        }

        /// <summary>
        /// Static, so the level index persists when a new GMGame is created.
        /// </summary>
        private static int _ilevel;
        private bool _b_paused;

        public void Vibrate(PlayerIndex pi, float time, float low, float high)
        {

        }

        /// <summary>
        /// Builds a sound name from the two contacting objects in the shared builder, then plays
        /// snd/ plus that name, panned by contact x with volume capped at 1. An empty name plays
        /// nothing.
        /// </summary>
        public void PlayContactSound(Object o1, Object o2, Vector2 contact, float vol)
        {
            //HACK
            if (_string_sound == null)
            {
                // On the first call _string_sound is filled from the emptied builder; every call
                // then empties the builder before building a name.
                _string_builder_sound.Length = 0;
                _string_sound = _string_builder_sound.StringBuilderToString();
            }
            _string_builder_sound.Length = 0;
            //HACK

            //does multiple lines and multiple words in contacts
            EObjectType o1_type = EObjectType.OT_INVALID;
            // Objects that are not a Ball keep OT_INVALID, and the last branch below turns any
            // such contact into the wood sound.
            EObjectType o2_type = EObjectType.OT_INVALID;
            bool match = false;

            //if a ball, get object id
            if (o1 is Ball)
            {
                o1_type = (o1 as Ball).ObjectType;
            }
            if (o2 is Ball)
            {
                o2_type = (o2 as Ball).ObjectType;
            }

            //a ghost sounds like a target
            if (o1_type == EObjectType.OT_GHOST) o1_type = EObjectType.OT_TARGET;
            if (o2_type == EObjectType.OT_GHOST) o2_type = EObjectType.OT_TARGET;

            //if two balls get respective type
            if ((o1_type == EObjectType.OT_TARGET && o2_type == EObjectType.OT_BALL) ||
                (o2_type == EObjectType.OT_TARGET && o1_type == EObjectType.OT_BALL))
            {
                // A match needs one ball and one target, ghosts included, of the same color.
                if ((o1 as Ball).BallColor == (o2 as Ball).BallColor)
                    match = true;
            }

            //ball against ball
            if ((o1_type == EObjectType.OT_BALL || o1_type == EObjectType.OT_TARGET) && (o2_type == EObjectType.OT_BALL || o2_type == EObjectType.OT_TARGET))
            {
                // Two balls or targets that are both outside buckets give ball or ball_match; if
                // either is in a bucket nothing is added here.
                if (!(o1 as Ball).InBucket && !(o2 as Ball).InBucket){
                    if (match)
                        _string_builder_sound.Append("ball_match");
                    else
                        _string_builder_sound.Append("ball");
                }
            }
            // Only one of these branches applies, in order: bumper, switch, receiver, then wood
            // for any contact with a non-Ball. A ball-on-ball contact reaches none of them. A
            // receiver hit by a ball whose sound already played also adds nothing, so no sound
            // plays.
            if (o1_type == EObjectType.OT_OBJECT && (o1 as Ball).IsBumper ||
                o2_type == EObjectType.OT_OBJECT && (o2 as Ball).IsBumper)
            {
                _string_builder_sound.Append("bumper");
            }
            else if (o1_type == EObjectType.OT_OBJECT && (o1 as Ball).Shape == EBallShape.SWITCH_SWITCH || o2_type == EObjectType.OT_OBJECT && (o2 as Ball).Shape == EBallShape.SWITCH_SWITCH)
            {
                // The switch is whichever side is the object.
                Ball b = o1_type == EObjectType.OT_OBJECT ? (o1 as Ball) : (o2 as Ball);
                // A switch gives its new-ball sound only once, and only while it is on.
                // After that it sounds like a plain ball hit.
                if (!b.BucketSoundPlayed && !b.SwitchIsOff)
                {
                    _string_builder_sound.Append("launcher_newball");
                    b.BucketSoundPlayed = true;
                }
                else
                {
                    _string_builder_sound.Append("ball");
                }
            }
            else if (o1 is Receiver && o2_type == EObjectType.OT_BALL ||
                o2 is Receiver && o1_type == EObjectType.OT_BALL)
            {
                // The ball is whichever side has a type, since the Receiver side stays OT_INVALID.
                Ball b = o1_type != EObjectType.OT_INVALID ? (o1 as Ball) : (o2 as Ball);
                if (!b.BucketSoundPlayed)
                {
                    b.BucketSoundPlayed = true;
                    _string_builder_sound.Append("receiver");
                }
            }
            else if (o1_type == EObjectType.OT_INVALID || o2_type == EObjectType.OT_INVALID)
            {
                _string_builder_sound.Append("wood");
            }
            _string_sound = _string_builder_sound.StringBuilderToString();

            //add matching collisions count
            if(_string_sound == "ball_match"){
                // The matching-collision count is clamped to 0..9 and appended as one digit, so 12
                // gives ball_match9 and a negative count gives ball_match0.
                int n = Get.Score.BallStat.MatchingCollisions;
                if (n > 9)
                    n = 9;
                if (n < 0)
                    n = 0;
                _string_builder_sound.ConcatFormat("{0}", n);
            }

            _string_sound = _string_builder_sound.StringBuilderToString();
            if (_string_sound != "")
            {
                _string_builder_sound.Insert(0, "snd/");
                _string_sound = _string_builder_sound.StringBuilderToString();

                // The contact x is clamped to the borders and mapped onto -1..1, so the left
                // border pans fully left, the right border fully right and the middle to center.
                float x = fgMath.Clamp(contact.X, Get.GetLeftBorder(), Get.GetRightBorder());
                float pan = fgMath.Lerp(x, Get.GetLeftBorder(), Get.GetRightBorder(), -1.0f, 1.0f);
                // Volume above 1 is capped; lower values pass unchanged.
                if (vol > 1f) vol = 1f;
                Game1.Get.PlaySound(_string_sound, vol, 0f, pan, false);
            }
        }


        /// <summary>
        /// Null before any GMGame is constructed and after UnloadContent.
        /// </summary>
        public static GMGame Get { get { return _this; } }
    }
}
