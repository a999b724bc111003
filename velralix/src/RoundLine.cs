using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace velralix
{
    /// <summary>
    /// A segment from P0 to P1, drawn by RoundLineManager as a thick line with round ends.
    /// </summary>
    public class RoundLine
    {
        public Vector2 P0;
        public Vector2 P1;

        public RoundLine(float x0, float y0, float x1, float y1) : this(new Vector2(x0, y0), new Vector2(x1, y1))
        {
        }

        public RoundLine(Vector2 p0, Vector2 p1)
        {
            P0 = p0;
            P1 = p1;
        }
    }

    /// <summary>
    /// Draws round lines as filled capsules (a half circle around each end, joined by the sides) in
    /// triangles of a BasicEffect.
    /// </summary>
    public class RoundLineManager
    {
        const int CAP_SEGMENTS = 8;
        const int OUTLINE = 2 * (CAP_SEGMENTS + 1);

        GraphicsDevice _device;
        BasicEffect _effect;
        VertexPositionColor[] _vertices = new VertexPositionColor[0];

        public void Init(GraphicsDevice device, ContentManager content)
        {
            _device = device;
            _effect = new BasicEffect(device);
            _effect.VertexColorEnabled = true;
        }

        /// Draws the first count lines, radius pixels thick on each side; time and technique are unused.
        public void Draw(List<RoundLine> roundLines, int count, float radius, Color color, Matrix viewProj, float time, string technique)
        {
            int needed = count * (OUTLINE - 2) * 3;
            if (needed <= 0)
                return;
            if (_vertices.Length < needed)
                _vertices = new VertexPositionColor[needed];

            int v = 0;
            for (int i = 0; i < count; i++)
            {
                RoundLine rl = roundLines[i];
                Vector2 d = rl.P1 - rl.P0;
                float angle = (float)Math.Atan2(d.Y, d.X);
                Vector3 first = _Outline(rl, 0, angle, radius);
                Vector3 prev = _Outline(rl, 1, angle, radius);
                // The outline is convex, so a fan from its first point fills it.
                for (int k = 2; k < OUTLINE; k++)
                {
                    Vector3 cur = _Outline(rl, k, angle, radius);
                    _vertices[v++] = new VertexPositionColor(first, color);
                    _vertices[v++] = new VertexPositionColor(prev, color);
                    _vertices[v++] = new VertexPositionColor(cur, color);
                    prev = cur;
                }
            }

            _effect.World = _effect.View = Matrix.Identity;
            _effect.Projection = viewProj;
            _device.BlendState = BlendState.AlphaBlend;
            _device.DepthStencilState = DepthStencilState.None;
            _device.RasterizerState = RasterizerState.CullNone;
            _effect.CurrentTechnique.Passes[0].Apply();
            _device.DrawUserPrimitives(PrimitiveType.TriangleList, _vertices, 0, v / 3);
        }

        /// Point k of the outline: the half circle around P1, then the one around P0.
        static Vector3 _Outline(RoundLine rl, int k, float angle, float radius)
        {
            int end = k / (CAP_SEGMENTS + 1);
            float a = angle - MathHelper.PiOver2 + MathHelper.Pi * (k - end) / CAP_SEGMENTS;
            Vector2 p = (end == 0 ? rl.P1 : rl.P0) + radius * new Vector2((float)Math.Cos(a), (float)Math.Sin(a));
            return new Vector3(p, 0);
        }
    }
}
