// Emitters of the ProjectMercury stand-in (see ParticleEffect.cs): own code written from the callers.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Modifiers;

namespace ProjectMercury.Emitters
{
    /// Releases particles from a point in random directions.
    public class Emitter
    {
        public string Name;
        public bool Enabled = true;
        /// Most particles alive at once.
        public int Budget;
        /// Lifetime of a particle in seconds.
        public float Term;
        public int ReleaseQuantity;
        /// Speed in px/s, along the direction the emitter's shape gives.
        public VariableFloat ReleaseSpeed;
        public VariableFloat3 ReleaseColour;
        public VariableFloat ReleaseOpacity;
        /// Size in px.
        public VariableFloat ReleaseScale;
        public VariableFloat ReleaseRotation;
        /// Velocity in px/s added to every particle.
        public Vector2 ReleaseImpulse;
        public string ParticleTextureAssetName;
        [ContentSerializerIgnore]
        public Texture2D ParticleTexture;
        public ModifierCollection Modifiers = new ModifierCollection();
        /// Seconds between two releases; triggers in between release nothing.
        public float MinimumTriggerPeriod;

        Particle[] _particles;
        int _count;
        float _time;
        float _last_trigger = float.NegativeInfinity;

        internal int ActiveParticlesCount { get { return _count; } }

        internal static float Random01()
        {
            return (float)Random.Shared.NextDouble();
        }

        internal static float RandomSigned()
        {
            return Random01() * 2 - 1;
        }

        internal static Vector2 RandomDirection()
        {
            double a = Random01() * MathHelper.TwoPi;
            return new Vector2((float)Math.Cos(a), (float)Math.Sin(a));
        }

        /// Sets the budget and term and empties the particle buffer.
        public void Initialise(int budget, float term)
        {
            Budget = budget;
            Term = term;
            _particles = new Particle[budget];
            _count = 0;
        }

        internal Emitter Copy()
        {
            Emitter e = (Emitter)MemberwiseClone();
            e.Modifiers = new ModifierCollection();
            foreach (Modifier m in Modifiers)
                e.Modifiers.Add(m.Copy());
            e._particles = null;
            e._count = 0;
            return e;
        }

        /// Offset from the trigger position and unit direction of a new particle.
        protected virtual void GenerateOffset(out Vector2 offset, out Vector2 direction)
        {
            offset = Vector2.Zero;
            direction = RandomDirection();
        }

        internal void Trigger(Vector2 position)
        {
            if (!Enabled || _time - _last_trigger < MinimumTriggerPeriod)
                return;
            _last_trigger = _time;
            if (_particles == null || _particles.Length != Budget)
                Initialise(Budget, Term);
            for (int i = 0; i < ReleaseQuantity && _count < Budget; ++i)
            {
                Vector2 offset, direction;
                GenerateOffset(out offset, out direction);
                Particle p = new Particle();
                p.Position = position + offset;
                p.Velocity = direction * ReleaseSpeed.Sample() + ReleaseImpulse;
                p.Rotation = ReleaseRotation.Sample();
                p.Scale = ReleaseScale.Sample();
                p.Opacity = p.ReleaseOpacity = MathHelper.Clamp(ReleaseOpacity.Sample(), 0, 1);
                p.Colour = p.ReleaseColour = ReleaseColour.Sample();
                _particles[_count++] = p;
            }
        }

        /// Moves and ages the particles; a particle fades out over its Term, then dies.
        internal void Update(float delta_time)
        {
            _time += delta_time;
            for (int i = 0; i < _count; )
            {
                Particle p = _particles[i];
                p.Life += delta_time;
                if (p.Life >= Term)
                {
                    _particles[i] = _particles[--_count];
                    continue;
                }
                float age = p.Life / Term;
                p.Position += p.Velocity * delta_time;
                p.Opacity = p.ReleaseOpacity * (1 - age);
                p.Colour = p.ReleaseColour;
                foreach (Modifier m in Modifiers)
                    m.Process(age, ref p);
                _particles[i++] = p;
            }
        }

        internal void Draw(SpriteBatch sb)
        {
            if (ParticleTexture == null)
                return;
            Vector2 origin = new Vector2(ParticleTexture.Width, ParticleTexture.Height) * 0.5f;
            for (int i = 0; i < _count; ++i)
            {
                Particle p = _particles[i];
                sb.Draw(ParticleTexture, p.Position, null, new Color(p.Colour) * p.Opacity, p.Rotation, origin,
                        p.Scale / ParticleTexture.Width, SpriteEffects.None, 0);
            }
        }
    }

    /// Releases from a disc, or its rim (Ring); outwards if Radiate.
    public class CircleEmitter : Emitter
    {
        public float Radius;
        public bool Ring;
        public bool Radiate;

        protected override void GenerateOffset(out Vector2 offset, out Vector2 direction)
        {
            Vector2 u = RandomDirection();
            offset = u * Radius * (Ring ? 1 : (float)Math.Sqrt(Random01()));
            direction = Radiate ? u : RandomDirection();
        }
    }

    /// Releases from the outline of a closed polygon, turned by Rotation.
    public class PolygonEmitter : Emitter
    {
        public List<Vector2> Points = new List<Vector2>();
        public float Rotation;

        protected override void GenerateOffset(out Vector2 offset, out Vector2 direction)
        {
            int i = (int)(Random01() * Points.Count);
            Vector2 p = Vector2.Lerp(Points[i], Points[(i + 1) % Points.Count], Random01());
            offset = Vector2.Transform(p, Matrix.CreateRotationZ(Rotation));
            direction = RandomDirection();
        }
    }

    /// Releases from a segment of Length centred on the trigger position, along Angle.
    public class LineEmitter : Emitter
    {
        public float Length;
        public float Angle;

        protected override void GenerateOffset(out Vector2 offset, out Vector2 direction)
        {
            offset = new Vector2((float)Math.Cos(Angle), (float)Math.Sin(Angle)) * Length * RandomSigned() * 0.5f;
            direction = RandomDirection();
        }
    }
}
