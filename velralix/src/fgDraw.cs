/*
 * Immediate-mode drawing helpers for an XNA Framework game, built around one fgDraw component that
 * the constructor registers as the static instance returned by Get. Initialize must run before any
 * drawing, because it loads the blank texture, builds the camera matrices, creates the shared
 * BasicEffect and fills the round-line list. Begin2D, AddVertex and End2D batch 2D vertices into a
 * fixed array and draw them with that effect or a caller's effect. Draw3DLine, the model helpers
 * and DebugCube reconfigure the same BasicEffect, so each sets every field it depends on before
 * applying it. fgDrawSprite wraps a texture region and forwards to the static SpriteBatch helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace velralix
{
    public class fgDraw : fgLib
    {
        public RenderTarget2D BackBuffer
        {
            get;
            set;
        }
        /// <summary>
        /// Capacity of the 2D batch; AddVertex does not grow the array, so a Begin2D/End2D batch
        /// must stay at or under 1024 vertices.
        /// </summary>
        const int _max_vertices_per_draw = 1024;
        VertexPositionColorTexture[] _vertices = new VertexPositionColorTexture[_max_vertices_per_draw];
        /// <summary>
        /// Set by each constructor call, so the most recently constructed fgDraw is the one Get
        /// returns; Get is null until one exists.
        /// </summary>
        static fgDraw _p_this = null;
        BasicEffect _basic_effect;
        Effect _cur_effect;

        int _current_vertex;
        bool _b_begin_called;
        PrimitiveType _prim_type;
        Matrix _projection_3d;
        Matrix _view;
        Matrix _view_proj_2d;
        /// <summary>
        /// With XNA's row-vector convention, a -90 degree X rotation sends +Z to +Y and +Y to -Z;
        /// both model helpers apply it after the bone transforms.
        /// </summary>
        Matrix _fbx_transform;
        public Texture2D BlankTexture;

        RoundLineManager _round_line_manager = new RoundLineManager();
        /// <summary>
        /// Read only in Initialize to decide how many RoundLine entries to preallocate, so changing
        /// it afterwards has no effect on the list DrawCurve writes into.
        /// </summary>
        public int NB_ROUND_LINES = 1;
        List<RoundLine> _round_lines = new List<RoundLine>();
        public static fgDraw Get { get { return _p_this; } }

        public Matrix Projection3D
        {
            get { return _projection_3d; }
            set { _projection_3d = value; }
        }
        public Matrix View
        {
            get { return _view; }
            set { _view = value; }
        }
        public BasicEffect BasicEffect { get { return _basic_effect; } }
        public Matrix ViewProj2D { get { return _view_proj_2d; } }
        public List<RoundLine> RoundLines { get { return _round_lines; } }
        public fgDraw(int uo)
            : base(uo)
        {
            _p_this = this;
        }
        /// <summary>
        /// The order matters: _InitMatrices must fill the projection and view fields before the
        /// effect copies them, because Matrix is a struct and the effect keeps its own values.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            BlankTexture = fgGame.Get.Content.Load<Texture2D>("blank");
            _InitMatrices();
            _basic_effect = new BasicEffect(base.Game.GraphicsDevice);
            _basic_effect.TextureEnabled = true;
            _basic_effect.Projection = Projection3D;
            _basic_effect.World = Matrix.Identity;
            _basic_effect.View = View;

            for (int i = 0; i < NB_ROUND_LINES; i++)
                _round_lines.Add(new RoundLine(0.0f, 0.0f, 0.0f, 0.0f));
            _round_line_manager.Init(base.Game.GraphicsDevice, base.Game.Content);
        }

        /// <summary>
        /// Sizes the 3D projection from the viewport at call time, e.g. 1280x720 gives an aspect of
        /// 1.777; the camera sits at (10,10,40) looking at the origin, with near and far planes at
        /// 1 and 1000.
        /// </summary>
        void _InitMatrices()
        {
            Viewport viewport = this.GraphicsDevice.Viewport;

            float aspectRatio = viewport.Width / (float)this.GraphicsDevice.Viewport.Height;

            _projection_3d = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f),
                aspectRatio,
                1.0f, 1000.0f);


            _view = Matrix.CreateLookAt(new Vector3(10.0f, 10.0f, 40.0f), Vector3.Zero, Vector3.Up);
            // Pixel-space projection with y growing downward (top = 0, bottom = viewport height),
            // fixed at the viewport size seen during Initialize; the round-line drawing uses it.
            _view_proj_2d = Matrix.CreateOrthographicOffCenter(0, base.Game.GraphicsDevice.Viewport.Width, base.Game.GraphicsDevice.Viewport.Height, 0, 0, 1);
            _fbx_transform = Matrix.CreateRotationX(-MathHelper.PiOver2);
        }

        protected override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>
        /// Draws a caller-built array once per pass of the effect's current technique, and returns
        /// early on fewer than 3 vertices.
        /// </summary>
        public void DrawVertices(PrimitiveType prim_type, VertexPositionColorTexture[] vertices, Effect effect)
        {
            if (vertices.Length < 3)
                return;


            base.Game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            RenderTargetBinding rtb = base.Game.GraphicsDevice.GetRenderTargets().FirstOrDefault();
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                effect.CurrentTechnique.Passes[i].Apply();
                // The primitive count follows the primitive type: 9 vertices give 3 triangles of a
                // list, 7 of a strip. Leftover vertices are ignored.
                base.Game.GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(prim_type, vertices, 0, PrimitiveCount(prim_type, vertices.Length));
            }
        }


        /// <summary>
        /// Start drawing 2D stuff
        /// </summary>
        /// <param name="prim_type">Primitive type</param>
        /// <param name="texture">Texture to use</param>
        public void Begin2D(PrimitiveType prim_type, Texture2D texture)
        {
            Begin2D(prim_type, texture, Matrix.Identity, null);
        }

        /// <summary>
        /// Start drawing 2D stuff with a 2d tranformation matrix
        /// </summary>
        /// <param name="prim_type">Primitive type</param>
        /// <param name="texture">Texture</param>
        /// <param name="world">2d transformation matrix</param>
        public void Begin2D(PrimitiveType prim_type, Texture2D texture, Matrix world)
        {
            Begin2D(prim_type, texture, world, null);
        }

        /// <summary>
        /// Start drawing 2D stuff with an effect
        /// </summary>
        /// <param name="prim_type">Primitive type</param>
        /// <param name="texture">Texture</param>
        /// <param name="effect">Effect to use</param>
        public void Begin2D(PrimitiveType prim_type, Texture2D texture, Effect effect)
        {
            Begin2D(prim_type, texture, Matrix.Identity, effect);
        }

        /// <summary>
        /// Start drawing 2D stuff with a 2d tranformation matrix and an effect
        /// </summary>
        /// <param name="prim_type">Primitive type</param>
        /// <param name="texture">Texture</param>
        /// <param name="world">2d transformation matrix</param>
        /// <param name="effect">Effect to use</param>
        public void Begin2D(PrimitiveType prim_type, Texture2D texture, Matrix world, Effect effect)
        {
            // Resets the batch so AddVertex writes from index 0 and End2D later draws with the
            // primitive type chosen here.
            _current_vertex = 0;
            _b_begin_called = true;
            _prim_type = prim_type;

            base.Game.GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            if (effect == null)
            {
                // A RenderTarget2D is a Texture2D, so when one is bound the projection matches its
                // size rather than the viewport's; e.g. a 512x256 target maps pixel (256,128) to
                // the clip-space centre.
                Texture2D text = base.Game.GraphicsDevice.GetRenderTargets().Length > 0 ? base.Game.GraphicsDevice.GetRenderTargets()[0].RenderTarget as Texture2D : null;
                _basic_effect.Projection = Matrix.CreateOrthographicOffCenter(0, text != null ? text.Width : base.Game.GraphicsDevice.Viewport.Width, text != null ? text.Height : base.Game.GraphicsDevice.Viewport.Height, 0, 0, 1);
                _basic_effect.World = world;
                _basic_effect.View = Matrix.Identity;
                _basic_effect.Texture = texture;
                _basic_effect.VertexColorEnabled = true;
                _basic_effect.TextureEnabled = texture != null;

                _cur_effect = _basic_effect;
            }
            else
            {
                _cur_effect = effect;
            }
            // Only the first pass is applied, and End2D draws without re-applying, so an effect
            // with several passes is drawn with pass 0 alone.
            _cur_effect.CurrentTechnique.Passes[0].Apply();
        }

        /// <summary>
        /// Ad another vertex to the waiting queue
        /// </summary>
        /// <param name="pos">Position</param>
        /// <param name="c">Color</param>
        public void AddVertex(Vector2 pos, Vector2 uv, Color c)
        {
            // Vertices lie at z = 0, which the orthographic projection in Begin2D keeps inside its
            // 0-to-1 depth range.
            _vertices[_current_vertex].Position = new Vector3(pos, 0);
            _vertices[_current_vertex].TextureCoordinate = uv;
            _vertices[_current_vertex].Color = c;
            _current_vertex++;
        }
        public void AddVertex(Vector2 pos, Vector2 uv)
        {
            AddVertex(pos, uv, Color.White);
        }

        public void AddVertex(Vector2 pos)
        {
            AddVertex(pos, Vector2.Zero, Color.White);
        }
        public void AddVertex(Vector2 pos, Color c)
        {
            AddVertex(pos, Vector2.Zero, c);
        }

        /// <summary>
        /// End the drawing
        /// </summary>
        public void End2D()
        {
            // Draws the whole batch in one call with the pass that Begin2D applied.
            _b_begin_called = false;
            // The primitive count follows the primitive type: 6 vertices give 4 triangles of a
            // strip, 2 of a list. With too few vertices for one primitive nothing is drawn.
            int nb_primitives = PrimitiveCount(_prim_type, _current_vertex);
            if (nb_primitives > 0)
                base.Game.GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(_prim_type, _vertices, 0, nb_primitives);
            // Clears the effect reference so nothing from this batch is reused; the next batch
            // needs a new Begin2D.
            _cur_effect = null;
        }

        /// <summary>
        /// Maps a vertex count to the number of complete primitives for the given type; leftover
        /// vertices that do not complete a primitive are dropped.
        /// </summary>
        static int PrimitiveCount(PrimitiveType prim_type, int nb_vertices)
        {
            switch (prim_type)
            {
                case PrimitiveType.TriangleList: return nb_vertices / 3;
                case PrimitiveType.LineList: return nb_vertices / 2;
                case PrimitiveType.LineStrip: return nb_vertices - 1;
                // The default case covers TriangleStrip: 5 vertices give 3 triangles, while 0 or 1
                // vertices give a negative count, which End2D screens out.
                default: return nb_vertices - 2;
            }
        }

        /// <summary>
        /// Draw a texture centered on a position
        /// </summary>
        /// <param name="sb">SpriteBatch</param>
        /// <param name="text">Texture</param>
        /// <param name="p">Position</param>
        public static void DrawCentered(SpriteBatch sb, Texture2D text, Vector2 p)
        {
            // Integer halving puts the texture's top-left corner at p minus half its size; e.g. a
            // 33-pixel-wide texture is shifted 16 pixels left.
            sb.Draw(text, new Vector2(p.X - (text.Width / 2), p.Y - (text.Height / 2)), Color.White);
        }
        public static void DrawCentered(SpriteBatch sb, Texture2D text, Rectangle source_uv, Vector2 p)
        {
            sb.Draw(text, new Vector2(p.X - source_uv.Width / 2, p.Y - source_uv.Height / 2), source_uv, Color.White);
        }
        /// <summary>
        /// Only swaps the order of the colour and scale arguments before forwarding.
        /// </summary>
        public static void DrawCenteredRotated(SpriteBatch sb, Texture2D text, Rectangle source_uv, Vector2 p, float angle, Vector2 rotation_origin, Color c, float scale)
        {
            DrawCenteredRotatedScaled(sb, text, source_uv, p, angle, rotation_origin, scale, c);
        }
        public static void DrawCenteredRotatedScaled(SpriteBatch sb, Texture2D text, Rectangle source_uv, Vector2 p, float angle, Vector2 rotation_origin, float scale, Color c)
        {
            // rotation_origin is measured in source-rectangle pixels and is the point placed at p,
            // so the sprite is centred on p only when the origin is the rectangle's centre.
            sb.Draw(text, p, source_uv, c, angle, rotation_origin, scale, SpriteEffects.None, 0.0f);
        }
        public static void DrawCenteredRotatedScaledXY(SpriteBatch sb, Texture2D text, Rectangle source_uv, Vector2 p, float angle, Vector2 rotation_origin, Vector2 scale, Color c)
        {
            sb.Draw(text, p, source_uv, c, angle, rotation_origin, scale, SpriteEffects.None, 0.0f);
        }
        public void DebugDraw()
        {
            // While S is held, the line list of 8 vertices forms 4 segments that outline the
            // title-safe rectangle: left, bottom, right, then top edge.
            if (fgDebug.Get != null && fgInput.Get.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.S))
            {
                fgDebug.Get.PrimitiveBatch.Begin(PrimitiveType.LineList);
                fgDebug.Get.PrimitiveBatch.AddVertex(new Vector2(fgGame.TitleSafeArea.Left, fgGame.TitleSafeArea.Top), Color.Magenta);
                fgDebug.Get.PrimitiveBatch.AddVertex(new Vector2(fgGame.TitleSafeArea.Left, fgGame.TitleSafeArea.Bottom), Color.Magenta);
                fgDebug.Get.PrimitiveBatch.AddVertex(new Vector2(fgGame.TitleSafeArea.Left, fgGame.TitleSafeArea.Bottom), Color.Magenta);
                fgDebug.Get.PrimitiveBatch.AddVertex(new Vector2(fgGame.TitleSafeArea.Right, fgGame.TitleSafeArea.Bottom), Color.Magenta);
                fgDebug.Get.PrimitiveBatch.AddVertex(new Vector2(fgGame.TitleSafeArea.Right, fgGame.TitleSafeArea.Bottom), Color.Magenta);
                fgDebug.Get.PrimitiveBatch.AddVertex(new Vector2(fgGame.TitleSafeArea.Right, fgGame.TitleSafeArea.Top), Color.Magenta);
                fgDebug.Get.PrimitiveBatch.AddVertex(new Vector2(fgGame.TitleSafeArea.Right, fgGame.TitleSafeArea.Top), Color.Magenta);
                fgDebug.Get.PrimitiveBatch.AddVertex(new Vector2(fgGame.TitleSafeArea.Left, fgGame.TitleSafeArea.Top), Color.Magenta);
                fgDebug.Get.PrimitiveBatch.End();
            }
        }
        public void DrawOrigin(Vector3 p, float size)
        {
            // Draws the axes in red for X, green for Y and blue for Z, each size units long from
            // p.
            Draw3DLine(p, p + (Vector3.UnitX * size), Color.Red);
            Draw3DLine(p, p + (Vector3.UnitY * size), Color.Green);
            Draw3DLine(p, p + (Vector3.UnitZ * size), Color.Blue);
        }
        public void Draw3DLine(Vector4 point1, Vector4 point2, Color color)
        {
            // W is dropped without dividing X, Y and Z by it.
            Draw3DLine(new Vector3(point1.X, point1.Y, point1.Z), new Vector3(point2.X, point2.Y, point2.Z), color);
        }
        public void Draw3DLine(Vector3 point1, Vector3 point2, Color color)
        {
            VertexPositionColor[] vertices = { new VertexPositionColor(point1, color), new VertexPositionColor(point2, color) };

            // Overwrites the shared effect's matrices, texture and colour flags, so a later
            // Begin2D or DebugCube must set its own values again.
            this._basic_effect.Projection = Projection3D;
            this._basic_effect.World = Matrix.Identity;
            this._basic_effect.View = View;
            this._basic_effect.VertexColorEnabled = true;
            this._basic_effect.TextureEnabled = false;
            this._basic_effect.Texture = null;
            this._basic_effect.CurrentTechnique.Passes[0].Apply();
            base.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, vertices, 0, 1);
        }
        /// <summary>
        /// Every mesh part receives the same effect instance, so parameters set for one mesh stay
        /// in place until the next mesh sets them; DrawModel relies on this by setting World per
        /// mesh.
        /// </summary>
        public static void ChangeEffect(Model model, Effect effect)
        {
            foreach (ModelMesh mesh in model.Meshes)
                foreach (ModelMeshPart meshpart in mesh.MeshParts)
                    meshpart.Effect = effect;
        }
        public static void ChangeEffect(List<Model> models, Effect effect)
        {
            foreach (Model model in models)
                ChangeEffect(model, effect);
        }
        /// <summary>
        /// VP is the caller's combined view and projection; the method sets depth testing and then
        /// draws each mesh with its own world matrix.
        /// </summary>
        public void DrawModel(Model model, Matrix VP)
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];

            model.CopyAbsoluteBoneTransformsTo(transforms);

            // The stock Default state tests depth with LessEqual; a bound state object cannot be
            // changed.
            base.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            foreach (ModelMesh mesh in model.Meshes)
            {
                // Row-vector order: the bone's absolute transform is applied first and the axis
                // rotation last.
                Matrix world = transforms[mesh.ParentBone.Index] * _fbx_transform;
                foreach (Effect effect in mesh.Effects)
                {
                    // Each effect on the mesh must declare ViewProj, World and WorldViewProj
                    // parameters, and mesh.Draw is called once for each effect in the list.
                    effect.Parameters["ViewProj"].SetValue(VP);
                    effect.Parameters["World"].SetValue(world);
                    effect.Parameters["WorldViewProj"].SetValue(world * VP);
                    mesh.Draw();
                }
            }
        }
        /// <summary>
        /// The foreach casts every mesh effect to BasicEffect, so a model whose effects were
        /// replaced through ChangeEffect with a custom Effect throws an InvalidCastException here.
        /// </summary>
        public void DrawModelBasic(Model model)
        {
            Matrix[] transforms = new Matrix[model.Bones.Count];

            model.CopyAbsoluteBoneTransformsTo(transforms);

            base.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // Camera matrices come from the static instance rather than this one, although
                    // they are the same object once a single fgDraw exists.
                    effect.EnableDefaultLighting();
                    effect.View = Get.View;
                    effect.Projection = Get.Projection3D;
                    effect.World = transforms[mesh.ParentBone.Index] * _fbx_transform;
                }
                mesh.Draw();
            }
        }

        public void DrawCurve(Curve cx, Curve cy, Color c, int pnb_pts, float width)
        {
            // Spans the whole curve, from the first key to the last key of cx.
            DrawCurve(cx, cy, c, pnb_pts, width, 0, cx.Keys.Count - 1);
        }
        public void DrawCurve(Curve cx, Curve cy, Color c, int pnb_pts, float width, int curve_idx_start, int curve_idx_end)
        {
            if (curve_idx_end > curve_idx_start)
            {
                ProfInfo pinfo = fgProfile.Get.BeginProf("DC.Prepare");

                // Samples only where both curves have keys: the later of the two start positions
                // up to the earlier of the two end positions.
                float end = Math.Min(cx.Keys[curve_idx_end].Position, cy.Keys[curve_idx_end].Position);
                float start = Math.Max(cx.Keys[curve_idx_start].Position, cy.Keys[curve_idx_start].Position);
                Vector2 prev_pt = Vector2.Zero;

                int nb_pts_to_draw = pnb_pts;
                // A count of 0 means one sample per key of cx.
                if (nb_pts_to_draw == 0)
                    nb_pts_to_draw = cx.Keys.Count;
                // Samples are spread evenly with both ends included; e.g. start 0, end 2 and 5
                // points give a step of 0.5 and sample values 0, 0.5, 1, 1.5 and 2.
                float step = (end - start) / (nb_pts_to_draw - 1);
                int i = 0;

                for (i = 0; i < nb_pts_to_draw; i++)
                {
                    float val = step * i + start;
                    Vector2 point1 = new Vector2(cx.Evaluate(val), cy.Evaluate(val));
                    if (prev_pt != Vector2.Zero)
                    {
                        // Segment i-1 joins sample i-1 to sample i, so n samples fill entries 0 to
                        // n-2 of the preallocated list.
                        _round_lines[i - 1].P0 = prev_pt;
                        _round_lines[i - 1].P1 = point1;
                    }
                    prev_pt = point1;
                }
                pinfo.EndProf();
                pinfo = fgProfile.Get.BeginProf("DC.Draw");
                // After the loop i equals the sample count, so i-1 is the number of segments
                // filled, e.g. 4 for 5 samples.
                DrawRoundLines(_round_lines, i - 1, width, c);
                pinfo.EndProf();
            }
        }

        public void DrawRoundLines(List<RoundLine> roundLines, float lineRadius, Color lineColor)
        {
            // Line endpoints are taken as pixels through the 2D projection built during
            // Initialize.
            _round_line_manager.Draw(roundLines, roundLines.Count, lineRadius, lineColor, ViewProj2D, 0.0f, null);
        }

        public void DrawRoundLines(List<RoundLine> roundLines, int nb_rl, float lineRadius, Color lineColor)
        {
            // Draws only the first nb_rl entries, so a list longer than the current curve can be
            // reused without trimming it.
            _round_line_manager.Draw(roundLines, nb_rl, lineRadius, lineColor, ViewProj2D, 0.0f, null);
        }

        public void Screenshot()
        {
        }


        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Fullscreen toggles when Enter is reported pressed while LeftAlt is held down.
            if (fgInput.Get.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftAlt) && fgInput.Get.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Enter))
                Resolution.ToggleFullscreen();
        }
    }
	
	/// <summary>
	/// Pairs a texture with a source rectangle and a rotation origin and forwards drawing to the
	/// static fgDraw helpers; Width and Height come from the rectangle, not from the texture.
	/// </summary>
	public class fgDrawSprite
	{		
		Texture2D _texture;
        public Rectangle SourceUV;
        public Vector2 RotationOrigin;

        public int Width { get { return SourceUV.Width; } }
        public int Height { get { return SourceUV.Height; } }
        public Texture2D Texture { set { _texture = value; } }
        public Texture2D GetTexture() { return _texture; }
        /// <summary>
        /// SourceUV stays at its default empty rectangle, so Width and Height read 0 until a
        /// rectangle is assigned.
        /// </summary>
        public fgDrawSprite()
        {
            _texture = null;
        }

        public fgDrawSprite(Texture2D text)
        {
            _texture = text;
            SourceUV = new Rectangle(0, 0, text.Width, text.Height);
            // The default origin is the rectangle's centre, rounded down by integer division.
            RotationOrigin = new Vector2(SourceUV.Width / 2, SourceUV.Height / 2);
        }
        public fgDrawSprite(Texture2D text, Rectangle source_uv, Vector2 rotation_origin)
        {
            _texture = text;
            SourceUV = source_uv;
            RotationOrigin = rotation_origin;
        }
        public fgDrawSprite(Texture2D text, Rectangle source_uv)
        {
            _texture = text;
            SourceUV = source_uv;
            RotationOrigin = new Vector2(source_uv.Width / 2, source_uv.Height / 2);
        }
        public void Draw(SpriteBatch sb, Vector2 p)
        {
            // Treats p as the top-left corner: a 64x32 sprite at (100,50) is moved to centre
            // (132,66), and with the centre origin (32,16) its top-left lands back at (100,50).
            Vector2 pos = new Vector2(p.X + SourceUV.Width / 2, p.Y + SourceUV.Height / 2);
            DrawCentered(sb, pos);
        }
        public void DrawRotated(SpriteBatch sb, Vector2 p, float angle)
        {
            Vector2 pos = new Vector2(p.X + SourceUV.Width / 2, p.Y + SourceUV.Height / 2);
            DrawCenteredRotated(sb, pos, angle, Color.White);
        }
        public void DrawRotatedScaled(SpriteBatch sb, Vector2 p, float angle, float scale)
        {
            Vector2 pos = new Vector2(p.X + SourceUV.Width / 2, p.Y + SourceUV.Height / 2);
            DrawCenteredRotatedScaled(sb, pos, angle, Color.White, scale);
        }
        public void DrawCentered(SpriteBatch sb, Vector2 p)
        {
            fgDraw.DrawCentered(sb, _texture, SourceUV, p);
        }
        public void DrawCenteredRotated(SpriteBatch sb, Vector2 p, float angle, Color c)
        {
            DrawCenteredRotatedScaled(sb, p, angle, c, 1.0f);
        }
        public void DrawCenteredRotatedScaled(SpriteBatch sb, Vector2 p, float angle, Color c, float scale)
        {
            fgDraw.DrawCenteredRotated(sb, _texture, SourceUV, p, angle, RotationOrigin, c, scale);
        }
        public void DrawCenteredRotatedScaledXY(SpriteBatch sb, Vector2 p, float angle, Color c, Vector2 scale)
        {
            fgDraw.DrawCenteredRotatedScaledXY(sb, _texture, SourceUV, p, angle, RotationOrigin, scale, c);
        }
    }

    /// <summary>
    /// Draws a solid, single-coloured cube through the static fgDraw instance's BasicEffect and 3D
    /// camera, so an fgDraw must exist and be initialised first.
    /// </summary>
    public class DebugCube
    {
        /// <summary>
        /// Draw a cube in 3D
        /// </summary>
        public static void Draw(Vector3 p, Color color, float size)
        {
            // Unit corners at plus or minus 1 on every axis; the world matrix below scales and
            // moves them.
            VertexPositionColor[] points = new VertexPositionColor[8];
            points[0] = new VertexPositionColor(new Vector3(1, -1, 1), color);
            points[1] = new VertexPositionColor(new Vector3(1, -1, -1), color);
            points[2] = new VertexPositionColor(new Vector3(-1, -1, -1), color);
            points[3] = new VertexPositionColor(new Vector3(-1, -1, 1), color);
            points[4] = new VertexPositionColor(new Vector3(1, 1, 1), color);
            points[5] = new VertexPositionColor(new Vector3(1, 1, -1), color);
            points[6] = new VertexPositionColor(new Vector3(-1, 1, -1), color);
            points[7] = new VertexPositionColor(new Vector3(-1, 1, 1), color);

            // Fourteen indices in one triangle strip give 14 - 2 = 12 triangles, two for each of
            // the 6 faces.
            short[] indices = new short[14];

            indices[0] = 1;
            indices[1] = 2;
            indices[2] = 0;
            indices[3] = 3;
            indices[4] = 7;
            indices[5] = 6;
            indices[6] = 2;
            indices[7] = 5;
            indices[8] = 1;
            indices[9] = 4;
            indices[10] = 0;
            indices[11] = 7;
            indices[12] = 5;
            indices[13] = 6;
            GraphicsDevice device = fgDraw.Get.GraphicsDevice;
            // Binds the stock state with no culling; a bound state object cannot be changed.
            device.RasterizerState = RasterizerState.CullNone;
            fgDraw.Get.BasicEffect.Projection = fgDraw.Get.Projection3D;
            fgDraw.Get.BasicEffect.View = fgDraw.Get.View;
            // Scaling the corners by size * 0.5 makes each edge size units long, and the
            // translation puts the cube's centre at p.
            Matrix w = Matrix.CreateScale(size * 0.5f);
            w.Translation = p;
            fgDraw.Get.BasicEffect.World = w;

            fgDraw.Get.BasicEffect.VertexColorEnabled = true;
            fgDraw.Get.BasicEffect.TextureEnabled = false;

            // Each pass of the current technique draws the full strip once.
            foreach (EffectPass p2 in fgDraw.Get.BasicEffect.CurrentTechnique.Passes)
            {
                p2.Apply();
                device.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.TriangleStrip,
                    points, 0, points.Length, indices, 0, indices.Length - 2);
            }
        }
    }

}
