/*
 * Shows the online rankings dialog for one level, or for the global table when the level is -1.
 * LoadContent must run first, because it loads the dialog and clones its row items. Open resets
 * the focus, hides the rows, sets the titles and sends a RankingRequest. Its RankingsRead callback
 * then fills the rows through FillVars and shows them. UICallback toggles between the two focus
 * modes and steps through the levels, reopening the dialog each time. DuplicateLines and FillVars
 * are static so other dialogs can reuse them with their own item prefixes.
 */
using velralix;
using swg12Shared;
using Microsoft.Xna.Framework;

namespace telvavo
{
    public class Rankings
    {
        /// <summary>
        /// Rows shown at once; it sets both how many rows are cloned and how many are filled.
        /// </summary>
        const int NB_LINES_ON_SCREEN = 16;


        private RankingRequest _req = new RankingRequest();
        private int _cur_level = -1;

        /// <summary>
        /// ME centres the view on the local player's rank, and FIRST starts from the top of the
        /// page.
        /// </summary>
        public enum EFocus
        {
            ME,
            FIRST
        }
        EFocus _focus;
        fgMenuDialog _dialog;
        public void Open(int level) {
            _cur_level = level;
            // The global view sends an aggregate save in which caught_percentage holds the count
            // of completed levels, which is why the column label changes below.
            LevelSave ls = level == -1 ? Game1.Get.Save.GenerateGlobalLevelSave() : Game1.Get.Save.Levels[level];
            _SetFocus(EFocus.ME);
            // Rows stay hidden until the reply arrives, so values from the previous level are not
            // shown.
            _HideLines(true);
            // Levels are stored from 0 but shown starting at 1.
            _dialog.SetVariable("m_Rankings", level == -1 ? Game1.Get.GetString("GlobalRankings") : string.Format(fgGame.Get.GetString("LevelRankings"), level + 1));
            _dialog.SetVariable("m_Accuracy", level != -1 ? Game1.Get.GetString("Accuracy") : Game1.Get.GetString("LevelsCompleted"));
            _dialog.Open(UICallback);
            _req.SendRequest(level, RankingsRead, ls, "RNKPAGE");
        }

        void RankingsRead(bool success, object user, RankingRequest rr) {
            // Falls back to the top of the table when the reply does not contain the player.
            if (_req.RankingPage.LocalPlayerRank == -1 && _focus == EFocus.ME)
                _focus = EFocus.FIRST;
            _FillVars();
            if (!success) {
                // On failure, FillVars has already blanked the rows, and the message goes into the
                // name cell of row 3.
                _dialog.FindItemById("m_name3").Visible = true;
                _dialog.FindVariable("m_name3").Value = Game1.Get.GetString("NoInternet");
                _dialog.GenerateSingleText("m_name3");
            }
        }

        void _FillVars() {
            FillVars(_req.RankingPage, _focus, NB_LINES_ON_SCREEN, _dialog, 0);
            _SetFocus(_focus);
            _dialog.GenerateTexts();
            _HideLines(false);
        }

        void _SetFocus(EFocus foc) {
            _focus = foc;
            // Creates the variable on first use, so the FindVariable call below never returns
            // null.
            if (_dialog.FindVariable("m_Focus") == null) {
                _dialog.SetVariable("m_Focus", " ");
            }
            // The label names the other mode, the one the focus button switches to: while focus is
            // ME it shows "FocusOnFirst".
            _dialog.FindVariable("m_Focus").Value = fgGame.Get.GetString(_focus == EFocus.ME ? "FocusOnFirst" : "FocusOnMe");
            _dialog.GenerateSingleText("m_Focus");
        }


        public bool UICallback(fgMenuDialog sender, string message) {
            switch (message) {
                case "focus":
                    _SetFocus(_focus == EFocus.FIRST ? EFocus.ME : EFocus.FIRST);
                    // Refills from the page already received; no new request is sent.
                    _FillVars();
                    return true;
                case "back":
                    _dialog.Close();
                    return true;
                case "left":
                    _dialog.Close();
                    // Steps cycle through -1 and 0 to 34. Left from the global view (-1) goes to
                    // 34, and left from level 0 goes to -1.
                    Open(_cur_level < 0 ? 34 : _cur_level - 1);
                    return true;
                case "right":
                    _dialog.Close();
                    // Right from 34 goes back to the global view, and right from -1 goes to level
                    // 0.
                    Open(_cur_level >= 34 ? -1 : _cur_level + 1);
                    return true;
                default:
                    break;
            }
               
            
            // False tells the dialog the message was not handled here.
            return false;
        }

        public void LoadContent() {
            _SetUpDialog();
        }

        void _SetUpDialog() {
            _dialog = fgGame.Get.Content.Load<fgMenuDialog>(@"dlg/Rankings");
            _dialog.LoadContent();
            DuplicateLines(_dialog, NB_LINES_ON_SCREEN);
        }

        void _HideLines(bool hide) {
            string[] tab = new string[] { "m_pos", "m_name", "m_score", "m_caught", "m_time", "m_shots" };
            // Starts at item 1, so item 0 is never hidden. Contains matches by substring, so
            // "m_pos" covers m_pos1 through m_pos16 but not the m2_ items.
            for (int i = 1; i < _dialog.Items.Count; i++) {
                for (int j = 0; j < tab.Length; j++) {
                    if (_dialog.Items[i].Id.Contains(tab[j])) {
                        _dialog.Items[i].Visible = !hide;
                    }
                }
            }
        }

