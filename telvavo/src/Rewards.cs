/*
 * Tracks achievement rewards and shows them. After each level, LevelCompleted adds the level's
 * totals to the save, checks each reward's threshold, and unlocks any reward not yet unlocked. An
 * unlocked reward is recorded both in the save and in a per-level list that callers read by index.
 * PrepareForGame empties that list, so it holds only the rewards gained since the last call.
 * LoadContent must run first, because it loads the dialogs and the icon font. The full page draws
 * one glyph per reward, and a mouse hit-test picks which button has focus.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using velralix;
using Color = Microsoft.Xna.Framework.Color;

namespace telvavo
{
    public class Rewards: fgManager
    {
        private const int TOP_SCORER_PTS = 200000;
        private const float JUST_IN_TIME_TIME = 10F;
        private const int CATCHER_CAUGHTS = 500;
        private const int FIVE_NBLEVELS = 5;
        private const int FAST_SHOTS = 7;
        private const int MULTIPLAYER_GAMES = 10;
        /// <summary>
        /// TimePlayed is compared against this value times 60, so it is counted in seconds. 300
        /// minutes is 18000 seconds.
        /// </summary>
        private const int CANT_STOP_MINUTES = 300;
        private const int SHOOTER_SHOTS = 500;
        private const int BRONZE_MEDAL_POINTS = 500000;
        private const int SILVER_MEDAL_POINTS = 1000000;
        private const int GOLD_MEDAL_POINTS = 2000000;
        private const int THE_END_NBLEVELS = Globals.NB_SOLO_LEVELS;

        /// <summary>
        /// Both arrays are indexed by a reward cast to int, so their entry order must match
        /// ERewards. The SEL entry at index 16 marks the focused button.
        /// </summary>
        public static readonly string[] s_RewardIds = { "Beg", "Sco", "Jus", "Fas", "End", "Mul", "Cat", "Cle", "Fiv", "2i1", "CnS", "Sho", "Me3", "Me2", "Me1", "UNK", "SEL" };

        /// <summary>
        /// Glyphs from the rewards icon font, one per entry of s_RewardIds.
        /// </summary>
        public static readonly string[] s_RewardChars = { " ", "!", "\"", "#", "$", "%", "&", "'", "(", ")", ",", "-", ".", "/", "0", "+", "*" };

        /// <summary>
        /// Rewards unlocked since PrepareForGame, in unlock order.
        /// </summary>
        private List<ERewards>  _rewards_unlocked_this_level = new List<ERewards>();
        private SpriteFont      _icons_font;
        private fgMenuDialog    _rewards_dialog;
        private fgMenuDialog    _rewards_page;
        

        public const string DialogName = "RewardsPC";
        public const string WonDialogName = "RewardWonPC";



        public SpriteFont IconsFont { get { return _icons_font; } }

        public fgMenuDialog Dialog { get { return _rewards_dialog; } }

        public ERewards GetRewardUnlockedThisLevel(int i)
        {
            // An index past the end gives UNKNOWN, but a negative index still throws.
            if (i >= _rewards_unlocked_this_level.Count) return ERewards.UNKNOWN; 
            return _rewards_unlocked_this_level[i];
        }


        public bool TwoInOneDone { get; set; }

        public override void LoadContent()
        {
            _rewards_dialog = GameMode.Content.Load<fgMenuDialog>("dlg/" + WonDialogName);
            _rewards_dialog.LoadContent();
            _rewards_page = GameMode.Content.Load<fgMenuDialog>("dlg/" + DialogName);
            _rewards_page.LoadContent();
            _rewards_page.DrawCallback = _PageDrawCbk;
            _rewards_page.FocusCallback = _FocusCbk;
            // Reward buttons are hidden and not drawn as buttons. Their positions are still used
            // for focus hit-testing and for placing the selection glyph.
            for(int i=0; i < _rewards_page.Items.Count; ++i)
            {
                if (_rewards_page.Items[i] is fgMenuButton && _rewards_page.Items[i].Id != "Back")
                    _rewards_page.Items[i].Visible = false;
            }

            _icons_font = GameMode.Content.Load<SpriteFont>("font/rewards");

            base.LoadContent();
 
        }

        public void OpenFullPage()
        {
            _rewards_page.Open(UICallback);
        }


        public bool UICallback(fgMenuDialog sender, string msg)
        {
            if (msg == "back")
            {
                _rewards_page.Close();
                return true;
            }
            return false;
        }

        private void _PageDrawCbk(fgMenuDialog md, SpriteBatch sb, Vector2 pos, byte alpha)
        {
            // i counts only g_AchLogo items, so the nth logo in Items order shows reward n.
            // Reordering the dialog's items changes which reward each logo shows.
            int i = 0;
            for (int k=0; k < md.Items.Count; ++k)
            {
                if (md.Items[k].Id.StartsWith("g_AchLogo"))
                {
                    bool unlocked = Game1.Get.Save.IsRewardUnlocked((ERewards)i);
                    if(md.Items[k] == md.FocusedButton)
                    {
                        // Variables are rebuilt only for the focused logo, and its locked or
                        // obtained text replaces m_Locked.
                        md.Variables.Clear();
                        AddTitleDescVariables(md, (ERewards)i);
                        if (!unlocked)
                        {
                            md.SetVariable("m_Locked", fgGame.Get.GetString("RewardLocked"));
                        }
                        else
                        {
                            // The stored unlock date is read as ticks.
                            DateTime reward_date = new DateTime(Game1.Get.Save.GetRewardUnlockedDate((ERewards)i));
                            string str = string.Format(fgGame.Get.GetString("RewardObtained"), reward_date.ToShortDateString());
                            md.SetVariable("m_Locked", str);
                        }
                    }
                    // A locked reward shows the UNKNOWN glyph instead of its own.
                    string icon = unlocked ? s_RewardChars[i] : s_RewardChars[(int)ERewards.UNKNOWN];//locked
                    fgInterface.Get.DrawText(sb, _icons_font, pos + md.Items[k].Pos, icon, md.Items[k].TextAlignment, new Color(255, 255, 255, (int)alpha));
                    ++i;
                }
            }
            if(md.FocusedButton != null && md.FocusedButton.Id != "Back")
            {
                // The factor sin*0.3+0.7 swings between 0.4 and 1.0, so an alpha of 255 pulses
                // between 102 and 255.
                alpha = (byte)(alpha * ((float)Math.Sin(fgGame.Get.GameTime.TotalGameTime.TotalSeconds * 10.0) * .3F + .7f));
                // The SEL glyph is drawn 12 pixels below the focused button.
                fgInterface.Get.DrawText(sb, _icons_font, pos + md.FocusedButton.Pos + new Vector2(0, 12), s_RewardChars[16], md.FocusedButton.TextAlignment, new Color(255, 255, 255, (int)alpha));
            }
            // With nothing focused, the title and description are blanked and a prompt string
            // takes their place.
            if(md.FocusedButton == null)
            {
                md.SetVariable("m_AchT", " ");
                md.SetVariable("m_Locked", fgGame.Get.GetString("OverReward"));
                md.SetVariable("m_AchD", " ");
            }
            md.GenerateTexts();
        }

        private fgMenuButton _FocusCbk(fgMenuDialog dialog, fgMenuButton focused)
        {
            // Unless Back is focused, focus follows the mouse. Each button's hit box is 128 by
            // 128, starting 64 left of its X and 178 above its Y. For a button at (300,400), the
            // box covers X 236 to 363 and Y 222 to 349. If no box contains the mouse, the result
            // is null, which makes the draw callback show the prompt.
            if(focused != _rewards_page.FindItemById("Back"))
            {
                Point tp = fgInput.Get.GetMousePoint();
                Rectangle r = new Rectangle(0, 0, 128, 128);
                for (int i = 0; i < _rewards_page.Items.Count; ++i)
                {
                    fgMenuButton btn = _rewards_page.Items[i] as fgMenuButton;
                    if (btn != null && btn.Id != "Back")
                    {
                        r.X = (int)btn.Pos.X - 64;
                        r.Y = (int)btn.Pos.Y - 128-50;
                        if (r.Contains(tp))
                            return btn;
                    }
                }
                return null;
            }
            return focused;
        }

        public void AddTitleDescVariables(fgMenuDialog md, ERewards rew)
        {
            // String keys are built as "Ach" + id + "T" or "D", for example AchBegT.
            md.SetVariable("m_AchT", fgGame.Get.GetString("Ach" + s_RewardIds[(int)rew] + "T"));
            // The dialog must contain an m_AchT item. The title is green when the reward is
            // unlocked and grey when locked.
            md.FindItemById("m_AchT").Color = (Game1.Get.Save.IsRewardUnlocked(rew)) ? new Color(144, 255, 144) : new Color(170, 170, 170);
            md.SetVariable("m_AchD", fgGame.Get.GetString("Ach" + s_RewardIds[(int)rew] + "D"));
            md.SetVariable("g_RewChar", s_RewardChars[(int)rew]);
        }

        private string _IdToChar(string rew_id)
        {
            // Linear search over the ids, giving a blank glyph when no id matches.
            for (int i = 0; i < s_RewardIds.Length; ++i)
            {
                if (s_RewardIds[i] == rew_id) return s_RewardChars[i];
            }
            return " ";
        }

        public void PrepareForGame()
        {
            _rewards_unlocked_this_level.Clear();
        }

        /// <summary>
        /// In single player, lifetime caught balls, shots and play time are added to the save
        /// before their checks, so the current level counts toward thresholds. A multiplayer game
        /// only increments the game counter.
        /// </summary>
        public int LevelCompleted()
        {
            Save save = Game1.Get.Save;

            if(!fgPlayers.IsMultiplayer)
            {
                if (!save.IsRewardUnlocked(ERewards.BEGINNING) && save.NbLevelsCompleted >= 1)
                    _UnlockReward(ERewards.BEGINNING);
                if (!save.IsRewardUnlocked(ERewards.TOP_SCORER) && GMGame.Get.Score.LevelStat.Score >= TOP_SCORER_PTS)
                    _UnlockReward(ERewards.TOP_SCORER);
                if (!save.IsRewardUnlocked(ERewards.JUST_IN_TIME) && GMGame.Get.Score.RemainingTime < JUST_IN_TIME_TIME)
                    _UnlockReward(ERewards.JUST_IN_TIME);
                if (!save.IsRewardUnlocked(ERewards.ALL_CLEAN) && !GMGame.Get.Balls.IsAnyTargetRemaining)
                    _UnlockReward(ERewards.ALL_CLEAN);
                // For example, 480 caught earlier plus 20 this level makes 500, which meets
                // CATCHER's >= test.
                save.TotalCaught += GMGame.Get.Score.LevelStat.CaughtBalls;
                if (!save.IsRewardUnlocked(ERewards.CATCHER) && save.TotalCaught >= CATCHER_CAUGHTS)
                    _UnlockReward(ERewards.CATCHER);
                if (!save.IsRewardUnlocked(ERewards.FAST) && GMGame.Get.Score.LevelStat.LaunchedBalls <= FAST_SHOTS)
                    _UnlockReward(ERewards.FAST);
                if (!save.IsRewardUnlocked(ERewards.FIVE) && save.NbLevelsCompleted >= FIVE_NBLEVELS)
                    _UnlockReward(ERewards.FIVE);
                if (!save.IsRewardUnlocked(ERewards.THE_END) && save.NbLevelsCompleted >= THE_END_NBLEVELS)
                    _UnlockReward(ERewards.THE_END);
                
                // TwoInOneDone is set elsewhere and is not cleared here.
                if (!save.IsRewardUnlocked(ERewards.TWO_IN_ONE) && TwoInOneDone)
                    _UnlockReward(ERewards.TWO_IN_ONE);

                save.Shots += GMGame.Get.Score.LevelStat.LaunchedBalls;
                
                // The test is strictly greater, so the 501st shot unlocks SHOOTER.
                if (!save.IsRewardUnlocked(ERewards.SHOOTER) && save.Shots > SHOOTER_SHOTS)
                    _UnlockReward(ERewards.SHOOTER);
                save.TimePlayed += GMGame.Get.Score.ElapsedTime;
                if (!save.IsRewardUnlocked(ERewards.CANT_STOP) && save.TimePlayed > CANT_STOP_MINUTES * 60F)
                    _UnlockReward(ERewards.CANT_STOP);

                // endgame medals

                int best_score = Game1.Get.Save.GenerateGlobalLevelSave().best_score;
                // Medal tests are also strictly greater. A best score of exactly 1,000,000 earns
                // bronze but not silver.
                if (!save.IsRewardUnlocked(ERewards.BRONZE_MEDAL) && best_score > BRONZE_MEDAL_POINTS)
                    _UnlockReward(ERewards.BRONZE_MEDAL);
                if (!save.IsRewardUnlocked(ERewards.SILVER_MEDAL) && best_score > SILVER_MEDAL_POINTS)
                    _UnlockReward(ERewards.SILVER_MEDAL);
                if (!save.IsRewardUnlocked(ERewards.GOLD_MEDAL) && best_score > GOLD_MEDAL_POINTS)
                    _UnlockReward(ERewards.GOLD_MEDAL);
            }
            else
            {
                save.MultiplayersGames += 1;//always 1 level
                if (!save.IsRewardUnlocked(ERewards.MULTIPLAYER) && save.MultiplayersGames >= MULTIPLAYER_GAMES)
                    _UnlockReward(ERewards.MULTIPLAYER);
            }
            // The count covers everything unlocked since PrepareForGame, not just this call,
            // because the list is not cleared here.
            return _rewards_unlocked_this_level.Count;
        }

        private void _UnlockReward(ERewards rew)
        {
            // Callers check IsRewardUnlocked first, so each reward enters the list and the save
            // only once.
            fgLogger.Log("Reward Unlocked: " + rew.ToString());
            _rewards_unlocked_this_level.Add(rew);
            Game1.Get.Save.SetRewardUnlocked(rew);
        }
    }
}
