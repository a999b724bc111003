using Microsoft.Xna.Framework;
using Box2D.XNA;
using ProjectMercury;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using velralix;
using telvavo;
using swg12Shared;

namespace telvavo
{ 
  /// <summary>
  /// Contact filter installed only when a level holds a FORCE_FIELD_BARRIER ball, letting launched
  /// balls pass through a barrier of their own colour.
  /// </summary>
  public class ForceFieldBarrierContactFilter:DefaultContactFilter
  {
    public override bool ShouldCollide(Fixture fixtureA, Fixture fixtureB)
    {
      if (base.ShouldCollide(fixtureA, fixtureB))
      {
        object ua = fixtureA.GetBody().GetUserData();
        object ub = fixtureB.GetBody().GetUserData();
        Ball ball1 = null;
        Ball ball2 = null;
        if (ua is Ball)
          ball1 = (Ball)ua;
        if (ub is Ball)
          ball2 = (Ball)ub;
        // Only ball-to-ball pairs get the colour test; every other pair keeps the base result.
        if (ball1 != null && ball2 != null)
      {
          // A launched ball collides with a barrier only when the colours differ; same-colour balls
          // pass through.
          if ((ball1.Shape == EBallShape.FORCE_FIELD_BARRIER && ball2.ObjectType == EObjectType.OT_BALL)||
            (ball2.Shape == EBallShape.FORCE_FIELD_BARRIER && ball1.ObjectType == EObjectType.OT_BALL))
            return ball1.BallColor != ball2.BallColor;
        }
        return true;
      }
      return false;
    }
  }
}
