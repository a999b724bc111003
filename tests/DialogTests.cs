/*
 * Checks the built dialog content against what the game code expects of it. A table maps each
 * dialog name to the item Ids the screens look up and the button messages their callbacks handle,
 * and LoadAll loads every listed dialog from the Content folder next to the test binaries. One
 * test checks each dialog for those Ids, messages and image files. Another opens the rewards
 * dialog repeatedly and checks that its logo buttons keep on-screen order. The last gathers text
 * keys from dialog items, from the game's source files and from the reward ids, and requires each
 * key in the string table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using telvavo;
using velralix;
using Xunit;

namespace tests
{
    /// The built dialogs (Content/dlg) and the string table: what the screens look up in them.
    public class DialogTests
    {
        // Per dialog: the item Ids the code finds (a missing one is a NullReferenceException) and
        // the messages its callback handles, each of which a button must send.
        static readonly Dictionary<string, (string[] Ids, string[] Messages)> Dialogs = new()
        {
            ["PressStart"] = ([], []),
            ["MainMenuPC"] = (["m_NewVersion", "Welcome", "ClickRankings", "mainmenu_rankings", "m_pos1", "m_name1", "m_score1", "m2_pos1", "m2_name1", "m2_score1", "BestPlayers", "YourRank", "m_Version", "m_Registered"],
                ["play", "multi", "rewards", "rankings", "options", "howtoplay", "credits", "buy", "quit"]),
            ["Credits"] = (["A", "Ok", "§www.pelnovik.com", "pelnovik"], ["back"]),
            ["EnterName"] = (["Name"], ["entername"]),
            ["OptionsPC"] = (["m_SFXVolume", "m_MusicVolume", "m_ColorBlind", "m_GfxQuality", "m_Fullscreen"], ["back", "sfx", "sfxm", "music", "musicm", "clrb", "gfxq", "fullscreen"]),
            ["HTPPC"] = ([], ["next"]),
            ["HTP2PC"] = ([], ["next", "back"]),
            ["buyPC"] = (["BuyUrl", "m_instructions", "Quit", "Back", "ti_key", "ti_mail"], ["buydialogok", "exit"]),
            ["MsgBox"] = (["m_msg"], ["ok"]),
            ["Rankings"] = (["m_Rankings", "m_Accuracy", "m_Focus", "m_pos1", "m_name1", "m_score1", "m_caught1", "m_time1", "m_shots1"], ["focus", "back", "left", "right"]),
            ["RewardsPC"] = (["m_AchT", "m_AchD", "m_Locked", "Back"], ["back"]),
            ["RewardWonPC"] = (["m_AchT", "m_AchD", "g_AchLogo"], ["eol next", "eol prev"]),
            ["LevelSelectPC"] = (["LevelNb", "m_BestScore", "m_Time", "m_Shots", "m_Caught"], ["up", "down", "vali", "back"]),
            ["LevelSelectMultiPC"] = (["LevelNb", "RandomLevel"], ["up", "down", "vali", "back"]),
            [EOLDialog.DialogName] = (["EndOfLevel", "m_TimeBonus", "m_ShotsBonus", "m_ObjCaughtBonus", "m_VictObjCaughtBonus", "m_Time", "m_Shots", "m_ObjectsCaught", "m_VictObjCaught", "m_FinalScore", "m_BestScore", "m_Rank"],
                ["eol next", "retry", "mainmenu", "rankings"]),
            [EOLDialog.DialogNameEOG] = (["m_Rank"], ["eol next", "mainmenu", "rankings"]),
            ["EOLMenu"] = ([], []),
            [EOLDialog.DialogNameMulti] = (["PlayerWins", "m_Time", "m_RemBalls1", "m_RemBalls2", "m_Wins1", "m_Wins2", "m_Shots1", "m_Shots2", "m_ObjCaught1", "m_ObjCaught2"], ["eol next"]),
            ["EOLMenuMulti"] = ([], ["nextlevel", "random", "retry", "mainmenu", "eol prev"]),
            ["Pause"] = ([], ["resume", "restart", "options", "howtoplay", "buy", "mainmenu"]),
            ["Lose"] = ([], ["retry", "mainmenu"]),
        };

        /// <summary>
        /// CallerFilePath fills self with this source file's path at compile time, so two
        /// GetDirectoryName steps reach the folder holding tests, velralix and telvavo; the source
        /// tree must still be there when the tests run.
        /// </summary>
        static string Root([CallerFilePath] string self = "")
        {
            return Path.GetDirectoryName(Path.GetDirectoryName(self));
        }

        /// <summary>
        /// The built content copied beside the test binaries, not the source tree; LoadAll and the
        /// image-file check both read from here.
        /// </summary>
        static readonly string ContentDir = Path.Combine(AppContext.BaseDirectory, "Content");

        static Dictionary<string, fgMenuDialog> LoadAll()
        {
            // A new ContentManager on every call, so each test gets its own dialog instances
            // rather than ones another test already opened; the service container is empty.
            var content = new ContentManager(new GameServiceContainer(), ContentDir);
            // Each asset loads as "dlg/<name>", using the table's key; a dialog that was not built
            // makes Load throw before any assert runs.
            return Dialogs.Keys.ToDictionary(name => name, name => content.Load<fgMenuDialog>("dlg/" + name));
        }

        [Fact]
        public void EveryDialogHoldsWhatTheCodeLooksUp()
        {
            var all = LoadAll();
            foreach (fgMenuDialog d in all.Values)
            {
                // Looked up by the Name stored in the loaded dialog, not by the key it was loaded
                // under, so a dialog whose internal name differs from its file name throws
                // KeyNotFoundException here.
                var (ids, messages) = Dialogs[d.Name];
                foreach (string id in ids)
                    Assert.True(d.FindItemById(id) != null, d.Name + " lacks " + id);
                foreach (string msg in messages)
                    Assert.True(d.FindButtonByMessage(msg) != null, d.Name + " has no button for " + msg);
                // Dialog images load as "dlg/<name>": each must be built.
                foreach (string img in d.Items.OfType<fgMenuImage>().Select(i => i.Id).Append(d.BackgroundTextureName).Where(s => s != ""))
                    Assert.True(File.Exists(Path.Combine(ContentDir, "dlg", img.Split(' ')[0] + ".xnb")), d.Name + ": no image " + img);
            }
            // PressStart must hold exactly one item.
            Assert.Single(all["PressStart"].Items);
            // Pause's GlobalBMessage must be the same message its resume button sends.
            Assert.Equal("resume", all["Pause"].GlobalBMessage);
            // Callers cast these three items to fgTextInput, so a plain text item with the same Id
            // would fail.
            Assert.All(new[] { all["EnterName"].FindItemById("Name"), all["buyPC"].FindItemById("ti_key"), all["buyPC"].FindItemById("ti_mail") }, i => Assert.IsType<fgTextInput>(i));
            // Rankings._HideLines skips Items[0]; an image stays first through Open's sort.
            Assert.IsType<fgMenuImage>(all["Rankings"].Items[0]);
        }

        // Rewards shows reward i on the i-th g_AchLogo button as Open's sort leaves them: that
        // must be the on-screen (Y, X) order, open after open.
        [Fact]
        public void RewardLogosStayInScreenOrderThroughOpen()
        {
            // Open needs fgInterface.Get; an instance is created only if no earlier test in the
            // process made one.
            if (fgInterface.Get == null)
                new fgInterface(180);
            // ??= keeps a translator that is already set; otherwise each key is shown as itself,
            // so Open can fill its texts without the string table.
            fgInterface.Get.TranslatedTextFromId ??= key => key;
            fgMenuDialog rewards = LoadAll()["RewardsPC"];
            // Three rounds, because an unstable sort in Open could reorder equal items on a later
            // open even if the first one looks right.
            for (int i = 0; i < 3; ++i)
            {
                rewards.Open(null);
                // Only the numbered logo buttons are kept; the bare g_AchLogo item is not one of
                // them.
                var logos = rewards.Items.OfType<fgMenuButton>().Where(b => b.Id.StartsWith("g_AchLogo") && b.Id != "g_AchLogo").ToList();
                // ERewards.UNKNOWN serves as the reward count: that many distinct positions means
                // no two logos share a spot.
                Assert.Equal((int)ERewards.UNKNOWN, logos.Select(b => b.Pos).Distinct().Count());
                // Compared element by element, so the buttons must already be sorted by Y, then X.
                Assert.Equal(logos.OrderBy(b => b.Pos.Y).ThenBy(b => b.Pos.X), logos);
                // Closing the dialog lets the next round go through Open from a closed dialog
                // again.
                rewards.Close();
            }
        }

        [Fact]
        public void EveryTextTheGameShowsIsInTheStringTable()
        {
            var keys = new List<string>();
            // Images, text inputs and Ids starting with "§" or "g_" are not text keys, so they are
            // left out.
            foreach (fgMenuDialog d in LoadAll().Values)
                keys.AddRange(d.Items.Where(i => !(i is fgMenuImage || i is fgTextInput || i.Id.StartsWith("§") || i.Id.StartsWith("g_"))).Select(i => i.Id));
            // Reads only the top-level files of each src folder. In the regex, the first group
            // catches GetString("Key") or TranslatedTextFromId("Key") and the second catches
            // "url:Key". Only one group matches, so joining them gives the key:
            // GetString("InvalidKey") yields "InvalidKey" + "". Keys built at run time are missed.
            foreach (string file in Directory.GetFiles(Path.Combine(Root(), "velralix", "src")).Concat(Directory.GetFiles(Path.Combine(Root(), "telvavo", "src"))))
                keys.AddRange(Regex.Matches(File.ReadAllText(file), "(?:GetString|TranslatedTextFromId)\\(\"(\\w+)\"\\)|\"url:(\\w+)\"").Select(m => m.Groups[1].Value + m.Groups[2].Value));
            // Reward titles and descriptions are built from the reward id, such as AchBegT and its
            // D partner, so no literal for them exists in the source.
            for (int i = 0; i < (int)ERewards.UNKNOWN; ++i)
                keys.AddRange(new[] { "Ach" + Rewards.s_RewardIds[i] + "T", "Ach" + Rewards.s_RewardIds[i] + "D" });
            // Resource names are unique regardless of case: m_Shots1 (multi stats, always filled
            // before it shows) gives way to the Rankings row m_shots1.
            Assert.Empty(keys.Distinct().Where(k => k != "m_Shots1" && Strings.ResourceManager.GetString(k, Strings.Culture) == null));
        }
    }
}
