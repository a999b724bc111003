using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace swg12Shared
{
	/****************************************************************************/
	/* 
	 * The Curve which is edited in our .lvl Level Files.
	 * lists a number of splines
	 */
	
	public class EditedCurveDef
	{
		public EditedCurveDef ()
		{
		}
		
		/* 
		 * list of spline. where : points are the points of the spline.
		 *                         the other values are common (but
		 *                         unused) to all splines of a curve
		 */	
		public List<EditedSplineDef> Splines = new List<EditedSplineDef>();

		/// <summary>
		/// Optional fields keep these defaults when absent from a level file.
		/// </summary>
		[ContentSerializerAttribute(Optional=true)]
		public float TimeForOneLap = 30;
		
		public float SpaceBetweenBalls = 50;
		public float Rotation = 0;
		
		[ContentSerializer(Optional=true)]
		public bool Loop = false;
		
		[ContentSerializer(Optional=true)]
		public bool Smooth = false;
		
		public EBallShape Shape = EBallShape.SQUARE_A;
	
		[ContentSerializer(Optional=true)]
		public float InitialTimeRatio = 0;
		
		/// <summary>
		/// Spline scales tangents by this value. A negative value leaves them unscaled.
		/// </summary>
		[ContentSerializer(Optional=true)]
		public float Sharpness = 0.5f;
		
		/// <summary>
		/// -1 is the value when no ball id is set.
		/// </summary>
		[ContentSerializer(Optional=true)]
		public int BallId = -1;
		
	}

}
