/*
 * Static math helpers for a 2D XNA game: angle conversion, range wrapping and clamping, linear and
 * sine-eased remapping between ranges, random numbers in a range, point-to-segment distance,
 * rectangles from corners, and a frame-rate scaled approach toward a target. The remapping helpers
 * build on each other: LerpClamp and LerpSine both go through the float Lerp. The approach helper
 * reads the current frame's elapsed time from the game singleton.
 */
using System;
using Microsoft.Xna.Framework;

namespace velralix
{
    public class fgMath
    {
        public const float PI = (float)Math.PI;
        public const float TWO_PI = 2.0f * PI;	
        public const float DEG_TO_RAD = PI / 180f;
        public const float HALF_PI = PI / 2f;

        /// <summary>
        /// Acos of X gives an angle in [0, π], and a negative Y mirrors it to 2π minus that angle,
        /// so the result lies in [0, 2π). p must be a unit vector, since Acos of an X outside [-1,
        /// 1] is NaN. Example: (0, -1) gives Acos(0) = π/2, then 2π - π/2 = 3π/2.
        /// </summary>
        public static float ComputeAngleWithVector100(Vector2 p)
        {
            float ang = (float)Math.Acos(p.X);
            if(p.Y < 0)
                ang = (float)(2.0f * Math.PI - ang);
            return ang;
        }

        /// <summary>
        /// Shifts x by one span (max - min) when it lies outside the range, which brings back only
        /// values at most one span away; e.g. Wrap(7, 0, TWO_PI) returns about 0.717.
        /// </summary>
        public static float Wrap(float x, float min, float max)
        {
            if(x >= min)
            {
                if(x <= max)
                    return x;
                return x - max + min;
            }
            // x < min
            return x - min + max;
        }

        /// <summary>
        /// Accepts the bounds in either order by passing the smaller one to Clamp as min.
        /// </summary>
        public static float SetInBetween(float x, float v1, float v2)
        {
            if (v1 < v2)
                return Clamp(x, v1, v2);
            else
                return Clamp(x, v2, v1);
        }       

        public static float Clamp(float x, float min, float max)
        {
            if(x >= min)
            {
                if(x <= max)
                    return x;
                return max;
            }
            // x < min
            return min;
        }

        public static int Clamp(int x, int min, int max)
        {
            if (x >= min)
            {
                if (x <= max)
                    return x;
                return max;
            }
            // x < min
            return min;
        }

        /// <summary>
        /// Clamping first keeps the result inside the destination range; with source 0..10 and
        /// destination 100..200, val 15 becomes 10 and maps to 200.
        /// </summary>
        public static float LerpClamp(float val, float src_start, float src_end, float dst_start, float dst_end)
        {
            return Lerp(Clamp(val, src_start, src_end), src_start, src_end, dst_start, dst_end);
        }

        //val, in [src_start, src_end], float src_start, float src_end, return a value in [dst_start, dst_end]
        public static float Lerp(float val, float src_start, float src_end, float dst_start, float dst_end)
        {
            // Scales the offset from src_start by the ratio of the range lengths: Lerp(5, 0, 10,
            // 100, 200) = 100 * 5 / 10 + 100 = 150. Equal src_start and src_end divide by zero,
            // giving an infinite or NaN float.
            return (dst_end - dst_start) * (val - src_start) / (src_end - src_start) + dst_start;
        }

        // val in src_start to src_end lerped with sine function in dst_start dst_end
        public static float LerpSine(float val, float src_start, float src_end, float dst_start, float dst_end)
        {
            // Maps val to an angle in [0, π], whose cosine changes slowly at both ends and fastest
            // in the middle, giving an eased curve; the source midpoint gives cosine 0 and so the
            // destination midpoint.
            float tmp = Lerp(val, src_start, src_end, 0.0f, fgMath.PI);
            float tmp2 = (float)Math.Cos(tmp);  // 1 --> -1
            float tmp3 = Lerp(tmp2, 1.0f, -1.0f, dst_start, dst_end); // function inverted
            return tmp3;
        }

        //dans l'explication de Lerp float pour vecteur
        public static Vector2 Lerp(float val, float src_start, float src_end, Vector2 dst_start, Vector2 dst_end)
        {
            // Unlike the float overload, values outside the source range return the nearest
            // endpoint instead of extrapolating.
            if (val <= src_start)
                return dst_start;
            if (val >= src_end)
                return dst_end;
            return (dst_end - dst_start) * (val - src_start) / (src_end - src_start) + dst_start;
        }

