using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Interact.Ergonomics;
using Interact.Immersion;
using Interact.Immersion.Avatar;
using Interact.Server;
using Interact.Simulation;
using Interact.XdeExtension;
using RalmeTor.Core;
using RalmeTor.Hand;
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
    /// the eye height above the body and scales the avatar, then the calibration ends. And the hand's trackers as
    /// HandTrackingStateAttach swaps them when the tracking is lost and regained.
    /// </summary>
    public class CalibrationTests : Tests.Modules.ModuleScene, IDisposable
    {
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
            throw new MissingFieldException(target.GetType().Name, field);
        }

        [Fact]
        public void CalibrationWaitsForTheTrackersThenSetsHeightAndMass()
        {
            // the simulation running on the server stand-in, a human manager with the manikin manager beside it
            Serve();
            var scene = Add<XdeScene>("World");
            scene.autoStart = false;
            var humans = new GameObject("Humans");
            humans.AddComponent<XdeIdentity>();
            humans.AddComponent<XdeRPCApi>();
            var human = humans.AddComponent<XdeHumanManager>();
            human.AddUser();
            Add<RPMHumanSkinning>("Skinning", humans.transform);
            humans.SetActive(false);
            var manikins = humans.AddComponent<ManikinManager>();
            var bodyObject = new GameObject("Body");
            bodyObject.SetActive(false);
            var body = bodyObject.AddComponent<XdeFullBody>();
            body.transform.position = new Vector3(0, 0.1f, 0);
            var avatar = new GameObject("Avatar");
            Set(manikins, "m_avatar", avatar);
            Set(manikins, "m_body", body);
            humans.SetActive(true);
            bool connected = false;
            Boot();
            scene.OnServerConnection += () => { connected = true; return System.Threading.Tasks.Task.FromResult(0); };
            Assert.True(Frames(() => connected));
            Await(scene.StartPhysicAsync());
            var servers = new GameObject("Servers");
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
            panel.gameObject.SetActive(false);
            PlayerLoop.AddResource("Prefabs/TPoseInstructions", panel.gameObject);

            var eye = new GameObject("Eye").transform;
            eye.position = new Vector3(0, 1.72f, 0);
            var model = Add<MeshRenderer>("Model");
            model.enabled = false;
            var trackers = new[] { new InputAction("Waist", InputActionType.Value, "Float"), new InputAction("LeftFoot", InputActionType.Value, "Float") };
            var press = new InputAction("Calibrate", InputActionType.Button, "Button");
            foreach (var action in trackers.Append(press)) action.Enable();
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
            Assert.Contains("Left Foot", refused.GetErrorMessage());
            Assert.DoesNotContain("Waist", refused.GetErrorMessage());
            Assert.True(shown.transform.Find("Error").gameObject.activeSelf);
            Assert.True(CalibrationManager.CalibrationStarted);

            // all trackers: eye 1.62 m above the body gives 1.75 m and 22 x 1.75² kg; the avatar scaled to the eye
            trackers[1].Simulate(1f);
            press.Simulate(1f);
            Assert.Equal(1.75, human.users[0].height, 4);
            Assert.Equal(22 * 1.75 * 1.75, human.users[0].mass, 3);
            Assert.Equal(1.62f / 1.72f, avatar.transform.localScale.y, 4);
            Assert.False(model.enabled);
            Assert.False(CalibrationManager.CalibrationStarted);
            Assert.True(finished);
        }

        [Fact]
        public void TrackingLostAndRegainedAtOnceEndsWithTheLostHandTrackerDetached()
        {
            // the physics running on the server stand-in, a right hand device (inactive: no poses to send) and the
            // tracked and lost trackers
            Serve();
            var scene = Add<XdeScene>("World");
            scene.autoStart = false;
            Add<InteractPhysicsManager>("Physics");
            var deviceObject = new GameObject("Device");
            deviceObject.SetActive(false);
            var device = deviceObject.AddComponent<XdeOpenXRHandDevice>();
            var hand = new GameObject("Hand");
            hand.SetActive(false);
            var tracked = Add<XdeHandTracker>("Tracked", hand.transform);
            var lost = Add<XdeHandTracker>("Lost", hand.transform);
            var attach = hand.AddComponent<HandTrackingStateAttach>();
            Set(attach, "m_handDevice", device);
            Set(attach, "m_trackedHandTracker", tracked);
            Set(attach, "m_lostHandTracker", lost);
            hand.SetActive(true);
            bool connected = false;
            Boot();
            scene.OnServerConnection += () => { connected = true; return System.Threading.Tasks.Task.FromResult(0); };
            Assert.True(Frames(() => connected));
            Await(scene.StartPhysicAsync());
            string lostOps = "SkeletonTracker." + lost.Component.ClientComponent.getId() + ".operation.";
            Func<string, int> count = op => { lock (serverLog) return serverLog.Count(l => l.Contains(lostOps + op)); };
            var detaching = typeof(HandTrackingStateAttach).GetField("m_isDetaching", BindingFlags.Instance | BindingFlags.NonPublic);
            // not tracked at the start: the lost tracker is attached (its bone mapping is the attach's first call)
            Assert.True(Frames(() => count("setBoneMapping") == 1 && !(bool)detaching.GetValue(attach)));

            // the tracking lost, then regained before the detach has its answer
            var rightHand = new UnityEngine.XR.Hands.XRHandSubsystem().rightHand;
            typeof(XdeOpenXRHandDevice).GetMethod("OnTrackingLost", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(device, new object[] { rightHand });
            typeof(XdeOpenXRHandDevice).GetMethod("OnTrackingAcquired", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(device, new object[] { rightHand });

            Assert.True(Frames(() => count("setBoneMapping") == 2 && count("detach") == 1));
            lock (serverLog) Assert.Contains(lostOps + "detach", serverLog.Last(l => l.Contains(lostOps)));
        }
    }
}
