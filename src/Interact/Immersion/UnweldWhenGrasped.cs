using UnityEngine;
using RalmeTor.Core;

namespace Interact.Immersion
{
	/// <summary>
	/// Keeps this body's joint welded while no manipulator holds it and unwelds it while at least
	/// one does.
	/// </summary>
	public class UnweldWhenGrasped : MonoBehaviour 
	{
        private int m_numberOfManipulatorAttached;

        void OnEnable()
		{
            // Subscribe to all the XdeManipulator when they are enabled.
            foreach (XdeGraspManipulator manipulatorAs in GameObject.FindObjectsByType<XdeGraspManipulator>(FindObjectsSortMode.None))
			{
				manipulatorAs.AttachedEvent += AttachedEvent;
				manipulatorAs.DetachedEvent += DetachedEvent;

			}

			foreach (XdeManipulator manipulatorAs in GameObject.FindObjectsByType<XdeManipulator>(FindObjectsSortMode.None))
			{
				manipulatorAs.AttachedEvent += AttachedEvent;
				manipulatorAs.DetachedEvent += DetachedEvent;
			}
			
			WeldJointOnHierarchy(GetComponent<XdeRigidBody>(), true);
        }

		void OnDisable()
		{
            // Unsubscribe to all the XdeManipulator when they are disabled to avoid empty calls.
            foreach (XdeGraspManipulator manipulatorAs in GameObject.FindObjectsByType<XdeGraspManipulator>(FindObjectsSortMode.None))
			{
				manipulatorAs.AttachedEvent -= AttachedEvent;
				manipulatorAs.DetachedEvent -= DetachedEvent;
			}

			foreach (XdeManipulator manipulatorAs in GameObject.FindObjectsByType<XdeManipulator>(FindObjectsSortMode.None))
			{
				manipulatorAs.AttachedEvent -= AttachedEvent;
				manipulatorAs.DetachedEvent -= DetachedEvent;
			}

			WeldJointOnHierarchy(GetComponent<XdeRigidBody>(), false);

        }

		private void DetachedEvent(XdeRigidBody p_rb)
		{
			// Every subscribed manipulator reports every body, so events for other bodies are
			// ignored.
			if (p_rb != GetComponent<XdeRigidBody>())
				return;

			m_numberOfManipulatorAttached--;

            WeldJointOnHierarchy(p_rb, true);
		}

		private void AttachedEvent(XdeRigidBody p_rb)
		{
			if (p_rb != GetComponent<XdeRigidBody>())
				return;

			m_numberOfManipulatorAttached++;

            WeldJointOnHierarchy(p_rb, false);
        }

        /// <summary>
        /// Recursively go through the hierarchy until an XdeUnitJoint is found.
        /// </summary>
        /// <param name="p_rb">The XdeRigidBody we are checking.</param>
        /// <param name="p_weld">True if we are welding joints,
        /// false otherwise.</param>
        private void WeldJointOnHierarchy(XdeRigidBody p_rb, bool p_weld)
        {
            if (p_rb == null)
            {
                return;
            }

            // Unit joints are the cheapest.
            XdeUnitJoint unitJoint = p_rb.GetComponent<XdeUnitJoint>();
            // A unit joint is rewelded only once no manipulator is counted.
            if (unitJoint)
            {
                unitJoint.Weld(p_weld && m_numberOfManipulatorAttached <=0);
                return;
            }

            // Next, Weldable joints are cheap.
            XdeWeldableJoint weldableJoint = p_rb.GetComponent<XdeWeldableJoint>();
            if (weldableJoint)
            {
                // Do not reweld before the last disablement of manipulators.
                if (p_weld && m_numberOfManipulatorAttached <=0)
                {
                    weldableJoint.Weld();
                }
                else
                    weldableJoint.Unweld();
                return;
            }

            // And finally, it may be worth continuing to look,
            // as it doesn't change anything for the object itself.
            XdeFixedJoint fixedJoint = p_rb.GetComponent<XdeFixedJoint>();
            // A fixed joint moves with its parent, so the weld state is applied to the parent
            // body's joint instead. Recursion ends at a null body or at a body with none of these
            // joints.
            if (fixedJoint)
            {
                WeldJointOnHierarchy(fixedJoint.parentBody, p_weld);
                return;
            }
        }
	}
}
