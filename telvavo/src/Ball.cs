/*
 * Models one playfield body, which may be a launched ball, a coloured target, a bumper, a
 * container with two hinged doors, a switch, a switch box or a force field barrier. Each Ball
 * pairs a sprite with an fgPhysDyna body. The constructors create neither, so SetUpSprite and
 * SetUpDyna (or SetUpSpriteAndDyna) must run before any method that reads Position, Dyna or the
 * sprite. SetObjectType sets the collision group, body type and damping, and decides whether this
 * object receives contact callbacks. CollisionCallback works out the outcome of a contact (hit,
 * switch press, score, effects, bucket capture) but only records impulses, and Refresh applies
 * them on the next frame. Draw also samples the velocity that sets the motionless flag, and
 * Refresh reads that flag on the following frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Box2D.XNA;
using velralix;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury;
using swg12Shared;
using telvavo;

namespace telvavo
{
    /// <summary>
    /// Contacts reach this object through SetCollisionCallback, which is called on its own body and
    /// on each container door. PostSolveCallback only turns contact impulse into a sound volume.
    /// </summary>
    public class Ball : fgPhysCollisionCallback, fgPhysPostSolveCallback
    {
        /// <summary>
        /// Sizes _container_doors and must match the two entries of DoorsShift.
        /// </summary>
        public const int NB_CONTAINER_DOORS = 2;
        /// <summary>
        /// A shrink target starts at 5 steps, which gives radius 5*9+9 = 54 and scale 54/20 = 2.7.
        /// Each hit removes one step, down to radius 9 and scale 0.45 at zero.
        /// </summary>
        private const int START_SHRINK_VAL = 5;
        /// <summary>
        /// Length of the sine interpolation that Draw uses between _prev_scale and the new shrink
        /// scale.
        /// </summary>
        private const float TIME_FOR_SHRINK_INTERP = .15f;
        private const float DIF_SIZE_PER_SHRINK = 9f;
        /// <summary>
        /// The bumper pulse lasts 0.15 s: it grows during the first 0.03 s (BUMPER_UPSCALE_TIME)
        /// and shrinks back during the remaining 0.12 s.
        /// </summary>
        private const float BUMPER_ANIM_TIME = .15f;
        private const float BUMPER_UPSCALE_TIME = .03f;
        /// <summary>
        /// Fade length: Draw lowers alpha from 255 to 0 over this time, then Refresh calls Explode.
        /// </summary>
        private const float DISAPPEARING_TIME = .2f;
        /// <summary>
        /// Divisor that turns a shrink radius into a scale factor in _SetUpShrinkedBall.
        /// </summary>
        private const float RADIUS_REGULAR_BALL = 20f;

        private EObjectType _obj_type = EObjectType.OT_INVALID;
        private EBallShape _shape;
        private EPosType _pos_type;
        private EBallColor _color;
        /// <summary>
        /// Indexed by (int)EBallColor, so every colour used with this table must cast to 0..4. Used
        /// to tint force field barriers and as the final bloom particle colour.
        /// </summary>
        static public readonly Microsoft.Xna.Framework.Color[] s_colors =
        {
            new Microsoft.Xna.Framework.Color(255, 255, 255),
            new Microsoft.Xna.Framework.Color(0, 0, 255),
            new Microsoft.Xna.Framework.Color(255, 0, 0),
            new Microsoft.Xna.Framework.Color(255, 255, 0),
            new Microsoft.Xna.Framework.Color(0, 255, 0),
        };
        /// <summary>
        /// Same indexing as s_colors. Supplies the bloom particle middle colour and the base colour
        /// for ParticleColorFromBallColor.
        /// </summary>
        static public readonly Microsoft.Xna.Framework.Color[] s_colors_particles =
        {
            new Microsoft.Xna.Framework.Color(255, 255, 255),
            new Microsoft.Xna.Framework.Color(100, 100, 255),
            new Microsoft.Xna.Framework.Color(255, 100, 100),
            new Microsoft.Xna.Framework.Color(255, 255, 100),
            new Microsoft.Xna.Framework.Color(100, 255, 100),
        };
        static public readonly Microsoft.Xna.Framework.Color[] s_colors_particles2 =
        {
            new Microsoft.Xna.Framework.Color(10, 10, 10),
            new Microsoft.Xna.Framework.Color(5, 5, 10),
            new Microsoft.Xna.Framework.Color(10, 5, 5),
            new Microsoft.Xna.Framework.Color(10, 10, 5),
            new Microsoft.Xna.Framework.Color(5, 10, 5),
        };
        public bool ForcedColor; // True if color was forced externally

        fgDrawSprite _sprite;
        fgPhysDyna _dyna;
        /// <summary>
        /// Only containers fill this, in SetUpDyna. For other shapes both entries stay null, which
        /// Draw, _TermDyna and CanBeBloomBalled check for.
        /// </summary>
        fgPhysDyna[] _container_doors = new fgPhysDyna[NB_CONTAINER_DOORS];
        /// <summary>
        /// Set by EDIT_CheckIfInContainer. Refresh frees a contained target once its container
        /// turns into OT_OBJECT, and Hit on a container looks up the balls whose Container is that
        /// container.
        /// </summary>
        Ball _container;
        fgParticlesFX _bloom_ball_fx;
        bool _b_bloom_ball;
        public Ball ReplacementGhost; // When a ghost exists for a planet, we put the ghost in this variable
        private bool _b_disappearing; // Ball disappearing animation is in progress
        private float _disappearing_time;
        Vector2 _ref_pos = Vector2.Zero;
        Vector2 _prev_pos = Vector2.Zero;
        /// <summary>
        /// Adds up in Refresh while _b_motionless holds for a free dynamic ball; past one second
        /// the ball starts disappearing.
        /// </summary>
        float _motionless_time;
        bool _b_must_be_destroyed; // If true, the ball will be erased from the list at the next frame.
        Receiver _receiver;
        private bool _b_impulse_to_launch; // if true, an impulse will be applied to the next frame
        private bool _b_no_draw;
        private Vector2 _impulse_force;
        private Vector2 _impulse_point;
        /// <summary>
        /// Counts down in Refresh while _pos_type is PT_TELEPORTING.
        /// </summary>
        private float _teleport_duration;
        private Teleporter _dest_teleporter;
        /// <summary>
        /// Velocities saved when teleporting starts and restored when it ends, so the ball leaves
        /// the destination with the speed it entered with.
        /// </summary>
        private Vector2 _lin_vel_after_teleport;
        private float _ang_vel_after_teleport;

        /// <summary>
        /// Written only by _ComputeMotionLess from Draw. It therefore lags Refresh by a frame and
        /// keeps its old value on frames where Draw returns early.
        /// </summary>
        private bool _b_motionless;
        private float _scale = 1f;
        /// <summary>
        /// A negative value means no bumper animation is running; AnimateBumper restarts it at
        /// BUMPER_ANIM_TIME.
        /// </summary>
        private float _bumper_anim_remaining_time = -1f;
        private float _time_since_last_shrink;
        /// <summary>
        /// Remaining shrink steps. It only counts down in Hit, and TargetType resets it to
        /// START_SHRINK_VAL.
        /// </summary>
        private int _shrink_val;
        private float _prev_scale = 1;
        private float _time_since_last_col_change;
        /// <summary>
        /// Force field barriers change to the next colour every 2 seconds.
        /// </summary>
        private float _col_change_time = 2f;
        /// <summary>
        /// Starts false, so every switch begins off until a matching ball presses it.
        /// </summary>
        private bool _b_switch_is_on;
        public bool LaunchedBall;
        public bool BucketSoundPlayed;

        public Vector2 LastHitPos = Vector2.Zero;
        public EHittableThings LastThingHit = EHittableThings.NOT_USEFUL;
        ETargetType _target_type = ETargetType.TT_INVALID;

        public fgPhysDyna[] Doors { get { return _container_doors; } }
        public Ball Container { get { return _container; } set { _container = value; } }

        /// <summary>
        /// True while a shrink target still has steps left, that is before the hit that takes it
        /// from 1 to 0.
        /// </summary>
        public bool ShrinkedAndNotBackToNormalYet { get { return _shrink_val > 0 && _target_type == ETargetType.TT_SHRINK; } }
        public bool SwitchIsOff { get { return !_b_switch_is_on; } }

        public fgPhysDyna Dyna { get { return _dyna; } }
        public bool MustBeDestroyed { get { return _b_must_be_destroyed; } }
        /// <summary>
        /// Keeps the container doors with the body whenever the position is set through this
        /// property. Writing _dyna.Position directly skips the doors.
        /// </summary>
        public Vector2 Position
        {
            get { return _dyna.Position; }
            set
            {
                _dyna.Position = value;
                if (Shape == EBallShape.CONTAINER)
                    _UpdateDoors();
            }
        }
        /// <summary>
        /// Doors copy the body type in _UpdateDoors, so a static container also holds its doors
        /// still.
        /// </summary>
        void SetBodyType(BodyType bt)
        {
            Dyna.BodyType = bt;
            if (Shape == EBallShape.CONTAINER)
                _UpdateDoors();
        }
        public float Rotation
        {
            get { return _dyna.Rotation; }
            set
            {
                _dyna.Rotation = value;
                // Update doors in the editor
                if (Shape == EBallShape.CONTAINER)
                    _UpdateDoors();
            }
        }
        /// <summary>
        /// Door offsets in the container's local space. _UpdateDoors turns them into world points
        /// with GetWorldPoint.
        /// </summary>
        readonly Vector2[] DoorsShift = { new Vector2(-12, 28), new Vector2(12, 28) };

        public EPosType PosType { get { return _pos_type; } }
        public EBallColor BallColor { get { return _color; } }
        public EObjectType ObjectType { get { return _obj_type; } }

        public bool InBucket { get { return _receiver != null; } }// true if the ball is inside a bucket
        public Receiver Bucket { get { return _receiver; } }
        public fgDrawSprite Sprite { get { return _sprite; } }
        public EBallShape Shape { get { return _shape; } }
        public bool BloomBall { get { return _b_bloom_ball; } }
        public float Scale { get { return _scale; } }

        /// <summary>
        /// Setting TT_SHRINK always resets to the full START_SHRINK_VAL and rebuilds the body. Any
        /// other value restores scale 1, which rebuilds only if the scale was not already 1.
        /// </summary>
        public ETargetType TargetType
        {
            get { return _target_type; }
            set
            {
                _target_type = value;
                if (_target_type == ETargetType.TT_SHRINK)
                {
                    _shrink_val = START_SHRINK_VAL;
                    _SetUpShrinkedBall();
                }
                else
                    SetScale(1);
            }
        }

        public Ball()
        {
        }

        /// <summary>
        /// Stores shape, position type and colour only. No sprite or body exists until the setup
        /// methods run.
        /// </summary>
        public Ball(EBallShape shape, EPosType type, EBallColor color)
        {
            _shape = shape;
            _pos_type = type;
            _color = color;
        }

        public void UpdateColorBlind()
        {
            // Called after every sprite fetch, because the sprite from Globals comes with
            // whichever texture it last had and the colour-blind setting can differ.
            _sprite.Texture = Game1.Get.Save.ColorBlind ? Globals.Get.SpritesTextureCB : Globals.Get.SpritesTexture;
        }

        public void AnimateBumper()
        {
            // Restarts the pulse even if one is already running. Refresh then animates _scale.
            _bumper_anim_remaining_time = BUMPER_ANIM_TIME;
        }

        public bool IsBumper { get { return Shape == EBallShape.BUMPER_SQUARE || Shape == EBallShape.BUMPER_CIRCLE; } }

        /// <summary>
        /// Change the ball's color if a random color is available
        /// </summary>
        public void RandomizeColor()
        {
            // To save memory, we create only one sprite. Each time we change a color we create a new sprite
            if (_color != EBallColor.COL_INVALID && _color != EBallColor.WHITE)
                ChangeColor((EBallColor)fgMath.RangeRand((int)EBallColor.BLUE, (int)EBallColor.GREEN));
            // Runs for every colour, so white and invalid-colour balls also get a fresh sprite.
            // ChangeColor has already set up a sprite for the recoloured case.
            SetUpSprite();
        }
        /// <summary>
        /// Replaces the ball sprite. Use this function if the sprite texture or the ball's color has changed.
        /// </summary>
        public void SetUpSprite()
        {
            // The sprite comes from a shared lookup keyed by shape and colour, so a new colour
            // needs this call to take effect.
            _sprite = Globals.Get.GetSprite(_shape, _color);
            UpdateColorBlind();
        }
        /// <summary>
        /// Set the scale. This will automatically called SetUpDyna for shape update.
        /// </summary>
        public void SetScale(float scale)
        {
            // Skips the body rebuild when the scale is unchanged, so a caller that needs a rebuild
            // anyway calls SetUpDyna directly, as _SetUpShrinkedBall does.
            if (_scale != scale)
            {
                _scale = scale;
                SetUpDyna();
            }
        }
        /// <summary>
        /// Call this to update the ball's sprite and its Box2d Dyna corresponding to its current color, shape and scale
        /// </summary>
        public void SetUpSpriteAndDyna()
        {
            SetUpSprite();
            SetUpDyna();
        }
        /// <summary>
        /// Replace the ball's dynamic body shape.
        /// </summary>
        public void SetUpDyna()
        {
            // The fixture list from Globals is shared by every ball of this shape. When the scale
            // is not 1, the shapes are cloned before scaling so the shared definitions keep their
            // size.
            var fixtures = Globals.Get.GetFixtures(_shape);
            if (Scale != 1)
            {
                var old_fixtures = fixtures;
                fixtures = new List<FixtureDef>();
                for (int i = 0; i < old_fixtures.Count; ++i)
                {
                    var old_fix = old_fixtures[i];
                    FixtureDef new_fix = new FixtureDef();
                    new_fix.shape = old_fix.shape.Clone();
                    // For a circle of radius r at scale 2.7 this gives 2.7r. On a polygon only its
                    // _radius field changes; its vertices do not.
                    new_fix.shape._radius *= Scale; // Circle only for now...
                    new_fix.density = old_fix.density;
                    new_fix.friction = old_fix.friction;
                    new_fix.restitution = old_fix.restitution;
                    new_fix.filter = old_fix.filter;
                    new_fix.isSensor = old_fix.isSensor;
                    fixtures.Add(new_fix);
                }
            }
            // A first build has no body to copy from, so it starts at the origin with no rotation.
            // A rebuild keeps the old pose.
            var pos = new Vector2(0, 0);
            float rot = 0f;
            if (_dyna != null)
            {
                pos = _dyna.Position;
                rot = Rotation;
                // Also destroys any doors, which is why the container branch below recreates them
                // on every rebuild.
                _TermDyna();
            }
            _dyna = new fgPhysDyna();
            _dyna.Init(fixtures);
            if (_shape == EBallShape.CONTAINER)
            {
                for (int i = 0; i < NB_CONTAINER_DOORS; ++i)
                {
                    _container_doors[i] = new fgPhysDyna();
                    _container_doors[i].Init(Globals.Get.GetFixtures(EBallShape.CONTAINER_DOOR));
                    _container_doors[i].Position = DoorsShift[i];
                    _container_doors[i].BodyType = BodyType.Dynamic;
                    _container_doors[i].SetFilter(GMGame.Get.GetCollisionGroup(CollisionGroup.OBJECT));
                    _container_doors[i].SetCollisionCallback(this);
                    // Add joint
                    fgPhysJoint joint = new fgPhysJoint();
                    // The hinge sits 28 units left or right of, and 28 units below, the saved body
                    // position: the left door (i == 0) uses -28 and the right door +28.
                    joint.InitRevolute(Dyna, _container_doors[i], pos + new Vector2(i == 0 ? -28 : 28, 28));
                    RevoluteJoint jhandle = joint.GetRevoluteJoint();
                    float maxangle = 270 * (float)Math.PI / 180;
                    // Set and then immediately overridden by the zero limits below, so the doors
                    // start locked shut; _OpenContainer applies the 270 degree limits when the
                    // container is hit.
                    jhandle.SetLimits(i == 0 ? 0 : -maxangle, i == 0 ? maxangle : 0);
                    jhandle.SetLimits(0, 0);
                    jhandle.EnableLimit(true);
                    // A motor at speed 0 with a small maximum torque acts as hinge friction, so
                    // the doors do not swing freely once their limits open.
                    jhandle.SetMaxMotorTorque(0.5f);
                    jhandle.SetMotorSpeed(0);
                    jhandle.EnableMotor(true);// Overwritten late by another one from Joints
                }
            }
            // The pose is restored before SetObjectType so the new body sits where the old one was
            // when its filter and callback are applied.
            _dyna.Position = pos;
            _dyna.Rotation = rot;
            // Reapplies the current type to the new body. On a first build the type is OT_INVALID,
            // which matches no case, so the body gets group NO_COL and no callback until a real
            // type is set.
            SetObjectType(ObjectType);
        }

        public void ChangeColor(EBallColor col)
        {
            _color = col;
            // Colour is visual only here; a barrier's filter is refreshed separately in Refresh.
            SetUpSprite();
        }

        public void SetObjectTypeFromShape()
        {
            // Globals decides from the shape alone which shapes start as targets; every other
            // shape becomes a plain object.
            if (Globals.Get.ShapeIsTarget(Shape))
                SetObjectType(EObjectType.OT_TARGET);
            else
                SetObjectType(EObjectType.OT_OBJECT);
        }

        /// <summary>
        /// Change the object type of the body. This function also setup the fixture to let the body interacts with other body groups.
        /// Example collision TARGET with OBJECT.
        /// </summary>
        public void SetObjectType(EObjectType type)
        {
            // Starts from NO_COL with no callback, so any type without a case here ends up with no
            // collisions and no contact callbacks.
            _obj_type = type;
            bool b_contact_callback = false;
            CollisionGroup group = CollisionGroup.NO_COL;
            switch (type)
            {
                // Ghosts collide with nothing but keep the callback.
                case EObjectType.OT_GHOST:
                    group = CollisionGroup.NO_COL;
                    b_contact_callback = true;
                    break;
                case EObjectType.OT_OBJECT:
                    group = CollisionGroup.OBJECT;
                    // OT_OBJECT leaves the body type as it was; it only sets damping and the
                    // OBJECT group.
                    _dyna.SetRotDamping(Globals.OBJECTS_ANGULAR_DAMPING);
                    b_contact_callback = true;
                    break;
                case EObjectType.OT_BALL:
                    // A CIRCLE_CONC shape always goes into the CIRCLE_CONC group, whether ball or
                    // target.
                    group = Shape == EBallShape.CIRCLE_CONC ? CollisionGroup.CIRCLE_CONC : CollisionGroup.BALL;
                    _dyna.SetRestitution(Globals.DEFAULT_RESTITUTION);
                    // A ball is always made dynamic so it moves once it is freed or launched.
                    _dyna.BodyType = BodyType.Dynamic;
                    b_contact_callback = true;
                    break;
                case EObjectType.OT_TARGET:
                    group = Shape == EBallShape.CIRCLE_CONC ? CollisionGroup.CIRCLE_CONC : CollisionGroup.TARGET;
                    // Targets are pinned as static bodies, and Hit later frees them by switching
                    // to OT_BALL.
                    _dyna.BodyType = BodyType.Static;
                    _dyna.SetRotDamping(Globals.TARGETS_ANGULAR_DAMPING);
                    _dyna.SetLinearDamping(Globals.TARGETS_LINEAR_DAMPING);
                    _dyna.SetRestitution(Globals.TARGET_RESTITUTION);
                    b_contact_callback = true;
                    break;
                // Used while teleporting so the ball neither collides nor fires callbacks in
                // transit.
                case EObjectType.OT_DISABLED:
                    group = CollisionGroup.NO_COL;
                    b_contact_callback = false;
                    break;

            }
            // The cast gives both branches of the conditional a common type.
            _dyna.SetCollisionCallback(b_contact_callback ? this : (fgPhysCollisionCallback)null);
            _dyna.SetFilter(GMGame.Get.GetCollisionGroup(group));
        }

        /// <summary>
        /// Change the ball position type. Set to EPosType.PT_ONLAUNCHER if it is on the launcher
        /// </summary>
        public void SetOnLauncher(Launcher launcher)
        {
            // The body becomes static so it stays still on the launcher until Launch makes it
            // dynamic again.
            _pos_type = EPosType.PT_ONLAUNCHER;
            _dyna.BodyType = BodyType.Static;
        }

        /// <summary>
        /// Determines if the CURRENT object is considered as a target
        /// </summary>
        public bool IsATarget
        {
            get
            {
                // White targets never count as targets, so colour-matched hits and bloom
                // eligibility both skip them.
                return _obj_type == EObjectType.OT_TARGET && BallColor != EBallColor.WHITE;
            }
        }

        /// <summary>
        /// Updates balls properties
        /// </summary>
        public void Refresh(float delta_time)
        {
            // Runs first so the effect is created, removed or moved to the current position before
            // the rest of the frame's updates.
            _RefreshBloomBallFX();

            #region Bumper
            if (_bumper_anim_remaining_time > 0)
            {
                // Reading Lerp as value, input range and output range: at 0.135 s remaining the
                // pulse is halfway up, scale 1.1; at 0.12 it peaks at 1.2; at 0.06 it is halfway
                // back down, scale 1.1.
                _scale = _bumper_anim_remaining_time > BUMPER_ANIM_TIME - BUMPER_UPSCALE_TIME ? // If in up phase
                    fgMath.Lerp(_bumper_anim_remaining_time, BUMPER_ANIM_TIME - BUMPER_UPSCALE_TIME, BUMPER_ANIM_TIME, 1.20f, 1f) :// then upscale anim
                    fgMath.Lerp(_bumper_anim_remaining_time, BUMPER_ANIM_TIME - BUMPER_UPSCALE_TIME, 0f, 1.20f, 1f);// else down scale anim
                // _scale is written directly rather than through SetScale, so the pulse only
                // changes the drawn size and never rebuilds the body.
                _bumper_anim_remaining_time -= delta_time;
                if (_bumper_anim_remaining_time <= 0)
                    _scale = 1;
            }
            #endregion

            // Compute motionless
            if (ObjectType == EObjectType.OT_BALL && PosType != EPosType.PT_ONLAUNCHER && PosType != EPosType.PT_TELEPORTING && _dyna.BodyType == BodyType.Dynamic && !InBucket && _b_motionless)
            {
                // Only free, dynamic balls outside buckets count. Any other state resets the
                // timer, and SetDisappearing ignores repeat calls after the first second.
                _motionless_time += delta_time;
                if (_motionless_time > 1f)
                    SetDisappearing();
            }
            else
                _motionless_time = 0;

            // Destroy balls which have fallen
            if (_dyna.BodyType == BodyType.Dynamic && Position.Y - _dyna.Size > fgGame.ScreenSize.Height)
            {
                // A ball already in a bucket is not reported as missed when it falls off the
                // bottom.
                if (!InBucket)
                    GMGame.Get.Score.BallMissedByReceiver(this);
                // Only flags the ball; it stays in the list until removal.
                Explode();
            }
            // Shrinkable balls
            if (_target_type == ETargetType.TT_SHRINK)
            {
                // Feeds the shrink interpolation in Draw, which runs only while this is below
                // TIME_FOR_SHRINK_INTERP.
                _time_since_last_shrink += delta_time;
            }

            if (_b_disappearing)
            {
                _disappearing_time += delta_time;
                if (_disappearing_time >= DISAPPEARING_TIME)
                {
                    // Clamped so Draw's alpha lands exactly on 0 for the last frame.
                    _disappearing_time = DISAPPEARING_TIME;
                    Explode();
                }
            }

            // Teleporter duration
            if (_pos_type == EPosType.PT_TELEPORTING)
            {
                _teleport_duration -= delta_time;
                if (_teleport_duration <= 0)
                {
                    // Goes through the Position property so a teleported container also moves its
                    // doors. Teleport(null, 0) then restores the saved velocities and the ball
                    // type.
                    Position = _dest_teleporter.Destination;
                    Teleport(null, 0);
                }
                else
                    GMGame.Get.Items.TeleporterMustGoFast = true;
            }

            if (ReplacementGhost != null)
            {
                // The ghost copies the full motion state each frame so it tracks the bloom ball
                // exactly.
                ReplacementGhost.Dyna.Position = Dyna.Position;
                ReplacementGhost.Dyna.LinearVelocity = Dyna.LinearVelocity;
                ReplacementGhost.Dyna.Rotation = Dyna.Rotation;
                ReplacementGhost.Dyna.AngularVelocity = Dyna.AngularVelocity;
            }

            if (_b_impulse_to_launch)
            {
                // Cleared first so the impulse is applied once. The hit and impulse were deferred
                // from CollisionCallback because Box2D does not allow bodies to be changed during
                // a world step.
                _b_impulse_to_launch = false;
                // Must come before the impulse: Hit turns a static target into a dynamic OT_BALL,
                // and a static body ignores impulses.
                Hit();
                Dyna.ApplyImpulse(_impulse_force, _impulse_point);
            }

            if (Shape == EBallShape.FORCE_FIELD_BARRIER)
            {
                _time_since_last_col_change += delta_time;
                if (_time_since_last_col_change > _col_change_time)
                {
                    _time_since_last_col_change = 0;
                    // Cycles BLUE to GREEN and then wraps back to BLUE through GetNextColor.
                    ChangeColor(GetNextColor(BallColor));
                    // Update the fixture filter
                    Filter filter;
                    // The first fixture's filter is passed back through SetFilter, and the body is
                    // woken so a sleeping barrier is simulated again after the change.
                    Dyna.LowLevelBody.GetFixtureList().GetFilterData(out filter);
                    Dyna.SetFilter(filter);
                    Dyna.LowLevelBody.SetAwake(true);
                }
            }
            // Once the container has been opened, which turns it into an OT_OBJECT, the
            // ball it held becomes a free coloured ball.
            if (Container != null && ObjectType == EObjectType.OT_TARGET && Container.ObjectType == EObjectType.OT_OBJECT)
                SetObjectType(EObjectType.OT_BALL);
        }

        public void SwitchOn()
        {
            // Coloured boxes of this colour all open. A white box opens only if this switch is its
            // nearest one, so white switches each control their own nearby box.
            _b_switch_is_on = true;
            List<Ball> balls = GMGame.Get.Balls.BallsList;
            for (int i = 0; i < balls.Count; ++i)
            {
                Ball b = balls[i];
                if (b.Shape == EBallShape.SWITCH_BOX && b.BallColor == BallColor)
                {
                    if (b.BallColor != EBallColor.WHITE || b.FindNearestSwitch() == this)
                        b.RemoveBlock();
                }
                // A colourless switch releases every other pressed switch.
                if (BallColor == EBallColor.WHITE && b.Shape == EBallShape.SWITCH_SWITCH && b != this && !b.SwitchIsOff)
                    b.SwitchOff();
            }
        }

        public void SwitchOff()
        {
            // Mirrors SwitchOn but only restores boxes; it does not touch other switches.
            _b_switch_is_on = false;
            List<Ball> balls = GMGame.Get.Balls.BallsList;
            for (int i = 0; i < balls.Count; ++i)
            {
                Ball b = balls[i];
                if (b.Shape == EBallShape.SWITCH_BOX && b.BallColor == BallColor)
                {
                    if (b.BallColor != EBallColor.WHITE || b.FindNearestSwitch() == this)
                        b.ResetBlock();
                }
            }
        }

        public Ball FindNearestSwitch()
        {
            // Picks the SWITCH_SWITCH with the smallest squared distance to this ball. On a tie
            // the one earlier in the list wins, since the comparison is strict.
            List<Ball> balls = GMGame.Get.Balls.BallsList;
            float best_dist_sqr = float.MaxValue;
            Ball ret = null;
            for (int i = 0; i < balls.Count; ++i)
            {
                Ball switch_ball = balls[i];
                if (switch_ball.Shape == EBallShape.SWITCH_SWITCH)
                {
                    float dist_sqr = (switch_ball.Position - Position).LengthSquared();
                    if (dist_sqr < best_dist_sqr)
                    {
                        best_dist_sqr = dist_sqr;
                        ret = switch_ball;
                    }
                }
            }
            // Returns null when there is no switch.
            return ret;
        }

        public void RemoveBlock()
        {
            // The box stops colliding and is hidden. Because Draw returns early, its motionless
            // flag is no longer refreshed either.
            Dyna.SetFilter(GMGame.Get.GetCollisionGroup(CollisionGroup.NO_COL));
            _b_no_draw = true;
        }

        public void ResetBlock()
        {
            Dyna.SetFilter(GMGame.Get.GetCollisionGroup(CollisionGroup.OBJECT));
            _b_no_draw = false;
        }

        public void Teleport(Teleporter t, float duration)
        {
            if (t != null)
            {
                // The body is disabled and its velocities saved. Refresh later reads
                // _dest_teleporter, so a non-null teleporter is required to start.
                _pos_type = EPosType.PT_TELEPORTING;
                SetObjectType(EObjectType.OT_DISABLED);
                _dest_teleporter = t;
                _lin_vel_after_teleport = Dyna.LinearVelocity;
                _ang_vel_after_teleport = Dyna.AngularVelocity;
                _teleport_duration = duration;
            }
            else// Result of the teleporter
            {
                // The restored velocities come from when teleporting began; anything written to
                // the body in transit is overwritten.
                Dyna.LinearVelocity = _lin_vel_after_teleport;
                Dyna.AngularVelocity = _ang_vel_after_teleport;
                SetObjectType(EObjectType.OT_BALL);
                _pos_type = EPosType.PT_STANDARD;
            }
        }

        void _RefreshBloomBallFX()
        {
            if (_b_bloom_ball && _bloom_ball_fx == null)
            {
                // Built once when the bloom flag is set. The first emitter of the sparkle template
                // is replaced by one shaped like this ball's body, with the template's release
                // settings copied across.
                _bloom_ball_fx = fgParticles.Get.Create(GMGame.Get.SparkleFX, Position, -1, fgParticles.EDrawType.FRONT);
                var emitter = _CreateEmitterFromBallShape();
                emitter.Enabled = true;
                emitter.ParticleTexture = _bloom_ball_fx.ParticleEffect[0].ParticleTexture;
                emitter.ParticleTextureAssetName = _bloom_ball_fx.ParticleEffect[0].ParticleTextureAssetName;
                emitter.ReleaseColour = _bloom_ball_fx.ParticleEffect[0].ReleaseColour;
                emitter.ReleaseImpulse = _bloom_ball_fx.ParticleEffect[0].ReleaseImpulse;
                emitter.ReleaseOpacity = _bloom_ball_fx.ParticleEffect[0].ReleaseOpacity;
                emitter.ReleaseQuantity = _bloom_ball_fx.ParticleEffect[0].ReleaseQuantity;
                emitter.ReleaseRotation = _bloom_ball_fx.ParticleEffect[0].ReleaseRotation;
                emitter.ReleaseScale = _bloom_ball_fx.ParticleEffect[0].ReleaseScale;
                emitter.ReleaseSpeed = _bloom_ball_fx.ParticleEffect[0].ReleaseSpeed;
                emitter.Modifiers = _bloom_ball_fx.ParticleEffect[0].Modifiers;
                emitter.MinimumTriggerPeriod = _bloom_ball_fx.ParticleEffect[0].MinimumTriggerPeriod;
                // These overrides replace values just copied from the template; ReleaseQuantity
                // ends at 3.
                emitter.Term = 1.2f;
                emitter.Budget = 100;
                emitter.ReleaseQuantity = 3;
                emitter.Initialise(_bloom_ball_fx.ParticleEffect[0].Budget, _bloom_ball_fx.ParticleEffect[0].Term);

                for (int i = 0; i < emitter.Modifiers.Count; ++i)
                {
                    var m = emitter.Modifiers[i];
                    if (m is ProjectMercury.Modifiers.ColourInterpolatorModifier)
                    {
                        var ci = (ProjectMercury.Modifiers.ColourInterpolatorModifier)m;
                        // Particles fade from the template start colour to this ball's particle
                        // colour at 70% of their life, then to the plain ball colour.
                        ci.MiddlePosition = 0.7f;
                        ci.MiddleColour = s_colors_particles[(int)BallColor].ToVector3();
                        ci.FinalColour = s_colors[(int)BallColor].ToVector3();
                    }

                }

                // Only this effect instance's first emitter is replaced.
                _bloom_ball_fx.ParticleEffect[0] = emitter;
            }
            if (!_b_bloom_ball && _bloom_ball_fx != null)
            {
                // Clearing the bloom flag stops the effect on the next Refresh.
                _bloom_ball_fx.Stop(false);
                _bloom_ball_fx = null;
            }
            if (_bloom_ball_fx != null)
                _bloom_ball_fx.Position = Position;
        }
        public void StopBloomBallFX()
        {
            if (_bloom_ball_fx != null)
            {
                _bloom_ball_fx.Stop(false);
                _bloom_ball_fx = null;
            }
        }

        ProjectMercury.Emitters.Emitter _CreateEmitterFromBallShape()
        {
            switch (Dyna.GetShape().ShapeType)
            {
                case Box2D.XNA.ShapeType.Circle:
                    // A circle gives a ring emitter with the fixture radius converted to pixels,
                    // so particles spawn on the outline.
                    return new ProjectMercury.Emitters.CircleEmitter() { Name = Shape.ToString(), Radiate = false, Radius = Dyna.GetShape()._radius * fgPhys.METER2PIXEL, Ring = true };
                case Box2D.XNA.ShapeType.Polygon:
                    var poly = new ProjectMercury.Emitters.PolygonEmitter();
                    // Polygon vertices are local to the body and scaled to pixels; the emitter
                    // rotation follows the body. Only the shape returned by GetShape is used, and
                    // other shape types give null.
                    var shape = (Box2D.XNA.PolygonShape)Dyna.GetShape();
                    for (int i = 0; i < shape.GetVertexCount(); ++i)
                        poly.Points.Add(shape.GetVertex(i) * fgPhys.METER2PIXEL);
                    poly.Rotation = Dyna.Rotation;
                    return poly;
            }
            return null;
        }

        void Explode()
        {
            // Only sets the flag; effects, if any, were started by SetDisappearing.
            _b_must_be_destroyed = true;
        }

        public void DestroySilently()
        {
            _b_must_be_destroyed = true;
        }

        public void Draw(SpriteBatch sb)
        {
            // Nothing is drawn while teleporting, for removed blocks or for ghosts;
            // motionless state is then not updated either.
            if (_pos_type == EPosType.PT_TELEPORTING || _b_no_draw || ObjectType == EObjectType.OT_GHOST)
                return;
            // White leaves the sprite colours unchanged; only barriers are tinted with their
            // current colour.
            Color col = Color.White;
            if (Shape == EBallShape.FORCE_FIELD_BARRIER)
                col = s_colors[(int)BallColor];
            if (_b_disappearing)
                col.A = (byte)fgMath.Lerp(_disappearing_time, 0, DISAPPEARING_TIME, 255, 0);
            if (_target_type == ETargetType.TT_SHRINK)
            {
                float actual_scale = _scale;
                // The interpolation is skipped at START_SHRINK_VAL so the first setup appears at
                // full size at once. After a hit, the scale eases from _prev_scale to the new
                // scale over 0.15 s.
                if (_time_since_last_shrink < TIME_FOR_SHRINK_INTERP && _shrink_val != START_SHRINK_VAL)
                    actual_scale = fgMath.LerpSine(_time_since_last_shrink, 0, TIME_FOR_SHRINK_INTERP, _prev_scale, actual_scale);
                _sprite.DrawCenteredRotatedScaled(sb, Position, Rotation, col, actual_scale);
            }
            else if (GMGame.Get.Launchers.IsANextBall(this))
            {
                // A ball waiting as the launcher's next ball is drawn semi-transparent at 60%
                // size, regardless of its scale.
                col.A = 200;
                _sprite.DrawCenteredRotatedScaled(sb, Position, Rotation, col, .6f);
            }
            else if (Shape == EBallShape.SWITCH_SWITCH && !SwitchIsOff)
            {
                // A pressed switch draws the on-state sprite from the shared lookup instead of
                // _sprite.
                Globals.Get.GetSprite(EBallShape.SWITCH_SWITCH_ON, BallColor).DrawCenteredRotatedScaled(sb, Position, Rotation, col, _scale);
            }
            else
            {
                _sprite.DrawCenteredRotatedScaled(sb, Position, Rotation, col, _scale);
                // Each door is drawn at its own body's pose; the door entries are null for
                // non-containers.
                for (int i = 0; i < NB_CONTAINER_DOORS; ++i)
                    if (_container_doors[i] != null)
                    {
                        var sprite = Globals.Get.GetSprite(EBallShape.CONTAINER_DOOR, BallColor);
                        sprite.DrawCenteredRotatedScaled(sb, _container_doors[i].Position, _container_doors[i].Rotation, col, _scale);
                    }

            }
            // Motionless is sampled only on frames that reach this point, after drawing.
            _ComputeMotionLess();
        }
        public void PostDraw()
        {
            if (_bloom_ball_fx != null)
                _bloom_ball_fx.Draw();
        }

        void _ComputeMotionLess()
        {
            // Comparing squared lengths avoids a square root.
            if (Dyna.LinearVelocity.LengthSquared() >= Globals.MOTIONLESS_VEL * Globals.MOTIONLESS_VEL)// 10m/s
            {
                _b_motionless = false;
                return;
            }
            _b_motionless = true;
        }

        /// <summary>
        /// Launch this ball.
        /// </summary>
        public void Launch(Vector2 launch_pos, float angle, float launch_power)
        {
            // The angle becomes a direction vector, and launch_power is the speed along it.
            var ballshot_dir = fgMath.GenerateRotationVector(angle);
            _dyna.BodyType = BodyType.Dynamic;
            _Launch(launch_pos, ballshot_dir, launch_power);
        }
        void _Launch(Vector2 launch_pos, Vector2 dir, float launch_power)
        {
            LaunchedBall = true;
            _pos_type = EPosType.PT_STANDARD;
            // Uses the Position property so doors follow. SetObjectType then gives the launched
            // ball the BALL or CIRCLE_CONC group and its callback.
            Position = launch_pos;
            _dyna.LinearVelocity = dir * launch_power;
            LastThingHit = EHittableThings.JUST_LAUNCHED;
            SetObjectType(EObjectType.OT_BALL);
        }
        void _SetUpShrinkedBall()
        {
            // With 2 steps left: 2*9+9 = 27, scale 27/20 = 1.35. With 0 left: radius 9, scale
            // 0.45.
            float radius = _shrink_val * DIF_SIZE_PER_SHRINK + 9;
            _time_since_last_shrink = 0;
            // The current scale is saved before it changes so Draw can ease from it.
            _prev_scale = _scale;
            SetScale(radius / RADIUS_REGULAR_BALL);
            // Rebuilds the body even when SetScale found no change and skipped it.
            SetUpDyna();
            // If the bloom flag is still set, Refresh recreates the effect with an emitter
            // matching the new body size.
            StopBloomBallFX();
        }
        /// <summary>
        /// For internal use only. Call this to erase the fgPhysDyna before garbage collection.
        /// </summary>
        public void InternalTerm()
        {
            // Joints go first, then the body and door bodies are terminated; the effect is stopped
            // last.
            GMGame.Get.Joints.DetachBall(this);
            _TermDyna();
            if (_bloom_ball_fx != null)
            {
                _bloom_ball_fx.Stop(true);
                _bloom_ball_fx = null;
            }
        }
        void _TermDyna()
        {
            // Door bodies are terminated with the main body and set to null, so later null checks
            // treat the ball as door-less until SetUpDyna recreates them.
            _dyna.Term();
            for (int i = 0; i < NB_CONTAINER_DOORS; ++i)
                if (_container_doors[i] != null)
                {
                    _container_doors[i].Term();
                    _container_doors[i] = null;
                }
        }
        /// <summary>
        /// Operator precedence makes this (IsATarget &amp;&amp; ReplacementGhost == null) ||
        /// ObjectType == OT_GHOST, and only then the colour and door check; containers, whose first
        /// door exists, never qualify.
        /// </summary>
        public bool CanBeBloomBalled { get { return IsATarget && ReplacementGhost==null || ObjectType==EObjectType.OT_GHOST ? BallColor != EBallColor.WHITE && _container_doors[0]==null : false; } }

        /// <summary>
        /// The effect itself starts or stops on the next Refresh.
        /// </summary>
        public void SetBloomBall(bool bb)
        {
            _b_bloom_ball = bb;
        }
        public void SetDisappearing()
        {
            // Repeat calls are ignored, so the destroy effect plays once and the fade timer is not
            // restarted.
            if (!_b_disappearing)
            {
                _b_disappearing = true;
                _disappearing_time = 0;
                _PlayDestroyFX(Position);
            }
        }

        /// <summary>
        /// Set the bucket in which this ball will be stored.
        /// </summary>
        public bool SetInBucket(Receiver r)
        {
            // Only targets and balls can be captured, and only the first receiver sticks. It
            // returns true only for that first capture.
            if (ObjectType != EObjectType.OT_TARGET && ObjectType != EObjectType.OT_BALL)
                return false;
            if (!InBucket)
            {
                _receiver = r;
                GMGame.Get.Score.BallHitReceiver(this, _receiver);
                _dyna.SetRestitution(Globals.IN_BUCKET_RESTITUTION);
                // A captured ball moves to the bucket-only group with bucket restitution.
                _dyna.SetFilter(GMGame.Get.GetCollisionGroup(CollisionGroup.BALL_ONLY_BUCKET));
                return true;

            }
            return false;
        }
        /// <summary>
        /// If a hit is detected, we add an impulse to the target
        /// </summary>
        public bool CollisionCallback(Contact contact, bool b_before_contact_handling)
        {
            // Each body's user data is the game object that owns it, which may or may not be a
            // Ball.
            object up_a = contact.GetFixtureA().GetBody().GetUserData();
            object up_b = contact.GetFixtureB().GetBody().GetUserData();
            // The callback runs before and after contact handling; the after call only returns
            // true.
            if (!b_before_contact_handling)// sound should be played only after contact handling callback
                return true;
            if (up_a is CurveGen || up_b is CurveGen)
                return false;
            if (GMGame.Get.Receivers.IsATopFixture(contact.GetFixtureA()) || GMGame.Get.Receivers.IsATopFixture(contact.GetFixtureB()))
                return false;
            // BallSet pairs the two user objects, and the Contains check on the score's list makes
            // each pair handled only until it is removed from that list.
            BallSet bset = new BallSet(up_a, up_b);
            bool bset_already_used_prev = GMGame.Get.Score.BallSetList.Contains(bset);
            if (!bset_already_used_prev)
            {
                WorldManifold manifold;
                contact.GetWorldManifold(out manifold);
                // Only the first manifold point is used, converted from metres to pixels.
                Vector2 pos = manifold._points[0] * fgPhys.METER2PIXEL;
                Ball ballA = null, ballB = null;
                if (up_a is Ball)
                    ballA = (Ball)up_a;
                if (up_b is Ball)
                    ballB = (Ball)up_b;
                if (ballA == null || ballB == null)
                {
                    // A contact with any non-Ball object only reaches nice-shot checks and returns
                    // early.
                    GMGame.Get.Score.CheckForNiceShotsAndDrawAnimTexts(up_a, up_b, pos, false, 0);
                    return false;
                }
                // Role order: A is checked before B. A white OT_TARGET never qualifies, and the
                // switch role is any OT_OBJECT.
                Ball target_ball = ballA.IsATarget ? ballA : ballB.IsATarget ? ballB : null;
                Ball colored_ball = ballA.ObjectType == EObjectType.OT_BALL ? ballA : ballB.ObjectType == EObjectType.OT_BALL ? ballB : null;
                Ball switch_ball = ballA.ObjectType == EObjectType.OT_OBJECT ? ballA : ballB.ObjectType == EObjectType.OT_OBJECT ? ballB : null;
                bool b_positive_hit = false;
                object up_ghost = null;
                if (target_ball != null && colored_ball != null)
                {
                    if (target_ball.BallColor == colored_ball.BallColor)
                    {
                        // 10% of the colour ball's velocity at the contact point becomes the
                        // target's impulse, applied on the next Refresh.
                        var vel = colored_ball.Dyna.GetLinearVelocityFromWorldPoint(pos);
                        // When a ghost exists, the ghost takes the hit and the bloom ball is set
                        // to OT_GHOST, with its dyna type and joint reinstated, so only one sound
                        // plays.
                        if (target_ball.ReplacementGhost != null)
                        {
                            var mpt = target_ball;
                            up_ghost = target_ball;
                            var og = mpt.GetGameDynaType();
                            // Change the ball type to no_sound
                            mpt.SetObjectType(EObjectType.OT_GHOST); // So that only one sound is played for the bloom ball and for the ghost
                            mpt.SetGameDynaType(og, 0);
                            target_ball = mpt.ReplacementGhost;
                            mpt.ReplacementGhost = null;
                        }
                        target_ball.WillBeHit(vel * .1f, pos);
                        b_positive_hit = true;
                    }
                }
                else
                {
                     if (switch_ball != null && colored_ball != null && switch_ball.Shape == EBallShape.SWITCH_SWITCH && (switch_ball.BallColor == colored_ball.BallColor || switch_ball.BallColor == EBallColor.WHITE)
                         && switch_ball.SwitchIsOff)
                     {
                         // Reading screen Y as pointing down, the contact must lie in the top 15%
                         // of the switch: with a 40-pixel-high sprite, local Y must be below -17.
                         var switch_ball_localpos = switch_ball.Dyna.GetLocalPoint(pos);
                         if (switch_ball_localpos.Y < -switch_ball.Sprite.Height / 2f * .85f)
                         {
                             // Check if the height is valid
                             var target_vel = colored_ball.Dyna.GetLinearVelocityFromWorldPoint(pos);
                             // The ball's velocity in the switch's frame must have positive Y,
                             // meaning it is moving down onto the switch rather than sliding off
                             // it.
                             var local_y = switch_ball.Dyna.GetLocalVector(target_vel);
                             if (local_y.Y > 0)
                                 switch_ball.SwitchOn();
                         }
                     }
                }
                // Called for every new ball pair, even when there is no target or the hit is
                // negative.
                int shotscore = GMGame.Get.Score.TargetHit(target_ball, pos, b_positive_hit);
                // Nice-shot checks receive the ghost instead of the ball that was set to OT_GHOST.
                if (up_a == up_ghost)
                    up_a = target_ball;
                if (up_b == up_ghost)
                    up_b = target_ball;

                GMGame.Get.Score.CheckForNiceShotsAndDrawAnimTexts(up_a, up_b, pos, b_positive_hit, shotscore);
                // Recording the pair means later callbacks for it skip all of the above.
                GMGame.Get.Score.BallSetList.Add(bset);
                // The effect is coloured and larger only on a positive hit, using the colour of
                // whichever ball's callback fired.
                bset.FX = _PlayHitFX(pos, b_positive_hit, b_positive_hit);

                // Bumpers pulse on any new contact with a ball, matched or not.
                if (ballA.IsBumper)
                    ballA.AnimateBumper();
                if (ballB.IsBumper)
                    ballB.AnimateBumper();
                // Capture spreads: a ball touching a captured ball is offered the same bucket,
                // subject to SetInBucket's rules.
                if (ballA.InBucket)
                    ballB.SetInBucket(ballA.Bucket);
                if (ballB.InBucket)
                    ballA.SetInBucket(ballB.Bucket);
            }
            return true;
        }

        private void _OpenContainer()
        {
            // The left door may swing from 0 to +270 degrees and the right from -270 to 0. Before
            // this, both were held by zero limits from SetUpDyna.
            const float maxangle = 270 * (float)Math.PI / 180;
            for (int i = 0; i < NB_CONTAINER_DOORS; ++i)
            {
                // Assumes both doors exist, so this applies only to containers.
                RevoluteJoint jhandle = (RevoluteJoint)_container_doors[i].GetJoint(JointType.Revolute);
                jhandle.SetLimits(i == 0 ? 0 : -maxangle, i == 0 ? maxangle : 0);
                _container_doors[i].BodyType = BodyType.Dynamic;
            }
        }

        public static VariableFloat3 ParticleColorFromBallColor(EBallColor color)
        {
            VariableFloat3 val = new VariableFloat3();
            // ToVector3 divides by 255. Blue (100,100,255) becomes about (0.39,0.39,1.0), then
            // (0.59,0.59,1.2) after the +0.2, with a variation of 0.2 on each channel.
            val.Value = Ball.s_colors_particles[(int)color].ToVector3();
            val.Value = val.Value + new Microsoft.Xna.Framework.Vector3(0.2f, 0.2f, 0.2f);
            val.Variation = new Microsoft.Xna.Framework.Vector3(0.2f, 0.2f, 0.2f);
            return val;
        }

        fgParticlesFX _PlayHitFX(Vector2 pos, bool b_ball_color, bool b_big)
        {
            // The shared template is modified before Create, so these settings stay in place until
            // the next call.
            GMGame.Get.BallHitFX[0].ReleaseColour = ParticleColorFromBallColor(b_ball_color? BallColor : EBallColor.WHITE) ;
            GMGame.Get.BallHitFX[0].MinimumTriggerPeriod = 0f;
            GMGame.Get.BallHitFX[0].ReleaseQuantity = b_big ? 5 : 3;
            return fgParticles.Get.Create(GMGame.Get.BallHitFX, pos, 0f, fgParticles.EDrawType.FRONT);
        }
        fgParticlesFX _PlayDestroyFX(Vector2 pos)
        {
            // Drawn under the sprite, unlike hit effects, which are drawn in front.
            GMGame.Get.BallDestroyFX[0].ReleaseColour = ParticleColorFromBallColor(BallColor);
            GMGame.Get.BallDestroyFX[0].MinimumTriggerPeriod = 0f;
            return fgParticles.Get.Create(GMGame.Get.BallDestroyFX, pos, 0f, fgParticles.EDrawType.UNDER_SPRITE);
        }

        public bool PostSolveCallback(Contact contact, ref ContactImpulse impulse)
        {
            // Averages both manifold points; in Box2D a one-point manifold has a second normal
            // impulse of 0, which halves the average.
            float avg_impulse = (impulse.normalImpulses[0] + impulse.normalImpulses[1]) * .5f;
            // Volume is 0 below an impulse of 0.2 and 1 from 6 up. An average of 3.1 gives about
            // 0.5.
            float vol = fgMath.LerpClamp(avg_impulse, .2f, 6f, 0, 1f);

            if (vol > 0)
            {
                var up_a = contact.GetFixtureA().GetBody().GetUserData();
                var up_b = contact.GetFixtureB().GetBody().GetUserData();

                WorldManifold manifold;
                contact.GetWorldManifold(out manifold);
                Vector2 pos = manifold._points[0] * fgPhys.METER2PIXEL;
                GMGame.Get.PlayContactSound(up_a, up_b, pos, vol);
            }

            return false;
        }
        void WillBeHit(Vector2 impulse, Vector2 position)
        {
            // Only records the impulse; Refresh calls Hit and applies it on the next frame.
            _b_impulse_to_launch = true;
            _impulse_force = impulse;
            _impulse_point = position;
        }

        void Hit()
        {
            // Scoring and bonuses name hit_ball, which the container branch swaps for the ball it
            // held.
            Ball hit_ball = this;
            // A shrinking target loses one shrink step per hit and stays in place until it reaches
            // zero.
            if (_target_type == ETargetType.TT_SHRINK && _shrink_val > 0)
            {
                // Returns early, so the target stays static, keeps its position type and gets no
                // Bonuses call until its steps run out.
                _shrink_val--;
                _SetUpShrinkedBall();
                return;
            }
            else if (Shape == EBallShape.CONTAINER)
            {
                _OpenContainer();
                // The container becomes an OT_OBJECT. On the next Refresh, its contained target
                // sees this and becomes an OT_BALL.
                SetObjectType(EObjectType.OT_OBJECT);
                List<Ball> balls = GMGame.Get.Balls.BallsList;
                for (int i = 0; i < balls.Count; ++i)
                    if (balls[i].Container == this)
                    {
                        hit_ball = balls[i];
                        // Hitting a container scores the first ball whose Container is this
                        // container; bonuses are credited to that ball.
                        GMGame.Get.Score.TargetHit(hit_ball, Position, true);
                        // If no ball names this container, hit_ball stays the container and
                        // nothing is scored here.
                        break;
                    }
            }
            else
            {
                // A normal target drops any joint holding it, then becomes a free dynamic ball.
                GMGame.Get.Joints.DetachBall(this);
                SetObjectType(EObjectType.OT_BALL);
            }
            GMGame.Get.Bonuses.TargetHit(hit_ball);
            _pos_type = EPosType.PT_STANDARD;
        }
        public void SetGameDynaType(EGameDynaType gdt, float motor_speed)
        {
            // Any existing revolute joint is removed first, so each type starts from no hinge.
            // Values without a case end with just that removal.
            GMGame.Get.Joints.DeleteJoint(Dyna, JointType.Revolute);
            switch (gdt)
            {
                case EGameDynaType.GDT_STATIC:
                    SetBodyType(BodyType.Static);
                    return;
                case EGameDynaType.GDT_MOTORISED:
                case EGameDynaType.GDT_PIVOT:
                    SetBodyType(BodyType.Dynamic);
                    fgPhysJoint joint = new fgPhysJoint();
                    if (gdt == EGameDynaType.GDT_MOTORISED)
                        GMGame.Get.Joints.CreateJointRevolute(Dyna, null, Dyna.Position, motor_speed);
                    else
                        GMGame.Get.Joints.CreateJointRevolute(Dyna, null, Dyna.Position, 0);

                    return;
                case EGameDynaType.GDT_DYNAMIC:
                    SetBodyType(BodyType.Dynamic);
                    return;
            }
        }
        public EGameDynaType GetGameDynaType()
        {
            // Static bodies map to GDT_STATIC; a dynamic body with no revolute joint, or a
            // container, maps to GDT_DYNAMIC.
            if (Dyna.BodyType == BodyType.Static)
                return EGameDynaType.GDT_STATIC;
            else if (Dyna.BodyType == BodyType.Dynamic)
            {
                if (Shape == EBallShape.CONTAINER)
                    return EGameDynaType.GDT_DYNAMIC;
                // A hinge whose motor is disabled counts as a pivot, and one with its motor
                // enabled as motorised.
                RevoluteJoint r = (RevoluteJoint)Dyna.GetJoint(JointType.Revolute);
                if (r != null)
                {
                    if (!r.IsMotorEnabled())
                        return EGameDynaType.GDT_PIVOT;
                    return EGameDynaType.GDT_MOTORISED;
                }
                return EGameDynaType.GDT_DYNAMIC;
            }
            // Reached for body types other than static and dynamic, such as kinematic.
            return EGameDynaType.GDT_UNKNOWN;
        }

        public float MotorSpeed
        {
            get
            {
                // Returns 0 unless the body is dynamic with an enabled revolute motor.
                if (Dyna.BodyType == BodyType.Dynamic)
                {
                    RevoluteJoint r = (RevoluteJoint)Dyna.GetJoint(JointType.Revolute);
                    if (r != null && r.IsMotorEnabled())
                        return r.GetMotorSpeed();
                }
                return 0;
            }
        }
        public bool AABBOverlaps(AABB aabb, ref Vector2 local_point)
        {
            var xaabb = new AABB();
            // Walks the fixtures and stops at the first whose bounds overlap the given box.
            Fixture f = Dyna.LowLevelBody.GetFixtureList();
            while (f != null)
            {
                f.GetAABB(out xaabb);
                if (AABB.TestOverlap(ref xaabb, ref aabb))
                {
                    // local_point is written only on success, as the box centre in body-local
                    // pixels.
                    local_point = Dyna.LowLevelBody.GetLocalPoint(aabb.GetCenter()) * fgPhys.METER2PIXEL;
                    return true;
                }
                f = f.GetNext();
            }
            return false;
        }

        public static EBallColor GetNextColor(EBallColor c)
        {
            // Steps one colour forward; past GREEN it wraps to BLUE.
            int col = (int)c + 1;
            if (col > (int)EBallColor.GREEN)
                col = (int)EBallColor.BLUE;
            return (EBallColor)col;
        }

        void _UpdateDoors()
        {
            for (int i = 0; i < NB_CONTAINER_DOORS; ++i)
            {
                // Doors copy the body type, rotation and offset world positions. Callers guard
                // this with a CONTAINER check because the doors are null otherwise.
                _container_doors[i].BodyType = Dyna.BodyType;
                _container_doors[i].Rotation = Rotation;
                _container_doors[i].Position = Dyna.GetWorldPoint(DoorsShift[i]);
            }
        }
        public void EDIT_CheckIfInContainer()
        {
            // Cleared first, so every early return below leaves the ball uncontained unless a
            // container was confirmed.
            _container=null;
            // A container is never treated as being inside another container.
            if (Shape == EBallShape.CONTAINER)
                return;
            
                // Casts rays 2.56 units in four directions; the first ray sets the container,
                // every later ray must hit something, and a container it hits must be the same one
                // or a door of it, otherwise _container is cleared and the method returns.
                for (int i = 0; i < 4; ++i)
                {
                    Vector2 origin = Dyna.LowLevelBody.Position;
                    Vector2 dest = Vector2.Zero;
                // Rays start from the body's physics position, so this length is in world physics
                // units.
                float dist = 2.56f;
                    switch (i)
                    {
                        case 0: dest = origin + new Vector2(dist, 0); break;
                        case 1: dest = origin + new Vector2(-dist, 0); break;
                        case 2: dest = origin + new Vector2(0, dist); break;
                        case 3: dest = origin + new Vector2(0, -dist); break;
                        default: break;
                    }
                    Fixture fix = null;
                    // Returning the fraction clips the ray at each reported hit, so the fixture
                    // left in fix is the closest one along the ray.
                    fgPhys.Get.World.RayCast((f, p, n, fr) => { fix = f; return fr; }, origin, dest);
                    // Any ray that hits nothing leaves this as not contained by returning early,
                    // clearing a container the first ray set.
                    if (fix == null)
                    {
                        _container = null;
                        return ;
                    }
                    List<Ball> balls = GMGame.Get.Balls.BallsList;
                    for (int j = 0; j < balls.Count; ++j)
                    {
                        Ball b = balls[j];
                        if (b.Shape == EBallShape.CONTAINER)
                        {
                            // The hit counts if it is the container's own body or either of its
                            // doors.
                            bool ball_in_area = b.Dyna.LowLevelBody == fix.GetBody();
                            if (!ball_in_area)
                                for (int k = 0; k < NB_CONTAINER_DOORS; ++k)
                                    if (b.Doors[k].LowLevelBody == fix.GetBody())
                                        ball_in_area = true;
                            if (ball_in_area)
                            {
                                // The first ray chooses the container; a later ray that reaches a
                                // different container clears it and ends the search.
                                if (i == 0)
                                    _container = b;
                                else if (_container != b)
                                {
                                    _container = null;
                                    return;
                                }
                                break;
                            }
                        }
                    }
                    // If the first ray hits something that is not a container, _container stays
                    // null and the search stops.
                    if (_container == null)
                        return;
                }
        }
    }
}
