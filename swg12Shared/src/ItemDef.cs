/*
 * Describes a level item by type, with two generic vectors and two floats whose meaning depends on
 * the type.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace swg12Shared
{
	public enum EItemType
	{
		INVALID = -1,
		WIND,
		TELEPORTER,
		BLACK_HOLE,
		GEARBAR
	}

	public class ItemDef
	{
		public EItemType Type = EItemType.INVALID;
		public Vector2	 V1 = Vector2.Zero;
		public Vector2	 V2 = Vector2.Zero;
		public float	 F1 = 0;
		public float	 F2 = 0;

		public ItemDef() {}

		/// <summary>
		/// The shorter constructors chain to the full one and zero whatever is omitted. For
		/// example, ItemDef(WIND, v) leaves V2 at Vector2.Zero and F1 and F2 at 0.
		/// </summary>
		public ItemDef(EItemType type, Vector2 v1) : this(type, v1, Vector2.Zero, 0, 0) {}
		public ItemDef(EItemType type, Vector2 v1, Vector2 v2) : this(type, v1, v2, 0, 0) {}
		public ItemDef(EItemType type, Vector2 v1, Vector2 v2, float f1, float f2) 
		{
			Type = type;
			V1 = v1;
			V2 = v2;
			F1 = f1;
			F2 = f2;
		}
	}
}
