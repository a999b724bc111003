/*
 * Queues asset names and loads them a few at a time through fgGame.Get.TryLoadContent, so loading
 * can be spread over many frames. Update records the queue size on its first call. It then takes
 * items off the front of the queue until _min_elapsed_ms has passed or the queue is empty.
 * LoadedValue compares the remaining count with that recorded size to give progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;
using Microsoft.Xna.Framework.Content;

namespace velralix
{
    public class fgContentLoader
    {
        private ContentManager          _content;
        List<string>                    _rsc_to_load = new List<string>();
        /// <summary>
        /// Stays -1 until the first Update, which is how LoadedValue tells that no progress has
        /// been measured yet.
        /// </summary>
        int                             _initial_count = -1;
        /// <summary>
        /// Per-Update time budget in milliseconds. It is 1 by default, so each Update loads at
        /// least one item and then keeps going only while under 1 ms.
        /// </summary>
        int                             _min_elapsed_ms;


        public fgContentLoader(ContentManager content)
        {
            _content        = content;
            _min_elapsed_ms = 1;
        }

        public void Add(string rsc)
        {
            _rsc_to_load.Add(rsc);
        }

        /// <summary>
        /// When prefix is null no names are added at all; otherwise every name is queued with
        /// prefix in front of it.
        /// </summary>
        public void Add(List<string> rsc_to_load, string prefix)
        {
            for (int ir = 0; ir < rsc_to_load.Count; ir++)
            {
                if (prefix != null)
                {
                    _rsc_to_load.Add(prefix + rsc_to_load[ir]);
                }
            }
        }

        public bool     FullyLoaded { get { return _rsc_to_load.Count == 0; } }
        /// <summary>
        /// Fraction loaded, which stays 0 until the first Update. For example, 10 queued with 4
        /// left gives 0.6, and an empty queue gives 1.
        /// </summary>
        public float    LoadedValue { get { if (_initial_count == -1) return 0; if (_initial_count == 0) return 1; return 1f-(float)(_rsc_to_load.Count) / (float)(_initial_count); } }

        public void Update()
        {
            if (_initial_count == -1)
            {
                _initial_count = _rsc_to_load.Count;
            }
            Stopwatch start = Stopwatch.StartNew();
            // Because this is a do-while, every call loads one item even if the budget is already
            // used up.
            do
            {
                _LoadNextItem();
            } while (start.ElapsedMilliseconds < _min_elapsed_ms && !FullyLoaded);
        }


        void  _LoadNextItem()
        {
            if (_rsc_to_load.Count > 0)
            {
                // The return value is ignored, so the call is made only to get the asset loaded.
                fgGame.Get.TryLoadContent<object>(_content, _rsc_to_load[0]);
                // The item is removed only after its load attempt, so FullyLoaded becomes true
                // once the last item has been tried.
                _rsc_to_load.RemoveAt(0);
            }
        }
    }

}
