/*
 * Keeps an ordered list of game items, refreshes each one on every update, and draws them all
 * inside a single sprite batch using the resolution transform. The order in which items are added
 * sets the order of refresh, drawing and ball handling. Clear terminates every item before
 * emptying the list.
 */
using System.Collections.Generic;
using velralix;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace telvavo
{
    public class Items : fgManager
    {
        List<ItemBase> _items = new List<ItemBase>();
        public List<ItemBase> ItemsList
        {
            get { return _items; }
        }

        public bool TeleporterMustGoFast = false; 

        public Items()
        {
        }

        public override void Update(float delta_time)
        {
            base.Update(delta_time);

            for (int i = 0; i < _items.Count; i++)
            {
                ItemBase ib = _items[i];

                ib.Refresh(delta_time);
            }
        }

        public void PrepareForGame()
        {
        }

        public override void Draw(float delta_time)
        {
            base.Draw(delta_time);

            ProfInfo p = fgProfile.Get.BeginProf(" Items.Draw");
            SpriteBatch spriteBatch = fgGame.Get.SpriteBatch;
            // Deferred sorting draws items in list order, so later items appear over earlier ones.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, velralix.Resolution.GetTransformationMatrix());
            for (int i = 0; i < _items.Count; i++)
            {
                ItemBase ib = _items[i];

                ib.Draw(spriteBatch);
            }

            spriteBatch.End();
            // The profiling span is closed only after the batch has ended, so it includes the
            // flush.
            p.EndProf();
        }

        public void AddItem(ItemBase ib)
        {
            _items.Add(ib);
        }

        public void Clear()
        {
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].Term();
            }

            _items.Clear();
        }

        /// <summary>
        /// Items are checked in list order. Wind and BlackHole act on the ball but never stop the
        /// walk. The first Teleporter that reports true ends it. For example, with [Wind,
        /// Teleporter, BlackHole] and a handling teleporter, the wind is applied, the method
        /// returns true, and the black hole is skipped.
        /// </summary>
        public bool ManageBallCurve(Ball b)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i] is Teleporter)
                {
                    if (((Teleporter)_items[i]).ManageBall(b, true) == true)
                    {
                        return true;
                    }
                }
                else if (_items[i] is Wind || _items[i] is BlackHole)
                {
                    _items[i].ManageBall(b);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first Teleporter in list order, or null if the list has none.
        /// </summary>
        public Teleporter FindTeleporter()
        {
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i] is Teleporter)
                {
                    return (Teleporter)_items[i];
                }
            }

            return null;
        }
    }
}
