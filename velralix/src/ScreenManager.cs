using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace velralix
{
    /// <summary>
    /// Updates and draws the game screens, and removes an exiting screen once its transition off
    /// is over.
    /// </summary>
    public class ScreenManager : fgLib
    {
        List<GameScreen> _screens = new List<GameScreen>();
        List<GameScreen> _screens_to_update = new List<GameScreen>();

        public ScreenManager(int uo) : base(uo)
        {
        }

        public GameScreen[] GetScreens()
        {
            return _screens.ToArray();
        }

        public void AddScreen(GameScreen screen, PlayerIndex? controlling_player)
        {
            _screens.Add(screen);
            screen.LoadContent();
        }

        /// <summary>
        /// The top screen has no focus while a dialog held it this frame; screens below it are
        /// covered.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float delta_time = (float)gameTime.ElapsedGameTime.TotalSeconds;
            bool other_screen_has_focus = fgInterface.Get.HasFocus;
            bool covered = false;

            // Screens may add or exit screens while they update, so a copy is walked.
            _screens_to_update.Clear();
            _screens_to_update.AddRange(_screens);
            for (int i = _screens_to_update.Count - 1; i >= 0; i--)
            {
                GameScreen screen = _screens_to_update[i];
                if (screen.UpdateTransition(delta_time))
                {
                    _screens.Remove(screen);
                    screen.UnloadContent();
                    continue;
                }
                screen.Update(gameTime, other_screen_has_focus, covered);
                other_screen_has_focus = covered = true;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            for (int i = 0; i < _screens.Count; i++)
            {
                _screens[i].Draw(gameTime);
            }
        }

        /// <summary>
        /// A screen in transition is darkened: black while fully off.
        /// </summary>
        public override void PostDraw(float delta_time)
        {
            for (int i = 0; i < _screens.Count; i++)
            {
                _screens[i].PostDraw(delta_time);
                if (_screens[i].TransitionPosition > 0)
                {
                    fgDebug.Get.DrawFillRectangle(fgGame.ScreenSize, Color.Black * _screens[i].TransitionPosition, false);
                }
            }
        }
    }
}
