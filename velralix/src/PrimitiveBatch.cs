/*
 * Vertices added between Begin and End collect in one fixed array and are drawn in a single
 * DrawUserPrimitives call when the array fills or at End, after which the count goes back to zero.
 * Begin must come first: it sets the primitive type and world matrix that every flush until the
 * next Begin uses, and it empties the array.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace velralix
{
    /// <summary>
    /// Draws coloured lines or triangles given in virtual-screen pixels, between Begin and End.
    /// The matrix of Begin transforms the vertices first.
    /// </summary>
    public class PrimitiveBatch
    {
        /// <summary>
        /// A multiple of 2 and 3, so a full buffer always ends on a whole line or triangle.
        /// </summary>
        const int _max_vertices = 1536;
        VertexPositionColor[] _vertices = new VertexPositionColor[_max_vertices];
        int _nb_vertices;
        PrimitiveType _primitive_type;
        GraphicsDevice _device;
        BasicEffect _effect;

        public PrimitiveBatch(GraphicsDevice device)
        {
            _device = device;
            _effect = new BasicEffect(device);
            _effect.VertexColorEnabled = true;
            // Maps x from 0 to ScreenWidth left to right and y from 0 to ScreenHeight top to
            // bottom, so (0,0) is the top-left corner and y grows downward.
            _effect.Projection = Matrix.CreateOrthographicOffCenter(0, fgGame.ScreenWidth, fgGame.ScreenHeight, 0, 0, 1);
        }

        public void Begin(PrimitiveType primitive_type)
        {
            Begin(primitive_type, Matrix.Identity);
        }

        public void Begin(PrimitiveType primitive_type, Matrix world)
        {
            _primitive_type = primitive_type;
            _effect.World = world;
            // Vertices left by a Begin with no End are dropped here.
            _nb_vertices = 0;
        }

        public void AddVertex(Vector2 position, Color color)
        {
            if (_nb_vertices == _max_vertices)
            {
                _Flush();
            }
            _vertices[_nb_vertices++] = new VertexPositionColor(new Vector3(position, 0), color);
        }

        public void End()
        {
            _Flush();
        }

        void _Flush()
        {
            // Any type other than LineList is counted as triangles, and integer division drops an
            // unfinished primitive: 7 vertices of a LineList draw 3 lines, and the reset below
            // discards the 7th.
            int nb_primitives = _primitive_type == PrimitiveType.LineList ? _nb_vertices / 2 : _nb_vertices / 3;
            if (nb_primitives > 0)
            {
                // These states are set on every flush, so the draw does not rely on what earlier
                // drawing left on the device.
                _device.BlendState = BlendState.AlphaBlend;
                _device.DepthStencilState = DepthStencilState.None;
                _device.RasterizerState = RasterizerState.CullNone;
                _effect.CurrentTechnique.Passes[0].Apply();
                _device.DrawUserPrimitives(_primitive_type, _vertices, 0, nb_primitives);
            }
            _nb_vertices = 0;
        }
    }
}
