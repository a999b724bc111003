/*
 * Sends the player's saved results to a ranking web service as an HTTPS query and parses the reply
 * into a RankingPage. SendRequest stores the level and callback and builds the URL from the global
 * save plus an optional LevelSave. It then hands the URL to fgNetRequest with RequestReceived as
 * the completion handler. RequestReceived rebuilds _ranking_page from the XML reply, marks the
 * local player's rank by matching the saved Guid, and then invokes the stored callback with a
 * success flag. Ready reports whether the request ended with SUCCESS.
 */
using velralix;

namespace telvavo
{
    class RankingRequest
    {
        private fgNetRequest _request = new fgNetRequest();
        private int _level;
        /// <summary>
        /// Kept so the asynchronous reply can reach the caller; it is replaced on every send.
        /// </summary>
        private RankingRequestCbk _cbk = null;
        /// <summary>
        /// SendRequest always passes null here, so its callers receive null as the user object.
        /// </summary>
        private object _user = null;
        private RankingPage _ranking_page;
        public RankingPage RankingPage { get { return _ranking_page; } }
        public bool Ready { get { return _request.NetState == ENetState.SUCCESS; } }

        /// <summary>
        /// req_id is sent as the id parameter.
        /// </summary>
        public void SendRequest(int level, RankingRequestCbk cbk, LevelSave ls, string req_id) {
            _level = level;
            _ConnectToServer(cbk, null, ls, req_id);
        }

        void _ConnectToServer(RankingRequestCbk cbk, object user, LevelSave ls, string req_id) {
            string server_name = "scores.example";
            _cbk = cbk;
            _user = user;
            string url_request = "https://" + server_name + "/games/suh/scores2.php?";
            string player_name = Game1.Get.Save.Name;
            // Score fields are added only when a LevelSave is given. They end with '&' so the
            // level parameter can follow directly.
            if (ls != null) {
                url_request += "score=" + ls.best_score + "&caught=" + ls.caught_percentage + "&shots="+ls.shots + "&time_level=" + ls.time +
                "&crc=" + fgGenerics.ComputeCRC(Game1.Get.Save.Name, ls.best_score) + "&";
            }

            // Name and mail are escaped, and a null value becomes an empty string; the numeric and
            // Guid fields are appended as they are.
            url_request +=  "level=" + _level +
                "&ach=" + Game1.Get.Save.RewardsBitField +
                "&name=" + System.Uri.EscapeDataString(player_name ?? "") +
                "&guid=" + Game1.Get.Save.Guid +
                "&email=" + System.Uri.EscapeDataString(Game1.Get.Save.Mail ?? "") +
                "&serial=" + Game1.Get.Save.Serial +
                "&version=" + Game1.Get.GetVersion() + "_" + Game1.Get.GetVersionSecretID() +
                "&id=" + req_id;
            // The object passed here comes back as RequestReceived's user parameter, which that
            // method ignores in favour of _user.
            _request.SendHTTPRequest(url_request, RequestReceived, this);
        }

        void RequestReceived(ENetState net_state, string page, object user) {
            try {
                bool success = false;
                // A new page is created before the state is checked, so after a failure
                // RankingPage is an empty page and not the previous result.
                _ranking_page = new RankingPage();
                if (net_state == ENetState.SUCCESS) {
                    // A reply counts only if it starts with '+'. Anything else, including an empty
                    // body, leaves success false.
                    if (page.Length > 0 && page[0] == '+') {
                        page = page.Remove(0, 1);
                        fgXmlReader xr = new fgXmlReader();
                        xr.LoadFragment(page);
                        _ranking_page.GameVersion = xr.ReadInt("game_version");
                        string page_type = xr.ReadString("data_type");
                        bool show_pos = true;
                        // data_type selects the fields per line. "player_pos" gives pos and guid;
                        // "semi_full" adds name and score; "full" adds time, caught and shots too.
                        // Any other value gives pos and score only.
                        bool show_score = page_type != "player_pos";
                        bool show_name = page_type == "semi_full" || page_type == "full";
                        bool show_time_caught_shots = page_type == "full";
                        bool show_guid = page_type == "full" || page_type == "semi_full" || page_type == "player_pos";
                        // Moves into the root element that holds the line entries.
                        xr.GoTo("hiscores_suh");
                        bool last = false;
                        // Reads one line element per pass until GoTo finds no further line.
                        while (!last) {
                            if (xr.GoTo("line")) {
                                int pos = -1;
                                int score = 0;
                                int time = 0;
                                int caught = 0;
                                int shots = 0;
                                string name = "";
                                System.Guid guid = System.Guid.Empty;
                                if (show_pos) {
                                    pos = xr.ReadInt("pos");
                                }
                                else {
                                    pos = _ranking_page.Lines.Count + 1;
                                }
                                if (show_name) {
                                    name = xr.ReadString("name");
                                }
                                if (show_score) {
                                    score = xr.ReadInt("score");
                                }
                                if (show_time_caught_shots) {
                                    time = xr.ReadInt("time");
                                    caught = xr.ReadInt("caught");
                                    shots = xr.ReadInt("shots");
                                }
                                if (show_guid) {
                                    guid = xr.ReadGuid("guid");
                                }
                                // The line whose guid matches the saved Guid gives the local
                                // player's rank; if several match, the last one wins.
                                if (guid == Game1.Get.Save.Guid) {
                                    _ranking_page.LocalPlayerRank = pos;
                                }
                                _ranking_page.Lines.Add(new RankingLine(pos, name, score, time, caught, shots));
                                // Moving past the end of this line lets the next GoTo reach the
                                // following sibling.
                                xr.GoToEnd("line");
                            }
                            else {
                                last = true;
                            }
                        }
                        success = true;
                    }
                }
                // The callback runs on both outcomes; success is false for a network failure or a
                // reply without the leading '+'.
                if (_cbk != null)
                    _cbk.Invoke(success, _user, this);
            }
            catch {
                throw;
            }
        }

    }
}
