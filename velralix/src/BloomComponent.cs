using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace velralix
{
    /// <summary>
    /// How the bloom looks: the brightness kept above Threshold, the blur spread (in pixels of the
    /// 1/8 size image) and the intensities of the glow and of the scene itself.
    /// </summary>
    public class BloomSettings
    {
        public float Threshold;
        public float BlurAmount;
        public float BloomIntensity;
        public float BaseIntensity;

        public BloomSettings(float threshold, float blur_amount, float bloom_intensity, float base_intensity)
        {
            Threshold = threshold;
            BlurAmount = blur_amount;
            BloomIntensity = bloom_intensity;
            BaseIntensity = base_intensity;
        }

        /// [0] at rest, [1] a matching hit, [2] a bloom-ball hit.
        public static BloomSettings[] PresetSettings =
        {
            new BloomSettings(0.25f, 1.0f, 1.0f, 1.0f),
            new BloomSettings(0.1f, 2.0f, 2.5f, 1.0f),
            new BloomSettings(0.0f, 3.0f, 4.0f, 1.3f),
        };

        public static BloomSettings Lerp(BloomSettings a, BloomSettings b, float t)
        {
            return new BloomSettings(MathHelper.Lerp(a.Threshold, b.Threshold, t), MathHelper.Lerp(a.BlurAmount, b.BlurAmount, t),
                MathHelper.Lerp(a.BloomIntensity, b.BloomIntensity, t), MathHelper.Lerp(a.BaseIntensity, b.BaseIntensity, t));
        }
    }

    /// <summary>
    /// Blends the current settings into each setting of a list in turn, each over its own time.
    /// </summary>
    public class BloomSettingsInterpolator
    {
        List<BloomSettings> _targets;
        List<float> _times;
        BloomSettings _from;
        int _index;
        float _time;

        public BloomSettings Current;

        public BloomSettingsInterpolator(BloomSettings start)
        {
            Current = start;
        }

        public void Start(List<BloomSettings> settings, List<float> times)
        {
            _targets = settings;
            _times = times;
            _from = Current;
            _index = 0;
            _time = 0;
        }

        public void Update(float delta_time)
        {
            _time += delta_time;
            while (_targets != null && _index < _targets.Count)
            {
                if (_time < _times[_index])
                {
                    Current = BloomSettings.Lerp(_from, _targets[_index], _time / _times[_index]);
                    return;
                }
                _time -= _times[_index];
                Current = _from = _targets[_index++];
            }
        }
    }

    /// <summary>
    /// Bloom over what is drawn between BeginDraw and Draw, with SpriteBatch alone: the scene goes to
    /// a target, its brights (the threshold taken off by a reverse-subtract blend) are down-sampled to
    /// 1/8 with linear filtering and spread by four offset copies, then scene and glow are added to the
    /// screen, the intensities given as tints.
    /// </summary>
    public class BloomComponent : fgManager
    {
        static BloomComponent _this;
        public static BloomComponent Get { get { return _this; } }

        static readonly BlendState _add = new BlendState { ColorSourceBlend = Blend.One, ColorDestinationBlend = Blend.One, AlphaSourceBlend = Blend.One, AlphaDestinationBlend = Blend.One };
        static readonly BlendState _subtract = new BlendState { ColorBlendFunction = BlendFunction.ReverseSubtract, ColorSourceBlend = Blend.One, ColorDestinationBlend = Blend.One, AlphaSourceBlend = Blend.Zero, AlphaDestinationBlend = Blend.One };

        SpriteBatch _sprite_batch;
        RenderTarget2D _scene;
        /// 1/2, 1/4 and 1/8 of the scene, then the blurred 1/8.
        RenderTarget2D[] _down = new RenderTarget2D[4];
        BloomSettingsInterpolator _interpolator = new BloomSettingsInterpolator(BloomSettings.PresetSettings[0]);

        public BloomSettingsInterpolator BloomSettingsInterpolator { get { return _interpolator; } }

        public BloomComponent()
        {
            _this = this;
        }

        public override void LoadContent()
        {
            GraphicsDevice dev = fgGame.Get.GraphicsDevice;
            _sprite_batch = new SpriteBatch(dev);
            _scene = new RenderTarget2D(dev, fgGame.ScreenWidth, fgGame.ScreenHeight);
            for (int i = 0; i < _down.Length; i++)
            {
                int shift = Math.Min(i + 1, 3);
                _down[i] = new RenderTarget2D(dev, fgGame.ScreenWidth >> shift, fgGame.ScreenHeight >> shift);
            }
        }

        public override void Update(float delta_time)
        {
            _interpolator.Update(delta_time);
        }

        /// Drawing goes to the bloom's scene until Draw.
        public void BeginDraw()
        {
            fgGame.Get.GraphicsDevice.SetRenderTarget(_scene);
        }

        public override void Draw(float delta_time)
        {
            GraphicsDevice dev = fgGame.Get.GraphicsDevice;
            BloomSettings s = _interpolator.Current;

            _Begin(_down[0], BlendState.Opaque, Matrix.Identity);
            _sprite_batch.Draw(_scene, _down[0].Bounds, Color.White);
            _sprite_batch.End();
            _Begin(null, _subtract, Matrix.Identity);
            _sprite_batch.Draw(fgDraw.Get.BlankTexture, _down[0].Bounds, new Color(new Vector3(s.Threshold)));
            _sprite_batch.End();
            for (int i = 1; i < 3; i++)
            {
                _Begin(_down[i], BlendState.Opaque, Matrix.Identity);
                _sprite_batch.Draw(_down[i - 1], _down[i].Bounds, Color.White);
                _sprite_batch.End();
            }

            _Begin(_down[3], _add, Matrix.Identity);
            dev.Clear(Color.Black);
            for (int i = 0; i < 4; i++)
                _sprite_batch.Draw(_down[2], new Vector2(i % 2 * 2 - 1, i / 2 * 2 - 1) * s.BlurAmount, new Color(new Vector3(0.25f)));
            _sprite_batch.End();

            dev.SetRenderTarget(fgDraw.Get.BackBuffer);
            dev.Clear(Color.Black);
            dev.Viewport = Resolution.Viewport;
            _Begin(null, _add, Resolution.GetTransformationMatrix());
            _DrawScreen(_scene, s.BaseIntensity);
            _DrawScreen(_down[3], s.BloomIntensity / (1 - s.Threshold));
            _sprite_batch.End();
        }

        /// Starts the sprite batch on a target (null: the current one).
        void _Begin(RenderTarget2D target, BlendState blend, Matrix transform)
        {
            if (target != null)
                fgGame.Get.GraphicsDevice.SetRenderTarget(target);
            _sprite_batch.Begin(SpriteSortMode.Deferred, blend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, null, transform);
        }

        /// Adds an image over the whole screen at an intensity, once per whole unit of it.
        void _DrawScreen(Texture2D tex, float intensity)
        {
            for (; intensity > 0; intensity -= 1)
                _sprite_batch.Draw(tex, fgGame.ScreenSize, new Color(new Vector3(Math.Min(intensity, 1))));
        }
    }
}
