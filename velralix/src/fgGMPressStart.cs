//--------------------------------------------------------------------------------------------------
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

//--------------------------------------------------------------------------------------------------
namespace velralix
{
    /// <summary>
    /// Press-start screen run by EStates. It waits until PreResLoadingDone allows it, then gives
    /// the shared static ContentLoader a slice of work each Update while drawing a progress bar.
    /// Next it shows the PressStart dialog until fgGame.Get.StartPressed, and then it moves to
    /// DONE.
    /// </summary>
    public class fgGMPressStart : fgGameMode
    {
        public enum EStates
        {
            NONE,
            PRE_RES_LOADING,
            ALL_RES_LOADING,
            PRESS_START,

            DONE
        }

        /// <summary>
        /// Seconds over which the loading text and the Press Start item fade in; after this the
        /// Press Start item pulses.
        /// </summary>
        const float                 _time_press_start_fade_in_end = 0.5f;
        fgMenuDialog                _press_start;
        protected EStates           _cur_state;
        /// <summary>
        /// Seconds since the last state change. _BeginState resets it to 0, and Update then adds
        /// the frame time after handling the state.
        /// </summary>
        float                       _time_in_cur_state;
        /// <summary>
        /// This is static, so all instances share it. It must be set before the screen reaches
        /// ALL_RES_LOADING, because _LoadContent and PostDraw use it directly. If it is already
        /// fully loaded when the screen is built, NONE goes straight to PRESS_START and no loading
        /// bar is shown.
        /// </summary>
        static fgContentLoader      _content_loader;

        /// <summary>
        /// The loading text is centred horizontally on X with its bottom edge at Y, and the Press
        /// Start item is placed at this point.
        /// </summary>
        public Vector2              LoadingTextPos = new Vector2(950, 410);

        //--------------------------------------------------------------------------------------------------
        public static fgContentLoader ContentLoader
        {
            get { return _content_loader; }
            set { _content_loader = value; }
        }
        //--------------------------------------------------------------------------------------------------
        public fgGMPressStart()
        {
            fgPlayers.ResetDefault();
            // This runs the whole chain of state changes from NONE inside the constructor. Because
            // _BeginState and PreResLoadingDone are virtual, a derived class's overrides run here
            // before its own constructor body. Content is already set, since the base constructor
            // runs first.
            _SetState(EStates.NONE);
        }

        //--------------------------------------------------------------------------------------------------
        public override void LoadContent()
        {
            base.LoadContent();
        }
        
        //--------------------------------------------------------------------------------------------------
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            float delta_time = (float)(gameTime.ElapsedGameTime.TotalSeconds);
            switch (_cur_state)
            {
                case EStates.ALL_RES_LOADING:
                    // FullyLoaded is checked before loading. So the switch to PRESS_START happens
                    // on the frame after the last item loads, and the full bar is drawn once.
                    _LoadContent();
                    break;
                case EStates.PRESS_START:
                    if (fgGame.Get.StartPressed)
                    {
                        _SetState(EStates.DONE);
                    }
                    break;
                case EStates.PRE_RES_LOADING:
                    // This is polled every frame for overrides that returned false when the state
                    // began.
                    if (PreResLoadingDone())
                    {
                        _SetState(EStates.ALL_RES_LOADING);
                    }
                    break;
            }
            _time_in_cur_state += delta_time;

        }        
        
        //--------------------------------------------------------------------------------------------------
        private void _LoadContent()
        {
            if (_content_loader.FullyLoaded)
            {
                _SetState( EStates.PRESS_START);
            }else
                _content_loader.Update();
        }

