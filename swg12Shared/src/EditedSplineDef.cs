/*
 * Holds the control points of one edited spline. Spline generates samples only when there are at
 * least two points.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace swg12Shared
{
	/****************************************************************************/
	/*
	 * "axial" definition of a spline. 
	 */
	public class EditedSplineDef
	{
		public EditedSplineDef()
		{
		}
		
		public List<Vector2> Points = new List<Vector2>();
	}
}
