/*
 * Turns each batch of contact points published by a collision groups monitor into start,
 * per-contact and end events for one group pair, one body pair or one body. ProcessContacts is
 * hooked to the monitor's OnReadContacts lazily from Update. It is unhooked on destroy or when
 * SetMonitor swaps monitors, so a new monitor is picked up on the next frame. Each batch first
 * resolves the watched ids through GetID, then CheckPair filters pairs against them.
 * collisionHappened carries state across batches, so OnCollisionStart fires once on the first
 * matching batch and OnCollisionEnd once on the first batch with no match.
 */
using System.Collections.Generic;
using UnityEngine;
using xde_types.core;
using RalmeTor.Core;

namespace RalmeTor.Core.Collision.Monitoring
{
    /// <summary>
    /// This <see cref="MonoBehaviour"/> is a utility that allows to monitor a simulation's contact points locally.
    /// It requires a Xde Collision Groups Monitor to read contacts.
    /// </summary>
    [AddComponentMenu("XDE/Monitoring/Xde Contacts Monitor")]
    public class XdeContactsMonitor : MonoBehaviour
    {
        /// <summary>
        /// Chooses which events ProcessContacts can raise: OnGroupCollision only in GroupPair,
        /// OnBodyCollision in BodyPair and Body, and the per-body start, end and collided events
        /// only in Body; OnCollisionStart and OnCollisionEnd are raised in every mode.
        /// </summary>
        public enum MonitorMode
        {
            /// <summary>
            /// Monitors contacts between two <see cref="XdeCollisionGroup"/>.
            /// </summary>
            GroupPair,
            /// <summary>
            /// Monitors contacts between two <see cref="XdeBody"/>.
            /// </summary>
            BodyPair,
            /// <summary>
            /// Monitors contacts on any given <see cref="XdeBody"/>.
            /// </summary>
            Body
        }

        /// <summary>
        /// Read only when RegisterEvents subscribes, so assigning this field directly after
        /// subscription leaves the handler on the old monitor, whereas SetMonitor moves it.
        /// </summary>
        public XdeCollisionGroupsMonitor monitor;

        public MonitorMode mode;

        /// <summary>
        /// Used only in GroupPair mode, where GetID turns both groups into ids through the rule
        /// set.
        /// </summary>
        public XdeCollisionGroup groupA;
        public XdeCollisionGroup groupB;

        /// <summary>
        /// bodyA is read in BodyPair and Body modes, bodyB only in BodyPair; a body not enabled in
        /// the hierarchy leaves its id unset.
        /// </summary>
        public XdeBody bodyA;
        public XdeBody bodyB;

        #region generic events

        public delegate void CollisionEventHandler();
        public delegate void BodyCollisionEventHandler(XdeBody body);

        #endregion

        #region Body to Body events
        public delegate void GroupPairCollisionHandler(contact_grouppair p);
        public delegate void BodyPairCollisionHandler(contact_bodypair p);

        public event CollisionEventHandler OnCollisionStart;
        public event BodyCollisionEventHandler OnBodyCollisionStart;
        public event CollisionEventHandler OnCollisionEnd;
        public event BodyCollisionEventHandler OnBodyCollisionEnd;
        #endregion

        #region Body only events

        public delegate void BodyCollisionHandler(XdeBody body);

        public event BodyCollisionHandler OnBodyCollided;

        #endregion

        /// <summary>
        /// event called whenever a contact point is detected between the two bodies specified.
        /// </summary>
        public event BodyPairCollisionHandler OnBodyCollision;

        /// <summary>
        /// event called whenever a contact point is detected between the two groups specified.
        /// </summary>
        public event GroupPairCollisionHandler OnGroupCollision;

        /// <summary>
        /// Watched ids, -1 meaning unset: -1 in idA makes every check fail, -1 in idB makes
        /// CheckPair accept any pair touching idA.
        /// </summary>
        private long idA = -1; 
        private long idB = -1;

        /// <summary>
        /// True from the OnCollisionStart of a run of matching batches until its OnCollisionEnd.
        /// </summary>
        private bool collisionHappened = false;
        private bool idConfigured = false;

        private bool initialized;

