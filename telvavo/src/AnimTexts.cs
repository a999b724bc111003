/*
 * Animates short-lived texts that fade and scale over a fixed lifetime, either as a whole or one
 * letter at a time. AnimText picks its lifetime, curves and per-letter layout from its
 * EAnimTextType when it is built. It takes the font and the shared curves from the AnimTexts
 * manager reached through GMGame.Get.AnimTexts, so that manager's LoadContent must run before any
 * AnimText is created. Callers pass texts to Add. The manager's Update ages each text and removes
 * it once its age reaches its lifetime, and its Draw renders every live text inside one
 * SpriteBatch Begin/End pair.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using velralix;
using swg12Shared;

namespace telvavo
{
    public class AnimText
    {
        public Vector2 Position;
        public Color Color = Color.White;
        /// <summary>
        /// Total lifetime, in the same units as the delta_time passed to Update; MustDie turns true
        /// once _age reaches it.
        /// </summary>
        float _ttl = 1;
        /// <summary>
        /// How long each letter's own animation lasts. Whatever is left of _ttl is spread over the
        /// letters as start delays.
        /// </summary>
        float _letter_ttl = 1;
        /// <summary>
        /// Multiplier on each earlier letter's width when the letters are laid out; below 1 packs
        /// them tighter.
        /// </summary>
        float _letters_spacing = 1;
        public StringBuilder Text;
        EAnimTextType ATT;
        public bool MustDie { get { return _age >= _ttl; } }
        float _age;
        /// <summary>
        /// Each curve is evaluated with a normalized time from 0 to 1; _x and _y give offsets only
        /// when they are set.
        /// </summary>
        Curve _alpha , _scale, _x, _y;
        float _move_x, _move_y;
        /// <summary>
        /// Half of the whole text's measured size. It is the origin for whole-text drawing and the
        /// left offset for the letter layout.
        /// </summary>
        Vector2 _center;

        bool _b_letter;
        int _length;
        Vector2[] _letters_centers;
        float[] _letters_ages;
        Vector2[] _letters_positions;

        public AnimText(StringBuilder text, Vector2 pos, EAnimTextType att, EBallColor bc) {
            // The ball colour value indexes Ball.s_colors_particles to choose the tint.
            _Init(text, pos, att, Ball.s_colors_particles[(int)bc]);
        }
        void _Init(StringBuilder text, Vector2 pos, EAnimTextType att, Color c) {
            Text = text;
            Position = pos;
            ATT = att;
            Color = c;
            // Each type sets the lifetime, the curves and whether letters animate separately. A
            // type not listed keeps the field defaults: ttl 1 and spacing 1.
            switch (ATT) {
                case EAnimTextType.NICE_SHOT:
                    _ttl = 2;
                    _alpha = GMGame.Get.AnimTexts.Curve0_1_0_20pct;
                    _scale = GMGame.Get.AnimTexts.Curve05_1_5;
                    break;
                case EAnimTextType.SMALL_POINTS:
                case EAnimTextType.TIME_BONUS: {
                        _letters_spacing = 0.85f;
                        _ttl = 2.8f;
                        _b_letter = true;
                        // For example, a ttl of 2.8 gives a letter_ttl of 2.4, which leaves 0.4 to
                        // stagger the letter starts.
                        _letter_ttl = _ttl - 0.4f;
                        _y = GMGame.Get.AnimTexts.Curve1_0;
                        // Draw multiplies the _y curve value by this 30 to get the vertical
                        // offset.
                        _move_y = 30;
                        _alpha = GMGame.Get.AnimTexts.Curve0_1_0;
                        _scale = GMGame.Get.AnimTexts.Curve0_3_Exp;
                    }
                    break;
                case EAnimTextType.STANDARD: {
                        _ttl = 1.8f;
                        _b_letter = true;
                        _letter_ttl = _ttl - 0.4f;
                        _alpha = GMGame.Get.AnimTexts.Curve0_1_0_QuickTo1;
                        _scale = GMGame.Get.AnimTexts.Curve0_1_0_QuickTo1;
                    }
                    break;
                case EAnimTextType.READY:
                    _ttl = 2.5f;
                    _b_letter = true;
                    _letter_ttl = 2.0f;
                    _alpha = GMGame.Get.AnimTexts.Curve0_1_0;
                    _scale = GMGame.Get.AnimTexts.Curve0_3_Exp;
                    break;
                case EAnimTextType.PTSBONUS: {
                        _letters_spacing = 0.7f;
                        _ttl = 1.6f;
                        _b_letter = true;
                        _letter_ttl = _ttl - 0.2f;
                        _alpha = GMGame.Get.AnimTexts.Curve0_1_0_QuickTo1;
                        _scale = GMGame.Get.AnimTexts.Curve0_1_0_QuickTo1;
                        break;
                    }

            }
               
            _center = GMGame.Get.AnimTexts.Font.MeasureString(Text) * 0.5f;
            if (_b_letter) {
                _length = Text.Length;
                _letters_centers = new Vector2[_length];
                _letters_ages = new float[_length];
                _letters_positions = new Vector2[_length];
                // Spreads the spare time over the letters. For READY with 5 letters: (2.5 - 2.0) /
                // 5 = 0.1, so letter 4 starts at 0.4 and ends at 2.4, before the text dies at 2.5.
                float diff = (_ttl - _letter_ttl) / (_length);
                for (int i = 0; i < _length; i++) {
                    _letters_centers[i] = GMGame.Get.AnimTexts.Font.MeasureString(Text[i].ToString()) * 0.5f;
                    // A negative starting age delays that letter; Draw skips it until its age
                    // reaches 0.
                    _letters_ages[i] = -i * diff;
                }
                // Each letter's centre X is Position.X, minus half the full width, plus the spaced
                // widths of the earlier letters, plus its own half width. With widths 10 and 12
                // and spacing 1, the letters land at X-6 and X+5.
                float xoffset = _center.X;
                for (int i = 0; i < _length; i++) {
                    _letters_positions[i] = Position;
                    _letters_positions[i].X -= xoffset;
                    for(int j=0; j < i; j++)
                        _letters_positions[i].X += _letters_centers[j].X*2 * _letters_spacing;
                    _letters_positions[i].X += _letters_centers[i].X;
                }

            }
        }


        public void Update(float delta_time) {
            // Letter ages advance by the same step as _age, so their staggered offsets stay fixed.
            _age += delta_time;
            if (_b_letter) {
                for (int i = 0; i < _length; i++) {
                    _letters_ages[i] += delta_time;
                }
            }
        }

        public void Draw(SpriteBatch sb) {
            float coef = _age / _ttl;
            Vector2 pos_offset = Vector2.Zero;
            // Only the letter-by-letter branch below adds this offset.
            if (_y != null)
                pos_offset.Y = _y.Evaluate(coef) * _move_y;
            if (_x != null)
                pos_offset.X   = _x.Evaluate(coef) * _move_x;

            if (_b_letter) {
                for (int i = 0; i < _length; i++) {
                    float coef_letter = _letters_ages[i] / _letter_ttl;
                    // A letter is drawn only while its own normalized time is between 0 and 1,
                    // that is, after its delay and before it finishes.
                    if (coef_letter >= 0 && coef_letter <= 1) {
                        float scale_l = _scale.Evaluate(coef_letter);
                        float alpha_l = _alpha.Evaluate(coef_letter);
                        // Clears and reuses the game's shared StringBuilder, so drawing one
                        // character does not build a new string each frame.
                        fgGame.Get.StringBuilder.Length = 0;
                        fgGame.Get.StringBuilder.Append(Text[i]);
                        // The alpha curve value is turned into a byte alpha (0.5 gives 127). Using
                        // the letter's centre as origin makes the scale grow around the middle of
                        // each letter.
                        sb.DrawString(GMGame.Get.AnimTexts.Font, fgGame.Get.StringBuilder, _letters_positions[i] + pos_offset, new Color(Color.R, Color.G, Color.B, (byte)(alpha_l * 255)) , 0, _letters_centers[i], scale_l, SpriteEffects.None, 0.5f);
                    }
                }
            }
            else {
                float scale = _scale.Evaluate(coef);
                float alpha = _alpha.Evaluate(coef);
                // The whole text is drawn around its own centre at Position.
                sb.DrawString(GMGame.Get.AnimTexts.Font, Text, Position, new Color(Color.R, Color.G, Color.B, (byte)(alpha * 255)), 0, _center, scale, SpriteEffects.None, 0.5f);
            }
        }
    }

    public class AnimTexts:fgManager{
        public SpriteFont Font;
        public Curve Curve0_1_0, Curve0_3_Exp, Curve1_0, Curve05_1_5, Curve0_1_0_20pct, Curve0_1_0_QuickTo1;
        /// <summary>
        /// Live texts, in the order they were added; Draw renders them in this order.
        /// </summary>
        List<AnimText> _texts = new List<AnimText>();
        public void PrepareForGame() {
            // Drops every pending text, whatever its age.
            _texts.Clear();
        }
        public void Add(AnimText at) {
            _texts.Add(at);
        }
        public override void LoadContent() {
            base.LoadContent();
            // Font and curves are loaded once here and shared by every AnimText.
            Font = GameMode.Content.Load<SpriteFont>("font/font_small");
            Curve0_1_0 = GameMode.Content.Load<Curve>("AnimTexts/0_1_0");
            Curve0_3_Exp = GameMode.Content.Load<Curve>("AnimTexts/0_3_Exp");
            Curve1_0 = GameMode.Content.Load<Curve>("AnimTexts/1_0");
            Curve05_1_5 = GameMode.Content.Load<Curve>("AnimTexts/05_1_5");
            Curve0_1_0_20pct = GameMode.Content.Load<Curve>("AnimTexts/0_1_0_20pct");
            Curve0_1_0_QuickTo1 = GameMode.Content.Load<Curve>("AnimTexts/0_1_0_QuickTo1");
        }
        public override void Update(float delta_time) {
            base.Update(delta_time);
            // delete others death texts
            for (int i = _texts.Count -1; i>= 0; i--) {
                // Walking from the end lets RemoveAt drop a text without shifting the ones still
                // to visit.
                _texts[i].Update(delta_time);
                if (_texts[i].MustDie) {
                    _texts.RemoveAt(i);
                }
            }
        }
        public override void Draw(float delta_time) {
            base.Draw(delta_time);
            ProfInfo pi = fgProfile.Get.BeginProf("AnimTexts.Draw");
            SpriteBatch sb = fgGame.Get.SpriteBatch;
            // NonPremultiplied blending matches the colours built from straight alpha values in
            // AnimText.Draw. The resolution matrix scales the drawing to the screen.
            fgGame.Get.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Resolution.GetTransformationMatrix());
            for (int i = 0; i < _texts.Count; i++) {
                _texts[i].Draw(sb);
            }
            sb.End();
            pi.EndProf();
        }
    }
}
