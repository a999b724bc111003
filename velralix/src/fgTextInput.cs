using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace velralix
{
    /// <summary>
    /// A text field of a dialog: while it has focus, the characters typed in the window and
    /// backspace edit its text (GeneratedText).
    /// </summary>
    public class fgTextInput : fgMenuText
    {
        bool _b_focus;
        bool _b_default_text;
        float _caret_time;

        /// <summary>
        /// The last key applied to the text: the character typed, or 8 for backspace.
        /// </summary>
        [ContentSerializerIgnore]
        public char LastKeyHandled { get; set; }

        public void Open(fgMenuDialog dialog)
        {
            fgGame.Get.Window.TextInput -= OnTextInput;
            fgGame.Get.Window.TextInput += OnTextInput;
        }

        public void Close()
        {
            fgGame.Get.Window.TextInput -= OnTextInput;
            _b_focus = false;
        }

        public void SetFocus(bool b_focus)
        {
            _b_focus = b_focus;
        }

        public bool HasFocus()
        {
            return _b_focus;
        }

        public void SetText(string text)
        {
            SetText(text, false);
        }

        /// <summary>
        /// With b_default the text is a default that the first key typed replaces.
        /// </summary>
        public void SetText(string text, bool b_default)
        {
            _generated_text = text;
            _b_default_text = b_default;
        }

        /// <summary>
        /// Keeps the typed text: the Id is not translated.
        /// </summary>
        public override void GenerateText(List<fgTextVariables> ltv)
        {
        }

        /// <summary>
        /// Handler of the window's TextInput event. Control characters other than backspace are
        /// left to the dialog (Enter, Escape).
        /// </summary>
        public void OnTextInput(object sender, TextInputEventArgs e)
        {
            bool b_back = e.Key == Keys.Back || e.Character == '\b';
            if (!_b_focus || (!b_back && char.IsControl(e.Character)))
            {
                return;
            }
            if (_b_default_text)
            {
                _generated_text = "";
                _b_default_text = false;
            }
            if (!b_back)
            {
                _generated_text += e.Character;
            }
            else if (_generated_text.Length > 0)
            {
                _generated_text = _generated_text.Remove(_generated_text.Length - 1);
            }
            LastKeyHandled = b_back ? '\b' : e.Character;
        }

        public override void Update(float delta_time)
        {
            base.Update(delta_time);
            _caret_time += delta_time;
        }

        /// <summary>
        /// A focused input shows a blinking caret after its text.
        /// </summary>
        public override void Draw(fgMenuDialog dialog, SpriteBatch sb, Vector2 pos_dlg, byte alpha)
        {
            base.Draw(dialog, sb, pos_dlg, alpha);
            if (_b_focus && (int)(_caret_time * 2) % 2 == 0)
            {
                Rectangle rect = ComputeBoundingRectangle();
                fgInterface.Get.DrawText(sb, GetFont(), new Vector2(rect.Right, Pos.Y) + pos_dlg, "_", TextAlignment.Left, Color * (alpha / 255f));
            }
        }
    }
}
