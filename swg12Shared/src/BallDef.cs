/*
 * Holds one placed object of a level: its shape, color, object and position kind, position, angle,
 * physics behaviour, motor speed and scale. The fields marked optional may be absent from
 * serialized content, in which case they keep their defaults: ForcedColor false, TargetType
 * TT_INVALID and ContainerBallId -1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Box2D.XNA;

namespace swg12Shared
{
	public class BallDef
	{
		public EBallShape Shape;
		public EPosType PosType = EPosType.PT_STANDARD;
		public EObjectType ObjType = EObjectType.OT_BALL;
		public EBallColor BallColor;
		public Vector2 Position = Vector2.Zero;
		public float Angle = 0f;
		public bool BloomBall = false;
		public EGameDynaType GameDynaType;
		public float MotorSpeed = 0;
		public float Scale;
		
		[ContentSerializer(Optional=true)]
		public bool ForcedColor = false;
		
		[ContentSerializer(Optional=true)]
		public ETargetType TargetType = ETargetType.TT_INVALID;
		
		[ContentSerializer(Optional=true)]
		public int ContainerBallId = -1;

		/// <summary>
		/// Sets every field in one call. Parameters are given in a different order from the field
		/// declarations, with obj_type coming after color.
		/// </summary>
		public BallDef(EBallShape shape, EPosType pos_type, EBallColor color, 
		               EObjectType obj_type, Vector2 position, float angle,
		               bool bloom_ball, EGameDynaType gdt, float motor_speed, float scale,
		               ETargetType ttype, bool forced_color, int id_container)
		{
			Shape = shape;
			PosType = pos_type;
			BallColor = color;
			Position = position;
			Angle = angle;
			ObjType = obj_type;
			BloomBall = bloom_ball;
			GameDynaType = gdt;
			MotorSpeed = motor_speed;
			Scale = scale;
			TargetType = ttype;
			ForcedColor = forced_color;
			ContainerBallId = id_container;
		}

		/// <summary>
		/// The parameterless constructor is what the XNA content serializer uses to create an
		/// instance before it assigns the fields.
		/// </summary>
		public BallDef() {}
	}
}
