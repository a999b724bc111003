// Box2D.XNA stand-in (see Common.cs): rigid body. Bodies never sleep here.
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public class Body
    {
        public Vector2 _linearVelocity, _force;
        public float _invMass, _linearDamping;
        public Sweep _sweep;
        internal float _angularVelocity, _torque, _angularDamping, _mass, _invI;
        internal Vector2 _localCenter;
        internal Xf _xf = new Xf(Vector2.Zero, 0);
        internal BodyType _type = BodyType.Static;
        internal World _world;
        internal Fixture _fixtureList;
        internal object _userData;

        internal Body(World world) { _world = world; }

        public Vector2 Position { get { return _xf.p; } }
        public float Rotation { get { return _sweep.a; } }
        public new BodyType GetType() { return _type; }

        public void SetType(BodyType type)
        {
            if (_type == type)
                return;
            _type = type;
            ResetMassData();
            if (type == BodyType.Static)
            {
                _linearVelocity = Vector2.Zero;
                _angularVelocity = 0;
            }
            _force = Vector2.Zero;
            _torque = 0;
        }

        public Vector2 GetLinearVelocity() { return _linearVelocity; }
        public void SetLinearVelocity(Vector2 v) { if (_type != BodyType.Static) _linearVelocity = v; }
        public float GetAngularVelocity() { return _angularVelocity; }
        public void SetAngularVelocity(float w) { if (_type != BodyType.Static) _angularVelocity = w; }
        public void SetLinearDamping(float d) { _linearDamping = d; }
        public void SetAngularDamping(float d) { _angularDamping = d; }
        /// Bodies are always awake here.
        public void SetAwake(bool flag) { }
        public float GetMass() { return _mass; }
        public Fixture GetFixtureList() { return _fixtureList; }
        public object GetUserData() { return _userData; }
        public void SetUserData(object data) { _userData = data; }
        public Vector2 GetWorldCenter() { return _sweep.c; }
        public Vector2 GetWorldPoint(Vector2 local) { return _xf.Mul(local); }
        public Vector2 GetLocalPoint(Vector2 world) { return _xf.MulT(world); }
        public Vector2 GetLocalVector(Vector2 world) { return _xf.RotT(world); }
        public Vector2 GetLinearVelocityFromWorldPoint(Vector2 p) { return _linearVelocity + MathUtils.Cross(_angularVelocity, p - _sweep.c); }

        public void ApplyForce(Vector2 force, Vector2 point)
        {
            if (_type != BodyType.Dynamic)
                return;
            _force += force;
            _torque += MathUtils.Cross(point - _sweep.c, force);
        }

        public void ApplyLinearImpulse(Vector2 impulse, Vector2 point)
        {
            if (_type != BodyType.Dynamic)
                return;
            _linearVelocity += _invMass * impulse;
            _angularVelocity += _invI * MathUtils.Cross(point - _sweep.c, impulse);
        }

        /// <summary>
        /// Fixtures are only queued here, so new overlaps become contacts at the next Step or
        /// FindNewContacts call; Box2D's SetTransform runs FindNewContacts right away.
        /// </summary>
        public void SetTransform(Vector2 position, float angle)
        {
            _xf = new Xf(position, angle);
            _sweep.c0 = _sweep.c = _xf.Mul(_localCenter);
            _sweep.a0 = _sweep.a = angle;
            SynchronizeFixtures();
        }

        /// Places the body from its sweep (centre of mass and angle).
        public void SynchronizeTransform()
        {
            _xf = new Xf(Vector2.Zero, _sweep.a);
            _xf.p = _sweep.c - _xf.Rot(_localCenter);
        }

        /// Refreshes the fixtures' bounds and queues them for FindNewContacts.
        public void SynchronizeFixtures()
        {
            for (Fixture f = _fixtureList; f != null; f = f._next)
            {
                // The bounds cover only the current pose, with no margin; Box2D combines the
                // bounds at the step's start and end poses.
                f._shape.ComputeAABB(out f._aabb, ref _xf);
                if (!f._moved)
                {
                    f._moved = true;
                    _world._moved.Add(f);
                }
            }
        }

        /// The new fixture heads the list, so GetFixtureList returns fixtures in reverse order of creation.
        public Fixture CreateFixture(FixtureDef def)
        {
            Fixture f = new Fixture
            {
                _body = this, _shape = def.shape.Clone(), _next = _fixtureList, _density = def.density, _friction = def.friction,
                _restitution = def.restitution, _isSensor = def.isSensor, _filter = def.filter, _userData = def.userData, _id = _world._nextId++
            };
            _fixtureList = f;
            ResetMassData();
            SynchronizeFixtures();
            return f;
        }

        /// Mass from the fixtures' densities; only dynamic bodies have mass (1 when the densities give none).
        public void ResetMassData()
        {
            _mass = _invMass = _invI = 0;
            _localCenter = Vector2.Zero;
            if (_type == BodyType.Dynamic)
            {
                float I = 0;
                for (Fixture f = _fixtureList; f != null; f = f._next)
                {
                    f._shape.ComputeMass(f._density, out float m, out Vector2 c, out float fi);
                    _mass += m;
                    _localCenter += m * c;
                    I += fi;
                }
                if (_mass > 0)
                    _localCenter /= _mass;
                else
                    _mass = 1;
                _invMass = 1 / _mass;
                I -= _mass * _localCenter.LengthSquared();
                _invI = I > 0 ? 1 / I : 0;
            }
            Vector2 old = _sweep.c;
            _sweep.c0 = _sweep.c = _xf.Mul(_localCenter);
            _linearVelocity += MathUtils.Cross(_angularVelocity, _sweep.c - old);
        }

        /// Effective mass of two bodies along d at the arms rA, rB.
        internal static float K(Body a, Body b, Vector2 rA, Vector2 rB, Vector2 d)
        {
            float ca = MathUtils.Cross(rA, d), cb = MathUtils.Cross(rB, d);
            return a._invMass + b._invMass + a._invI * ca * ca + b._invI * cb * cb;
        }

        /// Applies the impulse P to b and -P to a.
        internal static void Push(Body a, Body b, Vector2 rA, Vector2 rB, Vector2 P)
        {
            a._linearVelocity -= a._invMass * P;
            a._angularVelocity -= a._invI * MathUtils.Cross(rA, P);
            b._linearVelocity += b._invMass * P;
            b._angularVelocity += b._invI * MathUtils.Cross(rB, P);
        }

        /// Position correction: moves b by P and a by -P.
        internal static void Move(Body a, Body b, Vector2 rA, Vector2 rB, Vector2 P)
        {
            a._sweep.c -= a._invMass * P;
            a._sweep.a -= a._invI * MathUtils.Cross(rA, P);
            b._sweep.c += b._invMass * P;
            b._sweep.a += b._invI * MathUtils.Cross(rB, P);
            a.SynchronizeTransform();
            b.SynchronizeTransform();
        }

        internal static Vector2 RelativeVelocity(Body a, Body b, Vector2 rA, Vector2 rB)
        {
            return b._linearVelocity + MathUtils.Cross(b._angularVelocity, rB) - a._linearVelocity - MathUtils.Cross(a._angularVelocity, rA);
        }
    }
}
