/*
 * Raises start, per-interference and end events when the interference lists from a collision
 * groups monitor involve a watched group pair, body pair or single body. ProcessInterferences is
 * attached lazily to OnNewInterference from Update and detached on destroy or in SetMonitor. Body
 * ids come from GetID and are cached until ResetId, while group pairs are matched by comparing the
 * collision group references each interfering body carries. interferenceHappened persists across
 * lists, so OnInterferenceStart fires on the first matching list and OnInterferenceEnd on the
 * first list without a match.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Core.Collision.Monitoring
{
    /// <summary>
    /// Utility that allows to monitor a simulation's interferences locally.
    /// Listens to the interferences reported by a collision groups monitor and checks for bodies and collision groups.
    /// </summary>
    [AddComponentMenu("XDE/Monitoring/Xde Interferences Monitor")]
    public class XdeInterferencesMonitor : MonoBehaviour
    {
        /// <summary>
        /// GroupPair compares groupA and groupB with the bodies' collision groups; BodyPair and
        /// Body compare component ids from GetID.
        /// </summary>
        public enum MonitorMode
        {
            GroupPair,
            BodyPair,
            Body
        }

        public XdeCollisionGroupsMonitor monitor;

        public MonitorMode mode;

        public XdeCollisionGroup groupA;
        public XdeCollisionGroup groupB;

        public XdeBody bodyA;
        public XdeBody bodyB;

        #region generic events

        public delegate void InterferenceEventHandler();
        public delegate void BodyInterferenceEventHandler(XdeBody body);

        #endregion

        #region GroupPair and BodyPair events
        /// <summary>
        /// Both handler types receive the whole InterferenceInfo that matched.
        /// </summary>
        public delegate void GroupPairCollisionHandler(XdeCollisionGroupsMonitor.InterferenceInfo i);
        public delegate void BodyPairInterferenceHandler(XdeCollisionGroupsMonitor.InterferenceInfo i);

        public event InterferenceEventHandler OnInterferenceStart;
        public event BodyInterferenceEventHandler OnBodyInterferenceStart;
        public event InterferenceEventHandler OnInterferenceEnd;
        public event BodyInterferenceEventHandler OnBodyInterferenceEnd;
        #endregion

        #region Body only events

        public delegate void BodyInterferenceHandler(XdeBody body);


        public event BodyInterferenceHandler OnBodyInterfered;

        #endregion

        /// <summary>
        /// event called whenever an interference is detected on the monitored bodies.
        /// </summary>
        public event BodyPairInterferenceHandler OnBodyInterference;

        /// <summary>
        /// event called whenever an interference is detected between the two groups specified.
        /// </summary>
        public event GroupPairCollisionHandler OnGroupCollision;

        /// <summary>
        /// -1 means unset; in Body mode idB stays -1 and only idA is compared.
        /// </summary>
        private long idA = -1;
        private long idB = -1;

        private bool interferenceHappened = false;
        private bool idConfigured = false;

        private bool initialized;

        /// <summary>
        /// Bodies interfering with bodyA in this and the previous Body-mode list; their difference
        /// gives the per-body start and end events.
        /// </summary>
        private List<XdeBody> interferedBodies = new List<XdeBody>();
        private List<XdeBody> formerInterferedBodies = new List<XdeBody>();

        void Reset()
        {
            if (monitor == null) {
                monitor = GetComponent<XdeCollisionGroupsMonitor>();
            }
        }

        private void RegisterEvents()
        {
            if (initialized || monitor == null)
                return;

            monitor.OnNewInterference += ProcessInterferences;

            initialized = true;
        }

        private void UnregisterEvents()
        {
            if (!initialized)
                return;

            if (monitor != null)
                monitor.OnNewInterference -= ProcessInterferences;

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
            // Makes the next list reread ids in GetID; needed after bodies or mode change.
            idConfigured = false;
        }

        public void SetMonitor(XdeCollisionGroupsMonitor monitor)
        {
            // Detaches from the old monitor first; the next Update subscribes to the new one.
            UnregisterEvents();
            this.monitor = monitor;
        }

        private void GetID()
        {
            // Runs only once a monitor is set; GroupPair has no case here because it needs no ids,
            // but it still marks ids as configured.
            if (!idConfigured && monitor != null)
            {
                switch (mode)
                {
                    case MonitorMode.BodyPair:
                        // A body not enabled in the hierarchy leaves its id unchanged, which is -1
                        // unless it was read before.
                        if (XdeBehaviour.EnabledInHierarchy(bodyA))
                            idA = bodyA.UnityComponent.ICComponent.getId();
                        if (XdeBehaviour.EnabledInHierarchy(bodyB))
                            idB = bodyB.UnityComponent.ICComponent.getId();
                        break;
                    case MonitorMode.Body:
                        if (XdeBehaviour.EnabledInHierarchy(bodyA))
                            idA = bodyA.UnityComponent.ICComponent.getId();

                        idB = -1;
                        break;
                }
                idConfigured = true;
            }
        }

        private void ProcessInterferences(XSMList<XdeCollisionGroupsMonitor.InterferenceInfo> data)
        {
            GetID();

            if (mode == MonitorMode.Body)
            {
                int count = 0;

                interferedBodies.Clear();

                // Each entry with bodyA on either side raises OnBodyInterference and records the
                // other body. Example: with idA=5, entries (5,8) and (3,5) record the bodies with
                // ids 8 and 3, and an entry (3,8) is skipped.
                foreach (var p in data)
                {
                    if (idA != p.body1.UnityComponent.ICComponent.getId() && idA != p.body2.UnityComponent.ICComponent.getId())
                        continue;

                    if (OnBodyInterference != null)
                        OnBodyInterference.Invoke(p);

                    XdeBody interfered = idA == p.body1.UnityComponent.ICComponent.getId() ? p.body2 : p.body1;

                    interferedBodies.Add(interfered);

                    if (OnBodyInterfered != null)
                        OnBodyInterfered.Invoke(interfered);

                    // Start for a body fires only if it was not in the previous list.
                    if (!formerInterferedBodies.Contains(interfered) && OnBodyInterferenceStart != null)
                        OnBodyInterferenceStart.Invoke(interfered);

                    if (!interferenceHappened)
                    {
                        if (OnInterferenceStart != null)
                            OnInterferenceStart.Invoke();
                        interferenceHappened = true;
                    }
                    count++;
                }

                // Bodies in the previous list but absent now end their interference.
                for (int i = 0; i < formerInterferedBodies.Count; i++)
                {
                    if (!interferedBodies.Contains(formerInterferedBodies[i]) && OnBodyInterferenceEnd != null)
                        OnBodyInterferenceEnd.Invoke(formerInterferedBodies[i]);
                }

                formerInterferedBodies.Clear();
                formerInterferedBodies.AddRange(interferedBodies.ToArray());

                // Any match keeps the interference open and skips the end check.
                if (count > 0)
                    return;
            }
            else if (mode == MonitorMode.BodyPair)
            {
                foreach (var p in data)
                {
                    var bi = p.body1.UnityComponent.ICComponent.getId();
                    var bj = p.body2.UnityComponent.ICComponent.getId();

                    // Unordered match, so (idA,idB) and (idB,idA) both count; the first matching
                    // entry raises the events and returns.
                    if (!((bi == idA && bj == idB) || (bj == idA && bi == idB)))
                        continue;

                    if (OnBodyInterference != null)
                        OnBodyInterference.Invoke(p);

                    if (!interferenceHappened)
                    {
                        if (OnInterferenceStart != null)
                            OnInterferenceStart.Invoke();
                        interferenceHappened = true;
                    }
                    return;
                }
            }
            else
            {
                foreach (var p in data)
                {
                    var groupsA = p.body1.collisionGroups;
                    var groupsB = p.body2.collisionGroups;

                    // Every pairing of the two bodies' groups is tried; null entries are skipped
                    // and one matching pair in either order is enough.
                    foreach (var ga in groupsA)
                    {
                        foreach (var gb in groupsB)
                        {
                            if (ga == null || gb == null)
                                continue;

                            if (!((ga == groupA && gb == groupB) || (ga == groupB && gb == groupA)))
                                continue;

                            if (OnGroupCollision != null)
                                OnGroupCollision.Invoke(p);

                            if (!interferenceHappened)
                            {
                                if (OnInterferenceStart != null)
                                    OnInterferenceStart.Invoke();
                                interferenceHappened = true;
                            }
                            return;
                        }
                    }
                }
            }

            // Reached only when nothing matched, and closes an open interference once.
            if (interferenceHappened)
            {
                if (OnInterferenceEnd != null)
                    OnInterferenceEnd.Invoke();
                interferenceHappened = false;
            }
        }
    }
}
