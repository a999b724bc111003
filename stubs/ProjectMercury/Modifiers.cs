// Modifiers of the ProjectMercury stand-in (see ParticleEffect.cs): own code written from the callers.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ProjectMercury.Modifiers
{
    /// Changes live particles by their age (0 at release, 1 at the end of the Term).
    public abstract class Modifier
    {
        internal abstract void Process(float age, ref Particle particle);

        internal Modifier Copy()
        {
            return (Modifier)MemberwiseClone();
        }
    }

    public class ModifierCollection : List<Modifier>
    {
    }

    /// Colour from the release colour to MiddleColour at MiddlePosition, then to FinalColour.
    public class ColourInterpolatorModifier : Modifier
    {
        public float MiddlePosition = 0.5f;
        public Vector3 MiddleColour;
        public Vector3 FinalColour;

        internal override void Process(float age, ref Particle particle)
        {
            particle.Colour = age < MiddlePosition
                ? Vector3.Lerp(particle.ReleaseColour, MiddleColour, age / MiddlePosition)
                : Vector3.Lerp(MiddleColour, FinalColour, (age - MiddlePosition) / (1 - MiddlePosition));
        }
    }
}
