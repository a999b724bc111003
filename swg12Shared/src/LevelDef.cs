/*
 * Root description of a level. It holds the lists of balls, joints, items and edited curves, plus
 * level-wide settings. Optional fields keep their initial values when serialized content omits
 * them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace swg12Shared
{
	public enum EGravity
	{
		NONE,
		DOWN,
		UP,
	}
	
	public enum ELauncherSetup
	{
	    TOP_CENTER,
		BOTTOM_LEFT,
		BOTTOM_RIGHT,
		MIDDLE_LEFT,
		MIDDLE_RIGHT,
		MULTI_2P_1,
		MULTI_2P_2,
		TOP_LEFT_CENTER,
		TOP_RIGHT_CENTER,
		CENTER,
		/// <summary>
		/// NB_SETUPS equals 10, the count of setups before it.
		/// </summary>
		NB_SETUPS
	}

	public class LevelDef
	{
		public enum EVersion
		{
			LVL, // read/write a .lvl
			XML, // read/write a .xml
		}

		public EVersion Version;

		public List<BallDef> BallDefs = new List<BallDef>();
		public List<JointDef> JointDefs = new List<JointDef>();
		
		[ContentSerializerAttribute(Optional=true)]
		public List<ItemDef> ItemDefs = new List<ItemDef>();
		
		public List<EditedCurveDef> Curves = new List<EditedCurveDef>();
		
		[ContentSerializerAttribute(Optional=true)]
		public float InitialTime = 60;
		
		[ContentSerializerAttribute(Optional=true)]
		public EGravity EGravity = EGravity.DOWN;
		
		/// <summary>
		/// When absent, LauncherSetup stays at its zero value, TOP_CENTER.
		/// </summary>
		[ContentSerializerAttribute(Optional=true)]
		public ELauncherSetup LauncherSetup;
		
		/// <summary>
		/// The default is an all-zero Rectangle.
		/// </summary>
		[ContentSerializerAttribute(Optional=true)]
		public Rectangle FrameRectangle = new Rectangle();
	}
}
