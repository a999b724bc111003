// Box2D.XNA stand-in (see Common.cs): the world, which finds contacts, reports them and steps the bodies.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    /// <summary>
    /// There is no EndContact here, so nothing is reported when a contact stops touching or is
    /// destroyed; Box2D's listener has that member.
    /// </summary>
    public interface IContactListener
    {
        /// A contact starts touching (sensors included).
        void BeginContact(Contact contact);
        /// Each step a solid contact touches, before it is solved; SetEnabled(false) skips it this step.
        void PreSolve(Contact contact);
        void PostSolve(Contact contact, ref ContactImpulse impulse);
    }

    public class World
    {
        const int VELOCITY_ITERATIONS = 8, POSITION_ITERATIONS = 3;
        const float MAX_TRANSLATION = 2, MAX_ROTATION = 0.5f * MathHelper.Pi;

        internal List<Fixture> _moved = new List<Fixture>();
        internal int _nextId;
        List<Body> _bodies = new List<Body>();
        List<Joint> _joints = new List<Joint>();
        List<Contact> _contacts = new List<Contact>(), _scratch = new List<Contact>(), _solid = new List<Contact>();
        HashSet<long> _pairs = new HashSet<long>();
        ContactImpulse _impulse = new ContactImpulse { normalImpulses = new float[2] };

        /// Acceleration of every dynamic body.
        public Vector2 Gravity;
        public DefaultContactFilter ContactFilter = new DefaultContactFilter();
        public IContactListener ContactListener;
        /// A static body without fixtures, to pin joints to the world.
        public Body GroundBody { get; private set; }
        public IReadOnlyList<Body> Bodies { get { return _bodies; } }
        public IReadOnlyList<Joint> Joints { get { return _joints; } }
        public IReadOnlyList<Contact> Contacts { get { return _contacts; } }

        public World(Vector2 gravity)
        {
            Gravity = gravity;
            GroundBody = CreateBody();
        }

        /// A static body at the origin.
        public Body CreateBody()
        {
            Body b = new Body(this);
            _bodies.Add(b);
            return b;
        }

        /// Removes the body with its joints and contacts.
        public void DestroyBody(Body b)
        {
            _joints.RemoveAll(j => j._bodyA == b || j._bodyB == b);
            for (int i = _contacts.Count - 1; i >= 0; i--)
                if (_contacts[i]._fA._body == b || _contacts[i]._fB._body == b)
                    _Destroy(_contacts[i]);
            _bodies.Remove(b);
            b._world = null;
        }

        public Joint CreateJoint(JointDef def)
        {
            Joint j = def.Create();
            _joints.Add(j);
            return j;
        }

        public void DestroyJoint(Joint j) { _joints.Remove(j); }

        public void ClearForces()
        {
            foreach (Body b in _bodies)
            {
                b._force = Vector2.Zero;
                b._torque = 0;
            }
        }

        /// Reports the fixtures crossed by the segment p1-p2; the callback's return value clips the segment.
        public void RayCast(RayCastCallback callback, Vector2 p1, Vector2 p2)
        {
            RayCastInput input = new RayCastInput { p1 = p1, p2 = p2, maxFraction = 1 };
            for (int k = 0; k < _bodies.Count; k++)
                for (Fixture f = _bodies[k]._fixtureList; f != null; f = f._next)
                    if (f.RayCast(out RayCastOutput output, ref input))
                    {
                        float fraction = callback(f, (1 - output.fraction) * p1 + output.fraction * p2, output.normal, output.fraction);
                        if (fraction == 0)
                            return;
                        if (fraction > 0)
                            input.maxFraction = fraction;
                    }
        }

        /// Two fixtures may touch when they are on different bodies, one of them dynamic, not joined by a joint that
        /// forbids it, and the contact filter agrees.
        bool _ShouldCollide(Fixture a, Fixture b)
        {
            Body ba = a._body, bb = b._body;
            if (ba == bb || (ba._type != BodyType.Dynamic && bb._type != BodyType.Dynamic))
                return false;
            foreach (Joint j in _joints)
                if (!j._collideConnected && ((j._bodyA == ba && j._bodyB == bb) || (j._bodyA == bb && j._bodyB == ba)))
                    return false;
            return ContactFilter.ShouldCollide(a, b);
        }

        static long _Key(Fixture a, Fixture b)
        {
            return a._id < b._id ? ((long)a._id << 32) | (uint)b._id : ((long)b._id << 32) | (uint)a._id;
        }

        void _Destroy(Contact c)
        {
            c._dead = true;
            _contacts.Remove(c);
            _pairs.Remove(c._key);
        }

        /// Creates contacts for the fixtures that moved since the last call and now overlap another fixture's bounds.
        public void FindNewContacts()
        {
            for (int i = 0; i < _moved.Count; i++)
            {
                Fixture m = _moved[i];
                m._moved = false;
                if (m._body._world == null)
                    continue;
                for (int k = 0; k < _bodies.Count; k++)
                    for (Fixture o = _bodies[k]._fixtureList; o != null; o = o._next)
                    {
                        long key = _Key(m, o);
                        if (!AABB.TestOverlap(ref m._aabb, ref o._aabb) || _pairs.Contains(key) || !_ShouldCollide(m, o))
                            continue;
                        bool swap = m._shape.ShapeType == ShapeType.Circle && o._shape.ShapeType == ShapeType.Polygon;
                        _contacts.Add(swap ? new Contact(o, m, key) : new Contact(m, o, key));
                        _pairs.Add(key);
                    }
            }
            _moved.Clear();
        }

        /// Updates the contacts of one body (or all when null), dropping those whose fixtures no longer overlap or
        /// may no longer collide.
        public void Collide(Body body)
        {
            _scratch.Clear();
            _scratch.AddRange(_contacts);
            foreach (Contact c in _scratch)
            {
                if (c._dead || (body != null && c._fA._body != body && c._fB._body != body))
                    continue;
                if (!AABB.TestOverlap(ref c._fA._aabb, ref c._fB._aabb) || !_ShouldCollide(c._fA, c._fB))
                    _Destroy(c);
                else
                    c.Update(ContactListener);
            }
        }

        /// <summary>
        /// The iteration counts are fixed at 8 and 3 instead of being arguments, and there is no
        /// continuous collision. A dt of zero still runs the solver, which Box2D skips.
        /// </summary>
        public void Step(float dt)
        {
            Collide(null);
            _Solve(dt);
            FindNewContacts();
        }

        void _Solve(float dt)
        {
            foreach (Body b in _bodies)
                if (b._type == BodyType.Dynamic)
                {
                    b._linearVelocity += dt * (Gravity + b._invMass * b._force);
                    b._angularVelocity += dt * b._invI * b._torque;
                    b._linearVelocity *= MathUtils.Clamp(1 - dt * b._linearDamping, 0, 1);
                    b._angularVelocity *= MathUtils.Clamp(1 - dt * b._angularDamping, 0, 1);
                }
            _solid.Clear();
            foreach (Contact c in _contacts)
                if (c.IsSolid)
                {
                    c.Prepare();
                    _solid.Add(c);
                }
            foreach (Joint j in _joints)
                j.Prepare();
            for (int i = 0; i < VELOCITY_ITERATIONS; i++)
            {
                foreach (Joint j in _joints)
                    j.SolveVelocity(dt);
                foreach (Contact c in _solid)
                    c.SolveVelocity();
            }
            foreach (Body b in _bodies)
                if (b._type != BodyType.Static)
                {
                    float move = dt * b._linearVelocity.Length(), turn = dt * Math.Abs(b._angularVelocity);
                    if (move > MAX_TRANSLATION)
                        b._linearVelocity *= MAX_TRANSLATION / move;
                    if (turn > MAX_ROTATION)
                        b._angularVelocity *= MAX_ROTATION / turn;
                    b._sweep.c0 = b._sweep.c;
                    b._sweep.a0 = b._sweep.a;
                    b._sweep.c += dt * b._linearVelocity;
                    b._sweep.a += dt * b._angularVelocity;
                    b.SynchronizeTransform();
                }
            // All three passes always run; Box2D stops the position passes early once every
            // contact and joint is within tolerance.
            for (int i = 0; i < POSITION_ITERATIONS; i++)
            {
                foreach (Contact c in _solid)
                    c.SolvePosition();
                foreach (Joint j in _joints)
                    j.SolvePosition();
            }
            foreach (Body b in _bodies)
                if (b._type != BodyType.Static)
                    b.SynchronizeFixtures();
            if (ContactListener != null)
                for (int i = 0; i < _solid.Count; i++)
                {
                    _solid[i].GetImpulses(_impulse.normalImpulses);
                    ContactListener.PostSolve(_solid[i], ref _impulse);
                }
        }
    }
}
