/*
 * Tests the haptic module: its installer bindings and plugin, the HapticChecker's scene checks and
 * corrections, and how a haptic manipulator holds a rigid body on the server. The checker tests
 * need no server. Check runs CheckScene as a dry run that only collects issues, or with dryrun
 * false so that it also applies its corrections and lists the GameObjects it changed. The
 * manipulator test starts the server and a running scene. It then drives attaching, detaching and
 * queries through async calls that Await completes by running frames.
 */
using System.Collections.Generic;
using System.Linq;
using RalmeTor.Core;
using RalmeTor.Haptic;
using RalmeTor.Haptic.Component;
using UnityEngine;
using Xunit;

namespace Tests.Modules
{
    public class HapticTests : ModuleScene
    {
        [Fact]
        public void The_core_installer_loads_the_haptic_installer_which_registers_its_plugin_and_binds_its_components()
        {
            var container = Boot().Container;

            // UCVirtuose resolves to a new instance each time.
            Assert.NotSame(container.Resolve<UCVirtuose>(), container.Resolve<UCVirtuose>());
            Assert.NotNull(container.Resolve<UCHapticManipulator>());
            var client = new xde.client.XdeClient(new xsm2.XsmClient("plugins"));
            Assert.Contains(xde.client.haptic.PluginFactory.pluginName, client.loadPlugins());
        }

        /// <summary>
        /// Gives the issues of one checker pass in a fresh list; a null modified list is replaced
        /// by an empty one, so tests that ignore the changed objects can leave it out.
        /// </summary>
        static List<Issue> Check(HapticChecker checker, bool dryrun, List<GameObject> modified = null)
        {
            var issues = new List<Issue>();
            checker.CheckScene(dryrun, issues, modified ?? new List<GameObject>());
            return issues;
        }

        [Fact]
        public void The_checker_reports_a_virtuose_whose_arm_cannot_be_reached()
        {
            var virtuose = Add<XdeVirtuose>("Virtuose");

            var issues = Check(new HapticChecker(), true);

            var issue = issues.Single();
            Assert.Equal(virtuose.gameObject, issue.obj);
            Assert.Equal(Issue.LEVEL.ERROR, issue.level);
            Assert.Contains("Unable to connect to virtuose 127.0.0.1:9012", issue.message);
        }

        [Fact]
        public void A_virtuose_without_an_address_fails_the_connection_check_and_the_check_can_be_switched_off()
        {
            Add<XdeVirtuose>("Virtuose").address = "";
            var checker = new HapticChecker();
            // An empty address fails the same way as an unreachable one.
            Assert.Contains("Unable to connect", Check(checker, true).Single().message);

            // The option is looked up by its name and switched off through its key; the same scene
            // then gives no issues at all.
            checker.SetOption(checker.GetOptions().Single(o => o.Value == "CHECK_VIRTUOSE_CONNECTION").Key, false);
            Assert.Empty(Check(checker, true));
        }

        [Fact]
        public void A_loop_of_masters_among_the_virtuoses_is_an_error()
        {
            var a = Add<XdeVirtuose>("A");
            var b = Add<XdeVirtuose>("B");
            // The connection check is off here, so only issues about master links can appear.
            var checker = new HapticChecker { checkVirtuoseConnection = false };
            a.master = b;
            // The single link A to B is a valid order; adding B to A next closes a cycle, which is
            // the only issue.
            Assert.Empty(Check(checker, true));

            b.master = a;
            var issue = Check(checker, true).Single();
            Assert.Equal(Issue.LEVEL.ERROR, issue.level);
            Assert.Contains("Loop in the dependency order", issue.message);
        }

        [Fact]
        public void A_relaxation_factor_under_an_active_haptic_manipulator_is_reported_then_set_to_zero_when_fixing()
        {
            var scene = Add<XdeScene>("World");
            // With the LMD engine a relaxation factor of 0.5 alone raises nothing; it becomes a
            // warning only once a haptic manipulator is in the scene.
            scene.engine = xde_types.core.collision_solver.LMD;
            scene.ucRelaxationFactor = 0.5;
            var checker = new HapticChecker { checkVirtuoseConnection = false };
            Assert.Empty(Check(checker, true));

            Add<XdeHapticManipulator>("Manipulator");
            Assert.Equal(Issue.LEVEL.WARNING, Check(checker, true).Single().level);
            // The dry run reports the warning but leaves the factor at 0.5.
            Assert.Equal(0.5, scene.ucRelaxationFactor);

            var modified = new List<GameObject>();
            // With dryrun false the checker sets the factor to 0 and records the scene's
            // GameObject as modified.
            Check(checker, false, modified);
            Assert.Equal(0, scene.ucRelaxationFactor);
            Assert.Contains(scene.gameObject, modified);
        }

        [Fact]
        public void A_haptic_manipulator_attaches_a_body_to_its_device_holds_it_alone_and_detaches_it()
        {
            Serve();
            Add<XdeScene>("World");
            var device = Add<XdeVirtuose>("Virtuose");
            var box = Add<XdeRigidBody>("Box");
            var other = Add<XdeRigidBody>("Other");
            var manipulator = Add<XdeHapticManipulator>("Manipulator");
            manipulator.device = device;
            Start();

            // The first attach returns true; attaching a second body while one is held is refused
            // with false.
            Assert.True(Await(manipulator.AttachRigidBodyAsync(box)));
            Assert.Same(box, manipulator.AttachedRigidBody);
            Assert.True(Await(manipulator.IsAttachedAsync()));
            Assert.False(Await(manipulator.AttachRigidBodyAsync(other)));
            // The server log shows the device set by its component id and the attach made with the
            // box's id and True.
            Assert.True(ServerLogged("HapticManipulator", "setDevice(" + device.Component.getId() + ")"));
            Assert.True(ServerLogged("HapticManipulator", "attach(" + box.Component.getId() + ", True)"));

            Assert.True(Await(manipulator.DetachAsync()));
            Assert.False(Await(manipulator.IsAttachedAsync()));
            // Detaching when no body is held returns false.
            Assert.False(Await(manipulator.DetachAsync()));
        }
    }
}
