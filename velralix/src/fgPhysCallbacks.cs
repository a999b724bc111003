/*
 * Declares three hook interfaces that receive Box2D contacts: on collision, after solving with the
 * impulse, and before solving.
 */
using Box2D.XNA;

namespace velralix
{
    public interface fgPhysCollisionCallback
    {
        bool CollisionCallback(Contact contact, bool b_before_contact_handling);
    }

    public interface fgPhysPostSolveCallback
    {
        bool PostSolveCallback(Contact contact, ref ContactImpulse impulse);
    }

    public interface fgPhysPreSolveCallback
    {
        void PreSolveCallback(Contact contact);
    }
}
