/*
 * Transfers joint settings between XdeJoint behaviours and client joint objects in both
 * directions. ConfigureJoint pushes the behaviour's bodies, name, position, reduction choice,
 * stiffness and damping into the client joint. ConfigureBehaviour reads the parent body and
 * reduction back into the behaviour. PositionTriplet keeps the three most recent displacements.
 */
using System.Collections.Generic;
using UnityEngine;
using xde.client;
using xde.client.core;
using xde.unity.math;
using RalmeTor.Core.Component;

namespace RalmeTor.Core.Component
{
    /// <summary>
    /// Sliding window of the last three displacements, P0 oldest and P2 newest. Setting A, then B,
    /// then C gives A,A,A then A,A,B then A,B,C; the first call fills all three so every slot is
    /// valid at once.
    /// </summary>
    public struct PositionTriplet
    {
        public Displacement P0;
        public Displacement P1;
        public Displacement P2;

        private bool init;

        public bool IsInitialized
        {
            get { return init; }
        }

        public void SetNewDisplacement(Displacement N)
        {
            if (!init)
            {
                P2 = N;
                P1 = N;
                P0 = N;
                init = true;
            }
            else
            {
                P0 = P1;
                P1 = P2;
                P2 = N;
            }
        }
    }

    public static class JointComponent
    {
        public static void ConfigureJoint(this IJointComponent ijc, bool playMode)
        {
            var joint = ijc.GetBehaviour() as XdeJoint;
            var cjoint = ijc.Joint;

            // A missing child body defaults to the XdeRigidBody on the joint's own GameObject; if
            // it is still missing or disabled, configuration throws.
            if (joint.childBody == null)
                joint.childBody = joint.GetComponent<XdeRigidBody>();
            if (joint.childBody == null || !XdeBehaviour.EnabledInHierarchy(joint.childBody))
                throw new System.Exception(
                    string.Format("{0}'s gameobject '{1}' has no active rigid body child", joint.GetType(), joint.name));

            // Outside play mode the client component comes from GetClientComponentForResolve; in
            // play mode the body's Component is used.
            if (!playMode)
                cjoint.child_body = joint.childBody.GetClientComponentForResolve() as RigidBody;
            else
                cjoint.child_body = joint.childBody.Component;

            // Appending the instance id keeps names distinct for joints on equally named
            // GameObjects.
            cjoint.p_name = joint.name + "_joint_" + joint.GetInstanceID();
            cjoint.p_position = joint.RelPosition;

            // Only an enabled parent is assigned; a disabled one only logs a warning, and
            // parent_body is left unassigned here.
            if (XdeBehaviour.EnabledInHierarchy(joint.parentBody))
            {
                if (joint.parentBody == joint.childBody) {
                  throw new System.Exception("joint's parent body is equal to child body");
                }


                if (!playMode)
                    cjoint.parent_body = joint.parentBody.GetClientComponentForResolve() as RigidBody;
                else
                    cjoint.parent_body = joint.parentBody.Component;
            }
            else if (joint.parentBody != null)
                Debug.LogWarning(string.Format("{0}'s gameobject '{1}' has a deactivated parent, setting it to ground",
                    joint.GetType(), joint.name));

            var reductionStatus = joint.ReductionStatus;

            // An undecided auto reduction falls back to IsAlwaysReduced().
            if (reductionStatus == ReductionStatus.UNDECIDED)
            {
                Debug.LogWarning("auto reduction hasn't settled on joint " + joint.name +
                                 ", switching to not reduced if possible");
                cjoint.p_reduced = joint.IsAlwaysReduced();
            }
            else
                cjoint.p_reduced = (reductionStatus == ReductionStatus.REDUCED);

            cjoint.p_Kt = joint.transStiffness;
            cjoint.p_Kr = joint.rotStiffness;
            cjoint.p_Bt = joint.transDamping;
            cjoint.p_Br = joint.rotDamping;
        }

        public static void ConfigureBehaviour(XdeJoint joint, xde.client.core.Joint cjoint,
            Dictionary<IClientComponent, XdeSuperBehaviour.SubReference> map)
        {
            // The parent is looked up in the map from client components to behaviours; a parent
            // not in the map leaves parentBody unchanged.
            if (cjoint.parent_body != null && map.ContainsKey(cjoint.parent_body))
            {
                var rigid = map[cjoint.parent_body];
                joint.parentBody = rigid.behaviour as XdeRigidBody;
            }

            // Mode and status are both taken from p_reduced, so the behaviour agrees with the
            // client joint afterwards.
            joint.reductionMode = cjoint.p_reduced
                ? ReductionMode.REDUCED
                : ReductionMode.NOT_REDUCED;

            joint.ReductionStatus = cjoint.p_reduced
                ? ReductionStatus.REDUCED
                : ReductionStatus.NOT_REDUCED;
        }
    }
}
