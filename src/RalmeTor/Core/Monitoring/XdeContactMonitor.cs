using System;
using xde;
using RalmeTor.Core.Component;
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using xde_types.core;

#pragma warning disable 618

namespace RalmeTor.Core.Monitoring
{

    /// <summary>
    /// Monitors contact between bodies. User can specify to monitor layer pairs, body pairs, or all collisions with one body. 
    /// </summary>
    [AddComponentMenu("")]
    [Obsolete("Use XdeContactsMonitor and collision groups")]
    public class XdeContactMonitor : MonoBehaviour
    {
        /// <summary>
        /// The layers to monitor.
        /// </summary>
        public XdeLayers layers;

        /// <summary>
        /// Specifies if reporting is per layer, between two colliding bodies or for one colliding body.
        /// </summary>
        /// <remarks>
        /// <para> When mode set to monitorLayerPair, events OnCollisionStart and OnCollisionEnd will be raised for collisions of layer pair [layerA, layerB]. </para>
        /// <para> When mode set to monitorBodyPair, events OnCollisionStart and OnCollisionEnd will be raised for collisions of body [bodyA, bodyB]. </para>
        /// <para> When mode set to monitorOneBody, events OnCollisionStart and OnCollisionEnd will be raised for collisions of all bodies contacting bodyA. </para>
        /// </remarks>
        public MonitorMode mode = MonitorMode.LayerPair;
        /// <summary>
        ///Layer of one body in the layer pair to monitor
        /// </summary>
        public int layerA = 0;
        /// <summary>
        ///Layer of the other body in the layer pair to monitor
        /// </summary>
        public int layerB = 0;
        /// <summary>
        ///First body in the body pair to monitor
        /// </summary>
        public XdeBody bodyA = null;
        /// <summary>
        ///Second body in the body pair to monitor
        /// </summary>
        public XdeBody bodyB = null;

        public delegate void CollisionEventHandler();
        /// <summary>
        /// Event raised on frame where collision starts.
        /// </summary>
        public event CollisionEventHandler OnCollisionStart;

        public delegate void BodyCollisionEventHandler(XdeBody body);
        /// <summary>
        /// Event raised on frame for each colliding body with the monitored body at the start of collision.
        /// </summary>
        public event BodyCollisionEventHandler OnBodyCollisionStart;
        /// <summary>
        /// Event raised on last frame before collision ends.
        /// </summary>
        public event CollisionEventHandler OnCollisionEnd;
        /// <summary>
        /// Event raised on frame for each body that was in collision with monitored body after collision ends.
        /// </summary>
        public event BodyCollisionEventHandler OnBodyCollisionEnd;

        public delegate void BodyCollisionHandler(XdeBody body);
        /// <summary>
        /// Event raised on frame for each colliding body with the monitored body.
        /// </summary>
        public event BodyCollisionHandler OnBodyCollided;


        public delegate void LayerPairCollisionHandler(contact_layerpair p);
        /// <summary>
        /// Event raised on frame where collision happens between layers.
        /// </summary>
        public event LayerPairCollisionHandler OnLayerCollision;

        public delegate void BodyPairCollisionHandler(contact_bodypair p);
        /// <summary>
        /// Event raised on frame where collision happens between bodies.
        /// </summary>
        public event BodyPairCollisionHandler OnBodyCollision;

        /// <summary>
        /// -1 means not resolved. CheckPair rejects everything while idA is -1. An idB of -1
        /// matches any pair that contains idA.
        /// </summary>
        long idA = -1, idB = -1;

        /// <summary>
        /// This ensures OnCollisionStart fires once when matching starts and OnCollisionEnd fires
        /// once when it stops.
        /// </summary>
        bool collisionHappened = false;
        bool idConfigured = false;

        List<XdeBody> collidedBodies = new List<XdeBody>();
        List<XdeBody> formerCollidedBodies = new List<XdeBody>();

        void Reset()
        {
            layers = GetComponent<XdeLayers>();
        }

        XsmSceneManager sceneManager;

        void Start()
        {
            // Requires an XdeScene in the scene whose UnityComponent is a UCScene. Otherwise this
            // line throws.
            sceneManager = (FindObjectOfType<XdeScene>().UnityComponent as UCScene).Manager;
        }

