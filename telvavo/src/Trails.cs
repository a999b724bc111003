/*
 * Keeps the live Trail objects. NewTrail creates and registers one, DeleteTrail unregisters it,
 * and Update, Draw and DebugDraw call each trail in creation order. Because these loops use
 * foreach over the list, DeleteTrail must not be called from inside a trail's Refresh or Draw, or
 * the enumeration throws.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using velralix;

namespace telvavo
{
    public class Trails : fgManager
    {
        List<Trail> _trails = new List<Trail>();

        public Trails()
        {

        }

        public Trail NewTrail()
        {
            Trail t = new Trail();
            _trails.Add(t);

            return t;
        }

        public void DeleteTrail(Trail t)
        {
            // Removing an unknown trail does nothing.
            _trails.Remove(t);
        }

        public override void Update(float delta_time)
        {
            base.Update(delta_time);

            foreach(Trail t in _trails)
            {
                t.Refresh(delta_time);
            }
        }

        public void DebugDraw()
        {
            foreach (Trail t in _trails)
            {
                t.DebugDraw();
            }
        }

        public override void Draw(float delta_time)
        {
            base.Draw(delta_time);

            foreach(Trail t in _trails)
            {
                t.Draw();
            }
        }
    }
}
