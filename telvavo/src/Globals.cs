/*
 * Holds the game's tuning constants and builds a catalogue of sprites and Box2D fixture
 * definitions, indexed by shape, that other code reads through GetSprite and GetFixtures. The
 * constructor registers the instance as the shared one reached through Get and writes default
 * values into fgPhys. Init must then run, once content can load, to fill the two parallel lists,
 * and Inited turns true at that point. Both lists are indexed by casting EBallShape to int, so the
 * order of Add calls in _SetUpSprites fixes which entry each shape value gets. The static
 * GetVelGridRadius and GetVelGrid2Radius helpers return per-shape sizes whose numbers match the
 * pixel sizes of the corresponding fixtures.
 */
using swg12Shared;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Box2D.XNA;
using velralix;

namespace telvavo
{
    /// <summary>
    /// Only one instance is reachable through Get at a time; constructing a second one replaces
    /// _this and leaves the first one in place.
    /// </summary>
    public class Globals
    {
        /// <summary>
        /// Reads true only once _SetUpSprites has stored the items texture, so it shows whether
        /// Init has run; if that content load throws, it stays false.
        /// </summary>
        public bool Inited { get { return _texture != null; } }
        /// <summary>
        /// Returns the instance whose constructor ran last, or null before any Globals has been
        /// built.
        /// </summary>
        public static Globals Get { get { return _this; } }

        public const int NB_SOLO_LEVELS = 35;
        public const int NB_DUO_LEVELS = 5;

        public const int LAST_LEVEL_IN_TRIAL = 6;

        public const int MAX_PLAYERS = 2;

        public const float BALL_DISAPPEARING_TIME = 0.2f;
        public const float TIME_BEFORE_REMOVING_BALL_IN_BUCKET = 1.5f;
        public const float BONUS_DISAPPEARING_TIME = 0.3f;
        public const float BONUS_TIME_BEFORE_APPLYING = 1.5f;
        public const float TIME_BEFORE_PREPARING_A_NEW_LAUNCH = 1f;
        public const float TIME_BEFORE_END_OF_LEVEL = 2.5f;

        public const float BOTTOM_BORDER_WHEN_NO_GRAVITY = 530;
        public const float TOP_BORDER_WHEN_NO_GRAVITY = 130;

        public const int PTS_BALL_RECEIVED = 100;
        public const int PTS_BALL_RECEIVED_BLOOM = 1000;
        public const int PTS_MATCHING_COLLISION_BLOOM = 1000;
        public const int PTS_MATCHING_COLLISION = 50;

        public const int MULTIPLIER_STEPS_PER_LEVEL = 4; // Levels per specific point multiplier
        public const int MAX_MULTIPLIER = 5;

        public const float GRAVITY_POWER = 300;
        public const float BALL_MASS_COEF = 1;
        public const float OBJECT_MASS_COEF = 1;

        public const float MOTIONLESS_DIST = 0.5f;
        public const float MOTIONLESS_VEL = 10;

        /// <summary>
        /// Restitution below 1 makes a bounce lose speed and above 1 makes it gain speed, so
        /// BUMPER_RESTITUTION at 1.8 sends the ball off faster than it arrived. DEFAULT_RESTITUTION
        /// is written into fgPhys by the constructor.
        /// </summary>
        public const float RECEIVER_RESTITUTION = 0.15f;
        public const float IN_BUCKET_RESTITUTION = 0.25f;
        public const float DEFAULT_RESTITUTION = 0.8f;
        public const float TARGET_RESTITUTION = 0.9f;
        public const float BUMPER_RESTITUTION = 1.8f;

        public const float OBJECTS_ANGULAR_DAMPING = 0.5f;

        public const float TARGETS_ANGULAR_DAMPING = 0.5f;
        public const float TARGETS_LINEAR_DAMPING = 0.5f;

        public const float RECEIVER_PIXELS_PER_SECOND = 400;