        bool initialized = false;
        /// <summary>
        /// Subscribes only once the layer matrix has a client component. Update keeps calling this
        /// until it succeeds.
        /// </summary>
        private void RegisterEvents()
        {
            if (this.initialized) return;
            if (layers?.LayerMatrix?.ClientComponent == null) return;

            layers.LayerMatrix.OnReadContacts += ProcessContacts;
            this.initialized = true;
        }

        private void UnregisterEvents()
        {
            if (!this.initialized) return;
            if (layers?.LayerMatrix != null)
            {
                layers.LayerMatrix.OnReadContacts -= ProcessContacts;
            }
            this.initialized = false;
        }

        void Update()
        {
            // When the client component goes away, the subscription is dropped and initialized is
            // cleared. A later client is then picked up by RegisterEvents.
            if (!this.initialized)
                RegisterEvents();
            else if (layers?.LayerMatrix?.ClientComponent == null)
            {
                this.UnregisterEvents();
            }
        }

        private void OnDestroy()
        {
            UnregisterEvents();
        }

        /// <summary>
        /// Lets this script reread body id's in cases where body destroys and newbody id's are being set.
        /// </summary>
        public void ResetId()
        {
            // Ids are resolved lazily by GetID on the next contact report.
            idConfigured = false;
        }

        /// <summary>
        /// Sets the layer matrix
        /// </summary>
        /// <param name="layers"></param>
        public void SetLayers(XdeLayers layers)
        {
            // Unsubscribes from the old matrix before switching. The next Update subscribes to the
            // new one.
            this.UnregisterEvents();
            this.layers = layers;
        }

        void ProcessContacts(contact_events points)
        {
            GetID();

            switch (mode)
            {
                case MonitorMode.LayerPair:
                    for (int i = 0; i < points.layer_pairs.Count; i++)
                    {
                        contact_layerpair layerPair = points.layer_pairs[i];
                        // Only the first matching layer pair in a report raises OnLayerCollision.
                        if (CheckPair(layerPair.layer_A, layerPair.layer_B))
                        {
                            if (OnLayerCollision != null) OnLayerCollision(layerPair);
                            if (!collisionHappened)
                            {
                                if (OnCollisionStart != null) OnCollisionStart();
                                collisionHappened = true;
                            }
                            // Returning skips the end block below. OnCollisionEnd therefore fires
                            // only on a report with no match.
                            return;
                        }
                    }
                    break;
                case MonitorMode.BodyPair:
                    for (int i = 0; i < points.layer_pairs.Count; i++)
                    {
                        contact_layerpair layerPair = points.layer_pairs[i];
                        for (int j = 0; j < layerPair.body_pairs.Count; j++)
                        {
                            if (CheckPair(layerPair.body_pairs[j].body_i, layerPair.body_pairs[j].body_j))
                            {
                                if (OnBodyCollision != null) OnBodyCollision(layerPair.body_pairs[j]);
                                if (!collisionHappened)
                                {
                                    if (OnCollisionStart != null) OnCollisionStart();
                                    collisionHappened = true;
                                }
                                return;
                            }
                        }
                    }
                    break;
                case MonitorMode.Body:
                    // Per-body start and end events come from comparing this report's partners
                    // with the previous report's.
                    int collidedCount = 0;
                    collidedBodies.Clear();
                    for (int i = 0; i < points.layer_pairs.Count; i++)
                    {
                        contact_layerpair layerPair = points.layer_pairs[i];
                        for (int j = 0; j < layerPair.body_pairs.Count; j++)
                        {
                            if (CheckPair(layerPair.body_pairs[j].body_i, layerPair.body_pairs[j].body_j))
                            {
                                if (OnBodyCollision != null) OnBodyCollision(layerPair.body_pairs[j]);

                                XdeBody collidedBody;
                                // The partner is whichever side of the pair is not idA.
                                if (idA == layerPair.body_pairs[j].body_i)
                                    collidedBody = sceneManager.GetBody((xde.client.core.Body)sceneManager.Client.getComponent(layerPair.body_pairs[j].body_j));
                                else
                                    collidedBody = sceneManager.GetBody((xde.client.core.Body)sceneManager.Client.getComponent(layerPair.body_pairs[j].body_i));
                                collidedBodies.Add(collidedBody);

                                if (OnBodyCollided != null)
                                    OnBodyCollided(collidedBody);

                                // formerCollidedBodies holds the previous report's partners. A
                                // body that shows up in several pairs of one report raises
                                // OnBodyCollided, and OnBodyCollisionStart if it is new, once per
                                // pair.
                                if (!formerCollidedBodies.Contains(collidedBody))
                                {
                                    if (OnBodyCollisionStart != null)
                                        OnBodyCollisionStart(collidedBody);
                                }

                                if (!collisionHappened)
                                {
                                    if (OnCollisionStart != null) OnCollisionStart();
                                    collisionHappened = true;
                                }
                                collidedCount++;
                            }
                        }
                    }
                    //have to check each body that was colliding to see if it still is and if not throw event
                    for (int i = 0; i < formerCollidedBodies.Count; i++)
                    {
                        // A body present in the previous report but not in this one gets
                        // OnBodyCollisionEnd.
                        if (!collidedBodies.Contains(formerCollidedBodies[i]))
                        {
                            if (OnBodyCollisionEnd != null)
                            {
                                OnBodyCollisionEnd(formerCollidedBodies[i]);
                            }
                        }
                    }
                    //reset collidedBodies to formerCollidedBodies
                    //need to hard copy the bodyies and not item reference
                    formerCollidedBodies.Clear();
                    // The lists must stay separate because collidedBodies is cleared at the start
                    // of the next call.
                    formerCollidedBodies.AddRange(collidedBodies.ToArray());
                    // This return comes after the former-body bookkeeping, so end events for
                    // departed partners still fire while others keep touching.
                    if (collidedCount > 0) return;
                    break;
            }
            // Reached only when nothing matched in this report.
            if (collisionHappened)
            {
                if (OnCollisionEnd != null) OnCollisionEnd();
                collisionHappened = false;
            }
        }

