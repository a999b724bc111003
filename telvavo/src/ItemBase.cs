/*
 * Items that act on balls every frame. Refresh walks GMGame's ball list and calls ManageBall for
 * each dynamic body whose type is target or ball; an item that is a Wind also pushes every live
 * bonus body. BlackHole pulls balls toward its fixed position with a force that weakens with
 * distance, and silently destroys balls that get within 10 units. It also spins its sprite and
 * keeps an endless particle effect running until Term stops it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using velralix;
using Box2D.XNA;
using swg12Shared;

namespace telvavo
{
    public abstract class ItemBase
    {
        /// <summary>
        /// Refresh ignores the return value. BlackHole returns true when it destroyed the ball.
        /// </summary>
        public abstract bool ManageBall(Ball ball);
        public abstract ItemDef CreateItemDef();
        public abstract void Draw(SpriteBatch sb);

        public virtual void Term()
        {
        }

        public virtual void Refresh(float t)
        {
            // Applies this item to every dynamic ball and target
            for (int i = 0; i < GMGame.Get.Balls.BallsList.Count; ++i )
            {
                Ball ball = GMGame.Get.Balls.BallsList[i];
                // Kinematic and static bodies are skipped, as are objects of any other type.
                bool b_manage = ball.Dyna.BodyType == BodyType.Dynamic 
                    && (ball.ObjectType == EObjectType.OT_TARGET || ball.ObjectType == EObjectType.OT_BALL);

                if (b_manage)
                    ManageBall(ball);
            }
            // Only Wind items act on bonus bodies; every other item leaves bonuses alone.
            if (this is Wind)
            {
                for (int i = 0; i < GMGame.Get.Bonuses.BonusList.Count; ++i)
                    ((Wind)this).ManageDyna(GMGame.Get.Bonuses.BonusList[i].Dyna);
            }
        }
    }

    class BlackHole : ItemBase
    {
        /// <summary>
        /// Beyond this distance the clamped pull is zero.
        /// </summary>
        const float _max_dist = 150f;
        /// <summary>
        /// The force magnitude when the ball is right at the centre.
        /// </summary>
        const float _force = 300f;

        Vector2 _position;
        fgDrawSprite _sprite;

        float _angle;

        fgParticlesFX _fx;

        public BlackHole(Vector2 position)
        {
            _position = position;
            _sprite = new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(392, 104, 32, 32));

            _LaunchFX();
        }

        public override swg12Shared.ItemDef CreateItemDef()
        {
            return new ItemDef(EItemType.BLACK_HOLE, _position);
        }

        public override void Refresh(float t)
        {
 	        base.Refresh(t);

            // The angle falls by 20 radians per second. A single wrap keeps it inside [0, 2π) as
            // long as one step is under 2π, which means t below about 0.314 s.
            _angle -= t * 20;
            
            if(_angle < 0)
                _angle += MathHelper.TwoPi;
        }

        public override bool ManageBall(Ball ball)
        {
            // dir points from the ball toward the hole.
            Vector2 dir = _position - ball.Position;
            float dist = dir.Length();

            // Destroying balls inside 10 units also means the division that normalises dir never
            // divides by zero.
            if (dist < 10)
            {
                ball.DestroySilently();
                return true;
            }
            else
                dir /= dist;

            dist = fgMath.Clamp(dist, 0, _max_dist);
            // The weight falls from 1 at distance 0 to 0 at _max_dist. For example, a ball 75
            // units away gets 0.5, which gives a force of 150.
            float f = fgMath.Lerp(dist, 0, _max_dist, 1, 0);

            ball.Dyna.ApplyForce(dir * f * _force, ball.Position);

            return false;
        }

        public override void Draw(SpriteBatch sb)
        {
            _sprite.DrawCenteredRotated(sb, _position, _angle, Color.White);
        }

        private void _LaunchFX()
        {
            // The effect is unlimited, so it runs until Term stops it through this handle.
            _fx = fgParticles.Get.Create(GMGame.Get.BlackHoleFX, _position, fgParticles.UNLIMITED, fgParticles.EDrawType.ADDITIVE);
        }

        public override void Term()
        {
 	        base.Term();

            // _fx is nulled after stopping, so a second Term does nothing.
            if(_fx != null)
            {
                _fx.Stop(true);
                _fx = null;
            }
        }
    }
}
