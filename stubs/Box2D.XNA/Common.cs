// Box2D.XNA stand-in: a small 2D rigid-body physics written for this project from its callers (the game and its
// framework). It is not the Box2D.XNA library; it has only the members they use. Types, shapes, fixtures, filtering.
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    public enum BodyType { Static, Kinematic, Dynamic }
    public enum ShapeType { Circle, Polygon }
    public enum JointType { Revolute, Distance, Weld }

    public struct Filter
    {
        public ushort categoryBits;
        public ushort maskBits;
        public short groupIndex;
    }

    public struct AABB
    {
        public Vector2 lowerBound, upperBound;

        public static bool TestOverlap(ref AABB a, ref AABB b)
        {
            return a.lowerBound.X <= b.upperBound.X && b.lowerBound.X <= a.upperBound.X
                && a.lowerBound.Y <= b.upperBound.Y && b.lowerBound.Y <= a.upperBound.Y;
        }

        public Vector2 GetCenter() { return 0.5f * (lowerBound + upperBound); }
    }

    public struct RayCastInput { public Vector2 p1, p2; public float maxFraction; }
    public struct RayCastOutput { public Vector2 normal; public float fraction; }
    /// Centre of mass and angle of a body, before (c0, a0) and after (c, a) the last step.
    public struct Sweep { public Vector2 c0, c; public float a0, a; }
    /// Normal from fixture A to fixture B and the contact points, in world units.
    public struct WorldManifold { public Vector2 _normal; public Vector2[] _points; }
    public struct ContactImpulse { public float[] normalImpulses; }

    /// Returns the fraction to clip the ray to (0 stops, -1 ignores this fixture).
    public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction);

    public static class MathUtils
    {
        public static float Clamp(float a, float low, float high) { return Math.Max(low, Math.Min(a, high)); }
        internal static float Cross(Vector2 a, Vector2 b) { return a.X * b.Y - a.Y * b.X; }
        internal static Vector2 Cross(float w, Vector2 r) { return new Vector2(-w * r.Y, w * r.X); }
    }

    /// Position and rotation of a body.
    internal struct Xf
    {
        public Vector2 p;
        public float c, s;
        public Xf(Vector2 pos, float angle) { p = pos; c = (float)Math.Cos(angle); s = (float)Math.Sin(angle); }
        public Vector2 Rot(Vector2 v) { return new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y); }
        public Vector2 RotT(Vector2 v) { return new Vector2(c * v.X + s * v.Y, -s * v.X + c * v.Y); }
        public Vector2 Mul(Vector2 v) { return p + Rot(v); }
        public Vector2 MulT(Vector2 v) { return RotT(v - p); }
    }

    public abstract class Shape
    {
        public float _radius;
        public ShapeType ShapeType { get; protected set; }
        public Shape Clone() { return (Shape)MemberwiseClone(); }
        /// Mass, centroid and rotational inertia about the body origin.
        internal abstract void ComputeMass(float density, out float mass, out Vector2 center, out float inertia);
        internal abstract void ComputeAABB(out AABB aabb, ref Xf xf);
        internal abstract bool TestPoint(ref Xf xf, Vector2 p);
        internal abstract bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Xf xf);
    }

    public class CircleShape : Shape
    {
        public Vector2 _p;

        public CircleShape() { ShapeType = ShapeType.Circle; }

        internal override void ComputeMass(float density, out float mass, out Vector2 center, out float inertia)
        {
            mass = density * MathHelper.Pi * _radius * _radius;
            center = _p;
            inertia = mass * (0.5f * _radius * _radius + _p.LengthSquared());
        }

        internal override void ComputeAABB(out AABB aabb, ref Xf xf)
        {
            Vector2 c = xf.Mul(_p), r = new Vector2(_radius);
            aabb.lowerBound = c - r;
            aabb.upperBound = c + r;
        }

        internal override bool TestPoint(ref Xf xf, Vector2 p) { return (p - xf.Mul(_p)).LengthSquared() <= _radius * _radius; }

        internal override bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Xf xf)
        {
            // Smallest t with |s + t d| = r, scaled by |d|^2 to stay out of divisions until the end.
            output = new RayCastOutput();
            Vector2 s = input.p1 - xf.Mul(_p), d = input.p2 - input.p1;
            float b = Vector2.Dot(s, d), dd = d.LengthSquared(), sigma = b * b - dd * (s.LengthSquared() - _radius * _radius);
            if (sigma < 0 || dd < 1e-12f)
                return false;
            float t = -(b + (float)Math.Sqrt(sigma));
            if (t < 0 || t > input.maxFraction * dd)
                return false;
            output.fraction = t / dd;
            output.normal = Vector2.Normalize(s + output.fraction * d);
            return true;
        }
    }

    /// Convex polygon; vertices are kept counter-clockwise with outward edge normals.
    public class PolygonShape : Shape
    {
        internal Vector2[] _vertices = new Vector2[0], _normals = new Vector2[0];

        /// <summary>
        /// Polygons start with a radius of zero here, while Box2D gives every polygon a small skin
        /// radius.
        /// </summary>
        public PolygonShape() { ShapeType = ShapeType.Polygon; }

        public int GetVertexCount() { return _vertices.Length; }
        public Vector2 GetVertex(int i) { return _vertices[i]; }

        /// <summary>
        /// Clockwise input is simply reversed, and nothing checks convexity or Box2D's limit of
        /// eight vertices.
        /// </summary>
        public void Set(Vector2[] vertices, int count)
        {
            _vertices = new Vector2[count];
            Array.Copy(vertices, _vertices, count);
            float area = 0;
            for (int i = 0; i < count; i++)
                area += MathUtils.Cross(_vertices[i], _vertices[(i + 1) % count]);
            if (area < 0)
                Array.Reverse(_vertices);
            _normals = new Vector2[count];
            for (int i = 0; i < count; i++)
            {
                Vector2 e = _vertices[(i + 1) % count] - _vertices[i];
                _normals[i] = Vector2.Normalize(new Vector2(e.Y, -e.X));
            }
        }

        public void SetAsBox(float hx, float hy) { SetAsBox(hx, hy, Vector2.Zero, 0); }

        public void SetAsBox(float hx, float hy, Vector2 center, float angle)
        {
            Xf xf = new Xf(center, angle);
            Set(new Vector2[] { xf.Mul(new Vector2(-hx, -hy)), xf.Mul(new Vector2(hx, -hy)), xf.Mul(new Vector2(hx, hy)), xf.Mul(new Vector2(-hx, hy)) }, 4);
        }

        internal override void ComputeMass(float density, out float mass, out Vector2 center, out float inertia)
        {
            // Fan of triangles from the origin.
            float area = 0, I = 0;
            Vector2 c = Vector2.Zero;
            for (int i = 0; i < _vertices.Length; i++)
            {
                Vector2 p1 = _vertices[i], p2 = _vertices[(i + 1) % _vertices.Length];
                float D = MathUtils.Cross(p1, p2);
                area += 0.5f * D;
                c += D / 6f * (p1 + p2);
                I += D / 12f * (p1.X * p1.X + p1.X * p2.X + p2.X * p2.X + p1.Y * p1.Y + p1.Y * p2.Y + p2.Y * p2.Y);
            }
            mass = density * area;
            // A polygon with no positive area gets the origin as its centre, where Box2D asserts
            // that the area is positive.
            center = area > 0 ? c / area : Vector2.Zero;
            inertia = density * I;
        }

        internal override void ComputeAABB(out AABB aabb, ref Xf xf)
        {
            aabb.lowerBound = aabb.upperBound = xf.Mul(_vertices[0]);
            for (int i = 1; i < _vertices.Length; i++)
            {
                Vector2 v = xf.Mul(_vertices[i]);
                aabb.lowerBound = Vector2.Min(aabb.lowerBound, v);
                aabb.upperBound = Vector2.Max(aabb.upperBound, v);
            }
        }

        internal override bool TestPoint(ref Xf xf, Vector2 p)
        {
            Vector2 local = xf.MulT(p);
            for (int i = 0; i < _vertices.Length; i++)
                if (Vector2.Dot(_normals[i], local - _vertices[i]) > 0)
                    return false;
            return true;
        }

        internal override bool RayCast(out RayCastOutput output, ref RayCastInput input, ref Xf xf)
        {
            // Clips the segment against every edge's half plane; the entering edge gives the normal.
            output = new RayCastOutput();
            Vector2 p1 = xf.MulT(input.p1), d = xf.MulT(input.p2) - p1;
            float lower = 0, upper = input.maxFraction;
            int index = -1;
            for (int i = 0; i < _vertices.Length; i++)
            {
                float num = Vector2.Dot(_normals[i], _vertices[i] - p1), den = Vector2.Dot(_normals[i], d);
                if (den == 0)
                {
                    if (num < 0)
                        return false;
                }
                else if (den < 0 && num < lower * den)
                {
                    lower = num / den;
                    index = i;
                }
                else if (den > 0 && num < upper * den)
                    upper = num / den;
                if (upper < lower)
                    return false;
            }
            if (index < 0)
                return false;
            output.fraction = lower;
            output.normal = xf.Rot(_normals[index]);
            return true;
        }
    }

    public class FixtureDef
    {
        public Shape shape;
        public object userData;
        public float friction = 0.2f, restitution, density;
        public bool isSensor;
        public Filter filter = new Filter { categoryBits = 1, maskBits = 0xFFFF };
    }

    public class Fixture
    {
        internal Body _body;
        internal Shape _shape;
        internal Fixture _next;
        internal AABB _aabb;
        internal float _density, _friction, _restitution;
        internal bool _isSensor, _moved;
        internal Filter _filter;
        internal object _userData;
        internal int _id;

        public Body GetBody() { return _body; }
        public object GetUserData() { return _userData; }
        public Fixture GetNext() { return _next; }
        public Shape GetShape() { return _shape; }
        public void GetFilterData(out Filter filter) { filter = _filter; }
        /// <summary>
        /// Only stores the filter; Box2D also flags the fixture's contacts for refiltering, which
        /// here happens to every contact in each World.Collide pass anyway.
        /// </summary>
        public void SetFilterData(ref Filter filter) { _filter = filter; }
        public void SetSensor(bool sensor) { _isSensor = sensor; }
        public void SetRestitution(float restitution) { _restitution = restitution; }
        /// Takes effect at the body's next ResetMassData.
        public void SetDensity(float density) { _density = density; }
        public bool TestPoint(Vector2 p) { return _shape.TestPoint(ref _body._xf, p); }
        public bool RayCast(out RayCastOutput output, ref RayCastInput input) { return _shape.RayCast(out output, ref input, ref _body._xf); }
        public void GetAABB(out AABB aabb) { aabb = _aabb; }
    }

    /// Category/mask filtering: a shared nonzero group index overrides the bits (positive collides, negative never).
    public class DefaultContactFilter
    {
        public virtual bool ShouldCollide(Fixture fixtureA, Fixture fixtureB)
        {
            Filter a = fixtureA._filter, b = fixtureB._filter;
            if (a.groupIndex == b.groupIndex && a.groupIndex != 0)
                return a.groupIndex > 0;
            return (a.maskBits & b.categoryBits) != 0 && (a.categoryBits & b.maskBits) != 0;
        }
    }
}
