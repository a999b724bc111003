/*
 * Menu item that draws an image instead of text. GenerateText loads the texture the first time it
 * runs, using the first space-separated word of Id, and retries under "dlg/" if that load returns
 * null. It takes the source rectangle from four more words or uses the whole texture. Draw and
 * ComputeBoundingRectangle both centre that rectangle on Pos. ForceReload clears the texture so
 * the next GenerateText loads it again.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace velralix
{
    public class fgMenuImage : fgMenuText
    {
        Texture2D       _texture              = null;
        Rectangle       _rect                 = new Rectangle();

        public fgMenuImage(){}
        public void ForceReload() { _texture = null; }
        public fgMenuImage(string rsc_name, Vector2 pos) : base(rsc_name, pos, TextAlignment.Center){}

        public override void GenerateText(List<fgTextVariables> ltv)
        {
            if (_texture == null)
            {
                var    values = Id.Split(' ');
                _generated_text = "";
                _texture       = fgGame.Get.TryLoadContent<Texture2D>(values[0]);
                if (_texture == null)
                {
                    _texture = fgGame.Get.TryLoadContent<Texture2D>("dlg/" + values[0]);
                }
                if (values.Length == 5)
                {
                    // Example: an Id such as "icons 0 32 16 16" uses a 16x16 source area at x 0, y
                    // 32. Any other word count uses the whole texture.
                    _rect  = new Rectangle(Convert.ToInt32(values[1]), Convert.ToInt32(values[2]), Convert.ToInt32(values[3]), Convert.ToInt32(values[4]));
                }else if (_texture != null)
                {
                    _rect = new Rectangle(0, 0, _texture.Width, _texture.Height);
                }
            }
        }

        public override void Draw(fgMenuDialog dialog, SpriteBatch sb, Vector2 pos_dlg, byte alpha) 
        { 
            if (_texture != null)
            {
                // The byte alpha scales the colour, so 255 gives the full Color and 128 about
                // half.
                sb.Draw(_texture, Pos + pos_dlg - new Vector2(_rect.Width/2, _rect.Height/2), _rect, Color * (alpha / 255f)); 
            }
        }
        public override Rectangle ComputeBoundingRectangle() 
        {
            return new Rectangle((int)Pos.X-_rect.Width/2, (int)Pos.Y - _rect.Height/2, _rect.Width, _rect.Height);
        }
    }
}
