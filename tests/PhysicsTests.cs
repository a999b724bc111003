using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using telvavo;
using velralix;
using Xunit;

namespace tests
{
    /// <summary>
    /// The physics as the game drives it: Game1's fgPhys stepped through ThreadableUpdate (Game1 sets Threaded, so
    /// the worker of ThreadUpdate1 steps it), gravity applied as a force each frame as Balls.UpdateGravity does, and
    /// the collision groups of GMGame._InitCollisionGroups. Needs Game1 (an X server). Scenes sit far left of the
    /// screen and are removed at the end.
    /// </summary>
    [Collection("Game")]
    public class PhysicsTests
    {
        static readonly Vector2 BallGravity = new Vector2(0, 300);
        static GMGame _groups;

        public PhysicsTests()
        {
            if (_groups == null)
            {
                _groups = (GMGame)RuntimeHelpers.GetUninitializedObject(typeof(GMGame));
                typeof(GMGame).GetMethod("_InitCollisionGroups", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_groups, null);
            }
        }

        static Vector2 At(float x, float y) { return new Vector2(-10000 + x, y); }

        static fgPhysDyna Wall(Vector2 pos, CollisionGroup group)
        {
            fgPhysDyna wall = new fgPhysDyna();
            wall.InitRectangle(0f, 400, 20);
            wall.Position = pos;
            wall.SetFilter(_groups.GetCollisionGroup(group));
            wall.SetRestitution(0);
            return wall;
        }

        /// A ball of radius 20 px; neither it nor the walls bounce.
        static fgPhysDyna Ball(Vector2 pos, CollisionGroup group)
        {
            CircleShape circle = new CircleShape();
            circle._radius = 20 * fgPhys.PIXEL2METER;
            fgPhysDyna ball = new fgPhysDyna();
            ball.Init(fgPhysDyna.NewFixture(circle));
            ball.BodyType = BodyType.Dynamic;
            ball.Position = pos;
            ball.SetFilter(_groups.GetCollisionGroup(group));
            ball.SetRestitution(0);
            return ball;
        }

        /// Frames of 1/60 s as the game runs them.
        static void Run(float seconds, params fgPhysDyna[] falling)
        {
            fgGame.Get.GameTime = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));
            for (int i = 0; i < seconds * 60; i++)
            {
                foreach (fgPhysDyna d in falling)
                    d.ApplyForceAtCoM(BallGravity * d.LowLevelBody.GetMass());
                fgPhys.Get.ThreadableUpdate();
            }
        }

        static void Term(params fgPhysDyna[] dynas)
        {
            foreach (fgPhysDyna d in dynas)
                d.Term();
        }

        class Recorder : fgPhysCollisionCallback, fgPhysPostSolveCallback
        {
            public List<bool> Passes = new List<bool>();
            public Vector2 Point;
            public float Impulse;

            public bool CollisionCallback(Contact contact, bool b_before_contact_handling)
            {
                Passes.Add(b_before_contact_handling);
                WorldManifold manifold;
                contact.GetWorldManifold(out manifold);
                Point = manifold._points[0] * fgPhys.METER2PIXEL;
                return true;
            }

            public bool PostSolveCallback(Contact contact, ref ContactImpulse impulse)
            {
                Impulse = Math.Max(Impulse, impulse.normalImpulses[0]);
                return false;
            }
        }

        // The floor of gravity-less levels stops objects; launched balls are not in its mask and pass.
        [Fact]
        public void FloorStopsObjectsButNotBalls()
        {
            fgPhysDyna floor = Wall(At(0, 100), CollisionGroup.FLOOR);
            fgPhysDyna obj = Ball(At(-100, 0), CollisionGroup.OBJECT);
            fgPhysDyna ball = Ball(At(100, 0), CollisionGroup.BALL);
            Run(2, obj, ball);
            Assert.InRange(obj.Position.Y, 69, 71);
            Assert.True(ball.Position.Y > 300);
            Term(floor, obj, ball);
        }

        // A ball hitting a wall calls its callback once before the step handles the contact and once after, at the
        // wall's surface, and the solver's impulse reaches the post-solve callback (contact sounds).
        [Fact]
        public void BallHittingAWallReportsTheContact()
        {
            fgPhysDyna wall = Wall(At(0, 100), CollisionGroup.WALLS);
            fgPhysDyna ball = Ball(At(0, 50), CollisionGroup.BALL);
            Recorder recorder = new Recorder();
            ball.SetCollisionCallback(recorder);
            ball.LinearVelocity = new Vector2(0, 500);
            Run(0.5f, ball);
            Assert.Equal(new[] { true, false }, recorder.Passes);
            Assert.InRange(recorder.Point.Y, 88, 92);
            Assert.InRange(recorder.Point.X, At(-1, 0).X, At(1, 0).X);
            Assert.True(recorder.Impulse > 6);
            Term(wall, ball);
        }

        // A distance joint keeps a swinging ball at its length; a revolute motor pins a ball and spins it.
        [Fact]
        public void JointsHoldBalls()
        {
            fgPhysDyna hanging = Ball(At(0, 100), CollisionGroup.NO_COL);
            fgPhysDyna spinning = Ball(At(300, 0), CollisionGroup.NO_COL);
            fgPhysJoint rope = new fgPhysJoint();
            rope.InitDistance(hanging, null, Vector2.Zero, At(100, 100));
            fgPhysJoint pin = new fgPhysJoint();
            pin.InitRevolute(spinning, null, spinning.Position, 3);
            Run(2, hanging, spinning);
            Assert.InRange((hanging.Position - At(100, 100)).Length(), 99, 101);
            Assert.InRange((spinning.Position - At(300, 0)).Length(), 0, 1);
            Assert.Equal(3, Math.Abs(spinning.AngularVelocity), 1);
            Term(hanging, spinning);
        }

        // The pause disables fgPhys; the worker keeps calling ThreadableUpdate, which must then leave bodies still.
        [Fact]
        public void DisabledPhysicsHoldsBodiesStill()
        {
            fgPhysDyna ball = Ball(At(0, 0), CollisionGroup.NO_COL);
            ball.LinearVelocity = new Vector2(100, 0);
            fgPhys.Get.Enabled = false;
            Run(0.5f);
            fgPhys.Get.Enabled = true;
            Assert.Equal(At(0, 0).X, ball.Position.X, 1);
            Run(0.5f);
            Assert.InRange(ball.Position.X, At(49, 0).X, At(51, 0).X);
            Term(ball);
        }

        // Leaving a level (GMGame.UnloadContent) ends the physics worker, so it cannot keep the process alive.
        [Fact]
        public void AbortEndsThePhysicsWorker()
        {
            ThreadUpdate1 worker = new ThreadUpdate1();
            Thread thread = (Thread)typeof(ThreadUpdate1).GetField("_thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(worker);
            worker.Abort();
            Assert.True(thread.Join(5000));
        }
    }
}
