using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury;

namespace velralix
{
    /// <summary>
    /// Plays particle effects: each Create plays its own copy of a loaded effect, so callers may
    /// change the template before Create and the copy after. Live effects are updated every frame
    /// and dropped once stopped and empty. FRONT effects are drawn by their owner (fgParticlesFX.Draw);
    /// the others are drawn here, after the screens' Draw.
    /// </summary>
    public class fgParticles : fgLib
    {
        public enum EDrawType { ADDITIVE, FRONT, UNDER_SPRITE, BEFORE_DRAW, Particle_Cosmetic, GAME_NEAR }

        /// Duration of an effect that triggers until it is stopped.
        public const float UNLIMITED = -1.0f;

        private static fgParticles _this;

        public static fgParticles Get { get { return _this; } }

        internal List<fgParticlesFX> _fxs = new List<fgParticlesFX>();

        public fgParticles( int uo ) : base( uo )
        {
            _this = this;
        }

        /// Triggers a copy of effect at pos now, then every frame for duration seconds (0: once,
        /// UNLIMITED: until stopped).
        public fgParticlesFX Create( ParticleEffect effect, Vector2 pos, float duration, EDrawType draw_type )
        {
            fgParticlesFX fx = new fgParticlesFX( effect.Copy(), pos, duration, draw_type );
            _fxs.Add( fx );
            return fx;
        }

        public override void Update( GameTime gameTime )
        {
            float delta_time = (float)gameTime.ElapsedGameTime.TotalSeconds;
            for ( int i = _fxs.Count - 1; i >= 0; --i )
            {
                if ( _fxs[i].Update( delta_time ) )
                {
                    _fxs.RemoveAt( i );
                }
            }
        }

        public override void PostDraw( float delta_time )
        {
            foreach ( fgParticlesFX fx in _fxs )
            {
                if ( fx.DrawType != EDrawType.FRONT )
                {
                    fx.Draw();
                }
            }
        }
    }

    /// <summary>
    /// A playing copy of a particle effect, made by fgParticles.Create.
    /// </summary>
    public class fgParticlesFX
    {
        private float _duration;
        private float _time;

        public ParticleEffect ParticleEffect { get; private set; }

        /// Where the effect triggers from the next frame on.
        public Vector2 Position { get; set; }

        /// Once set, the effect triggers no more and is dropped when its last particle dies.
        public bool MustBeStopped { get; set; }

        internal fgParticles.EDrawType DrawType { get; private set; }

        internal fgParticlesFX( ParticleEffect effect, Vector2 pos, float duration, fgParticles.EDrawType draw_type )
        {
            ParticleEffect = effect;
            Position = pos;
            _duration = duration;
            DrawType = draw_type;
            effect.Trigger( pos );
        }

        /// Stops triggering; b_immediate also drops the effect and its particles now.
        public void Stop( bool b_immediate )
        {
            MustBeStopped = true;
            if ( b_immediate )
            {
                fgParticles.Get._fxs.Remove( this );
            }
        }

        /// Returns true once the effect is finished.
        internal bool Update( float delta_time )
        {
            _time += delta_time;
            if ( _duration != fgParticles.UNLIMITED && _time >= _duration )
            {
                MustBeStopped = true;
            }
            ParticleEffect.Update( delta_time );
            if ( !MustBeStopped )
            {
                ParticleEffect.Trigger( Position );
            }
            return MustBeStopped && ParticleEffect.ActiveParticlesCount == 0;
        }

        public void Draw()
        {
            SpriteBatch sb = fgGame.Get.SpriteBatch;
            sb.Begin( SpriteSortMode.Deferred, DrawType == fgParticles.EDrawType.ADDITIVE ? BlendState.Additive : BlendState.AlphaBlend,
                      SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Resolution.GetTransformationMatrix() );
            ParticleEffect.Draw( sb );
            sb.End();
        }
    }
}
