/*
 * Turns an edited list of control points into a dense polyline of GeneratedPoints using Hermite
 * interpolation. It then gives a position and angle for any distance along that polyline. The
 * constructor samples each segment, records each sample's distance to the next, derives a
 * direction angle per sample and sums the distances into TotalLength.
 * ComputePositionAndAngleFromPosOnSpline walks those same distances to find the sample pair
 * surrounding the requested distance.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using velralix;

namespace swg12Shared
{
	public class Spline
	{
		private const float NB_PIXELS_BETWEEN_SPLINE_GENERATED_POINTS = 15f;

		public Spline (EditedSplineDef esd, float sharpness, bool loop)
		{
			// With zero or one point, the spline keeps an empty GeneratedPoints list and a
			// TotalLength of 0.
			if (esd.Points.Count <= 1) return;
			
			List<Vector2> the_points = new List<Vector2>();
			the_points.AddRange(esd.Points);
			
			// Appending the first point closes the loop, adding one extra segment back to the
			// start.
			if (loop) the_points.Add(the_points[0]);
			
			/*
			our . spline algorithm is inspired by topics discussed in those editing webpages 
			http://devmag.org.za/2011/04/05/bzier-curves-a-tutorial/
			http://forums.create.msdn.com/forums/p/63876/400162.aspx
			*/
			
			for (int i = 0; i < the_points.Count - 1; i++)
			{
				Vector2 vSegment = the_points[i + 1] - the_points[i];
				float vLength = vSegment.Length();
				// p0 is the tangent at points[i], computed as next minus previous. p1 is the
				// tangent at points[i+1]. Open ends fall back to the segment itself, while a loop
				// wraps around using points[Count-2] and points[1].
				Vector2 p0 = the_points[i + 1];
				
				if (i == 0)
				{
					if (loop)
					{
						p0 -= the_points[the_points.Count - 2];
					}
					else
					{
						p0  -= the_points[0];
					}
				}
				else
				{
					p0 -= the_points[i - 1];
				}
				
				Vector2 p1 = - the_points[i];
			
				if (i + 1 == the_points.Count - 1)
				{
					if (loop)
					{
						p1 += the_points[1];
					}
					else
					{
						p1 += the_points[i + 1];
					}
				}
				else
				{
					p1 += the_points[i + 2];	
				}
				
				/* sharpness is -1 when using standard spline, doesn't apply */			
				if (sharpness >= 0)
				{
					// With sharpness 0.5, interior tangents become half the neighbour difference,
					// which is the Catmull-Rom form.
					p0 = p0 * sharpness;
					p1 = p1 * sharpness;
				}
				
				/* find the number of steps between points, in order to have a point every 15 pixels */
				int steps_between_points = (int)(vLength / NB_PIXELS_BETWEEN_SPLINE_GENERATED_POINTS) + 1;
			
				/* just before looping, we need a little extra step */
				int tmp_steps = steps_between_points;
				
				if (loop && (i == the_points.Count - 2))
				{
					tmp_steps += 1;
				}
				
				for (int s = 0; s < tmp_steps; s++)
				{
					// f runs from 0 up to but not including 1, so each segment's end is produced
					// as the next segment's first sample. For a 40 px segment, steps = 2 + 1 = 3,
					// giving f = 0, 1/3 and 2/3. The looping extra step reaches f = 1.
					float f = ((float)s ) / ((float)steps_between_points);
					
					GeneratedPoint gp = new GeneratedPoint();
					gp.Position = Vector2.Hermite(the_points[i], p0, the_points[i + 1], p1, f);
					GeneratedPoints.Add(gp);
					
					if (GeneratedPoints.Count > 1)
					{
						// The previous sample's distance is filled in when each new sample
						// arrives, so the last sample keeps 0.
						GeneratedPoints[GeneratedPoints.Count - 2].DistanceToNextPoint = 
							(GeneratedPoints[GeneratedPoints.Count - 1].Position - GeneratedPoints[GeneratedPoints.Count - 2].Position).Length();
					}
				}
			}
			
			TotalLength = 0;
			
			/* compute normals */
			for (int s = 0; s < GeneratedPoints.Count; s++)
			{	
				GeneratedPoint gp = GeneratedPoints[s];
					
				GeneratedPoint prev_gp = GeneratedPoints[s == 0 ? 0 : s - 1];
				GeneratedPoint next_gp = GeneratedPoints[s == GeneratedPoints.Count - 1 ? GeneratedPoints.Count - 1 : s + 1];
				
				// For a loop, the last sample repeats the first, so neighbours skip it by using
				// Count-2 and 1. Open ends compare a sample against itself and its single
				// neighbour.
				if (loop && s == 0)
				{
					prev_gp = GeneratedPoints[GeneratedPoints.Count - 2];
				}
				
				if (loop && s == GeneratedPoints.Count - 1)
				{
					next_gp = GeneratedPoints[1];
				}
				
				Vector2 v = next_gp.Position - prev_gp.Position;
				
				// With exactly two edited points, every sample takes the first-to-second
				// direction.
				if (esd.Points.Count == 2)
				{
					v = esd.Points[1] - esd.Points[0];
				}
				
				v.Normalize();
				
				gp.Angle = velralix.fgMath.ComputeAngleWithVector100(v);
				
				// Because the last distance is 0, TotalLength is the polyline's length.
				TotalLength += gp.DistanceToNextPoint;
			}
		}
		
		/* this function returns a position on the spline and its angle,
		 * given the input "p" in [0, 1]
		 * 
		 * O --> 0
		 * |--> p
		 * |--> 1
		 * x --> T(otal Length)
		 * 
		 * */
		public Vector2 ComputePositionAndAngleFromPosOnSpline(float p, ref float angle)
		{
			// The value p is compared against summed pixel distances, so it is a distance from the
			// first sample, meaningful up to TotalLength.
			angle = 0;
			
			if (GeneratedPoints.Count < 2) return new Vector2(0, 0);
				
			if (p <= 0)
			{
				/* return an extrapolated position, use the angle of the first point */
				Vector2 dir = fgMath.GenerateRotationVector(GeneratedPoints[0].Angle);
				angle = GeneratedPoints[0].Angle;

				// A negative p steps backwards from the first sample along the vector built from
				// its angle.
				return GeneratedPoints[0].Position + dir * p;
			}
			
			float pos = 0f;
			
			for (int i = 0; i < GeneratedPoints.Count - 1; i++)
			{
				float len = GeneratedPoints[i].DistanceToNextPoint;
				
				if (pos + len > p)
				{
					float a1 = GeneratedPoints[i].Angle;
					float a2 = GeneratedPoints[i + 1].Angle;
					
					// This unwraps the angle so the interpolation takes the short way around. For
					// a1 = PI - 0.1 and a2 = -PI + 0.1, a1 becomes -PI - 0.1 and the midpoint is
					// -PI rather than 0.
					if (a1 - a2 > fgMath.PI)    a1 -= fgMath.TWO_PI;
					else if (a2 - a1 > fgMath.PI)  a2 -= fgMath.TWO_PI;
					
					angle = fgMath.Lerp(p, pos, pos + len, a1, a2);
					
					return fgMath.Lerp(p, pos, pos + len, GeneratedPoints[i].Position, GeneratedPoints[i + 1].Position);
				}

				pos += len;
			}
			
			// Any p at or beyond the summed length returns the last sample unchanged.
			angle = GeneratedPoints[GeneratedPoints.Count - 1].Angle;
				
			return GeneratedPoints[GeneratedPoints.Count - 1].Position;
		}
		
		public List<GeneratedPoint> GeneratedPoints = new List<GeneratedPoint>();
		public float TotalLength = 0;
	}
}