        //--------------------------------------------------------------------------------------------------
        public override void PostDraw(float delta_time)
        {
            base.PostDraw(delta_time);
            switch (_cur_state)
            {
                case EStates.ALL_RES_LOADING:
                    // The loading text fades in from 0 to 1 over _time_press_start_fade_in_end
                    // seconds.
                    float alpha = fgMath.Lerp(_time_in_cur_state, 0, _time_press_start_fade_in_end, 0, 1);
                    string text = fgInterface.Get.TranslatedTextFromId("Loading");
                    Vector2 text_siz = fgInterface.Get.FontSmall.MeasureString(text);
                    Vector2     pos = LoadingTextPos;
                    // Example: text measuring 200x30 at (950,410) starts at (850,380). With
                    // LoadedValue 0.6 the grey bar is 120 px wide, and it is drawn before the text
                    // so the text sits on top.
                    pos.X          -= (int)(text_siz.X / 2);
                    pos.Y          -= text_siz.Y;
                    Rectangle rect  = new Rectangle((int)pos.X, (int)pos.Y, (int)((_content_loader.LoadedValue) *text_siz.X), (int)text_siz.Y);
                    fgDebug.Get.DrawFillRectangle(rect, new Color(80, 80, 80), false);

                    fgDebug.Get.DrawText(pos, text, Color.White * alpha, TextAlignment.Left, fgInterface.Get.FontSmall);
                    break;
                case EStates.PRESS_START:
                    float     alpha1 = 1;
                    if (_time_in_cur_state > _time_press_start_fade_in_end)
                    {
                        // Starts at 1.0, which joins the end of the fade-in. It then swings
                        // between 0.2 and 1.0 with a period of 2π/5.5, about 1.14 s.
                        alpha1 = (float)Math.Cos((_time_in_cur_state - _time_press_start_fade_in_end) * 5.5f)*0.4f + 0.6f;
                    }
                    else
                    {
                        alpha1 = fgMath.Lerp(_time_in_cur_state, 0, _time_press_start_fade_in_end, 0, 1);
                    }
                    // _press_start is set whenever PRESS_START begins without start already
                    // pressed. If start was pressed, the state has already become DONE.
                    _press_start.Items[0].SetAlpha(alpha1);
                    break;
                default:
                    break;
            }
        }        
        //--------------------------------------------------------------------------------------------------
        void _SetState(EStates stt)
        {
            // Nested calls from _BeginState recurse. The outer _BeginState breaks right after its
            // call, so nothing runs after a chained state change.
            _EndState(_cur_state);
            _cur_state        = stt;
            _BeginState(_cur_state);
        }

        //--------------------------------------------------------------------------------------------------
        // return true to keep going
        public virtual bool PreResLoadingDone() { return true; }
        /// <summary>
        /// The fade timer is reset on every entry, including states that immediately chain on.
        /// </summary>
        protected virtual void _BeginState(EStates cur) 
        {
            _time_in_cur_state = 0;
            switch (cur)
            {
                case EStates.PRE_RES_LOADING:
                    if (PreResLoadingDone())
                    {
                        _SetState(EStates.ALL_RES_LOADING);
                    }
                    break;
                case EStates.PRESS_START:
                    if (fgGame.Get.StartPressed)
                    {
                        _SetState(EStates.DONE);
                    }
                    else
                    {
                        // The dialog is loaded from this mode's Content each time PRESS_START
                        // begins, and its first item is moved to LoadingTextPos.
                        _press_start = Content.Load<fgMenuDialog>("dlg/PressStart");
                        _press_start.Items[0].Pos = LoadingTextPos;
                        _press_start.Open(null, EBGFX.NONE);
                    }
                    break;
                case EStates.NONE:
                    // With no loader, or one not finished, the chain goes to PRE_RES_LOADING,
                    // which needs the loader set by the time ALL_RES_LOADING runs.
                    if (_content_loader != null && _content_loader.FullyLoaded)
                    {
                        _SetState( EStates.PRESS_START);
                    }else
                        _SetState(EStates.PRE_RES_LOADING);
                    break;
            }
        }
        protected virtual void _EndState(EStates cur) 
        {
            switch (cur)
            {
                case EStates.PRESS_START:
                    // _press_start may be null if PRESS_START was left for DONE before the dialog
                    // was loaded.
                    if (_press_start != null && _press_start.IsOpen)
                    {
                        _press_start.Close();
                    }
                    break;
            }
        }
    }
}
