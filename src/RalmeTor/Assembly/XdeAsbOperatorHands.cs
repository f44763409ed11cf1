/*
 * Lets hands grab assembly parts in a physics scene. On the primary client, contact monitors
 * between chosen hand bodies and movable parts, plus Unity triggers for parts with no physics
 * body, keep one "touched" part per hand that is cleared a few frames after contact stops. Attach
 * calls come from UnityEvents or as RPCs from other clients. They climb from the touched part to
 * the part to grab, then either weld it to the palm under the scene lock or drive it with a
 * position-based manipulator. When both hands hold one part, Update moves it between the palms and
 * turns it with them; releasing either hand passes the part to the other. Reinit builds the
 * monitors before the triggers because the triggers reuse the hand body arrays, and
 * FindManipulators only caches manipulators that already sit under this object, such as those made
 * by CreateManipulators.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;
using System;
using Zenject;
using XdeNetwork;

namespace RalmeTor.Assembly {
    [AddComponentMenu("XDE/Assembly/Xde Asb Operator Hands")]
    public class XdeAsbOperatorHands : MonoBehaviour
    {
        /// <summary>
        /// Scene found in Reinit; its AcquireLock and ReleaseLock bracket every weld change made by
        /// attach and detach.
        /// </summary>
        private RalmeTor.Core.XdeScene scene;

        /// <summary>
        /// Resolves the body ids in contact reports to scene rigid bodies in the collision
        /// handlers.
        /// </summary>
        [Inject]
        private XsmSceneManager m_manager;

        /// <summary>
        /// Every setup, collision and attach path checks isPrimary, so only the primary client
        /// changes grasp state; other clients forward attach and detach as RPCs.
        /// </summary>
        [Inject]
        private ClientConfig clientConfig;

        /// <summary>
        /// Picks the hand model. When true, the articulated hands and their named finger children
        /// are used; when false, each hand is the single humanRightHand or humanLeftHand body.
        /// </summary>
        public bool useFingers = true;
        public RalmeTor.Hand.XdeHandParameters rightHand;
        public RalmeTor.Hand.XdeHandParameters leftHand;
        public XdeRigidBody humanRightHand;
        public XdeRigidBody humanLeftHand;
        /// <summary>
        /// Holds the grasping component whose open and close UnityEvents are checked by
        /// AreHandGraspingCallbacksCreated.
        /// </summary>
        public RalmeTor.Hand.Device.LeapMotionTransforms leapMotionTranforms;

        [HideInInspector]
        public bool showAdvanceSettings = false;

        [HideInInspector]
        public bool firstEnable = true;
        [HideInInspector]
        public int graspingCreationError = -1;

        /// <summary>
        /// Persistent listener index of AttachRightHand in onRightHandClosed, or -1 when absent;
        /// written by AreHandGraspingCallbacksCreated, as are the three fields after it.
        /// </summary>
        [HideInInspector]
        public int listenerIdAttachR = -1;
        [HideInInspector]
        public int listenerIdDetachR = -1;
        [HideInInspector]
        public int listenerIdAttachL = -1;
        [HideInInspector]
        public int listenerIdDetachL = -1;

        /// <summary>
        /// Select which hand bodies are monitored when useFingers is true. Each true flag adds one
        /// slot per hand in CreateMonitors; the defaults give four: palm, index, middle and thumb.
        /// </summary>
        public bool monitorPalm = true;
        public bool monitorIndex = true;
        public bool monitorMiddle = true;
        public bool monitorRing = false;
        public bool monitorPinky = false;
        public bool monitorThumb = true;

        /// <summary>
        /// Monitored bodies, filled in the order the hand's children are found. Slots for bodies
        /// that are not found stay null, so code that walks these arrays skips null entries.
        /// </summary>
        private XdeRigidBody[] rightHandBodies;
        /// <summary>
        /// Palm body, used as the weld parent and for the nearest-part search. It is set even when
        /// monitorPalm is false.
        /// </summary>
        private XdeRigidBody rightHandPalm;
        private XdeRigidBody[] leftHandBodies;
        private XdeRigidBody leftHandPalm;

        /// <summary>
        /// When true, detaching re-welds the released part with no parent instead of unwelding it.
        /// </summary>
        public bool weldToVoid = false;

        /// <summary>
        /// One contact monitor per pair of part and left-hand body, created in CreateMonitors and
        /// subscribed in Reinit.
        /// </summary>
        [HideInInspector]
        public XdeContactsMonitor[] monitorsLeft;
        [HideInInspector]
        public XdeContactsMonitor[] monitorsRight;

        /// <summary>
        /// Part each hand is currently touching. It is set by contact reports, by triggers or by
        /// the nearest-part search, and it is the start point for attach.
        /// </summary>
        private Transform touchedLeft;
        private Transform touchedRight;

        /// <summary>
        /// Smallest contact gap of the touched part. A report with a smaller gap replaces the
        /// touched part, and a trigger entry sets the gap to 0.
        /// </summary>
        private float touchedLeftGap;
        private float touchedRightGap;
        /// <summary>
        /// Frame countdown. A positive value comes from a contact report and counts down in Update;
        /// at 0, Update clears the touched part. A negative value is a count of trigger overlaps,
        /// which Update leaves alone because it only decrements values above 0.
        /// </summary>
        private short touchLeftCoolDown;
        private short touchRightCoolDown;

        public Transform TouchedLeft { get { return touchedLeft; } }
        public Transform TouchedRight { get { return touchedRight; } }

        /// <summary>
        /// Part held by each hand. Both fields point to the same part while it is held in two
        /// hands.
        /// </summary>
        private XdeAsbPart attachedLeft;
        private XdeAsbPart attachedRight;

        public XdeAsbPart AttachedLeft { get { return attachedLeft; } }
        public XdeAsbPart AttachedRight { get { return attachedRight; } }

        /// <summary>
        /// Raised after a part is welded or bound to a manipulator; isRightHand tells which hand.
        /// </summary>
        public delegate void HandAttachedHandler(bool isRightHand, XdeAsbPart part);
        public event HandAttachedHandler HandAttached;

        /// <summary>
        /// Raised after a hand lets go, and also when one hand takes over a part from the other.
        /// </summary>
        public delegate void HandDetachedHandler(bool isRightHand);
        public event HandDetachedHandler HandDetached;

        /// <summary>
        /// Manipulators whose device target lies under each hand, cached by FindManipulators. The
        /// right one also drives the part while both hands hold it.
        /// </summary>
        private XdePositionBasedManipulator rightManipulator;
        private XdePositionBasedManipulator leftManipulator;
        private Transform rightManipulatorTarget;
        private Transform leftManipulatorTarget;

        /// <summary>
        /// True while both hands hold one part; Update then calls UpdateBothHandsAttach every
        /// frame.
        /// </summary>
        private bool bothHands = false;
        public bool BothHands { get { return bothHands; } }

        /// <summary>
        /// Part rotation and palm data captured in InitBothHands. They are written only there, so
        /// the two-handed rotation is always relative to the pose at the start of the grab.
        /// </summary>
        private Quaternion offsetRot;
        private Vector3 oldLeftHandPos;
        private Vector3 oldRightHandPos;
        private Vector3 newLeftHandPos;
        private Vector3 newRightHandPos;

        private Vector3 oldThumbVecLH;
        private Vector3 oldThumbVecRH;

        /// <summary>
        /// Snapshot of the scene's assembly parts taken in Reinit and searched by the nearest-part
        /// attach. Parts added later are not in it.
        /// </summary>
        private List<XdeAsbPart> listParts;


        /// <summary>
        /// Zenject calls this method after injection, so clientConfig is set when it runs. It does
        /// nothing on a non-primary client, which leaves the monitor arrays and listParts null
        /// there.
        /// </summary>
        [Inject]
        public void Reinit() {
            if(clientConfig != null && clientConfig.isPrimary) {
                // Must run before CreateTriggers, which reads the hand body arrays and palms that
                // CreateMonitors fills.
                CreateMonitors();
                CreateTriggers();
                FindManipulators();
                touchLeftCoolDown = touchRightCoolDown = 0;

                scene = FindObjectOfType<RalmeTor.Core.XdeScene>();

                // Each monitor reports a single hand body against a single part, so one handler
                // per hand is enough to know which hand touched.
                for (int i = 0; i < monitorsRight.Length; i++) {
                    monitorsRight[i].OnBodyCollision += OnRightHandCollision;
                }
                for (int i = 0; i < monitorsLeft.Length; i++) {
                    monitorsLeft[i].OnBodyCollision += OnLeftHandCollision;
                }

                listParts = new List<XdeAsbPart>();
                listParts.AddRange(FindObjectsOfType<XdeAsbPart>());
            }
        }



        void Awake()
        {
            // Quit also removes the monitor object, so cleanup runs when the application exits as
            // well as in OnDestroy.
            Application.quitting += Quit;
        }

        void Update()
        {
            // Attach and detach methods set enabled to false while they await, which pauses this
            // loop so a touched part cannot expire mid-attach.
            if (clientConfig != null && clientConfig.isPrimary) {
                if(bothHands) {
                    // Set by InitBothHands for parts that have a joint. The manipulator is bound
                    // on the next frame, after its device has been moved to the part's pose.
                    if(attachWithDelay) {
                        AttachRigidBodyBothHands();
                        attachWithDelay = false;
                    }
                    UpdateBothHandsAttach();
                }

                // A contact report sets the countdown to coolDown (10), so a touch ends 10 frames
                // after the last report. A negative trigger count skips both branches and keeps
                // the touch.
                if (touchRightCoolDown > 0) {
                    touchRightCoolDown--;
                }
                if (touchRightCoolDown == 0) {
                    touchedRight = null;
                    touchedRightGap = float.MaxValue;
                }

                if (touchLeftCoolDown > 0) {
                    touchLeftCoolDown--;
                }
                if (touchLeftCoolDown == 0) {
                    touchedLeft = null;
                    touchedLeftGap = float.MaxValue;
                }
            }
        }


        public void CreateMonitors()
        {
            // Builds one contact monitor for each pair of movable part and hand body. With the
            // default flags (4 bodies) and 5 movable parts, that is 20 monitors per hand.
            if (clientConfig != null && clientConfig.isPrimary) {
                // fingers monitoring
                int numDevices = 0;
                if (useFingers) {
                    if(monitorPalm) { numDevices++; }
                    if(monitorIndex) { numDevices++; }
                    if(monitorMiddle) { numDevices++; }
                    if(monitorThumb) { numDevices++; }
                    if (monitorRing) { numDevices++; }
                    if (monitorPinky) { numDevices++; }
                }
                else {
                    // Without fingers, the whole hand is one body, so each array holds one slot.
                    numDevices++;
                }

                rightHandBodies = new XdeRigidBody[numDevices];
                leftHandBodies = new XdeRigidBody[numDevices];
                if (useFingers) {
                    if (rightHand)
                    {
                        SetupMonitoredBodies(rightHand.transform, rightHandBodies, out rightHandPalm);
                    }

                    if (leftHand)
                    {
                        SetupMonitoredBodies(leftHand.transform, leftHandBodies, out leftHandPalm);
                    }
                }
                else {
                    if (humanRightHand) {
                        SetupMonitoredHumanBodies(humanRightHand, rightHandBodies, out rightHandPalm);
                    }

                    if (humanLeftHand) {
                        SetupMonitoredHumanBodies(humanLeftHand, leftHandBodies, out leftHandPalm);
                    }
                }

                // bodies monitoring
                List<XdeAsbPart> parts = new List<XdeAsbPart>();
                parts.AddRange(FindObjectsOfType<XdeAsbPart>());
                // Walks backwards so RemoveAt does not shift entries still to be checked. Parts
                // without a rigid body or with a Fixed joint get no monitors; some of these are
                // handled by CreateTriggers instead.
                for (int i = parts.Count - 1; i >= 0; i--) {
                    if (parts[i].RigidBody == null || parts[i].XdeJointType == XdeAsbPart.JointType.Fixed) {
                        parts.RemoveAt(i);
                    }
                }

                // CleanMonitors looks for this exact child name, so both names must stay the same.
                GameObject go = new GameObject("Assembly Hands Monitors");
                go.transform.SetParent(this.transform);
                // The arrays are part-major: the monitor for part i and body j is at index i *
                // bodyCount + j.
                monitorsRight = new XdeContactsMonitor[parts.Count * rightHandBodies.Length];
                monitorsLeft = new XdeContactsMonitor[parts.Count * leftHandBodies.Length];
                XdeScene scene = FindObjectOfType<XdeScene>();
                int indexRH = 0;
                int indexLH = 0;
                // All monitors share the scene's collision group monitor, which is added to the
                // scene if it is not there yet.
                XdeCollisionGroupsMonitor serverMonitor = scene.GetComponent<XdeCollisionGroupsMonitor>();
                if (serverMonitor == null) {
                    serverMonitor = scene.gameObject.AddComponent<XdeCollisionGroupsMonitor>();
                }

                for (int i = 0; i < parts.Count; i++) {
                    for (int j = 0; j < rightHandBodies.Length; j++) {
                        monitorsRight[indexRH] = go.AddComponent<XdeContactsMonitor>();
                        monitorsRight[indexRH].monitor = serverMonitor;
                        monitorsRight[indexRH].mode = XdeContactsMonitor.MonitorMode.BodyPair;
                        monitorsRight[indexRH].bodyA = rightHandBodies[j];
                        monitorsRight[indexRH].bodyB = parts[i].RigidBody;
                        indexRH++;
                    }
                    for (int j = 0; j < leftHandBodies.Length; j++) {
                        monitorsLeft[indexLH] = go.AddComponent<XdeContactsMonitor>();
                        monitorsLeft[indexLH].monitor = serverMonitor;
                        monitorsLeft[indexLH].mode = XdeContactsMonitor.MonitorMode.BodyPair;
                        monitorsLeft[indexLH].bodyA = leftHandBodies[j];
                        monitorsLeft[indexLH].bodyB = parts[i].RigidBody;
                        indexLH++;
                    }
                }
            }
        }



        /// <summary>
        /// Covers parts the contact monitors skip: parts with no rigid body but with a Unity
        /// collider somewhere under them. Hand bodies only get Unity colliders when at least one
        /// such part exists.
        /// </summary>
        public void CreateTriggers()
        {
            if (clientConfig != null && clientConfig.isPrimary) {
                List<XdeAsbPart> parts = new List<XdeAsbPart>();
                parts.AddRange(FindObjectsOfType<XdeAsbPart>());

                // clean array of parts
                for (int i = parts.Count - 1; i >= 0; i--) {
                    if (parts[i].RigidBody != null) {
                        parts.RemoveAt(i);
                        continue;
                    }
                    if (parts[i].GetComponentInChildren<Collider>() == null) {
                        parts.RemoveAt(i);
                        continue;
                    }
                }

                if (parts.Count > 0) {
                    for (int i = 0; i < rightHandBodies.Length; i++) {
                        if (rightHandBodies[i] == null) { continue; }
                        if (rightHandPalm == rightHandBodies[i]) {
                            // The palm gets a convex mesh collider; the fingers below get small
                            // capsules instead.
                            if (rightHandBodies[i].GetComponent<MeshCollider>() == null) {
                                MeshCollider mc = rightHandBodies[i].gameObject.AddComponent<MeshCollider>();
                                mc.convex = true;
                            }
                        }
                        else {
                            if (rightHandBodies[i].GetComponent<CapsuleCollider>() == null) {
                                CapsuleCollider col = rightHandBodies[i].gameObject.AddComponent<CapsuleCollider>();
                                // Direction 0 is the X axis. The capsule is 0.04 long with radius
                                // 0.008, and its centre is moved -0.0125 along X, so it spans
                                // about -0.0325 to 0.0075 on that axis.
                                col.direction = 0;
                                col.radius = 0.008f;
                                col.height = 0.04f;
                                col.center = new Vector3(-0.0125f, 0, 0);
                            }
                        }

                        // Unity only sends trigger events when one of the two colliders has a
                        // Rigidbody. Making it kinematic keeps Unity physics from moving the hand.
                        if (rightHandBodies[i].GetComponent<Rigidbody>() == null) {
                            Rigidbody rgbd = rightHandBodies[i].gameObject.AddComponent<Rigidbody>();
                            rgbd.isKinematic = true;
                        }
                        // GetComponent returns the first collider on the body, so a body that
                        // already had a different collider uses that one as the trigger.
                        Collider c = rightHandBodies[i].GetComponent<Collider>();
                        if (c != null) {
                            c.isTrigger = true;

                            XdeAsbCollisionEvents cEvents = rightHandBodies[i].gameObject.GetComponent<XdeAsbCollisionEvents>();
                            if (cEvents == null) {
                                cEvents = rightHandBodies[i].gameObject.AddComponent<XdeAsbCollisionEvents>();
                            }
                            cEvents.OnTriggerEnterEvent += OnHandEnterTrigger;
                            cEvents.OnTriggerExitEvent += OnHandExitTrigger;
                        }
                    }

                    // Same setup for the left hand's bodies.
                    for (int i = 0; i < leftHandBodies.Length; i++) {
                        if (leftHandBodies[i] == null) { continue; }
                        if (leftHandPalm == leftHandBodies[i]) {
                            if (leftHandBodies[i].GetComponent<MeshCollider>() == null) {
                                MeshCollider mc = leftHandBodies[i].gameObject.AddComponent<MeshCollider>();
                                mc.convex = true;
                            }
                        }
                        else {
                            if (leftHandBodies[i].GetComponent<CapsuleCollider>() == null) {
                                CapsuleCollider col = leftHandBodies[i].gameObject.AddComponent<CapsuleCollider>();
                                col.direction = 0;
                                col.radius = 0.008f;
                                col.height = 0.04f;
                                col.center = new Vector3(-0.0125f, 0, 0);
                            }
                        }

                        if (leftHandBodies[i].GetComponent<Rigidbody>() == null) {
                            Rigidbody rgbd = leftHandBodies[i].gameObject.AddComponent<Rigidbody>();
                            rgbd.isKinematic = true;
                        }
                        Collider c = leftHandBodies[i].GetComponent<Collider>();
                        if (c != null) {
                            c.isTrigger = true;

                            XdeAsbCollisionEvents cEvents = leftHandBodies[i].gameObject.GetComponent<XdeAsbCollisionEvents>();
                            if (cEvents == null) {
                                cEvents = leftHandBodies[i].gameObject.AddComponent<XdeAsbCollisionEvents>();
                            }
                            cEvents.OnTriggerEnterEvent += OnHandEnterTrigger;
                            cEvents.OnTriggerExitEvent += OnHandExitTrigger;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Removes the monitors only on the primary client, since only it created them, and always
        /// removes the quitting callback added in Awake.
        /// </summary>
        void OnDestroy()
        {
            if (clientConfig != null && clientConfig.isPrimary) {
                CleanMonitors();
            }
            Application.quitting -= Quit;
        }

        void Quit()
        {
            if (clientConfig != null && clientConfig.isPrimary) {
                CleanMonitors();
            }
        }





        /// <summary>
        /// Returns the child named "palm" in finger mode, or null when there is none; in
        /// single-body mode it returns the hand itself. CreateManipulators parents the manipulator
        /// target to this transform.
        /// </summary>
        public Transform FindPalmBodies(Transform handTransform)
        {
            if (useFingers) {
                for (int i = 0; i < handTransform.childCount; i++) {
                    if (handTransform.GetChild(i).name == "palm") {
                        return handTransform.GetChild(i);
                    }
                }

            }
            else {
                return handTransform;
            }

            return null;
        }

        /// <summary>
        /// Only direct children are searched, by exact name. The array must be sized by
        /// CreateMonitors with the same flags; an extra child with a matching name would write past
        /// the end of the array.
        /// </summary>
        public void SetupMonitoredBodies(Transform handTransform, XdeRigidBody[] monitoredBodies, out XdeRigidBody palm)
        {
            palm = null;
            int count = 0;
            // Slots are filled in child order, not flag order, so the array index says nothing
            // about which finger a body is.
            for (int i = 0; i < handTransform.childCount; i++) {
                // palm
                if (handTransform.GetChild(i).name == "palm") {
                    XdeRigidBody palmBody = handTransform.GetChild(i).GetComponent<XdeRigidBody>();
                    if (palmBody != null) {
                        palm = palmBody;
                        if (monitorPalm) {
                            monitoredBodies[count] = palmBody;
                            count++;
                        }
                    }
                }
                // index
                if (monitorIndex && handTransform.GetChild(i).name == "index_3") {
                    XdeRigidBody cBody = handTransform.GetChild(i).GetComponent<XdeRigidBody>();
                    if (cBody != null) {
                        monitoredBodies[count] = cBody;
                        count++;
                    }
                }
                // middle
                if (monitorMiddle && handTransform.GetChild(i).name == "middle_3") {
                    XdeRigidBody mBody = handTransform.GetChild(i).GetComponent<XdeRigidBody>();
                    if (mBody != null) {
                        monitoredBodies[count] = mBody;
                        count++;
                    }
                }
                // ring
                if (monitorRing && handTransform.GetChild(i).name == "annular_3") {
                    XdeRigidBody aBody = handTransform.GetChild(i).GetComponent<XdeRigidBody>();
                    if (aBody != null) {
                        monitoredBodies[count] = aBody;
                        count++;
                    }
                }
                // pinky
                if (monitorPinky && handTransform.GetChild(i).name == "little_3") {
                    XdeRigidBody pBody = handTransform.GetChild(i).GetComponent<XdeRigidBody>();
                    if (pBody != null) {
                        monitoredBodies[count] = pBody;
                        count++;
                    }
                }
                // thumb
                if (monitorThumb && handTransform.GetChild(i).name == "thumb_3") {
                    XdeRigidBody aBody = handTransform.GetChild(i).GetComponent<XdeRigidBody>();
                    if (aBody != null) {
                        monitoredBodies[count] = aBody;
                        count++;
                    }
                }
            }
        }

        /// <summary>
        /// In single-body mode the hand is both the palm and the only monitored body, at index 0 of
        /// a one-slot array.
        /// </summary>
        public void SetupMonitoredHumanBodies(XdeRigidBody hand, XdeRigidBody[] monitoredBodies, out XdeRigidBody palm)
        {
            palm = hand;
            monitoredBodies[0] = hand;
        }

        /// <summary>
        /// Destroys only the first child with the monitor object's name, which takes all its
        /// XdeContactsMonitor components with it.
        /// </summary>
        public void CleanMonitors()
        {
            for (int i = 0; i < this.transform.childCount; i++) {
                if (this.transform.GetChild(i).name == "Assembly Hands Monitors") {
                    DestroyImmediate(this.transform.GetChild(i).gameObject);
                    return;
                }
            }
        }


        /// <summary>
        /// Loop pass 0 builds the right hand and pass 1 the left. Each builds a manipulator object
        /// under this component and a target object that follows the palm.
        /// </summary>
        public void CreateManipulators() {

            for (int i = 0; i < 2; i++) {
                Transform handTransform = null;
                if (i == 0) {
                    if(useFingers) {
                        handTransform = rightHand.transform;
                    }
                    else {
                        handTransform = humanRightHand.transform;
                    }
                }
                else {
                    if(useFingers) {
                        handTransform = leftHand.transform;
                    }
                    else {
                        handTransform = humanLeftHand.transform;
                    }
                }

                if(handTransform != null) {
                    GameObject go;
                    if(i == 0) {
                        go = new GameObject("Right Hand Manipulator");
                    }
                    else {
                        go = new GameObject("Left Hand Manipulator");
                    }
                    go.transform.SetParent(this.transform);

                    // target transform
                    GameObject goTarget;
                    if(i == 0) {
                        goTarget = new GameObject("Right Hand Target");
                    }
                    else {
                        goTarget = new GameObject("Left Hand Target");
                    }
                    // Both new objects get this client's id from ClientSettings.
                    XdeIdentity clientToAttribute = goTarget.AddComponent<XdeIdentity>();
                    clientToAttribute.clientId = ClientSettings.getClientSettings().desc.id;
                    XdeTransform target = goTarget.AddComponent<XdeTransform>();
                    Transform payload = target.transform;
                    // Zero local position and rotation put the target exactly on the palm, so it
                    // moves with the hand until InitBothHands unparents it.
                    payload.SetParent(FindPalmBodies(handTransform));
                    payload.localPosition = Vector3.zero;
                    payload.localRotation = Quaternion.identity;

                    // manipulator
                    XdeIdentity clientToAttribute2 = go.AddComponent<XdeIdentity>();
                    clientToAttribute2.clientId = ClientSettings.getClientSettings().desc.id;
                    XdePositionBasedManipulator manip = go.AddComponent<XdePositionBasedManipulator>();
                    // Settings for the manipulator: it attaches automatically, computes its offset
                    // when attaching, uses a lever arm, and follows the palm target as its device.
                    manip.autoAttach = true;
                    manip.computeOffsetOnAttach = true;
                    manip.device = target;
                    manip.enableLeverArm = true;
                }
            }
        }


        /// <summary>
        /// True as soon as one manipulator under this object has a device inside either hand's
        /// hierarchy; it does not check that both hands have one.
        /// </summary>
        public bool AreManipulatorsCreated()
        {
            XdePositionBasedManipulator[] manips = this.GetComponentsInChildren<XdePositionBasedManipulator>();
            foreach (XdePositionBasedManipulator manip in manips) {
                if (manip != null && manip.device != null) {
                    if (useFingers) {
                        if (manip.device.transform.IsChildOf(rightHand.transform) || manip.device.transform.IsChildOf(leftHand.transform)) {
                            return true;
                        }
                    }
                    else {
                        if (manip.device.transform.IsChildOf(humanRightHand.transform) || manip.device.transform.IsChildOf(humanLeftHand.transform)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Destroys the device target first, then the manipulator object, for each manipulator
        /// whose device lies under one of the current hands.
        /// </summary>
        public void CleanManipulators()
        {
            XdePositionBasedManipulator[] manips = this.GetComponentsInChildren<XdePositionBasedManipulator>();
            foreach (XdePositionBasedManipulator manip in manips) {
                if (manip != null && manip.device != null) {
                    if (useFingers) {
                        if (manip.device.transform.IsChildOf(rightHand.transform) || manip.device.transform.IsChildOf(leftHand.transform)) {
                            DestroyImmediate(manip.device.gameObject);
                            DestroyImmediate(manip.gameObject);
                        }
                    }
                    else {
                        if (manip.device.transform.IsChildOf(humanRightHand.transform) || manip.device.transform.IsChildOf(humanLeftHand.transform)) {
                            DestroyImmediate(manip.device.gameObject);
                            DestroyImmediate(manip.gameObject);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Sorts manipulators by which hand their device is under. If several match one hand, the
        /// last one found is kept.
        /// </summary>
        public void FindManipulators()
        {
            XdePositionBasedManipulator[] manips = this.GetComponentsInChildren<XdePositionBasedManipulator>();
            foreach (XdePositionBasedManipulator manip in manips) {
                if (manip.device != null) {
                    if ((useFingers && manip.device.transform.IsChildOf(rightHand.transform)) || (!useFingers && manip.device.transform.IsChildOf(humanRightHand.transform))) {
                        rightManipulator = manip;
                        rightManipulatorTarget = manip.device.transform;
                    }
                    if ((useFingers && manip.device.transform.IsChildOf(leftHand.transform)) || (!useFingers && manip.device.transform.IsChildOf(humanLeftHand.transform))) {
                        leftManipulator = manip;
                        leftManipulatorTarget = manip.device.transform;
                    }
                }
            }
        }


        /// <summary>
        /// Returns true only when all four grasp events hold a persistent listener bound to this
        /// component by method name. The four listener id fields are refreshed on every call.
        /// </summary>
        public bool AreHandGraspingCallbacksCreated()
        {
            if (leapMotionTranforms != null) {
                XdeAsbLeapMotionHandGrasping graspingScript = leapMotionTranforms.GetComponent<XdeAsbLeapMotionHandGrasping>();
                if (graspingScript != null) {
                    bool ret = true;

                    listenerIdAttachR = LookForMethodInEvent("AttachRightHand", graspingScript.onRightHandClosed);
                    if (listenerIdAttachR < 0) { ret = false; }
                    listenerIdDetachR = LookForMethodInEvent("DetachRightHand", graspingScript.onRightHandOpened);
                    if (listenerIdDetachR < 0) { ret = false; }
                    listenerIdAttachL = LookForMethodInEvent("AttachLeftHand", graspingScript.onLeftHandClosed);
                    if (listenerIdAttachL < 0) { ret = false; }
                    listenerIdDetachL = LookForMethodInEvent("DetachLeftHand", graspingScript.onLeftHandOpened);
                    if (listenerIdDetachL < 0) { ret = false; }

                    return ret;
                }
            }
            return false;
        }


        /// <summary>
        /// Matches by method name and target object, which is how UnityEvent stores persistent
        /// listeners. Returns the listener index, or -1 when the event is null or has no match.
        /// </summary>
        private int LookForMethodInEvent(string method, UnityEvent triggerEvent)
        {
            if (triggerEvent != null) {
                for (int i = 0; i < triggerEvent.GetPersistentEventCount(); i++) {
                    if (triggerEvent.GetPersistentMethodName(i).Equals(method) && triggerEvent.GetPersistentTarget(i) == this) {
                        return i;
                    }
                }
            }
            return -1;
        }






        /// <summary>
        /// Frames a contact-based touch lasts after the last report, because Update subtracts one
        /// per frame.
        /// </summary>
        short coolDown = 10;

        /// <summary>
        /// A contact report can list the hand body as either body_i or body_j, so body_i is
        /// compared with the right hand's monitored bodies and the part is taken to be the other
        /// body.
        /// </summary>
        public void OnRightHandCollision(xde_types.core.contact_bodypair p)
        {
            xde.client.core.Body bodyI = m_manager.Client.getComponent(p.body_i) as xde.client.core.Body;
            xde.client.core.Body bodyJ = m_manager.Client.getComponent(p.body_j) as xde.client.core.Body;
            XdeRigidBody contactRigidBodyI = (XdeRigidBody)m_manager.GetBody(bodyI);
            XdeRigidBody contactRigidBodyJ = (XdeRigidBody)m_manager.GetBody(bodyJ);
            XdeRigidBody part;
            // If body_i does not resolve to a scene body, body_j is taken as the part.
            if(contactRigidBodyI == null) {
                part = contactRigidBodyJ;
            }
            else {
                bool isBody = false;
                for(int i=0; i<rightHandBodies.Length; i++) {
                    if(contactRigidBodyI == rightHandBodies[i]) {
                        isBody = true;
                        break;
                    }
                }
                if(isBody) {
                    part = contactRigidBodyJ;
                }
                else {
                    part = contactRigidBodyI;
                }
            }

            // Only grabbable assembly parts become touched. Other bodies in contact are ignored
            // and do not reset the countdown.
            XdeAsbPart asbPart = part.GetComponent<XdeAsbPart>();
            if(asbPart != null && asbPart.Grabbable) {
                // The deepest contact point is kept. If the report has no points, minGap stays at
                // float.MaxValue, which can only be chosen when nothing is touched yet.
                float minGap = float.MaxValue;
                for (int i = 0; i < p.points.Count; i++) {
                    if (minGap > (float)p.points[i].gap) {
                        minGap = (float)p.points[i].gap;
                    }
                }

                // Example: the hand touches part A with a gap of 0.004 while B reports 0.001; B
                // replaces A. A later report from A with 0.003 does not switch back.
                if (touchedRight != null) {
                    if (minGap < touchedRightGap) {
                        // nearer body found
                        touchedRight = part.transform;
                        touchedRightGap = minGap;
                    }
                }
                else {
                    touchedRight = part.transform;
                    touchedRightGap = minGap;
                }
                // Every accepted report restarts the 10-frame countdown, even when it did not
                // replace the touched part.
                touchRightCoolDown = coolDown;
            }
        }


        /// <summary>
        /// Mirror of OnRightHandCollision, using the left hand's bodies and touch fields.
        /// </summary>
        public void OnLeftHandCollision(xde_types.core.contact_bodypair p)
        {
            xde.client.core.Body bodyI = m_manager.Client.getComponent(p.body_i) as xde.client.core.Body;
            xde.client.core.Body bodyJ = m_manager.Client.getComponent(p.body_j) as xde.client.core.Body;
            XdeRigidBody contactRigidBodyI = (XdeRigidBody)m_manager.GetBody(bodyI);
            XdeRigidBody contactRigidBodyJ = (XdeRigidBody)m_manager.GetBody(bodyJ);
            XdeRigidBody part;
            if (contactRigidBodyI == null) {
                part = contactRigidBodyJ;
            }
            else {
                bool isBody = false;
                for (int i = 0; i < leftHandBodies.Length; i++) {
                    if (contactRigidBodyI == leftHandBodies[i]) {
                        isBody = true;
                        break;
                    }
                }
                if (isBody) {
                    part = contactRigidBodyJ;
                }
                else {
                    part = contactRigidBodyI;
                }
            }

            XdeAsbPart asbPart = part.GetComponent<XdeAsbPart>();
            if (asbPart != null && asbPart.Grabbable) {
                float minGap = float.MaxValue;
                for (int i = 0; i < p.points.Count; i++) {
                    if (minGap > (float)p.points[i].gap) {
                        minGap = (float)p.points[i].gap;
                    }
                }

                if (touchedLeft != null) {
                    if (minGap < touchedLeftGap) {
                        // nearer body found
                        touchedLeft = part.transform;
                        touchedLeftGap = minGap;
                    }
                }
                else {
                    touchedLeft = part.transform;
                    touchedLeftGap = minGap;
                }
                touchLeftCoolDown = coolDown;
            }
        }



        /// <summary>
        /// Counts trigger overlaps using negative countdown values. Example: the first finger
        /// enters part P and 0 (or a positive value) becomes -1 with P touched; a second finger
        /// entering P makes it -2; overlaps with a different part are ignored while the value is
        /// negative.
        /// </summary>
        public void OnHandEnterTrigger(Collider me, Collider other)
        {
            // The entered collider must sit on the same object as an XdeAsbPart for anything to
            // happen.
            if (other.GetComponent<XdeAsbPart>() != null) {
                for (int i = 0; i < leftHandBodies.Length; i++) {
                    if (leftHandBodies[i].GetComponent<Collider>() == me) {
                        // A trigger overlap counts as a gap of 0, so only penetrating contact
                        // reports (negative gap) can replace the touched part.
                        touchedLeftGap = 0;

                        XdeAsbPart asbPart = other.GetComponentInParent<XdeAsbPart>();
                        if (asbPart != null) {
                            if (touchedLeft == asbPart.transform) {
                                touchLeftCoolDown--;
                            }
                            else {
                                if (touchLeftCoolDown >= 0) {
                                    touchLeftCoolDown = -1;
                                    touchedLeft = asbPart.transform;
                                }
                            }
                        }
                    }
                }
                // For the right hand, the touched transform is the collider's own transform rather
                // than the part found above it.
                for (int i = 0; i < rightHandBodies.Length; i++) {
                    if (rightHandBodies[i].GetComponent<Collider>() == me) {
                        touchedRightGap = 0;

                        if (other.GetComponentInParent<XdeAsbPart>() != null) {

                            if (touchedRight == other.transform) {
                                touchRightCoolDown--;
                            }
                            else {
                                if (touchRightCoolDown >= 0) {
                                    touchRightCoolDown = -1;
                                    touchedRight = other.transform;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the overlap count from OnHandEnterTrigger. Example: from -2, two exits give -1
        /// and then 0. The touch is not cleared here at 0; Update clears it on the next frame
        /// because the value is exactly 0.
        /// </summary>
        public void OnHandExitTrigger(Collider me, Collider other)
        {
            if (other.GetComponent<XdeAsbPart>() != null) {
                for (int i = 0; i < leftHandBodies.Length; i++) {
                    if (leftHandBodies[i].GetComponent<Collider>() == me && touchedLeft != null) {
                        // Only an exit from the first collider on the touched part is counted.
                        if (touchedLeft.GetComponent<Collider>() == other) {
                            touchLeftCoolDown++;
                            if (touchLeftCoolDown > 0) {
                                touchedLeft = null;
                            }
                        }
                    }
                }
                for (int i = 0; i < rightHandBodies.Length; i++) {
                    if (rightHandBodies[i].GetComponent<Collider>() == me && touchedRight != null) {
                        if (touchedRight.GetComponent<Collider>() == other) {
                            touchRightCoolDown++;
                            if (touchRightCoolDown > 0) {
                                touchedRight = null;
                            }
                        }
                    }
                }
            }
        }









        /// <summary>
        /// Fallback used when no part is touched: finds the part in listParts whose origin is
        /// nearest the palm and marks it touched only if it lies under the palm.
        /// </summary>
        public void AttachRightHandNearestPart()
        {
            float minDist = float.MaxValue;
            XdeAsbPart nearestPart = null;
            for (int i = 0; i < listParts.Count; i++) {
                if (listParts[i] != null) {
                    float dist = Vector3.Distance(rightHandPalm.transform.position, listParts[i].transform.position);
                    // The first entry seeds minDist. Because the comparison is <=, a later part at
                    // the same distance wins the tie.
                    if (i == 0) {
                        minDist = dist;
                    }
                    if (dist <= minDist) {
                        minDist = dist;
                        nearestPart = listParts[i];
                    }
                }
            }

            // The part must be within 0.13 world units of the palm, and the direction to it must
            // be within about 36.9 degrees of the palm's -up axis (cosine above 0.8). Example: a
            // part 0.1 units straight below the palm gives a dot of 1 and is chosen. An empty list
            // leaves minDist at float.MaxValue, so nothing is chosen.
            if (minDist <= 0.13f) {
                Vector3 rightHandToPart = (nearestPart.transform.position - rightHandPalm.transform.position).normalized;
                if (Vector3.Dot(-rightHandPalm.transform.up, rightHandToPart) > 0.8f) {
                    touchedRight = nearestPart.transform;
                }
            }
        }

        /// <summary>
        /// Same search from the left palm, setting touchedLeft.
        /// </summary>
        public void AttachLeftHandNearestPart()
        {
            float minDist = float.MaxValue;
            XdeAsbPart nearestPart = null;
            for (int i = 0; i < listParts.Count; i++) {
                if (listParts[i] != null) {
                    float dist = Vector3.Distance(leftHandPalm.transform.position, listParts[i].transform.position);
                    if (i == 0) {
                        minDist = dist;
                    }
                    if (dist <= minDist) {
                        minDist = dist;
                        nearestPart = listParts[i];
                    }
                }
            }

            if (minDist <= 0.13f) {
                Vector3 leftHandToPart = (nearestPart.transform.position - leftHandPalm.transform.position).normalized;
                if (Vector3.Dot(-leftHandPalm.transform.up, leftHandToPart) > 0.8f) {
                    touchedLeft = nearestPart.transform;
                }
            }
        }

        /// <summary>
        /// async void entry point, matching the name that AreHandGraspingCallbacksCreated looks for
        /// on onRightHandClosed.
        /// </summary>
        public async void AttachRightHand() {
            await AttachRightHandAsync();
        }

        /// <summary>
        /// The primary client attaches locally. Any other client sends the RPC to the other peers,
        /// and the primary handles it in RPCAttachRightHand.
        /// </summary>
        public async Task AttachRightHandAsync() {
            if (clientConfig != null && clientConfig.isPrimary) {
                await RPCAttachRightHandAsync();
            }
            else {
                GetComponent<XdeIdentity>().CallRPC(RPCAttachRightHand, XdeRPCMode.Others);
            }
        }

        [XdeRPC]
        async private void RPCAttachRightHand() {
            await RPCAttachRightHandAsync();
        }

        int levelInHierachieRight;
        int levelInHierachieLeft;

        /// <summary>
        /// Attaches only when a touched part exists and the right hand holds nothing. Callers that
        /// re-attach, such as AttachHandAfterWeldAsync, first clear attachedRight.
        /// </summary>
        private async Task RPCAttachRightHandAsync() {
            if (clientConfig == null || !clientConfig.isPrimary) {
                return;
            }
            if (touchedRight == null) {
                AttachRightHandNearestPart();
            }
            if (touchedRight != null && attachedRight == null) {
                // The flag tells a concurrent left-hand attach or detach that this hand is busy.
                // Disabling the component stops Update from expiring the touch or moving a
                // two-handed part during the awaits; the finally block always restores both.
                rightHandIsAttaching = true;
                enabled = false;
                try {

                // find the concerned part
                XdeAsbPart touchedPart = touchedRight.GetComponent<XdeAsbPart>();

                XdeAsbPart finalTouchedPart = touchedPart;
                XdeAsbPart firstValidPart = null;
                
                // The depth is stored in a field, so the left hand's attach can compare against
                // the depth this hand last climbed.
                levelInHierachieRight = 0;
                if(finalTouchedPart.XdeJointType == XdeAsbPart.JointType.NoJoint || finalTouchedPart.XdeJointType == XdeAsbPart.JointType.Fixed) {
                    firstValidPart = finalTouchedPart;
                }
                // Climbs parent bodies while the parent has an XdeAsbPart and is not the left
                // palm. Example: touched C (Hinge) under B (Fixed) under A (NoJoint) ends at A
                // with a depth of 2, and firstValidPart is B, the first NoJoint or Fixed part on
                // the way up.
                while (finalTouchedPart != null && finalTouchedPart.GetParentBody() != null) {
                    if (finalTouchedPart.GetParentBody() == leftHandPalm.transform ||
                        finalTouchedPart.GetParentBody().GetComponent<XdeAsbPart>() == null) {
                        break;
                    }
                    finalTouchedPart = finalTouchedPart.GetParentBody().GetComponent<XdeAsbPart>();
                    levelInHierachieRight++;
                    if (firstValidPart == null)
                    {
                        if(finalTouchedPart.XdeJointType == XdeAsbPart.JointType.NoJoint || finalTouchedPart.XdeJointType == XdeAsbPart.JointType.Fixed)
                        {
                            firstValidPart = finalTouchedPart;
                        }
                    }
                }

                if (finalTouchedPart != null && finalTouchedPart.Grabbable) {
                    // The left hand already holds this root. Touching a hinge or prismatic part
                    // grabs that part alone; otherwise a dismountable sub-part that the left hand
                    // is not touching or holding is grabbed, if this hand climbed at least as deep
                    // as the left did. In every other case both hands end up on the root.
                    if(attachedLeft == finalTouchedPart) {
                        if(touchedPart.XdeJointType ==  XdeAsbPart.JointType.Hinge || touchedPart.XdeJointType == XdeAsbPart.JointType.Prismatic) {
                            finalTouchedPart = touchedPart;
                        }
                        else if(firstValidPart != null && firstValidPart.Dismountable) {
                            XdeAsbPart partInOtherHand;
                            if(touchedLeft != null) {
                                partInOtherHand = touchedLeft.GetComponent<XdeAsbPart>();
                            }
                            else {
                                partInOtherHand = attachedLeft;
                            }

                            if (firstValidPart != partInOtherHand)
                            {
                                if (levelInHierachieRight != 0 && levelInHierachieRight >= levelInHierachieLeft)
                                {
                                    finalTouchedPart = firstValidPart;
                                }
                            }
                        }
                    }

                    // NoJoint and Fixed parts are welded to the palm, or handled two-handed; the
                    // other joint types go to the manipulator branch below.
                    if (finalTouchedPart.XdeJointType == XdeAsbPart.JointType.NoJoint || finalTouchedPart.XdeJointType == XdeAsbPart.JointType.Fixed) {
                        // weldable body
                        if(!rightHandIsDetaching) {
                            attachedRight = finalTouchedPart;
                        }

                        await scene.AcquireLock();

                        try {
                            // Only this hand holds the part. A part that is already welded is
                            // re-welded with the palm as parent; otherwise the palm is set as its
                            // parent and it is welded.
                            if (attachedRight != null && attachedLeft != attachedRight) {
                                // not attached in both hands
                                // re-attach the body to the parent
                                if (await attachedRight.IsWeldedAsync()) {
                                    await attachedRight.ReweldAsync(rightHandPalm.transform);
                                }
                                else {
                                    await attachedRight.SetParentBodyAsync(rightHandPalm.transform);
                                    await attachedRight.WeldAsync();
                                }
                            }
                            else if (attachedRight != null) {
                                // attached in both hands
                                if (rightManipulator) {
                                    await attachedRight.UnweldAsync();
                                    await attachedLeft.UnweldAsync();
                                    await attachedRight.SetParentBodyAsync(null);
                                    await attachedLeft.SetParentBodyAsync(null);
                                    InitBothHands();
                                    bothHands = true;
                                }
                                else if (!leftHandIsAttaching) {
                                    if (!leftHandIsDetaching)
                                    {
                                        attachedLeft = null;
                                    }
                                    if (await attachedRight.IsWeldedAsync()) {
                                        await attachedRight.ReweldAsync(rightHandPalm.transform);
                                    }
                                    else {
                                        await attachedRight.SetParentBodyAsync(rightHandPalm.transform);
                                        await attachedRight.WeldAsync();
                                    }
                                }
                                // Tells listeners the left hand lost the part when the takeover
                                // above cleared attachedLeft.
                                if (attachedLeft == null) {
                                    if (HandDetached != null) {
                                        HandDetached(false);
                                    }
                                }
                            }
                        }
                        catch(Exception e) {
                            Debug.LogWarning(e.Message);
                            Debug.LogWarning("Events were probably too quick to handle. Aborting attach.");
                            // A failed weld step leaves the hand holding nothing, so the success
                            // block below is skipped.
                            attachedRight = null;
                        }

                        // after attach is completed
                        if (attachedRight != null) {
                            attachedRight.manipulators.Add(this);
                            if (HandAttached != null) {
                                HandAttached(true, attachedRight);
                            }
                        }
                        // The lock is released on the normal path as well as after a caught
                        // exception.
                        await scene.ReleaseLock();
                    }
                    else {
                        // active body
                        bool activePBM = false;
                        // Hinge and prismatic parts are unwelded so they can move along their
                        // joint, then driven by the right manipulator. Joint types not tested here
                        // leave activePBM false and nothing is attached.
                        if (finalTouchedPart.XdeJointType == XdeAsbPart.JointType.Hinge || finalTouchedPart.XdeJointType == XdeAsbPart.JointType.Prismatic) {
                            activePBM = true;
                            if (await finalTouchedPart.IsWeldedAsync()) {
                                await finalTouchedPart.UnweldAsync();
                            }
                        }
                        else if(finalTouchedPart.XdeJointType == XdeAsbPart.JointType.Fixed) {
                            finalTouchedPart = touchedPart;
                            activePBM = true;
                        }

                        if (activePBM && rightManipulator) {
                            attachedRight = finalTouchedPart;
                            // The device is set back to the palm target, which InitBothHands may
                            // have unparented, before the part's rigid body is bound.
                            rightManipulator.device = rightManipulatorTarget.GetComponent<XdeTransform>();
                            await rightManipulator.AttachRigidBodyAsync(attachedRight.RigidBody);
                            attachedRight.manipulators.Add(this);
                            if (HandAttached != null) {
                                HandAttached(true, attachedRight);
                            }
                        }
                    }
                }
                }
                finally {
                    rightHandIsAttaching = false;
                    enabled = true;
                }
            }
        }





        /// <summary>
        /// async void entry point, matching the name looked for on onLeftHandClosed.
        /// </summary>
        public async void AttachLeftHand() {
            await AttachLeftHandAsync();
        }

        /// <summary>
        /// Same routing as AttachRightHandAsync, for the left hand.
        /// </summary>
        public async Task AttachLeftHandAsync() {
            if (clientConfig != null && clientConfig.isPrimary) {
                await RPCAttachLeftHandAsync();
            }
            else {
                GetComponent<XdeIdentity>().CallRPC(RPCAttachLeftHand, XdeRPCMode.Others);
            }
        }

        [XdeRPC]
        async private void RPCAttachLeftHand() {
            await RPCAttachLeftHandAsync();
        }

        /// <summary>
        /// Mirror of RPCAttachRightHandAsync. The climb stops at the right palm, and the left
        /// hand's depth is compared with the right hand's last depth.
        /// </summary>
        private async Task RPCAttachLeftHandAsync() {
            if (clientConfig == null || !clientConfig.isPrimary) {
                return;
            }
            if (touchedLeft == null) {
                AttachLeftHandNearestPart();
            }
            if (touchedLeft != null && attachedLeft == null) {
                leftHandIsAttaching = true;
                enabled = false;
                try {

                // find the concerned part
                XdeAsbPart touchedPart = touchedLeft.GetComponent<XdeAsbPart>();

                XdeAsbPart finalTouchedPart = touchedPart;
                XdeAsbPart firstValidPart = null;

                levelInHierachieLeft = 0;
                if (finalTouchedPart.XdeJointType == XdeAsbPart.JointType.NoJoint || finalTouchedPart.XdeJointType == XdeAsbPart.JointType.Fixed) {
                    firstValidPart = finalTouchedPart;
                }
                while (finalTouchedPart != null && finalTouchedPart.GetParentBody() != null) {
                    if (finalTouchedPart.GetParentBody() == rightHandPalm.transform ||
                        finalTouchedPart.GetParentBody().GetComponent<XdeAsbPart>() == null) {
                        break;
                    }
                    levelInHierachieLeft++;
                    finalTouchedPart = finalTouchedPart.GetParentBody().GetComponent<XdeAsbPart>();

                    if (firstValidPart == null)
                    {
                        if (finalTouchedPart.XdeJointType == XdeAsbPart.JointType.NoJoint || finalTouchedPart.XdeJointType == XdeAsbPart.JointType.Fixed)
                        {
                            firstValidPart = finalTouchedPart;
                        }
                    }
                }

                if (finalTouchedPart != null && finalTouchedPart.Grabbable) {
                    // Same choice as for the right hand when both hands reach one root.
                    if (attachedRight == finalTouchedPart) {
                        if (touchedPart.XdeJointType ==  XdeAsbPart.JointType.Hinge || touchedPart.XdeJointType == XdeAsbPart.JointType.Prismatic) {
                            finalTouchedPart = touchedPart;
                        }
                        else if (firstValidPart != null && firstValidPart.Dismountable) {
                            XdeAsbPart partInOtherHand;
                            if (touchedRight != null) {
                                partInOtherHand = touchedRight.GetComponent<XdeAsbPart>();
                            }
                            else {
                                partInOtherHand = attachedRight;
                            }

                            if (firstValidPart != partInOtherHand)
                            {
                                if (levelInHierachieLeft != 0 && levelInHierachieLeft >= levelInHierachieRight)
                                {
                                    finalTouchedPart = firstValidPart;
                                }
                            }
                        }
                    }

                    if (finalTouchedPart.XdeJointType == XdeAsbPart.JointType.NoJoint || finalTouchedPart.XdeJointType == XdeAsbPart.JointType.Fixed) {
                        // weldable body
                        if(!leftHandIsDetaching) {
                            attachedLeft = finalTouchedPart;
                        }

                        await scene.AcquireLock();

                        try {
                            if (attachedLeft != null && attachedLeft != attachedRight) {
                                // not attached in both hands
                                // re-attach the body to the parent
                                if (await attachedLeft.IsWeldedAsync()) {
                                    await attachedLeft.ReweldAsync(leftHandPalm.transform);
                                }
                                else {
                                    await attachedLeft.SetParentBodyAsync(leftHandPalm.transform);
                                    await attachedLeft.WeldAsync();
                                }
                            }
                            else if (attachedLeft != null) {
                                // attached in both hands
                                if (rightManipulator) {
                                    await attachedRight.UnweldAsync();
                                    await attachedLeft.UnweldAsync();
                                    await attachedRight.SetParentBodyAsync(null);
                                    await attachedLeft.SetParentBodyAsync(null);
                                    InitBothHands();
                                    bothHands = true;
                                }
                                else if (!rightHandIsAttaching) {
                                    if (!rightHandIsDetaching)
                                    {
                                        attachedRight = null;
                                    }
                                    if (await attachedLeft.IsWeldedAsync()) {
                                        await attachedLeft.ReweldAsync(leftHandPalm.transform);
                                    }
                                    else {
                                        await attachedLeft.SetParentBodyAsync(leftHandPalm.transform);
                                        await attachedLeft.WeldAsync();
                                    }
                                }
                                // Tells listeners the right hand lost the part when the left hand
                                // took it over.
                                if (attachedRight == null) {
                                    if (HandDetached != null) {
                                        HandDetached(true);
                                    }
                                }
                            }
                        }
                        catch(Exception e) {
                            Debug.LogWarning(e.Message);
                            Debug.LogWarning("Events were probably too quick to handle. Aborting attach.");
                            attachedLeft = null;
                        }

                        // after attach is completed
                        if (attachedLeft != null) {
                            attachedLeft.manipulators.Add(this);
                            if (HandAttached != null) {
                                HandAttached(false, attachedLeft);
                            }
                        }
                        await scene.ReleaseLock();
                    }
                    else {
                        // active joint
                        bool activePBM = false;
                        if (finalTouchedPart.XdeJointType == XdeAsbPart.JointType.Hinge || finalTouchedPart.XdeJointType == XdeAsbPart.JointType.Prismatic) {
                            activePBM = true;
                            if (await finalTouchedPart.IsWeldedAsync()) {
                                await finalTouchedPart.UnweldAsync();
                            }
                        }
                        else if (finalTouchedPart.XdeJointType == XdeAsbPart.JointType.Fixed) {
                            activePBM = true;
                            finalTouchedPart = touchedPart;
                        }

                        if (activePBM && leftManipulator) {
                            attachedLeft = finalTouchedPart;
                            leftManipulator.device = leftManipulatorTarget.GetComponent<XdeTransform>();
                            await leftManipulator.AttachRigidBodyAsync(attachedLeft.RigidBody);
                            attachedLeft.manipulators.Add(this);
                            if (HandAttached != null) {
                                HandAttached(false, attachedLeft);
                            }
                        }
                    }
                }
                }
                finally {
                    leftHandIsAttaching = false;
                    enabled = true;
                }
            }
        }






        /// <summary>
        /// Set by InitBothHands; Update binds the right manipulator on the next frame and then
        /// clears it.
        /// </summary>
        bool attachWithDelay = false;
        /// <summary>
        /// Busy flags that the attach and detach methods of each hand check against each other
        /// across their awaits.
        /// </summary>
        bool rightHandIsAttaching = false;
        bool leftHandIsAttaching = false;
        bool rightHandIsDetaching = false;
        bool leftHandIsDetaching = false;

        /// <summary>
        /// Starts two-handed carrying on the right manipulator. It needs both palms, the right
        /// manipulator and attachedRight to be set.
        /// </summary>
        protected void InitBothHands() {
            oldLeftHandPos = leftHandPalm.transform.position;
            oldRightHandPos = rightHandPalm.transform.position;

            oldThumbVecRH = rightHandPalm.transform.forward;
            // The left thumb vector is negated so that both palms' forward axes point the same way
            // for a mirrored grip.
            oldThumbVecLH = -leftHandPalm.transform.forward;

            // init manip attach point once
            rightManipulator.device.transform.parent = null;
            rightManipulator.device.transform.position = attachedRight.transform.position;
            rightManipulator.device.transform.rotation = attachedRight.transform.rotation;

            if(attachedRight.XdeJointType != XdeAsbPart.JointType.NoJoint) {
                attachWithDelay = true;
            }

            offsetRot = attachedRight.transform.rotation;

            UpdateBothHandsAttach();
        }

        private async void AttachRigidBodyBothHands() {
            await AttachRigidBodyBothHandsAsync();
        }

        private async Task AttachRigidBodyBothHandsAsync() {
            await rightManipulator.AttachRigidBodyAsync(attachedRight.RigidBody);
        }

        /// <summary>
        /// Puts the part at the midpoint of the palms. Example: palms at (0,0,0) and (0.4,0,0) give
        /// (0.2,0,0). The rotation is the turn of the palm-to-palm axis since the grab, times the
        /// turn of the mean thumb direction, applied to the starting rotation.
        /// </summary>
        private void UpdateBothHandsAttach() {
            // compute strucure new position
            Vector3 newPos = new Vector3();
            newPos.x = (rightHandPalm.transform.position.x + leftHandPalm.transform.position.x) / 2f;
            newPos.y = (rightHandPalm.transform.position.y + leftHandPalm.transform.position.y) / 2f;
            newPos.z = (rightHandPalm.transform.position.z + leftHandPalm.transform.position.z) / 2f;

            newLeftHandPos = leftHandPalm.transform.position;
            newRightHandPos = rightHandPalm.transform.position;

            Vector3 oldVec = (oldRightHandPos - oldLeftHandPos).normalized;
            Vector3 newVec = (newRightHandPos - newLeftHandPos).normalized;
            Vector3 quart = (oldThumbVecLH + oldThumbVecRH) / 2f;
            Vector3 quartN = (rightHandPalm.transform.forward + -leftHandPalm.transform.forward) / 2f;
            Quaternion axisDiff = Quaternion.FromToRotation(oldVec, newVec) * Quaternion.FromToRotation(quart, quartN);

            // A part without a joint is moved directly; a jointed part is pulled toward the pose
            // through the manipulator device.
            if (attachedRight.XdeJointType == XdeAsbPart.JointType.NoJoint) {
                attachedRight.transform.position = newPos;
                attachedRight.transform.rotation = axisDiff * offsetRot;
            }
            else {
                // active joint
                rightManipulator.device.transform.position = newPos;
                rightManipulator.device.transform.rotation = axisDiff * offsetRot;
            }
        }

        /// <summary>
        /// Moves a hand from a part that was just welded into a structure onto that structure. The
        /// touched part is set first because detaching does not clear it, so the new attach climbs
        /// from parentToWeld.
        /// </summary>
        public async Task AttachHandAfterWeldAsync(XdeAsbPart child, XdeAsbPart parentToWeld) {
            if(child == attachedRight) {
                // attach right hand to new built structure
                touchedRight = parentToWeld.transform;
                await DetachRightHandAsync();
                attachedRight = null;
                await AttachRightHandAsync();
            }
            else if(child == attachedLeft) {
                // attach left hand to new built structure
                touchedLeft = parentToWeld.transform;
                await DetachLeftHandAsync();
                attachedLeft = null;
                await AttachLeftHandAsync();
            }
        }

        /// <summary>
        /// async void entry point, matching the name looked for on onRightHandOpened.
        /// </summary>
        public async void DetachRightHand() {
            await DetachRightHandAsync();
        }

        public async Task DetachRightHandAsync() {
            if (clientConfig != null && clientConfig.isPrimary) {
                await RPCDetachRightHandAsync();
            }
            else {
                GetComponent<XdeIdentity>().CallRPC(RPCDetachRightHand, XdeRPCMode.Others);
            }
        }

        [XdeRPC]
        async private void RPCDetachRightHand() {
            await RPCDetachRightHandAsync();
        }

        /// <summary>
        /// Releasing the right hand in two-handed mode passes the part to the left hand, which
        /// welds it to the left palm. Both attached fields are cleared first, so the rest of this
        /// method does nothing.
        /// </summary>
        private async Task RPCDetachRightHandAsync() {
            if (bothHands) {
                // automatic detach of left hand
                bothHands = false;
                touchedLeft = attachedLeft.transform;
                attachedLeft = null;
                attachedRight = null;
                await rightManipulator.DetachAsync();

                // re-init right hand PBM
                rightManipulator.device.transform.parent = rightHandPalm.transform;
                rightManipulator.device.transform.position = rightHandPalm.transform.position;
                rightManipulator.device.transform.rotation = rightHandPalm.transform.rotation;

                // attach left hand
                await AttachLeftHandAsync();
            }
            if (clientConfig == null || !clientConfig.isPrimary) {
                return;
            }
            if (attachedRight != null && !rightHandIsAttaching) {
                rightHandIsDetaching = true;
                // A part whose parent body is the right palm was welded by this hand; any other
                // held part is bound through the manipulator.
                if (attachedRight.GetParentBody() == rightHandPalm.transform) {
                    attachedRight.manipulators.Remove(this);

                    await scene.AcquireLock();

                    try {
                        // weldToVoid keeps the part welded but with no parent; otherwise it is
                        // unwelded and unparented.
                        if (weldToVoid) {
                            if (await attachedRight.IsWeldedAsync()) {
                                await attachedRight.ReweldAsync(null);
                            }
                            else {
                                await attachedRight.SetParentBodyAsync(null);
                                await attachedRight.WeldAsync();
                            }
                        }
                        else {
                            await attachedRight.UnweldAsync();
                            await attachedRight.SetParentBodyAsync(null);
                        }
                    }
                    catch(Exception e) {
                        Debug.LogWarning(e.Message);
                        Debug.LogWarning("Events were probably too quick to handle. Aborting detach.");
                    }

                    await scene.ReleaseLock();
                }
                else if (rightManipulator && await rightManipulator.IsAttachedAsync()) {
                    attachedRight.manipulators.Remove(this);
                    await rightManipulator.DetachAsync();

                    // If the left hand also held this part, it is attached to the left hand again.
                    // The call is async void and is not awaited.
                    if (attachedRight == attachedLeft) {
                        attachedRight = null;
                        AttachLeftHand();
                    }
                }
                // The hand is cleared and the event raised even if the weld step failed and was
                // logged.
                attachedRight = null;
                rightHandIsDetaching = false;
                if (HandDetached != null) {
                    HandDetached(true);
                }
            }
        }

        public async void DetachLeftHand() {
            
            await DetachLeftHandAsync();
        }

        public async Task DetachLeftHandAsync() {
            if (clientConfig != null && clientConfig.isPrimary) {
                await RPCDetachLeftHandAsync();
            }
            else {
                GetComponent<XdeIdentity>().CallRPC(RPCDetachLeftHand, XdeRPCMode.Others);
            }
        }

        [XdeRPC]
        async private void RPCDetachLeftHand() {
            await RPCDetachLeftHandAsync();
        }

        /// <summary>
        /// Mirror of RPCDetachRightHandAsync. In two-handed mode the right manipulator is still the
        /// one released, because it drives the part.
        /// </summary>
        private async Task RPCDetachLeftHandAsync() {
            if (bothHands) {
                // automatic detach of right hand
                bothHands = false;
                touchedRight = attachedRight.transform;
                attachedLeft = null;
                attachedRight = null;
                await rightManipulator.DetachAsync();

                // re-init right hand PBM
                rightManipulator.device.transform.parent = rightHandPalm.transform;
                rightManipulator.device.transform.position = rightHandPalm.transform.position;
                rightManipulator.device.transform.rotation = rightHandPalm.transform.rotation;

                // attach right hand
                await AttachRightHandAsync();
            }
            if (clientConfig == null || !clientConfig.isPrimary) {
                return;
            }
            if (attachedLeft != null && !leftHandIsAttaching) {
                leftHandIsDetaching = true;
                if (attachedLeft.GetParentBody() == leftHandPalm.transform) {
                    attachedLeft.manipulators.Remove(this);

                    await scene.AcquireLock();

                    try {
                        if (weldToVoid) {
                            if (await attachedLeft.IsWeldedAsync()) {
                                await attachedLeft.ReweldAsync(null);
                            }
                            else {
                                await attachedLeft.SetParentBodyAsync(null);
                                await attachedLeft.WeldAsync();
                            }
                        }
                        else {
                            await attachedLeft.UnweldAsync();
                            await attachedLeft.SetParentBodyAsync(null);
                        }
                    }
                    catch(Exception e) {
                        Debug.LogWarning(e.Message);
                        Debug.LogWarning("Events were probably too quick to handle. Aborting detach.");
                    }

                    await scene.ReleaseLock();
                }
                else if (leftManipulator && await leftManipulator.IsAttachedAsync()) {
                    attachedLeft.manipulators.Remove(this);
                    await leftManipulator.DetachAsync();
                }
                else if (rightManipulator && await rightManipulator.IsAttachedAsync()) {
                    if (attachedRight == attachedLeft) {
                        await rightManipulator.DetachAsync();
                        attachedLeft = null;
                        await AttachRightHandAsync();
                    }
                }
                attachedLeft = null;
                leftHandIsDetaching = false;
                if (HandDetached != null) {
                    HandDetached(false);
                }
            }
        }

        public async void DetachBothHands() {
            await DetachBothHandsAsync();
        }

        /// <summary>
        /// Releases the right hand first, then the left. A part held in two hands is passed to the
        /// left hand by the first call and released by the second.
        /// </summary>
        public async Task DetachBothHandsAsync() {
            await DetachRightHandAsync();
            await DetachLeftHandAsync();
        }

        /// <summary>
        /// Toggle for a single input: releases whatever the right hand holds, or tries to grab when
        /// it holds nothing.
        /// </summary>
        public async void AttachOrDetachRightHand() {
            if(attachedRight != null) {
                await DetachRightHandAsync();
            }
            else {
                await AttachRightHandAsync();
            }
        }

        public async void AttachOrDetachLeftHand() {
            if (attachedLeft != null) {
                await DetachLeftHandAsync();
            }
            else {
                await AttachLeftHandAsync();
            }
        }
    }
}
