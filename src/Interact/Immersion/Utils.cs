/*
 * Helpers that find the rigid body a grab should act on, and that test whether a body's joint
 * chain holds a weldable or free joint.
 */
using UnityEngine;
using RalmeTor;
using RalmeTor.Core;
using RalmeTor.Human;
using RalmeTor.Assembly;

namespace Interact.Immersion
{
    public static class Utils
    {
       	public static bool GetGrabbable(Transform p_go, out XdeRigidBody p_rb){
			p_rb = null;
			var chars = p_go;
			// First pass: if p_go or any ancestor has a skeleton controller, the body is read from
			// p_go's direct parent, not from the controller's object.
			while(chars != null){
				var rootChar = chars.GetComponent<XdeSkeletonController>();
				if(rootChar != null){
					p_rb = p_go.parent.GetComponent<XdeRigidBody>();
                    return p_rb != null;
				}
				chars = chars.parent;
			}
			// Otherwise the search walks up from p_go to the first enabled, grabbable assembly
			// part, and succeeds only if that same object has a rigid body.
			do{
				var asbPart = p_go.GetComponent<XdeAsbPart>();
				if(asbPart != null && asbPart.enabled && asbPart.Grabbable){
					p_rb = p_go.GetComponent<XdeRigidBody>();
					return (p_rb != null);
				}
				p_go =  p_go.parent;
			}while (p_go != null);
			return false;
		}

        internal static bool IsLinkedToFreeOrWeldableJoint(XdeRigidBody p_rb)
        {
            return IsLinkedToFreeOrWeldableJoint_Internal(p_rb, p_rb);
        }

        private static bool IsLinkedToFreeOrWeldableJoint_Internal(XdeRigidBody p_rb, XdeRigidBody p_root)
        {
            // Walks up parentBody links, one XdeJoint per body, and returns false when a joint has
            // no parent body or when the parent is the starting body, which also stops a chain
            // that loops back.
            XdeJoint joint = p_rb.GetComponent<XdeJoint>();
            
            while (joint)
            {
                if (joint as XdeWeldableJoint != null || joint as XdeFreeJoint != null)
                    return true;

                // Check if the next parent is the root.
                // If yes, stop the function.
                // Otherwise continue.
                if (joint.parentBody && joint.parentBody != p_root)
                {
                        joint = joint.parentBody.GetComponent<XdeJoint>();
                }
                else
                    return false;
            }
            
            return false;
        }
    }
}
