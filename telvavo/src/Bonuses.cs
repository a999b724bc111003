/*
 * Manages bonus pickups that fall from target balls. PrepareForGame picks random target balls and
 * gives each a random bonus type, held in two parallel lists. When one of those balls is hit,
 * TargetHit removes the pair and spawns a live Bonus. Update ticks the live bonuses and terminates
 * those that fell below the screen or are marked disappeared. UpdateGravity adds a mass-scaled
 * force to each live bonus, and Draw renders them all in one sprite batch. The constructor builds
 * the fixture definition exposed through DynaDef and eight sprites indexed by bonus type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Box2D.XNA;
using velralix;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;

namespace telvavo
{
    public class Bonuses : fgManager
    {
        //
        // Protected members variables
        //

        FixtureDef _dyna_def;

        /// <summary>
        /// Parallel to _types: _types[i] is the bonus that _balls[i] drops when hit. The two lists
        /// must always change together.
        /// </summary>
        List<Ball> _balls = new List<Ball>();
        List<EBonus> _types = new List<EBonus>();

        /// <summary>
        /// Bonuses currently alive in the world, in spawn order, which is also their draw order.
        /// </summary>
        List<Bonus> _bonus_list = new List<Bonus>(8);
        /// <summary>
        /// Scratch list, cleared at the start of each Update. Doomed bonuses are gathered here so
        /// they are removed only after the update loop has finished walking _bonus_list.
        /// </summary>
        List<Bonus> _list_to_destroy = new List<Bonus>(2);

        /// <summary>
        /// One sprite per bonus type, indexed by the EBonus integer value. GetSprite therefore
        /// expects a value from 0 to 7.
        /// </summary>
        fgDrawSprite[] _sprites = new fgDrawSprite[8];

        //
        // Properties
        //

        public FixtureDef DynaDef
        {
            get { return _dyna_def; }
        }

        public List<Bonus> BonusList
        {
            get { return _bonus_list; }
        }

        //
        // Methods
        //

        public fgDrawSprite GetSprite(EBonus b)
        {
            return _sprites[(int)b];
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Bonuses()
        {
            // Create fixture list
            float w = 1.28f;
            // The shape is a 1.28 by 0.64 rectangle with a triangular tip on each short side. With
            // h = 0.64, extra is 0.87 * 0.64 ≈ 0.557, so the tips reach x ≈ ±1.197 and the full
            // width is about 2.39.
            float h = 0.64f;

            float extra = 0.87f * h;

            var shape = new PolygonShape();
            // The six points go round the convex outline in one consistent winding order, as a
            // Box2D polygon needs.
            var vertices = new Vector2[6] {
                new Vector2(w / 2,  -h / 2),
                new Vector2(w / 2 + extra,  0),
                new Vector2(w / 2,  h / 2),

                new Vector2(- w / 2,  h / 2),
                new Vector2(- w / 2 - extra,  0),
                new Vector2(- w / 2,  - h / 2),
            };
            shape.Set(vertices, 6);

            // Built once and shared. It is exposed through DynaDef for the bonus bodies.
            _dyna_def = fgPhysDyna.NewFixture(shape);

            // Create sprites
            for(int i = 0; i < 8; ++i)
                _sprites[i] = new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(592, 204 + i * Globals.BONUS_HEIGHT_SPRITE, Globals.BONUS_WIDTH_SPRITE, Globals.BONUS_HEIGHT_SPRITE));
        }

        /// <summary>
        /// Must run at the start of a game, before any TargetHit, because it clears the previous
        /// level's assignments.
        /// </summary>
        public void PrepareForGame()
        {
            Balls balls = GMGame.Get.Balls;

            _balls.Clear();
            _types.Clear();

            // Choose wether or not we should keep original bonus 
            bool keep = balls.ComputePercentageOfForcedColorTargets() < 0.5f;

            // Compute amount of bonuses we'll generate (20% of the total)
            int nb_total = balls.GetNbTargets();
            // The result is truncated: for example, 37 targets at a frequency of 0.2 gives 7.4, so
            // 7 bonuses.
            int nb_bonuses = (int)(nb_total * Globals.BONUS_FREQ);

            // Generate all bonuses
            for(int i = 0; i < nb_bonuses; ++i)
            {
                // The loop retries with fresh random picks until it finds one eligible ball and
                // type.
                bool b_success = false;
                while (!b_success)
                {
                    // Choose target ball from list
                    int rnd_ball_index = fgMath.RangeRand(0, nb_total - 1);
                    Ball rnd_ball = balls.GetTargetBall(rnd_ball_index);

                    // Bail out if the ball doesn't exist, is stuck or already has a bonus
                    if (rnd_ball == null
                        ||  rnd_ball.Container != null  // do not touch stuck balls
                        ||  _balls.Contains(rnd_ball))      // Do not duplicate in same level
                        continue;

                    // A rejected CHANGE_COLORS draw throws away the chosen ball as well, and the
                    // next pass picks a new ball.
                    EBonus type = _GetRandomType();
                    // keep is false when half or more of the targets are forced-color. In that
                    // case CHANGE_COLORS is never assigned.
                    if (!keep && type == EBonus.CHANGE_COLORS)
                        continue;

                    // Both lists are added to together, which keeps index i paired.
                    _balls.Add(rnd_ball);
                    _types.Add(type);

                    b_success = true;
                }
            }
        }

        private EBonus _GetRandomType()
        {
            if (fgPlayers.IsMultiplayer)
                return (EBonus)fgMath.RangeRand((int)EBonus._FIRST_BONUS_MULTI_, (int)EBonus._LAST_BONUS_);

            // The range is inclusive of both ends. Multiplayer excludes every value before
            // _FIRST_BONUS_MULTI_, including CHANGE_COLORS.
            return (EBonus)fgMath.RangeRand((int)EBonus._FIRST_BONUS_SOLO_, (int)EBonus._LAST_BONUS_);
        }

        /// <summary>
        /// Deletion happens in a second loop because removing from _bonus_list inside the index
        /// loop would skip the element after each removed one.
        /// </summary>
        public override void Update(float delta_time)
        {
            base.Update(delta_time);

            // Update all current bonuses and gather unused bonuses
            _list_to_destroy.Clear();
            for(int i = 0; i < _bonus_list.Count; ++i)
            {
                _bonus_list[i].Update(delta_time);

                // Flag them if disappeared
                if (_bonus_list[i].Position.Y > fgGame.ScreenSize.Height + 64 || _bonus_list[i].Disappeared)
                    _list_to_destroy.Add(_bonus_list[i]);
            }

            // Kill bonuses that should die
            for (int i = 0; i < _list_to_destroy.Count; ++i)
            {
                // Term is called before Remove, so the bonus's resources are released while it is
                // still reachable.
                _list_to_destroy[i].Term();
                _bonus_list.Remove(_list_to_destroy[i]);
            }
        }

        /// <summary>
        /// Only the first pair for this ball is used. A ball that is not in _balls spawns nothing,
        /// so each chosen ball drops at most one bonus per PrepareForGame.
        /// </summary>
        public void TargetHit(Ball hitted)
        {
            for (int i = 0; i < _balls.Count; ++i)
            {
                // _balls and _types are parallel lists. Both lose index i, so the later pairs
                // stay aligned.
                if (_balls[i] == hitted)
                {
                    // Remove takes out the first occurrence. Because the scan starts at 0 and
                    // stops at the first match, that is index i.
                    _balls.Remove(hitted);

                    EBonus b = _types[i];
                    _types.RemoveAt(i);
                    // The bonus is spawned from the hit ball's own object, so the new Bonus starts
                    // from that ball.
                    _SpawnBonus(hitted, b);
                    break;
                }
            }
        }

        /// <summary>
        /// Ugly hack for bonuses to really have the right mass...
        /// </summary>
        public void UpdateGravity()
        {
            // The force is BallGravity times the body's mass, F = m·g. The resulting acceleration
            // is therefore BallGravity for every bonus, whatever its mass.
            for(int i = 0; i < _bonus_list.Count; ++i)
            {
                Bonus b = _bonus_list[i];
                b.Dyna.ApplyForceAtCoM(GMGame.Get.BallGravity * b.Dyna.LowLevelBody.GetMass());
            }
        }

        void _SpawnBonus(Ball src_target, EBonus type)
        {
            Bonus b = new Bonus(src_target, type);
            _bonus_list.Add(b);
        }

        /// <summary>
        /// Returns false on an empty list. It returns true as soon as one bonus is not yet in a
        /// bucket.
        /// </summary>
        public bool IsAnyBonusFalling()
        {
            for(int i = 0; i < _bonus_list.Count; ++i)
            {
                if (!_bonus_list[i].InBucket)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The base manager draws first. The bonuses then go in their own batch, under the
        /// resolution transform.
        /// </summary>
        public override void Draw(float delta_time)
        {
            base.Draw(delta_time);

            var sb = fgGame.Get.SpriteBatch;
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Resolution.GetTransformationMatrix());
            
            for(int i = 0; i < _bonus_list.Count; ++i)
            {
                Bonus b = _bonus_list[i];
                b.Draw(sb);
            }

            sb.End();
        }

        /// <summary>
        /// Clears only the live bonuses. The _balls/_types assignments stay until the next
        /// PrepareForGame.
        /// </summary>
        public void Term()
        {
            for(int i = 0; i < _bonus_list.Count; ++i)
            {
                _bonus_list[i].Term();
            }
            _bonus_list.Clear();
        }
    }
}
