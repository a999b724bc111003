using velralix;
using Microsoft.Xna.Framework;


namespace telvavo
{
    /// <summary>
    /// Per-launch or per-level counters; all start at zero, including the eight BonusCaughts slots.
    /// </summary>
    public class Stats
    {
        public int Score;
        public int MissedBalls;
        public int CaughtBalls;
        public int MissedBloomBalls;
        public int CaughtBloomBalls;
        public int LaunchedBalls;

        public int MatchingCollisions;
        public int MatchingBloomCollisions;
        public int[] BonusCaughts = new int[8];


        /// <summary>
        /// Builds a new Stats and leaves both operands unchanged, so totals can be accumulated
        /// across launches.
        /// </summary>
        static public Stats operator +(Stats s1, Stats s2)
        {
            // BonusCaughts is left out of the initialiser; the new object's own zeroed array is
            // filled by the loop below.
            Stats s3 = new Stats()
            {
                Score = s1.Score + s2.Score,
                MissedBalls = s1.MissedBalls + s2.MissedBalls,
                CaughtBalls = s1.CaughtBalls + s2.CaughtBalls,
                MissedBloomBalls = s1.MissedBloomBalls + s2.MissedBloomBalls,
                CaughtBloomBalls = s1.CaughtBloomBalls + s2.CaughtBloomBalls,
                LaunchedBalls = s1.LaunchedBalls + s2.LaunchedBalls,
                MatchingCollisions = s1.MatchingCollisions + s2.MatchingCollisions,
                MatchingBloomCollisions = s1.MatchingBloomCollisions + s2.MatchingBloomCollisions
            };

            // The bound comes from s3's eight slots, so both operands need at least eight entries.
            // For example, slots holding 1 and 4 give 5.
            for (int i = 0; i < s3.BonusCaughts.Length; ++i)
                s3.BonusCaughts[i] = s1.BonusCaughts[i] + s2.BonusCaughts[i];

            return s3;
        }

        public override string ToString()
        {
            // Bloom caught/missed counts and bonus slots are not printed. Score 10, 3 caught, 1
            // missed, 4 launched and 2 collisions (1 bloom) gives "Score:10 ; Caught/Missed:3/1 ;
            // Launched:4 ; Coll(bloom):2(1)   ;   ".
            return "Score:" + Score + " ; Caught/Missed:" + CaughtBalls + "/" + MissedBalls + " ; Launched:" + LaunchedBalls +
                   " ; Coll(bloom):" + MatchingCollisions + "(" + MatchingBloomCollisions + ")   ;   ";
        }
    }
}
