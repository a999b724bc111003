/*
 * Sends any ball that comes within 20 units of the source point to the destination, through
 * Ball.Teleport. Each Refresh moves the destination onto the curve position of the first empty
 * curve ball config, and advances the spin angle that Draw applies in opposite directions to the
 * two sprites.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using velralix;
using swg12Shared;

namespace telvavo
{
    public class Teleporter : ItemBase
    {
		const float DIST_TO_TELEPORT = 20.0f;
		/// <summary>
		/// The squared limit lets ManageBall compare squared lengths and take a square root only
		/// when a teleport actually happens.
		/// </summary>
		const float SQ_DIST_TO_TELEPORT = DIST_TO_TELEPORT * DIST_TO_TELEPORT;

		Vector2 _source;
		Vector2 _destination;
        float _angle = 0.0f;

		public Vector2 Destination
		{
			get { return _destination; }
		}

        public Teleporter(Vector2 source, Vector2 destination)
        {
			_source = source;
			_destination = destination;
		}
		public override ItemDef CreateItemDef()
		{
			return new ItemDef(EItemType.TELEPORTER, _source, _destination);
		}
		public override bool ManageBall(Ball ball)
		{
			return ManageBall(ball, false);
		}
		/// <summary>
		/// When b_only_returns_info is true, this only reports whether the ball is in range. For
		/// example, a ball 10 units away gives sq_dist 100, which is under 400, and a duration of
		/// 10 / 50 = 0.2.
		/// </summary>
		public bool ManageBall(Ball ball, bool b_only_returns_info)
		{
			// Balls that are already teleporting are not teleported again.
			if (ball.PosType == EPosType.PT_TELEPORTING) return false;
			
			float sq_dist = (_source - ball.Position).LengthSquared();

			if (sq_dist < SQ_DIST_TO_TELEPORT)
			{
				if (b_only_returns_info) return true;


				float dist = (float)Math.Sqrt(sq_dist);
				float duration = dist / 50.0f;


				ball.Teleport(this, duration);

				return true;
			}

            return false;
		}

		public override void Refresh(float t)
		{
            base.Refresh(t);

            List<BallConfig> bcs = GMGame.Get.Level.BallConfigs;
            // Only the first BallConfigCurve with no balls moves the destination; if none
            // qualifies, _destination keeps its last value.
            for (int i = 0; i < bcs.Count; ++i)
            {
                if (bcs[i] is BallConfigCurve)
                {
                    BallConfigCurve bcc = bcs[i] as BallConfigCurve;
                    if (bcc.Balls.Count == 0)
                    {
                        float angle = 0.0f;
                        _destination = bcc.ComputePositionAndAngle(bcc.CurrentCurvePos, ref angle);
                        break;
                    }
                }
            }
			
			// The shared flag is reset right after it is read, so the tenfold spin lasts only one
			// refresh, and only for the first teleporter that reads it.
			_angle += t * (GMGame.Get.Items.TeleporterMustGoFast ? 10.0f : 1.0f);
			GMGame.Get.Items.TeleporterMustGoFast = false;
		}

		public override void Draw(SpriteBatch sb)
		{

            Globals.Get.TeleporterSrc.DrawCenteredRotated(sb, _source, _angle, Color.White);
            Globals.Get.TeleporterDst.DrawCenteredRotated(sb, _destination, -_angle, Color.White);
		}

	}

}
