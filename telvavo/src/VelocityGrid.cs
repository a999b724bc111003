/*
 * Simulates and draws a background grid of glowing particles that ripples around the game's balls.
 * Each of the 85 × 60 active grid points is a damped spring anchored at its base position. Moving
 * dynamic balls push and tint nearby points, BloomLine streaks shove and brighten points along
 * their path, and target objects add a halo colour around their outline. Each frame, Update runs
 * the ball pass, lets ThreadUpdate1 run during the spring and fade pass, waits for it, then adds
 * halos and retires finished bloom lines. Every point is stored as four vertices in VGSprites, and
 * Draw uploads the whole array and renders it with the VelGrid effect under additive blending.
 */
using System.Collections.Generic;

namespace telvavo
{
    /// <summary>
    /// One grid point: its rest position, its current spring velocity, and the atlas sprite whose
    /// UV its vertices use. The moving position and colours live in VGSprites, not here.
    /// </summary>
    class VGP
    {
        public Microsoft.Xna.Framework.Vector2 BasePosition;
        public Microsoft.Xna.Framework.Vector2 Velocity;
        public velralix.fgDrawSprite Sprite;
    }

    public class VelocityGrid : velralix.fgManager
    {
        /// <summary>
        /// Grid spacing in pixels. Adding the half step rounds a pixel position to the nearest grid
        /// index, e.g. x = 100 gives (100 + 6) / 12 = 8, the point at x = 96.
        /// </summary>
        const int _x_step = 12;
        const int _y_step = 12;
        const int _half_x_step = 6;
        const int _half_y_step = 6;

        /// <summary>
        /// The grid holds 106 × 60 points, but only columns 11 to 95 are simulated and drawn; the
        /// outer columns are allocated and left idle.
        /// </summary>
        const int TOTAL_GRID_X = 96 + 6 + 4;
        const int TOTAL_GRID_Y = 60;

        const int GRID_X_START = 6 + 4 + 1;
        const int GRID_Y_START = 0;

        const int GRID_X_END = TOTAL_GRID_X - 6 - 4;
        const int GRID_Y_END = TOTAL_GRID_Y;

        /// <summary>
        /// Must equal the active point count, (96 − 11) × 60 = 5100. Each point uses four vertices
        /// and six indices, giving 20400 vertices, within the 16-bit index range.
        /// </summary>
        const int NB_PARTS = 5100;
        /// <summary>
        /// Four vertices per active point, ordered column by column: point (ix, iy) starts at ((ix
        /// − 11) × 60 + iy) × 4, e.g. (12, 5) starts at 260. Only the first vertex of each group is
        /// simulated; the other three are copies that differ only in Corner.
        /// </summary>
        VGSprite[] VGSprites;

        VGP[,] _grid = new VGP[TOTAL_GRID_X, TOTAL_GRID_Y];

        Microsoft.Xna.Framework.Graphics.Effect _shader;
        Microsoft.Xna.Framework.Graphics.DynamicVertexBuffer _vb;
        Microsoft.Xna.Framework.Graphics.IndexBuffer _ib;

        float _time;

        /// <summary>
        /// When false, target objects get no halo colour.
        /// </summary>
        bool BallsHalo = true;

