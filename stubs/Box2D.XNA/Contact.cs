// Box2D.XNA stand-in (see Common.cs): contacts, narrow phase (circle/polygon pairs) and the contact solver.
using System;
using Microsoft.Xna.Framework;

namespace Box2D.XNA
{
    /// Contact geometry kept in body-local form so it can be re-evaluated while positions are corrected.
    internal class Manifold
    {
        public const int CIRCLES = 0, FACE_A = 1, FACE_B = 2;
        public int type, count;
        public Vector2 localNormal, localPoint;
        public Vector2[] points = new Vector2[2];
        public float[] ni = new float[2], ti = new float[2];

        /// World normal (A to B), contact point and separation (negative when overlapping) of point i.
        public void Eval(ref Xf xa, float ra, ref Xf xb, float rb, int i, out Vector2 n, out Vector2 p, out float sep)
        {
            if (type == CIRCLES)
            {
                Vector2 pa = xa.Mul(localPoint), d = xb.Mul(points[0]) - pa;
                n = d.LengthSquared() > 1e-10f ? Vector2.Normalize(d) : Vector2.UnitX;
                sep = Vector2.Dot(d, n) - ra - rb;
                p = pa + (ra + 0.5f * sep) * n;
                return;
            }
            bool fa = type == FACE_A;
            Xf xr = fa ? xa : xb, xi = fa ? xb : xa;
            float rr = fa ? ra : rb, ri = fa ? rb : ra;
            n = xr.Rot(localNormal);
            Vector2 clip = xi.Mul(points[i]);
            sep = Vector2.Dot(clip - xr.Mul(localPoint), n) - rr - ri;
            p = clip - (ri + 0.5f * sep) * n;
            if (!fa)
                n = -n;
        }

        /// Fills the manifold for two shapes; a polygon always comes first when the shapes differ.
        public void Collide(Shape a, ref Xf xa, Shape b, ref Xf xb)
        {
            count = 0;
            if (a is CircleShape)
                Circles((CircleShape)a, ref xa, (CircleShape)b, ref xb);
            else if (b is CircleShape)
                PolygonCircle((PolygonShape)a, ref xa, (CircleShape)b, ref xb);
            else
                Polygons((PolygonShape)a, ref xa, (PolygonShape)b, ref xb);
        }

        void Circles(CircleShape a, ref Xf xa, CircleShape b, ref Xf xb)
        {
            float r = a._radius + b._radius;
            if ((xb.Mul(b._p) - xa.Mul(a._p)).LengthSquared() > r * r)
                return;
            type = CIRCLES;
            localPoint = a._p;
            points[count++] = b._p;
        }

        void PolygonCircle(PolygonShape a, ref Xf xa, CircleShape b, ref Xf xb)
        {
            Vector2 c = xa.MulT(xb.Mul(b._p));
            float r = a._radius + b._radius, best = float.MinValue;
            int n = a._vertices.Length, e = 0;
            for (int i = 0; i < n; i++)
            {
                float s = Vector2.Dot(a._normals[i], c - a._vertices[i]);
                if (s > r)
                    return;
                if (s > best)
                {
                    best = s;
                    e = i;
                }
            }
            Vector2 v1 = a._vertices[e], v2 = a._vertices[(e + 1) % n];
            type = FACE_A;
            localNormal = a._normals[e];
            localPoint = 0.5f * (v1 + v2);
            // A centre outside the polygon and beyond the face's span is nearest to a corner.
            bool c1 = Vector2.Dot(c - v1, v2 - v1) <= 0, c2 = Vector2.Dot(c - v2, v1 - v2) <= 0;
            if (best > 1e-6f && (c1 || c2))
            {
                Vector2 v = c1 ? v1 : v2;
                if ((c - v).LengthSquared() > r * r)
                    return;
                localNormal = Vector2.Normalize(c - v);
                localPoint = v;
            }
            points[count++] = b._p;
        }

