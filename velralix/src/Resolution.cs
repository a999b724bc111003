using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace velralix
{
    /// <summary>
    /// The game draws in a virtual resolution that is scaled, keeping its aspect ratio, into the
    /// real back buffer; the bars left over are black.
    /// </summary>
    public static class Resolution
    {
        static GraphicsDeviceManager _device;
        static int _width = 1280;
        static int _height = 720;
        static int _virtual_width = fgGame.ScreenWidth;
        static int _virtual_height = fgGame.ScreenHeight;
        static bool _b_full_screen;

        public static int RealWidth { get { return _width; } }
        public static int RealHeight { get { return _height; } }
        public static bool FullScreen { get { return _b_full_screen; } }

        /// <summary>
        /// Full screen covers the desktop without changing the display mode.
        /// </summary>
        public static void Init(ref GraphicsDeviceManager device)
        {
            _device = device;
            _device.HardwareModeSwitch = false;
        }

        public static void SetVirtualResolution(int width, int height)
        {
            _virtual_width = width;
            _virtual_height = height;
        }

        /// <summary>
        /// Before the graphics device exists, the settings are only stored for its creation.
        /// </summary>
        public static void SetResolution(int width, int height, bool full_screen)
        {
            _width = width;
            _height = height;
            _b_full_screen = full_screen;
            _device.PreferredBackBufferWidth = width;
            _device.PreferredBackBufferHeight = height;
            _device.IsFullScreen = full_screen;
            if (_device.GraphicsDevice != null)
            {
                _device.ApplyChanges();
            }
        }

        public static void ToggleFullscreen()
        {
            int width = 0, height = 0;
            FindBestDisplayMode(!_b_full_screen, ref width, ref height);
            SetResolution(width, height, !_b_full_screen);
        }

        /// <summary>
        /// Full screen takes the desktop's mode; a window takes the virtual size, shrunk to fit
        /// the desktop.
        /// </summary>
        public static void FindBestDisplayMode(bool full_screen, ref int width, ref int height)
        {
            DisplayMode mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            if (full_screen)
            {
                width = mode.Width;
                height = mode.Height;
                return;
            }
            float scale = MathHelper.Min(1, MathHelper.Min(mode.Width / (float)_virtual_width, mode.Height / (float)_virtual_height));
            width = (int)(_virtual_width * scale);
            height = (int)(_virtual_height * scale);
        }

        /// <summary>
        /// The largest area of the back buffer with the virtual aspect ratio, centred.
        /// </summary>
        public static Viewport Viewport
        {
            get
            {
                PresentationParameters pp = _device.GraphicsDevice.PresentationParameters;
                float aspect = _virtual_width / (float)_virtual_height;
                int width = pp.BackBufferWidth;
                int height = (int)(width / aspect + 0.5f);
                if (height > pp.BackBufferHeight)
                {
                    height = pp.BackBufferHeight;
                    width = (int)(height * aspect + 0.5f);
                }
                return new Viewport((pp.BackBufferWidth - width) / 2, (pp.BackBufferHeight - height) / 2, width, height);
            }
        }

        /// <summary>
        /// Scales virtual coordinates into the viewport.
        /// </summary>
        public static Matrix GetTransformationMatrix()
        {
            Viewport viewport = Viewport;
            return Matrix.CreateScale(viewport.Width / (float)_virtual_width, viewport.Height / (float)_virtual_height, 1);
        }

        public static void ClearScreenAndSetViewport()
        {
            GraphicsDevice device = _device.GraphicsDevice;
            PresentationParameters pp = device.PresentationParameters;
            device.Viewport = new Viewport(0, 0, pp.BackBufferWidth, pp.BackBufferHeight);
            device.Clear(Color.Black);
            device.Viewport = Viewport;
        }
    }
}
