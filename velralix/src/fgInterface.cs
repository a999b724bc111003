using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace velralix
{
    /// <summary>
    /// Holds every dialog and the open ones: it updates the top open dialog, draws the open ones
    /// above the screens with their background effect and fade, and answers the menu input
    /// questions for mouse, keyboard and pad.
    /// </summary>
    public class fgInterface : fgLib
    {
        /// <summary>
        /// An open dialog, or a closing one while it fades out.
        /// </summary>
        class OpenedDialog
        {
            public fgMenuDialog Dialog;
            public EBGFX BGFX;
            public float Fade;
            public bool Closing;
        }

        const float _fade_time = 0.2f;
        const float _bg_darkening = 0.5f;

        static fgInterface _p_this;
        public static fgInterface Get { get { return _p_this; } }

        public TranslatedTextFromId TranslatedTextFromId;
        public GameTextsCallback GameTextsCallback;
        public PlaySound PlaySound;

        public SpriteFont FontLarge { get; set; }
        public SpriteFont FontSmall { get; set; }
        /// <summary>
        /// Pad button glyph font: this build has none, so DrawButton writes the button's name.
        /// </summary>
        public SpriteFont FontButtons { get { return null; } }

        public fgDrawSprite ButtonSprite { get; set; }
        public fgDrawSprite ButtonSpriteOver { get; set; }
        public fgDrawSprite ButtonSpriteOverGlow { get; set; }

        public Color DefaultColor { get { return Color.White; } }
        public Color SelectedBtnColor { get { return Color.Gold; } }
        public Color TextHighlightColor { get { return Color.Orange; } }

        /// <summary>
        /// There is no interface editor in this build.
        /// </summary>
        public bool IsInEdition { get { return false; } }

        public byte CursorAlpha { get; set; }
        Texture2D _cursor;

        List<fgMenuDialog> _dialogs = new List<fgMenuDialog>();
        /// <summary>
        /// Every dialog created, open or not: they register themselves.
        /// </summary>
        public List<fgMenuDialog> Dialogs { get { return _dialogs; } }

        /// <summary>
        /// In opening order: the last one not closing is the top one.
        /// </summary>
        List<OpenedDialog> _opened = new List<OpenedDialog>();
        bool _b_has_focus;

        /// <summary>
        /// True when a dialog was open as the interface updated this frame, so the screens
        /// updated after it leave the input to the dialogs.
        /// </summary>
        public bool HasFocus { get { return _b_has_focus; } }

        public fgInterface(int uo) : base(uo)
        {
            _p_this = this;
            CursorAlpha = 255;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            _cursor = fgGame.Get.TryLoadContent<Texture2D>("img/cursor");
        }

        public void OpenDialog(fgMenuDialog dialog, EBGFX ebgfx)
        {
            OpenedDialog od = _Find(dialog);
            if (od == null)
            {
                od = new OpenedDialog();
                od.Dialog = dialog;
                od.Fade = dialog.Transition ? 0 : 1;
            }
            _opened.Remove(od);
            od.BGFX = ebgfx;
            od.Closing = false;
            _opened.Add(od);
        }

        public void CloseDialog(fgMenuDialog dialog)
        {
            OpenedDialog od = _Find(dialog);
            if (od != null)
            {
                od.Closing = true;
                if (!dialog.Transition)
                {
                    _opened.Remove(od);
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            float delta_time = (float)gameTime.ElapsedGameTime.TotalSeconds;
            for (int i = _opened.Count - 1; i >= 0; i--)
            {
                OpenedDialog od = _opened[i];
                od.Fade = MathHelper.Clamp(od.Fade + (od.Closing ? -delta_time : delta_time) / _fade_time, 0, 1);
                if (od.Closing && od.Fade == 0)
                {
                    _opened.RemoveAt(i);
                }
            }

            OpenedDialog top = _Top();
            _b_has_focus = top != null;
            if (top != null)
            {
                top.Dialog.Update(delta_time);
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Dialogs draw above the screens, faded with their own transition and with the current
        /// game mode's.
        /// </summary>
        public override void PostDraw(float delta_time)
        {
            if (_opened.Count == 0)
            {
                return;
            }
            fgGameMode mode = fgGame.Get.GameMode;
            float screen_alpha = mode != null ? 1 - mode.TransitionPosition : 1;
            SpriteBatch sb = fgGame.Get.SpriteBatch;
            _Begin(sb);
            for (int i = 0; i < _opened.Count; i++)
            {
                OpenedDialog od = _opened[i];
                float alpha = od.Fade * screen_alpha;
                // BLOOM and FADE both darken what lies behind the dialog.
                if (od.BGFX != EBGFX.NONE)
                {
                    sb.Draw(fgDraw.Get.BlankTexture, fgGame.ScreenSize, Color.Black * (_bg_darkening * alpha));
                }
                od.Dialog.Draw(sb, Vector2.Zero, (byte)(255 * alpha));
            }
            sb.End();
        }

        public void DrawCursor()
        {
            if (_cursor != null)
            {
                SpriteBatch sb = fgGame.Get.SpriteBatch;
                _Begin(sb);
                sb.Draw(_cursor, fgInput.Get.GetMousePos(), Color.White * (CursorAlpha / 255f));
                sb.End();
            }
        }

        /// <summary>
        /// Draws inside a begun batch: the text's bottom edge is on pos.Y, each line aligned on
        /// pos.X.
        /// </summary>
        public void DrawText(SpriteBatch sb, SpriteFont font, Vector2 pos, string text, TextAlignment ta, Color color)
        {
            float y = pos.Y - font.MeasureString(text).Y;
            foreach (string line in text.Split('\n'))
            {
                float width = font.MeasureString(line).X;
                float x = ta == TextAlignment.Left ? pos.X : ta == TextAlignment.Right ? pos.X - width : pos.X - width / 2;
                sb.DrawString(font, line, new Vector2((int)x, (int)y), color);
                y += font.LineSpacing;
            }
        }

        public void DrawButton(Vector2 pos, Buttons button)
        {
            fgDebug.Get.DrawText(pos, button.ToString(), Color.White, TextAlignment.Center, FontSmall);
        }

        /// <summary>
        /// Pad A, Enter (not Alt+Enter, which toggles full screen), or a left click on the focused
        /// button of the top dialog.
        /// </summary>
        public static bool AIsPressed()
        {
            fgInput input = fgInput.Get;
            return input.IsButtonPressed(Buttons.A)
                || (input.IsKeyPressed(Keys.Enter) && !input.IsKeyDown(Keys.LeftAlt))
                || (input.IsMouseButtonPressed(fgInput.EMouseButton.LeftButton) && Get._MouseOnFocusedButton());
        }

        public static bool BIsPressed()
        {
            return fgInput.Get.IsButtonPressed(Buttons.B) || fgInput.Get.IsKeyPressed(Keys.Escape);
        }

        public static bool XIsPressed()
        {
            return fgInput.Get.IsButtonPressed(Buttons.X);
        }

        public static bool YIsPressed()
        {
            return fgInput.Get.IsButtonPressed(Buttons.Y);
        }

        public static bool PauseIsPressed()
        {
            return fgInput.Get.IsButtonPressed(Buttons.Start) || fgInput.Get.IsKeyPressed(Keys.Escape);
        }

        public static bool UnPauseIsPressed()
        {
            return PauseIsPressed();
        }

        public static bool UpIsPressed() { return _DirectionPressed(fgInput.EDir.UP); }
        public static bool DownIsPressed() { return _DirectionPressed(fgInput.EDir.DOWN); }
        public static bool LeftIsPressed() { return _DirectionPressed(fgInput.EDir.LEFT); }
        public static bool RightIsPressed() { return _DirectionPressed(fgInput.EDir.RIGHT); }

        public static bool UpIsDown() { return fgInput.Get.IsDirectionDown(fgInput.EDir.UP); }
        public static bool DownIsDown() { return fgInput.Get.IsDirectionDown(fgInput.EDir.DOWN); }
        public static bool LeftIsDown() { return fgInput.Get.IsDirectionDown(fgInput.EDir.LEFT); }
        public static bool RightIsDown() { return fgInput.Get.IsDirectionDown(fgInput.EDir.RIGHT); }

        static bool _DirectionPressed(fgInput.EDir dir)
        {
            return fgInput.Get.IsDirectionPressed(dir, fgInput.EPadItem.All);
        }

        bool _MouseOnFocusedButton()
        {
            OpenedDialog top = _Top();
            fgMenuButton button = top != null ? top.Dialog.FocusedButton : null;
            return button != null && button.ComputeBoundingRectangle().Contains(fgInput.Get.GetMousePoint());
        }

        OpenedDialog _Top()
        {
            for (int i = _opened.Count - 1; i >= 0; i--)
            {
                if (!_opened[i].Closing)
                {
                    return _opened[i];
                }
            }
            return null;
        }

        OpenedDialog _Find(fgMenuDialog dialog)
        {
            return _opened.Find(od => od.Dialog == dialog);
        }

        static void _Begin(SpriteBatch sb)
        {
            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Resolution.GetTransformationMatrix());
        }
    }
}
