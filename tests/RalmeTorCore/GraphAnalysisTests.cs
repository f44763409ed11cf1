/*
 * Checks that XdeGraphAnalysis judges scene joint graphs built in code. The Body helper gives each
 * body a REDUCED hinge to its parent. A plain chain passes the cycle check, and a REDUCED joint
 * that closes a loop makes the check fail and report the joints involved. The same loop closed by
 * a NOT_REDUCED joint passes, and hinges whose axes all point the same way in world space pass the
 * geometry check. The objects each test adds are destroyed in RalmeTorScene's Dispose.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using RalmeTor.Core;

namespace Tests.RalmeTorCore
{
    public class GraphAnalysisTests : RalmeTorScene
    {
        /// <summary>
        /// Adds a root GameObject with a body and a REDUCED hinge to parent, where a null parent
        /// makes it the root of a chain.
        /// </summary>
        static XdeRigidBody Body(string name, XdeRigidBody parent)
        {
            var body = Add<XdeRigidBody>(name);
            var joint = body.gameObject.AddComponent<XdeHingeJoint>();
            joint.parentBody = parent;
            joint.reductionMode = ReductionMode.REDUCED;
            return body;
        }

        [Fact]
        public void CheckSceneIllegalCycles_flags_the_joints_of_a_body_with_two_reduced_parents()
        {
            var arm = Body("Arm", null);
            var forearm = Body("Forearm", arm);
            var hand = Body("Hand", forearm);

            List<XdeJoint> bad;
            // In the Arm, Forearm, Hand chain each body has exactly one REDUCED parent, so the
            // check returns true with an empty list.
            Assert.True(XdeGraphAnalysis.CheckSceneIllegalCycles(out bad));
            Assert.Empty(bad);

            // The closing joint sits on its own GameObject and gives Hand a second REDUCED parent,
            // Arm, which closes the loop Arm, Forearm, Hand, Arm.
            var closing = Add<XdeHingeJoint>("Closing");
            closing.childBody = hand;
            closing.parentBody = arm;
            closing.reductionMode = ReductionMode.REDUCED;

            Assert.False(XdeGraphAnalysis.CheckSceneIllegalCycles(out bad));
            Assert.Contains(closing, bad);
            Assert.Contains(hand.GetComponent<XdeJoint>(), bad);
            // Only Hand's two incoming joints are expected in the list, not Arm's root joint.
            Assert.DoesNotContain(arm.GetComponent<XdeJoint>(), bad);
        }

        [Fact]
        public void A_loop_closed_by_a_joint_that_is_not_reduced_is_legal()
        {
            var arm = Body("Arm", null);
            var hand = Body("Hand", arm);
            var closing = Add<XdeHingeJoint>("Closing");
            closing.childBody = hand;
            closing.reductionMode = ReductionMode.NOT_REDUCED;

            List<XdeJoint> bad;
            Assert.True(XdeGraphAnalysis.CheckSceneIllegalCycles(out bad));
        }

        [Fact]
        public void A_loop_of_parallel_hinges_in_an_inclined_plane_has_no_geometry_issue()
        {
            var arm = Body("Arm", null);
            var forearm = Body("Forearm", arm);
            var closing = Add<XdeHingeJoint>("Closing");
            closing.childBody = forearm;
            closing.reductionMode = ReductionMode.NOT_REDUCED;
            // each link turned about the common hinge axis, which the whole plane tilts
            int turn = 0;
            // Each hinge's world rotation is the shared tilt Euler(30,40,50) times a turn of 35,
            // 70 and 105 degrees about local x. Turning about x leaves the x axis where it was, so
            // every hinge axis is the tilt applied to right, and all three are parallel.
            foreach (var hinge in new[] { arm.GetComponent<XdeHingeJoint>(), forearm.GetComponent<XdeHingeJoint>(), closing })
            {
                hinge.axis = Vector3.right;
                hinge.configurationTransform = hinge.transform;
                hinge.transform.rotation = Quaternion.Euler(30, 40, 50) * Quaternion.Euler(35 * ++turn, 0, 0);
            }

            List<XdeJoint> bad;
            Assert.True(XdeGraphAnalysis.CheckSceneProblematicGeometry(out bad));
        }
    }
}
