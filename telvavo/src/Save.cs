/*
 * Holds the player's persistent data: per-level best results, unlocked rewards and when they were
 * unlocked, identity fields, and settings. The derived properties count completed levels and
 * rewards and pack the rewards into bits. The constructor creates every Levels entry, so these
 * properties and GenerateGlobalLevelSave can read each slot directly. GenerateGlobalLevelSave sums
 * all levels into one LevelSave, which the rankings use for the global table.
 */
using swg12Shared;
using System;
using Microsoft.Xna.Framework;
using velralix;

namespace telvavo
{
    public class LevelSave
    {
        public int best_score;
        public int shots;
        public int caught_percentage;
        public int time;
        /// <summary>
        /// A level counts as completed only with a best score above zero, so a run scoring 0 does
        /// not count.
        /// </summary>
        public bool Completed{ get { return best_score > 0; } }

        public override string ToString() {
            return "best_score:" + best_score + " ; shots:" + shots + " ; caught:" + caught_percentage + "% ; time:" + time;
        }
    }

    [Serializable]
    public class Save
    {
        public bool[] RewardsUnlocked = new bool[(int)ERewards.NB_REWARDS];
        /// <summary>
        /// Unlock time in DateTime ticks; it stays 0 until SetRewardUnlocked runs.
        /// </summary>
        public long[] RewardsUnlockedDate = new long[(int)ERewards.NB_REWARDS];
        // SHALL BE ON ADDING LEVELS
        public LevelSave[] Levels = new LevelSave[Globals.NB_SOLO_LEVELS];
        public Guid Guid = Guid.Empty;        // internal player ID, do not display for players
        public string Mail = "";
        public string Name = "";
        public string Serial = "000000000000000";       // 15 numbers
        public int SFXVolume = 9;
        public int MusicVolume = 3;
        public bool Vibration = true;
        public bool GfxQuality = true;
        public bool FullScreen = true;

        public int TotalCaught = 0;
        public int MultiplayersGames = 0;

        public int Shots = 0;
        public float TimePlayed = 0;

        public bool ColorBlind = false;

        public int ResolutionX = 0;
        public int ResolutionY = 0;

        public int NbLevelsCompleted{
            get {
                int nb = 0;
                for (int i = 0; i < Levels.Length; i++)
                    if (Levels[i].Completed)
                        nb++;
                return nb;
            }
        }
        
        public int NbRewardsUnlocked {
            get {
                int nb = 0;
                for (int i = 0; i < (int)ERewards.NB_REWARDS; i++)
                    if (RewardsUnlocked[i])
                        nb++;
                return nb;
            }
        }
        /// <summary>
        /// Bit i is set when reward i is unlocked; rewards 0 and 2 unlocked give 1 + 4 = 5.
        /// </summary>
        public int RewardsBitField {
            get {
                int val = 0;
                for (int i = 0; i < (int)ERewards.NB_REWARDS; i++)
                    if (RewardsUnlocked[i])
                        val += 1 << i;
                return val;
            }
        }
        public static int MAX_VOLUME = 10;

        public Save(){
            for (int i = 0; i < RewardsUnlocked.Length; i++)
                RewardsUnlocked[i] = false;
            // Every slot gets a LevelSave, so Completed can be read without a null check.
            for (int i = 0; i < Levels.Length; i++) {
                Levels[i] = new LevelSave();
            }
        }

        public bool IsRewardUnlocked(ERewards rew) {
            return RewardsUnlocked[(int)rew];
        }

        public long GetRewardUnlockedDate(ERewards rew) {
            return RewardsUnlockedDate[(int)rew];
        }

        public void SetRewardUnlocked(ERewards rew) {
            RewardsUnlocked[(int)rew] = true;
            // Records local time as ticks.
            RewardsUnlockedDate[(int)rew] = DateTime.Now.Ticks;
        }

        public LevelSave GenerateGlobalLevelSave() {
            LevelSave ls = new LevelSave();
            for (int i = 0; i < Levels.Length; i++) {
                ls.best_score += Levels[i].best_score;
                if (Levels[i].Completed)
                    ls.caught_percentage += 1;
                ls.shots += Levels[i].shots;
                ls.time += Levels[i].time;
            }
            return ls;
        }

        public string GetSerialText() {
            return fgGenerics.SerialWithHyphens(Serial);
        }
    }
}
