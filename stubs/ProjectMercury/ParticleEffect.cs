// A small stand-in replacement for the ProjectMercury particle library, written for this project from its
// callers (only the members they use): effects of emitters that release particles, which move, age, take
// colour from their modifiers, fade out and die after the emitter's Term; drawn with a SpriteBatch.
// Loaded as XML content (IntermediateSerializer), so runtime-only state is private or [ContentSerializerIgnore].
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;

namespace ProjectMercury
{
    /// An effect: emitters triggered, updated and drawn together.
    public class ParticleEffect : List<Emitter>
    {
        [ContentSerializerIgnore]
        public int ActiveParticlesCount
        {
            get
            {
                int n = 0;
                foreach (Emitter e in this)
                    n += e.ActiveParticlesCount;
                return n;
            }
        }

        /// A playable copy: own emitters and modifiers, no particles.
        public ParticleEffect Copy()
        {
            ParticleEffect effect = new ParticleEffect();
            foreach (Emitter e in this)
                effect.Add(e.Copy());
            return effect;
        }

        public void Trigger(Vector2 position)
        {
            foreach (Emitter e in this)
                e.Trigger(position);
        }

        public void Update(float delta_time)
        {
            foreach (Emitter e in this)
                e.Update(delta_time);
        }

        public void Draw(SpriteBatch sb)
        {
            foreach (Emitter e in this)
                e.Draw(sb);
        }
    }

    /// A value picked in [Value - Variation, Value + Variation].
    public struct VariableFloat
    {
        public float Value;
        public float Variation;

        internal float Sample()
        {
            return Value + Variation * Emitter.RandomSigned();
        }
    }

    /// A Vector3 (colour) picked per component in [Value - Variation, Value + Variation].
    public struct VariableFloat3
    {
        public Vector3 Value;
        public Vector3 Variation;

        internal Vector3 Sample()
        {
            return Value + Variation * new Vector3(Emitter.RandomSigned(), Emitter.RandomSigned(), Emitter.RandomSigned());
        }
    }

    /// A live particle. Life is in seconds; age is Life / Term.
    internal struct Particle
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public float Life;
        public float Rotation;
        public float Scale;
        public float ReleaseOpacity;
        public float Opacity;
        public Vector3 ReleaseColour;
        public Vector3 Colour;
    }
}
