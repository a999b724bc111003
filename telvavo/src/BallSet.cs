/*
 * Holds a pair of objects with an optional particle effect, putting them in a fixed order so that
 * two sets built from the same pair compare equal.
 */
using telvavo;
using velralix;

namespace telvavo
{
    public class BallSet
    {
        public const float TIME_BEFORE_REMOVING_FROM_LIST = 0.25f;

        public object b1;
        public object b2;

        public fgParticlesFX FX;

        public BallSet(object pb1, object pb2)
        {
            FX = null;

            // Lower hash goes first, and a null pb1 goes first. For hashes 7 and 3, the hash-3
            // object lands in b1. With equal hashes, pb2 lands in b1.
            if (pb2 != null)
            {
                // assure b1 before b2 when adding to Hashtable
                if ((pb1 == null) || (pb1.GetHashCode() < (pb2.GetHashCode())))
                {
                    b1 = pb1;
                    b2 = pb2;
                }
                else
                {
                    b1 = pb2;
                    b2 = pb1;
                }
                return;
            }

            // With pb2 null, b1 becomes null, so a null member always sits in b1.
            b1 = pb2;
            b2 = pb1;

        }


        public override bool Equals(object obj)
        {
            BallSet bs = obj as BallSet;
            if (bs == null)
                return false;
            // Compares references slot by slot, which relies on the ordering done in the
            // constructor.
            return (b1 == bs.b1) && (b2 == bs.b2);
        }

    }
}
