using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using swg12Shared;
using telvavo;
using velralix;
using Xunit;

namespace tests
{
    /// <summary>
    /// The rules a level rests on in play: bonus targets, harmony balls, the multiplayer share of targets, curves.
    /// </summary>
    [Collection("Game")]
    public class LevelTests
    {
        readonly GameHost _game;

        public LevelTests(GameHost game)
        {
            _game = game;
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// Each bonus target hit drops the bonus it was given, the second as the first.
        [Fact]
        public void EachBonusTargetDropsItsOwnBonus()
        {
            _game.Level(0);
            _game.Do(() =>
            {
                Bonuses bonuses = GMGame.Get.Bonuses;
                List<Ball> balls = Field<List<Ball>>(bonuses, "_balls").ToList();
                List<EBonus> types = Field<List<EBonus>>(bonuses, "_types").ToList();
                Assert.True(balls.Count >= 2);
                bonuses.TargetHit(balls[0]);
                bonuses.TargetHit(balls[1]);
                Assert.Equal(types.Take(2), bonuses.BonusList.Select(b => Field<EBonus>(b, "_type")));
            });
        }

        /// Once the seven harmony balls are found, a matching hit on a harmony ball scores as a plain match.
        [Fact]
        public void HarmonyBallHitAfterTheSeventhScoresAsAMatch()
        {
            _game.Level(0);
            _game.Do(() =>
            {
                bool[] found = Field<bool[]>(GMGame.Get.Score, "_bloom_ball_found");
                Array.Fill(found, true);
                Ball harmony = GMGame.Get.Balls.BallsList.First(b => b.BloomBall);
                int match = 50 * (GMGame.Get.Score.BallStat.MatchingCollisions + 1) * GMGame.Get.Score.MultiplierValue;
                try
                {
                    Assert.Equal(match, GMGame.Get.Score.TargetHit(harmony, harmony.Position, true));
                }
                finally
                {
                    // The level goes on.
                    Array.Fill(found, false);
                }
            });
        }

        /// Two players share the targets of a level with an odd number of them (solo level 1's seventeen).
        [Fact]
        public void MultiplayerSharesAnOddNumberOfTargets()
        {
            _game.Level(0, true);
            int targets = _game.Get(() =>
            {
                GMGame.Get.Level.Term();
                typeof(GMGame).GetMethod("_LoadLevel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(GMGame.Get, ["lvl/" + GMGame.GetLevelName(0, false)]);
                return GMGame.Get.Balls.GetNbTargets();
            });
            Assert.Equal(17, targets);
            _game.Do(() => fgPlayers.ResetDefault());
        }

        /// A curve of fewer than two points has no path: any position on it is the origin.
        [Fact]
        public void CurveOfOnePointStaysAtTheOrigin()
        {
            EditedSplineDef def = new EditedSplineDef();
            def.Points.Add(new Vector2(100, 200));
            float angle = 1;
            Assert.Equal(Vector2.Zero, new Spline(def, -1, false).ComputePositionAndAngleFromPosOnSpline(0, ref angle));
            Assert.Equal(0, angle);
        }
    }
}
