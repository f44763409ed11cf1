/*
 * Posts this object's collision state as JSON to a web service. It posts whenever the state
 * changes between frames, and also on every simulation state change. Posting happens only while
 * the scene's simulation is ACTIVE and the permission check passes. The state is true when any
 * body monitored by the XdeColliderMonitor has at least one collider listed.
 */
using UnityEngine;
using RalmeTor.Core.Collision.Monitoring;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Webservice/Xde WS Collider Publisher")]
    public class XdeWSColliderPublisher : XdeWSDataPoster
    {
        public XdeColliderMonitor monitor = null;
        private XdeScene xdeScene = null;
        public bool currentState = false;
        /// <summary>
        /// The state from the previous check, used to detect a change.
        /// </summary>
        private bool previousState = false;

        private void Reset()
        {
            webservicePoster = GameObject.FindObjectOfType<XdeWebServicePost>();
            if(monitor == null) monitor = GetComponent<XdeColliderMonitor>();
        }

        protected override void Awake()
        {
            base.Awake();
            // Keeps a poster or monitor already assigned in the inspector. Each one is looked up
            // only when missing.
            if (webservicePoster == null) webservicePoster = GameObject.FindObjectOfType<XdeWebServicePost>();
            if (monitor == null) monitor = GetComponent<XdeColliderMonitor>();
            xdeScene = GameObject.FindObjectOfType<XdeScene>();
            // Awake expects an XdeScene in the scene. OnDestroy unsubscribes from the same
            // instance.
            xdeScene.SimulationStateChangedEvent += SimulationStateChangedEvent;
        }

        private void OnDestroy()
        {
            xdeScene.SimulationStateChangedEvent -= SimulationStateChangedEvent;
        }

        private void SimulationStateChangedEvent(SIMULATION_STATE state) {
            // A forced post still goes through the ACTIVE check in PostData. A change into a
            // non-ACTIVE state therefore posts nothing.
            PostData(true);
        }

        private void Update()
        {
            PostData(false);
        }

        private void PostData(bool forceRefresh = false)
        {
            if (!CheckPermission()) return;
            if (xdeScene.SimulationState != SIMULATION_STATE.ACTIVE) return;
            
            currentState = IsColliding();
            // Example: not colliding in the last frame and colliding now means currentState true
            // differs from previousState false, so it posts. In the next frame both are true and
            // nothing is posted.
            if (forceRefresh || (currentState != previousState))
            {
                webservicePoster.PostHttp(JsonContent(currentState));
            }
            // Updated even when nothing was posted, so one change causes only one post.
            previousState = currentState;
        }

        private bool IsColliding()
        {
            if (monitor == null) return false;
            // Returns at the first body with any collider listed. With no monitor, or no bodies,
            // the state is false.
            for(int i=0; i<monitor.BodyColliders.Count; i++) { 
                if(monitor.BodyColliders[i].colliders.Count > 0) return true;
            }
            return false;
        }
    }

}
