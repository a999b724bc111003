/*
 * Enumerations shared by the level definitions for shapes, colors, physics kinds, object kinds,
 * position kinds and target kinds.
 */
namespace swg12Shared
{
	/****************************************************************************/
	
	public enum EBallShape
	{
		/// <summary>
		/// Values start at -1, so _EMPTY is 0 and SQUARE_A is 1.
		/// </summary>
		SHAPE_INVALID = -1,
		
		_EMPTY = 0,
		
		SQUARE_A,
		BIG_CIRCLE_A,
		SMALL_CIRCLE_A,
		SMALL_SQUARE_A,
		TRIANGLE_A,
		PENTAGON_A,
		CIRCLE_CONC,
		COMPLEX_L,
		COMPLEX_S,
		LARGE_BAR,
		SMALL_BAR,
		CROSS,
		TRICROSS,	
		
		BUMPER_CIRCLE,
		BUMPER_SQUARE,
		
		ENDLINE,
		FORCE_FIELD_BARRIER,
		
		SWITCH_SWITCH,
		SWITCH_SWITCH_ON,
		SWITCH_BOX,
		CONTAINER,
		CONTAINER_DOOR,
		
		COL_CIRCLE
	}
	
	
	public enum EBallColor
	{
		COL_INVALID = -1,
		WHITE,
		BLUE,
		RED,
		YELLOW,
		GREEN,
		
		/// <summary>
		/// WHITE (0) lies outside the color range. BLUE is 1 and GREEN is 4, so _NB_COLORS = 4 - 1
		/// + 1 = 4.
		/// </summary>
		_FIRST_COLOR = BLUE,
		_LAST_COLOR = GREEN,
		_NB_COLORS = _LAST_COLOR - _FIRST_COLOR + 1		
	}

	public enum EGameDynaType
	{
		GDT_STATIC,		
		GDT_DYNAMIC,
		GDT_MOTORISED,
		GDT_PIVOT,
		GDT_UNKNOWN
	}
	
	public enum EObjectType
	{
		OT_INVALID = -1,
		OT_BALL,
		OT_TARGET,
		OT_OBJECT,
		OT_GHOST,
		OT_DISABLED
	}
	
	public enum EPosType
	{
		PT_INVALID = -1,
		PT_STANDARD,
		PT_CURVE,
		PT_ONLAUNCHER,
		PT_TELEPORTING,
		/// <summary>
		/// PT_MAX equals 4, the number of valid position kinds before it.
		/// </summary>
		PT_MAX
	}

	public enum ETargetType
	{
		TT_INVALID = -1,
		TT_SHRINK
	}

}
