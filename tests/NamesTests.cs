using System.Linq;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using swg12Shared;
using telvavo;
using velralix;
using Xunit;

namespace tests
{
    /// <summary>
    /// The rules that the enum members select, where a member standing for the wrong one would show in play.
    /// </summary>
    [Collection("Game")]
    public class NamesTests
    {
        readonly GameHost _game;

        public NamesTests(GameHost game)
        {
            _game = game;
        }

        static Filter FilterOf(Ball b)
        {
            Filter f;
            b.Dyna.LowLevelBody.GetFixtureList().GetFilterData(out f);
            return f;
        }

        /// Ball.SetObjectType: a free ball is dynamic in the BALL group, a target static in TARGET, scenery in OBJECT,
        /// ghosts and disabled balls collide with nothing.
        [Fact]
        public void ObjectTypesTakeTheirCollisionGroups()
        {
            _game.Level(0);
            _game.Do(() =>
            {
                Ball b = GMGame.Get.Balls.GetNewBall(EBallShape.BIG_CIRCLE_A, EPosType.PT_STANDARD, EBallColor.BLUE);
                foreach (var (type, group, body) in new[] {
                    (EObjectType.OT_BALL, CollisionGroup.BALL, BodyType.Dynamic), (EObjectType.OT_TARGET, CollisionGroup.TARGET, BodyType.Static),
                    (EObjectType.OT_OBJECT, CollisionGroup.OBJECT, BodyType.Static), (EObjectType.OT_GHOST, CollisionGroup.NO_COL, BodyType.Static),
                    (EObjectType.OT_DISABLED, CollisionGroup.NO_COL, BodyType.Static) })
                {
                    b.SetObjectType(type);
                    Assert.Equal(GMGame.Get.GetCollisionGroup(group).categoryBits, FilterOf(b).categoryBits);
                    Assert.Equal(GMGame.Get.GetCollisionGroup(group).maskBits, FilterOf(b).maskBits);
                    Assert.Equal(body, b.Dyna.BodyType);
                }
                Assert.False(b.IsATarget);
                b.SetObjectType(EObjectType.OT_TARGET);
                Assert.True(b.IsATarget);
                GMGame.Get.Balls.RemoveBall(b);
            });
        }

        /// Targets take the four playable colours, and the launcher loads every colour that targets still have.
        [Fact]
        public void LaunchedBallsTakeThePlayableColoursOfTheTargets()
        {
            _game.Level(0);
            _game.Do(() =>
            {
                Balls balls = GMGame.Get.Balls;
                Assert.All(balls.BallsList.Where(b => b.IsATarget), b => Assert.InRange(b.BallColor, EBallColor.BLUE, EBallColor.GREEN));
                foreach (EBallColor only in new[] { EBallColor.BLUE, EBallColor.GREEN })
                {
                    foreach (Ball b in balls.BallsList.Where(b => b.IsATarget))
                        b.ChangeColor(only);
                    balls.GenerateAvailableColorsList();
                    Assert.Equal(only, balls.GetRandomAvailableColor(GMGame.Get.Launchers.LaunchersList[0].ColorList));
                }
            });
        }

        /// A level's gravity and launcher come from its file: rows falls down from the top launcher, bumpers floats
        /// between its floors, curve shoots from the right border and teleporter from the bottom left corner.
        [Fact]
        public void LevelGravityAndLauncherAreTheFilesOnes()
        {
            foreach (var (level, gravity, setup, x) in new[] { (0, EGravity.DOWN, ELauncherSetup.TOP_CENTER, 640f), (1, EGravity.NONE, ELauncherSetup.TOP_CENTER, 640f),
                (2, EGravity.DOWN, ELauncherSetup.MIDDLE_RIGHT, 1078f), (3, EGravity.DOWN, ELauncherSetup.BOTTOM_LEFT, 202f) })
            {
                _game.Level(level);
                _game.Do(() =>
                {
                    Assert.Equal(gravity, GMGame.Get.Level.EGravity);
                    Assert.Equal(gravity == EGravity.DOWN ? GMGame.Get.BallGravity : Vector2.Zero, GMGame.Get.Level.Gravity);
                    Assert.Equal(setup, GMGame.Get.Launchers.LaunchersList[0].ELauncherSetup);
                    Assert.Equal(x, GMGame.Get.Launchers.LaunchersList[0].LauncherX);
                });
            }
        }
    }
}
