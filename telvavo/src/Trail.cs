/*
 * Records positions as X and Y curves keyed on a trail clock, and DebugDraw samples them across
 * the recent window as colour-blended points; Draw does nothing. Refresh moves the clock forward
 * by one per call whatever dt is, so TimeDisplayed is counted in Refresh calls.
 */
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
  public class Trail
  {
    public float EndWidth;
    public float TimeDisplayed = 10;
    public int NbVertices = 10;
    public float StartWidth = 10;
    public Color StartColor = Color.White;
    public Color EndColor = new Color(0,0,0,0);
    private Curve _x = new Curve();
    private Curve _y = new Curve();
    private float _trail_time; 

    public void AddPoint(Vector2 p)
    {
      // Both curves get the same key time, so their keys stay paired when old ones are removed.
      _x.Keys.Add(new CurveKey(_trail_time, p.X));
      _y.Keys.Add(new CurveKey(_trail_time, p.Y));
      // Keys older than the displayed window go, but the last one before it, which DebugDraw
      // still evaluates.
      while( _x.Keys.Count > 1 && _x.Keys[1].Position <= _trail_time - TimeDisplayed )
      {
        _x.Keys.RemoveAt(0);
        _y.Keys.RemoveAt(0);
      }
    }

    public void Refresh(float dt)
    {
      // Advances by one per call and ignores dt.
      _trail_time++;
    }

    public void Draw()
    {

    }

    public void DebugDraw()
    {
      if (_x.Keys.Count == 0)
        return;
      float last_kept_time = _x.Keys[_x.Keys.Count - 1].Position;
      for (int vertex = 0; vertex < NbVertices; vertex++)
      {
        float ratio = (float)vertex / (NbVertices - 1);
        Color color = Color.Lerp(StartColor, EndColor, ratio);

        // Samples from the newest key back over TimeDisplayed. For example, with the last key at
        // 20 and TimeDisplayed 10, the last vertex samples time 10 in EndColor. Sample times at or
        // below 0 are skipped.
        float wanted_time = fgMath.Lerp(ratio,0,1,last_kept_time, last_kept_time - TimeDisplayed);
        if (wanted_time <= 0)
          continue;
        Vector2 pos = new Vector2(_x.Evaluate(wanted_time), _y.Evaluate(wanted_time));
        fgDebug.Get.DrawPoint(pos, color, false);
      }
    }
  }
}
