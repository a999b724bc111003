using System;
using System.Collections.Generic;

using Box2D.XNA;
using Microsoft.Xna.Framework;

namespace velralix
{
    /// <summary>
    /// Physics component: owns the Box2D world, steps it every frame and hands its contacts to the callbacks of the
    /// bodies (the object given to fgPhysDyna.SetCollisionCallback is the body's user data; when it also implements
    /// fgPhysPreSolveCallback or fgPhysPostSolveCallback, it gets those reports too).
    /// A contact that starts touching calls CollisionCallback(contact, true) before the step solves it; if a callback
    /// returns false the contact is disabled for that step. After the step, the same contacts get
    /// CollisionCallback(contact, false), whose return value is not used.
    /// </summary>
    public class fgPhys : fgLib, IContactListener
    {
        public const float PIXEL2METER = 0.04f;
        public const float METER2PIXEL = 25f;
        /// Fixed physics step, which CurveGen replays by hand.
        private const float STEP = 1f / 120f;

        /// Defaults given to new bodies (damping) and to fgPhysDyna.NewFixture (friction, restitution).
        public static float LinearDamping = 0;
        public static float AngularDamping = 0;
        public static float Friction = 0.2f;
        public static float Restitution = 0;

        static fgPhys _p_this = null;
        public static fgPhys Get { get { return _p_this; } }

        World _world = new World(Vector2.Zero);
        List<Contact> _begun_contacts = new List<Contact>();
        float _time_left;

        public World World { get { return _world; } }
        /// When set, the game's worker thread steps the world through ThreadableUpdate instead of Update.
        public bool Threaded { get; set; }
        /// In pixels per second squared.
        public Vector2 Gravity { set { _world.Gravity = value * PIXEL2METER; } }
        public bool DebugDrawOn { get; set; }

        public fgPhys(int uo) : base(uo)
        {
            _p_this = this;
            _world.ContactListener = this;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (!Threaded)
            {
                _Step((float)gameTime.ElapsedGameTime.TotalSeconds);
            }
        }

        public void ThreadableUpdate()
        {
            if (Enabled)
            {
                _Step((float)fgGame.Get.GameTime.ElapsedGameTime.TotalSeconds);
            }
        }

        /// <summary>
        /// Runs as many fixed steps as the frame time holds (at most four). Forces applied during the frame act on
        /// every step of it and are cleared afterwards.
        /// </summary>
        void _Step(float delta_time)
        {
            _begun_contacts.Clear();
            _time_left = Math.Min(_time_left + delta_time, 4 * STEP);
            while (_time_left > STEP * 0.5f)
            {
                _world.Step(STEP);
                _time_left -= STEP;
            }
            _world.ClearForces();
            for (int i = 0; i < _begun_contacts.Count; i++)
            {
                _CallCollision(_begun_contacts[i], false);
            }
        }

        /// <summary>
        /// The user data of both bodies of a contact; the second is null when both are the same object.
        /// </summary>
        static void _Users(Contact contact, out object a, out object b)
        {
            a = contact.GetFixtureA().GetBody().GetUserData();
            b = contact.GetFixtureB().GetBody().GetUserData();
            if (b == a)
            {
                b = null;
            }
        }

        bool _CallCollision(Contact contact, bool b_before_contact_handling)
        {
            _Users(contact, out object a, out object b);
            bool b_keep = true;
            if (a is fgPhysCollisionCallback)
            {
                b_keep &= ((fgPhysCollisionCallback)a).CollisionCallback(contact, b_before_contact_handling);
            }
            if (b is fgPhysCollisionCallback)
            {
                b_keep &= ((fgPhysCollisionCallback)b).CollisionCallback(contact, b_before_contact_handling);
            }
            return b_keep;
        }

        public void BeginContact(Contact contact)
        {
            _begun_contacts.Add(contact);
            if (!_CallCollision(contact, true))
            {
                contact.SetEnabled(false);
            }
        }

        public void PreSolve(Contact contact)
        {
            _Users(contact, out object a, out object b);
            if (a is fgPhysPreSolveCallback)
            {
                ((fgPhysPreSolveCallback)a).PreSolveCallback(contact);
            }
            if (b is fgPhysPreSolveCallback)
            {
                ((fgPhysPreSolveCallback)b).PreSolveCallback(contact);
            }
        }

        public void PostSolve(Contact contact, ref ContactImpulse impulse)
        {
            _Users(contact, out object a, out object b);
            if (a is fgPhysPostSolveCallback)
            {
                ((fgPhysPostSolveCallback)a).PostSolveCallback(contact, ref impulse);
            }
            if (b is fgPhysPostSolveCallback)
            {
                ((fgPhysPostSolveCallback)b).PostSolveCallback(contact, ref impulse);
            }
        }

        /// <summary>
        /// Outlines every fixture in screen pixels: dynamic bodies green, the others grey.
        /// </summary>
        public void DebugDraw()
        {
            fgDebug.Get.BeginBatchLines();
            foreach (Body body in _world.Bodies)
            {
                Color col = body.GetType() == BodyType.Dynamic ? Color.LightGreen : Color.Gray;
                for (Fixture f = body.GetFixtureList(); f != null; f = f.GetNext())
                {
                    Shape shape = f.GetShape();
                    int n = shape is PolygonShape ? ((PolygonShape)shape).GetVertexCount() : 16;
                    for (int i = 0; i < n; i++)
                    {
                        fgDebug.Get.DrawLine(_Outline(body, shape, i, n), _Outline(body, shape, (i + 1) % n, n), col, true);
                    }
                }
            }
            fgDebug.Get.EndBatch();
        }

        static Vector2 _Outline(Body body, Shape shape, int i, int n)
        {
            Vector2 p = shape is PolygonShape
                ? ((PolygonShape)shape).GetVertex(i)
                : ((CircleShape)shape)._p + shape._radius * new Vector2((float)Math.Cos(i * MathHelper.TwoPi / n), (float)Math.Sin(i * MathHelper.TwoPi / n));
            return body.GetWorldPoint(p) * METER2PIXEL;
        }
    }
}
