/*
 * Publishes whether a monitored hinge or prismatic joint is above the midpoint of its limits,
 * posting that boolean through XdeWebServicePost when it flips and on every simulation state
 * change. Start resolves the poster and the monitor, attaches to the XdeScene event and computes
 * the trigger value; Update then checks once per frame. Posting is skipped when permission is
 * denied or the joint's client component is not available yet.
 */
using UnityEngine;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core {

    [AddComponentMenu("XDE/Webservice/Xde WS UnitJoint Publisher")]
    public class XdeWSUnitJointPublisher : XdeWSDataPoster {
        /// <summary>
        /// Overwritten by Initialize with the midpoint of the joint limits, so a value set in the
        /// inspector does not last.
        /// </summary>
        public double triggerValue = 0.0;
        public XdeUnitJointMonitor monitor;
        private XdeScene xdeScene;
        private double maxValue = 1.0;
        private bool initialized = false;
        private bool isAbove = false;
        private bool previousIsAbove = false;
        private double minValue;

        /// <summary>
        /// Editor Reset hook: fills references and computes the trigger so it shows in the
        /// inspector.
        /// </summary>
        private void Reset() {
            webservicePoster = FindObjectOfType<XdeWebServicePost>();
            if (monitor == null) {
                monitor = GetComponent<XdeUnitJointMonitor>();
            }

            Initialize();
        }

        private void Start() {
            if (webservicePoster == null) {
                webservicePoster = FindObjectOfType<XdeWebServicePost>();
            }

            if (monitor == null) {
                monitor = GetComponent<XdeUnitJointMonitor>();
            }
            xdeScene = FindObjectOfType<XdeScene>();
            xdeScene.SimulationStateChangedEvent += new XdeScene.SimulationStateChangedHandler(SimulationStateChangedEvent);
            Initialize();
        }

        private void OnDestroy() {
            xdeScene.SimulationStateChangedEvent -= new XdeScene.SimulationStateChangedHandler(SimulationStateChangedEvent);
        }

        private void SimulationStateChangedEvent(SIMULATION_STATE state) {
            // forceRefresh posts the current side even when it has not changed.
            PostData(true);
        }

        private void Initialize() {
            // Sets initialized only after a successful run; an early return leaves it false, so
            // PostData tries again on later frames.
            if (initialized) {
                return;
            }

            if (monitor == null) {
                return;
            }

            XdeUnitJoint joint = monitor.targetJoint;

            if (joint == null) {
                return;
            }

            isAbove = false;
            var hingeJoint = joint as XdeHingeJoint;
            if (hingeJoint != null) {
                maxValue = hingeJoint.maxValue;
                minValue = hingeJoint.minValue;
            } else {
                var prismaticJoint = joint as XdePrismaticJoint;
                maxValue = prismaticJoint.maxValue;
                minValue = prismaticJoint.minValue;
            }
            // Example: limits -1.0 and 2.0 give a trigger of 0.5.
            triggerValue = (maxValue + minValue) / 2;
            initialized = true;
        }

        private void Update() {
            PostData();
        }

        private void PostData(bool forceRefresh = false) {
            // Lazy retry covers a monitor or joint that was missing at Start.
            if (!initialized) Initialize();

            if (!CheckPermission()) return;

            if (
                !initialized ||
                monitor?.targetJoint as XdeHingeJoint != null && (monitor.targetJoint as XdeHingeJoint).Component?.ClientComponent == null ||
                monitor?.targetJoint as XdePrismaticJoint != null && (monitor.targetJoint as XdePrismaticJoint).Component?.ClientComponent == null
                ) {
                return;
            }

            // Strictly greater, so a position equal to the trigger counts as below.
            isAbove = monitor.currentPosition > triggerValue;
            if (forceRefresh || isAbove != previousIsAbove) {
                // PostHttp sends the request and waits for the response before returning.
                webservicePoster.PostHttp(JsonContent(isAbove));
            }
            previousIsAbove = isAbove;
        }
    }
}
