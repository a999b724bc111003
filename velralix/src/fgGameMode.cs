/*
 * Base screen for game modes. It owns a ContentManager and a list of fgManager objects, and passes
 * the screen's LoadContent, UnloadContent, Draw, PostDraw and Update calls to each manager in the
 * order they were added. Depending on fgGame.UseGlobalContentManager, a mode either shares the
 * game's ContentManager or creates its own with the same service provider and root directory. Only
 * its own manager is unloaded when the mode unloads. Managers added after LoadContent never get a
 * LoadContent call, and UnloadContent empties the list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System;

//--------------------------------------------------------------------------------------------------
namespace velralix
{
    //--------------------------------------------------------------------------------------------------
    public class fgGameMode : GameScreen
    {
        /// <summary>
        /// Public so that subclasses and callers load this mode's assets through it, as the
        /// press-start screen does for its dialog.
        /// </summary>
        public ContentManager Content;
        List<fgManager> _managers = new List<fgManager>();

        public fgGameMode() : base() 
        {
            if( fgGame.UseGlobalContentManager)
            {
                Content = fgGame.Get.Content;
            }
            else
            { 
                // A separate manager means that unloading this mode frees only the assets it
                // loaded itself.
                Content = new ContentManager(fgGame.Get.Content.ServiceProvider, fgGame.Get.Content.RootDirectory);
            }
            // Both transitions last 0.35 s.
            TransitionOffTime = TransitionOnTime = TimeSpan.FromSeconds(0.35f);
        }

        //--------------------------------------------------------------------------------------------------
        public void AddManager(fgManager fgm)
        {
            _managers.Add(fgm);
            // The back-reference lets the manager reach the mode that owns it.
            fgm.GameMode = this;
        }

        public virtual void Exit() 
        {
            ExitScreen();
        }

        //--------------------------------------------------------------------------------------------------
        public override void LoadContent()
        {
            base.LoadContent();
            foreach (fgManager fgm in _managers)
            {
                // The base screen loads first, then each manager in the order it was added.
                fgm.LoadContent();
            }
            fgLogger.Log("GameMode: " + GetType().Name);
        }

        //--------------------------------------------------------------------------------------------------
        public override void UnloadContent()
        {
            foreach (fgManager fgm in _managers)
            {
                fgm.UnloadContent();
            }
            // After this, managers receive no more calls until they are added again.
            _managers.Clear();
            if( !fgGame.UseGlobalContentManager)
            {
                // The shared global manager is left loaded because other modes use the same
                // assets.
                Content.Unload();
            }
            fgLogger.Log("GameModeUnload: " + GetType().Name);
        }

        //--------------------------------------------------------------------------------------------------
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // Managers receive the frame time as seconds in a float instead of the GameTime.
            float delta_time = (float)(gameTime.ElapsedGameTime.TotalSeconds);
            foreach (fgManager fgm in _managers)
            {
                fgm.Draw(delta_time);
            }
        }

        //--------------------------------------------------------------------------------------------------
        public override void PostDraw(float delta_time)
        {
            base.PostDraw(delta_time);
            foreach (fgManager fgm in _managers)
            {
                fgm.PostDraw(delta_time);
            }
        }

        //--------------------------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------------------------
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            foreach (fgManager fgm in _managers)
            {
                // Each manager gets the same focus and cover flags as the screen.
                fgm.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            }
        }
        public virtual void DebugDraw()
        {
        }

        //--------------------------------------------------------------------------------------------------
    }
}
