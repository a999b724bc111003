/*
 * Describes a physics body by shape, mass and dimensions. CreatePhysDyna builds an fgPhysDyna from
 * that description and can scale the mass.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using velralix;

namespace swg12Shared
{
	public class DynaDef
	{	
		public DynaDef()
		{
		}

		public enum EShape
		{
			ELLIPSE,
			CAPSULE,
			POLYGON,
		}

		public fgPhysDyna CreatePhysDyna()
		{
			return CreatePhysDyna(1f);
		}
		
		/// <summary>
		/// With Mass 2 and mass_coef 0.5, the body is initialised with mass 1. Only ELLIPSE and
		/// POLYGON call an init method; POLYGON is built as a rectangle of the given dimensions.
		/// </summary>
		public fgPhysDyna CreatePhysDyna(float mass_coef)
		{
			fgPhysDyna PhysDyna = new fgPhysDyna();
			
			if (Shape == EShape.ELLIPSE)
			{
				PhysDyna.InitEllipse(Mass * mass_coef, Dimensions.X, Dimensions.Y);
			}
			else if (Shape == EShape.POLYGON)
			{
				PhysDyna.InitRectangle(Mass * mass_coef, Dimensions.X, Dimensions.Y);
			}			
			
			return PhysDyna;
		}
			
		public EShape Shape;
		public float Mass;
		public Vector2 Dimensions = new Vector2(0, 0);
		public List<DynaDef> SubBodies = new List<DynaDef>();
	}
}
