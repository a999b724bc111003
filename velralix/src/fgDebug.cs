/*
 * Debug overlay that keeps a row of clickable buttons along the bottom of the screen and a set of
 * debug menus, each opened by its own key. Update hit-tests the buttons against the mouse and
 * handles menu keys. PostDraw draws the buttons, and DebugDraw draws the menus, a mouse crosshair
 * and coordinates. It also offers line, rectangle, point and text helpers over PrimitiveBatch and
 * SpriteBatch, where b_batch says whether the caller has already begun the batch. Get returns the
 * most recently constructed instance, and Initialize must run before any drawing because it
 * creates the font and both batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace velralix
{
    public class fgDebug : fgLib
    {
        /// <summary>
        /// Gates both the hit-testing in Update and the drawing in PostDraw.
        /// </summary>
        public bool ButtonsEnabled = true;

        public List<fgDebugButton> Buttons = new List<fgDebugButton>();
        /// <summary>
        /// Cleared at the start of every Update and set when the cursor lies inside any button
        /// rectangle, whether or not a mouse button is pressed.
        /// </summary>
        public bool MouseOverButton = false;

        SpriteFont _font = null;
        SpriteBatch _sprite_batch = null;

        /// <summary>
        /// Overwritten by each constructor call, so only the last constructed instance is reachable
        /// through Get.
        /// </summary>
        static fgDebug _p_this = null;
        public static fgDebug Get { get { return _p_this; } }

        PrimitiveBatch _primitive_batch = null;
        public PrimitiveBatch PrimitiveBatch { get { return _primitive_batch; } }
        
        /// <summary>
        /// Button callbacks receive which mouse button triggered them.
        /// </summary>
        public delegate void fgBtnFunc(fgInput.EMouseButton btn);
        public delegate void fgDebugFunc();
        public class fgDebugButton
        {
            /// <summary>
            /// Side length in pixels of every square button; AddfgDebugButton uses it for both the
            /// size and the bottom margin.
            /// </summary>
            public const int Size = 30;
            public Rectangle ButtonRect;
            public fgBtnFunc Func;
            public string Text;
        }

        public List<fgDebugMenu> DebugMenus = new List<fgDebugMenu>();
        public class fgDebugMenu
        {
            public Keys Key;
            public string Name = "?";
            public fgDebugFunc FuncRefresh;
            public fgDebugFunc FuncDraw;
            /// <summary>
            /// Update opens a menu from its key only while no menu is active. Backspace clears this
            /// flag.
            /// </summary>
            public bool Active;
        }

        /// <summary>
        /// Toggled by the quote key. While false, Update skips all menu handling and DebugDraw
        /// draws nothing.
        /// </summary>
        bool DebugMenusEnable = false;

        public SpriteFont DebugFont { get { return _font; } }

        public fgDebug(int uo) : base(uo)
        {
            // The base constructor receives uo unchanged.
            _p_this = this;
        }

        public override void Initialize()
        {
 	        base.Initialize();
            _sprite_batch = new SpriteBatch(this.GraphicsDevice);
            // Loads the default font that every DrawText overload without a font argument uses, so
            // text drawing depends on Initialize having run.
            _font = Game.Content.Load<SpriteFont>("font/DebugFont");
            _primitive_batch = new PrimitiveBatch(this.GraphicsDevice);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            MouseOverButton = false;
            if (ButtonsEnabled)
            {
                int x = Mouse.GetState().X;
                int y = Mouse.GetState().Y;
                foreach (var btn in Buttons)
                {
                    // Buttons are tested in list order, and each break leaves the whole loop. At
                    // most one callback fires per frame, and left is checked before middle and
                    // right. If left and right are pressed together, only left is reported.
                    if (btn.ButtonRect.Contains(x, y))
                    {
                        MouseOverButton = true;
                        if (fgInput.Get.IsMouseButtonPressed(fgInput.EMouseButton.LeftButton))
                        {
                            btn.Func(fgInput.EMouseButton.LeftButton);
                            break;
                        }
                        if (fgInput.Get.IsMouseButtonPressed(fgInput.EMouseButton.MiddleButton))
                        {
                            btn.Func(fgInput.EMouseButton.MiddleButton);
                            break;
                        }
                        if (fgInput.Get.IsMouseButtonPressed(fgInput.EMouseButton.RightButton))
                        {
                            btn.Func(fgInput.EMouseButton.RightButton);
                            break;
                        }
                    }
                }
            }

            // The quote key switches menu mode on and off.
            if (fgInput.Get.IsKeyPressed(Keys.OemQuotes))
            {
                DebugMenusEnable = !DebugMenusEnable;
            }
            if (DebugMenusEnable)
            {
                // Computed once before the loop below. If no menu is open and two menu keys are
                // pressed in the same frame, both open.
                bool b_any_active = false;
                for (int i = 0; i < DebugMenus.Count; i++)
                {
                    if (DebugMenus[i].Active)
                    {
                        b_any_active = true;
                    }
                }
                for (int i = 0; i < DebugMenus.Count; i++)
                {
                    // A menu opened here is handled by the block below in the same pass, so it
                    // receives its first refresh this frame, or closes at once if Backspace is
                    // also pressed.
                    if (!DebugMenus[i].Active && fgInput.Get.IsKeyPressed(DebugMenus[i].Key) && b_any_active == false)
                    {
                        DebugMenus[i].Active = true;
                    }

                    if (DebugMenus[i].Active)
                    {
                        // Backspace closes every active menu and skips that menu's refresh for
                        // this frame.
                        if(fgInput.Get.IsKeyPressed(Keys.Back))
                        {
                            DebugMenus[i].Active = false;
                        }
                        else if (DebugMenus[i].FuncRefresh != null)
                            DebugMenus[i].FuncRefresh();
                    }
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws all buttons inside one Begin/End on the game's shared SpriteBatch, using the
        /// resolution transform so the rectangles and labels scale with the screen.
        /// </summary>
        public override void PostDraw(float delta_time)
        {
            base.PostDraw(delta_time);
            if (ButtonsEnabled)
            {
                fgGame.Get.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Resolution.GetTransformationMatrix());

                int x = Mouse.GetState().X;
                int y = Mouse.GetState().Y;
                int counter = 0;
                foreach (var btn in Buttons)
                {
                    // Red while hovered, light gray otherwise. The label uses the same colour.
                    Color c = btn.ButtonRect.Contains(x, y) ? Color.Red : Color.LightGray;
                    fgGame.Get.SpriteBatch.Draw(fgDraw.Get.BlankTexture, btn.ButtonRect, c);
                    // Labels sit above their button, and odd-indexed labels are raised a further
                    // 10 pixels so neighbouring labels are staggered. For example, button 0's
                    // label is centred at Top-8 and button 1's at Top-18.
                    Get.DrawText(new Vector2(btn.ButtonRect.Center.X, btn.ButtonRect.Top - 8 + (counter % 2 == 1 ? -10 : 0)), btn.Text, c, TextAlignment.Center);
                    counter++;
                }

                fgGame.Get.SpriteBatch.End();
            }
        }

        /// <summary>
        /// Draws only in menu mode. The game mode's own debug drawing runs first, so the overlay
        /// text and crosshair appear on top of it.
        /// </summary>
        public void DebugDraw()
        {
            if (DebugMenusEnable)
            {
                if (fgGame.Get.GameMode != null)
                {
                    fgGame.Get.GameMode.DebugDraw();
                }

                Get.DrawText(new Vector2(2, 40), "Sq: Show/Hide Debug Menu");

                Vector2 mouse_pos = fgInput.Get.GetMousePos();
                this.PrimitiveBatch.Begin(PrimitiveType.TriangleList);
                // A 20x2 red bar and a 2x20 green bar centred on the cursor form a crosshair. Both
                // go into the single TriangleList batch begun above, which is why b_batch is true.
                DrawFillRectangle(new Rectangle((int)mouse_pos.X - 10, (int)mouse_pos.Y - 1, 20, 2), Color.Red, true);
                DrawFillRectangle(new Rectangle((int)mouse_pos.X - 1, (int)mouse_pos.Y - 10, 2, 20), Color.Green, true);
                this.PrimitiveBatch.End();

                if (Mouse.GetState().MiddleButton == ButtonState.Pressed)
                {
                    // Shows the pixel position followed by its fraction of the screen size. At X
                    // 640 on a 1280-wide screen, the fraction reads 0.50.
                    DrawText(mouse_pos, mouse_pos.X + " " + mouse_pos.Y + string.Format(" ({0:0.00} {1:0.00})", mouse_pos.X / fgGame.ScreenWidth, mouse_pos.Y / fgGame.ScreenHeight), Color.White);
                }

                // Every active menu runs its draw callback and writes its header at the same spot
                // (3,70). When none is active, all menus are listed instead, one per 10 pixels
                // starting at y=70.
                bool active = false;
                for (int i = 0; i < DebugMenus.Count; i++)
                {
                    if (DebugMenus[i].Active)
                    {
                        active = true;
                        if (DebugMenus[i].FuncDraw != null)
                            DebugMenus[i].FuncDraw();
                        DrawText(new Vector2(3, 70), DebugMenus[i].Key + ": " + DebugMenus[i].Name + "   BackSpace : Close");
                    }
                }

                if (!active)
                {
                    for (int i = 0; i < DebugMenus.Count; i++)
                    {
                        DrawText(new Vector2(3, 70 + (i * 10)), DebugMenus[i].Key + ": " + DebugMenus[i].Name);
                    }
                }
            }
        }

        /// <summary>
        /// BeginBatchLines and EndBatch bracket a group of line calls made with b_batch true, so
        /// they share one LineList batch. The overload with a matrix passes it on to the batch.
        /// </summary>
        public void BeginBatchLines() { BeginBatchLines(Matrix.Identity); }

        public void BeginBatchLines(Matrix m)
        {
            this.PrimitiveBatch.Begin(PrimitiveType.LineList, m);
        }

        public void EndBatch()
        {
            this.PrimitiveBatch.End();
        }

        /// <summary>
        /// Outlines the rectangle with four lines, going top-left, bottom-left, bottom-right,
        /// top-right and back. With b_batch false each line begins and ends its own batch. With
        /// b_batch true a LineList batch must already be open.
        /// </summary>
        public void DrawRectangle(Rectangle rectangle, Color c, bool b_batch)
        {
            float left = (float)rectangle.X;
            float top = (float)rectangle.Y;
            float right = left + (float)rectangle.Width;
            float bottom = top + (float)rectangle.Height;
            
            DrawLine(new Vector2(left, top), new Vector2(left, bottom), c, b_batch);
            DrawLine(new Vector2(left, bottom), new Vector2(right, bottom), c, b_batch);
            DrawLine(new Vector2(right, bottom), new Vector2(right, top), c, b_batch);
            DrawLine(new Vector2(right, top), new Vector2(left, top), c, b_batch);
        }

        /// <summary>
        /// Fills the rectangle with two triangles, six vertices in all. With b_batch true the
        /// caller must already have begun a TriangleList batch, as DebugDraw does.
        /// </summary>
        public void DrawFillRectangle(Rectangle rectangle, Color c, bool b_batch)
        {
            float left = (float)rectangle.X;
            float top = (float)rectangle.Y;
            float right = left + (float)rectangle.Width;
            float bottom = top + (float)rectangle.Height;

            if(!b_batch)
                this.PrimitiveBatch.Begin(PrimitiveType.TriangleList);

            this.PrimitiveBatch.AddVertex(new Vector2(left, top), c);
            this.PrimitiveBatch.AddVertex(new Vector2(right, top), c);
            this.PrimitiveBatch.AddVertex(new Vector2(left, bottom), c);

            this.PrimitiveBatch.AddVertex(new Vector2(left, bottom), c);
            this.PrimitiveBatch.AddVertex(new Vector2(right, top), c);
            this.PrimitiveBatch.AddVertex(new Vector2(right, bottom), c);

            if(!b_batch)
                this.PrimitiveBatch.End();
        }

        public void DrawLine(Vector2 start, Vector2 end, bool b_batch)
        {
            DrawLine(start, end, Color.White, b_batch);
        }

        /// <summary>
        /// b_batch chooses between a self-contained draw and adding the two vertices to the
        /// caller's open batch.
        /// </summary>
        public void DrawLine(Vector2 start, Vector2 end, Color col, bool b_batch)
        {
            if (!b_batch)
                DrawLine(start, end, col, col);
            else
                DrawLineBatch(start, end, col, col);
        }

        /// <summary>
        /// Always begins and ends its own LineList batch, so it must not be called while another
        /// PrimitiveBatch batch is open. Colours are given per end point.
        /// </summary>
        public void DrawLine(Vector2 start, Vector2 end, Color col1, Color col2)
        {
            this.PrimitiveBatch.Begin(PrimitiveType.LineList);
            DrawLineBatch(start, end, col1, col2);
            this.PrimitiveBatch.End();
        }

        /// <summary>
        /// Adds only the two end vertices and assumes a LineList batch is already begun.
        /// </summary>
        public void DrawLineBatch(Vector2 start, Vector2 end, Color col1, Color col2)
        {
            this.PrimitiveBatch.AddVertex(start, col1);
            this.PrimitiveBatch.AddVertex(end, col2);
        }

        public void DrawPoint(Vector2 p, bool b_batch) { DrawPoint(p, Color.White, b_batch); }
        public void DrawPoint(Vector2 p, Color color, bool b_batch) { DrawPoint(p, color, 3, b_batch); }
        /// <summary>
        /// Draws a plus sign through p, with arms reaching 2.5 pixels on each side, so each line is
        /// 5 pixels long.
        /// </summary>
        public void DrawCross(Vector2 p, Color color, bool b_batch)
        {
            float s = 2.5f;
            DrawLine(p - new Vector2(-s, 0), p - new Vector2(s, 0), color, b_batch);
            DrawLine(p - new Vector2(0, -s), p - new Vector2(0, s), color, b_batch);
        }

        /// <summary>
        /// Draws the outline of a square of side size centred on p. With size 3, the corners lie
        /// 1.5 pixels from p on each axis.
        /// </summary>
        public void DrawPoint(Vector2 p, Color color, float size, bool b_batch)
        {
            DrawLine(p - new Vector2(-size / 2, -size / 2), p - new Vector2(size / 2, -size / 2), color, b_batch);
            DrawLine(p - new Vector2(-size / 2, -size / 2), p - new Vector2(-size / 2, size / 2), color, b_batch);
            DrawLine(p - new Vector2(size / 2, size / 2), p - new Vector2(size / 2, -size / 2), color, b_batch);
            DrawLine(p - new Vector2(size / 2, size / 2), p - new Vector2(-size / 2, size / 2), color, b_batch);
        }

        /// <summary>
        /// Each string overload fills in defaults and passes on to the final one: left alignment,
        /// scale 1, the debug font and this class's own SpriteBatch, with Begin/End called
        /// internally.
        /// </summary>
        public void DrawText(Vector2 pos, string output, Color c)
        {
            DrawText(pos, output, c, TextAlignment.Left, _font);
        }

        public void DrawText(Vector2 pos, string output, Color c, TextAlignment ta)
        {
            DrawText(pos, output, c, ta, _font);
        }

        public void DrawText(Vector2 pos, string output, Color c, TextAlignment ta, SpriteFont font)
        {
            DrawText(pos, output, c, ta, 1, font);
        }

        public void DrawText(Vector2 pos, string output, Color c, TextAlignment ta, float scale, SpriteFont font)
        {
            DrawText(pos, output, c, ta, scale, font, _sprite_batch);
        }

        public void DrawText(Vector2 pos, string output, Color c, TextAlignment ta, float scale, SpriteFont font, SpriteBatch sb)
        {
            DrawText(pos, output, c, ta, scale, font, sb, true);
        }

        /// <summary>
        /// The origin always centres the text vertically on pos.Y. X is 0 for left alignment, the
        /// full width for right and half the width for centre, truncated to whole pixels. A 41x14
        /// centred string gives the origin (20,7). Passing b_call_begin as false lets a caller draw
        /// into a SpriteBatch it has already begun.
        /// </summary>
        public void DrawText(Vector2 pos, string output, Color c, TextAlignment ta, float scale, SpriteFont font, SpriteBatch sb, bool b_call_begin)
        {
            Vector2 origin = Vector2.Zero;
            Vector2 text_size = font.MeasureString(output);
            origin.Y = (int)(text_size.Y / 2);
            if (ta == TextAlignment.Right)
                origin.X = text_size.X;
            else if (ta == TextAlignment.Center)
                origin.X = (int)(text_size.X / 2);

            if (b_call_begin)
                sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Resolution.GetTransformationMatrix());
            
            sb.DrawString(font, output, pos, c, 0f, origin, scale, SpriteEffects.None, 0.5f);

            if (b_call_begin)
                sb.End();
        }

        public void DrawText(Vector2 pos, StringBuilder output, Color c)
        {
            DrawText(pos, output, c, TextAlignment.Left, 1, _font, _sprite_batch);
        }

        public void DrawText(Vector2 pos, StringBuilder output, Color c, TextAlignment ta, float scale, SpriteFont font)
        {
            DrawText(pos, output, c, ta, scale, font, _sprite_batch);
        }

        public void DrawText(Vector2 pos, StringBuilder output, Color c, TextAlignment ta, SpriteFont font)
        {
            DrawText(pos, output, c, ta, 1, font, _sprite_batch);
        }


        /// <summary>
        /// Unlike the string version, left and right alignment keep origin.Y at 0, so pos marks the
        /// top edge. Centre uses the exact half size on both axes. This overload always begins and
        /// ends sb itself.
        /// </summary>
        public void DrawText(Vector2 pos, StringBuilder output, Color c, TextAlignment ta, float scale, SpriteFont font, SpriteBatch sb)
        {
            Vector2 origin = Vector2.Zero;
            Vector2 text_size = font.MeasureString(output);
            if (ta == TextAlignment.Right)
                origin.X = text_size.X;
            else if (ta == TextAlignment.Center)
                origin = text_size / 2;

            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, Resolution.GetTransformationMatrix());
            sb.DrawString(font, output, pos, c, 0f, origin, scale, SpriteEffects.None, 0.5f);
            sb.End();
        }

        public void DrawText(Vector2 pos, string output)
        {
            DrawText(pos, output, Color.White);
        }

        /// <summary>
        /// Casts the base Game to fgGame, so this component assumes it was created for an fgGame.
        /// </summary>
        public fgGame Game { get { return (fgGame)base.Game; } }

        public void AddfgDebugButton(string text, fgBtnFunc func)
        {
            // Places buttons in one row, 60 pixels apart starting at x=150, and 5 pixels above the
            // bottom edge. The third button added sits at x=270, and on a 720-high screen its top
            // is y=685. The position is fixed when the button is added.
            Rectangle r = new Rectangle(150 + Buttons.Count * 60, fgGame.ScreenSize.Height - fgDebugButton.Size - 5, fgDebugButton.Size, fgDebugButton.Size);
            Buttons.Add(new fgDebugButton { ButtonRect = r, Text = text, Func = func });
        }

        public void AddDebugMenu(Keys key, string name, fgDebugFunc func_refresh, fgDebugFunc func_draw)
        {
            AddDebugMenu(key, name, func_refresh, func_draw, false);
        }

        /// <summary>
        /// state sets whether the menu starts open. Menus are appended, so the list order is the
        /// order DebugDraw shows them in.
        /// </summary>
        public void AddDebugMenu(Keys key, string name, fgDebugFunc func_refresh, fgDebugFunc func_draw, bool state)
        {
            DebugMenus.Add(new fgDebugMenu { Key = key, FuncRefresh = func_refresh, FuncDraw = func_draw, Name = name, Active = state });
        }
    }
}
