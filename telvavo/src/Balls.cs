/*
 * Keeps every ball in play in one list and drives it each frame. GetNewBall creates, types and
 * registers each ball, and Update refreshes them all and then removes the ones that flag
 * themselves for destruction. Draw and PostDraw render the balls in two sprite batches so bumper
 * circles end up on top. A per-colour count of remaining targets feeds the colour queries and the
 * weighted random colour pick; it is only as current as the last GenerateAvailableColorsList call.
 * Balls dropped in a bucket wait in a queue that releases one per fixed interval and grants bonus
 * time. PrepareForGame runs before play to pair coloured ghosts with targets, seed bloom balls and
 * install the contact filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using velralix;
using telvavo;
using swg12Shared;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ProjectMercury;

namespace telvavo
{
  public class Balls:fgManager
  {
    /// <summary>
    /// Every ball the manager owns. Balls leave only through RemoveBall, and the indices returned
    /// by the Find methods point into this list until it changes.
    /// </summary>
    List<Ball> _balls = new List<Ball>();
    /// <summary>
    /// Remaining targets per colour, indexed by (int)EBallColor. Only GenerateAvailableColorsList
    /// fills it, and WHITE and COL_INVALID targets are never counted.
    /// </summary>
    int[] _targets_per_color = new int[5];
    /// <summary>
    /// Countdown until the front ball of the giving-time queue is released. It only matters while
    /// that queue is not empty.
    /// </summary>
    float _time_before_removing_ball_in_bucket;
    /// <summary>
    /// First-in first-out queue of bucketed balls waiting to give time; Update always releases
    /// index 0.
    /// </summary>
    List<Ball> _balls_in_bucket_giving_time = new List<Ball>(8);
    List<Ball> _balls_to_destroy = new List<Ball>(4); // used temporarily to avoid re alloc

    public List<Ball> BallsList { get { return _balls; } }
    public Ball GetBall(int i)
    {
      return _balls[i];
    }

    public int[] TargetsPerColor { get { return _targets_per_color; } }

    public bool BallInBucketGivingTime { get { return _balls_in_bucket_giving_time.Count > 0; } }


    /// <summary>
    /// The colour passed here is only a placeholder, RED for shapes that have colours and WHITE
    /// otherwise. RandomizeColor then picks the real colour after the ball is built.
    /// </summary>
    public Ball GetNewBall(EBallShape shape, EPosType type)
    {
      EBallColor color = Globals.Get.ShapeHasColors(shape) ? EBallColor.RED : EBallColor.WHITE;
      Ball ball = GetNewBall(shape, type, color);
      ball.RandomizeColor();
      return ball;
    }

    public bool IsAnyTargetRemaining
    {
      get
      {
        for (int i = 0; i < BallsList.Count; i++)
        {
          if (BallsList[i].IsATarget)
            return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Returns true at the first target whose colour is listed. An empty array gives false.
    /// </summary>
    public bool IsAnyTargetRemainingOfGivenColors(EBallColor[] colors)
    {
      for (int i = 0; i < BallsList.Count; i++)
      {
        if (BallsList[i].IsATarget)
        {
          for (int j = 0; j < colors.Length; j++)
          {
            if (BallsList[i].BallColor == colors[j])
              return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Every new ball is added to _balls and typed from its shape as OT_TARGET or OT_OBJECT.
    /// Callers such as PrepareForGame may change that type afterwards.
    /// </summary>
    public Ball GetNewBall(EBallShape shape, EPosType type, EBallColor color)
    {
      Ball b = new Ball(shape, type, color);
      b.SetUpSpriteAndDyna();
      if (Globals.Get.ShapeIsTarget(shape))
        b.SetObjectType(EObjectType.OT_TARGET);
      else
        b.SetObjectType(EObjectType.OT_OBJECT);
      _balls.Add(b);
      return b;
    }

    /// <summary>
    /// Removing from the front sends each ball through RemoveBall's termination and queue cleanup.
    /// The loop ends only when the list is empty, so the Clear that follows has nothing left to
    /// remove.
    /// </summary>
    public void Clear()
    {
      while (_balls.Count > 0)
      {
        RemoveBall(_balls[0]);
      }
      _balls.Clear();
    }

    public int GetNbTargets()
    {
      int res = 0;
      for (int i = 0; i < BallsList.Count; i++)
      {
        if (BallsList[i].IsATarget)
          res++;
      }
      return res;
    }

    /// <summary>
    /// A target is counted once per matching entry, so a colour listed twice in color_list counts
    /// its targets twice.
    /// </summary>
    public int GetNbTargetsOfGivenColors(EBallColor[] color_list)
    {
      int res = 0;
      for (int i = 0; i < BallsList.Count; i++)
      {
        if (BallsList[i].IsATarget)
        {
          for (int j = 0; j < color_list.Length; j++)
          {
            if (BallsList[i].BallColor == color_list[j])
              res++;
          }
        }
      }
      return res;
    }

    /// <summary>
    /// Returns the iball-th target in list order, counting from zero and skipping non-targets. For
    /// example, with [object, target A, target B], iball 1 returns B. It returns null when there
    /// are not enough targets.
    /// </summary>
    public Ball GetTargetBall(int iball)
    {
      for (int i = 0; i < BallsList.Count; i++)
      {
        if (BallsList[i].IsATarget)
        {
          if (iball == 0)
            return BallsList[i];
          else
            iball--;
        }
      }
      return null;
    }

    /// <summary>
    /// Launched balls and teleporting balls count as moving unless they are on the launcher or in a
    /// bucket. A null color_list accepts any colour.
    /// </summary>
    public bool IsAnyNonBucketBallMovingOfGivenColors(EBallColor[] color_list)
    {
      for (int i = 0; i < _balls.Count; i++)
      {
        Ball b = _balls[i];
        if (b.ObjectType == EObjectType.OT_BALL || b.PosType == EPosType.PT_TELEPORTING)
        {
          if (b.PosType != EPosType.PT_ONLAUNCHER && (b.InBucket == false))
          {
            if (color_list != null)
            {
              for (int c = 0; c < color_list.Length; c++)
              {
                if (color_list[c] == b.BallColor)
                  { return true; }
              }
            }
            else { return true; }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Reads the counts left by the last GenerateAvailableColorsList call.
    /// </summary>
    public bool IsColorAvailable(EBallColor col)
    {
      return _targets_per_color[(int)col] != 0;
    }

    public EBallColor GetRandomAvailableColor(EBallColor[] restriction)
    {
      // WHITE is never counted as available, so no pick is ever rejected and the result is uniform
      // among the available colours.
      return GetRandomAvailableColor(EBallColor.WHITE, restriction);
    }

    public void PrepareNewLaunch()
    {
      GenerateAvailableColorsList();
    }

    /// <summary>
    /// Zeroes every count and then tallies each target by colour.
    /// </summary>
    public void GenerateAvailableColorsList()
    {
      for (int i = 0; i < _targets_per_color.Length; i++)
        _targets_per_color[i] = 0;
      foreach (Ball b in _balls)
      {
        if (b.IsATarget)
        {
          int key = (int)b.BallColor;
          if (key != (int)EBallColor.COL_INVALID && key != (int)EBallColor.WHITE)
          {
            _targets_per_color[key]++;
          }
        }
      }
    }

    /// <summary>
    /// Color to weigh has 50% chance to be chosen if other colors are also available (restrictions not taken in account)
    /// </summary>
    /// <param name="weighted_color"></param>
    /// <param name="restriction"></param>
    /// <returns></returns>
    public EBallColor GetRandomAvailableColor(EBallColor weighted_color, EBallColor[] restriction)
    {
      bool[] col_list = new bool[5];
      int nb_color_available = 0;

      // Colour indexes 0 to GREEN are considered; restriction keeps only the listed colours.
      for (int i = 0; i <= (int)EBallColor.GREEN; i++)
      {
        col_list[i] = _targets_per_color[i] != 0;
        if (restriction != null)
        {
          bool bfound = false;
          for (int j = 0; j < restriction.Length; j++)
          {
            if ((int)restriction[j] == i)
            {
              bfound = true;
            }
          }
          if (bfound == false)
            col_list[i] = false;
        }
        if (col_list[i])
          nb_color_available++;
      }

      // No colour left: picks any from RED to GREEN regardless of targets.
      if (nb_color_available == 0)// Oh oh, did not find any color, this can happen e.g cross colored level with left and right color finished 
      {
        // Return random actually handled by Ball.RandomizeColor
        return (EBallColor)fgMath.RangeRand((int)EBallColor.RED, (int)EBallColor.GREEN);
      }

      // First pick of weighted_color is rejected once and redrawn; with two colours available it
      // wins 1/2 * 1/2 = 1/4 of the time.
      bool was_shifted = false;
      while (true)
      {
        // Find color in the list of color available...
        int rank = fgMath.RangeRand(0, nb_color_available - 1);
        for (int i = 0; i <= (int)EBallColor.GREEN; i++)
        {
          if (col_list[i])
          {
            if (rank == 0)
            {
              if (i == (int)weighted_color && was_shifted == false)
              {
                was_shifted = true;
                // The break restarts the while loop with a fresh rank. was_shifted is now true, so
                // the next draw returns whatever it lands on, and the loop ends by the second draw
                // at the latest.
                break;
              }
              return (EBallColor)i;
            }
            rank--;
          }
        }
      }
    }

    /// <summary>
    /// Releases at most one queued bucket ball per call, however large delta_time is, then
    /// refreshes every ball and removes those marked for destruction.
    /// </summary>
    public override void Update(float delta_time)
    {
      velralix.ProfInfo pi = fgProfile.Get.BeginProf("Balls.U");
      // The "pop bumper like" effect, giving time
      if (_balls_in_bucket_giving_time.Count != 0)
      {
        _time_before_removing_ball_in_bucket -= delta_time;
        if (_time_before_removing_ball_in_bucket < 0)
        {
          // Adding the interval instead of resetting keeps the overshoot. A frame that runs 0.1 s
          // past zero shortens the next wait by 0.1 s.
          _time_before_removing_ball_in_bucket += Globals.TIME_BEFORE_REMOVING_BALL_IN_BUCKET;
          Ball b = _balls_in_bucket_giving_time[0];
          b.SetDisappearing();

          // Add sec, display it
          if (b.LastThingHit != EHittableThings.JUST_LAUNCHED)
          {
            int sec = b.BloomBall ? 5 : 2;
            GMGame.Get.Score.AddBonusTime(sec);

            // Add animated text
            StringBuilder sb = new StringBuilder(16, 16);
            sb.ConcatFormat(fgGame.Get.GetString("SecBonus"), sec);
            GMGame.Get.AnimTexts.Add(new AnimText(sb, b.Position, EAnimTextType.TIME_BONUS, b.BallColor));
          }
          _balls_in_bucket_giving_time.RemoveAt(0);
        }
      }

      // Update all tough
      _balls_to_destroy.Clear();
      for (int i = 0; i < _balls.Count; i++)
      {
        Ball b = _balls[i];
        b.Refresh(delta_time);
        if (b.MustBeDestroyed)
          _balls_to_destroy.Add(b);
      }

      // Destroy those needed
      for (int i = 0; i < _balls_to_destroy.Count; i++)
      {
        RemoveBall(_balls_to_destroy[i]);
      }
      pi.EndProf();
    }

    public void UpdateColorBlind()
    {
      for (int i = 0; i < _balls.Count; i++)
      {
        Ball b = _balls[i];
        b.UpdateColorBlind();
      }
    }

    /// <summary>
    /// The timer is set only when the queue goes from empty to non-empty. Later balls wait behind
    /// the first one instead of restarting its countdown.
    /// </summary>
    public void AddToGivingTime(Ball b)
    {
      if (_balls_in_bucket_giving_time.Count == 0)
        _time_before_removing_ball_in_bucket = Globals.TIME_BEFORE_REMOVING_BALL_IN_BUCKET;
      _balls_in_bucket_giving_time.Add(b);
    }

    /// <summary>
    /// Apply ball gravity on launched balls and level gravity on the others
    /// </summary>
    public void UpdateGravity()
    {
      // Nothing is applied without a level. Launched balls off the launcher get the game's ball
      // gravity, and every other ball gets the level gravity unless that is NONE. Each force is
      // scaled by body mass, so all bodies get the same acceleration.
      if (GMGame.Get.Level != null) // Loaded or crashed
      {
        Vector2 gravity = GMGame.Get.Level.Gravity;
        for (int i = 0; i < BallsList.Count; i++)
        {
          Ball b = BallsList[i];
          if (b.ObjectType == EObjectType.OT_BALL && b.PosType != EPosType.PT_ONLAUNCHER)
          {
            b.Dyna.ApplyForceAtCoM(GMGame.Get.BallGravity * b.Dyna.LowLevelBody.GetMass());
          }
          else if ((GMGame.Get.Level.EGravity != EGravity.NONE))	// Otherwise balls must stay away !
          {
            b.Dyna.ApplyForceAtCoM(gravity * b.Dyna.LowLevelBody.GetMass());
            if (b.Shape == swg12Shared.EBallShape.CONTAINER)
            {
              // Doors :)
              for (int j = 0; j < Ball.NB_CONTAINER_DOORS; j++)
              {
                // CONTAINER balls also carry two door bodies that need the same gravity.
                b.Doors[j].ApplyForceAtCoM(gravity * b.Doors[j].LowLevelBody.GetMass());
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Does nothing for a ball not in the list, so repeated calls terminate a ball only once.
    /// Taking the ball out of the giving-time queue stops Update from releasing a removed ball.
    /// </summary>
    public void RemoveBall(Ball b)
    {
      if (_balls.Contains(b))
      {
        b.InternalTerm();
        _balls_in_bucket_giving_time.Remove(b);
        _balls.Remove(b);
      }
    }

    public override void Draw(float delta_time)
    {
      velralix.ProfInfo pi = fgProfile.Get.BeginProf("Balls.Draw");

      SpriteBatch sb = fgGame.Get.SpriteBatch;
      sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
          DepthStencilState.None, RasterizerState.CullCounterClockwise, null,
          Resolution.GetTransformationMatrix());

      // In zero-gravity levels the border lines are drawn first, underneath the balls.
      if ((GMGame.Get.Level != null) && GMGame.Get.Level.EGravity == EGravity.NONE)
        fgDraw.Get.DrawRoundLines(GMGame.Get.NoGravityBorders, 1, new Color(80, 80, 80));
      for (int i = 0; i < _balls.Count; i++)
      {
        Ball b = _balls[i];

        // BUMPER_CIRCLE balls are drawn later in PostDraw, after the other balls' post draw.
        if (b.Shape != swg12Shared.EBallShape.BUMPER_CIRCLE)
          b.Draw(sb);// Note that can destroy this
      }

      sb.End();
      pi.EndProf();

    }

    /// <summary>
    /// Runs every ball's PostDraw first, then draws the bumper circles in a second batch so they
    /// land above everything drawn before.
    /// </summary>
    public override void PostDraw(float delta_time)
    {
      base.PostDraw(delta_time);
      velralix.ProfInfo pi = fgProfile.Get.BeginProf("Balls.PostDraw");

      for (int i = 0; i < _balls.Count; i++)
      {
        Ball b = _balls[i];
        b.PostDraw();
      }

      SpriteBatch sb = fgGame.Get.SpriteBatch;
      sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
          DepthStencilState.None, RasterizerState.CullCounterClockwise, null,
          Resolution.GetTransformationMatrix());

      for (int i = 0; i < _balls.Count; i++)
      {
        Ball b = _balls[i];
        if (b.Shape == swg12Shared.EBallShape.BUMPER_CIRCLE)
        {
          b.Draw(sb);
        }
      }

      sb.End();
      pi.EndProf();
    }

    /// <summary>
    /// Returns the list index of the ball that owns physics body b, or -1 if none does.
    /// </summary>
    public int FindBallIdFromBody(Body b)
    {
      for (int i = 0; i < _balls.Count; i++)
      {
        if (b == _balls[i].Dyna.LowLevelBody)
          return i;
      }
      return -1;
    }

    public int FindBallIdFromBall(Ball b)
    {
      for (int i = 0; i < _balls.Count; i++)
      {
        if (b == _balls[i])
          return i;
      }
      return -1;
    }

    public void PrepareForGame()
    {
      // Handle forced color
      bool bcreate_force_field = false;
      // Conversions are gathered first because GetNewBall appends to _balls, which would otherwise
      // grow during this scan.
      List<Ball> converttargetlist = new List<Ball>();
      for (int i = 0; i < _balls.Count; i++)
      {
        Ball b = _balls[i];
        if (b.ObjectType == EObjectType.OT_GHOST && b.BallColor != EBallColor.COL_INVALID)
        {
          converttargetlist.Add(b);
        }
        if (b.Shape == swg12Shared.EBallShape.FORCE_FIELD_BARRIER)
          bcreate_force_field = true;
      }

      foreach(Ball b in converttargetlist) 
      {
        // Turns each coloured OT_GHOST ball into a target and adds a static OT_GHOST ball
        // of the same shape and colour; the bloom flag moves to the ghost.
        EGameDynaType recovered_type = b.GetGameDynaType();
        b.SetObjectType(EObjectType.OT_TARGET);
        b.SetGameDynaType(recovered_type, b.MotorSpeed);
        Ball nb = GetNewBall(b.Shape, EPosType.PT_STANDARD, b.BallColor);
        nb.SetObjectType(EObjectType.OT_GHOST);
        b.ReplacementGhost = nb;
        b.ReplacementGhost.SetBloomBall(b.BloomBall);
        b.SetBloomBall(false);
      }
      // Single player only. Random picks turn balls into bloom balls until Score.NB_BLOOMBALLS
      // exist, every ball is one, or 10000 tries are spent. A pick that lands on a ball that
      // cannot be bloomed, or already is, just uses up a try.
      if (fgPlayers.IsMultiplayer == false)
      {
        int nb_bloom_balls = 0;
        int iter = 10000;
        do
        {
          nb_bloom_balls = 0;
          foreach (Ball b in GMGame.Get.Balls.BallsList)
            if (b.BloomBall)
              nb_bloom_balls++;

          if (nb_bloom_balls < Score.NB_BLOOMBALLS)
          {
            int r = fgMath.RangeRand(0, GMGame.Get.Balls.BallsList.Count - 1);
            Ball b = GMGame.Get.Balls.BallsList[r];
            if (b.CanBeBloomBalled)
              b.SetBloomBall(true);
          }
          iter--;
        } while (nb_bloom_balls < Score.NB_BLOOMBALLS && nb_bloom_balls != GMGame.Get.Balls.BallsList.Count && iter > 0);
      }
      // The filter is replaced on each call, so a level without a FORCE_FIELD_BARRIER gets the
      // default filter again.
      fgPhys.Get.World.ContactFilter = (bcreate_force_field == true) ? new ForceFieldBarrierContactFilter() : new DefaultContactFilter();// Filter ball  
       
    }

    /// <summary>
    /// Fraction of targets with a forced colour, from 0 to 1. With no targets the float division is
    /// 0/0 and gives NaN.
    /// </summary>
    public float ComputePercentageOfForcedColorTargets()
    {
      int nb_forced = 0;
      int nb_balls = 0;
      for(int i = 0 ; i < _balls.Count ; i++)
      {
        Ball b = _balls[i];
        if(b.IsATarget)
        {
          nb_balls++;
          if(b.ForcedColor)
            nb_forced++;
        }
      }
      return (float)nb_forced / (float)nb_balls;
    }
  }
}