        static float MaxSeparation(PolygonShape p1, ref Xf x1, PolygonShape p2, ref Xf x2, out int edge)
        {
            float best = float.MinValue;
            edge = 0;
            for (int i = 0; i < p1._vertices.Length; i++)
            {
                Vector2 n = x1.Rot(p1._normals[i]), v = x1.Mul(p1._vertices[i]);
                float s = float.MaxValue;
                for (int j = 0; j < p2._vertices.Length; j++)
                    s = Math.Min(s, Vector2.Dot(n, x2.Mul(p2._vertices[j]) - v));
                if (s > best)
                {
                    best = s;
                    edge = i;
                }
            }
            return best;
        }

        /// Separating axis test, then the incident edge is clipped to the reference edge (at most two points).
        void Polygons(PolygonShape a, ref Xf xa, PolygonShape b, ref Xf xb)
        {
            float sa = MaxSeparation(a, ref xa, b, ref xb, out int ea);
            // Overlap is tested against zero, and clipping ignores the shapes' radii; Box2D
            // compares with the sum of the radii, so here a polygon radius only shifts the
            // separation that Eval reports.
            if (sa > 0)
                return;
            float sb = MaxSeparation(b, ref xb, a, ref xa, out int eb);
            if (sb > 0)
                return;
            bool flip = sb > 0.98f * sa + 0.001f;
            PolygonShape p1 = flip ? b : a, p2 = flip ? a : b;
            Xf x1 = flip ? xb : xa, x2 = flip ? xa : xb;
            int e1 = flip ? eb : ea, n1 = p1._vertices.Length, n2 = p2._vertices.Length, e2 = 0;
            Vector2 n = x1.Rot(p1._normals[e1]);
            float min = float.MaxValue;
            for (int i = 0; i < n2; i++)
            {
                float d = Vector2.Dot(n, x2.Rot(p2._normals[i]));
                if (d < min)
                {
                    min = d;
                    e2 = i;
                }
            }
            Vector2 v11 = x1.Mul(p1._vertices[e1]), v12 = x1.Mul(p1._vertices[(e1 + 1) % n1]), t = Vector2.Normalize(v12 - v11);
            Vector2 q0 = x2.Mul(p2._vertices[e2]), q1 = x2.Mul(p2._vertices[(e2 + 1) % n2]);
            if (!Clip(ref q0, ref q1, -t, -Vector2.Dot(t, v11)) || !Clip(ref q0, ref q1, t, Vector2.Dot(t, v12)))
                return;
            type = flip ? FACE_B : FACE_A;
            localNormal = p1._normals[e1];
            localPoint = 0.5f * (p1._vertices[e1] + p1._vertices[(e1 + 1) % n1]);
            float front = Vector2.Dot(n, v11);
            if (Vector2.Dot(n, q0) <= front)
                points[count++] = x2.MulT(q0);
            if (Vector2.Dot(n, q1) <= front)
                points[count++] = x2.MulT(q1);
        }

        /// Keeps the part of segment q0-q1 where dot(n, q) <= offset.
        static bool Clip(ref Vector2 q0, ref Vector2 q1, Vector2 n, float offset)
        {
            float d0 = Vector2.Dot(n, q0) - offset, d1 = Vector2.Dot(n, q1) - offset;
            if (d0 > 0 && d1 > 0)
                return false;
            Vector2 cut = q0 + d0 / (d0 - d1) * (q1 - q0);
            if (d0 > 0)
                q0 = cut;
            else if (d1 > 0)
                q1 = cut;
            return true;
        }
    }

    public class Contact
    {
        internal Fixture _fA, _fB;
        internal Manifold _m = new Manifold();
        internal bool _touching, _enabled, _dead;
        internal float _friction, _restitution;
        internal long _key;
        Vector2 _n;
        Vector2[] _rA = new Vector2[2], _rB = new Vector2[2];
        float[] _normalMass = new float[2], _tangentMass = new float[2], _bias = new float[2];

        internal Contact(Fixture a, Fixture b, long key)
        {
            _fA = a;
            _fB = b;
            _key = key;
        }

        public Fixture GetFixtureA() { return _fA; }
        public Fixture GetFixtureB() { return _fB; }
        public bool IsTouching() { return _touching; }
        /// Disables the contact for the current step only; the next update enables it again.
        public void SetEnabled(bool flag) { _enabled = flag; }

