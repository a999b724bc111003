/*
 * Wraps one Box2D joint in the shared fgPhys world. The Init methods build a joint definition from
 * fgPhysDyna bodies, convert pixel positions to meters with fgPhys.PIXEL2METER, and create the
 * joint; Term destroys it. The getters cast the stored joint to the expected kind.
 */
using Box2D.XNA;
using Microsoft.Xna.Framework;
using velralix;

namespace velralix
{
    public class fgPhysJoint
    {
        private Joint _joint = null;
        
        public Joint Joint
        {
            get { return _joint; }
        }

        public fgPhysJoint()
        {
            
        }

        public void InitRevolute(fgPhysDyna b1, fgPhysDyna b2, Vector2 pos)
        {
            InitRevolute(b1, b2, pos, 0);
        }
        /// <summary>
        /// A null b2 anchors the joint to the world's ground body. The motor is enabled only for a
        /// non-zero speed, with torque capped at 10000.
        /// </summary>
        public void InitRevolute(fgPhysDyna b1, fgPhysDyna b2, Vector2 pos, float motor_speed)
        {
            RevoluteJointDef joint_def = new RevoluteJointDef();
            joint_def.Initialize(b1.LowLevelBody, b2 == null?fgPhys.Get.World.GroundBody:b2.LowLevelBody, pos * fgPhys.PIXEL2METER);

            if (motor_speed != 0)
            {
                joint_def.enableMotor = true;
                joint_def.motorSpeed = motor_speed;
                joint_def.maxMotorTorque = 10000;
            }

            _joint = fgPhys.Get.World.CreateJoint(joint_def);
        }

        /// <summary>
        /// Throws InvalidCastException if the stored joint is another kind. Returns null before any
        /// Init.
        /// </summary>
        public RevoluteJoint GetRevoluteJoint()
        {
            return (RevoluteJoint)_joint;
        }

        public DistanceJoint GetDistanceJoint()
        {
            return (DistanceJoint)_joint;
        }

        public void InitWeld(fgPhysDyna b1, fgPhysDyna b2, Vector2 pos)
        {
            WeldJointDef joint_def = new WeldJointDef();
            // Unlike the revolute and distance joints, a null second body is not replaced by
            // ground here and would fail on b2.LowLevelBody.
            joint_def.Initialize(b1.LowLevelBody, b2.LowLevelBody, pos * fgPhys.PIXEL2METER);

            _joint = fgPhys.Get.World.CreateJoint(joint_def);
        }

        public void InitDistance(fgPhysDyna b1, fgPhysDyna b2, Vector2 local1, Vector2 local2)
        {
            InitDistance(b1.LowLevelBody, b2 == null ? fgPhys.Get.World.GroundBody : b2.LowLevelBody, local1, local2);
        }
        /// <summary>
        /// The rest length is the current world distance between the two anchors, so the joint
        /// holds the spacing the bodies have at creation. For example, anchors at (0,0) and (3,4)
        /// meters give length 5. collideConnected lets the two linked bodies still collide.
        /// </summary>
        public void InitDistance(Body b1, Body b2, Vector2 local1, Vector2 local2)
        {
            DistanceJointDef def = new DistanceJointDef();

            def.bodyA = b1;
            def.bodyB = b2;
            def.localAnchorA = local1 * fgPhys.PIXEL2METER;
            def.localAnchorB = local2 * fgPhys.PIXEL2METER;

            Vector2 pA = def.bodyA.GetWorldPoint( def.localAnchorA);
            Vector2 pB = def.bodyB.GetWorldPoint( def.localAnchorB);

            Vector2 d = pB - pA;
            def.length = d.Length();
            def.collideConnected = true;

            _joint = fgPhys.Get.World.CreateJoint(def);
        }

        /// <summary>
        /// Removes the joint from the world and drops the reference. Call this once per created
        /// joint.
        /// </summary>
        public void Term()
        {
            fgPhys.Get.World.DestroyJoint(_joint);
            _joint = null;
        }
    }
}
