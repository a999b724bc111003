/*
 * Describes a Box2D joint by joint type, two integer references Ball1 and Ball2 (both -1 by
 * default) and two local vectors. The local vectors stay at Vector2.Zero when absent from content.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Box2D.XNA;

namespace swg12Shared
{
	public class JointDef
	{
		public JointType JointType;
		public int Ball1 = -1;
		public int Ball2 = -1;
		
		[ContentSerializer(Optional=true)]
		public Vector2 Local1 = Vector2.Zero;
		
		[ContentSerializer(Optional=true)]
		public Vector2 Local2 = Vector2.Zero;
		
		public JointDef() {}

		public JointDef(JointType type, int b1, int b2, Vector2 l1, Vector2 l2)
		{
			JointType = type;
			Ball1 = b1;
			Ball2 = b2;
			Local1 = l1;
			Local2 = l2;
		}
	}
}