        public const int NB_PTS_PER_CURVE = 18;
        public const float MAX_CURVE_LENGTH = 3f;

        public const int BONUS_WIDTH_DYN = 32;
        public const int BONUS_HEIGHT_DYN = 16;
        public const int BONUS_WIDTH_SPRITE = 64;
        public const int BONUS_HEIGHT_SPRITE = 24;
        public const float BONUS_FREQ = 0.2f;
        public const float BONUS_INITIAL_VELOCITY_MIN = 170;
        public const float BONUS_INITIAL_VELOCITY_MAX = 200;
        public const int BONUS_EXTRA_POINTS = 5000;
        public const float BONUS_EXTRA_TIME = 30;
        public const float BONUS_CURVEGEN_DISABLE_TIME = 15;
        public const float TIME_BEFORE_BACK_TO_NORMAL_SCALE = 20;
        public const float TIME_INVERTING_CONTROLS = 20;
        public const float TIME_BONUS_GUARD = 20;

        public const float RECEIVER_EXPAND_SCALE = 1.6f;
        public const float RECEIVER_SHRINK_SCALE = 0.8f;

        /// <summary>
        /// These radii and half sizes are in pixels and equal sizes used in _SetUpSprites. 19.2 is
        /// the pentagon vertex radius, 9 and 20 are the radii of the 18 px and 40 px circles, and
        /// 17.5 is the triangle vertex radius. If a fixture size changes there, the matching
        /// constant must change here too, or the two disagree.
        /// </summary>
        const float _penta_radius = 19.2f;
        public const float _small_circle_radius = 9f;
        const float _big_circle_radius = 20.0f;

        /// <summary>
        /// Half extents of the 32 x 16 px and 56 x 28 px boxes built in _SetUpSprites.
        /// </summary>
        const float small_sq_half_width = 16.0f;
        const float small_sq_half_height = 8.0f;
        const float big_sq_half_width = 28.0f;
        const float big_sq_half_height = 14.0f;

        const float triangle_radius = 17.5f;

        /// <summary>
        /// Set by the constructor and read by Get; nothing here clears it.
        /// </summary>
        static Globals _this = null;

        /// <summary>
        /// Every sprite in the lists cuts its rectangle from _texture; _texture_cb is exposed only
        /// through SpritesTextureCB.
        /// </summary>
        private Texture2D _texture;
        private Texture2D _texture_cb;
        /// <summary>
        /// Parallel lists: entry n of _sprites and entry n of _fixtures both belong to the shape
        /// whose value is n. An entry may be null in either list, as at index 0 in both.
        /// </summary>
        private System.Collections.Generic.List<System.Collections.Generic.List<fgDrawSprite>> _sprites = new System.Collections.Generic.List<System.Collections.Generic.List<fgDrawSprite>>();
        private System.Collections.Generic.List<System.Collections.Generic.List<FixtureDef>> _fixtures = new System.Collections.Generic.List<System.Collections.Generic.List<FixtureDef>>();

        /// <summary>
        /// Kept in fields instead of the shape lists, so GetSprite cannot return them; they stay
        /// null until Init runs.
        /// </summary>
        public fgDrawSprite TeleporterSrc;
        public fgDrawSprite TeleporterDst;

        public static Microsoft.Xna.Framework.Vector2 GLOBAL_SHIFT = new Vector2(240 , 60);

