using System;
using System.Collections.Generic;

using Box2D.XNA;
using Microsoft.Xna.Framework;

namespace velralix
{
    /// <summary>
    /// One physics body of fgPhys's world. Positions, velocities, forces and impulses are in screen pixels; the body
    /// itself works in pixels * fgPhys.PIXEL2METER. A new body is static.
    /// </summary>
    public class fgPhysDyna
    {
        private Body _body = null;

        public Body LowLevelBody { get { return _body; } }
        public bool IsInited { get { return _body != null; } }

        public fgPhysDyna()
        {
        }

        /// <summary>
        /// A fixture of density 1 with fgPhys's default friction and restitution.
        /// </summary>
        public static FixtureDef NewFixture(Shape shape)
        {
            FixtureDef def = new FixtureDef();
            def.shape = shape;
            def.density = 1;
            def.friction = fgPhys.Friction;
            def.restitution = fgPhys.Restitution;
            return def;
        }

        public void Init(FixtureDef def)
        {
            Init(new List<FixtureDef> { def });
        }

        public void Init(List<FixtureDef> defs)
        {
            _body = fgPhys.Get.World.CreateBody();
            _body.SetLinearDamping(fgPhys.LinearDamping);
            _body.SetAngularDamping(fgPhys.AngularDamping);
            for (int i = 0; i < defs.Count; i++)
            {
                _body.CreateFixture(defs[i]);
            }
        }

        /// <summary>
        /// Sizes in pixels. A circle when w equals h, else an octagon through the ellipse.
        /// </summary>
        public void InitEllipse(float mass, float w, float h)
        {
            if (w == h)
            {
                CircleShape circle = new CircleShape();
                circle._radius = w * 0.5f * fgPhys.PIXEL2METER;
                _InitMass(circle, mass);
                return;
            }
            Vector2[] points = new Vector2[8];
            for (int i = 0; i < 8; i++)
            {
                points[i] = new Vector2(w * (float)Math.Cos(i * MathHelper.PiOver4), h * (float)Math.Sin(i * MathHelper.PiOver4)) * (0.5f * fgPhys.PIXEL2METER);
            }
            PolygonShape poly = new PolygonShape();
            poly.Set(points, 8);
            _InitMass(poly, mass);
        }

        /// <summary>
        /// Sizes in pixels, centred on the body.
        /// </summary>
        public void InitRectangle(float mass, float w, float h)
        {
            PolygonShape box = new PolygonShape();
            box.SetAsBox(w * 0.5f * fgPhys.PIXEL2METER, h * 0.5f * fgPhys.PIXEL2METER);
            _InitMass(box, mass);
        }

        /// <summary>
        /// A zero mass leaves the body static; otherwise it is dynamic and weighs mass.
        /// </summary>
        void _InitMass(Shape shape, float mass)
        {
            Init(NewFixture(shape));
            if (mass > 0)
            {
                BodyType = BodyType.Dynamic;
                _body.GetFixtureList().SetDensity(mass / _body.GetMass());
                _body.ResetMassData();
            }
        }

        /// <summary>
        /// A static polygon of n points given in screen pixels.
        /// </summary>
        public void InitPoly(int n, Vector2[] points)
        {
            Vector2[] vertices = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                vertices[i] = points[i] * fgPhys.PIXEL2METER;
            }
            PolygonShape poly = new PolygonShape();
            poly.Set(vertices, n);
            Init(NewFixture(poly));
        }

        /// <summary>
        /// Removes the body, its joints and contacts from the world.
        /// </summary>
        public void Term()
        {
            fgPhys.Get.World.DestroyBody(_body);
            _body = null;
        }

        public Vector2 Position
        {
            get { return _body.Position * fgPhys.METER2PIXEL; }
            set { _body.SetTransform(value * fgPhys.PIXEL2METER, _body.Rotation); }
        }

        public float Rotation
        {
            get { return _body.Rotation; }
            set { _body.SetTransform(_body.Position, value); }
        }

        public BodyType BodyType
        {
            get { return _body.GetType(); }
            set { _body.SetType(value); }
        }

        public Vector2 LinearVelocity
        {
            get { return _body.GetLinearVelocity() * fgPhys.METER2PIXEL; }
            set { _body.SetLinearVelocity(value * fgPhys.PIXEL2METER); }
        }

