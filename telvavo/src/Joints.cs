/*
 * Keeps every distance and revolute joint created through it in two lists, so they can later be
 * drawn, hit-tested, saved and released. Each Create method adds a wrapper to its list before
 * initializing it. Each DeleteJoint path takes the wrapper out of its list and then calls Term on
 * it. Distance joints are also turned into round lines in pixel space by Draw, tested against the
 * mouse by GetOveredJoint and written out by SaveToLevelDef. Revolute joints are held only so that
 * Clear and DeleteJoint can release them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using velralix;
using Box2D.XNA;
using swg12Shared;
using Microsoft.Xna.Framework.Input;

namespace telvavo
{
    public class Joints : fgManager
    {
        List<fgPhysJoint> _rev_joints = new List<fgPhysJoint>();
        List<fgPhysJoint> _dist_joints = new List<fgPhysJoint>();

        public fgPhysJoint CreateJointDistance(fgPhysDyna pd1, fgPhysDyna pd2)
        {
            return CreateJointDistance(pd1, pd2, new Vector2(0.0f, 0.0f), new Vector2(0.0f, 0.0f));
        }

        /// <summary>
        /// Anchors are given in the bodies' local space. The two-argument overload passes zero,
        /// which puts each anchor at its body's origin.
        /// </summary>
        public fgPhysJoint CreateJointDistance(fgPhysDyna pd1, fgPhysDyna pd2, Vector2 local1, Vector2 local2)
        {
            fgPhysJoint pj = new fgPhysJoint();
            // Being in _dist_joints is what makes this joint visible to Draw, GetOveredJoint,
            // SaveToLevelDef and Clear.
            this._dist_joints.Add(pj);
            pj.InitDistance(pd1, pd2, local1, local2);
            return pj;
        }

        /// <summary>
        /// Rebuilds a distance joint in place with new local anchors. The Box2D joint is destroyed
        /// in the world and InitDistance runs again on the same two bodies, so the wrapper keeps
        /// its place in _dist_joints and references that callers hold stay valid.
        /// </summary>
        public fgPhysJoint ModifyJointDistance(fgPhysJoint pj_src, Vector2 local1, Vector2 local2)
        {
            fgPhys.Get.World.DestroyJoint(pj_src.GetDistanceJoint());
            pj_src.InitDistance(pj_src.GetDistanceJoint().GetBodyA(), pj_src.GetDistanceJoint().GetBodyB(), local1, local2);
            return pj_src;
        }

        public fgPhysJoint CreateJointRevolute(fgPhysDyna d1, fgPhysDyna d2, Vector2 p, float motor_speed)
        {
            fgPhysJoint pj = new fgPhysJoint();
            this._rev_joints.Add(pj);
            pj.InitRevolute(d1, d2, p, motor_speed);
            return pj;
        }


        /// <summary>
        /// Always deletes index 0 and loops until the count reaches zero, because DeleteJoint
        /// removes the entry from the list, and changing a List inside foreach would throw.
        /// Distance joints are released before revolute ones.
        /// </summary>
        public void Clear()
        {
            while (_dist_joints.Count != 0)
            {
                DeleteJoint(_dist_joints[0]);
            }

            while (_rev_joints.Count != 0)
            {
                DeleteJoint(_rev_joints[0]);
            }
        }

        /// <summary>
        /// Keeps asking the body for a joint of type jt and deletes the matching wrapper, until the
        /// body reports none. For example, a ball hung by two distance joints takes two passes, and
        /// the third GetJoint call returns null. The break stops the loop when a found joint is in
        /// neither list, since deleting nothing would leave it in place to be found again.
        /// </summary>
        public void DeleteJoint(fgPhysDyna pd, JointType jt)
        {
            Joint j = null;
            do
            {
                j = pd.GetJoint(jt);
                if (j != null)
                {
                    // Searches the distance list first, whatever jt is, and matches the underlying
                    // Box2D joint by reference.
                    fgPhysJoint pj = _dist_joints.Find(new fgPhysDynaFinder(j).Predicate);
                    if (pj == null)
                        pj = _rev_joints.Find(new fgPhysDynaFinder(j).Predicate);
                    if (pj == null) break;
                    DeleteJoint(pj);
                }
            } while (j != null);
        }

        public void DeleteJoint(fgPhysJoint pj)
        {
            // Falls back to the revolute list only when pj wasn't a distance joint. Term is called
            // even if pj is in neither list.
            if (!_dist_joints.Remove(pj))
            {
                _rev_joints.Remove(pj);
            }
            pj.Term();
        }

        public override void Draw(float delta_time)
        {
            ProfInfo pi = fgProfile.Get.BeginProf("Joints.Draw");

            base.Draw(delta_time);

            List<RoundLine> rls = fgDraw.Get.RoundLines;

            // Writes one entry per distance joint into fgDraw's shared RoundLines list, by index,
            // and then draws only the first _dist_joints.Count of them. That list must hold at
            // least that many lines. Box2D anchors are in meters and are scaled by METER2PIXEL.
            for (int i = 0; i < _dist_joints.Count; ++i)
            {
                DistanceJoint dj = _dist_joints[i].GetDistanceJoint();
                Vector2 p0 = dj.GetAnchorA() * fgPhys.METER2PIXEL;
                Vector2 p1 = dj.GetAnchorB() * fgPhys.METER2PIXEL;
                // For a scenery object (OT_OBJECT) the line ends at the body's centre rather than at
                // its anchor.
                if((dj.GetBodyA().GetUserData() is Ball) && (dj.GetBodyA().GetUserData() as Ball).ObjectType == EObjectType.OT_OBJECT)
                    p0 = dj.GetBodyA().Position * fgPhys.METER2PIXEL;

                if ((dj.GetBodyB().GetUserData() is Ball) && (dj.GetBodyB().GetUserData() as Ball).ObjectType == EObjectType.OT_OBJECT)
                    p1 = dj.GetBodyB().Position * fgPhys.METER2PIXEL;

                rls[i].P0 = p0;
                rls[i].P1 = p1;
            }


            fgDraw.Get.DrawRoundLines(rls, _dist_joints.Count, 2.0f, Color.DimGray);
            pi.EndProf();

        }


        /// <summary>
        /// Returns the distance joint whose segment is nearest the mouse within 10 pixels, or null
        /// if none is. Each hit lowers fThreshold, so a later joint wins only if it is strictly
        /// closer. For example, segments at 7 and 4 pixels pick the second joint. center_pos is set
        /// to that segment's midpoint and otherwise keeps the caller's value. Unlike Draw, this
        /// uses the raw anchors even for OT_OBJECT bodies.
        /// </summary>
        public fgPhysJoint GetOveredJoint(ref Vector2 center_pos)
        {
            Vector2 mousePos = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);
            fgPhysJoint pjOveredJoint = null;

            float fThreshold = 10.0f;

            foreach (fgPhysJoint pj in _dist_joints)
            {
                DistanceJoint dj = pj.GetDistanceJoint();
                Vector2 p0 = dj.GetAnchorA() * fgPhys.METER2PIXEL;
                Vector2 p1 = dj.GetAnchorB() * fgPhys.METER2PIXEL;
                float dist = fgMath.DistancePointSegment(mousePos, p0, p1, true);
                if (dist < fThreshold && dist >= 0.0f)
                {
                    fThreshold = dist;
                    pjOveredJoint = pj;
                    center_pos = (p0 + p1) * 0.5f;
                }
            }

            return pjOveredJoint;


        }

        /// <summary>
        /// Removes only the distance joints on the ball's body; any revolute joints on it stay.
        /// </summary>
        public void DetachBall(Ball b)
        {
            DeleteJoint(b.Dyna, JointType.Distance);
        }


        /// <summary>
        /// Appends one JointDef per distance joint, with local anchors converted to pixels and
        /// bodies mapped to ball ids. Revolute joints are not written, and ld.JointDefs is not
        /// cleared first.
        /// </summary>
        public void SaveToLevelDef(swg12Shared.LevelDef ld)
        {
            foreach (fgPhysJoint pj in _dist_joints)
            {
                DistanceJoint dj = pj.GetDistanceJoint();
                ld.JointDefs.Add(new swg12Shared.JointDef(JointType.Distance, GMGame.Get.Balls.FindBallIdFromBody(dj.GetBodyA()), GMGame.Get.Balls.FindBallIdFromBody(dj.GetBodyB()),
                    dj.LocalAnchorA * fgPhys.METER2PIXEL, dj.LocalAnchorB * fgPhys.METER2PIXEL));
            }
        }
    }

    /// <summary>
    /// Carries the target joint into List.Find, so the search can compare each wrapper's Joint with
    /// it.
    /// </summary>
    class fgPhysDynaFinder
    {
        Joint _joint;
        public fgPhysDynaFinder(Joint j)
        {
            _joint = j;
        }
        public bool Predicate(fgPhysJoint pj)
        {
            return pj.Joint == _joint;
        }
    }
}