        void GetID()
        {
            if (!idConfigured)
            {
                switch (mode)
                {
                    case MonitorMode.LayerPair:
                        // Layer indices are used directly as ids and compared with layer_A and
                        // layer_B.
                        idA = layerA;
                        idB = layerB;
                        break;
                    case MonitorMode.BodyPair:
                        // A disabled body leaves its id at its previous value. While idB is still
                        // unset, matching is off and the ids are looked up again on the next report.
                        if (XdeBehaviour.EnabledInHierarchy(bodyA))
                        {
                            idA = bodyA.UnityComponent.ICComponent.getId();
                        }

                        if (XdeBehaviour.EnabledInHierarchy(bodyB))
                        {
                            idB = bodyB.UnityComponent.ICComponent.getId();
                        }
                        if (idB == -1)
                        {
                            idA = -1;
                            return;
                        }
                        break;
                    case MonitorMode.Body:
                        if (XdeBehaviour.EnabledInHierarchy(bodyA))
                        {
                            idA = bodyA.UnityComponent.ICComponent.getId();
                        }
                        // Matches every pair that contains bodyA.
                        idB = -1;
                        break;
                }
                // This is set even if a body was disabled, unless idB is still unset in BodyPair
                // mode. Ids are not looked up again until ResetId.
                idConfigured = true;
            }
        }

        bool CheckPair(long li, long lj)
        {
            // The match is order-independent. With idA 3 and idB 7, both (3,7) and (7,3) match.
            if (idA == -1) return false;//nothing to check
            if (idB == -1) return ((idA == li) || (idA == lj));
            return ((li == idA && lj == idB) || (li == idB && lj == idA));
        }

        /// <summary>
        /// Specifies if reporting is per layer, between two colliding bodies or for one colliding body.
        /// </summary>
        public enum MonitorMode
        {
            /// <summary>
            /// Report collision between layers
            /// </summary>
            LayerPair,
            /// <summary>
            /// Report collision between bodies
            /// </summary>
            BodyPair,
            /// <summary>
            /// Report collision between for one body
            /// </summary>
            Body
        };
    }
}
