/*
 * Drives an end-of-level results dialog. Setup fills the dialog's text variables with the level
 * stats, turns time, shots, catch rate and bloom balls caught into bonus points, adds them to the
 * level score, and records the score before and after. Update runs every frame: it reveals the
 * rows one after another with sounds, then counts the final score up from the pre-bonus to the
 * post-bonus value with a looping sound, and then shows the best score and rank. RankingsUpdated
 * may arrive at any time, and the rank is shown once the count-up has finished. SetDialog must
 * come before Setup, and Setup before the dialog opens.
 */
namespace telvavo
{
    public class EOLDialog
    {
        public static string DialogName = "EOLStatsPC";
        public static string DialogNameMulti = "EOLStatsMultiPC";
        public static string DialogNameEOG = "EOGPC";

        private velralix.fgMenuDialog _dialog;
        /// <summary>
        /// Seconds since the dialog opened; Update sets it back to zero whenever it sees the dialog
        /// closed, so each opening replays the reveal.
        /// </summary>
        float _time;

        /// <summary>
        /// Level score just before and just after Setup adds the bonuses; Update animates the
        /// displayed score between the two.
        /// </summary>
        int _score_before_bonuses, _score_after_bonuses;

        /// <summary>
        /// Looping count-up sound, non-null only while it is playing.
        /// </summary>
        Microsoft.Xna.Framework.Audio.SoundEffectInstance _increase_sound;

        /// <summary>
        /// Set by RankingsUpdated on success and cleared by Setup; while null the rank shows as
        /// "--".
        /// </summary>
        RankingPage _rankings;
        int _ilevel;

        /// <summary>
        /// Makes the rank sound play only once per opening of the dialog.
        /// </summary>
        bool _b_rank_displayed;

        public void SetDialog(velralix.fgMenuDialog d)
        {
            _dialog = d;
        }
        public velralix.fgMenuDialog Dialog
        {
            get { return _dialog; }
        }

        public void Setup(Score Score, Level Level, int ilevel)
        {
            _ilevel = ilevel;

            // Balls that ended the level, caught or missed; the percentage below divides by this.
            int nb_balls = GMGame.Get.Score.LevelStat.MissedBalls + GMGame.Get.Score.LevelStat.CaughtBalls;

            if (nb_balls == 0)
            {
                nb_balls = 1; //avoid dividing by 0
            }

            // Integer percent, truncated: 7 caught out of 9 gives 77.
            int caught_percent = (GMGame.Get.Score.LevelStat.CaughtBalls * 100) / nb_balls;

            // Cleared first because the values below are appended with Add, so the list would
            // otherwise keep the previous level's entries.
            _dialog.Variables.Clear();

            _score_before_bonuses = Score.LevelStat.Score;

            _dialog.Variables.Add(new velralix.fgTextVariables("m_Time", velralix.fgGenerics.TimePrettyPrintMS(Score.ElapsedTime, false)));
            _dialog.Variables.Add(new velralix.fgTextVariables("EndOfLevel0", (ilevel + 1).ToString()));
            _dialog.Variables.Add(new velralix.fgTextVariables("m_Shots", GMGame.Get.Score.LevelStat.LaunchedBalls.ToString()));
            _dialog.Variables.Add(new velralix.fgTextVariables("m_ObjectsCaught", Score.LevelStat.CaughtBalls.ToString() + "/" + nb_balls.ToString() + " (" + caught_percent.ToString() + "%)"));
            _dialog.Variables.Add(new velralix.fgTextVariables("m_VictObjCaught", Score.LevelStat.CaughtBloomBalls + "/" + Score.NB_BLOOMBALLS));

            //time bonus 100pts/10pts
            int tb = (int)velralix.fgMath.LerpClamp(Score.ElapsedTime, Level.InitialTime, Level.InitialTime * 4, 10, 0);
            //shots bonus 100pts/10pts
            int sb = (int)velralix.fgMath.LerpClamp(Score.LevelStat.LaunchedBalls, 5, 20, 10, 0);
            //obj bonus 100pts/10pts
            int ob = (int)velralix.fgMath.LerpClamp(caught_percent, 40, 100, 0, 10);
            //victm.obj bonus 100pts/10pts
            int vb = Score.LevelStat.CaughtBloomBalls;

            // Each bloom ball caught is one step, but six jumps to 8 steps and seven to 10, so all
            // seven are worth 1000 points against 500 for five.
            if (vb == 6)
            {
                vb = 8;
            }
            else if (vb == 7)
            {
                vb = 10;
            }

            string[] sVars = { "m_TimeBonus", "m_ShotsBonus", "m_ObjCaughtBonus", "m_VictObjCaughtBonus" };
            // Every bonus is its step count times 100 points, so a full 10-step bonus adds 1000;
            // the int casts above drop partial steps, e.g. 7.9 becomes 7 steps, 700 points.
            int[] points = { 100, 100, 100, 100 };
            int[] nb_steps = { tb, sb, ob, vb };

            for (int i = 0; i < sVars.Length; ++i)
            {
                // Not null-checked: the dialog layout must contain an item for each of these ids.
                velralix.fgMenuText text_item = _dialog.FindItemById(sVars[i]);

                // Tints the row from white at 0 steps to full green at 10; 5 steps gives the
                // halfway colour.
                text_item.Color = Microsoft.Xna.Framework.Color.Lerp(Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.Green, nb_steps[i] / 10f);

                int c = points[i] * nb_steps[i];
                // A zero bonus is shown as a single space, which Update treats as empty and plays
                // no sound for.
                _dialog.Variables.Add(new velralix.fgTextVariables(sVars[i], (c == 0 ? " " : string.Format(velralix.fgGame.Get.GetString("BonusPts"), c))));
                // Adds to the stored level score in place, so Setup should run once per finished
                // level or the bonuses count twice.
                Score.LevelStat.Score += c;
                velralix.fgLogger.Log(sVars[i] + ": " + c);
            }

            _score_after_bonuses = Score.LevelStat.Score;

            _dialog.Variables.Add(new velralix.fgTextVariables("m_FinalScore", string.Format(velralix.fgGame.Get.GetString("Points"), Score.LevelStat.Score)));

            // Drops the previous level's rankings; RankingsUpdated supplies the new ones.
            _rankings = null;
        }