        /// <summary>
        /// Returns one radius in pixels per shape. For PENTAGON_A it is 19.2 * 0.9 = 17.28, a
        /// little inside the pentagon's vertex radius. Any shape not listed, including the two
        /// squares, gets 0; GetVelGrid2Radius covers the squares instead.
        /// </summary>
        public static float GetVelGridRadius(EBallShape shape)
        {
            switch (shape)
            {
                case EBallShape.PENTAGON_A: return _penta_radius * 0.9f;
                case EBallShape.SMALL_CIRCLE_A: return _small_circle_radius;
                // COMPLEX_S reuses the big square's half height, 14.
                case EBallShape.COMPLEX_S: return big_sq_half_height;
                case EBallShape.BIG_CIRCLE_A: return _big_circle_radius;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Gives rectangular half extents and returns true for the two square shapes, for example
        /// 28 and 14 for SQUARE_A. For any other shape it returns false, and because rx and ry are
        /// ref they keep whatever values the caller passed in.
        /// </summary>
        public static bool GetVelGrid2Radius(EBallShape shape, ref float rx, ref float ry)
        {
            switch (shape)
            {
                case EBallShape.SMALL_SQUARE_A:
                    rx = small_sq_half_width;
                    ry = small_sq_half_height;
                    return true;
                case EBallShape.SQUARE_A:
                    rx = big_sq_half_width;
                    ry = big_sq_half_height;
                    return true;
            }
            return false;
        }

        public static bool Cheat = false;

        /// <summary>
        /// Returns a small integer per shape: 0 for CONTAINER, 1 for SMALL_CIRCLE_A, 2 or 3 for the
        /// other listed shapes, and 1 for any shape the switch does not name.
        /// </summary>
        public static int GetVariationGrid(EBallShape shape)
        {
            switch(shape)
            {
                case EBallShape.SMALL_CIRCLE_A: return 1;
                case EBallShape.COMPLEX_S: return 2;
                case EBallShape.BIG_CIRCLE_A: return 2;
                case EBallShape.PENTAGON_A: return 2;
                case EBallShape.SMALL_SQUARE_A: return 2;
                case EBallShape.SQUARE_A: return 3;
                case EBallShape.TRIANGLE_A: return 3;
                case EBallShape.COMPLEX_L: return 3;
                case EBallShape.CONTAINER: return 0;
            }
            return 1;
        }

        /// <summary>
        /// Registers this instance for Get before anything else, then writes zero damping, friction
        /// 0.2 and DEFAULT_RESTITUTION into fgPhys's static settings. It loads no content, so Init
        /// must be called separately.
        /// </summary>
        public Globals()
        {
            _this = this;

            fgPhys.LinearDamping = 0;
            fgPhys.AngularDamping = 0;
            fgPhys.Friction = 0.2f;
            fgPhys.Restitution = DEFAULT_RESTITUTION;
        }

        /// <summary>
        /// Each call appends a complete new set of entries after any earlier set. Lookups by shape
        /// value keep landing in the first set, so only the first call's entries are ever returned
        /// by GetSprite and GetFixtures.
        /// </summary>
        public void Init()
        {            
            _SetUpSprites();
        }

        public System.Collections.Generic.List<System.Collections.Generic.List<fgDrawSprite>> Sprites { get { return _sprites; } }
        public System.Collections.Generic.List<Vector2> BloomBallLocations = new System.Collections.Generic.List<Vector2>();

        public Texture2D SpritesTexture { get { return _texture; } }
        public Texture2D SpritesTextureCB { get { return _texture_cb; } }

        /// <summary>
        /// Every block follows the same pattern. It makes FixtureDefs from Box2D shapes sized in
        /// pixels and scaled by fgPhys.PIXEL2METER, appends that list (or null) to _fixtures, then
        /// appends a list of sprites cut from the items texture to _sprites. Shapes with colours
        /// get five side-by-side cells, one per colour, while the rest get a single cell; GetSprite
        /// and ShapeHasColors rely on that count. Each block must add exactly one entry to each
        /// list, or every later shape shifts to the wrong index.
        /// </summary>
        private void _SetUpSprites()
        {            
            _texture = fgGame.Get.Content.Load<Texture2D>("img/items");
            _texture_cb = fgGame.Get.Content.Load<Texture2D>("img/items_cb");

            // color
            _fixtures.Add(null);
            // Index 0 is null in both lists. GetFixtures returns null for shape value 0, and
            // GetSprite and ShapeHasColors would read Count on a null list for it.
            _sprites.Add(null);

            System.Collections.Generic.List<FixtureDef> fixtures = new System.Collections.Generic.List<FixtureDef>();
            System.Collections.Generic.List<fgDrawSprite> spr = new System.Collections.Generic.List<fgDrawSprite>();
            // 56 x 28 px box. Its sprite cells sit in row y = 77 with a 1 px gap, so colour 2
            // starts at x = 2 * 57 = 114.
            float w = 56;
            float h = 28;

            PolygonShape box = new PolygonShape();
            box.SetAsBox(w * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2);
            fixtures.Add(fgPhysDyna.NewFixture(box));
            _fixtures.Add(fixtures);

            for (int i = 0 ; i < 5 ; i++)
            {
                spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(i * (int)(w + 1), 77, (int)w, (int)h)));
            }
            _sprites.Add(spr);

            // target
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();
            // 40 px circle, so the radius is 20 px before conversion to metres; sprite cells step
            // 41 px along row y = 36.
            float s = 40;
             
            CircleShape sphere = new CircleShape();
            sphere._radius = s / 2 * fgPhys.PIXEL2METER;
            fixtures.Add(fgPhysDyna.NewFixture(sphere));
            _fixtures.Add(fixtures);

            for (int i = 0; i < 5; i++)
            {
                spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(i * ((int)s + 1), 36, (int)s, (int)s)));
            }
            _sprites.Add(spr);
            
