using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Interact.Ergonomics;
using Interact.Immersion.Avatar;
using Interact.Server;
using Interact.Simulation;
using RalmeTor.Core;
using RalmeTor.Human;
using UnityEngine;
using UnityEngine.InputSystem;
using XdeNetwork;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Interact
{
    /// <summary>
    /// The ergonomic calibration as ErgoCalibration runs it, physics active: the first press shows the T-pose and
    /// waits; a press with a tracker lost refuses; a press with all trackers sets the user's height and mass from
    /// the eye height above the body and scales the avatar, then the calibration ends.
    /// </summary>
    public class CalibrationTests : Tests.Modules.ModuleScene, IDisposable
    {
        /// <summary>
        /// Clears the registered prefab so later tests do not load this panel.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose();
            PlayerLoop.AddResource("Prefabs/TPoseInstructions", null);
        }

        static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) { f.SetValue(target, value); return; }
            }
            // Naming the type as well as the field tells which object lacks it.
            throw new MissingFieldException(target.GetType().Name, field);
        }

        [Fact]
        public void CalibrationWaitsForTheTrackersThenSetsHeightAndMass()
        {
            // the simulation running on the server stand-in, a human manager with the manikin manager beside it
            Serve();
            var scene = Add<XdeScene>("World");
            // Physics is started explicitly below, once the server connection is seen.
            scene.autoStart = false;
            var humans = new GameObject("Humans");
            humans.AddComponent<XdeIdentity>();
            humans.AddComponent<XdeRPCApi>();
            var human = humans.AddComponent<XdeHumanManager>();
            human.AddUser();
            Add<RPMHumanSkinning>("Skinning", humans.transform);
            // Inactive while the manikin manager is added and its fields are set; activated once
            // they are in place.
            humans.SetActive(false);
            var manikins = humans.AddComponent<ManikinManager>();
            var bodyObject = new GameObject("Body");
            bodyObject.SetActive(false);
            var body = bodyObject.AddComponent<XdeFullBody>();
            // The body sits 0.1 m up, so the eye at 1.72 m is 1.62 m above it.
            body.transform.position = new Vector3(0, 0.1f, 0);
            var avatar = new GameObject("Avatar");
            Set(manikins, "m_avatar", avatar);
            Set(manikins, "m_body", body);
            humans.SetActive(true);
            bool connected = false;
            Boot();
            // The handler returns a completed task. Frames then runs frames until the flag is set.
            scene.OnServerConnection += () => { connected = true; return System.Threading.Tasks.Task.FromResult(0); };
            Assert.True(Frames(() => connected));
            Await(scene.StartPhysicAsync());
            var servers = new GameObject("Servers");
            // Inactive until StartServers has its server; AutoStart is off so the server does not
            // start on its own.
            servers.SetActive(false);
            servers.transform.SetParent(Add<InteractPhysicsManager>("Physics").transform, false);
            var server = servers.AddComponent<XdeServer>();
            server.AutoStart = false;
            Set(servers.AddComponent<StartServers>(), "m_xdeServer", server);
            servers.SetActive(true);

            var panel = Add<TPoseInstructionsPanel>("TPoseInstructions");
            var error = new GameObject("Error");
            error.transform.SetParent(panel.transform, false);
            Set(panel, "m_error", error);
            // The inactive template is registered as the resource; calibration shows its own copy,
            // found below as the panel that is not the template.
            panel.gameObject.SetActive(false);
            PlayerLoop.AddResource("Prefabs/TPoseInstructions", panel.gameObject);

            var eye = new GameObject("Eye").transform;
            eye.position = new Vector3(0, 1.72f, 0);
            var model = Add<MeshRenderer>("Model");
            // Hidden until calibration starts; the test expects it hidden again when calibration
            // ends.
            model.enabled = false;
            var trackers = new[] { new InputAction("Waist", InputActionType.Value, "Float"), new InputAction("LeftFoot", InputActionType.Value, "Float") };
            var press = new InputAction("Calibrate", InputActionType.Button, "Button");
            foreach (var action in trackers.Append(press)) action.Enable();
            // Only the waist is tracked for now, so the next press is refused for the left foot.
            trackers[0].Simulate(1f);

            var go = new GameObject("ErgoCalibration");
            go.SetActive(false);
            var calibration = go.AddComponent<ErgoCalibration>();
            Set(calibration, "m_humanManager", human);
            Set(calibration, "m_manikinManager", manikins);
            Set(calibration, "m_calibrationEvent", InputActionReference.Create(press));
            Set(calibration, "m_avatar", avatar);
            Set(calibration, "m_eye", eye);
            Set(calibration, "m_body", body);
            Set(calibration, "m_leftController", new GameObject("LeftController").transform);
            Set(calibration, "m_rightController", new GameObject("RightController").transform);
            Set(calibration, "m_models", new[] { model });
            // Each tracker action becomes one tracking state, in the order of the array.
            Set(calibration, "m_trackingStates", trackers.Select(InputActionReference.Create).ToList());
            go.SetActive(true);
            bool finished = false;
            calibration.OnCalibrationFinished += () => finished = true;

            // NotCalibrating -> Calibrating: the T-pose instructions and the models show
            calibration.StartCalibration().GetAwaiter().GetResult();
            Assert.True(CalibrationManager.CalibrationStarted);
            Assert.True(model.enabled);
            var shown = Object.FindObjectsOfType<TPoseInstructionsPanel>(true).Single(p => p != panel);

            // one tracker not seen: refused, the failure shows, still calibrating
            var refused = Assert.Throws<MissingTrackerException>(() => calibration.StartCalibration().GetAwaiter().GetResult());
            // The message names only the tracker that is missing, by its display name.
            Assert.Contains("Left Foot", refused.GetErrorMessage());
            Assert.DoesNotContain("Waist", refused.GetErrorMessage());
            Assert.True(shown.transform.Find("Error").gameObject.activeSelf);
            Assert.True(CalibrationManager.CalibrationStarted);

            // all trackers: eye 1.62 m above the body gives 1.75 m and 22 x 1.75² kg; the avatar scaled to the eye
            trackers[1].Simulate(1f);
            press.Simulate(1f);
            Assert.Equal(1.75, human.users[0].height, 4);
            // 22 x 1.75² = 67.375 kg.
            Assert.Equal(22 * 1.75 * 1.75, human.users[0].mass, 3);
            // The avatar's height scales by 1.62 / 1.72 ≈ 0.942.
            Assert.Equal(1.62f / 1.72f, avatar.transform.localScale.y, 4);
            Assert.False(model.enabled);
            Assert.False(CalibrationManager.CalibrationStarted);
            Assert.True(finished);
        }
    }
}
