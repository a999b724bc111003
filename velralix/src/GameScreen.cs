using System;
using Microsoft.Xna.Framework;

namespace velralix
{
    /// <summary>
    /// A screen of the ScreenManager. It fades in over TransitionOnTime once added, and after
    /// ExitScreen it fades out over TransitionOffTime, then the manager removes it and calls
    /// UnloadContent.
    /// </summary>
    public abstract class GameScreen
    {
        public TimeSpan TransitionOnTime { get; set; }
        public TimeSpan TransitionOffTime { get; set; }

        /// <summary>
        /// 0 when fully shown, 1 when fully off.
        /// </summary>
        public float TransitionPosition { get; private set; }

        public bool IsExiting { get; private set; }

        public GameScreen()
        {
            TransitionPosition = 1;
        }

        public virtual void LoadContent()
        {
        }

        public virtual void UnloadContent()
        {
        }

        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        public virtual void PostDraw(float delta_time)
        {
        }

        public void ExitScreen()
        {
            IsExiting = true;
        }

        /// <summary>
        /// Moves the transition on by delta_time; true once an exiting screen is fully off.
        /// </summary>
        internal bool UpdateTransition(float delta_time)
        {
            TimeSpan time = IsExiting ? TransitionOffTime : TransitionOnTime;
            float step = time > TimeSpan.Zero ? delta_time / (float)time.TotalSeconds : 1;
            TransitionPosition = MathHelper.Clamp(TransitionPosition + (IsExiting ? step : -step), 0, 1);
            return IsExiting && TransitionPosition >= 1;
        }
    }
}
