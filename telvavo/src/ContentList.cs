/*
 * Holds the content names the game refers to, as one public static string array per kind of
 * content. Each array is built once by the static field initializers, which run in the order the
 * fields are declared, and nothing in this class changes an array after that. The entries are bare
 * names with no path separators or file extensions, written with mixed casing exactly as given.
 * Only the field references are readonly; the elements of every array can still be overwritten,
 * and such a change would be seen by every later reader.
 */
using System.Xml.Serialization; 

namespace telvavo
{
    /// <summary>
    /// Has no instance members, so everything here is reached through the class name, and creating
    /// an instance adds nothing the static fields don't already provide.
    /// </summary>
    public class ContentList
    {
        /// <summary>
        /// Six names, kept exactly as written, underscores and digits included; C# compares strings
        /// case-sensitively and ordinally by default, so code matching these with plain equality
        /// must reproduce them character for character. The comma after the last entry is allowed
        /// by C# array initializers and adds no element.
        /// </summary>
        static public readonly string[] AnimTexts = {
                                                        "0_1_0",
                                                        "0_1_0_20pct",
                                                        "0_1_0_QuickTo1",
                                                        "0_3_Exp",
                                                        "05_1_5",
                                                        "1_0",
                                                        
                                                    };

        /// <summary>
        /// The longest list here, with 54 entries. Three of them are read from constants on
        /// EOLDialog rather than written as literals, so renaming or changing those constants
        /// changes this list too. The array takes their values when ContentList's static
        /// initializers run. Names differing only in a suffix or in case, such as the PC, Multi and
        /// bg variants, are separate strings and count as separate entries.
        /// </summary>
        static public readonly string[] Dialogs = {
                                                        "btn_arrow_down",
                                                        "btn_arrow_left",
                                                        "btn_arrow_left_small",
                                                        "btn_arrow_right",
                                                        "btn_arrow_right_small",
                                                        "btn_arrow_up",
                                                        "btn_buy",
                                                        "btn_htp",
                                                        "btn_multi",
                                                        "btn_play",
                                                        "btn_rankings",
                                                        "btn_rewards",
                                                        "btn_small",
                                                        "buyPC",
                                                        "buy_bgPC",
                                                        "buy_puces",
                                                        "BuyDialog",
                                                        "Credits",
                                                        "EnterName",
                                                        "entername_bg",
                                                        EOLDialog.DialogNameEOG,
                                                        "eol",
                                                        "eolpc",
                                                        "EOLMenu",
                                                        "EOLMenuMulti",
                                                        EOLDialog.DialogName,
                                                        EOLDialog.DialogNameMulti,
                                                        "pelnovik",
                                                        "HTPPC",
                                                        "HTP2PC",
                                                        "htp_mouse",
                                                        "htp_mouse2",
                                                        "htp_bonus",
                                                        "htp_bb",
                                                        "htp_launcher",
                                                        "htp_match",
                                                        "htp_receiver",
                                                        "htp_time",
                                                        "LevelSelectPC",
                                                        "LevelSelectMultiPC",
                                                        "mainmenu_rankings",
                                                        "Rankings",
                                                        "rankings_bg",
                                                        "Lose",
                                                        "MainMenuPC",
                                                        "menu_bg",
                                                        "OptionsPC",
                                                        "Pause",
                                                        "PressStart",
                                                        "RewardsPC",
                                                        "rewards_bg",
                                                        "RewardWonPC",
                                                        "startbg",
                                                        "ui",
                                                    };

        /// <summary>
        /// Three names. "rewards" is a different string from "rewards_bg" and "RewardsPC" in
        /// Dialogs; each array is its own list, so similar or equal names in different arrays don't
        /// clash.
        /// </summary>
        static public readonly string[] Fonts = {
                                                    "font_large",
                                                    "font_small",
                                                    "rewards",
                                                };
        /// <summary>
        /// A one-element array. Keeping it an array means more effect names can be added without
        /// changing the field's type.
        /// </summary>
        static public readonly string[] Fxs = {
                                                  "VelGrid",
                                              };

        /// <summary>
        /// Nine names in declaration order. Any code that indexes this array by position rather
        /// than by name would be affected if the entries were reordered.
        /// </summary>
        static public readonly string[] Images = { 
                                                     "cursor",
                                                     "background",
                                                     "items",
                                                     "items_cb",
                                                     "multiplayerselect",
                                                     "particles",
                                                     "particles_velgrid",
                                                     "receiver_guard",
                                                     "sup_logo",
                                                 };

        /// <summary>
        /// Four names, all starting with the same lower-case prefix followed by an upper-case
        /// suffix, and kept exactly as written.
        /// </summary>
        static public readonly string[] LMIs = { 
                                                   "anglesBOTTOM_LEFT",
                                                   "anglesMIDDLE_RIGHT",
                                                   "anglesMULTI_2P_1",
                                                   "anglesTOP_CENTER",
                                               };

        /// <summary>
        /// Two names, with the same kind of field as the other lists.
        /// </summary>
        static public readonly string[] LevelSS = { 
                                                      "level_select_borders",
                                                      "random",
                                                  };

        /// <summary>
        /// Twelve names. "bonus" also appears in Sounds, which is fine because the arrays are
        /// separate lists.
        /// </summary>
        static public readonly string[] Particles = {
                                                        "ball_destroy",
                                                        "ball_hit",
                                                        "blackhole",
                                                        "bonus",
                                                        "newletter",
                                                        "p14",
                                                        "p6",
                                                        "Particle004",
                                                        "Particle005",
                                                        "shinyball",
                                                        "sparkle",
                                                        "wind",
                                                    };

        /// <summary>
        /// Fifteen names. The last entry is indented with tabs and has no trailing comma, unlike
        /// most lists here; neither affects the array's contents.
        /// </summary>
        static public readonly string[] Sounds = {  "ball",
                                                    "bonus",
                                                    "bumper",
                                                    "eol_bonus",
                                                    "eol_increase",
                                                    "eol_lose",
                                                    "eol_points",
                                                    "launcher",
                                                    "launcher_newball",
                                                    "receiver",
                                                    "reward",
                                                    "iu_valid",
                                                    "iu_cancel",
                                                    "iu_move",
													"wood"
                                                 };

        /// <summary>
        /// Three music names, held separately from Sounds.
        /// </summary>
        static public readonly string[] Songs = { 
                                                    "music_pulse",
                                                    "music_breakaway",
                                                    "music_summerchill",
                                                 };

    }
}
