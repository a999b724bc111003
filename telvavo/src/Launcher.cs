/*
 * Runs the ball cannons and the receivers for a round. Launchers keeps a list of Launcher objects,
 * rebuilds it from an ELauncherSetup, and passes update, draw and ball removal on to each one.
 * Each Launcher holds a loaded ball and a waiting ball, turns pad, keyboard and mouse input into
 * an aim angle, and swaps or fires the loaded ball. Receivers builds one or two Receiver objects
 * across the play width and passes update and draw on to them, skipping update while paused.
 * ReceiverLight is a timed fade state machine drawn relative to its Receiver.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using velralix;
using Box2D.XNA;
using swg12Shared;

namespace telvavo
{
	/// <summary>
	/// Manager that owns every launcher. The launcher list is rebuilt from scratch whenever the
	/// layout changes.
	/// </summary>
	public class Launchers : fgManager
	{
		/// <summary>
		/// Shared by all launchers: Launcher.Draw reads it through GMGame.Get.Launchers, so
		/// LoadContent must have run before any launcher draws.
		/// </summary>
		public velralix.fgDrawSprite CanonSprite = null;

		public System.Collections.Generic.List<Launcher> LaunchersList { get { return _launchers; } }
		private System.Collections.Generic.List<Launcher> _launchers = new System.Collections.Generic.List<Launcher>();
	
		public Launchers() : base()
		{
		}

		public override void LoadContent()
		{
			base.LoadContent();
			CanonSprite = new velralix.fgDrawSprite(Globals.Get.SpritesTexture, new Rectangle(0, 300, 50, 76), new Vector2(15.5f, 40f));
			// Ends loading with the single-player TOP_CENTER layout, so the list has a launcher
			// before the first Update or PostDraw.
			this.SetSetup(ELauncherSetup.TOP_CENTER);
		}

		public override void Update(float delta_time)
		{
			// When ThreadUpdate1.Threaded is true, this Update does nothing, and launchers advance
			// only when ThreadableUpdate is called some other way.
			if (!ThreadUpdate1.Threaded)
			{
				ThreadableUpdate();
			}
		}

		public void ThreadableUpdate()
		{
			ProfInfo profile = fgProfile.Get.BeginProf("Launchers.U");
			foreach (Launcher l in _launchers)
			{
				// Uses the game clock's elapsed seconds instead of a passed delta, which is why
				// ThreadableUpdate takes no parameter.
				l.Update((float)fgGame.Get.GameTime.ElapsedGameTime.TotalSeconds);
			}
			profile.EndProf();
		}

		public override void Draw(float delta_time)
		{
			ProfInfo profile = fgProfile.Get.BeginProf("Launchers.D");
			foreach (Launcher l in _launchers)
			{
				l.Draw(delta_time);
			}
			profile.EndProf();
		}

		/// <summary>
		/// Compares by reference against each launcher's waiting ball, not its loaded one.
		/// </summary>
		public bool IsANextBall(Ball b)
		{
			foreach (Launcher l in _launchers)
			{
				if (l.GetNextBall() == b)
				{
					return true;
				}
			}
			return false;
		}

		public void SetSetup(ELauncherSetup setup)
		{
			// Clear previous setup.
			for (int i = 0; i < _launchers.Count; ++i)
			{
				_launchers[i].Term();
			}
			_launchers.Clear();

			// The first launcher always belongs to the default player. Only MULTI_2P_1 adds a
			// second launcher, and the pair then gets the MULTI_2P_1 and MULTI_2P_2 layouts. Any
			// other value, including MULTI_2P_2, yields one launcher in that layout.
			_launchers.Add(new Launcher(fgGame.Get.DefaultPlayer));
			if (setup == ELauncherSetup.MULTI_2P_1)
			{
				// Requires a second entry in PlayersList whose nullable PlayerIndex has a value,
				// because Value throws on an empty nullable.
				_launchers.Add(new Launcher(fgPlayers.PlayersList[1].PlayerIndex.Value));
				_launchers[0].SetSetup(ELauncherSetup.MULTI_2P_1);
				_launchers[1].SetSetup(ELauncherSetup.MULTI_2P_2);
			}
			else
			{
				_launchers[0].SetSetup(setup);
			}
		}

		public override void PostDraw(float delta_time)
		{
			if (LauncherMouseIndirection.generate)
			{
				// Only the first launcher's mouse helper is drawn.
				_launchers[0].LMI.Draw();
			}
		}

		/// <summary>
		/// Removes the loaded and waiting balls of every launcher but keeps the launchers and their
		/// layouts.
		/// </summary>
		public void DestroyBalls()
		{
			foreach (Launcher l in _launchers)
			{
				l.DestroyBalls();
			}
		}
	}

	/// <summary>
	/// One cannon: a layout, a clamped aim angle, a loaded ball (_cur_ball) kept on the cannon, a
	/// waiting ball (_next_ball) shown beside it, and a CurveGen trajectory preview.
	/// </summary>
	public class Launcher
	{
		/// <summary>
		/// Fixed data for one layout: cannon position, the two angle limits in radians, and the
		/// launch power passed to Ball.Launch.
		/// </summary>
		private class LauncherSetup
		{
			public float LEFT_ANGLE;
			public float RIGHT_ANGLE;
			public Vector2 LAUNCH_POS;
			public float LAUNCH_POWER;

			public LauncherSetup(Vector2 p, float lefta, float righta, float power)
			{
				LAUNCH_POS = p;
				LEFT_ANGLE = lefta;
				RIGHT_ANGLE = righta;
				LAUNCH_POWER = power;
			}
		}

		/// <summary>
		/// In two-player layouts each side draws colours only from its own list. The other layouts
		/// get null from ColorList, and that null is what is handed to the ball manager.
		/// </summary>
		public static EBallColor[] ColorListPlayer1
			= new EBallColor[] { EBallColor.BLUE, EBallColor.YELLOW };
		public static EBallColor[] ColorListPlayer2
			= new EBallColor[] { EBallColor.RED, EBallColor.GREEN };

		private const float CORNER_POWER = 750.0f;
		private const float CORNER_ANGLE_L = MathHelper.Pi;
		private const float CORNER_ANGLE_R = MathHelper.Pi;
		private const int shift_from_border = 30;
		private const float NORMAL_LAUNCHER_SPEED = 2.0f;
		private const float SLOW_LAUNCHER_SPEED = 0.6f;
		private LauncherSetup _cur_setup = null;
		/// <summary>
		/// One entry per ELauncherSetup, picked by casting the enum to an index. As an instance
		/// initializer it runs at each construction, reading TitleSafeArea and the GMGame borders
		/// at that moment. For example, MULTI_2P_1 with a width of 1280 and an X of 64 gives 1280 /
		/// 4 + 64 = 384.
		/// </summary>
		private LauncherSetup[] _setups = {
			// TOP_CENTER
			new LauncherSetup(new Vector2(fgGame.TitleSafeArea.Center.X, 115),
			110.0f * fgMath.DEG_TO_RAD,			// Left
			-110.0f * fgMath.DEG_TO_RAD,		// Right
			500.0f),
		
			// BOTTOM_LEFT
			new LauncherSetup(new Vector2(GMGame.Get.GetLeftBorder() + shift_from_border, 536),
			-CORNER_ANGLE_L,				// Left
			-97.0f * fgMath.DEG_TO_RAD,			// Right
			CORNER_POWER),
		
			// BOTTOM_RIGHT
			new LauncherSetup(new Vector2(GMGame.Get.GetRightBorder() - shift_from_border, 536),
			97.0f * fgMath.DEG_TO_RAD,			// Left
			180.0f * fgMath.DEG_TO_RAD,			// Right
			CORNER_POWER),

			// MIDDLE_LEFT
			new LauncherSetup(new Vector2(GMGame.Get.GetLeftBorder() + shift_from_border, 360),
			198.0f * fgMath.DEG_TO_RAD, 		// Left
			315.0f * fgMath.DEG_TO_RAD, 		// Right
			CORNER_POWER),

			// MIDDLE_RIGHT
			new LauncherSetup(new Vector2(GMGame.Get.GetRightBorder() - shift_from_border, 360),
			45.0f * fgMath.DEG_TO_RAD, 			// Left
			162.0f * fgMath.DEG_TO_RAD, 		// Right
			CORNER_POWER),
		
			// MULTI_2P_1
			new LauncherSetup(new Vector2(fgGame.TitleSafeArea.Width / 4 + fgGame.TitleSafeArea.X,
			115),
			97.0f * fgMath.DEG_TO_RAD,			// Left
			-97.0f * fgMath.DEG_TO_RAD,		// Right
			500.0f),

			// MULTI_2P_2
			new LauncherSetup(new Vector2(fgGame.TitleSafeArea.Width  * 3  /4 + fgGame.TitleSafeArea.X,
			115),
			97.0f * fgMath.DEG_TO_RAD,			// Left
			-97.0f * fgMath.DEG_TO_RAD,		// Right
			500.0f),
		};

		/// <summary>
		/// Both read _cur_setup, which stays null until SetSetup is called, so they throw before
		/// that.
		/// </summary>
		public float LaunchPower { get { return _cur_setup.LAUNCH_POWER; } }
		public float LauncherX { get { return _cur_setup.LAUNCH_POS.X; } }
		private float _angle = -0.6f;
		private Ball _cur_ball = null;
		private Ball _next_ball = null;

		private ELauncherSetup _setup;
		private PlayerIndex _player_index;
		public PlayerIndex PlayerIndex { get { return _player_index; } }
		public float Angle { get { return _angle; } }
		public ELauncherSetup ELauncherSetup { get { return _setup; } }

		public EBallColor[] ColorList
		{
			get
			{
				switch (_setup)
				{
					case ELauncherSetup.MULTI_2P_1:
						return ColorListPlayer1;
					case ELauncherSetup.MULTI_2P_2:
						return ColorListPlayer2;
					default:
						return null;
				}
			}
		}

		public Ball GetNextBall(){ return _next_ball; }
		public bool ComputeAndDrawCurve = true;
		public CurveGen CurveGen = new CurveGen();

		/// <summary>
		/// Counts down only while a ball is loaded, because the decrement sits inside the
		/// loaded-ball branch of Update.
		/// </summary>
		private float _disable_curve_gen_malus_time = 0.0f;
		public float TimeDisableCurveGen { get { return _disable_curve_gen_malus_time; } }

		private LauncherMouseIndirection _lmi = new LauncherMouseIndirection();
		public LauncherMouseIndirection LMI { get { return _lmi; } }

		public Launcher(PlayerIndex pi)
		{
			_player_index = pi;
		}

		public void SetSetup(ELauncherSetup setup)
		{
			_setup = setup;
			// The cast relies on ELauncherSetup values matching the order of _setups: TOP_CENTER,
			// BOTTOM_LEFT, BOTTOM_RIGHT, MIDDLE_LEFT, MIDDLE_RIGHT, MULTI_2P_1, MULTI_2P_2.
			_cur_setup = _setups[(int)setup];

			// Every new setup starts with the cannon aimed midway between its limits. Example:
			// TOP_CENTER gives (110° + -110°) / 2 = 0°.
			_angle = (_cur_setup.LEFT_ANGLE + _cur_setup.RIGHT_ANGLE) * 0.5f;

			_lmi.Load(_setup);
		}

		/// <summary>
		/// Per frame, in this order: build the curve from the angle left by the previous frame,
		/// read input, handle the loaded ball, park the waiting ball, then update the mouse helper.
		/// </summary>
		public void Update(float delta_time)
		{
			if (ComputeAndDrawCurve)
			{
				ProfInfo profile = fgProfile.Get.BeginProf("GenCurve");
				// While the malus time is positive, the preview length drops from
				// Globals.MAX_CURVE_LENGTH to 0.15.
				CurveGen.GeneratePhysCurve(this, _angle, _disable_curve_gen_malus_time> 0.0f? 0.15f:Globals.MAX_CURVE_LENGTH, true);
				profile.EndProf();
			}

			this._UpdateInput(delta_time);

			if (_cur_ball != null)
			{
				// Update color
				if (!GMGame.Get.Balls.IsColorAvailable(_cur_ball.BallColor))
				{
					// Recolours the loaded ball from this side's list when its colour is no longer
					// available.
					_cur_ball.ChangeColor(GMGame.Get.Balls.GetRandomAvailableColor(ColorList));
				}
				if (_disable_curve_gen_malus_time > 0.0f)
				{
					_disable_curve_gen_malus_time -= delta_time;
				}
				if (_cur_ball.PosType != EPosType.PT_ONLAUNCHER) // ball left the launcher it's over !
				{
					// HasBall now returns false until PrepareNewLaunch loads the waiting ball.
					_cur_ball = null;
				}
				else
				{
					// Switch the balls
					if (((fgInput.Get.IsKeyPressed(Keys.Space) || fgInput.Get.IsMouseButtonPressed(fgInput.EMouseButton.RightButton))
						&& _player_index == PlayerIndex.One)
						|| ((fgInput.Get.IsKeyPressed(Keys.RightControl) && _player_index == PlayerIndex.Two)
						|| fgInput.Get.IsButtonPressed(_player_index, Buttons.X)
						|| fgInput.Get.IsButtonPressed(_player_index, Buttons.Y)))
					{
						// A swap needs a waiting ball. Player One swaps with Space or the right
						// mouse button, player Two with right Control, and any player with pad X
						// or Y.
						if (_next_ball != null)
						{
							Game1.Get.PlaySound("snd/launcher_newball");
							Ball b = _next_ball;
							_next_ball = _cur_ball;
							_cur_ball = b;
						}
					}
			
					// The loaded ball is snapped to the cannon every frame, so it follows the aim
					// until fired.
					this.ComputeLaunchPosition(_cur_ball, _angle);

					// Pad A fires for any player, plus the left mouse button for player One or
					// Enter for the others. Firing is ignored while the game is paused.
					bool launch = fgInput.Get.IsButtonPressed(_player_index, Buttons.A);
					if (_player_index == PlayerIndex.One)
					{
						launch |= fgInput.Get.IsMouseButtonPressed(fgInput.EMouseButton.LeftButton);
					}
					else
					{
						launch |= fgInput.Get.IsKeyPressed(Keys.Enter);
					}
					if (launch && !fgGame.Get.IsPaused())
					{
						GMGame.Get.Vibrate(_player_index, 0.15f, 0.4f, 0.7f);
						// Fires along the aim angle plus HALF_PI with the layout's power. For
						// example, TOP_CENTER's starting angle of 0 launches at HALF_PI with power
						// 500.
						_cur_ball.Launch(_cur_ball.Position,
							_angle + fgMath.HALF_PI,
							_cur_setup.LAUNCH_POWER);
						Game1.Get.PlaySound("snd/launcher");
						GMGame.Get.Score.BallLaunchedFromLauncher(_cur_ball, this);
						_cur_ball = null;
					} // end launch
				}

			} // end has ball

			if (_next_ball != null)
			{
				// Places the waiting ball 25 units from LAUNCH_POS, at a fixed angular offset from
				// the aim, so it turns with the cannon.
				Vector2 ball_offset_from_pad = fgMath.GenerateRotationVector(_angle - 0.5969026f);
				_next_ball.Position = _cur_setup.LAUNCH_POS + ball_offset_from_pad * 25f;
				_next_ball.Rotation = _angle;
			}

			if (LauncherMouseIndirection.generate && _player_index == PlayerIndex.One)
			{
				// Runs only for player One and only when LauncherMouseIndirection.generate is set.
				_lmi.Update(delta_time);
			}
		}

		/// <summary>
		/// Overwrites the ball's position and rotation. The ball must not be null.
		/// </summary>
		public void ComputeLaunchPosition(Ball b, float angle)
		{
			b.Position = _cur_setup.LAUNCH_POS;
			b.Rotation = angle;
		}

		private void _UpdateInput(float delta_time)
		{
			GamePadState gps = fgInput.Get.GetPadState(_player_index);
			// Stick X axes add up at 2 rad/s at full tilt, and the D-pad adds 0.6 rad/s. Vertical
			// axes go into add_angle2, which only side layouts use.
			float add_angle = (gps.ThumbSticks.Left.X * NORMAL_LAUNCHER_SPEED + gps.ThumbSticks.Right.X * NORMAL_LAUNCHER_SPEED);
			add_angle += (gps.DPad.Left == ButtonState.Pressed? -1.0f :
				(gps.DPad.Right == ButtonState.Pressed? 1.0f:0.0f)) * SLOW_LAUNCHER_SPEED;

			float add_angle2 = (gps.ThumbSticks.Left.Y * NORMAL_LAUNCHER_SPEED + gps.ThumbSticks.Right.Y * NORMAL_LAUNCHER_SPEED);
			add_angle2 += (gps.DPad.Up == ButtonState.Pressed? -1.0f :
				(gps.DPad.Down == ButtonState.Pressed? 1.0f : 0.0f)) * SLOW_LAUNCHER_SPEED;

			// The arrow keys are read for every launcher, whatever its player index.
			add_angle += (fgInput.Get.IsKeyDown(Keys.Left) ? -1.0f :
				(fgInput.Get.IsKeyDown(Keys.Right) ? 1.0f : 0.0f)) * NORMAL_LAUNCHER_SPEED;

			// Add angle triggers.
			if (_setup == ELauncherSetup.MIDDLE_LEFT ||
				_setup == ELauncherSetup.BOTTOM_LEFT)
			{
				// On side layouts, vertical input also turns the cannon: it is subtracted on the
				// left side and added on the right side. TOP_CENTER and the two-player layouts
				// ignore it.
				add_angle -= add_angle2;
			}
			if (_setup == ELauncherSetup.MIDDLE_RIGHT ||
				_setup == ELauncherSetup.BOTTOM_RIGHT)
			{
				add_angle += add_angle2;
			}

			// Turns the rate into a per-frame step. For example, a full stick gives 2.0 × 0.016 =
			// 0.032 rad in a 16 ms frame.
			add_angle *= delta_time;
			// Setups whose left limit is greater than their right limit have the input negated, so
			// "left" input always moves toward LEFT_ANGLE. Example: in TOP_CENTER, left is 110° and
			// right is -110°, so this flips the sign.
			if (_cur_setup.LEFT_ANGLE > _cur_setup.RIGHT_ANGLE) add_angle *= -1.0f;

			_angle += add_angle;

			if (_player_index == PlayerIndex.One)
			{
				// For player One, the angle is replaced by the value the mouse helper computes
				// from the cursor, instead of the sum built above.
				_angle = _lmi.FindAngleFromWishedDestination(fgInput.Get.GetMousePos());
			}
			// The layout limits are applied last, after all input sources.
			_angle = fgMath.SetInBetween(_angle, _cur_setup.LEFT_ANGLE, _cur_setup.RIGHT_ANGLE);
		}

		public void Draw(float delta_time)
		{
			if (ComputeAndDrawCurve)
			{
				ProfInfo profile = fgProfile.Get.BeginProf("DrawCurve");
				// The curve is drawn only while a ball is loaded, tinted by that ball's colour;
				// any unlisted colour stays white.
				if (_cur_ball != null)
				{
					Color col = Color.White;
					switch (_cur_ball.BallColor)
					{
						case EBallColor.BLUE:
							col = new Color(40, 40, 180);
							break;
						case EBallColor.RED:
							col = Color.DarkRed;
							break;
						case EBallColor.YELLOW:
							col = Color.DarkGoldenrod;
							break;
						case EBallColor.GREEN:
							col = Color.DarkGreen;
							break;
					}

					CurveGen.Draw(col);
				}
				profile.EndProf();
			}
			
			// Opens and closes its own SpriteBatch with the resolution transform. XNA throws if
			// Begin is called while a batch is already open, so this must run outside any other
			// Begin/End pair.
			fgGame.Get.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
				                         SamplerState.LinearClamp, DepthStencilState.None,
				                         RasterizerState.CullCounterClockwise, null, Resolution.GetTransformationMatrix());

			GMGame.Get.Launchers.CanonSprite.DrawCenteredRotated(fgGame.Get.SpriteBatch,
			                                                     _cur_setup.LAUNCH_POS, _angle, Color.White);

			fgGame.Get.SpriteBatch.End();
		}

		public void MalusDisableCurveGen()
		{
			// Resets the timer to the full duration instead of adding to what remains.
			_disable_curve_gen_malus_time = Globals.BONUS_CURVEGEN_DISABLE_TIME;
		}

		/// <summary>
		/// Moves the waiting ball onto the cannon and creates a new waiting ball. On a fresh
		/// launcher, the first pass only creates a waiting ball, so the loop runs again and both
		/// slots end up filled. The loop stops early if GetNewBall returns null.
		/// </summary>
		public void PrepareNewLaunch()
		{
			do
			{
				_cur_ball = _next_ball;
				// Passing the current colour asks for a different colour for the next ball.
				// COL_INVALID is passed when there is no current ball.
				EBallColor new_col = GMGame.Get.Balls.GetRandomAvailableColor(_cur_ball != null ? _cur_ball.BallColor : EBallColor.COL_INVALID, ColorList);
				_next_ball = GMGame.Get.Balls.GetNewBall(EBallShape.BIG_CIRCLE_A, EPosType.PT_ONLAUNCHER, new_col);
				if (_next_ball != null)
				{
					_next_ball.SetObjectType(EObjectType.OT_BALL);
					_next_ball.SetOnLauncher(this);
					// Waiting and loaded balls use the NO_COL collision group.
					_next_ball.Dyna.SetFilter(GMGame.Get.GetCollisionGroup(CollisionGroup.NO_COL));
				}
			} while (_cur_ball == null && _next_ball != null); // This second loop allows to have a chain without the first ball not launched (for example if the first ball is bounced away from the launchers.
			// The sound plays once per call, even when no ball was created.
			Game1.Get.PlaySound("snd/launcher_newball");
		}

		public bool HasBall()
		{
			return _cur_ball != null;
		}

		public void Term()
		{
			this.DestroyBalls();
		}

		/// <summary>
		/// Each reference is cleared after removal, so a second call does nothing more.
		/// </summary>
		public void DestroyBalls()
		{
			if (_cur_ball != null)
			{
				GMGame.Get.Balls.RemoveBall(_cur_ball);
				_cur_ball = null;
			}
			if (_next_ball != null)
			{
				GMGame.Get.Balls.RemoveBall(_next_ball);
				_next_ball = null;
			}
		}
	}

	/// <summary>
	/// Owns one receiver per player and rebuilds them for each game.
	/// </summary>
	public class Receivers : fgManager
	{
		public System.Collections.Generic.List<Receiver> ReceiversList { get { return _receivers; } }
		private System.Collections.Generic.List<Receiver> _receivers = new System.Collections.Generic.List<Receiver>(2);
	
		public Receivers() : base()
		{
		}

		public void PrepareForGame()
		{
			this._ClearReceivers();
			// In single play the receiver spans the left border to the right border. In
			// multiplayer the first receiver ends at the screen centre X, and a second one covers
			// the centre X to the right border.
			_receivers.Add(new Receiver( fgGame.Get.DefaultPlayer, GMGame.Get.GetLeftBorder(), !fgPlayers.IsMultiplayer ? GMGame.Get.GetRightBorder() : fgGame.ScreenSize.Center.X));
			if (fgPlayers.IsMultiplayer)
			{
				_receivers.Add(new Receiver(fgPlayers.PlayersList[1].PlayerIndex.Value, fgGame.ScreenSize.Center.X, GMGame.Get.GetRightBorder()));
			}
		}

		/// <summary>
		/// Terminates every receiver on unload, not only at the next PrepareForGame.
		/// </summary>
		public override void UnloadContent()
		{
			base.UnloadContent();
			_ClearReceivers();
		}

		private void _ClearReceivers()
		{
			for (int i = 0; i < _receivers.Count; ++i)
			{
				_receivers[i].Term();
			}
			_receivers.Clear();
		}

		public override void Update(float delta_time)
		{
			// Receivers stop updating while paused, but Draw still runs.
			if (fgGame.Get.IsPaused())
				return;

			for (int i = 0; i < _receivers.Count; ++i)
			{
				_receivers[i].Update(delta_time);
			}
		}

		public override void Draw(float delta_time)
		{
			base.Draw(delta_time);
			for (int i = 0; i < _receivers.Count; ++i)
			{
				_receivers[i].Draw(delta_time);
			}
		}

		/// <summary>
		/// Compares by reference against each receiver's TopFixture.
		/// </summary>
		public bool IsATopFixture(Fixture d)
		{
			for (int i = 0; i < _receivers.Count; ++i)
			{
				if (_receivers[i].TopFixture == d)
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Light cycle: Off, then SwitchOn fading in over 0.2 s, then On held for 0.4 s, then SwitchOff
	/// fading out over 0.2 s, then back to Off.
	/// </summary>
	public class ReceiverLight
	{
		const float SWITCH_ON_TIME = 0.2f;
		const float SWITCH_OFF_TIME = 0.2f;
		const float ON_TIME = 0.4f;

		public enum ERLS
		{
			SwitchOn, On,
			SwitchOff, Off
		}

		private float _time_in_state = 0.0f;
		private Vector2 _rel_center_pos;
		private fgDrawSprite _light_sprite;
		private Vector2 _col_normal;
		private ERLS _state = ERLS.Off;
		private Receiver _receiver;

		public ReceiverLight(Receiver r, Vector2 rel_center_pos, Vector2 col_normal, fgDrawSprite sprite)
		{
			_rel_center_pos = rel_center_pos;
			_col_normal = col_normal;
			_light_sprite = sprite;
			_receiver = r;
		}

		public void Update(float delta_time)
		{
			// Time accumulates in every state, including Off. Each transition resets it.
			_time_in_state += delta_time;
			switch (_state)
			{
				case ERLS.SwitchOn:
					if (_time_in_state > SWITCH_ON_TIME)
					{
						_state = ERLS.On;
						_time_in_state = 0.0f;
					}
					break;
				case ERLS.SwitchOff:
					if (_time_in_state > SWITCH_OFF_TIME)
					{
						_state = ERLS.Off;
						_time_in_state = 0.0f;
					}
					break;
				case ERLS.On:
					if (_time_in_state > ON_TIME)
					{
						this.Off();
						_time_in_state = 0.0f;
					}
					break;
				default:
					break;
			}
		}

		public void Draw(SpriteBatch sb)
		{
			float alpha = 0.0f;
			switch (_state)
			{
				case ERLS.On:
					alpha = 1.0f;
					break;
				case ERLS.SwitchOn:
					// Alpha rises from 0 toward 1 across SWITCH_ON_TIME. SwitchOff runs the same
					// range in reverse.
					alpha = fgMath.Lerp(_time_in_state, 0.0f, SWITCH_ON_TIME, 0.0f, 1.0f);
					break;
				case ERLS.SwitchOff:
					alpha = fgMath.Lerp(_time_in_state, 0.0f, SWITCH_OFF_TIME, 1.0f, 0.0f);
					break;
				case ERLS.Off:
					return;
				default: break;
			}
			Vector2 draw_light_center_pos = _rel_center_pos;
			int base_sprite_width = 80;
			// Pushes the light outward as the receiver grows. For example, a RealScale of 1.5
			// gives (int)(80 × 0.5) = 40, so a light at positive X moves 40 to the right and one
			// at negative X moves 40 to the left.
			int add_width = (int)(base_sprite_width * (_receiver.RealScale - 1.0f));
			if (draw_light_center_pos.X > 0.0f)
			{
				draw_light_center_pos.X += add_width;
			}
			else
			{
				draw_light_center_pos.X -= add_width;
			}
			draw_light_center_pos += _receiver.Position;
			_light_sprite.DrawCenteredRotated(sb, draw_light_center_pos, 0.0f, new Color(255.0f, 255.0f, 255.0f, alpha));
		}

		/// <summary>
		/// From Off or SwitchOff, restarts the fade-in from zero. When already On, it only
		/// refreshes the hold time. During SwitchOn it leaves the fade running.
		/// </summary>
		public void On()
		{
			if (_state != ERLS.On && _state != ERLS.SwitchOn)
			{
				_state = ERLS.SwitchOn;
				_time_in_state = 0.0f;
			}
			else if (_state == ERLS.On)
			{
				_time_in_state = 0.0f;
			}
		}

		/// <summary>
		/// Starts the fade-out only from On or SwitchOn, so repeated calls do not restart it.
		/// </summary>
		public void Off()
		{
			if (_state != ERLS.Off && _state != ERLS.SwitchOff)
			{
				_state = ERLS.SwitchOff;
				_time_in_state = 0.0f;
			}
		}
	}
}