        public void GetWorldManifold(out WorldManifold wm)
        {
            wm = new WorldManifold { _points = new Vector2[2] };
            for (int i = 0; i < _m.count; i++)
                _m.Eval(ref _fA._body._xf, _fA._shape._radius, ref _fB._body._xf, _fB._shape._radius, i, out wm._normal, out wm._points[i], out float sep);
        }

        /// New geometry, then begin-contact and pre-solve reports. Impulses start from zero each step (no warm
        /// starting, which overshoots when bouncing balls hit each other on a floor).
        internal void Update(IContactListener listener)
        {
            _m.Collide(_fA._shape, ref _fA._body._xf, _fB._shape, ref _fB._body._xf);
            _m.ni[0] = _m.ni[1] = _m.ti[0] = _m.ti[1] = 0;
            bool was = _touching;
            _touching = _m.count > 0;
            _enabled = true;
            _friction = (float)Math.Sqrt(_fA._friction * _fB._friction);
            _restitution = Math.Max(_fA._restitution, _fB._restitution);
            if (listener == null || !_touching)
                return;
            if (!was)
                listener.BeginContact(this);
            if (!_fA._isSensor && !_fB._isSensor)
                listener.PreSolve(this);
        }

        internal bool IsSolid { get { return _touching && _enabled && !_fA._isSensor && !_fB._isSensor; } }

        internal void Prepare()
        {
            Body a = _fA._body, b = _fB._body;
            for (int i = 0; i < _m.count; i++)
            {
                _m.Eval(ref a._xf, _fA._shape._radius, ref b._xf, _fB._shape._radius, i, out _n, out Vector2 p, out float sep);
                _rA[i] = p - a._sweep.c;
                _rB[i] = p - b._sweep.c;
                _normalMass[i] = 1 / Body.K(a, b, _rA[i], _rB[i], _n);
                _tangentMass[i] = 1 / Body.K(a, b, _rA[i], _rB[i], new Vector2(_n.Y, -_n.X));
                // Restitution only for approaches faster than 1 unit/s, so resting contacts stay at rest.
                float vn = Vector2.Dot(_n, Body.RelativeVelocity(a, b, _rA[i], _rB[i]));
                _bias[i] = vn < -1 ? -_restitution * vn : 0;
            }
        }

        internal void SolveVelocity()
        {
            Body a = _fA._body, b = _fB._body;
            Vector2 t = new Vector2(_n.Y, -_n.X);
            for (int i = 0; i < _m.count; i++)
            {
                float old = _m.ti[i], max = _friction * _m.ni[i];
                _m.ti[i] = MathUtils.Clamp(old - _tangentMass[i] * Vector2.Dot(t, Body.RelativeVelocity(a, b, _rA[i], _rB[i])), -max, max);
                Body.Push(a, b, _rA[i], _rB[i], (_m.ti[i] - old) * t);
            }
            // Each point is solved on its own; Box2D solves two-point manifolds together with a
            // block solver.
            for (int i = 0; i < _m.count; i++)
            {
                float old = _m.ni[i], vn = Vector2.Dot(_n, Body.RelativeVelocity(a, b, _rA[i], _rB[i]));
                _m.ni[i] = Math.Max(old - _normalMass[i] * (vn - _bias[i]), 0);
                Body.Push(a, b, _rA[i], _rB[i], (_m.ni[i] - old) * _n);
            }
        }

        /// Pushes overlapping shapes apart by a fifth of the overlap beyond a small slop.
        internal void SolvePosition()
        {
            Body a = _fA._body, b = _fB._body;
            for (int i = 0; i < _m.count; i++)
            {
                _m.Eval(ref a._xf, _fA._shape._radius, ref b._xf, _fB._shape._radius, i, out Vector2 n, out Vector2 p, out float sep);
                Vector2 rA = p - a._sweep.c, rB = p - b._sweep.c;
                float C = MathUtils.Clamp(0.2f * (sep + 0.005f), -0.2f, 0), k = Body.K(a, b, rA, rB, n);
                if (k > 0)
                    Body.Move(a, b, rA, rB, -C / k * n);
            }
        }

        internal void GetImpulses(float[] normalImpulses)
        {
            normalImpulses[0] = normalImpulses[1] = 0;
            for (int i = 0; i < _m.count; i++)
                normalImpulses[i] = _m.ni[i];
        }
    }
}