        /// <summary>
        /// Follows the saved graphics-quality setting; when it is off nothing is simulated or
        /// drawn, but Update still runs the thread handshake and the bloom update.
        /// </summary>
        bool Enable
        {
            get { return Game1.Get.Save.GfxQuality; }
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        //create and init velgrid
        public void PrepareForGame()
        {
            {
                // Resets the four vertices of every active point to rest: base position, zero
                // colour, the UV of its sprite, and corners in the order the index buffer's
                // triangles (0,1,2 and 0,2,3) use. Needs the _grid and VGSprites created by
                // LoadContent.
                int i = 0;

                Microsoft.Xna.Framework.Graphics.PackedVector.Short2[] corners = new Microsoft.Xna.Framework.Graphics.PackedVector.Short2[4] { new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(-1, -1), new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(1, -1), new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(1, 1), new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(-1, 1) };

                for (int ix = GRID_X_START; ix < GRID_X_END; ++ix)
                {
                    for (int iy = GRID_Y_START; iy < GRID_Y_END; ++iy)
                    {
                        for (int iv = 0; iv < 4; iv++)
                        {
                            // The sprite's source coordinates are divided by 64 to give texture
                            // coordinates.
                            VGSprites[i + iv].UV = new Microsoft.Xna.Framework.Vector2(_grid[ix, iy].Sprite.SourceUV.X / 64f, _grid[ix, iy].Sprite.SourceUV.Y / 64f);
                            VGSprites[i + iv].Color = Microsoft.Xna.Framework.Vector3.Zero;
                            VGSprites[i + iv].Position = _grid[ix, iy].BasePosition;
                            VGSprites[i + iv].Corner = corners[iv];
                        }
                        i += 4;
                    }
                }
            }
        }

        public override void Update(float delta_time)
        {
            velralix.ProfInfo prof = velralix.fgProfile.Get.BeginProf("VelGrid.U");

            base.Update(delta_time);

            _time += delta_time;

            if (Enable)
            {
                _ComputeVelGrid(delta_time);
            }
            else
            {
                // With the grid disabled, the worker thread is still started and waited on each
                // frame, the same handshake that _ComputeVelGrid splits around its spring pass.
                if (ThreadUpdate1.Threaded)
                {
                    ThreadUpdate1.Get.Go.Set();
                    ThreadUpdate1.Get.Ready.WaitOne();//wait for the thread1 to sync phy
                }
            }

            // The bloom update runs every frame whether or not the grid is enabled.
            velralix.BloomComponent.Get.Update(delta_time);

            prof.EndProf();
        }

        /// <summary>
        /// Runs in four steps: ball impulses, spring and fade integration with bloom-line effects,
        /// target halos, then bloom-line aging. Halos must come after the second step, which zeroes
        /// StartColor, and after the wait for the worker thread, because they read ball bodies
        /// again.
        /// </summary>
        void _ComputeVelGrid(float delta_time)
        {
            int i = 0;
            // Spring stiffness toward the base position is the frame time itself, i.e. 1 per
            // second.
            float factor = delta_time;
            // Velocity damping per second; the colour rates below are per second as well.
            float friction = 0.8f;
            float friction_color_phy_mul = 0.3f;
            float friction_color_nphy_mul = 0.2f;
            VGP grid_i = null;

            velralix.ProfInfo pinfo_b = velralix.fgProfile.Get.BeginProf("VelGrid.Comp.Balls");

            bool found_phy_ball = false;
            {
                // The search window of ±15 columns and ±12 rows (±180 and ±144 px) is wider than
                // the 80 px reach used below, and is clipped to the active grid.
                int grid_x_checks = 15;
                int grid_y_checks = 12;
                //1) all physic balls mush add impulsion to their surrounding grid points
                for (int i_ball = 0; i_ball < GMGame.Get.Balls.BallsList.Count; ++i_ball)
                {
                    Ball ball = GMGame.Get.Balls.BallsList[i_ball];

                    // Only dynamic bodies of type OT_BALL stir the grid.
                    if (ball.Dyna.BodyType == Box2D.XNA.BodyType.Dynamic && ball.ObjectType == swg12Shared.EObjectType.OT_BALL)
                    {
                        Microsoft.Xna.Framework.Vector2 ball_pos = ball.Position;
                        int ball_grid_x = (int)((ball_pos.X + _half_x_step) / _x_step);
                        int ball_grid_y = (int)((ball_pos.Y + _half_y_step) / _y_step);

                        int min_grid_x_affect = ball_grid_x - grid_x_checks;
                        int max_grid_x_affect = ball_grid_x + grid_x_checks;

                        int min_grid_y_affect = ball_grid_y - grid_y_checks;
                        int max_grid_y_affect = ball_grid_y + grid_y_checks;

                        if (min_grid_x_affect < GRID_X_START) min_grid_x_affect = GRID_X_START;
                        if (min_grid_y_affect < GRID_Y_START) min_grid_y_affect = GRID_Y_START;

                        if (max_grid_x_affect >= GRID_X_END) max_grid_x_affect = GRID_X_END - 1;
                        if (max_grid_y_affect >= GRID_Y_END) max_grid_y_affect = GRID_Y_END - 1;

                        found_phy_ball = true;
                        // Push strength grows with the ball's speed, 0.01 per unit: a speed of 500
                        // gives 5.
                        float vel_mul = ball.Dyna.LinearVelocity.Length() * 0.01f;
                        Microsoft.Xna.Framework.Vector3 ball_col = Ball.s_colors_particles2[(int)ball.BallColor].ToVector3() * 2f;

                        for (int ix = min_grid_x_affect; ix <= max_grid_x_affect; ++ix)
                        {
                            for (int iy = min_grid_y_affect; iy <= max_grid_y_affect; ++iy)
                            {
                                grid_i = _grid[ix, iy];
                                // Same vertex index formula as in PrepareForGame, since
                                // GRID_Y_START is 0.
                                i = ((ix - GRID_X_START) * GRID_Y_END + iy) * 4;

                                {//sqr dist trick to gain perf
                                    float xval = VGSprites[i].Position.X - ball_pos.X;
                                    if (xval < -80.0f || xval > 80.0f)
                                        continue;
                                    float yval = VGSprites[i].Position.Y - ball_pos.Y;
                                    if (yval < -80.0f || yval > 80.0f)
                                        continue;
                                }

                                Microsoft.Xna.Framework.Vector2 diff = ball_pos - VGSprites[i].Position;
                                if (diff.LengthSquared() >= (80.0f * 80.0f))
                                    continue;
                                float dist = diff.Length();
                                // Weight falls linearly from 1 at the ball to 0 at 80 px and is
                                // scaled by the frame time.
                                float fact = velralix.fgMath.Lerp(dist, 0, 80.0f, 1.0f, 0.0f) * delta_time;
                                // diff points from the grid point to the ball, so −diff × vel_mul
                                // pushes points outward in proportion to speed, while the velocity
                                // term drags them along with the ball's motion.
                                Microsoft.Xna.Framework.Vector2 vel_change = fact * (diff * -vel_mul + ball.Dyna.LinearVelocity * 3.0f);
                                grid_i.Velocity += vel_change;
                                // Colour accumulates across frames and balls; only the fade in the
                                // next pass reduces it.
                                VGSprites[i].Color += ball_col * (fact * vel_mul);

                                for (int ivs = 1; ivs < 4; ++ivs)
                                {
                                    VGSprites[i + ivs].Color = VGSprites[i].Color;
                                }
                            }
                        }
                    }
                }
            }
            pinfo_b.EndProf();

            // The worker thread runs while this thread does the spring pass. The ball pass above
            // has already read ball positions, and the halo pass waits for Ready before touching
            // bodies again.
            if (ThreadUpdate1.Threaded)
            {
                ThreadUpdate1.Get.Go.Set();
            }

            velralix.ProfInfo pinfo_dc = velralix.fgProfile.Get.BeginProf("VelGrid.Comp.DynaColLines");

            // Glow fades more slowly while a dynamic ball is moving, and almost never once all the
            // bloom balls have been found.
            float color_fading = found_phy_ball ? friction_color_phy_mul : friction_color_nphy_mul;

            if (GMGame.Get.Score.AllBloomBallsFound)
                color_fading = 0.01f;

            // Turns a per-second rate into a per-frame multiplier: at 60 fps and a rate of 0.3,
            // each channel keeps 1 − 0.3/60 = 0.995 of its value.
            color_fading = velralix.fgMath.Clamp(1.0f - delta_time * color_fading, 0.0f, 1.0f);

            // A friction of 0.8 at 60 fps keeps 0.987 of the velocity per frame; a frame longer
            // than 1.25 s clamps this to 0 and stops every point.
            float velocity_fading = velralix.fgMath.Clamp(1.0f - delta_time * friction, 0.0f, 1.0f);

            i = 0;
            Microsoft.Xna.Framework.Vector2 vel_mul_base_pos; vel_mul_base_pos = new Microsoft.Xna.Framework.Vector2();
            for (int ix = GRID_X_START; ix < GRID_X_END; ++ix)
            {
                for (int iy = GRID_Y_START; iy < GRID_Y_END; ++iy)
                {
                    grid_i = _grid[ix, iy];
                    {
                        // The spring adds the offset from rest times the frame time to the
                        // velocity, and the sum is then damped.
                        vel_mul_base_pos.X = (grid_i.BasePosition.X - VGSprites[i].Position.X) * factor;
                        vel_mul_base_pos.Y = (grid_i.BasePosition.Y - VGSprites[i].Position.Y) * factor;
                        grid_i.Velocity.X = (grid_i.Velocity.X + vel_mul_base_pos.X) * velocity_fading;
                        grid_i.Velocity.Y = (grid_i.Velocity.Y + vel_mul_base_pos.Y) * velocity_fading;
                    }

                    // Position moves with the damped velocity, so a displaced point oscillates
                    // back toward rest and settles.
                    VGSprites[i].Position.X += grid_i.Velocity.X * delta_time;
                    VGSprites[i].Position.Y += grid_i.Velocity.Y * delta_time;

                    VGSprites[i].Color.X *= color_fading;
                    VGSprites[i].Color.Y *= color_fading;
                    VGSprites[i].Color.Z *= color_fading;

                    // StartColor holds only this frame's halo: it is cleared here and refilled by
                    // _BallsHalo after the wait.
                    VGSprites[i].StartColor = new Microsoft.Xna.Framework.Vector3();

                    for (int ibl = 0; ibl < _bloom_lines.Count; ++ibl)
                    {
                        BloomLine bl = _bloom_lines[ibl];

                        if (bl != null)
                        {
                            // Distance from the point to the segment the streak covered during the
                            // last 1/15 s.
                            float dist = velralix.fgMath.DistancePointSegment(VGSprites[i].Position, bl.LastFrame, bl.Position, true);
                            if (dist < 10 && dist >= 0)
                            {
                                //color
                                float coef = -0.09f * dist / 10 + 0.09f;

                                {//velocity
                                    // Within 10 px, the point is pushed along the streak by (10 −
                                    // dist) × 5, e.g. 25 at 5 px, and brightened by 0.09 on the
                                    // line, falling to 0 at 10 px. The push goes into Velocity, so
                                    // it moves the point on the next frame.
                                    grid_i.Velocity += (10 - dist) * bl.Direction * 5;
                                }

                                VGSprites[i].Color.X += coef;
                                VGSprites[i].Color.Y += coef;
                                VGSprites[i].Color.Z += coef;
                            }
                        }
                    }

                    // The three other corner vertices copy the simulated first vertex so the quad
                    // moves and glows as one.
                    for (int ivs = 1; ivs < 4; ++ivs)
                    {
                        VGSprites[i + ivs].Position = VGSprites[i].Position;
                        VGSprites[i + ivs].Color = VGSprites[i].Color;
                        VGSprites[i + ivs].StartColor = VGSprites[i].StartColor;
                    }
                
                    i += 4;
                }
            }

            pinfo_dc.EndProf();

            if (ThreadUpdate1.Threaded)
            {
                ThreadUpdate1.Get.Ready.WaitOne();//wait for the thread1 to sync phy
            }

            velralix.ProfInfo pinfo_h = velralix.fgProfile.Get.BeginProf("VelGrid.Comp.Halo");

            //4) now that the positions are updated we can add some physic halo
            if (BallsHalo)
            {
                _BallsHalo();
            }

            pinfo_h.EndProf();

            velralix.ProfInfo pinfo_e = velralix.fgProfile.Get.BeginProf("VelGrid.Comp.LinesEnd");

            // Lines finishing this frame are collected and removed after the loop, so the list is
            // not changed while it is being iterated.
            _bl_to_destroy.Clear();

            for (int ibl = 0; ibl < _bloom_lines.Count; ++ibl)
            {
                BloomLine bl = _bloom_lines[ibl];

                bl.Update(delta_time);

                // A finished line bursts a particle effect at its destination, plays a sound and
                // marks that bloom ball displayable by its id.
                if (bl.Destroy)
                {
                    velralix.fgParticles.Get.Create(GMGame.Get.NewLetterFX, bl.Dst, 1.0f, velralix.fgParticles.EDrawType.Particle_Cosmetic);
                    Game1.Get.PlaySound("snd/eol_bonus");
                    GMGame.Get.Score.SetBloomBallDisplayable(bl.Id);
                    _bl_to_destroy.Add(bl);
                }
            }

            for (int ibl = 0; ibl < _bl_to_destroy.Count; ++ibl)
            {
                _bloom_lines.Remove(_bl_to_destroy[ibl]);
            }

            pinfo_e.EndProf();
        }

        /// <summary>
        /// Reused every frame to avoid allocating.
        /// </summary>
        List<BloomLine> _bl_to_destroy = new List<BloomLine>(7);
        List<BloomLine> _bloom_lines = new List<BloomLine>();

        /// <summary>
        /// Halo colours indexed by the ball's BallColor value, five entries.
        /// </summary>
        Microsoft.Xna.Framework.Vector3[] ball_cols = { new Microsoft.Xna.Framework.Vector3(.6f, 0.6f, 0.6f), new Microsoft.Xna.Framework.Vector3(0.4f, 0.4f, 1.2f), new Microsoft.Xna.Framework.Vector3(0.8f, 0.1f, 0.1f), new Microsoft.Xna.Framework.Vector3(0.55f, 0.55f, 0.0f), new Microsoft.Xna.Framework.Vector3(0, 0.65f, 0) };

        /// <summary>
        /// Filled in LoadContent with the first five particle colours doubled.
        /// </summary>
        Microsoft.Xna.Framework.Vector3[] ball_cols2x2 = new Microsoft.Xna.Framework.Vector3[5];

        /// <summary>
        /// A streak that travels in a straight line from Src to Dst at 3000 px/s. Position is its
        /// head and LastFrame its tail 1/15 s behind, so it is at most 200 px long.
        /// </summary>
        public class BloomLine
        {
            const float Speed = 3000f;//pixel per second
            public bool Destroy = false;

            public Microsoft.Xna.Framework.Vector2 Src;
            public Microsoft.Xna.Framework.Vector2 Dst;
            public float Time;
            public float TotalTime;
            public Microsoft.Xna.Framework.Vector2 LastFrame;
            public Microsoft.Xna.Framework.Vector2 Position;
            public Microsoft.Xna.Framework.Vector2 Direction;
            public int Id;
            float Length;

            public BloomLine(Microsoft.Xna.Framework.Vector2 src, Microsoft.Xna.Framework.Vector2 dst, int id)
            {
                Src = src;
                Dst = dst;
                Id = id;
                Time = 0;
                Position = Src;
                LastFrame = Src;
                // Direction becomes a unit vector; a 600 px line gets a TotalTime of 0.2 s.
                Direction = Dst - Src;
                Length = Direction.Length();
                Direction /= Length;

                TotalTime = Length / Speed;
            }

            public void Update(float delta_time)
            {
                // Exact equality works because Time is clamped to TotalTime below: the call that
                // reaches Dst leaves them equal, the next call sets Destroy, and the head rests at
                // Dst for one frame.
                if (Time == TotalTime)
                {
                    Destroy = true;
                    return;
                }

                LastFrame = Position;

                Time += delta_time;

                if (Time > TotalTime)
                {
                    Time = TotalTime;
                }

                Position = Src + Time * Speed * Direction;

                // The tail trails the head by 1/15 s and is clamped to Src at the start.
                float LastTime = Time - (1 / 15f);
                if (LastTime < 0)
                    LastTime = 0;

                LastFrame = Src + LastTime * Speed * Direction;
            }
        }

        public void AddBloomLine(Microsoft.Xna.Framework.Vector2 src, Microsoft.Xna.Framework.Vector2 dst, int id, float delta_time)
        {
            BloomLine bl = new BloomLine(src, dst, id);
            // Advances once on creation, so a new line already covers its first frame by the next
            // grid pass.
            bl.Update(delta_time);
            _bloom_lines.Add(bl);
        }

        public void _BallsHalo()
        {
            VGP grid_i = null;

            // Pulse between 0.2 and 1.0 with angular speed 50/2π ≈ 7.96 rad/s, a period of about
            // 0.79 s; coef_loop2 is its 0..0.8 complement.
            float coef_loop = (float)System.Math.Sin(_time * 50.0f / velralix.fgMath.TWO_PI) * 0.4f + 0.6f;
            float coef_loop2 = 1.0f - coef_loop;

            Microsoft.Xna.Framework.Vector3 white = Microsoft.Xna.Framework.Vector3.One * coef_loop2;

            //all physic balls must add a color response now
            for (int i_ball = 0; i_ball < GMGame.Get.Balls.BallsList.Count; ++i_ball)
            {
                Ball ball = GMGame.Get.Balls.BallsList[i_ball];

                // Halos are drawn only around objects of type OT_TARGET.
                if (ball.ObjectType == swg12Shared.EObjectType.OT_TARGET)
                {
                    Box2D.XNA.Fixture b_fixture = ball.Dyna.LowLevelBody.GetFixtureList();
                    Box2D.XNA.Shape ball_shape = b_fixture.GetShape();

                    Microsoft.Xna.Framework.Vector2 b_pos = ball.Position;

                    int col = (int)ball.BallColor;
                    Microsoft.Xna.Framework.Vector3 ballcolor = ball_cols[col];

                    // Bloom balls, and those standing in for one through a replacement ghost,
                    // blend between their colour and white as the pulse swings.
                    if (ball.BloomBall || (ball.ReplacementGhost != null && ball.ReplacementGhost.BloomBall))
                    {
                        ballcolor = ballcolor * coef_loop + white;
                    }

                    int ix = (int)((b_pos.X + _half_x_step) / _x_step);
                    int iy = (int)((b_pos.Y + _half_y_step) / _y_step);

                    // Half-size in cells of the window to colour, and a circle radius for the
                    // shape. A zero radius means the shape is measured by half extents, or by its
                    // physics fixture when those are also zero.
                    int i_affect = Globals.GetVariationGrid(ball.Shape);
                    float dist_affect = Globals.GetVelGridRadius(ball.Shape);
                    float dist_affect_x = 0.0f;
                    float dist_affect_y = 0.0f;
                    
                    if (dist_affect == 0)
                    {
                        Globals.GetVelGrid2Radius(ball.Shape, ref dist_affect_x, ref dist_affect_y);
                    }

                    for (int xsh = ix - i_affect; xsh <= ix + i_affect; ++xsh)
                    {
                        if (xsh < GRID_X_START || xsh >= GRID_X_END)
                            continue;

                        for (int ysh = iy - i_affect; ysh <= iy + i_affect; ++ysh)
                        {
                            if (ysh < GRID_Y_START || ysh >= GRID_Y_END)
                                continue;

                            grid_i = _grid[xsh, ysh];

                            int i = ((xsh - GRID_X_START) * GRID_Y_END + ysh) * 4;

                            float dist_line = 0;

                            if (dist_affect != 0.0f)
                            {
                                {//origin center circle distance
                                    Microsoft.Xna.Framework.Vector2 BallToPoint = grid_i.BasePosition - b_pos;

                                    // Circle: distance beyond the radius, measured from the
                                    // point's rest position. Points inside count as 0, and points
                                    // 12 px or more outside are skipped.
                                    dist_line = BallToPoint.Length() - dist_affect;

                                    if (dist_line < 0)
                                    {
                                        dist_line = 0;
                                    }
                                    else if (dist_line >= 12)
                                    {
                                        continue;
                                    }
                                }
                            }
                            else if (dist_affect_x != 0.0f)
                            {
                                // Box: the point's current, displaced position is taken into the
                                // body's local frame and folded into one quadrant. The larger
                                // overhang past either half extent is the distance, e.g. half
                                // extents 30 × 10 and local (36, 4) give 6.
                                Microsoft.Xna.Framework.Vector2 local_point = ball.Dyna.GetLocalPoint(VGSprites[i].Position);

                                float xlocal = local_point.X < 0 ? -local_point.X : local_point.X;
                                float ylocal = local_point.Y < 0 ? -local_point.Y : local_point.Y;

                                xlocal -= dist_affect_x;

                                if (xlocal < 0)
                                {
                                    xlocal = 0;
                                }
                                else if (xlocal >= 12)
                                {
                                    continue;
                                }

                                ylocal -= dist_affect_y;

                                if (ylocal >= 12)
                                {
                                    continue;
                                }

                                if (ylocal < 0)
                                {
                                    ylocal = 0;
                                }

                                if (xlocal >= ylocal)
                                {
                                    dist_line = xlocal;
                                }
                                else
                                {
                                    dist_line = ylocal;
                                }
                            }
                            else
                            {
                                // Converts pixels to physics units, the scale that METER2PIXEL below
                                // turns back into pixels.
                                Microsoft.Xna.Framework.Vector2 node_pos_phys = grid_i.BasePosition / velralix.fgPhys.METER2PIXEL;

                                // Other shapes: a point inside the fixture gets the full halo. For
                                // a point outside, a ray toward the body origin finds the surface,
                                // and the distance from the point to that hit is converted back to
                                // pixels.
                                if (b_fixture.TestPoint(node_pos_phys))
                                {
                                    dist_line = 0;
                                }
                                else
                                {
                                    {//raycast version
                                        Box2D.XNA.RayCastInput raycast_input;
                                        raycast_input.p1 = node_pos_phys;
                                        raycast_input.p2 = ball.Dyna.LowLevelBody.Position;
                                        raycast_input.maxFraction = 1.0f;
                                        Box2D.XNA.RayCastOutput raycast_output;

                                        if (b_fixture.RayCast(out raycast_output, ref raycast_input))
                                        {
                                            // The hit point lies at the returned fraction along
                                            // the ray from p1 to p2.
                                            Microsoft.Xna.Framework.Vector2 cut = ((1 - raycast_output.fraction) * raycast_input.p1 + raycast_output.fraction * raycast_input.p2);
                                            dist_line = (raycast_input.p1 - cut).Length() * velralix.fgPhys.METER2PIXEL;

                                            if (dist_line >= 12)
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // A ray that misses the fixture adds no colour.
                                            continue;
                                        }
                                    }
                                }
                            }

                            // Halo strength is 0.15 at the outline and falls linearly to 0 at 12
                            // px; 6 px gives 0.075, times the ball colour, summed over overlapping
                            // targets.
                            float coef = -0.15f * dist_line / 12 + 0.15f;
                            VGSprites[i].StartColor += ballcolor * coef;

                            for (int ivs = 1; ivs < 4; ++ivs)
                            {
                                VGSprites[i + ivs].StartColor = VGSprites[i].StartColor;
                            }
                        }
                    }
                }
            }
        }

        public override void Draw(float delta_time)
        {
            velralix.ProfInfo pinfo = velralix.fgProfile.Get.BeginProf("VelGrid.D");

            if (Enable)
            {
                velralix.BloomComponent.Get.BeginDraw();

                // The grid is drawn after the bloom component's BeginDraw, on a black clear.
                velralix.fgGame.Get.GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);

                velralix.ProfInfo pinfo_s = velralix.fgProfile.Get.BeginProf("VelGrid.Shader");

                Microsoft.Xna.Framework.Graphics.GraphicsDevice dev = velralix.fgGame.Get.GraphicsDevice;

                _SetParticleRenderStates(dev);

                // The whole vertex array is uploaded every frame, since any position or colour may
                // have changed.
                _vb.SetData<VGSprite>(VGSprites); 
                dev.SetVertexBuffer(_vb);
                dev.Indices = _ib;

                for (int ipass = 0; ipass < _shader.CurrentTechnique.Passes.Count; ++ipass)
                {
                    _shader.CurrentTechnique.Passes[ipass].Apply();
                    // NB_PARTS quads of two triangles each: 20400 vertices, 10200 triangles.
                    dev.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 0, 0, NB_PARTS * 4, 0, (NB_PARTS * 4) / 2);
                }

                pinfo_s.EndProf();

                velralix.BloomComponent.Get.Draw(delta_time);
            }

