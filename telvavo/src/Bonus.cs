/*
 * A bonus pickup spawned at a ball's position with a random direction and speed. It stays in a
 * penetrating collision group until nothing touches it, then collides normally. If it sits still
 * outside a bucket for over two seconds it fades out. When a bucketed ball hits it, the bonus
 * attaches to that ball's receiver and, after a delay, applies its effect once with particles and
 * sound. Maluses in multiplayer hit the other player's receiver or launcher. Update and Draw are
 * called from outside each frame, and Disappeared reports when the fade is finished.
 */
using System.Collections.Generic;
using System.IO;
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
using ProjectMercury.Emitters;

namespace telvavo
{
  public class Bonus : fgPhysCollisionCallback
  {
    private fgPhysDyna _dyna;
    private EBonus _type;
    private fgDrawSprite _sprite;
    private Receiver _receiver;
    /// <summary>
    /// Makes the effect, sound, particles and stat count happen only once, although Update keeps
    /// calling _Apply while the bonus is in a bucket.
    /// </summary>
    private bool _b_applied;
    /// <summary>
    /// Once true it stays true, so the bonus never goes back to the penetration group.
    /// </summary>
    private bool _b_fully_collidable;
    /// <summary>
    /// 0 means not fading, a positive value counts the fade down, and -1 means finished. _Disappear
    /// starts a fade only from 0.
    /// </summary>
    private float _time_disappearing;
    private float _time_in_bucket;
    private float _motionless_time;

    private Vector2 _prev_pos = Vector2.Zero;

    public Vector2 Position { get { return _dyna.Position; } set { _dyna.Position = value; } }
    public float Rotation { get { return _dyna.Rotation; } set { _dyna.Rotation = value; } }
    public fgPhysDyna Dyna { get { return _dyna; } }
    public bool InBucket { get { return _receiver != null; } }

    public bool Disappeared { get { return _time_disappearing < 0; } }

    /// <summary>
    /// Needs GMGame.Get.Bonuses to be ready, because it supplies both the body definition and the
    /// sprite.
    /// </summary>
    public Bonus(Ball src_ball, EBonus bonus)
    {
      Bonuses bonuses = GMGame.Get.Bonuses;
      _dyna = new fgPhysDyna();
      _dyna.Init(bonuses.DynaDef);
      _dyna.BodyType = BodyType.Dynamic;
      _dyna.SetCollisionCallback(this);
      _SetSensorLike(true);
      _sprite = GMGame.Get.Bonuses.GetSprite(bonus);
      Position = src_ball.Position;
      _type = bonus;
      // Random angle between 0 and -π, turned into a direction and scaled to a speed of 170 to
      // 200.
      float rang = fgMath.RangeRand(0, MathHelper.Pi * -1);
      Vector2 force = fgMath.GenerateRotationVector(rang);
      force = force * fgMath.RangeRand(170, 200);
      _dyna.LinearVelocity = force;
      _dyna.AngularVelocity = fgMath.RangeRand(-2, 2);
    }

    /// <summary>
    /// Calls after contact handling return false and do nothing; earlier calls always return true.
    /// The ball may be either fixture, so both are checked, and a free bonus attaches to the bucket
    /// of the ball that hit it.
    /// </summary>
    public bool CollisionCallback(Contact contact, bool b_before_contact_handling)
    {
      if (b_before_contact_handling == false)
        return false;

      object ua = contact.GetFixtureA().GetBody().GetUserData();
      object ub = contact.GetFixtureB().GetBody().GetUserData();
      Ball ball = null;
      Bonus bonus = null;
      if (ua is Ball)
        ball = (Ball)ua;
      if (ub is Ball)
        ball = (Ball)ub;
      if (ua is Bonus)
        bonus = (Bonus)ua;
      if (ub is Bonus)
        bonus = (Bonus)ub;

      if (ball != null && bonus != null && !bonus.InBucket && ball.InBucket)
      {
        bonus.SetInBucket(ball.Bucket);
      }

      return true;
    }

