/*
 * Tests the human module: installer bindings, plugin loading and the core's type maps for the
 * morphology classes. It also covers the lifecycle of users in an XdeHumanManager, morphology
 * parameters sent to the server and taken back, and the HumanChecker's reports and corrections.
 * HumanScene builds a scene that stays stopped after it connects. Tests can then create users
 * while physics is stopped and start or stop it themselves with StartPhysicAsync and
 * StopPhysicAsync. Several manager calls act over later frames, so results are awaited with Frames
 * or a PlayerLoop step. The scene and manager fields hold what HumanScene built for the rest of
 * each test.
 */
using System.Linq;
using RalmeTor.Core;
using RalmeTor.Human;
using RalmeTor.Human.Component;
using UnityEngine;
using Object = UnityEngine.Object;
using XdeNetwork;
using Xunit;

namespace Tests.Modules
{
    public class HumanTests : ModuleScene
    {
        [Fact]
        public void The_core_installer_loads_the_human_installer_which_registers_its_plugin_and_binds_its_components()
        {
            var container = Boot().Container;

            // Each resolve of UCMorphologicalParameters gives a new instance, while the skeleton
            // controller only has to resolve.
            Assert.NotSame(container.Resolve<UCMorphologicalParameters>(), container.Resolve<UCMorphologicalParameters>());
            Assert.NotNull(container.Resolve<UCSkeletonController>());
            var client = new xde.client.XdeClient(new xsm2.XsmClient("plugins"));
            Assert.Contains(xde.client.human.PluginFactory.pluginName, client.loadPlugins());
            // the core's maps name the module's morphology classes
            Assert.Equal(typeof(UCMorphologicalParameters), UCBehaviourMap.CC2UCMap[typeof(xde.client.human.MorphologicalParameters)]);
            // The server class also maps to the behaviour, and the component type maps back to
            // that same behaviour, so the three maps agree.
            Assert.Equal(typeof(XdeMorphologicalParameters), UCBehaviourMap.CC2BMap[typeof(xde.client.human.MorphologicalParameters)]);
            Assert.Equal(typeof(XdeMorphologicalParameters), UCBehaviourMap.UC2BMap[typeof(UCMorphologicalParameters)]);
        }

        /// <summary>
        /// Set by HumanScene and used by the test that called it.
        /// </summary>
        XdeScene scene;
        XdeHumanManager manager;

        /// <summary>A stopped scene with a human manager, connected to the server stand-in.</summary>
        void HumanScene()
        {
            Serve();
            scene = Add<XdeScene>("World");
            // autoStart is off, so the scene connects but does not start the simulation; the tests
            // start physics themselves.
            scene.autoStart = false;
            var go = new GameObject("Humans");
            // The manager's GameObject carries an identity and an RPC API; the checker test
            // removes the RPC API to raise an error.
            go.AddComponent<XdeIdentity>();
            go.AddComponent<XdeRPCApi>();
            manager = go.AddComponent<XdeHumanManager>();
            bool connected = false;
            Boot();
            // The handler is hooked after Boot and only flips a flag, returning a completed task
            // because the event expects a task; frames then run until the connection is made.
            scene.OnServerConnection += () => { connected = true; return System.Threading.Tasks.Task.FromResult(0); };
            Assert.True(Frames(() => connected));
        }

        [Fact]
        public void A_user_is_added_created_from_its_prefab_calibrated_while_running_then_deleted_and_removed()
        {
            HumanScene();
            var prefab = new GameObject("User prefab");
            prefab.AddComponent<XdeHumanTracker>();

            manager.AddUser();
            // A user added with AddUser starts with a height of 1.7.
            Assert.Equal(1.7, manager.users[0].height);
            manager.users[0].prefab = prefab;
            manager.CreateUser(0);
            var user = manager.users[0].instance;
            Assert.NotNull(user);
            // The tracker on the new instance has its Component set, so creating the user also set
            // it up for the server.
            Assert.NotNull(user.GetComponent<XdeHumanTracker>().Component);

            Await(scene.StartPhysicAsync());
            Assert.Equal(SIMULATION_STATE.ACTIVE, scene.SimulationState);
            // Calibration is asked while physics is active; the server logs it over later frames.
            manager.CalibrateUser(0);
            Assert.True(Frames(() => ServerLogged("SkeletonTracker", "calibrateRotationOffsets")));

            Await(scene.StopPhysicAsync());
            manager.DeleteUser(0);
            // The instance is destroyed over frames, and Unity's overloaded == makes the destroyed
            // reference compare equal to null.
            Assert.True(Frames(() => user == null));
            manager.RemoveUser();
            Assert.Empty(manager.users);
        }

