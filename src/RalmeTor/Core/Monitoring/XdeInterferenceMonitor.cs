/*
 * Turns each interference report from a layer matrix into events, filtered by one of three modes:
 * a pair of layers, a pair of bodies, or everything touching one body. Update subscribes to
 * layers.LayerMatrix.OnNewInterference once the matrix has a client component and unsubscribes if
 * that component goes away, so the subscription follows its lifetime. Layer numbers or body ids
 * are looked up on the first report and cached until ResetId. interferenceHappened carries state
 * across reports, so OnInterferenceStart fires on the first matching report after none and
 * OnInterferenceEnd on the first report with no match.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace RalmeTor.Core.Monitoring {

  [AddComponentMenu("")]
  [Obsolete( "Use XdeInterferencesMonitor and collision groups")]
  public class XdeInterferenceMonitor : MonoBehaviour {
    public delegate void InterferenceEventHandler();
    public delegate void BodyInterferenceEventHandler( XdeBody body);
    public delegate void BodyInterferenceHandler( XdeBody body);
    public delegate void BodyPairInterferenceHandler( UCLayerMatrix.InterferenceInfo i);
    public delegate void LayerPairCollisionHandler( UCLayerMatrix.InterferenceInfo i);
    public event InterferenceEventHandler OnInterferenceStart;
    public event InterferenceEventHandler OnInterferenceEnd;
    public event BodyInterferenceEventHandler OnBodyInterferenceStart;
    public event BodyInterferenceEventHandler OnBodyInterferenceEnd;
    public event BodyInterferenceHandler OnBodyInterfered;
    public event BodyPairInterferenceHandler OnBodyInterference;
    public event LayerPairCollisionHandler OnLayerCollision;

    public enum MonitorMode {
      LayerPair,
      BodyPair,
      Body
    }

        public XdeLayers layers;
        public MonitorMode mode = MonitorMode.LayerPair;

        public int layerA;
        public int layerB;
        public XdeBody bodyA;
        public XdeBody bodyB;

        /// <summary>
        /// -1 is the unset value; in Body mode idB stays -1 and is not used.
        /// </summary>
        long idA = -1;
        long idB = -1;
        private bool interferenceHappened = false;
        private List<XdeBody> interferedBodies = new List<XdeBody>();
        /// <summary>
        /// The bodies that touched bodyA in the previous report, compared against interferedBodies
        /// to raise per-body start and end events.
        /// </summary>
        private List<XdeBody> formerInterferedBodies = new List<XdeBody>();
        private bool idConfigured = false;

        private bool initialized=false;

        void Reset() {
            layers = GetComponent<XdeLayers>();
        }

        private void RegisterEvents() {
            // Subscription waits until layers, its LayerMatrix and that matrix's client component
            // all exist.
            if( initialized || layers?.LayerMatrix?.ClientComponent == null)
                return;
            layers.LayerMatrix.OnNewInterference += ProcessInterferences;
            initialized = true;
        }

        void UnregisterEvents() {
            if( !initialized)
                return;
            if( layers?.LayerMatrix != null)
                layers.LayerMatrix.OnNewInterference -= ProcessInterferences;
            initialized = false;
        }

        void Update() {
            if( !initialized) {
                RegisterEvents();
                return;
            }
            // Dropping the subscription lets the next Update resubscribe once a client component
            // exists again.
            if( layers?.LayerMatrix?.ClientComponent == null) {
                UnregisterEvents();
            }
        }
        void OnDestroy() {
            UnregisterEvents();
        }

        public void ResetId() {
            idConfigured = false;
        }

        /// <summary>
        /// Unsubscribes from the old matrix before switching; Update subscribes to the new one on a
        /// later frame.
        /// </summary>
        public void SetLayers( XdeLayers layers) {
            UnregisterEvents();
            this.layers = layers;
        }

        void GetID () {
            // An id for a body not active in the hierarchy keeps its old value, and since
            // idConfigured is still set it is not looked up again until ResetId.
            if( !idConfigured) {
                switch( mode) {
                    case MonitorMode.LayerPair:
                        idA = layerA;
                        idB = layerB;
                        break;
                    case MonitorMode.BodyPair:
                        if( XdeBehaviour.EnabledInHierarchy( bodyA))
                            idA = bodyA.UnityComponent.ICComponent.getId();
                        if( XdeBehaviour.EnabledInHierarchy( bodyB))
                            idB = bodyB.UnityComponent.ICComponent.getId();
                        break;
                    case MonitorMode.Body:
                        if( XdeBehaviour.EnabledInHierarchy( bodyA))
                            idA = bodyA.UnityComponent.ICComponent.getId();
                        idB = -1;
                        break;
                }
                idConfigured = true;
            }
        }

        void ProcessInterferences( XSMList<UCLayerMatrix.InterferenceInfo> data) {
            GetID();
            // Body mode example: with B and C reported last time and C and D now, OnBodyInterfered
            // fires for C and D, OnBodyInterferenceStart for D and OnBodyInterferenceEnd for B.
            if( mode == MonitorMode.Body) {
                int bodyFound = 0;
                interferedBodies.Clear();
                foreach( var info in data) {
                    if( idA == info.body1.UnityComponent.ICComponent.getId() || idA == info.body2.UnityComponent.ICComponent.getId()) {
                        this.OnBodyInterference?.Invoke( info);
                        var otherBody = idA == info.body1.UnityComponent.ICComponent.getId() ? info.body2 : info.body1;
                        interferedBodies.Add( otherBody);
                        this.OnBodyInterfered?.Invoke( otherBody);
                        if( !formerInterferedBodies.Contains(otherBody)) {
                            this.OnBodyInterferenceStart?.Invoke( otherBody);
                        }
                        if( !interferenceHappened) {
                            this.OnInterferenceStart?.Invoke();
                            interferenceHappened = true;
                        }
                        bodyFound++;
                    }
                }
                for( int i = 0; i<formerInterferedBodies.Count; i++) {
                    if( !interferedBodies.Contains(formerInterferedBodies[i])) {
                        this.OnBodyInterferenceEnd?.Invoke( formerInterferedBodies[i]);
                    }
                }
                formerInterferedBodies.Clear();
                formerInterferedBodies.AddRange(this.interferedBodies.ToArray());
                // Any match skips the end check; with none, control falls through so
                // OnInterferenceEnd can fire.
                if( bodyFound > 0)
                    return;
            } else if( mode == MonitorMode.BodyPair) {
                foreach( var info in data) {
                    var id1 = info.body1.UnityComponent.ICComponent.getId();
                    var id2 = info.body2.UnityComponent.ICComponent.getId();
                    // The pair matches in either order, and the first match ends processing, so at
                    // most one OnBodyInterference fires per report.
                    if( (id1 == idA && id2== idB) || (id2 == idA && id1 == idB)) {
                        this.OnBodyInterference?.Invoke( info);
                        if( !interferenceHappened) {
                            this.OnInterferenceStart?.Invoke();
                            interferenceHappened = true;
                        }
                        return;
                    }
                }
            } else {
                foreach( var info in data) {
                    // Only layer references that belong to this monitor's layers are compared, and
                    // the layer pair matches in either order.
                    foreach( var l1 in info.body1.layers.refs) {
                        if( l1.matrix == this.layers) {
                            foreach ( var l2 in info.body2.layers.refs) {
                                if( l2.matrix == this.layers)
                                    if( (l1.layer == idA && l2.layer == idB) || (l1.layer == idB && l2.layer == idA)) {
                                        this.OnLayerCollision?.Invoke(info);
                                        if( !interferenceHappened) {
                                            this.OnInterferenceStart?.Invoke();
                                            interferenceHappened = true;
                                        }
                                        // Returning here skips the end check, so a matching report
                                        // never ends an interference.
                                        return;
                                    }
                            }
                        }
                    }
                }
            }
            // Reached only when no entry matched, which closes an interference that was open.
            if( interferenceHappened) {
                this.OnInterferenceEnd?.Invoke();
                interferenceHappened = false;
            }
            return;
        }
    }
}
