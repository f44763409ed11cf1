/*
 * Checks CoreChecker.CheckScene on scenes with one problem each. With true it only fills the issue
 * list, leaving the scene and modified untouched; with false it also repairs the scene and adds
 * each changed GameObject to modified.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using RalmeTor.Core;
using xde_types.core;

namespace Tests.RalmeTorCore
{
    public class CheckerTests : RalmeTorScene
    {
        [Fact]
        public void CheckScene_reports_a_beam_on_the_voxel_engine_in_a_dry_run_and_switches_the_engine_when_fixing()
        {
            var scene = Add<XdeScene>("World");
            // A circular beam in a scene on the CDDIF engine is the reported case, and fixing
            // switches the engine to LMD.
            scene.engine = collision_solver.CDDIF;
            var beam = Add<XdeCircularBeam>("Cable");
            var checker = new CoreChecker();
            var issues = new List<Issue>();
            var modified = new List<GameObject>();

            checker.CheckScene(true, issues, modified);

            Assert.Contains(issues, i => i.obj == beam.gameObject && i.level == Issue.LEVEL.ERROR && i.message.Contains("LMD engine"));
            Assert.Equal(collision_solver.CDDIF, scene.engine);
            Assert.Empty(modified);

            // Cleared so the check after fixing shows that the engine issue is gone.
            issues.Clear();
            checker.CheckScene(false, issues, modified);

            Assert.Equal(collision_solver.LMD, scene.engine);
            Assert.Contains(scene.gameObject, modified);
            Assert.DoesNotContain(issues, i => i.message.Contains("LMD engine"));
        }

        [Fact]
        public void CheckScene_reports_a_joint_whose_parent_body_is_its_child_body()
        {
            Add<XdeScene>("World");
            var joint = Add<XdeHingeJoint>("Hinge");
            // The parent body sits on the joint's own GameObject, which the checker reports as the
            // parent body being the child body.
            joint.parentBody = joint.gameObject.AddComponent<XdeRigidBody>();
            var issues = new List<Issue>();

            new CoreChecker().CheckScene(true, issues, new List<GameObject>());

            Assert.Contains(issues, i => i.obj == joint.gameObject && i.level == Issue.LEVEL.ERROR && i.message.Contains("parent body cannot be child body"));
        }

        [Fact]
        public void CheckScene_moves_a_deprecated_clientId_into_an_XdeIdentity_only_when_fixing()
        {
            Add<XdeScene>("World");
            var coupling = Add<XdeCartesianPDcoupling>("Coupling");
#pragma warning disable 612
            coupling.clientId = "wall";
            var checker = new CoreChecker();
            var issues = new List<Issue>();
            var modified = new List<GameObject>();

            checker.CheckScene(true, issues, modified);
            Assert.Contains(issues, i => i.obj == coupling.gameObject && i.level == Issue.LEVEL.DEPRECATION);
            Assert.Null(coupling.GetComponent<XdeNetwork.XdeIdentity>());

            // Fixing moves clientId into a new XdeIdentity and empties the old field; issues still
            // holds the dry run's entries.
            checker.CheckScene(false, issues, modified);
            Assert.Equal("wall", coupling.GetComponent<XdeNetwork.XdeIdentity>().clientId);
            Assert.Equal("", coupling.clientId);
            Assert.Contains(coupling.gameObject, modified);
#pragma warning restore 612
        }
    }
}