        public void LoadContent()
        {
            _dialog.LoadContent();
        }

        public void Update(float delta_time)
        {
            if (_dialog.IsOpen)
            {
                _time += delta_time;
            }
            else
            {
                // Closed: reset so the next opening starts the reveal, the count-up and the rank
                // sound from the beginning.
                _b_rank_displayed = false;
                _StopIncreaseSound();
                _time = 0;
                return;
            }

            // Row order matters: the first four are stats, the next four bonuses, the last the
            // final score.
            string[] sVars = { "m_Time", "m_Shots", "m_ObjectsCaught", "m_VictObjCaught", "m_TimeBonus", "m_ShotsBonus", "m_ObjCaughtBonus", "m_VictObjCaughtBonus", "m_FinalScore" };
            float[] time_show = new float[sVars.Length];

            // Stat rows appear at 0.5, 0.75, 1.0 and 1.25 s.
            for (int i = 0; i < 4; ++i)
            {
                time_show[i] = 0.250f * i + 0.500f;
            }
            // Bonus rows follow in steps of 0.5 s after the last stat: 1.75, 2.25, 2.75 and 3.25
            // s.
            for (int i = 4; i < 4 + 4; ++i)
            {
                time_show[i] = time_show[3] + ((i - 4) + 1) * 0.500f;
            }
            // The final score appears at 3.75 s.
            time_show[4 + 4] = time_show[4 + 3] + 0.500f;

            for (int i = 0; i < sVars.Length; ++i)
            {
                velralix.fgMenuText text_item = _dialog.FindItemById(sVars[i]);

                // Rows missing from the dialog layout are skipped.
                if(text_item!=null)
                {
                    float alpha_time = 0.0f;

                    if (_time >= time_show[i])
                    {
                        alpha_time = 1.0f;
                    }

                    text_item.SetAlpha(alpha_time);

                    // Fires only on the frame that crosses the row's reveal time (the previous
                    // time below it, the current time at or above it). Stat rows use the points
                    // sound; bonus rows and the final score use the bonus sound.
                    if (_time >= time_show[i] && _time - delta_time < time_show[i] && text_item.GeneratedText != " ")
                    {
                        Game1.Get.PlaySound(i < 4 ? "snd/eol_points" : "snd/eol_bonus");
                    }
                }
                
            }

            //update score increase
            float start_inc_score = time_show[4 + 4] + 0.150f;
            float nb_pts_per_sec = 1500f;
            // Count-up starts 0.15 s after the final score appears (3.9 s) and runs at 1500 points
            // per second, so a 2400-point bonus takes 1.6 s.
            float time_change = (_score_after_bonuses - _score_before_bonuses) / nb_pts_per_sec;
            // MathHelper.SmoothStep clamps its amount to 0..1, so before the start this holds the
            // pre-bonus score and after the end the post-bonus score, with an eased motion in
            // between.
            int current_score = (int)Microsoft.Xna.Framework.MathHelper.SmoothStep(_score_before_bonuses, _score_after_bonuses, (_time - start_inc_score) / time_change);

            velralix.fgDebug.Get.DrawText(new Microsoft.Xna.Framework.Vector2(640, 300), current_score.ToString());

            velralix.fgTextVariables final_score_text = _dialog.FindVariable("m_FinalScore");
            // Overwrites the final-score text set in Setup with the animated value.
            if (final_score_text != null)
                final_score_text.Value = string.Format(velralix.fgGame.Get.GetString("Points"), current_score);

            // The increase sound loops only while the count is strictly between the two scores.
            if (current_score > _score_before_bonuses && current_score < _score_after_bonuses)
            {
                if (_increase_sound == null)
                {
                    _increase_sound = velralix.fgAudio.Get.PlaySound("snd/eol_increase", true);
                    _increase_sound.Play();
                }
            }
            else
            {
                _StopIncreaseSound();
            }

            if (current_score >= _score_after_bonuses)
            {
                // Plays on the first frame where the count is done and rankings are present, which
                // can come later than the count if rankings arrive late.
                if (_rankings != null && !_b_rank_displayed)
                {
                    velralix.fgAudio.Get.PlaySound("snd/eol_bonus");
                    _b_rank_displayed = true;
                }

                // Indexed by the level number passed to Setup.
                LevelSave ls = Game1.Get.Save.Levels[_ilevel];
                _dialog.SetVariable("m_BestScore", ls.best_score.ToString());

                if (_rankings != null)
                    _dialog.SetVariable("m_Rank", "#" + _rankings.LocalPlayerRank.ToString());
                else
                    _dialog.SetVariable("m_Rank", "--");
                
            }
            else
            {
                // Kept blank until the count-up reaches the final score.
                _dialog.SetVariable("m_BestScore", " ");
                _dialog.SetVariable("m_Rank", " ");
            }

            // Rebuilds the texts so this frame's variable changes appear.
            _dialog.GenerateTexts();
        }

        public void RankingsUpdated(bool success, RankingPage rp)
        {
            // A failed lookup keeps whatever rankings are already held.
            if (success)
                _rankings = rp;
        }

        private void _StopIncreaseSound()
        {
            if (_increase_sound != null)
            {
                _increase_sound.Stop();
                _increase_sound = null;
            }
        }
    }
}