        [Fact]
        public void Users_are_created_deleted_and_removed_only_while_the_physics_is_stopped()
        {
            HumanScene();
            var prefab = new GameObject("User prefab");
            prefab.AddComponent<XdeHumanTracker>();
            manager.AddUser();
            manager.users[0].prefab = prefab;

            manager.CreateUser(0);
            var user = manager.users[0].instance;
            Await(scene.StartPhysicAsync());
            // With physics active, creating, deleting and removing are turned down: after one
            // frame the same single user and instance remain.
            manager.CreateUser(0);
            manager.DeleteUser(0);
            manager.RemoveUser();
            PlayerLoop.Step();

            Assert.Same(user, manager.users.Single().instance);
            Assert.NotNull(user);
            // Exactly one tracker has a component, so the second CreateUser made no other
            // instance.
            Assert.Single(Object.FindObjectsOfType<XdeHumanTracker>().Where(t => t.Component != null));
        }

        [Fact]
        public void Morphology_parameters_are_sent_with_negative_values_as_zero_and_the_xml_file_generation_is_requested()
        {
            Serve();
            Add<XdeScene>("World");
            var morpho = Add<XdeMorphologicalParameters>("Morphology");
            // footLength is negative so that its arrival as 0 on the server can be checked.
            morpho.internalParams = new XdeMorphologicalParameters.UnityMorphoParameters { topHead = 1.8, armSpan = 1.75, footLength = -0.2 };
            morpho.stature = 1.8;
            morpho.mass = 75;
            Start();

            var configured = OnServer(morpho.Component.ClientComponent);
            Assert.Equal(1.8, configured.p_stature);
            Assert.Equal(1.75, configured.p_internal_params.armSpan);
            // The -0.2 given for footLength reaches the server as 0.
            Assert.Equal(0, configured.p_internal_params.footLength);

            morpho.internalParams.topHead = 1.9;
            // A negative mass goes with the update; the total mass taken back from the server is
            // 0.
            morpho.mass = -3;
            Await(morpho.UpdateParamsAsync());
            // what the server answers is taken back: the parameters as it got them, and its total mass
            Assert.Equal(1.9, morpho.internalParams.topHead);
            Assert.Equal(0, morpho.internalParams.footLength);
            Assert.Equal(0, morpho.TotalMass);
            Assert.True(ServerLogged("MorphologicalParameters", "updateParams(", "1.8"));

            morpho.xmlOutputFile = System.IO.Path.Combine(dir, "morphology.xml");
            Await(morpho.GenerateMorphoParamsFileAsync());
            Assert.True(ServerLogged("MorphologicalParameters", "generateXmlFile(" + morpho.xmlOutputFile + ")"));
        }

        [Fact]
        public void The_human_checker_reports_a_manager_without_rpc_api_and_replica_auto_start_and_fixes_them()
        {
            HumanScene();
            var humans = manager;
            // Without the RPC API the manager is an error, and the scene's replica auto start
            // gives a warning.
            Object.DestroyImmediate(humans.GetComponent<XdeRPCApi>());
            var issues = new System.Collections.Generic.List<Issue>();
            var modified = new System.Collections.Generic.List<GameObject>();

            new HumanChecker().CheckScene(true, issues, modified);

            Assert.Contains(issues, i => i.obj == humans.gameObject && i.level == Issue.LEVEL.ERROR);
            Assert.Contains(issues, i => i.obj == scene.gameObject && i.level == Issue.LEVEL.WARNING);
            // The dry run changes nothing: no object is listed and the RPC API is still missing.
            Assert.Empty(modified);
            Assert.Null(humans.GetComponent<XdeRPCApi>());

            // The same issue list is reused; after this pass only the corrections and the modified
            // list are checked.
            new HumanChecker().CheckScene(false, issues, modified);

            Assert.NotNull(humans.GetComponent<XdeRPCApi>());
            Assert.False(scene.replicaAutoStart);
            // Changed objects are listed in order: the manager's GameObject first, then the
            // scene's.
            Assert.Equal(new[] { humans.gameObject, scene.gameObject }, modified);
        }
    }
}
