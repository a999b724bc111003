// Box2D.XNA stand-in (see Common.cs): joints (revolute with motor and limits, distance, weld).
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public abstract class JointDef
    {
        public Body bodyA, bodyB;
        /// When false, the two bodies do not collide with each other.
        public bool collideConnected;
        internal abstract Joint Create();
    }

    public class RevoluteJointDef : JointDef
    {
        public bool enableMotor;
        public float motorSpeed, maxMotorTorque;
        internal Vector2 localAnchorA, localAnchorB;
        internal float referenceAngle;

        /// Pins both bodies at the world point anchor, keeping their current relative angle as zero.
        public void Initialize(Body a, Body b, Vector2 anchor)
        {
            bodyA = a;
            bodyB = b;
            localAnchorA = a.GetLocalPoint(anchor);
            localAnchorB = b.GetLocalPoint(anchor);
            referenceAngle = b.Rotation - a.Rotation;
        }

        internal override Joint Create() { return new RevoluteJoint(this); }
    }

    public class WeldJointDef : RevoluteJointDef
    {
        internal override Joint Create() { return new WeldJoint(this); }
    }

    /// <summary>
    /// This stub's def has no frequencyHz or dampingRatio, so the joint is always a rigid rod.
    /// Box2D's distance joint can instead act as a soft spring.
    /// </summary>
    public class DistanceJointDef : JointDef
    {
        public Vector2 localAnchorA, localAnchorB;
        public float length = 1;
        internal override Joint Create() { return new DistanceJoint(this); }
    }

    public abstract class Joint
    {
        internal Body _bodyA, _bodyB;
        internal bool _collideConnected;
        public JointType JointType { get; protected set; }

        protected Joint(JointDef def)
        {
            _bodyA = def.bodyA;
            _bodyB = def.bodyB;
            _collideConnected = def.collideConnected;
        }

        public Body GetBodyA() { return _bodyA; }
        public Body GetBodyB() { return _bodyB; }
        internal abstract void Prepare();
        internal abstract void SolveVelocity(float dt);
        internal abstract void SolvePosition();

        internal Vector2 Arm(Body b, Vector2 local) { return b._xf.Rot(local - b._localCenter); }

        /// Impulse that cancels the 2D vector c (velocity or position error) between the anchors.
        internal static Vector2 SolvePoint(Body a, Body b, Vector2 rA, Vector2 rB, Vector2 c)
        {
            float m = a._invMass + b._invMass, iA = a._invI, iB = b._invI;
            float k11 = m + iA * rA.Y * rA.Y + iB * rB.Y * rB.Y, k12 = -iA * rA.X * rA.Y - iB * rB.X * rB.Y, k22 = m + iA * rA.X * rA.X + iB * rB.X * rB.X;
            float det = k11 * k22 - k12 * k12;
            if (det == 0)
                return Vector2.Zero;
            return new Vector2(k22 * c.X - k12 * c.Y, k11 * c.Y - k12 * c.X) * (-1 / det);
        }
    }

    public class RevoluteJoint : Joint
    {
        Vector2 _localA, _localB, _rA, _rB;
        float _ref, _speed, _maxTorque, _lower, _upper, _axialMass, _motorImpulse, _limitImpulse;
        bool _motor, _limit;

        internal RevoluteJoint(RevoluteJointDef def) : base(def)
        {
            JointType = JointType.Revolute;
            _localA = def.localAnchorA;
            _localB = def.localAnchorB;
            _ref = def.referenceAngle;
            _motor = def.enableMotor;
            _speed = def.motorSpeed;
            _maxTorque = def.maxMotorTorque;
        }

        public void SetLimits(float lower, float upper) { _lower = lower; _upper = upper; }
        public void EnableLimit(bool flag) { _limit = flag; }
        public void SetMaxMotorTorque(float torque) { _maxTorque = torque; }
        public void SetMotorSpeed(float speed) { _speed = speed; }
        public void EnableMotor(bool flag) { _motor = flag; }
        public bool IsMotorEnabled() { return _motor; }
        public float GetMotorSpeed() { return _speed; }

        float Angle { get { return _bodyB._sweep.a - _bodyA._sweep.a - _ref; } }
        bool Locked { get { return _upper - _lower < 0.07f; } }

        internal override void Prepare()
        {
            _rA = Arm(_bodyA, _localA);
            _rB = Arm(_bodyB, _localB);
            float i = _bodyA._invI + _bodyB._invI;
            _axialMass = i > 0 ? 1 / i : 0;
            // Each step in this stub starts the motor and limit impulses from zero. Box2D carries
            // accumulated impulses over from the last step to warm-start the solver.
            _motorImpulse = _limitImpulse = 0;
        }

        void Turn(float impulse)
        {
            _bodyA._angularVelocity -= _bodyA._invI * impulse;
            _bodyB._angularVelocity += _bodyB._invI * impulse;
        }

        internal override void SolveVelocity(float dt)
        {
            Body a = _bodyA, b = _bodyB;
            float wrel = b._angularVelocity - a._angularVelocity, old;
            if (_motor)
            {
                // The motor drives the relative spin to the speed with at most maxMotorTorque.
                old = _motorImpulse;
                _motorImpulse = MathUtils.Clamp(old - _axialMass * (wrel - _speed), -dt * _maxTorque, dt * _maxTorque);
                Turn(_motorImpulse - old);
            }
            if (_limit)
            {
                // At a limit the relative spin may only move back inside; locked limits hold it still.
                float angle = Angle, imp = _limitImpulse - _axialMass * (b._angularVelocity - a._angularVelocity);
                old = _limitImpulse;
                _limitImpulse = Locked ? imp : angle <= _lower ? Math.Max(imp, 0) : angle >= _upper ? Math.Min(imp, 0) : 0;
                Turn(_limitImpulse - old);
            }
            Body.Push(a, b, _rA, _rB, SolvePoint(a, b, _rA, _rB, Body.RelativeVelocity(a, b, _rA, _rB)));
        }

        internal override void SolvePosition()
        {
            Body a = _bodyA, b = _bodyB;
            if (_limit && _axialMass > 0)
            {
                float angle = Angle, C = Locked || angle < _lower ? angle - _lower : angle > _upper ? angle - _upper : 0;
                float imp = -_axialMass * MathUtils.Clamp(C, -0.14f, 0.14f);
                a._sweep.a -= a._invI * imp;
                b._sweep.a += b._invI * imp;
                a.SynchronizeTransform();
                b.SynchronizeTransform();
            }
            Vector2 rA = Arm(a, _localA), rB = Arm(b, _localB);
            Body.Move(a, b, rA, rB, SolvePoint(a, b, rA, rB, b._sweep.c + rB - a._sweep.c - rA));
        }
    }

    /// A revolute joint whose angle is locked at zero.
    public class WeldJoint : RevoluteJoint
    {
        /// <summary>
        /// Box2D makes the weld a joint type of its own, but in this stub it is a revolute joint
        /// with its limit switched on. Lower and upper are left at zero, so Locked holds and the
        /// limit keeps the relative angle at the reference angle.
        /// </summary>
        internal WeldJoint(WeldJointDef def) : base(def)
        {
            JointType = JointType.Weld;
            EnableLimit(true);
        }
    }

    /// Keeps the two anchors at a fixed distance.
    public class DistanceJoint : Joint
    {
        Vector2 _localA, _localB, _rA, _rB, _u;
        float _length, _mass;

        internal DistanceJoint(DistanceJointDef def) : base(def)
        {
            JointType = JointType.Distance;
            _localA = def.localAnchorA;
            _localB = def.localAnchorB;
            _length = def.length;
        }

        public Vector2 LocalAnchorA { get { return _localA; } }
        public Vector2 LocalAnchorB { get { return _localB; } }
        public Vector2 GetAnchorA() { return _bodyA.GetWorldPoint(_localA); }
        public Vector2 GetAnchorB() { return _bodyB.GetWorldPoint(_localB); }

        Vector2 Axis(Vector2 rA, Vector2 rB, out float length)
        {
            Vector2 d = _bodyB._sweep.c + rB - _bodyA._sweep.c - rA;
            length = d.Length();
            return length > 0.005f ? d / length : Vector2.Zero;
        }

        internal override void Prepare()
        {
            _rA = Arm(_bodyA, _localA);
            _rB = Arm(_bodyB, _localB);
            _u = Axis(_rA, _rB, out float length);
            float k = Body.K(_bodyA, _bodyB, _rA, _rB, _u);
            _mass = k > 0 ? 1 / k : 0;
        }

        internal override void SolveVelocity(float dt)
        {
            float imp = -_mass * Vector2.Dot(_u, Body.RelativeVelocity(_bodyA, _bodyB, _rA, _rB));
            Body.Push(_bodyA, _bodyB, _rA, _rB, imp * _u);
        }

        internal override void SolvePosition()
        {
            Vector2 rA = Arm(_bodyA, _localA), rB = Arm(_bodyB, _localB), u = Axis(rA, rB, out float length);
            float k = Body.K(_bodyA, _bodyB, rA, rB, u);
            if (k > 0 && u != Vector2.Zero)
                Body.Move(_bodyA, _bodyB, rA, rB, -MathUtils.Clamp(length - _length, -0.2f, 0.2f) / k * u);
        }
    }
}
