/*
 * Base class for game components registered with the shared game object that have no view of their
 * own, using one ordering number for both update and draw, plus an empty PostDraw hook for
 * subclasses.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace velralix
{
	/// fgゲームライブラリ（ビューを持たない）
	public class fgLib : DrawableGameComponent
	{
		public fgLib( int uo ) : base( fgGame.Get )
		{
			UpdateOrder = DrawOrder = uo;
		}

		/// 描画ルーチン（スプライトバッチから抜けているときに呼ばれる）
		public virtual void PostDraw( float delta_time )
		{
		}
	}
}
