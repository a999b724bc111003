using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using velralix;

namespace telvavo
{
    internal delegate void RankingRequestCbk(bool success, object user, RankingRequest rr);

    /// <summary>
    /// The numeric values identify each group. NB_COLLISION_GROUPS must stay one past the last
    /// group.
    /// </summary>
    public enum CollisionGroup
    {
        NO_COL = 0,
        FLOOR = 1,
        WALLS = 2,
        BALL = 3,
        TARGET = 4,
        OBJECT = 5,
        CIRCLE_CONC = 6,
        BUCKET = 7,
        BALL_ONLY_BUCKET = 8,
        BONUS = 9,
        BONUS_PENETRATION = 10,

        NB_COLLISION_GROUPS = 11
    }

    public enum EAnimTextType
    {
        BONUS,
        NICE_SHOT,
        STANDARD,
        COMBO,
        READY,
        PTSBONUS,
        SMALL_POINTS,
        TIME_BONUS
    }

    /// <summary>
    /// The solo bonuses range from _FIRST_BONUS_SOLO_ up to _FIRST_BONUS_MULTI_, and the
    /// multiplayer bonuses run from there to _LAST_BONUS_. A new bonus must go inside the right
    /// range, and _LAST_BONUS_ must be moved if one is added at the end.
    /// </summary>
    public enum EBonus
    {
        _FIRST_BONUS_SOLO_ = 0,
        CHANGE_COLORS = _FIRST_BONUS_SOLO_,
        EXTRA_POINTS,
        EXTRA_TIME,
        RECEIVER_GUARD,
        _FIRST_BONUS_MULTI_,
        DISABLE_CURVEGEN = _FIRST_BONUS_MULTI_,
        EXPAND_RECEIVER,
        SHRINK_RECEIVER,
        INVERT_CONTROLS,
        _LAST_BONUS_ = INVERT_CONTROLS,
    }

    // what can the ball hit
    public enum EHittableThings
    {
        JUST_LAUNCHED,
        JUST_HIT, // cannot hit again so soon
        OBJECT, // a bonus, death penalty or shined on
        TARGET_NO_MATCH, // a target that doesn't match the ball color
        TARGET_MATCH, // a target that matches the ball color
        NOT_USEFUL // bucket, bumper, etc.
    }

    public enum ENiceShots
    {
        NONE,
        MULTIPLE_HIT,
        INDIRECT_HIT,
        BOUNCE_HIT,
        CASCADING_HIT
    };

    public enum ERewards
    {
        BEGINNING, TOP_SCORER, JUST_IN_TIME, FAST, THE_END, MULTIPLAYER, CATCHER,
        ALL_CLEAN, FIVE, TWO_IN_ONE, CANT_STOP, SHOOTER, BRONZE_MEDAL, SILVER_MEDAL, GOLD_MEDAL, UNKNOWN,
        /// <summary>
        /// NB_REWARDS counts the entries before it, so new rewards go above it.
        /// </summary>
        NB_REWARDS
    }

    public enum EShotsAdj
    {
        VICTORY_OBJ,
        VICTORY_OBJ_X2,
        LONG_RANGE,
        EXTRA_LONG_RANGE,
        MOVING_OBJECT,
    }

    internal struct VGSprite
    {
        public Short2 Corner; // position within box
        public Vector2 Position; // position of center
        public Vector3 Color; // current color
        public Vector3 StartColor; // initial color
        public Vector2 UV; // texture coordinates
    };

}
