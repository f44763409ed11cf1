/*
 * Builds, in Awake, one contacts or interferences monitor component per monitored body on this
 * object and wires its events into a per-body record, so BodyColliders shows which bodies touch or
 * overlap each monitored body. Start events add a collider when it passes the otherBodies filter,
 * and end events remove it along with its data. In contacts mode, the points of the latest
 * reported pair are also stored for each collided body. The group monitor comes from the field or,
 * if that is empty, from the first one found in the scene, and every created monitor is given it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Core.Collision.Monitoring
{
    /// <summary>
    /// Keeps, for each monitored body, the bodies it touches (contacts) or overlaps (interferences)
    /// and the contact points, from one contacts or interferences monitor per body that it creates
    /// on its object. BodyColliders follows the order of bodies.
    /// </summary>
    [AddComponentMenu("XDE/Monitoring/Xde Collider Monitor")]
    public class XdeColliderMonitor : MonoBehaviour
    {
        /// <summary>
        /// Read in Awake to choose which kind of monitors is created, and to pick the display added
        /// when displayAtStart is set.
        /// </summary>
        public enum MonitoringType
        {
            Contacts,
            Interferences
        }

        /// <summary>
        /// One contact point, copied from each point of the reported pair (its a_i, n_i and
        /// n_force).
        /// </summary>
        public class XdeBodyColliderData
        {
            public Vector3 contactPoint;
            public Vector3 normal;
            public float force;
        }

        public class XdeBodyColliders
        {
            public XdeRigidBody body;
            public List<XdeBody> colliders = new List<XdeBody>();
            /// <summary>
            /// Interference entries always get an empty list, since interferences bring no points.
            /// </summary>
            public Dictionary<XdeBody, List<XdeBodyColliderData>> collidersData = new Dictionary<XdeBody, List<XdeBodyColliderData>>();
        }

        public MonitoringType monitoring = MonitoringType.Contacts;
        public XdeCollisionGroupsMonitor monitor;
        public List<XdeRigidBody> bodies = new List<XdeRigidBody>();
        /// <summary>When not empty, only these bodies count as colliders of the monitored ones.</summary>
        public List<XdeRigidBody> otherBodies = new List<XdeRigidBody>();
        /// <summary>Draws the contacts or interferences found from the start.</summary>
        public bool displayAtStart;

        protected List<XdeBodyColliders> bodyColliders = new List<XdeBodyColliders>();
        public List<XdeBodyColliders> BodyColliders { get { return bodyColliders; } }

        protected virtual void Awake()
        {
            if (monitor == null)
                monitor = FindObjectOfType<XdeCollisionGroupsMonitor>();
            if (monitoring == MonitoringType.Contacts)
                CreateContactMonitors();
            else
                CreateInterferenceMonitors();
            // A display is added only if the object has none, so a display set up by hand is kept.
            if (displayAtStart && monitoring == MonitoringType.Contacts && GetComponent<XdeContactsDisplay>() == null)
                gameObject.AddComponent<XdeContactsDisplay>();
            else if (displayAtStart && monitoring == MonitoringType.Interferences && GetComponent<XdeInterferencesDisplay>() == null)
                gameObject.AddComponent<XdeInterferencesDisplay>();
        }

        /// <summary>
        /// A collider counts when no filter is set; otherwise it must be in otherBodies, and a
        /// collider that isn't an XdeRigidBody is looked up as null.
        /// </summary>
        bool Counts(XdeBody other)
        {
            return otherBodies.Count == 0 || otherBodies.Contains(other as XdeRigidBody);
        }

        public virtual void CreateContactMonitors()
        {
            bodyColliders.Clear();
            foreach (var body in bodies)
            {
                var data = new XdeBodyColliders { body = body };
                // The entry is added before the null check, so index i of BodyColliders still
                // matches bodies[i] when that body is null.
                bodyColliders.Add(data);
                if (body == null)
                    continue;
                var m = gameObject.AddComponent<XdeContactsMonitor>();
                m.mode = XdeContactsMonitor.MonitorMode.Body;
                m.bodyA = body;
                m.SetMonitor(monitor);
                // In body mode each matching pair is reported, then the other body of that pair.
                xde_types.core.contact_bodypair pair = null;
                m.OnBodyCollision += p => pair = p;
                m.OnBodyCollided += other =>
                {
                    var points = new List<XdeBodyColliderData>();
                    if (pair != null && pair.points != null)
                        foreach (var cp in pair.points)
                            points.Add(new XdeBodyColliderData { contactPoint = cp.a_i, normal = cp.n_i, force = cp.n_force });
                    // Overwritten on each report, so only the latest points for that collider are
                    // kept.
                    data.collidersData[other] = points;
                };
                m.OnBodyCollisionStart += other => { if (Counts(other)) data.colliders.Add(other); };
                // Remove does nothing when the collider was never added, as with one filtered out
                // at start.
                m.OnBodyCollisionEnd += other => { data.colliders.Remove(other); data.collidersData.Remove(other); };
            }
        }

        public virtual void CreateInterferenceMonitors()
        {
            bodyColliders.Clear();
            foreach (var body in bodies)
            {
                var data = new XdeBodyColliders { body = body };
                bodyColliders.Add(data);
                if (body == null)
                    continue;
                var m = gameObject.AddComponent<XdeInterferencesMonitor>();
                m.mode = XdeInterferencesMonitor.MonitorMode.Body;
                m.bodyA = body;
                m.monitor = monitor;
                // A counted interference starts with an empty point list, so collidersData has a
                // key for every listed collider.
                m.OnBodyInterferenceStart += other => { if (!Counts(other)) return; data.colliders.Add(other); data.collidersData[other] = new List<XdeBodyColliderData>(); };
                m.OnBodyInterferenceEnd += other => { data.colliders.Remove(other); data.collidersData.Remove(other); };
            }
        }
    }
}
