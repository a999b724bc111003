using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using velralix;
using swg12Shared;

namespace telvavo
{
    /// <summary>
    /// This is a really kind of dumb class that lets us display the collision path of aimed balls.
    /// </summary>
    public class CurveGen: fgPhysCollisionCallback
    {
        // structure to save the position of a dyna so we can reset it.
        struct SObjSave
        {
            public Vector2 pos;
            public Vector2 lin_vel;
            public float rot;
            public float ang_vel;
            public Box2D.XNA.BodyType body_type;

            public SObjSave(fgPhysDyna dyna)
            {
                pos = dyna.LowLevelBody.Position;
                lin_vel = dyna.LowLevelBody.GetLinearVelocity();
                rot = dyna.LowLevelBody.Rotation;
                ang_vel = dyna.LowLevelBody.GetAngularVelocity();
                body_type = dyna.LowLevelBody.GetType();
            }

            public void ResetDyna(fgPhysDyna dyna)
            {
            }
        }

        /// <summary>
        /// Curve keys are indexed by simulation step, so each key's position is the step number and
        /// its value is a coordinate.
        /// </summary>
        Curve _cx;
        Curve _cy;
        int _curve_length;
        int _curve_tp_length=0;
        int _curve_ball_hits = 0;
        public Curve CX
        {
            get
            {
                return _cx;
            }
        }
        public Curve CY
        {
            get
            {
                return _cy;
            }
        }

        Vector2 _impact_point = Vector2.Zero;
        Ball _ball;

        public CurveGen()
        {
            _cx = new Curve();
            _cy = new Curve();
            int x;
            // 359 keys are preallocated, so a shot only fits when curve_time / time_step stays
            // within 359 steps; more steps would index past the key list.
            x = 359;
            for( int i = 0; i < x; i++ )
            {
                _cx.Keys.Add( new CurveKey((float)i, 0f ));
                _cy.Keys.Add( new CurveKey((float)i, 0f ));
            }
        }       
        

        public void GeneratePhysCurve(Launcher launcher, float angle, float curve_time, bool b_collides)
        {
            _curve_length = 0;
            _curve_tp_length = 0;

            if (!launcher.HasBall())
            {
                return;
            }

            // This is a throwaway ball for prediction only; it is removed after the loop so it
            // never stays in play.
            _ball = GMGame.Get.Balls.GetNewBall(EBallShape.BIG_CIRCLE_A, EPosType.PT_STANDARD, EBallColor.RED);
            _ball.SetOnLauncher(launcher);
            launcher.ComputeLaunchPosition(_ball, angle);
            _curve_ball_hits = 0;
            _ball.Launch(_ball.Position, angle + MathHelper.PiOver2, launcher.LaunchPower);
            // As a sensor the ball still reports contacts but gets no collision response, so the
            // path isn't bent by bounces.
            _ball.Dyna.LowLevelBody.GetFixtureList().SetSensor(true);

            if (!b_collides)
            {
                Box2D.XNA.Filter filter = new Box2D.XNA.Filter();
                // A negative group index keeps bodies of the same group from colliding; this only
                // turns collisions off when the caller asks for it.
                filter.groupIndex = -1;     // don't collide w/ anything.
                _ball.Dyna.SetFilter(filter);
            }

            Items items_man = GMGame.Get.Items;
            ProfInfo prof_handle = fgProfile.Get.BeginProf("Phys2.Main");
            
            // we want to see if the ball collides w/ a top fixture on first contect
            _ball.Dyna.SetCollisionCallback(this);

            // stop callbacks during level update
            int player = 0;
            if (fgPlayers.IsMultiplayer)
                player = (launcher == GMGame.Get.Launchers.LaunchersList[0]) ? 0 : 1;
            // Receiver callbacks stay off while simulating so the preview ball can't trigger
            // scoring; they are switched back on after the loop.
            GMGame.Get.Receivers.ReceiversList[player].SetCallback(false);

            float time_step = 1.0f / 120.0f;
            int steps=0;
            // For example, a curve_time of 2 seconds at 1/120 s per step gives 240 steps.
            steps = (int)(curve_time/time_step);
            float stop_y = 28.8f;

            Box2D.XNA.Body bb = _ball.Dyna.LowLevelBody;
            int i = 0;
            for (i = 0; i < steps; i++)
            {
                // do our update.  replicate exactly what we think may happen within box2d.
                bb._linearVelocity += time_step * (GMGame.Get.BallGravity * (0.1f * 0.4f) +
                    bb._invMass * bb._force);
                bb._force = Vector2.Zero;
                // The clamp keeps the damping factor between 0 and 1 so damping can never reverse
                // or amplify velocity.
                bb._linearVelocity *= Box2D.XNA.MathUtils.Clamp(1.0f - time_step * bb._linearDamping, 0.0f, 1.0f);

                // try to eliminate everything except the final velocity calc and we'll get our curve
                bb._sweep.c0 = bb._sweep.c;
                bb._sweep.a0 = bb._sweep.a;
                bb._sweep.c += time_step * bb._linearVelocity;
                bb.SynchronizeTransform();
                bb.SynchronizeFixtures();
                // our phys engine will need to simulate in just this order to make the curve exactly match
                fgPhys.Get.World.FindNewContacts();
                fgPhys.Get.World.Collide(bb);

                // update our curve coordinates
                _cx.Keys[i].Value = bb.Position.X * fgPhys.METER2PIXEL;
                _cy.Keys[i].Value = bb.Position.Y * fgPhys.METER2PIXEL;

                // The point is stored before this check so the first hit or exit point is still
                // drawn.
                if (_curve_ball_hits >= 1 || bb.Position.Y > stop_y)
                    break;

                // check for changes in our phys data, and update our curve accordincly
                if (items_man.ManageBallCurve(_ball))
                {
                    // Everything up to this step belongs to the segment before teleporting; Draw
                    // uses it to split the curve into two pieces.
                    _curve_tp_length = i + 1;

                    _ball.Position = (items_man.FindTeleporter().Destination);
                }
            }

                
            // Without a break the loop leaves i equal to steps, so this caps the end index at the
            // last written key.
            _curve_length = Math.Min(i, steps - 1);

            GMGame.Get.Receivers.ReceiversList[player].SetCallback(true);

            GMGame.Get.Balls.RemoveBall(_ball);
            
            prof_handle.EndProf();
        }
        /// <summary>
        /// For drawing just ball shot curve generation phys results
        /// </summary>
        /// <param name="c"></param>
        public void Draw( Color c )
        {
            if (_curve_tp_length != 0)
                fgDraw.Get.DrawCurve(_cx, _cy, c, 15, 3.6f, 0, _curve_tp_length - 1);
            fgDraw.Get.DrawCurve(_cx, _cy, c, 15, 3.6f, _curve_tp_length, _curve_length );
        }

        
        #region fgPhysCollisionCallback Members

        public bool CollisionCallback(Box2D.XNA.Contact contact, bool b_before_contact_handling)
        {
            if (b_before_contact_handling)
            {
                // Contacts with a receiver's top fixture are ignored and not counted, so the ball
                // passes into receivers rather than stopping on them.
                if (GMGame.Get.Receivers.IsATopFixture(contact.GetFixtureA()))
                    return false;
                if (GMGame.Get.Receivers.IsATopFixture(contact.GetFixtureB()))
                    return false;
                
                // Any other first contact counts as a hit, which ends the simulation on the next
                // check.
                _curve_ball_hits++;
            }
            return true;
        }
        #endregion
    }
}
