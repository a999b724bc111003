/*
 * Base class for game managers: every hook is an empty virtual method, and subclasses override the
 * ones they need.
 */
using Microsoft.Xna.Framework;

namespace velralix
{
    public class fgManager
    {
        public fgGameMode GameMode;
        public bool OtherScreenHasFocus = false;
        public bool CoveredByOtherScreen = false;

        public fgManager()
        {

        }

        public virtual void LoadContent()
        {

        }

        public virtual void UnloadContent()
        {

        }

        public virtual void Update(float delta_time)
        {

        }
        /// <summary>
        /// Stores the focus and cover flags before calling Update(float), so an override can read
        /// them, and passes the elapsed frame time in seconds.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool oshf, bool cbos)
        {
            OtherScreenHasFocus = oshf;
            CoveredByOtherScreen = cbos;
            Update((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        public virtual void Draw(float delta_time)
        {

        }

        public virtual void PostDraw(float delta_time)
        {

        }
    }
}