        /////////////////////////////////////////////////////////////////////
        // shared methods between hiscores and rankings
        /////////////////////////////////////////////////////////////////////
        


        /// <summary>
        /// duplicate lines on multiple lines
        /// </summary>
        public static void DuplicateLines(fgMenuDialog dialog, int nb_lines) {
            // Covers two sets of columns, "m_" and "m2_", for dialogs that show a second table.
            string[] array = new string[] { "m_pos", "m_name", "m_score", "m_caught", "m_time", "m_shots", "m2_pos", "m2_name", "m2_score", "m2_caught", "m2_time", "m2_shots" };
            for (int variable_id = 0; variable_id < array.Length; variable_id++) {
                // The row with suffix 1 is the template; a prefix that has no template is skipped.
                fgMenuText item0 = dialog.FindItemById(array[variable_id] + "1");
                for (int i = 1; i < nb_lines; i++) {
                    if (item0 != null) {
                        string dst_id = array[variable_id] + (i + 1);
                        // Ids that already exist are not cloned again, so calling this twice adds
                        // nothing.
                        if (dialog.FindItemById(dst_id) == null) {
                            fgMenuText item1 = new fgMenuText(item0);
                            item1.Id = dst_id;
                            // Each clone sits 28 units below the previous one: row i+1 is at the
                            // template's Y plus 28*i.
                            item1.Pos.Y = item0.Pos.Y + 28 * i;
                            dialog.Items.Add(item1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// fills dialog variable with player scores from hiscores or rankings, around player's position or top position
        /// </summary>
        public static void FillVars(RankingPage rp, EFocus focus, int nb_lines, fgMenuDialog dialog, int var_id) {
            // find top line
            int idx_top = focus == EFocus.FIRST ? 0 : -1;
            // if no top & player has results, find player line index
            if (focus == EFocus.ME) {   // "around yourself"
                // Puts the player about mid-screen: with 16 rows, (16-1)/2 = 7, so rank 20 starts
                // the view at rank 13. Rank 3 gives -4, which is raised to 1.
                if (rp != null && rp.LocalPlayerRank != -1) {
                    int pos = rp.LocalPlayerRank - (nb_lines-1)/2;
                    if (pos < 1) {
                        pos = 1;
                    }
                    // If no line has that rank, the view starts at the player's own line.
                    idx_top = rp.FindLineIndexFromPos(pos);
                    if (idx_top == -1) {
                        idx_top = rp.FindLineIndexFromPos(rp.LocalPlayerRank);
                    }
                }
            }
            // A start index past the end of the page means there is nothing to show.
            if (rp != null && idx_top >= rp.Lines.Count) {
                idx_top = -1;
            }
            // find bottom line
            int idx_bot = idx_top + nb_lines -1;
            // Pulls the start upward so the screen stays full. With 10 lines, a top of 6 and 16
            // rows, the bottom is 21 and the shift is 12; the new top is clamped to 0, so the
            // shift becomes 6 and the bottom becomes 15, which is then clamped to 9.
            if (rp != null && idx_bot >= rp.Lines.Count && idx_top != -1) {
                // fake +nb_shift_bot lines for line finding
                int nb_shift_bot = idx_bot - (rp.Lines.Count-1);
                int tmp_pos = rp.Lines[idx_top].Pos;
                // shift top to get more bottom lines
                int new_top = idx_top - nb_shift_bot;
                if (new_top < 0)
                    new_top = 0;
                nb_shift_bot = idx_top - new_top;
                // The start moves only if the ranks between the two lines are contiguous, so a gap
                // in the page does not misplace the window.
                if (rp.Lines[new_top].Pos + nb_shift_bot == tmp_pos)
                    idx_top = new_top;
                // shift bot to do not go to far
                idx_bot -= nb_shift_bot;
            }
            if (rp != null && idx_bot >= rp.Lines.Count) {
                idx_bot = rp.Lines.Count - 1;
            }
            // fill vars
            int idx = idx_top;
            // Rows are numbered from 1 to match the ids made by DuplicateLines; rows with no line
            // get " ".
            for (int i = 1; i <= nb_lines; i++) {
                RankingLine rl = null;
                if (rp != null && idx >= 0 && idx <= idx_bot) {
                    rl = rp.Lines[idx];
                }
                // Cells on the local player's row get a colour markup prefix.
                string color_mask = rp != null && rl != null && rp.LocalPlayerRank == rl.Pos ? "§CX" : "";
                // A var_id of 0 gives "m_", and 2 gives "m2_".
                string prefix = var_id == 0 ? "m_" : "m" + var_id + "_";
                dialog.SetVariable(prefix + "pos" + i, rl != null ? color_mask + rl.Pos : " ");
                dialog.SetVariable(prefix + "name" + i, rl != null ? color_mask + rl.Name : " ");
                // The format adds group separators, for example 1234567 gives 1,234,567 under an
                // English culture.
                dialog.SetVariable(prefix + "score" + i, rl != null ? color_mask + rl.Score.ToString("#,##0") : " ");
                dialog.SetVariable(prefix + "time" + i, rl != null ? color_mask + fgGenerics.TimePrettyPrintMS((float)rl.Time, false) : " ");
                dialog.SetVariable(prefix + "caught" + i, rl != null ? color_mask + rl.Caught : " ");
                dialog.SetVariable(prefix + "shots" + i, rl != null ? color_mask + rl.Shots : " ");
                // When no start line was found, idx stays -1 and every row is blank.
                if (idx != -1)
                    idx++;
            }
        }

    }
}
