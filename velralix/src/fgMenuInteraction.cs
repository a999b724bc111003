using System;
using Microsoft.Xna.Framework;

namespace velralix
{
    /// <summary>
    /// Makes a dialog text react to the mouse like a link: while hovered it takes the overed
    /// colour (steady or blinking), and a click sends the message (fgMenuText.MessageToSend).
    /// </summary>
    public class fgMenuInteraction
    {
        public enum EAnimType { Blink, CHANGE_COLOR }

        fgMenuText _text;
        EAnimType _anim_type;
        bool _b_alpha_sine;
        Color _color;
        Color _overed_color;
        string _message;
        bool _b_overed;
        float _time;

        public bool Overed { get { return _b_overed; } }
        public string Message { get { return _message; } }

        /// <summary>
        /// With b_alpha_sine the text pulses while not hovered. anim_value_max is not used.
        /// </summary>
        public fgMenuInteraction(fgMenuText text, EAnimType anim_type, float anim_value_max, bool b_alpha_sine, Color overed_color, string message)
        {
            _text = text;
            _anim_type = anim_type;
            _b_alpha_sine = b_alpha_sine;
            _color = text.Color;
            _overed_color = overed_color;
            _message = message;
        }

        public void Update(float delta_time)
        {
            _time += delta_time;
            _b_overed = _text.Visible && _text.ComputeBoundingRectangle().Contains(fgInput.Get.GetMousePoint());
            // Blink switches colour 4 times a second.
            bool b_lit = _b_overed && (_anim_type == EAnimType.CHANGE_COLOR || (int)(_time * 8) % 2 == 0);
            _text.Color = b_lit ? _overed_color : _color;
            _text.SetAlpha(_b_alpha_sine && !_b_overed ? 0.7f + 0.3f * (float)Math.Sin(_time * 4) : 1);
        }
    }
}
