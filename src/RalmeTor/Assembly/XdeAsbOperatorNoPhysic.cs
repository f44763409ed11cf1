/*
 * Lets two virtual hands grab and release assembly parts by re-parenting them, without physics. On
 * the primary client, the injected Reinit picks the monitored bodies of each hand, either
 * fingertip and palm children of a finger rig or one human-hand body, and turns them into
 * kinematic triggers. Trigger enter and exit events then track which part each hand is touching.
 * The attach methods take the touched part, or else the nearest part in front of the palm, and
 * walk up its parent chain to the grabbable top part. They parent that part to the palm and raise
 * HandAttached. Detach reverses this, and non-primary clients forward every attach and detach as
 * an RPC.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

using RalmeTor;
using RalmeTor.Core;
using RalmeTor.Hand;
using Zenject;

namespace RalmeTor.Assembly
{
    /// <summary>
    /// A simple operator script that operate assembly.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Operator No Physic")]
    public class XdeAsbOperatorNoPhysic : MonoBehaviour
    {
        XdeScene scene;

        /// <summary>
        /// Checked for isPrimary by setup and by every RPC body; when it is null or not primary, no
        /// bodies or triggers are built and attach or detach calls are forwarded instead.
        /// </summary>
        [Inject]
        private XdeNetwork.ClientConfig clientConfig;

        /// <summary>
        /// Hand roots used when useFingers is true; only their direct children with the expected
        /// names are monitored.
        /// </summary>
        public XdeHandParameters rightHand;
        public XdeHandParameters leftHand;

        /// <summary>
        /// Used when useFingers is false; the body serves as both the palm and the single monitored
        /// body.
        /// </summary>
        public XdeRigidBody humanRightHand;
        public XdeRigidBody humanLeftHand;

        [HideInInspector]
        public bool showAdvanceSettings = false;
        /// <summary>
        /// Palm, ring and pinky default to false, while index, middle and thumb default to true;
        /// each flag that is true adds one slot in SetupBodies.
        /// </summary>
        public bool monitorPalm;
        public bool monitorRing;
        public bool monitorPinky;

        /// <summary>
        /// Filled in the hand's child order, so index i here is the same i in the matching
        /// contact-flag array.
        /// </summary>
        private XdeRigidBody[] rightHandBodies;
        /// <summary>
        /// Set even when monitorPalm is false; it is the parent given to grabbed parts and the
        /// origin of the nearest-part search.
        /// </summary>
        private XdeRigidBody rightHandPalm;
        private XdeRigidBody[] leftHandBodies;
        private XdeRigidBody leftHandPalm;

        /// <summary>
        /// Set by trigger entry or the nearest-part search, and cleared on exit only when no
        /// monitored body of that hand still reports contact.
        /// </summary>
        public Transform TouchedLeft { get { return touchedLeft; } }
        public Transform TouchedRight { get { return touchedRight; } }

        /// <summary>
        /// The part currently parented to that hand's palm by an attach, or null.
        /// </summary>
        public XdeAsbPart AttachedLeft { get { return attachedLeft; } }
        public XdeAsbPart AttachedRight { get { return attachedRight; } }

        private Transform touchedLeft;
        private Transform touchedRight;

        /// <summary>
        /// Count of parent steps walked from the touched part to the part actually grabbed in the
        /// last attach of each hand; the right-hand attach compares the two counts.
        /// </summary>
        private int levelInHierachieLeft = 0, levelInHierachieRight = 0;

        /// <summary>
        /// One flag per monitored body, sized in SetupBodies to match the body arrays.
        /// </summary>
        private bool[] leftBodiesOnContact;
        private bool[] rightBodiesOnContact;

        private XdeAsbPart attachedLeft;
        private XdeAsbPart attachedRight;

        /// <summary>
        /// All assembly parts found in Reinit, including ones with a rigid body; the nearest-part
        /// search reads its Count, so Reinit must have run on the primary client first.
        /// </summary>
        private List<XdeAsbPart> listParts = null;

        /// <summary>
        /// Raised with isRightHand true for the right palm, after the part has been parented and
        /// registered.
        /// </summary>
        public delegate void HandAttachedHandler(bool isRightHand, XdeAsbPart part);
        public event HandAttachedHandler HandAttached;

        /// <summary>
        /// Raised when a hand releases its part, including when the other hand takes the same part
        /// over.
        /// </summary>
        public delegate void HandDetachedHandler(bool isRightHand);
        public event HandDetachedHandler HandDetached;

        /// <summary>
        /// Zenject calls inject methods after field injection, so clientConfig is already set here.
        /// SetupBodies must come before CreateTriggers because it allocates the arrays that
        /// CreateTriggers loops over.
        /// </summary>
        [Inject]
        public void Reinit()
        {
            if (clientConfig != null && clientConfig.isPrimary)
            {
                SetupBodies();
                CreateTriggers();

                scene = FindObjectOfType<XdeScene>();

                listParts = new List<XdeAsbPart>();
                listParts.AddRange(FindObjectsOfType<XdeAsbPart>());
            }
        }

        public bool useFingers = true;
        [HideInInspector]
        public bool firstEnable = true;

        public bool monitorIndex = true;
        public bool monitorMiddle = true;
        public bool monitorThumb = true;

        /// <summary>
        /// Sizes both hands' body and contact arrays from the monitor flags and fills them from the
        /// hand objects.
        /// </summary>
        public void SetupBodies()
        {
            if (clientConfig != null && clientConfig.isPrimary)
            {
                // The array size must match what SetupMonitoredBodies fills: one slot per enabled
                // finger, or a single slot for the human hand. If a named child is missing, its
                // slot stays null and CreateTriggers skips it.
                int monitoredBodiesSize = 0;

                // Example: with useFingers and the default flags (index, middle and thumb on;
                // palm, ring and pinky off), the size is 3.
                if (useFingers)
                {
                    if (monitorPalm)
                        monitoredBodiesSize++;
                    if (monitorIndex)
                        monitoredBodiesSize++;
                    if (monitorMiddle)
                        monitoredBodiesSize++;
                    if (monitorThumb)
                        monitoredBodiesSize++;
                    if (monitorRing)
                        monitoredBodiesSize++;
                    if (monitorPinky)
                        monitoredBodiesSize++;
                }
                else
                {
                    // Human-hand mode always uses one slot, which holds the hand body itself.
                    monitoredBodiesSize++;
                }

                // Both hands get the same size, even if one hand reference is unassigned; that
                // hand's slots then stay null.
                rightHandBodies = new XdeRigidBody[monitoredBodiesSize];
                leftHandBodies = new XdeRigidBody[monitoredBodiesSize];

                if (useFingers)
                {
                    // A Unity object tests false when it is unassigned or destroyed, so a missing
                    // hand is skipped and its palm stays null.
                    if (rightHand)
                    {
                        SetupMonitoredBodies(rightHand.transform, rightHandBodies, out rightHandPalm);
                    }

                    if (leftHand)
                    {
                        SetupMonitoredBodies(leftHand.transform, leftHandBodies, out leftHandPalm);
                    }
                }
                else
                {
                    if (humanRightHand)
                    {
                        SetupMonitoredHumanBodies(humanRightHand, rightHandBodies, out rightHandPalm);
                    }

                    if (humanLeftHand)
                    {
                        SetupMonitoredHumanBodies(humanLeftHand, leftHandBodies, out leftHandPalm);
                    }
                }


                // Sized like the body arrays so that a contact flag and its body share an index.
                leftBodiesOnContact = new bool[monitoredBodiesSize];
                rightBodiesOnContact = new bool[monitoredBodiesSize];
                for (int i = 0; i < monitoredBodiesSize; i++)
                {
                    leftBodiesOnContact[i] = false;
                    rightBodiesOnContact[i] = false;
                }
            }
        }

        /// <summary>
        /// Adds trigger colliders and event hooks to the monitored hand bodies, but only if the
        /// scene has at least one assembly part that has no XdeRigidBody and has a collider in its
        /// children.
        /// </summary>
        public void CreateTriggers()
        {
            if (clientConfig != null && clientConfig.isPrimary)
            {
                // A local list that shadows the field, used only for this presence check.
                List<XdeAsbPart> listParts = new List<XdeAsbPart>();
                listParts.AddRange(FindObjectsOfType<XdeAsbPart>());
                // Iterating backwards lets RemoveAt drop entries without shifting the indices
                // still to be visited.
                for (int i = listParts.Count - 1; i >= 0; i--)
                {
                    if (listParts[i].RigidBody != null)
                    {
                        listParts.RemoveAt(i);
                    }
                    else if (listParts[i].GetComponentInChildren<Collider>() == null)
                    {
                        listParts.RemoveAt(i);
                    }
                }

                if (listParts.Count > 0)
                {
                    // Each non-null monitored body gets a collider if it lacks one, a kinematic
                    // Rigidbody, trigger mode, and the enter and exit handlers.
                    for (int i = 0; i < rightHandBodies.Length; i++)
                    {
                        if (rightHandBodies[i] == null)
                            continue;

                        // The palm gets a mesh collider, which Unity only allows to act as a
                        // trigger when convex.
                        if (rightHandPalm == rightHandBodies[i])
                        {
                            if (rightHandBodies[i].GetComponent<MeshCollider>() == null)
                            {
                                MeshCollider mc = rightHandBodies[i].gameObject.AddComponent<MeshCollider>();
                                mc.convex = true;
                            }
                        }
                        else
                        {
                            if (rightHandBodies[i].GetComponent<CapsuleCollider>() == null)
                            {
                                // Fingertips get an X-axis capsule (direction 0) of radius 0.008
                                // and height 0.04, centred at -0.0125 on X, so it spans about
                                // -0.0325 to 0.0075 along that axis.
                                CapsuleCollider capsuleCollider = rightHandBodies[i].gameObject.AddComponent<CapsuleCollider>();
                                capsuleCollider.direction = 0;
                                capsuleCollider.radius = 0.008f;
                                capsuleCollider.height = 0.04f;
                                capsuleCollider.center = new Vector3(-0.0125f, 0f, 0f);
                            }
                        }

                        // Unity sends trigger messages only when one of the pair has a Rigidbody;
                        // making it kinematic keeps physics from moving the hand body.
                        if (rightHandBodies[i].GetComponent<Rigidbody>() == null)
                        {
                            Rigidbody rb = rightHandBodies[i].gameObject.AddComponent<Rigidbody>();
                            rb.isKinematic = true;
                        }

                        // GetComponent returns the first collider, so on a body that already had a
                        // collider, that one is the collider made a trigger.
                        Collider col = rightHandBodies[i].GetComponent<Collider>();
                        if (col != null)
                        {
                            col.isTrigger = true;

                            XdeAsbCollisionEvents triggerEvents = rightHandBodies[i].gameObject.GetComponent<XdeAsbCollisionEvents>();
                            if (triggerEvents == null)
                            {
                                triggerEvents = rightHandBodies[i].gameObject.AddComponent<XdeAsbCollisionEvents>();
                            }

                            // Subscribed with += on each call, so running CreateTriggers again
                            // adds another subscription per body.
                            triggerEvents.OnTriggerEnterEvent += OnHandEnterTrigger;
                            triggerEvents.OnTriggerExitEvent += OnHandExitTrigger;
                        }
                    }

                    // Same setup for the left hand, with the left palm getting the mesh collider.
                    for (int i = 0; i < leftHandBodies.Length; i++)
                    {
                        if (leftHandBodies[i] == null)
                            continue;

                        if (leftHandPalm == leftHandBodies[i])
                        {
                            if (leftHandBodies[i].GetComponent<MeshCollider>() == null)
                            {
                                MeshCollider mc = leftHandBodies[i].gameObject.AddComponent<MeshCollider>();
                                mc.convex = true;
                            }
                        }
                        else
                        {
                            if (leftHandBodies[i].GetComponent<CapsuleCollider>() == null)
                            {
                                CapsuleCollider capsuleCollider = leftHandBodies[i].gameObject.AddComponent<CapsuleCollider>();
                                capsuleCollider.direction = 0;
                                capsuleCollider.radius = 0.008f;
                                capsuleCollider.height = 0.04f;
                                capsuleCollider.center = new Vector3(-0.0125f, 0f, 0f);

                            }
                        }

                        if (leftHandBodies[i].GetComponent<Rigidbody>() == null)
                        {
                            Rigidbody rb = leftHandBodies[i].gameObject.AddComponent<Rigidbody>();
                            rb.isKinematic = true;
                        }

                        Collider col = leftHandBodies[i].GetComponent<Collider>();
                        if (col != null)
                        {
                            col.isTrigger = true;

                            XdeAsbCollisionEvents triggerEvents = leftHandBodies[i].gameObject.GetComponent<XdeAsbCollisionEvents>();
                            if (triggerEvents == null)
                            {
                                triggerEvents = leftHandBodies[i].gameObject.AddComponent<XdeAsbCollisionEvents>();
                            }

                            triggerEvents.OnTriggerEnterEvent += OnHandEnterTrigger;
                            triggerEvents.OnTriggerExitEvent += OnHandExitTrigger;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the direct child named palm in finger mode, or the hand transform itself in
        /// human-hand mode; returns null if no such child exists.
        /// </summary>
        public Transform FindPalmBodies(Transform handTransform)
        {
            if (useFingers)
            {
                for (int i = 0; i < handTransform.childCount; i++)
                {
                    if (handTransform.GetChild(i).name == "palm")
                    {
                        return handTransform.GetChild(i);
                    }
                }
            }
            else
            {
                return handTransform;
            }
            return null;
        }

        /// <summary>
        /// Scans only direct children. A child named palm with an XdeRigidBody always becomes the
        /// palm output, and the enabled fingertip names fill slots in the order the children
        /// appear, not in flag order.
        /// </summary>
        public void SetupMonitoredBodies(Transform handTransform, XdeRigidBody[] monitoredBodies, out XdeRigidBody palm)
        {
            // Stays null if no palm child carries an XdeRigidBody.
            palm = null;

            // Advances only for children that match and carry an XdeRigidBody. More matching
            // children than enabled flags would push it past the size set in SetupBodies.
            int arrayCount = 0;
            for (int i = 0; i < handTransform.childCount; i++)
            {
                // Checked regardless of monitorPalm, so the palm is found even when it is not
                // monitored.
                if (handTransform.GetChild(i).name == "palm")
                {
                    XdeRigidBody tmpRigidBody = handTransform.GetChild(i).GetComponent<XdeRigidBody>();
                    if (tmpRigidBody != null)
                    {
                        palm = tmpRigidBody;
                        if (monitorPalm)
                        {
                            monitoredBodies[arrayCount] = tmpRigidBody;
                            arrayCount++;
                        }
                    }
                }

                if (monitorIndex && handTransform.GetChild(i).name == "index_3")
                {
                    XdeRigidBody tmpRigidBody = handTransform.GetChild(i).GetComponent<XdeRigidBody>();
                    if (tmpRigidBody != null)
                    {
                        monitoredBodies[arrayCount] = tmpRigidBody;
                        arrayCount++;
                    }
                }

                if (monitorMiddle && handTransform.GetChild(i).name == "middle_3")
                {
                    XdeRigidBody tmpRigidBody = handTransform.GetChild(i).GetComponent<XdeRigidBody>();
                    if (tmpRigidBody != null)
                    {
                        monitoredBodies[arrayCount] = tmpRigidBody;
                        arrayCount++;
                    }
                }

                if (monitorRing && handTransform.GetChild(i).name == "annular_3")
                {
                    XdeRigidBody tmpRigidBody = handTransform.GetChild(i).GetComponent<XdeRigidBody>();
                    if (tmpRigidBody != null)
                    {
                        monitoredBodies[arrayCount] = tmpRigidBody;
                        arrayCount++;
                    }
                }

                if (monitorPinky && handTransform.GetChild(i).name == "little_3")
                {
                    XdeRigidBody tmpRigidBody = handTransform.GetChild(i).GetComponent<XdeRigidBody>();
                    if (tmpRigidBody != null)
                    {
                        monitoredBodies[arrayCount] = tmpRigidBody;
                        arrayCount++;
                    }
                }

                if (monitorThumb && handTransform.GetChild(i).name == "thumb_3")
                {
                    XdeRigidBody tmpRigidBody = handTransform.GetChild(i).GetComponent<XdeRigidBody>();
                    if (tmpRigidBody != null)
                    {
                        monitoredBodies[arrayCount] = tmpRigidBody;
                        arrayCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Relies on SetupBodies having made a one-slot array for human-hand mode.
        /// </summary>
        public void SetupMonitoredHumanBodies(XdeRigidBody hand, XdeRigidBody[] monitoredBodies, out XdeRigidBody palm)
        {
            palm = hand;
            monitoredBodies[0] = hand;
        }

        /// <summary>
        /// Returns the index of the first persistent listener whose method name matches and whose
        /// target is this component; returns -1 if there is none or the event is null.
        /// </summary>
        private int LookForMethodInEvent(string method, UnityEvent triggerEvent)
        {
            if (triggerEvent != null)
            {
                int eventCount = triggerEvent.GetPersistentEventCount();
                for (int i = 0; i < eventCount; i++)
                {
                    if (triggerEvent.GetPersistentMethodName(i).Equals(method))
                    {
                        if (triggerEvent.GetPersistentTarget(i) == this)
                        {
                            return i;
                        }
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// me is the monitored hand collider and other is the collider it entered. Both hand arrays
        /// are searched to find which body owns me. The contact counts only if the part under other
        /// has no XdeRigidBody in its parents. It marks that body's flag and records the part as
        /// touched.
        /// </summary>
        public void OnHandEnterTrigger(Collider me, Collider other)
        {
            if (other.GetComponent<XdeAsbPart>() != null)
            {
                for (int i = 0; i < leftHandBodies.Length; i++)
                {
                    if (leftHandBodies[i].GetComponent<Collider>() == me)
                    {
                        // GetComponentInParent also checks other itself, so this is the part on
                        // other's own object.
                        XdeAsbPart otherTouch = other.GetComponentInParent<XdeAsbPart>();
                        XdeRigidBody otherBody = other.GetComponentInParent<XdeRigidBody>();

                        if (otherTouch != null && otherBody == null)
                        {
                            leftBodiesOnContact[i] = true;
                            touchedLeft = otherTouch.transform;
                        }
                    }
                }

                for (int i = 0; i < rightHandBodies.Length; i++)
                {
                    if (rightHandBodies[i].GetComponent<Collider>() == me)
                    {
                        XdeAsbPart otherTouch = other.GetComponentInParent<XdeAsbPart>();
                        XdeRigidBody otherBody = other.GetComponentInParent<XdeRigidBody>();

                        if (otherTouch != null && otherBody == null)
                        {
                            rightBodiesOnContact[i] = true;
                            touchedRight = otherTouch.transform;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the flag of the body that left a part, then clears a hand's touched part only
        /// when none of its flags remain set. Example: with index and thumb both on part P, the
        /// index leaving keeps touchedLeft on P. The flags do not record which part each body
        /// touches, so the touched part stays the most recently entered one while any body of that
        /// hand has contact.
        /// </summary>
        public void OnHandExitTrigger(Collider me, Collider other)
        {
            if (other.GetComponent<XdeAsbPart>() != null)
            {
                for (int i = 0; i < leftHandBodies.Length; i++)
                {
                    if (leftHandBodies[i].GetComponent<Collider>() == me)
                    {
                        XdeAsbPart otherTouch = other.GetComponentInParent<XdeAsbPart>();
                        XdeRigidBody otherBody = other.GetComponentInParent<XdeRigidBody>();

                        if (otherTouch != null && otherBody == null)
                        {
                            leftBodiesOnContact[i] = false;
                        }
                    }
                }

                // Re-evaluated on every exit event, whichever hand's collider fired it.
                bool onContact = false;
                foreach (bool b in leftBodiesOnContact)
                {
                    if (b)
                    {
                        onContact = true;
                        break;
                    }
                }
                if (!onContact)
                    touchedLeft = null;

                for (int i = 0; i < rightHandBodies.Length; i++)
                {
                    if (rightHandBodies[i].GetComponent<Collider>() == me)
                    {
                        XdeAsbPart otherTouch = other.GetComponentInParent<XdeAsbPart>();
                        XdeRigidBody otherBody = other.GetComponentInParent<XdeRigidBody>();

                        if (otherTouch != null && otherBody == null)
                        {
                            rightBodiesOnContact[i] = false;
                        }
                    }
                }

                onContact = false;
                foreach (bool b in rightBodiesOnContact)
                {
                    if (b)
                    {
                        onContact = true;
                        break;
                    }
                }
                if (!onContact)
                    touchedRight = null;
            }
        }

        /// <summary>
        /// Sets touchedRight, without attaching, to the nearest part if it lies within 0.13 units
        /// of the palm and in front of the palm's -up axis.
        /// </summary>
        public void AttachRightHandNearestPart()
        {
            float minDist = float.MaxValue;
            float dist;
            XdeAsbPart nearestPart = null;
            for (int i = 0; i < listParts.Count; i++)
            {
                dist = Vector3.Distance(rightHandPalm.transform.position, listParts[i].transform.position);
                // Because of the <= test, the later part wins when two distances are equal.
                if (i == 0)
                {
                    minDist = dist;
                }

                if (dist <= minDist)
                {
                    minDist = dist;
                    nearestPart = listParts[i];
                }
            }

            // With an empty list, minDist stays at float.MaxValue, so the test fails and the null
            // nearestPart is never read.
            if (minDist <= 0.13)
            {
                // A dot product above 0.8 means the part lies within about 36.9 degrees of the
                // palm's -up direction. A part exactly at the palm position normalizes to the zero
                // vector, gives a dot of 0 and is rejected.
                if (Vector3.Dot(-rightHandPalm.transform.up, (nearestPart.transform.position - rightHandPalm.transform.position).normalized) > 0.8f)
                {
                    touchedRight = nearestPart.transform;
                }
            }
        }

        /// <summary>
        /// Same search as the right hand, measured from the left palm, and it sets touchedLeft.
        /// </summary>
        public void AttachLeftHandNearestPart()
        {
            float minDist = float.MaxValue;
            float dist;
            XdeAsbPart nearestPart = null;
            for (int i = 0; i < listParts.Count; i++)
            {
                dist = Vector3.Distance(leftHandPalm.transform.position, listParts[i].transform.position);
                if (i == 0)
                {
                    minDist = dist;
                }

                if (dist <= minDist)
                {
                    minDist = dist;
                    nearestPart = listParts[i];
                }
            }

            if (minDist <= 0.13)
            {
                if (Vector3.Dot(-leftHandPalm.transform.up, (nearestPart.transform.position - leftHandPalm.transform.position).normalized) > 0.8f)
                {
                    touchedLeft = nearestPart.transform;
                }
            }
        }

        /// <summary>
        /// On the primary client the RPC body runs at once. Elsewhere it is sent to the other
        /// peers, which needs an XdeIdentity on this object, and the body itself returns on
        /// non-primary clients.
        /// </summary>
        public void AttachRightHand()
        {
            if (clientConfig != null && clientConfig.isPrimary)
            {
                RPCAttachRightHand();
            }
            else
            {
                GetComponent<XdeNetwork.XdeIdentity>().CallRPC(RPCAttachRightHand, XdeNetwork.XdeRPCMode.Others);
            }
        }

        [XdeNetwork.XdeRPC]
        private void RPCAttachRightHand()
        {
            // Only the primary client changes attachment state.
            if (clientConfig == null || !clientConfig.isPrimary)
            {
                return;
            }

            // Without a trigger contact, this falls back to the nearest-part search, which may
            // still leave touchedRight null.
            if (touchedRight == null)
            {
                AttachRightHandNearestPart();
            }

            // Does nothing while the right hand already holds a part.
            if (touchedRight != null && attachedRight == null)
            {
                XdeAsbPart partToManipulate = touchedRight.GetComponent<XdeAsbPart>();
                XdeAsbPart auxPartForward = null;
                levelInHierachieRight = 0;

                // auxPartForward becomes the first NoJoint part on the path from the touched part
                // upward, including the touched part itself.
                if (partToManipulate.XdeJointType == XdeAsbPart.JointType.NoJoint)
                {
                    auxPartForward = partToManipulate;
                }
                // Climbs to the topmost assembly part, stopping when the parent is the left palm
                // or not an assembly part. Example: touched C, parent B, parent A, and A's parent
                // not a part gives partToManipulate A with a level of 2.
                while (partToManipulate != null && partToManipulate.GetParentBody() != null)
                {
                    if (partToManipulate.GetParentBody() == leftHandPalm.transform
                        || partToManipulate.GetParentBody().GetComponent<XdeAsbPart>() == null)
                    {
                        break;
                    }
                    partToManipulate = partToManipulate.GetParentBody().GetComponent<XdeAsbPart>();
                    levelInHierachieRight++;

                    if (auxPartForward == null && partToManipulate.XdeJointType == XdeAsbPart.JointType.NoJoint)
                    {
                        auxPartForward = partToManipulate;
                    }
                }

                if (partToManipulate != null && partToManipulate.Grabbable)
                {
                    // When the left hand already holds this same top part, the right hand may take
                    // a dismountable NoJoint sub-part instead. This happens only if that sub-part
                    // differs from the part the left hand touches or holds, the right walk took at
                    // least one step, and it went at least as deep as the left one. Example: left
                    // holds A touched directly (level 0) and right touches B under A (level 1), so
                    // the right hand takes B.
                    if (attachedLeft == partToManipulate && auxPartForward != null && auxPartForward.Dismountable)
                    {
                        XdeAsbPart otherTouch;
                        if (touchedLeft != null)
                        {
                            otherTouch = touchedLeft.GetComponent<XdeAsbPart>();
                        }
                        else
                        {
                            otherTouch = attachedLeft;
                        }

                        if (auxPartForward != otherTouch && levelInHierachieRight != 0 && levelInHierachieRight >= levelInHierachieLeft)
                        {
                            partToManipulate = auxPartForward;
                        }
                    }

                    // Only NoJoint parts are parented; for any other joint type nothing is
                    // attached.
                    if (partToManipulate.XdeJointType == XdeAsbPart.JointType.NoJoint)
                    {
                        attachedRight = partToManipulate;
                        // Parenting to the palm is what detach later checks with GetParentBody,
                        // and what stops the left hand's upward walk.
                        attachedRight.SetParentBody(rightHandPalm.transform);
                        // On a takeover of the same part, the left hand is released and
                        // HandDetached(false) is raised before HandAttached(true).
                        if (attachedLeft == attachedRight)
                        {
                            attachedLeft = null;
                            HandDetached?.Invoke(false);
                        }
                        // Removed again in RPCDetachRightHand when the part is still under the
                        // right palm.
                        attachedRight.manipulators.Add(this);
                        HandAttached?.Invoke(true, attachedRight);
                    }
                }
            }
        }

        public void AttachLeftHand()
        {
            if (clientConfig != null && clientConfig.isPrimary)
            {
                RPCAttachLeftHand();
            }
            else
            {
                GetComponent<XdeNetwork.XdeIdentity>().CallRPC(RPCAttachLeftHand, XdeNetwork.XdeRPCMode.Others);
            }
        }

        [XdeNetwork.XdeRPC]
        private void RPCAttachLeftHand()
        {
            if (clientConfig == null || !clientConfig.isPrimary)
            {
                return;
            }

            if (touchedLeft == null)
            {
                AttachLeftHandNearestPart();
            }

            if (touchedLeft != null && attachedLeft == null)
            {
                XdeAsbPart partToManipulate = touchedLeft.GetComponent<XdeAsbPart>();
                XdeAsbPart auxPartForward = null;
                // Recorded here for the right hand's depth comparison in RPCAttachRightHand.
                levelInHierachieLeft = 0;

                if (partToManipulate.XdeJointType == XdeAsbPart.JointType.NoJoint)
                {
                    auxPartForward = partToManipulate;
                }
                while (partToManipulate != null && partToManipulate.GetParentBody() != null)
                {
                    // Stops below the right palm, so a part held by the right hand ends the climb
                    // at that part.
                    if (partToManipulate.GetParentBody() == rightHandPalm.transform
                        || partToManipulate.GetParentBody().GetComponent<XdeAsbPart>() == null)
                    {
                        break;
                    }
                    levelInHierachieLeft++;
                    partToManipulate = partToManipulate.GetParentBody().GetComponent<XdeAsbPart>();
                    if (auxPartForward == null && partToManipulate.XdeJointType == XdeAsbPart.JointType.NoJoint)
                    {
                        auxPartForward = partToManipulate;
                    }
                }

                if (partToManipulate != null && partToManipulate.Grabbable)
                {
                    if (partToManipulate.XdeJointType == XdeAsbPart.JointType.NoJoint)
                    {
                        attachedLeft = partToManipulate;
                        attachedLeft.SetParentBody(leftHandPalm.transform);
                        if (attachedLeft == attachedRight)
                        {
                            attachedRight = null;
                            HandDetached?.Invoke(true);
                        }
                        attachedLeft.manipulators.Add(this);
                        HandAttached?.Invoke(false, attachedLeft);
                    }
                }
            }
        }

        /// <summary>
        /// After a held child is welded to parentToWeld, moves the hand's grip to that parent. It
        /// sets the touched part, releases the hand and attaches again, so the new attach climbs
        /// from parentToWeld.
        /// </summary>
        public void AttachHandAfterWeld(XdeAsbPart child, XdeAsbPart parentToWeld)
        {
            if (child == attachedRight)
            {
                touchedRight = parentToWeld.transform;

                DetachRightHand();
                // On a non-primary client the detach only sends an RPC, so the field is cleared
                // here to let the following attach pass its attachedRight == null check.
                attachedRight = null;
                AttachRightHand();
            }
            else if (child == attachedLeft)
            {
                // Same regrip sequence for the left hand.
                touchedLeft = parentToWeld.transform;

                DetachLeftHand();
                attachedLeft = null;
                AttachLeftHand();
            }
        }

        /// <summary>
        /// Routed like AttachRightHand: run at once on the primary client, forwarded to the other
        /// peers elsewhere.
        /// </summary>
        public void DetachRightHand()
        {
            if (clientConfig != null && clientConfig.isPrimary)
            {
                RPCDetachRightHand();
            }
            else
            {
                GetComponent<XdeNetwork.XdeIdentity>().CallRPC(RPCDetachRightHand, XdeNetwork.XdeRPCMode.Others);
            }
        }

        [XdeNetwork.XdeRPC]
        private void RPCDetachRightHand()
        {
            if (clientConfig == null || !clientConfig.isPrimary)
            {
                return;
            }
            if (attachedRight != null)
            {
                // Unwelds and deregisters only if the part is still parented to the right palm;
                // otherwise the reference is just dropped. Either way HandDetached(true) is
                // raised.
                if (attachedRight.GetParentBody() == rightHandPalm.transform)
                {
                    attachedRight.manipulators.Remove(this);
                    attachedRight.Unweld();
                }
                attachedRight = null;
                HandDetached?.Invoke(true);
            }
        }

        /// <summary>
        /// Routed like AttachLeftHand.
        /// </summary>
        public void DetachLeftHand()
        {
            if (clientConfig != null && clientConfig.isPrimary)
            {
                RPCDetachLeftHand();
            }
            else
            {
                GetComponent<XdeNetwork.XdeIdentity>().CallRPC(RPCDetachLeftHand, XdeNetwork.XdeRPCMode.Others);
            }
        }

        [XdeNetwork.XdeRPC]
        private void RPCDetachLeftHand()
        {
            if (clientConfig == null || !clientConfig.isPrimary)
            {
                return;
            }
            if (attachedLeft != null)
            {
                // Same rule as the right hand: unweld only while the part is still parented to the
                // left palm.
                if (attachedLeft.GetParentBody() == leftHandPalm.transform)
                {
                    attachedLeft.manipulators.Remove(this);
                    attachedLeft.Unweld();
                }

                attachedLeft = null;
                HandDetached?.Invoke(false);
            }
        }

        /// <summary>
        /// Releases the right hand first, then the left, each through its own routing.
        /// </summary>
        public void DetachBothHands()
        {
            DetachRightHand();
            DetachLeftHand();
        }

        /// <summary>
        /// Toggles the right hand from the local attachedRight field, which is only set by an
        /// attach that ran on this client.
        /// </summary>
        public void AttachOrDetachRightHand()
        {
            if (attachedRight != null)
            {
                DetachRightHand();
            }
            else
            {
                AttachRightHand();
            }
        }

        /// <summary>
        /// Same toggle for the left hand, based on attachedLeft.
        /// </summary>
        public void AttachOrDetachLeftHand()
        {
            if (attachedLeft != null)
            {
                DetachLeftHand();
            }
            else
            {
                AttachLeftHand();
            }
        }
    }
}
