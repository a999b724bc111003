/*
 * Tracks the score, the clock and the multiplier for a level, and draws the single-player heads-up
 * display for them. Gameplay code reports events through the public methods (launch, target hit,
 * receiver catch or miss, bonus caught, collision), which add to the per-launch stats in
 * _cur_ball. PrepareNewLaunch then adjusts the multiplier from those stats and folds them into
 * _cur_level. PrepareForGame must run before play: it resets this state, sets the time budget and
 * starts the ranking request. Update advances the clock and rolls the shown score toward the real
 * one, Draw renders the HUD from this state, and PostDraw draws and prunes the particle effects in
 * BallSetList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using velralix;
using swg12Shared;

namespace telvavo
{
	public class Score : fgManager
	{
		/// <summary>
		/// Number of bloom ball slots. It sizes the found, displayable, sprite and destination
		/// arrays, and TargetHit stops awarding slots once this many are found.
		/// </summary>
		public const int NB_BLOOMBALLS = 7;
		/// <summary>
		/// Rate at which the shown score climbs toward the real score in Update. At 60 frames per
		/// second that is about 42 points per frame.
		/// </summary>
		private const float _points_per_second = 2500.0f;
		/// <summary>
		/// Length in seconds of the rank pop-in animation in Draw. A rank change restarts it three
		/// quarters of the way through.
		/// </summary>
		private const float RANK_CHANGE_TIME = 0.5f;
		
		public SUPPlayer[] Players { get { return _players; } }

		/// <summary>
		/// Particle sets drawn in every PostDraw. A set is dropped once its effect has no live
		/// particles, and the whole list is cleared at each new launch.
		/// </summary>
		public List<BallSet> BallSetList = new List<BallSet>();
		/// <summary>
		/// Scratch list reused by PostDraw, so finished sets are removed after the loop over
		/// BallSetList rather than during it.
		/// </summary>
		private List<BallSet> _bs_to_remove = new List<BallSet>(8);
		
		public override void LoadContent()
		{
			// Each bloom ball strip starts as a rectangle 248 wide and 0 high at atlas X 662, and
			// its Y and height are set below. Destinations are 76 px apart, from (136, 123) for
			// slot 0 down to (136, 579) for slot 6.
			for (int i = 0; i < NB_BLOOMBALLS; i++)
			{
				_bloom_ball_sprites[i] = new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(662, 0, 248, 0));
				_bloom_ball_destination[i] = new Vector2(136, 123 + i*76);
			}
			// Slot 0 keeps Y 0. The other slots take the tops of their strips in the atlas, which
			// must rise in this order for the height pass below to give positive heights.
			_bloom_ball_sprites[1].SourceUV.Y = 159;
			_bloom_ball_sprites[2].SourceUV.Y = 238;
			_bloom_ball_sprites[3].SourceUV.Y = 316;
			_bloom_ball_sprites[4].SourceUV.Y = 392;
			_bloom_ball_sprites[5].SourceUV.Y = 465;
			_bloom_ball_sprites[6].SourceUV.Y = 542;
			// Each sprite's height is the gap to the next sprite's Y. The last one reaches down to
			// 720.
			for (int i = 0; i < NB_BLOOMBALLS; i++)
			{
				// For example, slot 1 spans 159 to 238, a height of 79, and slot 6 spans 542 to
				// 720, a height of 178.
				if (i == NB_BLOOMBALLS-1)
					_bloom_ball_sprites[i].SourceUV.Height = 720 - _bloom_ball_sprites[i].SourceUV.Y;
				else
					_bloom_ball_sprites[i].SourceUV.Height = _bloom_ball_sprites[i + 1].SourceUV.Y - _bloom_ball_sprites[i].SourceUV.Y;
			}
			_font = GameMode.Content.Load<SpriteFont>("font/font_large");
			
			_time_gauge = new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(999, 20, 15, 391));
			
			// The multiplier lights and step pips sit side by side in the atlas. Draw reproduces
			// that layout on screen by offsetting each one from its atlas position, so these
			// rectangles also fix where each one appears.
			_multi_lights[0] = new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(257, 291, 51, 74));
			_multi_lights[1] = new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(308, 291, 57, 74));
			_multi_lights[2] = new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(364, 291, 54, 74));
			_multi_lights[3] = new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(417, 291, 56, 74));
			_multi_lights[4] = new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(473, 291, 53, 74));
			_multi_steps[0] = new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(290, 369, 51, 26));
			_multi_steps[1] = new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(339, 369, 54, 26));
			_multi_steps[2] = new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(393, 369, 58, 26));
			_multi_steps[3] = new fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(450, 351, 66, 62));
		}

		SpriteFont _font;
		fgDrawSprite _time_gauge;
		/// <summary>
		/// Screen position of the gauge's top when it is full. A partly empty gauge is drawn lower.
		/// </summary>
		private Vector2 DestinationTimeGauge = new Vector2(1120, 147);
		/// <summary>
		/// A slot is found when TargetHit awards it, and displayable once SetBloomBallDisplayable
		/// marks it. Until every slot is found, only displayable slots are drawn.
		/// </summary>
		private bool[] _bloom_ball_found = new bool[NB_BLOOMBALLS];
		private bool[] _bloom_ball_displayable = new bool[NB_BLOOMBALLS];
		fgDrawSprite[] _bloom_ball_sprites = new fgDrawSprite[NB_BLOOMBALLS];
		Vector2[] _bloom_ball_destination = new Vector2[NB_BLOOMBALLS];

		private SUPPlayer[] _players = new SUPPlayer[fgPlayers.NB_PLAYERS];
		
		public bool AllBloomBallsFound { get {
		    for (int i = 0; i < NB_BLOOMBALLS; i++)
                if (!_bloom_ball_found[i])
                    return false;
			return true;
		}}

		/// <summary>
		/// Shared buffer for the HUD numbers, cleared before each use. Its maximum capacity of 64
		/// characters caps any text built in it.
		/// </summary>
		private StringBuilder _string_builder = new StringBuilder(64, 64);
		private string _level_string = "";
		
		/// <summary>
		/// _cur_ball collects the stats for the current launch. PrepareNewLaunch adds it into
		/// _cur_level and then starts a fresh one.
		/// </summary>
		private Stats _cur_level = new Stats();
		private Stats _cur_ball = new Stats();

		/// <summary>
		/// Score shown on screen, counting up toward the level score plus the launch score. It is a
		/// float so that small per-frame steps accumulate.
		/// </summary>
		private float _displayed_score = 0.0f;
		private float _startup_time = 0.0f;
		private float _elapsed_time = 0.0f;
		private float _bonus_time = 0.0f;
		
		/// <summary>
		/// Multiplier progress, kept within 0..16 by AddToMultiplier. Every
		/// MULTIPLIER_STEPS_PER_LEVEL steps raise the multiplier by one.
		/// </summary>
		private int _multiplier_steps = 0;
		
		private fgDrawSprite[] _multi_lights = new fgDrawSprite[Globals.MAX_MULTIPLIER];
		private fgDrawSprite[] _multi_steps = new fgDrawSprite[Globals.MULTIPLIER_STEPS_PER_LEVEL];
		
		/// <summary>
		/// Goes negative once the clock passes the budget. AddBonusTime and Draw both handle that
		/// case.
		/// </summary>
		public float RemainingTime { get { return _startup_time + _bonus_time - _elapsed_time; }}
		public float ElapsedTime { get { return _elapsed_time; }}
		/// <summary>
		/// The multiplier starts at 1. For instance, with four steps per level, 9 steps give 9 / 4
		/// + 1 = 3.
		/// </summary>
		public int MultiplierValue { get { return _multiplier_steps / Globals.MULTIPLIER_STEPS_PER_LEVEL + 1; }}
		
		public Stats BallStat { get { return _cur_ball; }}
		public Stats LevelStat { get { return _cur_level; }}
		
		private RankingRequest _rankings;
		/// <summary>
		/// -1 means no rank has been shown yet in this game, so the first rank appears without
		/// sound or animation. The animation timer starts at its full length, so that first rank is
		/// drawn at rest.
		/// </summary>
		private int _last_rank_displayed = -1;
		private float _animate_rank_change = Score.RANK_CHANGE_TIME;

		public Score()
		{
			// One SUPPlayer per player slot, created once here and later reset by PrepareForGame
			// rather than replaced.
			for (int i = 0; i < fgPlayers.NB_PLAYERS; i++)
			{
				_players[i] = new SUPPlayer();
			}
		}

		public override void Update(float delta_time)
		{
			base.Update(delta_time);

			_elapsed_time += delta_time;

			// The shown score only counts upward. If the real score drops, the shown score stays
			// where it is until PrepareForGame sets it back to 0.
			int target_score = _cur_level.Score + _cur_ball.Score;
			if (_displayed_score < target_score)
			{
				_displayed_score += delta_time * _points_per_second;
				if (_displayed_score > target_score)
					_displayed_score = target_score;
			}

			// Grows without bound. Draw clamps it to RANK_CHANGE_TIME when it reads it.
			_animate_rank_change += delta_time;
		}
		
		public void AddBonusTime(float time)
		{
			// If the clock has already run past the budget, the overshoot is taken back first so
			// the bonus counts from zero. With a 60 s budget and 62 s elapsed, elapsed drops to
			// 60, and a 10 s bonus then leaves 10 s.
			if (RemainingTime < 0)
				_elapsed_time += RemainingTime;
			_bonus_time += time;
		}

		public void SetBloomBallDisplayable(int i)
		{
			// i must lie in 0..NB_BLOOMBALLS-1, or the array access throws.
			_bloom_ball_displayable[i] = true;
		}
		
		public override void Draw(float delta_time)
		{
			base.Draw(delta_time);


			// Profiling span, closed by EndProf at the end of Draw in both modes.
			ProfInfo prof_draw = fgProfile.Get.BeginProf("Score.Draw");

			SpriteBatch sb = fgGame.Get.SpriteBatch;

			bool blink_bb = false;
			Color txtColor = new Color(204, 204, 204);
			Color color = new Color(144, 238, 144);
			// The sprite batch opened here stays open across the level text and is closed in the
			// second single-player block below, so both blocks must keep the same IsMultiplayer
			// test.
			if (!fgPlayers.IsMultiplayer)
			{
                sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, velralix.Resolution.GetTransformationMatrix());

                int blink_index = 0;

                // Once every bloom ball is found the strips flash: 15 times a second a different
                // strip is skipped, cycling through all seven, whether or not each is displayable.
                blink_bb = AllBloomBallsFound;
                if (blink_bb)
                    blink_index = ((int)(_elapsed_time * 15)) % NB_BLOOMBALLS;
				
                for (int i = 0; i < NB_BLOOMBALLS; i++)
                {
                    bool display = _bloom_ball_displayable[i];
                    if (blink_bb)
                        display = (blink_index == i) ? false : true;

                    if (display)
                        _bloom_ball_sprites[i].Draw(sb, new Vector2(0, _bloom_ball_sprites[i].SourceUV.Y));
				}

                float time_remaining = RemainingTime;
                if (time_remaining < 0)
                    time_remaining = 0;
                // The gauge fill is the share of one minute left, capped at full. 30 s left gives
                // 0.5, and 90 s gives 1.
                float remaining = time_remaining >= 60 ? 1 : time_remaining / 60;
                if (remaining >= 0)
                {
                    // The top of the gauge is cropped off. The source rectangle starts lower by
                    // the hidden part and the drawing moves down by the same amount, so the bottom
                    // edge stays fixed.
                    int show = (int)(remaining * _time_gauge.Height);
                    Vector2 pos = DestinationTimeGauge + new Vector2(0, _time_gauge.Height - show);
                    Rectangle sr = _time_gauge.SourceUV;
                    sr.Y += _time_gauge.Height - show;
                    sr.Height -= _time_gauge.Height - show;
                    sb.Draw(_time_gauge.GetTexture(), pos, sr, Color.White);
                }
                Color col = Color.White;
                // Below 15 s the time text pulses between white and red. The cosine has a period
                // of 15/16 s.
                if (time_remaining < 15)
                {
                    float cosin = (float)Math.Cos(RemainingTime * 16 * MathHelper.Pi * 2 / 15);
                    cosin = cosin * 0.5f + 0.5f;
                    col = new Color(1.0f, cosin, cosin);
                }
                // Uses the clamped time, so the value printed is never negative.
                _string_builder.TimePrettyPrintMS(time_remaining, false);
                fgDebug.Get.DrawText(new Vector2(1130, 560), _string_builder, col, TextAlignment.Right, fgInterface.Get.FontSmall);
            }

            fgDebug.Get.DrawText(new Vector2(1130, 93), fgGame.Get.GetString("Level"), txtColor, TextAlignment.Right, fgInterface.Get.FontSmall);
            fgDebug.Get.DrawText(new Vector2(1130, 113), _level_string, Color.White, TextAlignment.Right, fgInterface.Get.FontSmall);
            
			if (!fgPlayers.IsMultiplayer)
			{
				fgDebug.Get.DrawText(new Vector2(255, 23), fgGame.Get.GetString("Score"), txtColor, TextAlignment.Left, 0.6f, _font);
				
				_string_builder.Length = 0;
				_string_builder.ConcatFormat("{0:0}", (int)(_displayed_score));
				fgDebug.Get.DrawText(new Vector2(510, -2), _string_builder, color, TextAlignment.Center, 0.75f, _font);
				
				fgDebug.Get.DrawText(new Vector2(240, 88), fgGame.Get.GetString("Rank"), txtColor, TextAlignment.Left, 0.4f, _font);

				int rank = -1;
				int next_rank = -1;

				_string_builder.Length = 0;
			
				// Until the ranking request started by PrepareForGame is ready, the rank shows as
				// "--".
				if (_rankings != null && _rankings.RankingPage != null && _rankings.Ready)
				{
					_rankings.RankingPage.FindEstimatedCurrentRank((int)_displayed_score, out rank, out next_rank);

					// A change from a previously shown rank plays a sound and restarts the pop-in
					// at three quarters of its length, so only the last 0.125 s of the animation
					// runs.
					if (rank != _last_rank_displayed && _last_rank_displayed != -1)
					{
						fgAudio.Get.PlaySound("snd/eol_points", volume: 0.8f, attenuation: 0.5f);
						_animate_rank_change = RANK_CHANGE_TIME * (3.0f/4.0f);
					}
	
					if (next_rank != -1)
					{
						fgDebug.Get.DrawText(new Vector2(260, 57), Game1.Get.GetString("NextRank"), txtColor, TextAlignment.Left, 0.35f, _font);
						_string_builder.Length = 0;
                        _string_builder.ConcatFormat("{0}", next_rank);
						fgDebug.Get.DrawText(new Vector2(492, 46), _string_builder, color, TextAlignment.Center, 0.35f, _font);
					}
				
					// After a change, v runs from 0.75 up to 1. Each value is interpolated between
					// its two listed endpoints, and at v = 1 it reaches the resting state: scale
					// 0.75 at (510, 63) in the score color, fully opaque, matching the "--"
					// placeholder.
					float v = fgMath.LerpClamp(_animate_rank_change, 0, Score.RANK_CHANGE_TIME, 0, 1);
					float scale = fgMath.Lerp(v, 0, 1, 4, 0.75f);
                    float opacity = v;
                    float rank_x = fgMath.Lerp(v, 0, 1, 580, 510);
					float rank_y = fgMath.Lerp(v, 0, 1, -33, 63);
					int r = (int)fgMath.Lerp(v, 0, 1, 255, color.R);
                    int g = (int)fgMath.Lerp(v, 0, 1, 0, color.G);
					int b = (int)fgMath.Lerp(v, 0, 1, 0, color.B);
				
					_string_builder.Length = 0;
					_string_builder.ConcatFormat("#{0:0}", rank);
					// Recorded after the comparison above, so the next frame can detect the next
					// change.
					_last_rank_displayed = rank;
					fgDebug.Get.DrawText(new Vector2(rank_x, rank_y), _string_builder, new Color(r, g, b)*opacity, TextAlignment.Center, scale, _font);	
				}
				else
				{
					_string_builder.Append("--");
					fgDebug.Get.DrawText(new Vector2(510, 63), _string_builder, Color.White, TextAlignment.Center, 0.75f, _font);	
				}

				// Number of step pips lit within the current multiplier level. At the maximum
				// multiplier, all the pips are lit.
				int displayed_modulo_4 = _multiplier_steps % Globals.MULTIPLIER_STEPS_PER_LEVEL;
				int displayed_value = MultiplierValue;
				if (displayed_value == Globals.MAX_MULTIPLIER)
					displayed_modulo_4 = Globals.MULTIPLIER_STEPS_PER_LEVEL;
			
				for (int i = 0; i < displayed_modulo_4; i++)
				{
					// The atlas origin (257, 291) maps to screen (799, 0). Step 0, at atlas (290,
					// 369), is drawn at (832, 78).
					sb.Draw(_multi_steps[i].GetTexture(), new Vector2(_multi_steps[i].SourceUV.X - 257 + 799, _multi_steps[i].SourceUV.Y - 291), _multi_steps[i].SourceUV, Color.White);
				}

                // Normally one light is lit per multiplier level. Once all bloom balls are found,
                // a single lit light moves along instead, 15 times a second.
                if (!blink_bb)
                {
                    for (int i = 0; i < displayed_value; i++)
                    {
                        sb.Draw(_multi_lights[i].GetTexture(), new Vector2(_multi_lights[i].SourceUV.X - 257 + 799, _multi_lights[i].SourceUV.Y - 291), _multi_lights[i].SourceUV, Color.White);
                    }
                }
                else
                {
                    int blink_index = ((int)(_elapsed_time * 15)) % Globals.MAX_MULTIPLIER;
                    for (int i = 0; i < Globals.MAX_MULTIPLIER; i++)
                    {
                        if (i == blink_index)
                            sb.Draw(_multi_lights[i].GetTexture(), new Vector2(_multi_lights[i].SourceUV.X - 257 + 799, _multi_lights[i].SourceUV.Y - 291), _multi_lights[i].SourceUV, Color.White);
                    }
                }

				_DrawBonusLifetime(sb);
				
				sb.End();
				
				_string_builder.Length = 0;
				// Drawn after the batch has ended, through fgDebug like the other texts.
				_string_builder.ConcatFormat("x{0:0}", MultiplierValue);
                fgDebug.Get.DrawText(new Vector2(1024, 92), _string_builder, Color.White, TextAlignment.Right, 0.6f, fgInterface.Get.FontLarge);

			}

			prof_draw.EndProf();
		}

		private void _DrawBonusLifetime(SpriteBatch sb)
		{
			// Picks the timed effect on launcher 0 or receiver 0 with the least time left. A timer
			// counts only while it is above zero, and on a tie the effect checked first is kept.
			float tr = float.MaxValue;
			EBonus tr_bonus = EBonus.EXTRA_POINTS;
			if (GMGame.Get.Launchers.LaunchersList[0] != null && GMGame.Get.Receivers.ReceiversList.Count > 0 && GMGame.Get.Receivers.ReceiversList[0] != null)
			{		
				if (GMGame.Get.Launchers.LaunchersList[0].TimeDisableCurveGen > 0 && GMGame.Get.Launchers.LaunchersList[0].TimeDisableCurveGen < tr)
				{
					tr = GMGame.Get.Launchers.LaunchersList[0].TimeDisableCurveGen;
					tr_bonus = EBonus.DISABLE_CURVEGEN;
				}
							
				if (GMGame.Get.Receivers.ReceiversList[0].TimeGuard > 0 && GMGame.Get.Receivers.ReceiversList[0].TimeGuard < tr)
				{
					tr = GMGame.Get.Receivers.ReceiversList[0].TimeGuard;
					tr_bonus = EBonus.RECEIVER_GUARD;
				}
						
				if (GMGame.Get.Receivers.ReceiversList[0].TimeInvert > 0 && GMGame.Get.Receivers.ReceiversList[0].TimeInvert < tr)
				{
					tr = GMGame.Get.Receivers.ReceiversList[0].TimeInvert;
					tr_bonus = EBonus.INVERT_CONTROLS;
				}
						
				if (GMGame.Get.Receivers.ReceiversList[0].TimeScale > 0 && GMGame.Get.Receivers.ReceiversList[0].TimeScale < tr)
				{
					tr = GMGame.Get.Receivers.ReceiversList[0].TimeScale;
					// One timer covers both growing and shrinking the receiver, and BigScaled
					// picks which icon to show.
					tr_bonus = (GMGame.Get.Receivers.ReceiversList[0].BigScaled ? EBonus.EXPAND_RECEIVER : EBonus.SHRINK_RECEIVER);
				}

				// float.MaxValue means no effect is running. Nothing is drawn then, so the
				// EXTRA_POINTS default is never shown.
				if (tr < float.MaxValue)
				{
					var sb2 = fgGame.Get.StringBuilder;
					sb2.Length = 0;
					// Whole seconds plus one, shown as two digits: 3.2 s shows "04".
					sb2.ConcatFormat("{0:00}", (int)tr + 1);
					fgDebug.Get.DrawText(new Vector2(1150, 640), sb2, Color.LightGray, TextAlignment.Center, fgInterface.Get.FontSmall);
					
					GMGame.Get.Bonuses.GetSprite(tr_bonus).Draw(sb, new Vector2(1100, 585));
				}
			}
		}
		
		public override void PostDraw(float delta_time)
		{
			base.PostDraw(delta_time);
			
			_bs_to_remove.Clear();
			
			for (int i = 0; i < BallSetList.Count; ++i)
			{
				BallSet bs = BallSetList[i];
				// A set whose effect has no live particles is flagged to stop and queued for
				// removal. The other sets are drawn.
				if (bs.FX.ParticleEffect.ActiveParticlesCount == 0)
				{
					bs.FX.MustBeStopped = true;
					_bs_to_remove.Add(bs);
				}
				else
					bs.FX.Draw();
			}
			
			// Removal happens after the loop so the indexes used above stay valid.
			for (int i = 0; i < _bs_to_remove.Count; ++i)
			{
				BallSet bs = _bs_to_remove[i];
				BallSetList.Remove(bs);
			}
		}
		
		public void PrepareForGame(float initial_time)
		{
			for (int i = 0; i < NB_BLOOMBALLS; i++)
			{
                _bloom_ball_found[i] = false;
                _bloom_ball_displayable[i] = false;
			}
			
			// Remaining time starts at initial_time and grows only through AddBonusTime.
			_startup_time = initial_time;
			_bonus_time = 0.0f;
			_elapsed_time = 0.0f;
			
			_cur_level = new Stats();
			_cur_ball = new Stats();
			
			_multiplier_steps = 0;

			for (int i = 0; i < fgPlayers.NB_PLAYERS; i++)
			{
				_players[i].Reset(false);
			}
			
			_displayed_score = 0;
			
			// The level number is shown counting from one.
			_level_string = (GMGame.LevelId+1).ToString();

			// A new ranking request is made for each game. Draw shows the rank only once the
			// request reports Ready.
			_rankings = new RankingRequest();
			_rankings.SendRequest(GMGame.LevelId, null, null, "LVLSTART");

			_last_rank_displayed = -1;
		}
		
		public void PrepareNewLaunch()
		{
			// Order matters here. A launch with no misses first earns a step, a launch with no
			// matching hit then wipes all progress, and a launch with no catch finally loses a
			// whole level. For example, no misses but no matches gives +1 and then 0.
			if (_cur_ball.MissedBalls == 0)
			{
				AddToMultiplier(1);
			}

			if (_cur_ball.MatchingCollisions == 0)
			{
				_multiplier_steps = 0;
			}

			if (_cur_ball.CaughtBalls == 0)
			{
				AddToMultiplier(-Globals.MULTIPLIER_STEPS_PER_LEVEL);
			}
			
			// Two or more bloom matches in one launch set a reward flag.
			if (_cur_ball.MatchingBloomCollisions >= 2)
			{
				GMGame.Get.Rewards.TwoInOneDone = true;
			}

			// Stats' addition operator folds the launch into the level totals before the launch
			// stats restart.
			_cur_level += _cur_ball;
			
			_cur_ball = new Stats();
			BallSetList.Clear();
		}
		
		public void PrepareNewLaunch(int player_game_id)
		{
			
		}

		public void BallLaunchedFromLauncher(Ball ball, Launcher l)
		{
			_cur_ball.LaunchedBalls++;
			
			if (fgPlayers.IsMultiplayer)
			{
				// In multiplayer, a shot from launcher 0 goes to player 0, and a shot from any
				// other launcher goes to player 1.
				_players[l == GMGame.Get.Launchers.LaunchersList[0] ? 0 : 1].AddShot();
			}
		}
		
		public void BallMissedByReceiver(Ball ball)
		{
			_cur_ball.MissedBalls++;
			
			if (ball.BloomBall)
			{
				// Missed bloom balls go straight into the level stats, not the launch stats.
				_cur_level.MissedBloomBalls++;
			}
		}
		
		public void BallHitReceiver(Ball ball, Receiver r)
		{
			// A receiver catch counts only once the launch has made at least one matching hit.
			// Before that, the ball is just made to disappear.
			if (_cur_ball.MatchingCollisions != 0)
			{
				GMGame.Get.Balls.AddToGivingTime(ball);
				
				_cur_ball.CaughtBalls++;

				int score = 0;
				
				if (ball.BloomBall)
				{
					_cur_ball.CaughtBloomBalls++;
					// Catch points scale with the multiplier at the moment of the catch.
					score = Globals.PTS_BALL_RECEIVED_BLOOM * MultiplierValue;
				}
				else
				{
					score = Globals.PTS_BALL_RECEIVED * MultiplierValue;
				}
				
				_cur_ball.Score += score;
				
				_LaunchPointsAnim(ball.Position, score, ball.BallColor);

				if (fgPlayers.IsMultiplayer)
				{
					_players[r == GMGame.Get.Receivers.ReceiversList[0] ? 0 : 1].AddCaught();
				}
			}
			else
			{
				ball.SetDisappearing();
			}
		}
		
		/// <returns>Score</returns>
		public int TargetHit(Ball hitted, Vector2 pos, bool b_match)
		{
			// A non-matching hit returns 0 and changes nothing here.
			int score = 0;
			
			if (b_match)
			{
				_cur_ball.MatchingCollisions++;

				// A slot is awarded only for a bloom ball that is not shrunk, and only while some
				// slot is still free.
				if (hitted.BloomBall && !hitted.ShrinkedAndNotBackToNormalYet && _GetNbBloomBallsHit() < NB_BLOOMBALLS)
				{
					// This picks which one of the still-missing bloom balls to award. With 3 of 7
					// found, index is drawn from 0..3, and the loop below walks to that many
					// unfound slots. Once all 7 are found, a hit scores as an ordinary match.
					int index = fgMath.RangeRand(0, NB_BLOOMBALLS - _GetNbBloomBallsHit() - 1);

					// i ends on the chosen unfound slot. With slots 0, 1 and 4 found and index 2,
					// the walk passes slots 2 and 3 and stops at 5. The guard above ensures an
					// unfound slot exists, so the loop always breaks.
					int i = 0;
					for (; i < NB_BLOOMBALLS; ++i)
					{
						if (!_bloom_ball_found[i])
						{
							if (index == 0)
								break;
							index--;
						}
					}
					
					_bloom_ball_found[i] = true;
					// Sends a bloom line from the hit point to the slot's fixed HUD destination.
					GMGame.Get.VelocityGrid.AddBloomLine(pos, _bloom_ball_destination[i], i, (float)fgGame.Get.GameTime.ElapsedGameTime.TotalSeconds);
					GMGame.Get.Vibrate(fgGame.Get.DefaultPlayer, 0.2f, 0.6f, 0.7f);
					
					// The n-th match of a launch scores n times the base match points, with the
					// bloom points taking the place of the first share. The third plain match at
					// multiplier 2 scores PTS_MATCHING_COLLISION × 3 × 2.
					score = (Globals.PTS_MATCHING_COLLISION_BLOOM + Globals.PTS_MATCHING_COLLISION*(_cur_ball.MatchingCollisions-1)) * MultiplierValue;
					_cur_ball.MatchingBloomCollisions++;
				}
				else
				{
					score = Globals.PTS_MATCHING_COLLISION*_cur_ball.MatchingCollisions * MultiplierValue;
				}
				
				_cur_ball.Score += score;
				
				{
					// Screen bloom jumps to preset 2 for a bloom ball or preset 1 otherwise, then
					// returns to preset 0, with the listed times 0.1 and 0.5.
					var blooms = new List<velralix.BloomSettings>();
					var times = new List<float>();
					blooms.Add(velralix.BloomSettings.PresetSettings[(hitted.BloomBall ? 2 : 1)]);
					times.Add(0.1f);
					blooms.Add(velralix.BloomSettings.PresetSettings[0]);
					times.Add(0.5f);

					velralix.BloomComponent.Get.BloomSettingsInterpolator.Start(blooms,  times);
				}
			}
			
			return score;
		}

		private void _LaunchPointsAnim(Vector2 pos, int score, EBallColor bc)
		{
			// Builds a signed points text such as "+300" and queues it at the given position in
			// the given ball color.
			StringBuilder sb = new StringBuilder(16,16);
			sb.ConcatFormat("{0:0}{1:0}", (score >= 0 ? "+" : "-"), score);
			GMGame.Get.AnimTexts.Add(new AnimText(sb, pos, EAnimTextType.SMALL_POINTS, bc));
		}
		
		/// <summary>
		/// Counts the found slots. TargetHit uses the count both as a guard and to size the random
		/// pick.
		/// </summary>
		private int _GetNbBloomBallsHit()
		{
			int ret = 0;
			for (int i = 0; i < NB_BLOOMBALLS; i++)
			{
				if (_bloom_ball_found[i])
					ret++;
			}
			return ret;
		}

		public void ExtraPointsBonusCaught(Bonus b)
		{
			// A flat bonus that the multiplier does not scale.
			_LaunchPointsAnim(b.Position, Globals.BONUS_EXTRA_POINTS, EBallColor.RED);
			_cur_ball.Score += Globals.BONUS_EXTRA_POINTS;
		}
		
		public void ExtraTimeBonusCaught()
		{
			AddBonusTime(Globals.BONUS_EXTRA_TIME);
		}
		
		public void CheckForNiceShotsAndDrawAnimTexts(object o1, object o2, Vector2 contact_point, bool b_match, int base_score)
		{
			// Tracks trick shots through each ball's LastThingHit state, which this method both
			// reads and rewrites. It scores and labels each trick and raises the multiplier by one
			// step per trick and per extra.
			ENiceShots ns = ENiceShots.NONE;

			// Collisions that involve a bonus never count as trick shots. Balls of type
			// OT_OBJECT are then treated as scenery.
			if (o1 is Bonus || o2 is Bonus)
				return;
			
			Ball b1 = o1 is Ball ? (Ball)o1 : null;
			Ball b2 = o2 is Ball ? (Ball)o2 : null;
			
			if (b1 != null)
			if (b1.ObjectType == EObjectType.OT_OBJECT)
				b1 = null;
			if (b2 != null)
			if (b2.ObjectType == EObjectType.OT_OBJECT)
				b2 = null;
			
			// When a ball hits something that is not a scoring ball, a launched ball records
			// OBJECT, which lets its next matching hit count as a bounce hit.
			if (b1 == null)
			{
				if (b2 != null && b2.LaunchedBall)
					b2.LastThingHit = EHittableThings.OBJECT;
				return;
			}
			if (b2 == null)
			{
				if (b1 != null && b1.LaunchedBall)
					b1.LastThingHit = EHittableThings.OBJECT;
				return;
			}
			
			// The target is the first ball that is either a target or a ghost. A collision
			// involving neither ends here.
			Ball target = b1.IsATarget || b1.ObjectType == EObjectType.OT_GHOST ? b1 : (b2.IsATarget || b2.ObjectType == EObjectType.OT_GHOST ? b2 : null);
			
			if (target == null)
				return;
			
			// If both balls were launched, b2 is used.
			Ball last_launched_ball = null;
			if (b1.LaunchedBall)
				last_launched_ball = b1;
			if (b2.LaunchedBall)
				last_launched_ball = b2;
				
			// object_other is the first ordinary ball, and it may be the same ball as the target.
			Ball object_other = b1.ObjectType == EObjectType.OT_BALL ? b1 : (b2.ObjectType == EObjectType.OT_BALL ? b2 : null);
			
			target.LastThingHit = EHittableThings.JUST_HIT;
			
			int add_score = 0;
			int step_up = 0;
				
			// With no launched ball involved, a knocked ball that hits a match scores a cascading
			// hit if it was itself just hit, or a multiple hit if its last contact was a match. It
			// then records whether this contact matched.
			if (last_launched_ball == null)
			{
				if (object_other != null)
				{
					if (object_other.LastThingHit == EHittableThings.JUST_HIT)
					{
						if (b_match)
						{
							ns = ENiceShots.CASCADING_HIT;
							add_score = 200;
							step_up++;
						}
					}
					else if (object_other.LastThingHit == EHittableThings.TARGET_MATCH)
					{
						if (b_match)
						{
							ns = ENiceShots.MULTIPLE_HIT;
							add_score = 500;
							step_up++;
						}
					}
					object_other.LastThingHit = (b_match ? EHittableThings.TARGET_MATCH : EHittableThings.TARGET_NO_MATCH);
				}
			}
			else
			{
				// A launched ball's matching hit scores by its previous contact: 150 after an
				// object, 300 after a non-matching target, 500 after a match. On a non-match, a
				// ball that was just launched becomes TARGET_NO_MATCH, which sets up an indirect
				// hit, while any other ball becomes NOT_USEFUL.
				if (b_match)
				{
					if (last_launched_ball.LastThingHit == EHittableThings.OBJECT)
					{
						ns = ENiceShots.BOUNCE_HIT;
						add_score = 150;
						step_up++;
					}
					else if (last_launched_ball.LastThingHit == EHittableThings.TARGET_NO_MATCH)
					{
						ns = ENiceShots.INDIRECT_HIT;
						add_score = 300;
						step_up++;
					}
					else if (last_launched_ball.LastThingHit == EHittableThings.TARGET_MATCH)
					{
						ns = ENiceShots.MULTIPLE_HIT;
						add_score = 500;
						step_up++;
					}
					last_launched_ball.LastThingHit = EHittableThings.TARGET_MATCH;
				}
				else if (last_launched_ball.LastThingHit == EHittableThings.JUST_LAUNCHED)
				{
					last_launched_ball.LastThingHit = EHittableThings.TARGET_NO_MATCH;
				}
				else
				{
					last_launched_ball.LastThingHit = EHittableThings.NOT_USEFUL;
				}
			}

			Vector2 animpos = contact_point;
			const int mh = 20;
			
			if (ns != ENiceShots.NONE)
			{
				// The extras below apply only when a trick was found, and each one stacks its
				// label 20 px lower.
				EBallColor bc = target.BallColor;
				// The distance is compared squared: more than 250 px counts as extra long range
				// and more than 100 px as long range. A LastHitPos of zero means the object has no
				// previous hit yet, and a collision with no object-type ball has none.
				if (object_other != null && object_other.LastHitPos != Vector2.Zero)
				{
					float d = (object_other.LastHitPos - contact_point).LengthSquared();
					
					if (d > 62500f)
					{
						GMGame.Get.AnimTexts.Add(new AnimText(new StringBuilder(fgGame.Get.GetString("XLongRange")), animpos, EAnimTextType.NICE_SHOT, bc));
						add_score += 1000;
						step_up++;
						animpos.Y += mh;
					}
					else if (d > 10000f)
					{
						GMGame.Get.AnimTexts.Add(new AnimText(new StringBuilder(fgGame.Get.GetString("LongRange")), animpos, EAnimTextType.NICE_SHOT, bc));
						add_score += 250;
						step_up++;
						animpos.Y += mh;
					}
				}
				
				if (target.BloomBall)
				{
					GMGame.Get.AnimTexts.Add(new AnimText(new StringBuilder(fgGame.Get.GetString("HarmonyBall")), animpos, EAnimTextType.NICE_SHOT, bc));
					add_score += 500;
					step_up++;
					animpos.Y += mh;
				}
				
				// An indirect hit shows no label of its own, while the other tricks each get one.
				if (ns != ENiceShots.INDIRECT_HIT)
				{
					StringBuilder sb = null;
					switch (ns)
					{
						case ENiceShots.BOUNCE_HIT: sb = new StringBuilder(fgGame.Get.GetString("BounceHit")); break;
						case ENiceShots.CASCADING_HIT: sb = new StringBuilder(fgGame.Get.GetString("CascadingHit")); break;
						case ENiceShots.INDIRECT_HIT: sb = new StringBuilder(fgGame.Get.GetString("IndirectHit")); break;
						case ENiceShots.MULTIPLE_HIT: sb = new StringBuilder(fgGame.Get.GetString("MultipleHit")); break;
					}
					
					GMGame.Get.AnimTexts.Add(new AnimText(sb, animpos, EAnimTextType.NICE_SHOT, bc));
					animpos.Y += mh;
				}
			}
			
			// base_score is only shown here and is not added to the score.
			if (base_score != 0)
			{
				StringBuilder sb = new StringBuilder(16, 16);
				sb.ConcatFormat(fgGame.Get.GetString("Pts"), base_score);
				GMGame.Get.AnimTexts.Add(new AnimText(sb, animpos, EAnimTextType.PTSBONUS, EBallColor.RED));
				animpos.Y += mh;
			}
			
			// For example, a bounce hit (150) on a bloom target (+500) from 120 px away (+250)
			// gives 900 and three steps, so at multiplier 2 it adds 1800.
			if (add_score != 0)
			{
				add_score *= MultiplierValue;
				
				_cur_ball.Score += add_score;
				
				StringBuilder sb = new StringBuilder(16, 16);
				sb.ConcatFormat(fgGame.Get.GetString("BonusPts"), add_score);
				GMGame.Get.AnimTexts.Add(new AnimText(sb, animpos, EAnimTextType.PTSBONUS, EBallColor.RED));
				animpos.Y += mh;
			}
			
			// Steps are added after scoring, so this collision's points use the multiplier from
			// before it.
			AddToMultiplier(step_up);
			
			if (object_other != null)
			{
				// Stored after the range check, so the next check measures from this contact.
				object_other.LastHitPos = contact_point;
			}
		}
		
		public void AddToMultiplier(int add)
		{
			// Negative values are how PrepareNewLaunch takes progress away. The clamps below keep
			// the total within 0..16.
			_multiplier_steps += add;
			
			if (_multiplier_steps > 16)
				_multiplier_steps = 16;
			
			if (_multiplier_steps < 0)
				_multiplier_steps = 0;
		}
	}
}