            // receiver            
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            // 18 px circle whose sprite cells step 20 px (18 + 2) along the top row, so colour 4
            // starts at x = 80.
            s = 18;
            spr = new System.Collections.Generic.List<fgDrawSprite>();
            
            sphere = new CircleShape();
            sphere._radius = s / 2 * fgPhys.PIXEL2METER;
            fixtures.Add(fgPhysDyna.NewFixture(sphere));
            _fixtures.Add(fixtures);
            
            for (int i = 0; i < 5; i++)
            {
                spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(i * ((int)s + 2), 0, (int)s, (int)s)));
            }
            _sprites.Add(spr);

            // small +
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();

            box = new PolygonShape();
            // 32 x 16 px box, exactly twice small_sq_half_width by small_sq_half_height.
            w = 32;
            h = 16;
            box.SetAsBox(w * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2);
            fixtures.Add(fgPhysDyna.NewFixture(box));
            _fixtures.Add(fixtures);

            for (int i = 0; i < 5; i++)
            {
                spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(i * ((int)w + 1), 19, (int)w, (int)h)));
            }
            _sprites.Add(spr);

            // triangle            
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();
            // The three vertices start at 210 degrees and step back a third of a turn, giving 210,
            // 90 and -30 degrees at radius 17.5 px. The negated sine puts the 90 degree vertex at
            // negative y, and every vertex is shifted by (+1, +4) px. The result is (1, -13.5) for
            // the top vertex and about (-14.2, 12.75) and (16.2, 12.75) for the other two.
            float radius = triangle_radius;
            w = 33;
            h = 28;

            PolygonShape triangle = new PolygonShape();
            int triangle_sz = 3;
            Vector2[] points = new Vector2[triangle_sz];
            float ang = 210 * fgMath.DEG_TO_RAD;
            for (int i = 0; i < triangle_sz; i++)
            {
                points[i] = new Vector2((float)System.Math.Cos(ang) * radius + 1, -(float)System.Math.Sin(ang) * radius + 4);
                points[i] *= fgPhys.PIXEL2METER;
                ang -= MathHelper.TwoPi / triangle_sz;
            }
            triangle.Set(points, triangle_sz);
            fixtures.Add(fgPhysDyna.NewFixture(triangle));
            _fixtures.Add(fixtures);

            for (int i = 0; i < 5; i++)
            {
                // Triangle cells are 33 px apart with no gap between them.
                spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(i * (int)w, 106, (int)w, (int)h)));
            }
            _sprites.Add(spr);
           
            // pentagon
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();
            w = 38;
            h = 35;
            // Five vertices start at 234 degrees and step back 72 degrees each: 234, 162, 90, 18
            // and -54, at radius 19.2 px, with y shifted by +1 px. The 90 degree vertex lands at
            // (0, -18.2) px before scaling to metres.
            radius = _penta_radius;

            PolygonShape pentagon = new PolygonShape();
            int pentagon_sz = 5;
            points = new Vector2[pentagon_sz];
            ang = 234f * fgMath.DEG_TO_RAD;
            for (int i = 0; i < pentagon_sz; i++)
            {
                points[i] = new Vector2((float)System.Math.Cos(ang) * radius, -(float)System.Math.Sin(ang) * radius + 1);
                points[i] *= fgPhys.PIXEL2METER;
                ang -= MathHelper.TwoPi / pentagon_sz;
            }
            pentagon.Set(points, pentagon_sz);
            fixtures.Add(fgPhysDyna.NewFixture(pentagon));
            _fixtures.Add(fixtures);

            for (int i = 0; i < 5; i++)
            {
                spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(i * (int)w, 135, (int)w, (int)h)));
            }
            _sprites.Add(spr);

            // empty circle
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();
            s = 144;

            sphere = new CircleShape();
            sphere._radius = s / 2 * fgPhys.PIXEL2METER;
            fixtures.Add(fgPhysDyna.NewFixture(sphere));
            // null is what goes into _fixtures at this index, so GetFixtures returns null for this
            // shape.
            _fixtures.Add(null);

            for (int i = 0; i < 5; i++)
            {
                // j is max(i, 1), so colours 0 and 1 share the first 144 px cell at x = 0, and
                // colour 4 starts at 3 * 145 = 435.
                int j = i;
                if (j == 0)
                { j = 1; }
                spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle((j - 1) * ((int)s + 1), 304, (int)s, (int)s)));
            }
            _sprites.Add(spr);

            // big +
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();

            box = new PolygonShape();
            w = 32;
            h = 16;
            float h2 = 46;

            // Two 32 x 16 px boxes, one offset (0, -14) px and one offset (-8, 8) px and rotated
            // by fgMath.HALF_PI, together form the plus outline. The sprite is 46 px tall to cover
            // both.
            box.SetAsBox(w * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2, new Vector2(0, -14) * fgPhys.PIXEL2METER, 0);
            fixtures.Add(fgPhysDyna.NewFixture(box));

            box = new PolygonShape();
            box.SetAsBox(w * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2, new Vector2(-8, 8) * fgPhys.PIXEL2METER, fgMath.HALF_PI);
            fixtures.Add(fgPhysDyna.NewFixture(box));

            _fixtures.Add(fixtures);

            for (int i = 0; i < 5; i++)
            {
                // Cells start at x = 256 and step 33 px; each is 32 px wide and 46 px tall.
                spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(256 + i * ((int)w + 1), 139, (int)w, (int)h2)));
            }
            _sprites.Add(spr);
            
            // target2
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();

            box = new PolygonShape();
            w = 32;
            h = 16;
            h2 = 48;
            float w2 = 32;

            // Two 32 x 16 px boxes offset by (-8, -8) and (8, 8) px, so they overlap diagonally.
            // The sprite cell is 48 px wide and 32 px tall and steps 53 px from x = 256.
            box.SetAsBox(w * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2, new Vector2(-h / 2, -h / 2) * fgPhys.PIXEL2METER, 0);
            fixtures.Add(fgPhysDyna.NewFixture(box));
            box = new PolygonShape();
            box.SetAsBox(w * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2, new Vector2(h / 2, h / 2) * fgPhys.PIXEL2METER, 0);
            fixtures.Add(fgPhysDyna.NewFixture(box));

            _fixtures.Add(fixtures);

            for (int i = 0; i < 5; i++)
            {
                spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(256 + i * ((int)h2 + 5), 256, (int)h2, (int)w2)));
            }
            _sprites.Add(spr);

            // (needed for level edition but not used for level play)
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();

            // One 196 x 16 px box with one sprite, so GetSprite ignores the colour for this shape.
            w = 196;
            h = 16;
            box = new PolygonShape();
            box.SetAsBox(w * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2);
            fixtures.Add(fgPhysDyna.NewFixture(box));
            _fixtures.Add(fixtures);

            spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(99, 0, (int)w, (int)h)));
            _sprites.Add(spr);

            // SMALL_BAR
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();

            // Single 106 x 16 px sprite, so the colour is ignored here as well.
            w = 106;  
            h = 16;
            box = new PolygonShape();
            box.SetAsBox(w * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2);
            fixtures.Add(fgPhysDyna.NewFixture(box));
            _fixtures.Add(fixtures);

            spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(165, 18, (int)w, (int)h)));
            _sprites.Add(spr);

            // CROSS
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();
           
            // Two 128 x 16 px boxes, the second with width and height swapped, cross at the
            // centre; the single sprite is a 128 px square.
            w = 128;
            h = 16;
            box = new PolygonShape();
            box.SetAsBox(w * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2);
            fixtures.Add(fgPhysDyna.NewFixture(box));
            box = new PolygonShape();
            box.SetAsBox(h * fgPhys.PIXEL2METER / 2, w * fgPhys.PIXEL2METER / 2);
            fixtures.Add(fgPhysDyna.NewFixture(box));
            
            _fixtures.Add(fixtures);
            spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(0, 171, (int)w, (int)w)));
            _sprites.Add(spr);

            // TRICROSS
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();

            // Three 16 x 60 px arms, a third of a turn apart. Each box is centred half an arm
            // length, 30 px, from the body origin, so the arms meet there. The first arm lies
            // along +y; the other two lie along the direction fgMath.GenerateRotationVector gives
            // for their angle plus HALF_PI, and are rotated by 120 and 240 degrees.
            w = 16;
            h = 60;
            box = new PolygonShape();
            box.SetAsBox(w*fgPhys.PIXEL2METER/2, h * fgPhys.PIXEL2METER / 2, new Vector2(0, (h * fgPhys.PIXEL2METER / 2)), 0);
            fixtures.Add(fgPhysDyna.NewFixture(box));
            
            ang = (float)System.Math.PI * 2f / 3f;
            Vector2 v = fgMath.GenerateRotationVector(ang + fgMath.HALF_PI);
            box = new PolygonShape();
            box.SetAsBox(w * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2, v * (h *fgPhys.PIXEL2METER / 2), ang);
            fixtures.Add(fgPhysDyna.NewFixture(box));

            box = new PolygonShape();           
            ang *= 2;            
            v = fgMath.GenerateRotationVector(ang + fgMath.HALF_PI);
            box.SetAsBox(w * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2, v * h * fgPhys.PIXEL2METER / 2, ang);
            fixtures.Add(fgPhysDyna.NewFixture(box));

            _fixtures.Add(fixtures);
            // One 112 x 120 px sprite covers the whole shape.
            spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(130, 171, 112, 120)));
            _sprites.Add(spr);

            // BUMPER_CIRCLE
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();
            // 78 px circle. The restitution on the FixtureDef that NewFixture returns is
            // overwritten with BUMPER_RESTITUTION, which affects only this fixture and leaves
            // fgPhys.Restitution unchanged.
            s = 78;
            
            sphere = new CircleShape();
            sphere._radius = s / 2 * fgPhys.PIXEL2METER;
            FixtureDef fx = fgPhysDyna.NewFixture(sphere);
            fx.restitution = BUMPER_RESTITUTION;
            fixtures.Add(fx);
            _fixtures.Add(fixtures);
            
            spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(64, 320, (int)s, (int)s)));
            _sprites.Add(spr);

            // BUMPER_SQUARE
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();
            // 100 px square with the same restitution override as the round bumper.
            w = 100;
            h = w;

            box = new PolygonShape();
            box.SetAsBox(w * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2);
            fx = fgPhysDyna.NewFixture(box);
            fx.restitution = BUMPER_RESTITUTION;
            fixtures.Add(fx);
            _fixtures.Add(fixtures);

            spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(142, 320, (int)w, (int)h)));
            _sprites.Add(spr);

            // ENDLINE
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();
            s = 96;

            sphere = new CircleShape();
            sphere._radius = s / 2 * fgPhys.PIXEL2METER;
            fx = fgPhysDyna.NewFixture(sphere);
            fixtures.Add(fx);
            _fixtures.Add(fixtures);

            spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(552, 104, (int)s, (int)s)));
            _sprites.Add(spr);

            // FORCE_FIELD_BARRIER
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();

            // 196 x 16 px box, the same size as the first bar, with its own single sprite.
            w = 196;
            h = 16;
            box = new PolygonShape();
            box.SetAsBox(w * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2);
            fixtures.Add(fgPhysDyna.NewFixture(box));
            _fixtures.Add(fixtures);

            spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(192, 106, (int)w, (int)h)));
            _sprites.Add(spr);

            // BONUS BUTTONS //

            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();

            // 40 x 32 px box with five cells in the row at y = 0.
            w = 40;
            h = 32;
            box = new PolygonShape();
            box.SetAsBox(w * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2);
            fixtures.Add(fgPhysDyna.NewFixture(box));
            _fixtures.Add(fixtures);

            for (int i = 0; i < 5; i++)
            {
                // Bonus button cells are spaced by 64 px while each one is only 40 px wide.
                spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(300 + i * 64, 0, (int)w, (int)h)));
            }
            _sprites.Add(spr);

            // Sprite-only set: 40 x 30 px cells at y = 33, paired with a null in _fixtures so that
            // both lists advance together.
            spr = new System.Collections.Generic.List<fgDrawSprite>();
            
            w = 40;
            h = 30;

            for (int i = 0; i < 5; i++)
            {
                spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(300 + i * 64, 33, (int)w, (int)h)));
            }
          
            _fixtures.Add(null);
            _sprites.Add(spr);
            
            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();
            
            // 64 x 32 px box whose five 64 px wide cells at y = 64 touch with no gap.
            w = 64;
            h = 32;
            box = new PolygonShape();
            box.SetAsBox(w * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2);
            fixtures.Add(fgPhysDyna.NewFixture(box));
            _fixtures.Add(fixtures);

            for (int i = 0; i < 5; i++)
            {
                spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(300 + i * 64, 64, (int)w, (int)h)));
            }
            _sprites.Add(spr);

            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();

            // Three 8 px thick bars outline a 64 px square with the +y side open. One 64 x 8 bar
            // is offset (0, -28) px and two 8 x 64 bars are offset (-28, 0) and (28, 0) px. The
            // offset 28 = (64 - 8) / 2 puts each bar's outer edge on the square's border.
            w = 64;
            h = 8;
            box = new PolygonShape();
            box.SetAsBox(w * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2, new Vector2(0,-(w - h)/2)*fgPhys.PIXEL2METER, 0);
            fixtures.Add(fgPhysDyna.NewFixture(box));

            box = new PolygonShape();
            box.SetAsBox(h * fgPhys.PIXEL2METER / 2, w * fgPhys.PIXEL2METER / 2, new Vector2(-(w - h) / 2, 0) * fgPhys.PIXEL2METER, 0);
            fixtures.Add(fgPhysDyna.NewFixture(box));

            box = new PolygonShape();
            box.SetAsBox(h * fgPhys.PIXEL2METER / 2, w * fgPhys.PIXEL2METER / 2, new Vector2((w - h) / 2, 0) * fgPhys.PIXEL2METER, 0);
            fixtures.Add(fgPhysDyna.NewFixture(box));

            _fixtures.Add(fixtures);

            for (int i = 0; i < 5; i++)
            {
                // j is max(i - 1, 0), so colours 0 and 1 share the cell at x = 392, and colour 4
                // uses x = 392 + 3 * 64 = 584.
                int j = i - 1;
                if (j < 0) { j = 0; }
                spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(392 + j * 64, 448, (int)w, (int)w)));
            }
            _sprites.Add(spr);

            fixtures = new System.Collections.Generic.List<FixtureDef>();
            spr = new System.Collections.Generic.List<fgDrawSprite>();

            box = new PolygonShape();
            // Reuses w = 64 and h = 8, so the box is 64 * 3/8 = 24 px wide and 8 px tall. Its
            // sprites crop the top-left 24 x 8 px of the same cells used just above.
            box.SetAsBox(w * (3.0f / 8) * fgPhys.PIXEL2METER / 2, h * fgPhys.PIXEL2METER / 2);
            fixtures.Add(fgPhysDyna.NewFixture(box));
            _fixtures.Add(fixtures);

            for (int i = 0; i < 5; i++)
            {
                int j = i - 1;
                if (j < 0) { j = 0; }
                spr.Add(new fgDrawSprite(_texture, new Microsoft.Xna.Framework.Rectangle(392 + j * 64, 448, (int)(w * (3.0f / 8)), (int)(h))));
            }
            _sprites.Add(spr);

            TeleporterSrc = new fgDrawSprite(SpritesTexture, new Microsoft.Xna.Framework.Rectangle(424, 101, 64, 64));
            TeleporterDst = new fgDrawSprite(SpritesTexture, new Microsoft.Xna.Framework.Rectangle(424 + 64, 101, 64, 64));
        }

        public fgDrawSprite GetSprite(EBallShape _shape, EBallColor _color)
        {
            // Shapes with several sprites are indexed by colour, and COL_INVALID falls back to
            // white. Single-sprite shapes always use index 0. The colour must stay below the five
            // sprites added per shape.
            return _sprites[(int)(_shape)][Sprites[(int)_shape].Count > 1 ? ((_color == EBallColor.COL_INVALID) ? (int)EBallColor.WHITE : (int)_color) : 0];
        }

        /// <summary>
        /// Returns the stored list itself, so any change a caller makes to it shows up in every
        /// later lookup for that shape. It is null for index 0 and for each shape whose entry was
        /// added as null.
        /// </summary>
        public System.Collections.Generic.List<FixtureDef> GetFixtures(EBallShape _shape)
        {
            return _fixtures[(int)(_shape)];
        }

        /// <summary>
        /// True for any shape with more than one sprite, and also for CIRCLE_CONC whatever its
        /// sprite count. Shape value 0 must not be passed, since its sprite list is null.
        /// </summary>
        public bool ShapeHasColors(EBallShape shape)
        {
            if (Sprites[(int)shape].Count > 1)
            {
                return true;
            }
            if (shape == EBallShape.CIRCLE_CONC) { return true; }
            return false;
        }

        /// <summary>
        /// A target is a shape with colours other than CIRCLE_CONC, FORCE_FIELD_BARRIER and
        /// SMALL_BAR. Because &amp;&amp; stops at a false ShapeHasColors, a single-sprite shape
        /// other than CIRCLE_CONC is never a target.
        /// </summary>
        public bool ShapeIsTarget(EBallShape shape)
        {
            return ShapeHasColors(shape) && shape != EBallShape.CIRCLE_CONC && shape != EBallShape.FORCE_FIELD_BARRIER && shape != EBallShape.SMALL_BAR;
        }
    }
}