    /// <summary>
    /// The first receiver wins and later calls are ignored. Entering a bucket also switches to the
    /// in-bucket restitution.
    /// </summary>
    public void SetInBucket(Receiver r)
    {
      if (InBucket)
        return;
      _receiver = r;
      _dyna.SetRestitution(Globals.IN_BUCKET_RESTITUTION);
    }

    public void Term()
    {
      _dyna.Term();
    }

    void _SetSensorLike(bool b)
    {
      if (b)
      {
        _dyna.SetFilter(GMGame.Get.GetCollisionGroup(CollisionGroup.BONUS_PENETRATION));
      }
      else
      {
        _dyna.SetFilter(GMGame.Get.GetCollisionGroup(CollisionGroup.BONUS));
      }
    }

    public void Update(float delta_time)
    {

      // The bonus stays in BONUS_PENETRATION until a frame with no touching contact, then moves to
      // the BONUS group for good.
      if (_b_fully_collidable == false && !_dyna.HasTouchingContact)
      {
        _b_fully_collidable = true;
        _SetSensorLike(false);
      }

      if (_time_disappearing > 0)
      {
        _time_disappearing -= delta_time;
        if (_time_disappearing <= 0)
        {
          // Setting -1 stops the countdown and makes Disappeared true.
          _time_disappearing = -1;
        }
      }

      // Moving less than MOTIONLESS_DIST since the last frame counts as still. More than 2 s of
      // that outside a bucket starts the fade, and any larger move resets the count.
      if (!InBucket && (_prev_pos - Position).LengthSquared() < (Globals.MOTIONLESS_DIST * Globals.MOTIONLESS_DIST))
      {
        _motionless_time += delta_time;
        if (_motionless_time > 2f)
          _Disappear();
      }
      else
      {
        _motionless_time = 0;
      }

      // Applies once BONUS_TIME_BEFORE_APPLYING has passed in the bucket. Later frames hit
      // _Apply's guard and do nothing.
      if (InBucket)
      {
        _time_in_bucket += delta_time;
        if (_time_in_bucket > Globals.BONUS_TIME_BEFORE_APPLYING)
        {
          _Apply();
        }
      }
      _prev_pos = Position;
    }

    void _Disappear()
    {
      if (_time_disappearing == 0)
        _time_disappearing = Globals.BONUS_DISAPPEARING_TIME;
    }

    public void Draw(SpriteBatch sb)
    {
      Color cl = Color.White;
      // Alpha falls linearly from 255 at the start of the fade to 0 at its end; halfway through it
      // is about 127.
      if (_time_disappearing > 0)
        cl.A = (byte)fgMath.Lerp(_time_disappearing, Globals.BONUS_DISAPPEARING_TIME, 0, 255f, 0);
      _sprite.DrawCenteredRotated(sb, Position, Rotation, cl);
    }

    /// <summary>
    /// Colour of the explosion particles for each bonus type. CHANGE_COLORS and any unlisted type
    /// use RED.
    /// </summary>
    EBallColor _GetColor()
    {
      switch (_type)
      {
        case EBonus.EXTRA_POINTS: 
        case EBonus.EXTRA_TIME:
        case EBonus.RECEIVER_GUARD:
        case EBonus.EXPAND_RECEIVER:
          return EBallColor.GREEN;
        case EBonus.SHRINK_RECEIVER:
        case EBonus.INVERT_CONTROLS:
        case EBonus.DISABLE_CURVEGEN:
          return EBallColor.BLUE;
        case EBonus.CHANGE_COLORS:
        default:
          return EBallColor.RED;
      }
    }
   
