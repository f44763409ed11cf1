using RalmeTor.Core;

namespace RalmeTor.Studio
{
    public partial class ErgoManager
    {
        /// <summary>
        /// True for a body held by a joint of a mechanism (a door, a drawer): any joint but a free
        /// one, whose grasp gains are then computed for its constrained motion.
        /// </summary>
        private static bool IsLinkedToMobile(XdeRigidBody rb)
        {
            XdeJoint joint = rb != null ? rb.GetComponent<XdeJoint>() : null;
            return joint != null && !(joint is XdeFreeJoint);
        }
    }
}