            pinfo.EndProf();
        }

        void _SetParticleRenderStates(Microsoft.Xna.Framework.Graphics.GraphicsDevice dev)
        {
            // Additive blending lets overlapping glows add up, and depth is off so draw order does
            // not matter.
            dev.BlendState = Microsoft.Xna.Framework.Graphics.BlendState.Additive;
            dev.DepthStencilState = Microsoft.Xna.Framework.Graphics.DepthStencilState.None;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            Microsoft.Xna.Framework.Graphics.Texture2D tex = GameMode.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("img/particles_velgrid");

            // Eight 20 px cells of the particle texture, three per row; each grid point gets a
            // random one.
            velralix.fgDrawSprite[] sprites = new velralix.fgDrawSprite[8];
            sprites[0] = new velralix.fgDrawSprite(tex, new Microsoft.Xna.Framework.Rectangle(0, 0, 20, 20));
            sprites[1] = new velralix.fgDrawSprite(tex, new Microsoft.Xna.Framework.Rectangle(20, 0, 20, 20));
            sprites[2] = new velralix.fgDrawSprite(tex, new Microsoft.Xna.Framework.Rectangle(40, 0, 20, 20));
            sprites[3] = new velralix.fgDrawSprite(tex, new Microsoft.Xna.Framework.Rectangle(0, 20, 20, 20));
            sprites[4] = new velralix.fgDrawSprite(tex, new Microsoft.Xna.Framework.Rectangle(20, 20, 20, 20));
            sprites[5] = new velralix.fgDrawSprite(tex, new Microsoft.Xna.Framework.Rectangle(40, 20, 20, 20));
            sprites[6] = new velralix.fgDrawSprite(tex, new Microsoft.Xna.Framework.Rectangle(0, 40, 20, 20));
            sprites[7] = new velralix.fgDrawSprite(tex, new Microsoft.Xna.Framework.Rectangle(20, 40, 20, 20));

            // All 106 × 60 points are created, margins included, at 12 px spacing: column 11 sits
            // at x = 132 and row 59 at y = 708.
            for (int ix = 0; ix < TOTAL_GRID_X; ++ix)
            {
                for (int iy = 0; iy < TOTAL_GRID_Y; ++iy)
                {
                    _grid[ix, iy] = new VGP();
                    _grid[ix, iy].Sprite = sprites[velralix.fgMath.RangeRand(0, 7)];
                    _grid[ix, iy].BasePosition = new Microsoft.Xna.Framework.Vector2(ix * _x_step, iy * _y_step);
                }
            }

            VGSprites = new VGSprite[NB_PARTS * 4];

            _shader = GameMode.Content.Load<Microsoft.Xna.Framework.Graphics.Effect>("fx/VelGrid");

            _shader.Parameters["Texture"].SetValue(tex);
            _shader.CurrentTechnique = _shader.Techniques["VelGrid"];

            // Per-vertex layout: corner as Short2 at byte 0, position at 4, colour at 12, start
            // colour at 24 and UV at 36, 44 bytes in all. SetData copies VGSprite values as raw
            // vertices, so this declaration has to describe that struct exactly.
            Microsoft.Xna.Framework.Graphics.VertexDeclaration declaration=new Microsoft.Xna.Framework.Graphics.VertexDeclaration(
            new Microsoft.Xna.Framework.Graphics.VertexElement[]{
new Microsoft.Xna.Framework.Graphics.VertexElement(0,Microsoft.Xna.Framework.Graphics.VertexElementFormat.Short2,Microsoft.Xna.Framework.Graphics.VertexElementUsage.Position,0),
new Microsoft.Xna.Framework.Graphics.VertexElement(0+4,Microsoft.Xna.Framework.Graphics.VertexElementFormat.Vector2,Microsoft.Xna.Framework.Graphics.VertexElementUsage.Position,1),
new Microsoft.Xna.Framework.Graphics.VertexElement(0+4+8,Microsoft.Xna.Framework.Graphics.VertexElementFormat.Vector3,Microsoft.Xna.Framework.Graphics.VertexElementUsage.Color,0),
new Microsoft.Xna.Framework.Graphics.VertexElement(0+4+8+12,Microsoft.Xna.Framework.Graphics.VertexElementFormat.Vector3,Microsoft.Xna.Framework.Graphics.VertexElementUsage.Color,1),
new Microsoft.Xna.Framework.Graphics.VertexElement(0+4+8+12+12,Microsoft.Xna.Framework.Graphics.VertexElementFormat.Vector2,Microsoft.Xna.Framework.Graphics.VertexElementUsage.TextureCoordinate,0)
                    }
            );

            _vb = new Microsoft.Xna.Framework.Graphics.DynamicVertexBuffer(velralix.fgGame.Get.GraphicsDevice, declaration, NB_PARTS * 4, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly);
            _vb.SetData<VGSprite>(VGSprites);

            // Each quad's four vertices form triangles 0,1,2 and 0,2,3, matching the corner order
            // set in PrepareForGame.
            ushort[] indices = new ushort[NB_PARTS * 6];

            for (int i = 0; i < NB_PARTS; i++)
            {
                indices[i * 6 + 0] = (ushort)(i * 4 + 0);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);

                indices[i * 6 + 3] = (ushort)(i * 4 + 0);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }

            _ib = new Microsoft.Xna.Framework.Graphics.IndexBuffer(velralix.fgGame.Get.GraphicsDevice, Microsoft.Xna.Framework.Graphics.IndexElementSize.SixteenBits, indices.Length, Microsoft.Xna.Framework.Graphics.BufferUsage.WriteOnly);
            _ib.SetData(indices);

            for (int i = 0; i < ball_cols.Length; ++i)
            {
                ball_cols2x2[i] = Ball.s_colors_particles2[i].ToVector3() * 2;
            }

            // Runs last, once _grid and VGSprites exist.
            PrepareForGame();
        }
    }
}
