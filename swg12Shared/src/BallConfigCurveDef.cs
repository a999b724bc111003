using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using velralix;

namespace swg12Shared
{
	/* ball configuration along a curve that may evolve along the game run time */
	public class BallConfigCurveDef
	{	
		/// <summary>
		/// The private list is serialized through the attribute. The getter-only property hands out
		/// that same list, so callers edit it in place.
		/// </summary>
		[ContentSerializer]		
		private List<int> _ball_indices = new List<int>();

		public List<int> BallIndices {
			get {
				return _ball_indices;
			}
		}
		
		private List<Spline> _splines = new List<Spline>();
		
		public List<Spline> Splines {
			get {
				return _splines;
			}
			set {
				_splines = value;
			}
		}
		
		public float Speed;
		public float DynaRot;
		public float TotalSplineLength = 0;
		public float SpaceBetweenBalls = 0;
	}

}