        /// <summary>
        /// Other bodies touching bodyA in the current and the previous Body-mode batch; comparing
        /// the two lists yields the per-body start and end events.
        /// </summary>
        private List<XdeBody> collidedBodies = new List<XdeBody>();
        private List<XdeBody> formerCollidedBodies = new List<XdeBody>();

        private XsmSceneManager sceneManager;

        private XdeCollisionRuleSet ruleSet;

        /// <summary>
        /// Editor reset: takes a collision groups monitor from the same GameObject when none is
        /// assigned.
        /// </summary>
        void Reset()
        {
            if (monitor == null) {
                monitor = GetComponent<XdeCollisionGroupsMonitor>();
            }
        }

        void Start ()
        {
            ruleSet = FindObjectOfType<XdeCollisionRuleSet>();
            // The scene manager is needed in Body mode to turn a contact's component id back into
            // an XdeBody.
            sceneManager = (FindObjectOfType<XdeScene>().UnityComponent as Component.UCScene).Manager;
        }

        private void RegisterEvents()
        {
            // Runs every frame from Update, so the initialized flag keeps the handler from being
            // added twice; with no monitor it simply retries next frame.
            if (initialized || monitor == null)
                return;

            monitor.OnReadContacts += ProcessContacts;

            initialized = true;
        }

        private void UnregisterEvents()
        {
            if (!initialized)
                return;

            if (monitor != null)
                monitor.OnReadContacts -= ProcessContacts;

            initialized = false;
        }

        void Update()
        {
            RegisterEvents();
        }

        void OnDestroy()
        {
            UnregisterEvents();
        }

        /// <summary>
        /// Will need to be called to recompute IDs.
        /// </summary>
        public void ResetId()
        {
            // Makes the next batch reread ids in GetID; needed after mode, groups or bodies
            // change, since ids are otherwise cached.
            idConfigured = false;
        }

        public void SetMonitor(XdeCollisionGroupsMonitor monitor)
        {
            // Detaches from the old monitor first; the next Update subscribes to the new one.
            UnregisterEvents();
            this.monitor = monitor;
        }