        public float AngularVelocity
        {
            get { return _body.GetAngularVelocity(); }
            set { _body.SetAngularVelocity(value); }
        }

        /// <summary>
        /// Distance in pixels from the body's origin to its farthest point.
        /// </summary>
        public float Size
        {
            get
            {
                float size = 0;
                for (Fixture f = _body.GetFixtureList(); f != null; f = f.GetNext())
                {
                    Shape shape = f.GetShape();
                    if (shape is CircleShape)
                    {
                        size = Math.Max(size, ((CircleShape)shape)._p.Length() + shape._radius);
                    }
                    else
                    {
                        PolygonShape poly = (PolygonShape)shape;
                        for (int i = 0; i < poly.GetVertexCount(); i++)
                        {
                            size = Math.Max(size, poly.GetVertex(i).Length());
                        }
                    }
                }
                return size * fgPhys.METER2PIXEL;
            }
        }

        /// <summary>
        /// True while another fixture touches this body.
        /// </summary>
        public bool HasTouchingContact
        {
            get
            {
                foreach (Contact c in fgPhys.Get.World.Contacts)
                {
                    if (c.IsTouching() && (c.GetFixtureA().GetBody() == _body || c.GetFixtureB().GetBody() == _body))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void SetFilter(Filter filter)
        {
            for (Fixture f = _body.GetFixtureList(); f != null; f = f.GetNext())
            {
                f.SetFilterData(ref filter);
            }
        }

        /// <summary>
        /// The callback becomes the body's user data, which fgPhys calls for its contacts (null removes it).
        /// </summary>
        public void SetCollisionCallback(fgPhysCollisionCallback callback)
        {
            _body.SetUserData(callback);
        }

        public void SetRotDamping(float damping)
        {
            _body.SetAngularDamping(damping);
        }

        public void SetLinearDamping(float damping)
        {
            _body.SetLinearDamping(damping);
        }

        public void SetRestitution(float restitution)
        {
            for (Fixture f = _body.GetFixtureList(); f != null; f = f.GetNext())
            {
                f.SetRestitution(restitution);
            }
        }

        public void ApplyForce(Vector2 force, Vector2 point)
        {
            _body.ApplyForce(force * fgPhys.PIXEL2METER, point * fgPhys.PIXEL2METER);
        }

        public void ApplyForceAtCoM(Vector2 force)
        {
            _body.ApplyForce(force * fgPhys.PIXEL2METER, _body.GetWorldCenter());
        }

        public void ApplyImpulse(Vector2 impulse, Vector2 point)
        {
            _body.ApplyLinearImpulse(impulse * fgPhys.PIXEL2METER, point * fgPhys.PIXEL2METER);
        }

        /// <summary>
        /// The shape of the first fixture of the list (the last one created).
        /// </summary>
        public Shape GetShape()
        {
            return _body.GetFixtureList().GetShape();
        }

        /// <summary>
        /// The first joint of that type attached to this body, or null.
        /// </summary>
        public Joint GetJoint(JointType type)
        {
            foreach (Joint j in fgPhys.Get.World.Joints)
            {
                if (j.JointType == type && (j.GetBodyA() == _body || j.GetBodyB() == _body))
                {
                    return j;
                }
            }
            return null;
        }

        public Vector2 GetLinearVelocityFromWorldPoint(Vector2 point)
        {
            return _body.GetLinearVelocityFromWorldPoint(point * fgPhys.PIXEL2METER) * fgPhys.METER2PIXEL;
        }

        public Vector2 GetLocalPoint(Vector2 point)
        {
            return _body.GetLocalPoint(point * fgPhys.PIXEL2METER) * fgPhys.METER2PIXEL;
        }

        /// <summary>
        /// Rotates a world vector into the body's frame (no scaling).
        /// </summary>
        public Vector2 GetLocalVector(Vector2 vector)
        {
            return _body.GetLocalVector(vector);
        }

        public Vector2 GetWorldPoint(Vector2 point)
        {
            return _body.GetWorldPoint(point * fgPhys.PIXEL2METER) * fgPhys.METER2PIXEL;
        }
    }
}
