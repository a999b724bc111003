using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace velralix
{
    /// <summary>
    /// A local player: the pad index it plays with, null while the slot is free.
    /// </summary>
    public class fgPlayer
    {
        string _name;

        public PlayerIndex? PlayerIndex { get; set; }
        public string Name { get { return _name; } }
        /// <summary>
        /// There are no gamer pictures on PC.
        /// </summary>
        public Texture2D GamerPicture { get { return null; } }

        public fgPlayer(string name)
        {
            _name = name;
        }
    }

    /// <summary>
    /// The local players. By default only the first slot is taken, by the default player.
    /// </summary>
    public static class fgPlayers
    {
        public static int NB_PLAYERS = 1;

        static List<fgPlayer> _players_list = new List<fgPlayer>();
        public static List<fgPlayer> PlayersList { get { return _players_list; } }

        /// <summary>
        /// True when more than one slot is taken.
        /// </summary>
        public static bool IsMultiplayer
        {
            get
            {
                int nb_taken = 0;
                foreach (fgPlayer player in _players_list)
                {
                    if (player.PlayerIndex.HasValue)
                    {
                        nb_taken++;
                    }
                }
                return nb_taken > 1;
            }
        }

        public static void ResetDefault()
        {
            _players_list.Clear();
            for (int i = 0; i < NB_PLAYERS; i++)
            {
                _players_list.Add(new fgPlayer(fgGame.Get.GetString("Player") + " " + (i + 1)));
            }
            _players_list[0].PlayerIndex = fgGame.Get.DefaultPlayer;
        }

        /// <summary>
        /// Every slot is taken: player 1 plays with PlayerIndex.One, player 2 with Two, and so on.
        /// </summary>
        public static void SetMulti()
        {
            for (int i = 0; i < NB_PLAYERS; i++)
            {
                _players_list[i].PlayerIndex = (PlayerIndex)i;
            }
        }
    }
}