        private void ProcessContacts(group_contact_events points)
        {
            // Ids are resolved lazily on each batch until GetID marks them configured.
            GetID();

            switch (mode)
            {
                case MonitorMode.GroupPair:
                    for (int i = 0; i < points.group_pairs.Count; i++)
                    {
                        contact_grouppair p = points.group_pairs[i]; 
                        // Only the first matching group pair raises OnGroupCollision; the return
                        // also skips the end check below, so the collision stays open.
                        if (CheckPair(p.groupA, p.groupB))
                        {
                            if (OnGroupCollision != null)
                                OnGroupCollision.Invoke(p);

                            if (!collisionHappened)
                            {
                                if (OnCollisionStart != null)
                                    OnCollisionStart.Invoke();
                                collisionHappened = true;
                            }
                            return;
                        }
                    }
                    break;
                case MonitorMode.BodyPair:
                    // Same as GroupPair but over every body pair of every group pair; the first
                    // match raises OnBodyCollision and returns.
                    for (int i = 0; i < points.group_pairs.Count; i++)
                    {
                        contact_grouppair p = points.group_pairs[i];
                        for (int j = 0; j < p.body_pairs.Count; j++)
                            if (CheckPair(p.body_pairs[j].body_i, p.body_pairs[j].body_j))
                            {
                                if (OnBodyCollision != null)
                                    OnBodyCollision.Invoke(p.body_pairs[j]);

                                if (!collisionHappened)
                                {
                                    if (OnCollisionStart != null)
                                        OnCollisionStart.Invoke();
                                    collisionHappened = true;
                                }
                                return;
                            }
                    }
                    break;
                case MonitorMode.Body:
                    int count = 0;

                    // Rebuilt every batch; each matching body pair adds the body on the far side
                    // of bodyA, so a body touching in several pairs is added several times.
                    collidedBodies.Clear();

                    for (int i = 0; i < points.group_pairs.Count; i++)
                    {
                        contact_grouppair p = points.group_pairs[i];
                        for (int j = 0; j < p.body_pairs.Count; j++)
                            if (CheckPair(p.body_pairs[j].body_i, p.body_pairs[j].body_j))
                            {
                                if (OnBodyCollision != null)
                                    OnBodyCollision.Invoke(p.body_pairs[j]);

                                XdeBody body;
                                // CheckPair matched with idB unset, so one side is bodyA; the id
                                // of the other side is resolved to its XdeBody through the client
                                // and the scene manager.
                                if (idA == p.body_pairs[j].body_i)
                                    body = sceneManager.GetBody((xde.client.core.Body)sceneManager.Client.getComponent(p.body_pairs[j].body_j));
                                else
                                    body = sceneManager.GetBody((xde.client.core.Body)sceneManager.Client.getComponent(p.body_pairs[j].body_i));

                                collidedBodies.Add(body);

                                if (OnBodyCollided != null)
                                    OnBodyCollided.Invoke(body);

                                // A body absent from the previous batch has just started touching.
                                if (!formerCollidedBodies.Contains(body) && OnBodyCollisionStart != null)
                                    OnBodyCollisionStart.Invoke(body);

                                if (!collisionHappened)
                                {
                                    if (OnCollisionStart != null)
                                        OnCollisionStart.Invoke();
                                    collisionHappened = true;
                                }
                                count++;
                            }
                    }

                    // Bodies touched in the previous batch but not in this one raise
                    // OnBodyCollisionEnd.
                    for (int i = 0; i < formerCollidedBodies.Count; i++)
                    {
                        if (!collidedBodies.Contains(formerCollidedBodies[i]) && OnBodyCollisionEnd != null)
                            OnBodyCollisionEnd.Invoke(formerCollidedBodies[i]);
                    }

                    formerCollidedBodies.Clear();
                    // This batch becomes the previous one for the next comparison.
                    formerCollidedBodies.AddRange(collidedBodies.ToArray());

                    // Any match keeps the collision open; with none, control falls through to the
                    // end check.
                    if (count > 0) //if the contact is from the monitored body
                        return;
                    break;
            }

            // Reached only when nothing matched, and closes an open collision once. Example:
            // batches with match, match, none raise Start on the first, nothing on the second and
            // End on the third.
            if (collisionHappened)
            {
                if (OnCollisionEnd != null)
                    OnCollisionEnd.Invoke();
                collisionHappened = false;
            }
        }

        private void GetID()
        {
            // Without a rule set, idConfigured stays false and the ids keep their values,
            // initially -1, so nothing matches and the lookup is retried on every batch.
            if (ruleSet == null)
                return;

            if (!idConfigured)
            {
                switch (mode)
                {
                    case MonitorMode.GroupPair:
                        idA = ruleSet.GroupId(groupA);
                        idB = ruleSet.GroupId(groupB);
                        break;
                    case MonitorMode.BodyPair:
                        if (XdeBehaviour.EnabledInHierarchy(bodyA))
                            idA = bodyA.UnityComponent.ICComponent.getId();
                        if (XdeBehaviour.EnabledInHierarchy(bodyB))
                            idB = bodyB.UnityComponent.ICComponent.getId();
                        // A missing second body clears idA and returns before idConfigured is set,
                        // so BodyPair matches nothing and GetID retries on the next batch.
                        if (idB == -1)
                        {
                            idA = -1;
                            return;
                        }
                        break;
                    case MonitorMode.Body:
                        if (XdeBehaviour.EnabledInHierarchy(bodyA))
                            idA = bodyA.UnityComponent.ICComponent.getId();
                        // Body mode leaves idB unset so CheckPair accepts bodyA on either side of
                        // a pair.
                        idB = -1;
                        break;
                }
                idConfigured = true;
            }
        }

        /// <summary>
        /// Matches an unordered pair of ids against the watched ones. With idA=5 and idB=9, (9,5)
        /// and (5,9) match and (5,7) does not; with idB=-1, (7,5) matches as well.
        /// </summary>
        private bool CheckPair(long li, long lj)
        {
            if (idA == -1)
                return false;

            if (idB == -1)
            {
                return (idA == li || idA == lj);
            }
            return ((li == idA && lj == idB) || (li == idB && lj == idA));
        }
    }
}
