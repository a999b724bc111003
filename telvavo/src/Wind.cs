/*
 * A fan item that pushes physics bodies along a direction. The position-based constructor cuts six
 * fan frames from the shared sprite texture and builds an 80-unit segment across the fan's mouth,
 * at right angles to the direction. It sets a range of 400 and a force of 500 and starts a
 * line-emitter particle effect. The force-based constructor builds a wind with _max_dist 0 that
 * pushes any body at full force, and it has no sprite or effect. ManageDyna applies the push;
 * Refresh re-randomizes the particles each tick, and Term stops them.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using velralix;
using Microsoft.Xna.Framework;
using swg12Shared;
using ProjectMercury;
using ProjectMercury.Emitters;

namespace telvavo
{
    class Wind : ItemBase
    {
        const int NB_FAN_SPRITES = 6;
        fgDrawSprite[] _sprites = new fgDrawSprite[NB_FAN_SPRITES];
        Vector2 _start, _end;
        float _force;
        float _max_dist;
        Vector2 _direction;
        fgParticlesFX _fx;
        int _i_sprite;
        float _angle;
        Vector2 _position;

        public Wind(Vector2 pos, Vector2 dir) {
            dir.Normalize();
            _position = pos;
            Texture2D texture = Globals.Get.SpritesTexture;
            int w = 80, h = 90;
            for (int i = 0; i < 3; i++) {
                // Two rows of three frames on the texture fill all six slots.
                _sprites[i] = new fgDrawSprite(texture, new Rectangle(413 + i * w, 524, w, h));
                _sprites[i + 3] = new fgDrawSprite(texture, new Rectangle(413 + i * w, 620, w, h));
            }
           

            Vector2 ortho = new Vector2(dir.Y, -dir.X);
            // The mouth segment runs half the frame width to each side of pos, at right angles to
            // dir.
            _start = pos + ortho * (float)w / 2.0f;
            _end = pos - ortho * (float)w / 2.0f;
            _max_dist = 400.0f;
            _angle = fgMath.ComputeAngleWithVector100(dir);
            _direction = dir;
            _force = 500;
            _LaunchFX();
        }

        // used for collision test by enemies
        public Wind(Vector2 direction, float force) {
            // A _max_dist of 0 marks the unbounded mode: ManageDyna pushes without a range test
            // and Draw returns early.
            _max_dist = 0;
            _start = Vector2.Zero;
            _end = Vector2.Zero;
            _force = force;
            _direction = direction;
            _direction.Normalize();
        }

        public override ItemDef CreateItemDef() {
            return new ItemDef(EItemType.WIND, _position, _direction);
        }


        public override bool ManageBall(Ball ball) {
            return ManageDyna(ball.Dyna);
        }

        public bool ManageDyna(fgPhysDyna d){
            float force_launch = 0;
            if (_max_dist != 0) {
                bool in_segment = false;
                // Only bodies that DistancePointSegment reports as inside the segment's span and
                // closer than the range are pushed.
                float dist = fgMath.DistancePointSegment(d.Position, _start, _end, ref in_segment, true);
                if (in_segment && dist < _max_dist) {
                    Vector2 dir = d.Position - _start;
                    dir.Normalize();
                    // A body behind the fan, measured from _start, is not pushed.
                    if (Vector2.Dot(_direction, dir) < 0) {
                        return false;
                    }
                    dist = fgMath.Clamp(dist, 0, _max_dist);
                    // Maps distance 0 to 1.0 and distance 400 to 0.4; at 200 the factor is 0.7,
                    // giving a force of 350.
                    force_launch = fgMath.Lerp(dist, 0, _max_dist, 1.0f, 0.4f);   // force min at 40%  max at center
                }
                else {
                    return false;
                }
            }
            else
                force_launch = 1.0f;
            Vector2 f = _direction * force_launch * _force;
            d.ApplyForce(f, d.Position);
            // True tells the caller the body was pushed.
            return true;
        }

        public override void Refresh(float t) {
            base.Refresh(t);
            if (_fx != null) {
                ParticleEffect pe = _fx.ParticleEffect;
                if (pe[0] is LineEmitter) {
                    LineEmitter l = (LineEmitter)pe[0];
                    // Moves the emitter along the direction, between 0.2 of the range behind the
                    // mouth centre and 0.5 of it ahead.
                    _fx.Position = (_start + _end) * 0.5f + _direction * fgMath.RangeRand(-0.2f, 0.5f) * _max_dist;
                    float release = _force * 0.5f * fgMath.RangeRand(1.0f, 1.5f);
                    l.ReleaseImpulse = _direction * release;
                    // Lifetime is about range divided by speed, so particles cover roughly the
                    // range: 400 / 250 = 1.6 before the 0.7 to 1.3 jitter.
                    l.Term = Math.Abs(_max_dist / release) * fgMath.RangeRand(0.7f, 1.3f);
                }
            }
        }

        public override void Draw(SpriteBatch sb) {
            if (_max_dist == 0)
                return;
            // Advances one frame per Draw call and wraps around after the six frames.
            _i_sprite = (_i_sprite + 1) % NB_FAN_SPRITES;
            _sprites[_i_sprite].DrawCenteredRotated(sb, (_start+_end)*0.5f, _angle, Color.White);
        }

        void _LaunchFX() {
            float dist = (_end - _start).Length() ;
            // The shared WindFX template is set up before Create, so each Wind configures it for
            // its own segment.
            ParticleEffect pe = GMGame.Get.WindFX;
            if (pe[0] is LineEmitter) {
                LineEmitter l = (LineEmitter)pe[0];
                // One particle per unit of mouth width, which is 80 for the fan.
                l.Budget = (int)dist;
                l.Length = dist;
                // The emitter line lies at right angles to the flow, so it spans the mouth.
                l.Angle = fgMath.ComputeAngleWithVector100(_direction) + fgMath.HALF_PI;
                float release = _force * 0.5f;
                l.ReleaseImpulse = _direction * release;
                l.Term = Math.Abs(_max_dist / release) ;
            }
            // Runs with unlimited lifetime until Term stops it.
            _fx = fgParticles.Get.Create(pe, (_start + _end) * 0.5f, fgParticles.UNLIMITED, fgParticles.EDrawType.GAME_NEAR);
        }

        public override void Term() {
            base.Term();
            if (_fx != null) {
                _fx.Stop(true);
                // Clearing the reference stops Refresh from touching the stopped effect.
                _fx = null;
            }
        }
    }
}