        public static Vector2 GenerateRotationVector(float ang)
        {
            return new Vector2((float)Math.Cos(ang), (float)Math.Sin(ang));
        }

        // int aleatoire entre INF et SUP INCLUS
        public static int RangeRand(int src, int dst)
        {
            // Random.Next excludes its upper bound, so dst + 1 makes dst itself a possible result.
            return fgGenerics.Random.Next(src, dst + 1);
        }

        // float aleatoire entre src et dst exclus
        public static float RangeRand(float src, float dst)
        {
            // NextDouble lies in [0, 1), so the result runs from src up to but not including dst.
            return ((float)fgGenerics.Random.NextDouble() * (dst - src)) + src;
        }

        public static float DistancePointSegment(Vector2 point, Vector2 segment_start, Vector2 segment_end, bool ignore_dist_to_extremities)
        {
            bool tmp = true;
            // The overload below reports whether the nearest point lies inside the segment; this
            // wrapper discards that flag.
            return DistancePointSegment(point, segment_start, segment_end, ref tmp, ignore_dist_to_extremities);
        }

        public static float DistancePointSegment(Vector2 point, Vector2 segment_start, Vector2 segment_end, ref bool dist_to_segment, bool ignore_dist_to_extremities)
        {
            Vector2 segment = segment_end - segment_start;
            // Projection parameter of point onto the segment's line: 0 at segment_start, 1 at
            // segment_end. A zero-length segment divides 0 by 0, and the NaN fails both range
            // tests below, so the result is NaN.
            float projected_to_one = ((point.X - segment_start.X) * segment.X + (point.Y - segment_start.Y) * segment.Y) / Vector2.Dot(segment, segment);

            if (projected_to_one < 0.0f)
            {
                dist_to_segment = false;


                // si on veut ignorer le calc de distance aux extremitees
                if (ignore_dist_to_extremities)
                    return -1.0f; // la facon la plus simple de dire qu'on veut pas traiter cette distance

                Vector2 tmp = segment_start - point;
                return (tmp).Length() ;
            }
            if(projected_to_one > 1.0f)
            {
                dist_to_segment = false;

                // si on veut ignorer le calc de distance aux extremitees
                if (ignore_dist_to_extremities)
                    return -1.0f; // la facon la plus simple de dire qu'on veut pas traiter cette distance

                Vector2 tmp = segment_end - point;
                return (tmp).Length();
            }

            dist_to_segment = true;

            // For segment (0,0)-(10,0) and point (5,3), the parameter is 50 / 100 = 0.5, the foot
            // is (5,0) and the distance is 3.
            Vector2 p3 = Vector2.Lerp(segment_start, segment_end, projected_to_one);
            return (p3 - point).Length();
        }

        public static Rectangle FindRectangleFromTwoCorners(Vector2 c1, Vector2 c2)
        {
            // The top-left corner takes the smaller coordinate on each axis, truncated to int; c1
            // (5.7, 2) and c2 (1.2, 8) give x 1, y 2, width (int)4.5 = 4 and height 6.
            int r_x = (c1.X < c2.X) ? (int)c1.X : (int)c2.X;
            int r_y = (c1.Y < c2.Y) ? (int)c1.Y : (int)c2.Y;

            return new Rectangle(r_x, r_y, (int)Math.Abs(c2.X - c1.X), (int)Math.Abs(c2.Y - c1.Y));
        }

        /// <summary>
        /// Steps by speed times this frame's seconds and snaps to the target on overshoot. Equal
        /// inputs take the else branch, step below to and are snapped back, so the result is to.
        /// </summary>
        public static float FromToWithSpeed(float from, float to, float speed)
        {
            if (from < to)
            {
                from += speed * (float)fgGame.Get.GameTime.ElapsedGameTime.TotalSeconds;
                if (from > to) // would never pass over
                    from = to;
            }
            else // from > to
            {
                from -= speed * (float)fgGame.Get.GameTime.ElapsedGameTime.TotalSeconds;
                if (from < to) // would never pass over
                    from = to;
            }
            return from;
        }
    }
}
