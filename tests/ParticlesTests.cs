using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ProjectMercury;
using velralix;
using Xunit;

namespace tests
{
    /// Particle effects from the built content, played through fgParticles as the game plays them.
    public class ParticlesTests
    {
        static ParticleEffect Load(string name)
        {
            var content = new ContentManager(new GameServiceContainer(), Path.Combine(AppContext.BaseDirectory, "Content"));
            return content.Load<ParticleEffect>("prt/" + name);
        }

        /// Runs the component for the given seconds at 60 frames a second.
        static void Run(fgParticles particles, float seconds)
        {
            var frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));
            for (int i = 0; i < (int)(seconds * 60); ++i)
                particles.Update(frame);
        }

        // A ball hit (duration 0) releases once; Score waits for its particles to be gone.
        [Fact]
        public void BallHitParticlesDieAfterTerm()
        {
            ParticleEffect hit = Load("ball_hit");
            var particles = new fgParticles(40);
            fgParticlesFX fx = particles.Create(hit, new Vector2(640, 360), 0f, fgParticles.EDrawType.FRONT);
            Assert.True(fx.ParticleEffect.ActiveParticlesCount > 0);
            Run(particles, hit[0].Term * 0.8f);
            Assert.True(fx.ParticleEffect.ActiveParticlesCount > 0);
            Run(particles, hit[0].Term * 0.4f);
            Assert.Equal(0, fx.ParticleEffect.ActiveParticlesCount);
        }

        // Wind and black holes release until their item stops them.
        [Fact]
        public void UnlimitedEffectReleasesUntilStopped()
        {
            ParticleEffect hole = Load("blackhole");
            var particles = new fgParticles(40);
            fgParticlesFX fx = particles.Create(hole, Vector2.Zero, fgParticles.UNLIMITED, fgParticles.EDrawType.ADDITIVE);
            Run(particles, hole[0].Term * 3);
            Assert.True(fx.ParticleEffect.ActiveParticlesCount > 0);
            fx.Stop(false);
            Run(particles, hole[0].Term * 1.2f);
            Assert.Equal(0, fx.ParticleEffect.ActiveParticlesCount);
        }
    }
}
