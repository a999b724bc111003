/*
 * Moves one or more balls along a chain of splines at a constant speed. The constructor builds the
 * splines from an EditedCurveDef, sums their lengths, spreads the balls evenly over that total and
 * calls Refresh once to place them. Each later Refresh advances one shared curve position and maps
 * each ball's offset from it through ComputePositionAndAngle, which walks the spline list to find
 * the segment holding that distance. Balls come from the GMGame ball manager, and Term hands them
 * back to it.
 */
using System.Collections.Generic;
using velralix;
using Microsoft.Xna.Framework;
using swg12Shared;

namespace telvavo
{
    public abstract class BallConfig
    {
        public abstract void Refresh(float delta_time);
        public abstract void Term();
    }

    public class BallConfigCurve : BallConfig
    {
        #region members
        List<Ball> _balls = new List<Ball>();
        float _cur_curve_pos;

        public float TimeForOneLap;
        public float DynaRot;
        public float TotalSplineLength;
        public float SpaceBetweenBalls;
        public bool Smooth;
        public EditedCurveDef EditedCurveDef;

        List<Spline> _splines = new List<Spline>();
        float _speed;

        public float CurrentCurvePos { get { return _cur_curve_pos; } }
        public float Speed { get { return _speed; } }
        public List<Spline> Splines { get { return _splines; } set { _splines = value; } }
        public List<Ball> Balls { get { return _balls; } }
        #endregion

        #region methods
        public BallConfigCurve(EditedCurveDef ec)
        {
            EditedCurveDef = ec;

            TimeForOneLap = ec.TimeForOneLap;
            DynaRot = ec.Rotation;
            Smooth = ec.Smooth;
            if(Smooth && ec.SpaceBetweenBalls > 0.0f)
                Smooth = false;

            TotalSplineLength = 0.0f;

            for(int i = 0; i < ec.Splines.Count; ++i)
            {
                Spline s = new Spline(ec.Splines[i], ec.Sharpness, ec.Loop);
                Splines.Add(s);
                TotalSplineLength += s.TotalLength;
            }

            // InitialTimeRatio is a fraction of the whole path; for example 0.25 over a total
            // length of 400 starts at distance 100.
            _cur_curve_pos = ec.InitialTimeRatio * TotalSplineLength;

            SpaceBetweenBalls = ec.SpaceBetweenBalls;

            // Zero spacing means a single ball; otherwise as many balls as fit, and the spacing is
            // then widened so they close the loop evenly, e.g. length 1000 and spacing 300 give 3
            // balls 333.33 apart.
            int nb_balls = 1;
            if(SpaceBetweenBalls != 0.0f)
            {
                nb_balls = (int)(TotalSplineLength / SpaceBetweenBalls);
                SpaceBetweenBalls = TotalSplineLength / nb_balls;
            }

            for(int i = 0; i < nb_balls; ++i)
            {
                Ball b = null;
                // A lone ball may reuse an existing ball from the manager's list by id; any other
                // case creates a new curve-positioned ball.
                if(SpaceBetweenBalls == 0.0f && ec.BallId != -1)
                {
                    b = GMGame.Get.Balls.BallsList[ec.BallId];
                }
                else
                {
                    b = GMGame.Get.Balls.GetNewBall(ec.Shape, EPosType.PT_CURVE);
                }

                _balls.Insert(0, b);
            }

            // Speed is in length units per second, so one lap takes TimeForOneLap seconds; a zero
            // lap time keeps the balls still.
            _speed = TimeForOneLap == 0.0f ? 0.0f : TotalSplineLength / TimeForOneLap;
            // A zero delta passes Refresh's early exit, so even motionless balls get their
            // starting position and angle here.
            Refresh(0.0f);
        }

        public override void Refresh(float delta_time)
        {
            if(_speed == 0.0f && delta_time != 0.0f)
                return;

            _cur_curve_pos += delta_time * _speed;
            if(_cur_curve_pos > TotalSplineLength)
                _cur_curve_pos -= TotalSplineLength;

            if(_cur_curve_pos < 0.0f)
                _cur_curve_pos += TotalSplineLength;

            for(int i = 0; i < _balls.Count; ++i)
            {
                if(_balls[i] != null)
                {
                    if(_balls[i].PosType == EPosType.PT_CURVE)
                    {
                        // Ball i sits i spacings ahead of the shared position; values past the
                        // total length are wrapped by ComputePositionAndAngle.
                        float ball_curve_pos = _cur_curve_pos + i * SpaceBetweenBalls;

                        float ang = 0.0f;
                        Vector2 pos = ComputePositionAndAngle(ball_curve_pos, ref ang);
                        _balls[i].Position = pos;
                        _balls[i].Rotation = ang + DynaRot;
                    }
                    else
                    {
                        // A ball whose position type has left the curve is released from this
                        // configuration, left alone on later frames and skipped by Term.
                        _balls[i] = null;
                    }
                }
            }
        }

        public Vector2 ComputePositionAndAngle(float t, ref float a)
        {
            // Smooth remaps each half of the path onto itself through fgMath.LerpSine, keeping 0,
            // the midpoint and the end fixed; the constructor clears it whenever the spacing is
            // positive.
            if(Smooth)
            {
                if(t <= TotalSplineLength / 2.0f)
                {
                    t = fgMath.LerpSine(t, 0.0f, TotalSplineLength / 2.0f,
                        0.0f, TotalSplineLength / 2.0f);
                }
                else
                {
                    t = fgMath.LerpSine(t, TotalSplineLength / 2.0f, TotalSplineLength,
                        TotalSplineLength / 2.0f, TotalSplineLength);
                }
            }

            Spline found_spline = null;
            int spline_idx = 0;

            if(_splines.Count >= 1)
            {
                // Subtracts spline lengths in order, cycling back to the first, until the rest
                // fits; with lengths 100 and 200, t = 350 becomes 250, then 50 on the first
                // spline.
                while(found_spline == null)
                {
                    if(t > _splines[spline_idx].TotalLength)
                    {
                        t -= _splines[spline_idx].TotalLength;
                    }
                    else
                        found_spline = _splines[spline_idx];

                    spline_idx = (spline_idx + 1) % _splines.Count;
                }
            }
            else
            {
                found_spline = _splines[0];
            }

            return found_spline.ComputePositionAndAngleFromPosOnSpline(t, ref a);
        }

        public override void Term()
        {
            foreach(Ball ball in _balls)
            {
                if(ball != null)
                    GMGame.Get.Balls.RemoveBall(ball);
            }
            _balls.Clear();

            _splines.Clear();
        }
    }
    #endregion
}
