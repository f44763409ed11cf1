/*
 * Tests the hand module against a live scene. Booting the core installer must bind the hand
 * components, and a bare client must find the hand plugin. Internal hand parameters edited after
 * start must reach the server and come back, and a leap skeleton device must ask the server to
 * write its hand XML file. The scene tests call Serve, add behaviours, then Start, which runs
 * frames until the simulation is active. Results on the server are checked through its printed log
 * and through a second client reading the server's copy of a component.
 */
using System.Linq;
using RalmeTor.Core;
using RalmeTor.Hand;
using RalmeTor.Hand.Component;
using RalmeTor.Hand.Device;
using xde.unity.math;
using xde_types.hand;
using Xunit;

namespace Tests.Modules
{
    public class HandTests : ModuleScene
    {
        [Fact]
        public void The_core_installer_loads_the_hand_installer_which_registers_its_plugin_and_binds_its_components()
        {
            var container = Boot().Container;

            // Two resolves giving different objects shows UCHandParameters is bound per request,
            // while the next line's manager is one instance shared by every resolve.
            Assert.NotSame(container.Resolve<UCHandParameters>(), container.Resolve<UCHandParameters>());
            Assert.Same(container.Resolve<LeapMotionManager>(), container.Resolve<LeapMotionManager>());
            // This client never connects; it only loads plugins, so the check is that the hand
            // plugin is found by name.
            var client = new xde.client.XdeClient(new xsm2.XsmClient("plugins"));
            Assert.Contains(xde.client.hand.PluginFactory.pluginName, client.loadPlugins());
        }

        /// <summary>A hand of five fingers of four bones.</summary>
        static XdeHandParameters.UnityHandParameters Hand(double palmRadius)
        {
            var hand = new XdeHandParameters.UnityHandParameters { hPalmRoot = Displacement.identity, palmRadius = palmRadius, palmMass = 0.4 };
            for (int i = 0; i < 5; i++)
            {
                hand.fingers[i] = new XdeHandParameters.UnityFingerParameters { hFingerPalm = Displacement.identity };
                // Each finger's bones shrink by 0.005 from the root: lengths 0.03, 0.025, 0.02 and
                // 0.015 for j from 0 to 3.
                for (int j = 0; j < 4; j++)
                    hand.fingers[i].fingerBones[j] = new XdeHandParameters.UnityFingerBoneParameters { length = 0.03 - 0.005 * j, radius = 0.008, mass = 0.01 };
            }
            return hand;
        }

        [Fact]
        public void Hand_parameters_are_sent_to_the_server_and_the_hand_it_uses_comes_back()
        {
            Serve();
            Add<XdeScene>("World");
            var parameters = Add<XdeHandParameters>("Right hand");
            // With intern mode the component sends internalParams, which is why the server logs
            // updateParams(intern below.
            parameters.generatorMode = hand_parameters_generator.intern;
            parameters.internalParams = Hand(0.04);
            Start();

            // These values are changed after Start, so the server's 0.05 and 0.021 checked below
            // come from the update call and not from the scene's start, which sent 0.04.
            parameters.internalParams.palmRadius = 0.05;
            parameters.internalParams.fingers[1].fingerBones[2].length = 0.021;
            Await(parameters.UpdateParamsAsync());

            Assert.True(ServerLogged("HandParameters", "updateParams(intern"));
            var copy = OnServer(parameters.Component.ClientComponent).p_internal_params;
            Assert.Equal(0.05, copy.palm_radius);
            Assert.Equal(0.021, copy.fingers[1].finger_bones[2].length);
            // The count shows the server's copy holds all five fingers built by Hand, not only the
            // edited one.
            Assert.Equal(5, copy.fingers.Count);
            // The local parameters still hold the edits after the server's answer is taken back.
            Assert.Equal(0.05, parameters.internalParams.palmRadius);
            Assert.Equal(0.021, parameters.internalParams.fingers[1].fingerBones[2].length);
        }

        [Fact]
        public void The_hand_xml_file_of_a_leap_device_is_asked_of_the_server()
        {
            Serve();
            Add<XdeScene>("World");
            var leap = Add<XdeLeapSkeletonDevice>("Leap");
            leap.handSide = xde_types.leap_hands.leap_lefthand;
            // The file goes under the per-test temporary directory, which Dispose deletes with all
            // its content.
            leap.xmlFileName = System.IO.Path.Combine(dir, "left_hand.xml");
            Start();

            Await(leap.GenerateHandXmlFileAsync());

            // The log line must hold the exact path that was set, so the server was asked with
            // this file name.
            Assert.True(ServerLogged("LeapSkeletonDevice", "generateHandXmlFile(" + leap.xmlFileName + ")"));
            // leap_lefthand on the client has to appear as p_is_left on the server's copy.
            Assert.True(OnServer((xde.client.hand.LeapSkeletonDevice)leap.UnityComponent.ICComponent).p_is_left);
        }
    }
}
