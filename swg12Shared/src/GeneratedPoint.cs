/*
 * One sample of a Spline: its position, its distance to the next sample and its direction angle.
 */
using Microsoft.Xna.Framework;

namespace swg12Shared
{
	public class GeneratedPoint
	{
		public GeneratedPoint()
		{
		}

		public Vector2 Position = Vector2.Zero;
		public float DistanceToNextPoint = 0f;
		public float Angle = 0f;		
	}
}
