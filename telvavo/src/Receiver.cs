/*
 * The player's bucket. It is a kinematic body of four box fixtures that slides along X under
 * mouse, pad or keyboard input. Its collision callbacks decide whether balls and bonuses landed
 * inside it. Update eases the scale toward a wished value and rebuilds the body whenever the scale
 * changes. It also counts down the invert, scale and guard timers, sets a velocity from input and
 * keeps the bucket within MinXPosition..MaxXPosition. While the guard timer runs, it rebuilds two
 * side guard bodies every frame. Six lights flash where contacts land and cycle in hyper mode.
 * Term releases the guard and bucket bodies.
 */
using velralix;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace telvavo
{
    public class Receiver : fgPhysCollisionCallback, fgPhysPreSolveCallback
    {
        //
        // Constants
        //

        private const int NB_GUARDS = 2;

        /// <summary>
        /// These sizes are in pixels. bucket_width is the distance from the centre to each side
        /// wall at scale 1.
        /// </summary>
        public const float border_width = 10;
        public const float bucket_height = 60;
        public const float bucket_width = 70;

        //
        // Protected members variables
        //

        private fgDrawSprite _sprite_left;
        private fgDrawSprite _sprite_right;
        private fgPhysDyna _dyna;
        /// <summary>
        /// Index 0 is the left guard and index 1 the right guard. Both exist for the receiver's
        /// whole life, but each is only initialised while the guard bonus is active.
        /// </summary>
        private fgPhysDyna[] _dyna_guards = new fgPhysDyna[NB_GUARDS];
        private Texture2D _guard_sprite;

        /// <summary>
        /// Counts launches left while frozen. PrepareNewLaunch lowers it and lifts the freeze when
        /// it reaches 0.
        /// </summary>
        private int _counter_freeze;
        private bool _b_freeze;

        /// <summary>
        /// Remaining seconds of each timed bonus effect. Update counts them down.
        /// </summary>
        private float _time_before_back_to_normal_scale;
        private float _time_inverting_controls;
        private float _time_bonus_guard;
        private PlayerIndex _player_index;

        /// <summary>
        /// Horizontal limits of this receiver's play area. They are fixed at construction.
        /// </summary>
        private float _border_left;
        private float _border_right;

        /// <summary>
        /// Handles to the four fixtures. _SetUpDyna refreshes them every time it rebuilds the body.
        /// </summary>
        private Fixture _top_fixture;
        private Fixture _left_fixture;
        private Fixture _right_fixture;
        private Fixture _bottom_fixture;

        /// <summary>
        /// _cur_scale moves toward _wished_scale at 5 units per second, and the body is rebuilt on
        /// every step of that change.
        /// </summary>
        private float _wished_scale = 1;
        private float _cur_scale = 1;

        /// <summary>
        /// Lights 0–1 sit on the +X wall, 2–3 on the −X wall and 4–5 on the bottom. The indices
        /// matter to _UpdateLights.
        /// </summary>
        private ReceiverLight[] _lights = new ReceiverLight[6];

        //
        // Properties
        //

        public static float YGuardBottom
        {
            // The guards span from 114 to 94 pixels above DefaultYPosition, a band 20 pixels tall.
            get { return DefaultYPosition - 120 + 26; }
        }

        public static float YGuardTop
        {
            get { return DefaultYPosition - 120 + 6; }
        }

        private float XGuardReceiverLeft
        {
            // The guards' inner ends meet the side walls at their current scale.
            get { return Position.X - bucket_width * _cur_scale; }
        }

        private float XGuardReceiverRight
        {
            get { return Position.X + bucket_width * _cur_scale; }
        }

        public float RealScale
        {
            get { return _cur_scale; }
        }

        public float TimeGuard
        {
            get { return _time_bonus_guard; }
        }

        public float TimeInvert
        {
            get { return _time_inverting_controls; }
        }

        public float TimeScale
        {
            get { return _time_before_back_to_normal_scale; }
        }

        public bool BigScaled
        {
            get { return _cur_scale > 1.0f; }
        }

        public bool LowScaled
        {
            get { return _cur_scale < 1.0f; }
        }

        public PlayerIndex PlayerIndex
        {
            get { return _player_index; }
        }

        public Vector2 Position
        {
            get { return _dyna.Position; }
            set { _dyna.Position = value; }
        }

        public static float DefaultYPosition
        {
            // The bucket rests border_width pixels below the bottom of the title-safe area.
            get { return fgGame.TitleSafeArea.Bottom + border_width; }
        }

        public fgPhysDyna Dyna
        {
            get { return _dyna; }
        }

        public float MinXPosition
        {
            // MinXPosition and MaxXPosition keep the scaled walls inside the borders. For example,
            // with _border_left = 0 the minimum is 70 at scale 1 and 105 at scale 1.5.
            get { return _border_left + _cur_scale * bucket_width; }
        }

        public float MaxXPosition
        {
            get { return _border_right - _cur_scale * bucket_width; }
        }

        public Fixture TopFixture
        {
            get { return _top_fixture; }
        }

        //
        // Constructor(s)
        //

        public Receiver(PlayerIndex pi, float border_left, float border_right)
        {
            _border_left = border_left;
            _border_right = border_right;
            _player_index = pi;

            _sprite_left = new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(24, 590, 122, 115));
            _sprite_right = new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(146, 590, 122, 115));

            // The guard objects are created empty here. IsInited tells whether each one currently
            // has a body.
            for(int i = 0; i < NB_GUARDS; ++i)
                _dyna_guards[i] = new fgPhysDyna();

            _guard_sprite = GMGame.Get.Content.Load<Texture2D>("img/receiver_guard");
            // _dyna is still null at this point, so the body is centred between the borders.
            _SetUpDyna();

            // The lights take offsets relative to the receiver and a direction pointing into the
            // bucket or upward.
            _lights[0] = new ReceiverLight(this, new Vector2(bucket_width, -34), -Vector2.UnitX, new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(244, 507, 26, 48)));
            _lights[1] = new ReceiverLight(this, new Vector2(bucket_width, -78), -Vector2.UnitX, new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(244, 462, 26, 48)));
            _lights[2] = new ReceiverLight(this, new Vector2(-bucket_width, -78), Vector2.UnitX, new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(22, 462, 26, 48)));
            _lights[3] = new ReceiverLight(this, new Vector2(-bucket_width, -34), Vector2.UnitX, new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(22, 507, 26, 48)));

            _lights[4] = new ReceiverLight(this, new Vector2(-26, -10), Vector2.UnitY, new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(49, 541, 56, 25)));
            _lights[5] = new ReceiverLight(this, new Vector2(26, -10), Vector2.UnitY, new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(101, 541, 56, 25)));
        }

        /// <summary>
        /// Each guard is nulled here, so Update, Draw and IsGuardDyna must not run after Term.
        /// </summary>
        public void Term()
        {
            for (int i = 0; i < NB_GUARDS; ++i)
            {
                if (_dyna_guards[i].IsInited)
                    _dyna_guards[i].Term();
                _dyna_guards[i] = null;
            }

            _dyna.Term();
        }

        //
        // Methods
        //

        private void _SetUpDyna()
        {
            // On the first call the body is centred. A rebuild keeps the current position and
            // terminates the old body first.
            Vector2 pos = new Vector2((_border_left + _border_right) * 0.5f, DefaultYPosition);
            if (_dyna != null)
            {
                pos = Position;
                _dyna.Term();
            }
            _dyna = new fgPhysDyna();

            // Bottom
            PolygonShape bottom = new PolygonShape();
            // The bottom plate's half-width grows with _cur_scale, and it sits 10 pixels above
            // Position. Only the box centres are converted from pixels; the extents are given
            // directly.
            bottom.SetAsBox(2.8f * _cur_scale, 0.4f, new Vector2(0, -10) * fgPhys.PIXEL2METER, 0);

            // Left
            PolygonShape left = new PolygonShape();
            // This wall sits at +bucket_width, tilted slightly by −0.05 rad. The wall on the other
            // side mirrors it at +0.05.
            left.SetAsBox(0.4f, 2.4f, new Vector2(bucket_width * _cur_scale, -50) * fgPhys.PIXEL2METER, -0.05f);

            // Right
            PolygonShape right = new PolygonShape();
            right.SetAsBox(0.4f, 2.4f, new Vector2(-bucket_width  * _cur_scale, -50) * fgPhys.PIXEL2METER, 0.05f);

            // Top
            PolygonShape top = new PolygonShape();
            // The top bar is 100 pixels above Position. PreSolveCallback lets objects pass through
            // it unless they move toward negative Y.
            top.SetAsBox(2.4f * _cur_scale, 0.4f, new Vector2(0, -100) * fgPhys.PIXEL2METER, 0);

            // Aggregate shapes
            var list = new System.Collections.Generic.List<FixtureDef>();

            FixtureDef f1 = fgPhysDyna.NewFixture(bottom);
            // Only the bottom fixture carries the receiver as fixture user data. CollisionCallback
            // uses this to tell a central hit from a wall or top hit.
            f1.userData = this;
            f1.restitution = Globals.RECEIVER_RESTITUTION;

            // The walls do not bounce. The top keeps the default restitution from NewFixture.
            var f2 = fgPhysDyna.NewFixture(left);
            f2.restitution = 0.0f;

            var f3 = fgPhysDyna.NewFixture(right);
            f3.restitution = 0.0f;

            var f4 = fgPhysDyna.NewFixture(top);

            list.Add(f1);
            list.Add(f2);
            list.Add(f3);
            list.Add(f4);

            _dyna.Init(list);

            // Box2D's CreateFixture puts each new fixture at the head of the body's list. With the
            // four defs added in bottom, left, right, top order, walking from the head yields top,
            // right, left, bottom.
            _top_fixture = _dyna.LowLevelBody.GetFixtureList();
            _right_fixture = _top_fixture.GetNext();
            _left_fixture = _right_fixture.GetNext();
            _bottom_fixture = _left_fixture.GetNext();

            // Position can only be set after the new body exists.
            Position = pos;

            // Kinematic: the bucket moves only through the velocity set in Update and is not
            // pushed by contacts.
            _dyna.BodyType = BodyType.Kinematic;
            _dyna.SetFilter(GMGame.Get.GetCollisionGroup(CollisionGroup.BUCKET));

            // Each rebuild creates a new body, so the collision callback has to be registered
            // again.
            SetCallback(true);
        }

        public void SetCallback(bool b_enable)
        {
            _dyna.SetCollisionCallback(b_enable ? this : null);
        }

        public void Update(float delta_time)
        {
            // For example, going from 1 to 1.5 with 1/60 s frames adds about 0.083 per frame. It
            // reaches 1.5 exactly in 6 frames thanks to the clamp, and the body is rebuilt each
            // frame.
            if (_wished_scale != _cur_scale)
            {
                float speed = 5.0f;
                if (_cur_scale < _wished_scale)
                {
                    _cur_scale += speed * delta_time;
                    if (_cur_scale > _wished_scale)
                        _cur_scale = _wished_scale;
                }
                else if (_cur_scale > _wished_scale)
                {
                    _cur_scale -= speed * delta_time;
                    if (_cur_scale < _wished_scale)
                        _cur_scale = _wished_scale;
                }

                _SetUpDyna();
            }

            if (_time_inverting_controls > 0)
                _time_inverting_controls -= delta_time;

            // The test is != 0, so the timer is reset to exactly 0 after it expires. The
            // SetScale(1) call does not re-arm it.
            if (_time_before_back_to_normal_scale != 0)
            {
                _time_before_back_to_normal_scale -= delta_time;
                if (_time_before_back_to_normal_scale <= 0)
                {
                    SetScale(1);
                    _time_before_back_to_normal_scale = 0;
                }
            }

            // While frozen, input is ignored and the bucket keeps its last velocity.
            if (!_b_freeze)
            {
                var padState = fgInput.Get.GetPadState(_player_index);

                // Use the GamePad left direction keys to move the paddle
                float vel = padState.ThumbSticks.Left.X + padState.ThumbSticks.Right.X
                            + (padState.DPad.Left == ButtonState.Pressed ? -1 : padState.DPad.Right == ButtonState.Pressed ? 1 : 0) * 0.33f;

                // For player one the mouse overrides the pad value entirely: vel is reassigned
                // below.
                if (_player_index == PlayerIndex.One)
                {
                    // Drag and drop
                    float from     = Dyna.Position.X;
                    float to       = fgInput.Get.GetMousePos().X;
                    to = fgMath.Clamp(to, MinXPosition, MaxXPosition);

                    if (_time_inverting_controls > 0)
                    {
                        if (fgPlayers.IsMultiplayer)
                        {
                            // The target is mirrored around the first launcher's X: with LauncherX
                            // 400, a mouse at 300 gives 500.
                            to = GMGame.Get.Launchers.LaunchersList[0].LauncherX * 2 - to;
                        }
                        else
                        {
                            // The target is mirrored across the screen: on a 1280-wide screen, 300
                            // becomes 980. This value is not clamped again; the position check
                            // further down catches any overshoot.
                            to = fgGame.ScreenWidth - to;
                        }
                    }

                    // The gap is converted from pixels to metres and multiplied by 60. The
                    // division by 30 here cancels the later multiplication by 30, so the speed is
                    // capped at 2.5 × 30 = 75.
                    float real_vel = (to - from) * fgPhys.PIXEL2METER * 60;
                    vel = fgMath.Clamp(real_vel / 30, -2.5f, 2.5f);
                }
                else
                {
                    // The other players add arrow keys on top of both sticks and the D-pad. Invert
                    // negates the sum.
                    vel += fgInput.Get.IsKeyDown(Keys.Left) ? -1 : fgInput.Get.IsKeyDown(Keys.Right) ? 1 : 0;

                    if (_time_inverting_controls > 0)
                        vel *= -1;
                }

                // The body is woken so that a resting body accepts the new velocity.
                _dyna.LowLevelBody.SetAwake(true);
                Dyna.LowLevelBody.SetLinearVelocity(new Vector2(vel * 30, 0));

                // The bucket is snapped 1 unit back inside the limit and stopped, and Y is reset
                // to the rest height.
                if(Dyna.Position.X > MaxXPosition)
                {
                    Dyna.Position = new Vector2(MaxXPosition - 1, DefaultYPosition);
                    Dyna.LowLevelBody.SetLinearVelocity(Vector2.Zero);
                }
                else if(Dyna.Position.X < MinXPosition)
                {
                    Dyna.Position = new Vector2(MinXPosition + 1, DefaultYPosition);
                    Dyna.LowLevelBody.SetLinearVelocity(Vector2.Zero);
                }
            }

            // Term guards
            for (int i = 0; i < NB_GUARDS; ++i)
            {
                // The guards are destroyed every frame and rebuilt below, so they follow the
                // bucket's current position and scale.
                if (_dyna_guards[i].IsInited)
                    _dyna_guards[i].Term();
            }

            // Guards
            if (_time_bonus_guard > 0)
            {
                _time_bonus_guard -= delta_time;

                var l = GMGame.Get.GetLeftBorder();
                var r = GMGame.Get.GetRightBorder();

                // Left guard
                if(l < XGuardReceiverLeft)
                    _dyna_guards[0].InitPoly(4, new Vector2[] { new Vector2(l, YGuardTop),
                                                                new Vector2(XGuardReceiverLeft, YGuardTop),
                                                                new Vector2(XGuardReceiverLeft, YGuardBottom),
                                                                new Vector2(l, YGuardBottom)  });

                // A guard is built only if there is a gap between the bucket wall and the
                // play-area border.
                if(r > XGuardReceiverRight)
                    _dyna_guards[1].InitPoly(4, new Vector2[] { new Vector2(XGuardReceiverRight, YGuardTop),
                                                                new Vector2(r, YGuardTop),
                                                                new Vector2(r, YGuardBottom),
                                                                new Vector2(XGuardReceiverRight, YGuardBottom)  });

                for(int i = 0; i < NB_GUARDS; ++i)
                    if (_dyna_guards[i].IsInited)
                    {
                        // The new guard bodies need the callback and filter set again each frame.
                        _dyna_guards[i].SetCollisionCallback(this);
                        _dyna_guards[i].SetFilter(GMGame.Get.GetCollisionGroup(CollisionGroup.BUCKET));
                    }
            }

            _UpdateLights(delta_time);
        }

        /// <summary>
        /// This handles hyper mode and lets each light update itself.
        /// </summary>
        private void _UpdateLights(float delta_time)
        {
            var b_hyper = GMGame.Get.Score.AllBloomBallsFound;
            int nb_on = -1;

            if (b_hyper)
            {
                // In hyper mode one light turns off, stepping through the six lights ten times per
                // second.
                nb_on = (int)(GMGame.Get.Score.ElapsedTime * 10) % 6;
            }

            for (int i = 0; i < _lights.Length; ++i)
            {
                _lights[i].Update(delta_time);

                // Outside hyper mode nb_on stays −1, and the lights keep whatever state contacts
                // gave them.
                if (nb_on != -1)
                {
                    if(i != nb_on)
                        _lights[i].On();
                    else
                        _lights[i].Off();
                }
            }
        }

        private void Freeze()
        {
            _b_freeze = true;
            // The freeze lasts for one launch: the next PrepareNewLaunch lifts it.
            _counter_freeze = 1;
        }

        public int HalfPxSize
        {
            // This is half the drawn width. At scale 1.5 it is 120.
            get { return (int)(80 * _cur_scale); }
        }

        public void Draw(float delta_time)
        {
            var sb = fgGame.Get.SpriteBatch;
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Resolution.GetTransformationMatrix());

            int half_px_size = HalfPxSize;
            // Drawing at Y minus the sprite height puts the sprite's bottom edge at Position.Y.
            int visual_extra_size = _sprite_right.Height;
            // The left half uses the leftmost half_px_size columns of the left sprite.
            sb.Draw(_sprite_left.GetTexture(), new Vector2(Position.X - half_px_size, Position.Y - visual_extra_size),
                            new Rectangle(_sprite_left.SourceUV.X, _sprite_left.SourceUV.Y, half_px_size, _sprite_left.Height),
                            Color.White);

            // The right half uses the rightmost columns of the right sprite. At scale 1 the source
            // starts at 146 + 122 − 80 = 188.
            sb.Draw(_sprite_right.GetTexture(), new Vector2(Position.X, Position.Y - visual_extra_size),
                            new Rectangle(_sprite_right.SourceUV.X + _sprite_right.SourceUV.Width - half_px_size, _sprite_right.SourceUV.Y, half_px_size, _sprite_right.Height),
                            Color.White);

            for (int i = 0; i < NB_GUARDS; ++i)
            {
                if (_dyna_guards[i].IsInited)
                {
                    Rectangle rect = Rectangle.Empty;

                    if (i == 0)
                        rect = new Rectangle(0, 0, (int)(XGuardReceiverLeft - GMGame.Get.GetLeftBorder()), _guard_sprite.Height);
                    else
                    {
                        int width = (int)(GMGame.Get.GetRightBorder() - XGuardReceiverRight);
                        int num_entire = width / _guard_sprite.Width;
                        // The source start is chosen so the tiling ends on the texture's right
                        // edge. For example, with a width-64 texture and a gap of 150: num_entire
                        // is 2 and the remainder is 22, so the source starts at 42 and ends at 192
                        // = 3 × 64.
                        rect = new Rectangle(_guard_sprite.Width - (width - num_entire * _guard_sprite.Width), 0, width, _guard_sprite.Height);
                    }

                    sb.Draw(_guard_sprite, new Vector2(i == 0 ? GMGame.Get.GetLeftBorder() : XGuardReceiverRight, YGuardTop),
                        rect,
                        Color.White);
                }
            }

            for(int i = 0; i < _lights.Length; ++i)
            {
                _lights[i].Draw(sb);
            }

            sb.End();
        }

        #region Condition

        /// <summary>
        /// This counts frozen launches down. An unfrozen receiver (counter 0) is left as it is.
        /// </summary>
        public void PrepareNewLaunch()
        {
            if(_counter_freeze != 0)
            {
                _counter_freeze--;
                if(_counter_freeze == 0)
                    _b_freeze = false;
            }
        }

        #endregion

        #region Bonuses

        /// <summary>
        /// Any scale other than 1 arms the return timer; Update later calls SetScale(1) when it
        /// runs out. Passing 1 does not clear a running timer.
        /// </summary>
        public void SetScale(float s)
        { 
            _wished_scale = s;

            if(_wished_scale != 1.0f)
                _time_before_back_to_normal_scale = Globals.TIME_BEFORE_BACK_TO_NORMAL_SCALE;
        }

        public void SetInvert()
        {
            _time_inverting_controls = Globals.TIME_INVERTING_CONTROLS;
        }

        public void BonusGuard()
        {
            _time_bonus_guard = Globals.TIME_BONUS_GUARD;
        }

        public bool IsGuardDyna(Body body)
        {
            for (int i = 0; i < _dyna_guards.Length; ++i)
            {
                // This compares the body with both guard slots, whether or not the guards are
                // initialised.
                if (_dyna_guards[i].LowLevelBody == body)
                    return true;
            }
            return false;
        }

        #endregion
       
        /// <summary>
        /// Acts only on the pre-handling pass, where it returns true and keeps the contact; the
        /// post-handling pass returns false, which fgPhys does not use.
        /// </summary>
        public bool CollisionCallback(Contact contact, bool b_before_contact_handling)
        {
            // Only the pre-handling pass does any work. It returns true, which keeps the contact.
            if (!b_before_contact_handling)
                return false;

            // The lights react to every contact, not just contacts with balls and bonuses.
            _UpdateLights(contact);

            Ball ball = null;
            Bonus bonus = null;

            Receiver receiver = null;
            bool is_central = true;

            // The kind of each object is taken from its body's user data.
            object ud1 = contact.GetFixtureA().GetBody().GetUserData();
            object ud2 = contact.GetFixtureB().GetBody().GetUserData();

            if (ud1 is Ball)
                ball = (Ball)ud1;

            if (ud2 is Ball)
                ball = (Ball)ud2;

            if(ud1 is Bonus)
                bonus = (Bonus)ud1;

            if(ud2 is Bonus)
                bonus = (Bonus)ud2;

            if(ud1 is Receiver)
            {
                receiver = (Receiver)ud1;

                var fix_receiver = contact.GetFixtureA();
                // The receiver's body was hit, but not through the bottom fixture, so the contact
                // is with a wall or the top.
                if (!(fix_receiver.GetUserData() is Receiver))
                    is_central = false;
            }

            if(ud2 is Receiver)
            {
                receiver = (Receiver)ud2;

                var fix_receiver = contact.GetFixtureB();
                if (!(fix_receiver.GetUserData() is Receiver))
                    is_central = false;
            }

            // Is a bonus
            if (bonus != null)
            {
                // A bonus is caught only through the bottom. Hits on the walls or top do not
                // affect it.
                if(is_central)
                    bonus.SetInBucket(this);
            }
            // Is a ball
            else if (ball != null)
            {
                if(is_central)
                    ball.SetInBucket(this);
                else
                {
                    // A ball that touches the walls or top is neutralized unless fixture A belongs
                    // to an initialised guard. Neutralizing changes the ball's collision group and
                    // restitution for good.
                    bool is_neutralized = true;
                    if(receiver != null)
                    {
                        for(int i = 0; i < NB_GUARDS; ++i)
                            if (_dyna_guards[i].IsInited && _dyna_guards[i].LowLevelBody == contact.GetFixtureA().GetBody())
                                is_neutralized = false;
                    }

                    if (is_neutralized)
                    {
                        ball.Dyna.SetFilter(GMGame.Get.GetCollisionGroup(CollisionGroup.BALL_ONLY_BUCKET));
                        ball.Dyna.SetRestitution(Globals.IN_BUCKET_RESTITUTION);
                    }
                }
            }

            return true;
        }

        private void _UpdateLights(Contact contact)
        {
            WorldManifold man;
            contact.GetWorldManifold(out man);

            // Only the first manifold point is used, converted to pixels.
            Vector2 extreme_collision = man._points[0] * fgPhys.METER2PIXEL;

            // Left
            if (contact.GetFixtureA() == _left_fixture || contact.GetFixtureB() == _left_fixture)
            {
                // Each wall lights at most one lamp per contact: below Y 602 the lower lamp,
                // otherwise the upper one. The return then skips the other checks.
                if(man._normal.X < 0.5f)
                {
                    if (extreme_collision.Y < 602f)
                        _lights[1].On();
                    else
                        _lights[0].On();
                    return;
                }
            }

            // Right
            if (contact.GetFixtureA() == _right_fixture || contact.GetFixtureB() == _right_fixture)
            {
                if (man._normal.X > 0.5f)
                {
                    if (extreme_collision.Y < 602f)
                        _lights[2].On();
                    else
                        _lights[3].On();
                    return;
                }
            }

            // Bottom
            if (contact.GetFixtureA() == _bottom_fixture || contact.GetFixtureB() == _bottom_fixture)
            {
                // On the bottom, a contact left of the centre lights lamp 4 and one to the right
                // lights lamp 5.
                if (extreme_collision.X < Position.X)
                    _lights[4].On();
                else
                    _lights[5].On();
            }
        }

        public void PreSolveCallback(Contact contact)
        {
            object obj = null;

            // Only contacts with the top bar are filtered. obj is the body user data of the other
            // fixture.
            if (_top_fixture == contact.GetFixtureA())
                obj = contact.GetFixtureB().GetBody().GetUserData();
            else if (_top_fixture == contact.GetFixtureB())
                obj = contact.GetFixtureA().GetBody().GetUserData();

            if(obj != null)
            {
                fgPhysDyna dyna_obj = null;

                if (obj is Ball)
                    dyna_obj = ((Ball)obj).Dyna;
                else if (obj is Bonus)
                    dyna_obj = ((Bonus)obj).Dyna;

                // The contact is disabled unless the object's Y velocity is below −0.01. So only
                // objects moving toward negative Y collide with the top bar, and anything else
                // passes through it.
                if(dyna_obj != null && dyna_obj.LinearVelocity.Y > -0.01f)
                    contact.SetEnabled(false);
            }
        }
    }
}