    void _Apply()
    {
      if (_b_applied)
        return;

      _b_applied = true;
      _Disappear();

      // Fx explosion
      Emitter e0 = GMGame.Get.BonusFX[0];
      ((LineEmitter)e0).Angle = Rotation;
      e0.ReleaseColour = Ball.ParticleColorFromBallColor(_GetColor());
      e0.MinimumTriggerPeriod = 0.1f;
      fgParticles.Get.Create(GMGame.Get.BonusFX, Position, 0.5f, fgParticles.EDrawType.BEFORE_DRAW);

      // Pan goes from -1 at the left border to +1 at the right, following the bonus's X position.
      float pan = fgMath.Lerp(Position.X, GMGame.Get.GetLeftBorder(), GMGame.Get.GetRightBorder(), -1, 1);
      Game1.Get.PlaySound("snd/bonus", 0.5f,0,pan, false);

      // Apply
      switch (_type)
      {
        // Recolours each free target that is not forced and not a CONTAINER, keeps any replacement
        // ghost matching, then rebuilds the colour counts.
        case EBonus.CHANGE_COLORS:
        {
          List<Ball> bl = GMGame.Get.Balls.BallsList;
          for (int i = 0; i < bl.Count; i++)
          {
            Ball b = bl[i];
            if (b.IsATarget && !b.ForcedColor && b.Container == null && b.Shape != EBallShape.CONTAINER)
            {
              b.RandomizeColor();
              if (b.ReplacementGhost != null)
              {
                b.ReplacementGhost.ChangeColor(b.BallColor);
                if (b.ReplacementGhost.BloomBall)
                  b.ReplacementGhost.StopBloomBallFX();
              }
              if (b.BloomBall)
                b.StopBloomBallFX();
            }
          }
          GMGame.Get.Balls.GenerateAvailableColorsList();
          break;
        }
        case EBonus.EXTRA_POINTS:
          GMGame.Get.Score.ExtraPointsBonusCaught(this);
          break;
        case EBonus.EXTRA_TIME:
          GMGame.Get.Score.ExtraTimeBonusCaught();
          break;
        // EXPAND_RECEIVER and RECEIVER_GUARD act on the catching receiver. SHRINK, INVERT and
        // DISABLE_CURVEGEN go through the malus helpers.
        case EBonus.EXPAND_RECEIVER:
          _receiver.SetScale(Globals.RECEIVER_EXPAND_SCALE);
          break;
        case EBonus.SHRINK_RECEIVER:
          _ReceiverToApplyMalus().SetScale(Globals.RECEIVER_SHRINK_SCALE);
          break;
        case EBonus.INVERT_CONTROLS:
          _ReceiverToApplyMalus().SetInvert();
          break;
        case EBonus.DISABLE_CURVEGEN:
          _LauncherToApplyMalus().MalusDisableCurveGen();
          break;
        case EBonus.RECEIVER_GUARD:
          _receiver.BonusGuard();
          break;
      }
      // The stat array is indexed by bonus type.
      GMGame.Get.Score.BallStat.BonusCaughts[(int)_type]++;
    }

    /// <summary>
    /// In multiplayer, a catch by receiver 1 targets receiver 0 and any other catch targets
    /// receiver 1. In single player the catcher gets it.
    /// </summary>
    Receiver _ReceiverToApplyMalus()
    {
      if (fgPlayers.IsMultiplayer)
      {
        if (_receiver == GMGame.Get.Receivers.ReceiversList[1])
          return GMGame.Get.Receivers.ReceiversList[0];// Player 1 bonus is malus for player 2
        return GMGame.Get.Receivers.ReceiversList[1];
      }
      else
        return _receiver;
    }

    /// <summary>
    /// Picks the launcher at the same index as the malus receiver, falling back to launcher 0.
    /// </summary>
    Launcher _LauncherToApplyMalus()
    {
      Receiver tapplyon = _ReceiverToApplyMalus();
      for (int i = 0; i < GMGame.Get.Receivers.ReceiversList.Count; i++)
      {
        if (tapplyon == GMGame.Get.Receivers.ReceiversList[i])
          return GMGame.Get.Launchers.LaunchersList[i];
      }
      return GMGame.Get.Launchers.LaunchersList[0];
    }
  }
}
