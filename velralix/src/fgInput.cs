/*
 * Samples gamepads, mouse and keyboard once per Update and answers queries from those snapshots.
 * Update moves each current state into a previous slot before reading the new one. This lets the
 * Pressed and Released queries see a change between two consecutive Updates and report it for
 * exactly one Update. The constructor publishes the instance through the static Get and gives each
 * of four players a Vibration timer, which Update ticks, and a circular dead zone. Methods without
 * a PlayerIndex use fgGame.Get.DefaultPlayer.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace velralix
{
    public class fgInput : fgLib
    {
        /// <summary>
        /// Indexed by (int)PlayerIndex and refilled from the current slot at the start of each
        /// Update, so before the first Update both arrays hold default states.
        /// </summary>
        private GamePadState[] _previous_game_pad_states = new GamePadState[NB_PLAYERS];
        private GamePadState[] _game_pad_states = new GamePadState[NB_PLAYERS];
        /// <summary>
        /// One countdown per player, ticked in Update with the frame's elapsed seconds.
        /// </summary>
        private Vibration[] _vibration = new Vibration[NB_PLAYERS];
        /// <summary>
        /// Public so callers can change a player's dead zone; the new mode takes effect when
        /// GamePad.GetState is called on the next Update.
        /// </summary>
        public GamePadDeadZone[] GamePadDeadZones = new GamePadDeadZone[NB_PLAYERS];

        private MouseState _previous_mouse_state = new MouseState();
        private MouseState _mouse_state = new MouseState();

        private KeyboardState _previous_keyboard_state = new KeyboardState();
        private KeyboardState _keyboard_state = new KeyboardState();
        /// <summary>
        /// Raw cumulative ScrollWheelValue from the last two Updates; ScrollWheelMovement reports
        /// their difference.
        /// </summary>
        int _last_scroll_wheel, _cur_scroll_wheel;

        public enum EDir
        {
            UP = 0,
            DOWN,
            LEFT,
            RIGHT
        };
        public enum EMouseButton
        {
            LeftButton = 0,
            MiddleButton,
            RightButton
        };
        /// <summary>
        /// Bit flags so sources can be combined, e.g. LStick | DPad = 5; All is 15 and selects
        /// every source IsDirectionDown checks.
        /// </summary>
        public enum EPadItem
        {
            LStick = (1 << 0),
            RStick = (1 << 1),
            DPad = (1 << 2),
            Keyboard = (1 << 3),
            All = (1 << 0) | (1 << 1) | (1 << 2) | (1 << 3)
        };

        private const int NB_PLAYERS = 4;

        /// <summary>
        /// Assigned by the constructor, so Get returns the most recently constructed instance, or
        /// null before any is built.
        /// </summary>
        private static fgInput _p_this;
        public static fgInput Get
        {
            get { return _p_this; }
        }

        public GamePadState PadState
        { get { return _game_pad_states[(int)fgGame.Get.DefaultPlayer]; } }
        public GamePadState GetPadState(PlayerIndex pi)
        {
            return _game_pad_states[(int)pi];
        }
        public GamePadState GetPreviousPadState(PlayerIndex pi)
        {
            return _previous_game_pad_states[(int)pi];
        }
        public Vibration GetVibration(PlayerIndex pi)
        {
            return _vibration[(int)pi];
        }

        /// <summary>
        /// Reads the live mouse rather than the Update snapshot and maps window pixels to the
        /// scaled coordinate space: subtract the viewport origin, then divide by the matrix's M11
        /// and M22 entries. Example: mouse X 480, viewport X 80 and M11 2 give (480 - 80) / 2 =
        /// 200.
        /// </summary>
        public Vector2 GetMousePos()
        {
            Matrix transform_matrix = Resolution.GetTransformationMatrix();
            Vector2 cur_mouse_position = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);
            cur_mouse_position.X = (cur_mouse_position.X - Resolution.Viewport.X) / transform_matrix.M11;
            cur_mouse_position.Y = (cur_mouse_position.Y - Resolution.Viewport.Y) / transform_matrix.M22;
            return cur_mouse_position;
        }
        public Point GetMousePoint()
        {
            Vector2 v = GetMousePos();
            // Casting truncates toward zero, so 200.9 becomes 200 and -0.5 becomes 0.
            return new Point((int)v.X, (int)v.Y);
        }
        /// <summary>
        /// Takes window pixel coordinates, not the converted ones GetMousePos returns; fractions
        /// are dropped.
        /// </summary>
        public void SetMousePos(Vector2 p)
        {
            Mouse.SetPosition((int)p.X, (int)p.Y);
        }

        public float ScrollWheelMovement
        {
            get
            {
                // Example: a wheel value going from 240 to 360 between Updates gives 120 * 0.1 =
                // 12; the sign follows the wheel direction and the result is 0 once the wheel
                // stops.
                return (float)(_cur_scroll_wheel - _last_scroll_wheel) * 0.1f;
            }
        }

        public bool IsTurntable(PlayerIndex pi)
        {
            return GamePad.GetCapabilities(pi).GamePadType == (GamePadType)23;
        }
        public bool IsTurntable()
        {
            return IsTurntable(fgGame.Get.DefaultPlayer);
        }
        public fgInput(int uo)
            : base(uo)
        {
            _p_this = this;

            // The loop bound matches the array sizes, so every slot is populated before the first
            // Update.
            for(int i=0; i<NB_PLAYERS; i++)
            {
                _vibration[i] = new Vibration((PlayerIndex)i);
                GamePadDeadZones[i] = GamePadDeadZone.Circular;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Scans pads One to Four in order and reports the first connected pad holding A or Start,
        /// writing its index to ppi; this is a held check, not an edge. Because the keyboard test
        /// sits inside the loop, it runs right after pad One, so a fresh Enter or left click
        /// reports PlayerIndex.One ahead of pads Two to Four. When it returns false, ppi is left
        /// untouched.
        /// </summary>
        public bool IsAOrStartPressed(ref PlayerIndex ppi)
        {
            for (int i = 0; i <= 3; i++)
            {
                if (_game_pad_states[i].IsConnected)
                {
                    if (_game_pad_states[i].Buttons.A == ButtonState.Pressed || _game_pad_states[i].Buttons.Start == ButtonState.Pressed)
                    {
                        ppi = (PlayerIndex)i;
                        return true;
                    }
                }
                /* Check keyboard */
                if(  IsKeyPressed(Keys.Enter) || IsMouseButtonPressed(EMouseButton.LeftButton) )
                {
                    ppi = PlayerIndex.One;
                    return true;
                }
            }
            return false;
        }
        public override void Update(GameTime gameTime)
        {
            float delta_time = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The wheel value is read live here, separately from the mouse snapshot taken below.
            _last_scroll_wheel = _cur_scroll_wheel;
            _cur_scroll_wheel = Mouse.GetState().ScrollWheelValue;
            /* Gamepad */
            for (int i = 0; i <= 3; i++)     // Foreach player
            {
                // Copying before reading is what makes edge detection work; reversing these two
                // lines would make previous equal current and every Pressed or Released check
                // false.
                _previous_game_pad_states[i] = _game_pad_states[i];
                _game_pad_states[i] = GamePad.GetState((PlayerIndex)i, GamePadDeadZones[i]);
                // Ticks the countdown whether or not the pad is connected.
                _vibration[i].Update(delta_time);
            }

            /* Mouse */
            _previous_mouse_state = _mouse_state;
            _mouse_state = Mouse.GetState();

            /* Keyboard */
            _previous_keyboard_state = _keyboard_state;
            _keyboard_state = Keyboard.GetState();

            base.Update(gameTime);
        }

        public bool IsButtonPressed(Buttons b)
        {
            return IsButtonPressed(fgGame.Get.DefaultPlayer, b);
        }
        public bool IsButtonPressed(PlayerIndex pi, Buttons b)
        {

            // True only on the Update where the button goes from up to down; holding it returns
            // false afterwards.
            if (_previous_game_pad_states[(int)pi].IsButtonUp(b) && _game_pad_states[(int)pi].IsButtonDown(b))
            {
                return true;
            }
            return false;
        }
        public bool IsButtonReleased(Buttons b)
        {
            return IsButtonReleased(fgGame.Get.DefaultPlayer, b);
        }
        public bool IsButtonReleased(PlayerIndex pi, Buttons b)
        {
            // Mirror of IsButtonPressed: down in the previous snapshot and up in the current one.
            if (_previous_game_pad_states[(int)pi].IsButtonDown(b) && _game_pad_states[(int)pi].IsButtonUp(b))
            {
                return true;
            }
            return false;

        }
        public bool IsButtonDown(PlayerIndex pi, Buttons b)
        {
            return _game_pad_states[(int)pi].IsButtonDown(b);
        }
        public bool IsButtonDown(Buttons b)
        {
            return IsButtonDown(fgGame.Get.DefaultPlayer,b);
        }
        public bool IsDirectionDown(EDir dir)
        {
            // Uses the current snapshot with every source enabled.
            return IsDirectionDown(fgGame.Get.DefaultPlayer, dir,EPadItem.All,true );
        }

        public bool IsDirectionDown(PlayerIndex pi, EDir dir)
        {
            return IsDirectionDown(pi, dir, EPadItem.All, true);
        }
        /// <summary>
        /// Returns true as soon as any selected source points in dir, checking the left stick,
        /// right stick, D-pad and keyboard in that order. this_frame picks the current snapshots or
        /// the previous ones, which IsDirectionPressed uses for its edge test.
        /// </summary>
        public bool IsDirectionDown(PlayerIndex pi, EDir dir, EPadItem pad_items, bool this_frame)
        {
            GamePadState ps = (this_frame ? _game_pad_states[(int)pi] : _previous_game_pad_states[(int)pi]);
            KeyboardState kb_state = (this_frame ? _keyboard_state : _previous_keyboard_state);

            for (int j = 0; j < 2; j++)
            {
                if (j == 0 && (pad_items & EPadItem.LStick) == 0)
                    continue;
                if (j == 1 && (pad_items & EPadItem.RStick) == 0)
                    continue;

                Vector2 c = (j == 0 ? ps.ThumbSticks.Left : ps.ThumbSticks.Right);
                switch (dir)
                {
                    case EDir.UP:
                        // A stick counts only past 0.6 on the axis, so Y 0.7 is up while 0.5 is
                        // not; a diagonal such as (0.7, 0.7) is both UP and RIGHT.
                        if (c.Y > 0.6f)
                            return true;
                        break;
                    case EDir.LEFT:
                        if (c.X < -0.6f)
                            return true;
                        break;
                    case EDir.RIGHT:
                        if (c.X > 0.6f)
                            return true;
                        break;
                    case EDir.DOWN:
                        if (c.Y < -0.6f)
                            return true;
                        break;
                }
            }
            /* Check D-Pad */
            if ((pad_items & EPadItem.DPad) != 0)
                switch (dir)
                {
                    case EDir.DOWN:
                        if (ps.DPad.Down == ButtonState.Pressed)
                            return true;
                        break;
                    case EDir.LEFT:
                        if (ps.DPad.Left == ButtonState.Pressed)
                            return true;
                        break;
                    case EDir.UP:
                        if (ps.DPad.Up == ButtonState.Pressed)
                            return true;
                        break;
                    case EDir.RIGHT:
                        if (ps.DPad.Right == ButtonState.Pressed)
                            return true;
                        break;
                }

            /* Check keyboard */
            if ((pad_items & EPadItem.Keyboard) != 0)
                switch (dir)
                {
                    case EDir.DOWN:
                        // The keyboard switch returns its key test directly, so it settles the
                        // result. Player One uses the arrow keys, and every other player index
                        // shares End, Delete, PageDown and Home.
                        return kb_state.IsKeyDown(pi == 0 ? Keys.Down : Keys.End);
                    case EDir.LEFT:
                        return kb_state.IsKeyDown(pi == 0 ? Keys.Left : Keys.Delete);
                    case EDir.RIGHT:
                        return kb_state.IsKeyDown(pi == 0 ? Keys.Right : Keys.PageDown);
                    case EDir.UP:
                        return kb_state.IsKeyDown(pi == 0 ? Keys.Up : Keys.Home);
                }

            return false;
        }
        public bool IsDirectionUp(PlayerIndex pi, EDir dir, EPadItem pad_items, bool this_frame)
        {
            // Plain negation, so with pad_items 0 every direction counts as up.
            return !IsDirectionDown(pi, dir, pad_items, this_frame);
        }
        public bool IsDirectionPressed(EDir dir, EPadItem pad_items)
        { return IsDirectionPressed(fgGame.Get.DefaultPlayer, dir, pad_items); }
        public bool IsDirectionPressed(PlayerIndex pi, EDir dir, EPadItem pad_items)
        {

            // Edge test on the combined sources: down in this snapshot and not in the previous
            // one. A stick moving from 0.5 to 0.7 counts as a press, while a press on one source
            // does not count if another selected source was already held.
            return IsDirectionDown(pi, dir, pad_items, true) && IsDirectionUp(pi, dir, pad_items, false);

        }
        public bool IsMouseButtonPressed(EMouseButton mb)
        {
            switch (mb)
            {
                case EMouseButton.LeftButton:
                    // Same edge rule as keys: released in the previous snapshot and pressed now.
                    return _previous_mouse_state.LeftButton == ButtonState.Released &&
                        _mouse_state.LeftButton == ButtonState.Pressed;
                case EMouseButton.MiddleButton:
                    return _previous_mouse_state.MiddleButton == ButtonState.Released &&
                        _mouse_state.MiddleButton == ButtonState.Pressed;
                case EMouseButton.RightButton:
                    return _previous_mouse_state.RightButton == ButtonState.Released &&
                        _mouse_state.RightButton == ButtonState.Pressed;
                default:
                    return false;
            }
        }
        public bool IsMouseButtonReleased(EMouseButton mb)
        {
            switch (mb)
            {
                case EMouseButton.LeftButton:
                    return _previous_mouse_state.LeftButton == ButtonState.Pressed &&
                        _mouse_state.LeftButton == ButtonState.Released;
                case EMouseButton.MiddleButton:
                    return _previous_mouse_state.MiddleButton == ButtonState.Pressed &&
                        _mouse_state.MiddleButton == ButtonState.Released;
                case EMouseButton.RightButton:
                    return _previous_mouse_state.RightButton == ButtonState.Pressed &&
                        _mouse_state.RightButton == ButtonState.Released;
                default:
                    return false;
            }
        }
        public bool IsMouseButtonDown(EMouseButton mb)
        {
            switch (mb)
            {
                case EMouseButton.LeftButton:
                    return _mouse_state.LeftButton == ButtonState.Pressed;
                case EMouseButton.MiddleButton:
                    return _mouse_state.MiddleButton == ButtonState.Pressed;
                case EMouseButton.RightButton:
                    return _mouse_state.RightButton == ButtonState.Pressed;
                default:
                    return false;

            }
        }
        /// <summary>
        /// Unlike GetMousePos, returns the Update snapshot in raw window pixels without viewport or
        /// scale conversion.
        /// </summary>
        public Vector2 GetMousePosition()
        {
            return new Vector2(_mouse_state.X, _mouse_state.Y);
        }
        public bool IsKeyPressed(Keys k)
        {
            // True for the single Update in which k goes down.
            return !_previous_keyboard_state.IsKeyDown(k)
                 && _keyboard_state.IsKeyDown(k);
        }
        public bool IsKeyReleased(Keys k)
        {
            return _previous_keyboard_state.IsKeyDown(k)
                 && !_keyboard_state.IsKeyDown(k);
        }
        public bool IsKeyDown(Keys k)
        {
            return _keyboard_state.IsKeyDown(k);
        }

    };
    /// <summary>
    /// Per-player timed rumble: Start turns the motors on, and Update, called from fgInput.Update
    /// with elapsed seconds, turns them off when the timer runs out.
    /// </summary>
    public class Vibration
    {
        float _timer;
        PlayerIndex _pi;
        public Vibration(PlayerIndex pi)
        {
            _pi = pi;
        }
        public void Start(float time, float low_freq, float high_freq)
        {
            // A time of zero or less skips the countdown in Update, leaving the motors on until
            // Stop is called.
            _timer = time;
            GamePad.SetVibration(_pi, low_freq, high_freq);
        }
        public void Update(float delta_time)
        {
            if (_timer > 0)
            {
                _timer -= delta_time;
                // Example: a time of 0.5 with 1/60 s frames stops at about the 30th Update.
                if (_timer <= 0)
                    Stop();
            }
        }
        public void Stop()
        {
            GamePad.SetVibration(_pi, 0, 0);
        }
    };
}
