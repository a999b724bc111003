/*
 * Builds a level from a LevelDef into GMGame's shared Balls, Joints, Items and Launchers. Balls
 * are first all created and then configured, so container and joint indices point at existing
 * balls. Next come colour passes, a multiplayer colour rebalance, curve-based ball configs,
 * joints, items, gravity and time, and the launcher setup. Refresh advances the ball configs each
 * frame, and Term clears the shared collections again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using swg12Shared;
using velralix;


namespace telvavo
{
	public class Level
	{
		List<BallConfig> _ball_configs		= new List<BallConfig>();
		public EGravity	EGravity			= EGravity.DOWN;
		public float	InitialTime;

		public List<BallConfig> BallConfigs
		{ get { return _ball_configs; } set { _ball_configs = value; } }
	
		/// <summary>
		/// DOWN returns BallGravity and UP its negation; NONE yields no gravity at all.
		/// </summary>
		public Vector2 Gravity
		{ get { switch (EGravity) { case EGravity.DOWN: return GMGame.Get.BallGravity; case EGravity.UP: return -GMGame.Get.BallGravity; default: return Vector2.Zero; } } }

		public Level(LevelDef def)
		{
			Balls balls = GMGame.Get.Balls;
			Joints joints = GMGame.Get.Joints;
			Items items = GMGame.Get.Items;
			// With a null def nothing is built and the level keeps its defaults.
			if (def == null) return;
			
			int i;
			// All balls are created first, so that balls.GetBall(i) in the next loop and the
			// container and joint indices refer to existing balls.
			for (i = 0; i < def.BallDefs.Count; ++i)
			{
				BallDef ball_def = def.BallDefs[i];
				balls.GetNewBall(ball_def.Shape, ball_def.PosType, ball_def.BallColor);
			}

			for (i = 0; i < def.BallDefs.Count; ++i)
			{
				Ball ball		= balls.GetBall(i);
				BallDef ball_def = def.BallDefs[i];

				ball.ForcedColor = ball_def.ForcedColor;
				if (!ball.ForcedColor) ball.RandomizeColor();
				else ball.ChangeColor(ball_def.BallColor);
				ball.SetUpSpriteAndDyna();
				// LVL positions are stored absolute; XML ones are stored relative and get
				// GLOBAL_SHIFT added.
				if (def.Version == LevelDef.EVersion.LVL) ball.Position = ball_def.Position;
				else ball.Position		= ball_def.Position + Globals.GLOBAL_SHIFT;
				ball.Rotation			= ball_def.Angle;
				ball.SetBloomBall(ball_def.BloomBall);
				ball.SetObjectType(ball_def.ObjType);
				ball.TargetType			= ball_def.TargetType;
				ball.SetGameDynaType(ball_def.GameDynaType, ball_def.MotorSpeed);
				ball.SetScale(ball_def.Scale);

				
				if (ball_def.ContainerBallId != -1)
				{
					ball.Container = balls.BallsList[ball_def.ContainerBallId];
				}
			}

			// Contained balls take their container's colour in a separate pass, after every ball
			// has received its own colour.
			for (i = 0; i < balls.BallsList.Count; ++i)
			{
				if (balls.BallsList[i].Container != null) balls.BallsList[i].ChangeColor(balls.BallsList[i].Container.BallColor);
			}

			// In multiplayer, colours of non-forced target balls are rebalanced. Colours matching
			// either launcher's first colour get cur_player balls; the others get
			// the_other_player. For example, with 8 targets, half_balls is 4, and cur_player = 1
			// leaves 3.
			if (fgPlayers.IsMultiplayer)
			{
				int nb_balls = 0;
				for (int i2 = 0; i2 < balls.BallsList.Count; ++i2)
				{
					Ball b = balls.BallsList[i2];
					if (b.IsATarget && !b.ForcedColor) nb_balls++;
				}
				
				if (nb_balls != 0)
				{
					int half_balls = nb_balls / 2;
					int cur_player = fgMath.RangeRand(1, half_balls-1);
					int the_other_player = half_balls - cur_player;
					List<Ball> balls_list = new List<Ball>();
					List<EBallColor> colors_list = new List<EBallColor>();
					for (int j = (int)EBallColor._FIRST_COLOR; j <= (int)EBallColor._LAST_COLOR; ++j)
					{
						List<Ball> l = new List<Ball>();
						for (int k = 0; k < balls.BallsList.Count; ++k)
						{
							Ball b = balls.BallsList[k];
							if (b.IsATarget && (int)b.BallColor == j && !b.ForcedColor) l.Add(b);
						}
						int for_this_player = 0;
						if ((int)(Launcher.ColorListPlayer1[0]) == j || (int)(Launcher.ColorListPlayer2[0]) == j) for_this_player = cur_player;
						else for_this_player = the_other_player;
						
						// A colour with too many balls queues its surplus (the first ones after a
						// shuffle) for recolouring: 5 balls against a target of 3 queues 2. A
						// colour with too few queues its colour once per missing ball.
						if (l.Count > for_this_player)
						{
							l = fgGenerics.ShuffleList(l);
							int di = l.Count - for_this_player;
							for (int k = 0; k < di; ++k)
							{
								balls_list.Add(l[k]);
							}
						}
						else if (l.Count < for_this_player)
						{
							for (int k = 0; k < (for_this_player - l.Count); ++k)
							{
								colors_list.Add((EBallColor)j);
							}
						}
					}

					// Pairs queued balls with queued colors by index. With an odd number of targets
					// one ball more than colors is queued, and it keeps its color.
					for (int i2 = 0; i2 < balls_list.Count && i2 < colors_list.Count; ++i2)
					{
						balls_list[i2].ChangeColor(colors_list[i2]);
					}
				}
			}

			InitBallConfigs(def.Curves);

			foreach (JointDef jd in def.JointDefs)
			{
				// A ball index of -1 gives a null body for that end of the joint.
				joints.CreateJointDistance(jd.Ball1 == -1 ? null : balls.GetBall(jd.Ball1).Dyna, jd.Ball2 == -1 ? null : balls.GetBall(jd.Ball2).Dyna, jd.Local1, jd.Local2);
			}

			foreach (ItemDef itemdef in def.ItemDefs)
			{
				ItemBase item = null;
				switch (itemdef.Type)
				{
					case EItemType.TELEPORTER:
						item = new Teleporter(itemdef.V1, itemdef.V2);
					break;
					case EItemType.BLACK_HOLE:
						item = new BlackHole(itemdef.V1);
					break;
					case EItemType.WIND:
						item = new Wind(itemdef.V1, itemdef.V2);
					break;
				}

				// For an item type with no case above, item is still null when it is added.
				items.AddItem(item);
			}

			EGravity		= def.EGravity;
			InitialTime		= def.InitialTime;

			GMGame.Get.Launchers.SetSetup(def.LauncherSetup);
		}

		/// <summary>
		/// Matching is by reference to the EditedCurveDef; the result is null when no curve config
		/// uses it.
		/// </summary>
		public BallConfigCurve FindBallConfigFromEditedCurveDef(EditedCurveDef ecd)
		{
			foreach (BallConfig bc in _ball_configs)
			{
				if (bc is BallConfigCurve)
				{
					BallConfigCurve bcc = bc as BallConfigCurve;
					if (bcc.EditedCurveDef == ecd) return bcc;
				}
			}

			return null;
		}

		public void InitBallConfigs(List<EditedCurveDef> ecd)
		{
			// Existing configs are terminated and removed before the new ones are added, so
			// repeated calls do not pile them up.
			_TermBallConfigs();
			for (int i = 0; i < ecd.Count; ++i)
			{
				_ball_configs.Add(new BallConfigCurve(ecd[i]));
			}
		}

		public void Refresh(float delta_time)
		{
			ProfInfo profile = fgProfile.Get.BeginProf("Level.Refresh");

			for (int i = 0; i < _ball_configs.Count; ++i)
			{
				_ball_configs[i].Refresh(delta_time);
			}
			profile.EndProf();
		}

		public void Term()
		{
			GMGame.Get.Joints.Clear();
			GMGame.Get.Launchers.DestroyBalls();
			_TermBallConfigs();
			GMGame.Get.Items.Clear();
			GMGame.Get.Balls.Clear();
			GMGame.Get.Bonuses.Term();
		}

		private void _TermBallConfigs()
		{
			foreach (BallConfig bc in _ball_configs)
				bc.Term();
			_ball_configs.Clear();
		}
	}
}
