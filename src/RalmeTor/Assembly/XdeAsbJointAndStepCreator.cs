/*
 * Builds the simulated joints that guide one assembly part, the keypoint targets that mark where
 * it has to go, and the placing steps that check those targets. It also keeps the part's assembled
 * and storage poses. Create is the entry point. It makes sure the part's rigid body, weldable
 * joint and part marker exist, moves the part to its assembled pose, builds joints with
 * CreateJoints, then keypoints and steps with CreateSteps, adds a joint monitor and restores the
 * pose the part had before the call. Generated objects are held in serialized references; when a
 * reference is empty, the object is looked up by name, so repeated calls update objects rather
 * than duplicating them. CreateJoints must run before CreateSteps, because keypoints and steps are
 * parented to or target the prismatic or helical joint.
 */
using UnityEngine;
using System.Collections.Generic;
using RalmeTor.Core;
using RalmeTor.Core.Monitoring;


namespace RalmeTor.Assembly
{
    /// <summary>
    /// Component placed on an assembly part. Its public fields are the settings. Its serialized
    /// private fields remember each joint, keypoint and step it generated, plus the saved poses, so
    /// a later Create updates exactly those objects and Destroy or Forget acts on them alone.
    /// Several creators may sit on one GameObject; they then share the storage pose through
    /// SaveStoragePosition and SelectDefaultSettings.
    /// </summary>
    [AddComponentMenu("XDE/Assembly/Xde Asb Assistant")]
    public class XdeAsbJointAndStepCreator : MonoBehaviour
    {
        /// <summary>
        /// Selects the joint chain CreateJoints builds and the keypoint layout CreateKeypoints
        /// uses. The _ON_BALL values put two limited hinges between the support and the sliding
        /// joint.
        /// </summary>
        public enum JointType
        {
            /// <summary>
            /// FIXED creates no joint: the part is handled only by its weldable joint and one
            /// keypoint per direction.
            /// </summary>
            FIXED,
            PRISMATIC,
            CYLINDRICAL,
            SCREW,
            PRISMATIC_ON_BALL,
            CYLINDRICAL_ON_BALL,
            /// <summary>
            /// NONE builds nothing in CreateJoints and is what jointTypeCreated holds before the
            /// first build.
            /// </summary>
            NONE
        }

        /// <summary>
        /// Selects the direction of the generated steps. It also decides where joints start,
        /// whether the part starts welded to the joint, and which pose CreateSteps writes into
        /// positionAtStart.
        /// </summary>
        public enum StepType
        {
            ASSEMBLING,
            DISASSEMBLING,
            /// <summary>
            /// The combined values add a second half that runs the opposite way after the first,
            /// using keypoints 3 and 4, or keypoint 2 alone for FIXED.
            /// </summary>
            ASSEMBLING_AND_DISASSEMBLING,
            DISASSEMBLING_AND_ASSEMBLING,
            NONE
        }

        /// <summary>
        /// Sliding direction in the interest point's frame. The Neg_ values flip the joint axis,
        /// the sign of the keypoint sliding offset and the ball hinge axes, but not the keypoint
        /// mainAxis.
        /// </summary>
        public enum Axis
        {
            X,
            Neg_X,
            Y,
            Neg_Y,
            Z,
            Neg_Z,
        }

        /// <summary>
        /// Pose that Awake applies. CreateSteps overwrites this field from the step type on every
        /// build, so a value set by hand lasts only until the next Create with steps enabled.
        /// </summary>
        public enum PositionAtStart
        {
            AssembledPosition,
            StoragePosition,
            None,
        }

        public JointType jointType;
        public StepType stepType;
        /// <summary>
        /// Frame for joint axes, joint placement and keypoint placement. It must belong to this
        /// part: when interestPoint.part differs, CreateRigidBody logs a message and resets it to
        /// the part's own XdeAsbPart.
        /// </summary>
        public XdeAsbInterestPoint interestPoint;
        /// <summary>
        /// Body the joint chain hangs from, and the parent under which joints and some keypoints
        /// are created. Without a support they become siblings of the part, and the assembled pose
        /// is stored in world space.
        /// </summary>
        public XdeRigidBody support;
        public float ballJointCenterOffset = 0.0f;
        /// <summary>
        /// Joint and step types of the last build. Create compares them with jointType and stepType
        /// to choose between a full rebuild, a rebuild of keypoints and steps only, or an in-place
        /// update.
        /// </summary>
        public JointType jointTypeCreated = JointType.NONE;
        public StepType stepTypeCreated = StepType.NONE;
        /// <summary>
        /// When set, each keypoint made by CreateKeypoint gets a small cube mesh and a box
        /// collider. When cleared, the next build removes those components from the keypoints.
        /// </summary>
        public bool createCubeOnKeyPoints;

        /// <summary>
        /// Read-only views of the saved flags. Sibling creators read them in SaveStoragePosition
        /// and SelectDefaultSettings.
        /// </summary>
        public bool IsAssembledPositionSaved { get { return assembledPositionSaved; } }
        public bool IsStoragePositionSaved { get { return storagePositionSaved; } }

        /// <summary>
        /// Travel of the sliding joint, 0.01 by default, in the units of transform positions. Its
        /// sign picks the travel direction. It also sets the keypoint sliding offset, the screw
        /// angle and every joint-state tolerance.
        /// </summary>
        public float slidingLength = 10.0e-3f;
        /// <summary>
        /// Axial travel per screw turn. Only the SCREW type reads it, to turn slidingLength into an
        /// angle in degrees and to scale the helical joint's lead.
        /// </summary>
        public float threadLead = 10.0e-3f;
        /// <summary>
        /// Limit of each ball hinge, applied as ±ballJointLimit. CreateKeypoints passes it through
        /// Mathf.Deg2Rad, so there it is treated as degrees.
        /// </summary>
        public float ballJointLimit = 2.0f;
        public Axis slidingAxis;

        /// <summary>
        /// When false, Create builds or updates only the joints. Keypoints, steps, the joint
        /// monitor and stepTypeCreated are left untouched.
        /// </summary>
        public bool createAssemblySteps = true;
        /// <summary>
        /// When true, each generated step after the first gets the previous step as a dependency.
        /// </summary>
        public bool createStepsDependencies = true;
        /// <summary>
        /// Parent of step objects in edit mode. SelectDefaultSettings fills it once with the first
        /// scenario found.
        /// </summary>
        public XdeAsbScenario scenario;
        public PositionAtStart positionAtStart = PositionAtStart.None;

        /// <summary>
        /// Name pieces for generated objects. When a reference is empty, the Create* helpers find
        /// existing objects by these names plus idSuffix, so changing a string makes old objects
        /// invisible to those lookups.
        /// </summary>
        protected const string hinge1Suffix = " Hinge";
        protected const string hinge2Suffix = " Hinge Ball 1";
        protected const string hinge3Suffix = " Hinge Ball 2";
        protected const string prismaticSuffix = " Prismatic";
        protected const string helicalSuffix = " Helical";
        protected const string key1Prefix = "Key 1 ";
        protected const string key2Prefix = "Key 2 ";
        protected const string key3Prefix = "Key 3 ";
        protected const string key4Prefix = "Key 4 ";
        protected const string placingPrefix = "Placing ";

        /// <summary>
        /// Instance id seen by the last CheckCopy. Zero means CheckCopy has never run on this
        /// component.
        /// </summary>
        [SerializeField]
        private int instanceID;
        /// <summary>
        /// References to everything this creator generated. The Are*Created checks, the Destroy*
        /// and Forget* methods and the Create* helpers all read them; a non-null reference is
        /// reused in place.
        /// </summary>
        [SerializeField]
        private XdePrismaticJoint prismaticJoint;
        [SerializeField]
        private XdeWeldableJoint weldableJoint;
        [SerializeField]
        private XdeHingeJoint hingeJoint1;
        [SerializeField]
        private XdeHingeJoint hingeJoint2;
        [SerializeField]
        private XdeHingeJoint hingeJoint3;
        [SerializeField]
        private XdeHelicalJoint helicalJoint;
        [SerializeField]
        private XdeAsbKeypoint keypoint1;
        [SerializeField]
        private XdeAsbKeypoint keypoint2;
        [SerializeField]
        private XdeAsbKeypoint keypoint3;
        [SerializeField]
        private XdeAsbKeypoint keypoint4;
        [SerializeField]
        private XdeAsbPlacing step1;
        [SerializeField]
        private XdeAsbPlacing step2;
        [SerializeField]
        private XdeAsbPlacing step3;
        [SerializeField]
        private XdeAsbPlacing step4;
        /// <summary>
        /// Saved poses. The assembled pose is relative to the support when there is one and in
        /// world space otherwise; the storage pose is always in world space.
        /// </summary>
        [SerializeField]
        private Vector3 assembledPosition;
        [SerializeField]
        private Vector3 storagePosition;
        [SerializeField]
        private Quaternion assembledRotation;
        [SerializeField]
        private Quaternion storageRotation;
        [SerializeField]
        private bool storagePositionSaved;
        [SerializeField]
        private bool assembledPositionSaved;
        /// <summary>
        /// Makes the automatic scenario lookup happen only once, so a scenario cleared by hand is
        /// not filled again.
        /// </summary>
        [SerializeField]
        private bool defaultScenarioSelected;

        /// <summary>
        /// Empty for a single creator, "_i" when several creators share a GameObject. It is
        /// protected and not marked SerializeField, so Unity does not save it, and Create
        /// recomputes it before any name lookup.
        /// </summary>
        protected string idSuffix = "";

        /// <summary>
        /// None leaves the part where it is. The assembled placement first places the support's own
        /// creator, if any.
        /// </summary>
        public void Awake()
        {
            if(positionAtStart == PositionAtStart.AssembledPosition)
            {
                PlacePartAtAssembledPosition(true);
            }
            else if(positionAtStart == PositionAtStart.StoragePosition)
            {
                PlacePartAtStoragePosition();
            }
        }

        /// <summary>
        /// Meant to be called again whenever settings change. Joint objects survive unless the
        /// joint type changed, and keypoints and steps survive unless the step type changed;
        /// otherwise they are updated in place.
        /// </summary>
        public void Create()
        {
            // Runs first so that a duplicated component does not treat the original's objects as
            // its own and then move or destroy them.
            CheckCopy();
            // Rigid body, weldable joint, colliders and part marker must exist before any joint or
            // step refers to them. This also repairs a missing or foreign interest point.
            CreateRigidBody();

            // The suffix is the index in GetComponents order: with two creators, the second gets
            // "_1" on every generated name. Removing or reordering creators changes it, and
            // objects not already held by reference are then no longer found by name.
            XdeAsbJointAndStepCreator[] creators = GetComponents<XdeAsbJointAndStepCreator>();
            if(creators.Length > 1)
            {
                for(int i = 0; i < creators.Length; i++)
                {
                    if(creators[i] == this)
                    {
                        // When a GameObject has several creators, each one's generated object
                        // names get "_index" added so the creators do not find each other's
                        // objects.
                        idSuffix = "_" + i.ToString();
                    }
                }
            }

            // If the joint type changed, everything built before is destroyed before rebuilding.
            if(AreJointsAndStepsCreated() && jointType != jointTypeCreated)
            {
                // Calls this class's parameterless Destroy, which removes steps, keypoints and
                // joints. In edit mode the references then test as null, so the helpers below
                // build fresh objects.
                Destroy();
            }

            // The pose before the call is captured here, because the part is about to be moved to
            // its assembled pose.
            Vector3 position = transform.position;
            Quaternion rotation = transform.rotation;

            // Joints and keypoints are built from the assembled pose. The editor pose is saved at
            // the top and restored at the end.
            if(assembledPositionSaved)
            {
                // false: only this part moves; the support's creator is not asked to place the
                // support.
                PlacePartAtAssembledPosition(false);
            }
            else
            {
                // First build: the current pose becomes the assembled pose.
                SaveAssembledPosition();
            }

            if(interestPoint == null)
            {
                interestPoint = transform.gameObject.GetComponent<XdeAsbPart>();
            }
            // An early return here skips the pose restore at the end, so the part stays at its
            // assembled pose and jointTypeCreated keeps its old value.
            if(interestPoint == null)
            {
                UnityEngine.Debug.Log("Component XdeAsbPart is missing on "+transform.name+". Press button \"Create assembly part\" to add the missing components");
                return;
            }
            if(weldableJoint == null)
            {
                weldableJoint = transform.GetComponent<XdeWeldableJoint>();
            }
            if(weldableJoint == null)
            {
                UnityEngine.Debug.Log("Component XdeWeldableJoint is missing on "+transform.name+". Press button \"Create assembly part\" to add the missing components");
                return;
            }
            // The joint helpers reuse existing joint objects, so a rebuild with an unchanged joint
            // type only re-applies axis, limits, damping and pose.
            CreateJoints();
            if(createAssemblySteps)
            {
                // A changed step type with the same joint type rebuilds only the keypoints and
                // steps.
                if(jointTypeCreated == jointType && stepType != stepTypeCreated)
                {
                    // Keypoints go too, because which keypoints exist and how each is validated
                    // depends on the step type. Steps rebuilt afterwards get fresh keypoint lists.
                    DestroyKeypoints();
                    DestroySteps();
                }
                CreateSteps();
                CreateJointsMonitors();
                // Updated only when steps are built, so with createAssemblySteps off the step type
                // is compared again on the next Create.
                stepTypeCreated = stepType;
            }
            transform.position = position;
            transform.rotation = rotation;
            // Recorded last; an early return above leaves it at the old value.
            jointTypeCreated = jointType;
        }

        /// <summary>
        /// Detects a duplicated component by comparing the stored instance id with the current one,
        /// then stores the current id.
        /// </summary>
        public void CheckCopy()
        {
            // A changed instance id means this component was duplicated. Its serialized references
            // still point at the original's joints and steps, so they are dropped and not
            // destroyed.
            if(instanceID != GetInstanceID())
            {
                // Zero means a fresh component that never ran CheckCopy, so there are no
                // references to drop.
                if(instanceID != 0)
                {
                    ForgetJointsAndSteps();
                }
                instanceID = GetInstanceID();
            }
        }

        /// <summary>
        /// True if any joint or any step exists. Create checks it before comparing joint types, so
        /// a first build never calls Destroy.
        /// </summary>
        public bool AreJointsAndStepsCreated()
        {
            if(AreJointsCreated() || AreStepsCreated())
                return true;
            return false;
        }

        /// <summary>
        /// True when the setup made by CreateRigidBody is in place: a weldable joint whose
        /// GameObject carries an XdeAsbPart, and an interest point.
        /// </summary>
        public bool IsPartCreated()
        {
            if(weldableJoint != null && weldableJoint.GetComponent<XdeAsbPart>() != null && interestPoint != null)
            {
                return true;
            }
            return false;
        }

        public bool AreJointsCreated()
        {
            // Unity's overloaded bool operator treats destroyed objects as false.
            if(prismaticJoint || hingeJoint1 || hingeJoint2 || hingeJoint3 || helicalJoint)
                return true;
            return false;
        }

        public bool AreKeypointsCreated()
        {
            if(keypoint1 || keypoint2 || keypoint3 || keypoint4)
                return true;
            return false;
        }

        /// <summary>
        /// Steps count only together with at least one keypoint, so steps left without keypoints
        /// read as not created.
        /// </summary>
        public bool AreStepsCreated()
        {
            if(AreKeypointsCreated() && (step1 || step2 || step3 || step4))
                return true;
            return false;
        }

        /// <summary>
        /// Destroys the whole GameObjects the joints sit on, not only the components. References
        /// are not cleared; Unity's null checks report them as gone once the objects are destroyed.
        /// </summary>
        public void DestroyJoints()
        {
            // Destroy is deferred in play mode; edit mode needs DestroyImmediate.
            if (Application.isPlaying)
            {
                // In play mode Destroy takes effect at the end of the frame, so until then these
                // references still test true.
                if (prismaticJoint)
                {
                    Destroy(prismaticJoint.gameObject);
                }
                if (hingeJoint1)
                {
                    Destroy(hingeJoint1.gameObject);
                }
                if (hingeJoint2)
                {
                    Destroy(hingeJoint2.gameObject);
                }
                if (hingeJoint3)
                {
                    Destroy(hingeJoint3.gameObject);
                }
                if (helicalJoint)
                {
                    Destroy(helicalJoint.gameObject);
                }
            }
            else
            {
                if (prismaticJoint)
                {
                    DestroyImmediate(prismaticJoint.gameObject);
                }
                if (hingeJoint1)
                {
                    DestroyImmediate(hingeJoint1.gameObject);
                }
                if (hingeJoint2)
                {
                    DestroyImmediate(hingeJoint2.gameObject);
                }
                if (hingeJoint3)
                {
                    DestroyImmediate(hingeJoint3.gameObject);
                }
                if (helicalJoint)
                {
                    DestroyImmediate(helicalJoint.gameObject);
                }
            }
        }

        /// <summary>
        /// Same pattern as DestroyJoints, for the four keypoint objects.
        /// </summary>
        public void DestroyKeypoints()
        {
            if(Application.isPlaying)
            {
                if(keypoint1)
                {
                    Destroy(keypoint1.gameObject);
                }
                if(keypoint2)
                {
                    Destroy(keypoint2.gameObject);
                }
                if(keypoint3)
                {
                    Destroy(keypoint3.gameObject);
                }
                if(keypoint4)
                {
                    Destroy(keypoint4.gameObject);
                }
            }
            else
            {
                if(keypoint1)
                {
                    DestroyImmediate(keypoint1.gameObject);
                }
                if(keypoint2)
                {
                    DestroyImmediate(keypoint2.gameObject);
                }
                if(keypoint3)
                {
                    DestroyImmediate(keypoint3.gameObject);
                }
                if(keypoint4)
                {
                    DestroyImmediate(keypoint4.gameObject);
                }
            }
        }

        /// <summary>
        /// Same pattern as DestroyJoints, for the four step objects.
        /// </summary>
        public void DestroySteps()
        {
            if(Application.isPlaying)
            {
                if(step1)
                {
                    Destroy(step1.gameObject);
                }
                if(step2)
                {
                    Destroy(step2.gameObject);
                }
                if(step3)
                {
                    Destroy(step3.gameObject);
                }
                if(step4)
                {
                    Destroy(step4.gameObject);
                }
            }
            else
            {
                if(step1)
                {
                    DestroyImmediate(step1.gameObject);
                }
                if(step2)
                {
                    DestroyImmediate(step2.gameObject);
                }
                if(step3)
                {
                    DestroyImmediate(step3.gameObject);
                }
                if(step4)
                {
                    DestroyImmediate(step4.gameObject);
                }
            }
        }

        /// <summary>
        /// Clears references without destroying anything. The objects stay in the scene, and a
        /// later Create picks them up again only through the name lookups in the Create* helpers.
        /// </summary>
        public void ForgetJointsAndSteps()
        {
            ForgetSteps();
            ForgetJoints();
        }

        public void ForgetSteps()
        {
            // Keypoints are forgotten together with the steps, since the steps list them.
            step1 = step2 = step3 = step4 = null;
            keypoint1 = keypoint2 = keypoint3 = keypoint4 = null;
        }

        public void ForgetJoints()
        {
            prismaticJoint = null;
            hingeJoint1 = hingeJoint2 = hingeJoint3 = null;
            helicalJoint = null;
        }

        /// <summary>
        /// Steps first, then keypoints, then joints. The calls with an argument inside those
        /// helpers resolve to Object.Destroy, not to this method.
        /// </summary>
        public void Destroy()
        {
            DestroySteps();
            DestroyKeypoints();
            DestroyJoints();
        }

        /// <summary>
        /// Fills in defaults for a new setup: the scenario (once), a storage pose copied from a
        /// sibling creator, and the weldable joint and interest point if they are missing.
        /// </summary>
        public void SelectDefaultSettings()
        {
            if(!defaultScenarioSelected && scenario == null)
            {
                scenario = FindObjectOfType<XdeAsbScenario>();
                defaultScenarioSelected = true;
            }
            XdeAsbJointAndStepCreator[] creators = GetComponents<XdeAsbJointAndStepCreator>();
            for(int i = 0; i < creators.Length; i++)
            {
                // When several siblings have a storage pose, the last one in GetComponents order
                // wins. The copy happens on every call, so this creator's own storage pose is
                // overwritten.
                if(creators[i] != this && creators[i].IsStoragePositionSaved)
                {
                    storagePosition = creators[i].storagePosition;
                    storageRotation = creators[i].storageRotation;
                    storagePositionSaved = true;
                }
            }

            if(weldableJoint == null)
            {
                weldableJoint = transform.GetComponent<XdeWeldableJoint>();
            }
            // The part marker is assigned as the interest point because XdeAsbPart is a kind of
            // XdeAsbInterestPoint; it may still be null here if the part has no marker yet.
            if(interestPoint == null)
            {
                XdeAsbPart part = transform.GetComponent<XdeAsbPart>();
                interestPoint = part;
            }
        }

        public void CreateRigidBody()
        {
            if(transform.GetComponent<XdeRigidBody>() == null)
            {
                // Only added when absent, so the settings of an existing rigid body are left
                // alone.
                XdeRigidBody rigidBody = transform.gameObject.AddComponent<XdeRigidBody>();
                rigidBody.customMomentsOfInertia = true;
                // Tiny inertia and a mass of 0.1 with weight off keep the part easy to move by the
                // joints and the user.
                rigidBody.momentsOfInertia = new Vector3(1.0e-9f, 1.0e-9f, 1.0e-9f);
                rigidBody.mass = 1.0e-1;
                rigidBody.EnableWeight(false);
            }
            // Reassigned from this GameObject every time, so a weldable joint reference pointing
            // elsewhere is replaced.
            weldableJoint = transform.GetComponent<XdeWeldableJoint>();
            if(weldableJoint == null)
            {
                weldableJoint = transform.gameObject.AddComponent<XdeWeldableJoint>();
                weldableJoint.useDamping = true;
                // Damping defaults apply only to a freshly added joint, and only where the value
                // is still 0.
                if(weldableJoint.translationDamping == 0.0)
                {
                    weldableJoint.translationDamping = 2;
                }
                if(weldableJoint.rotationDamping == 0.0)
                {
                    weldableJoint.rotationDamping = 0.001;
                }
            }
            // Colliders are added only when none exists anywhere under the part, and then to every
            // GameObject below it that has a MeshFilter, each with a 1e-3 dilation.
            if(transform.GetComponentInChildren<XdeMeshCollider>() == null)
            {
                MeshFilter[] meshFilters = transform.GetComponentsInChildren<MeshFilter>();
                foreach(MeshFilter meshFilter in meshFilters)
                {
                    XdeMeshCollider collider = meshFilter.gameObject.AddComponent<XdeMeshCollider>();
                    collider.dilation = 1.0e-3;
                }
            }

            // Every part ends up with an XdeAsbPart marker, which Create checks and CreateStep
            // adds as a step's interest point.
            XdeAsbPart part = transform.GetComponent<XdeAsbPart>();
            if(part == null)
            {
                part = transform.gameObject.AddComponent<XdeAsbPart>();
            }
            // The interest point must belong to this part. A foreign one is replaced by the part
            // marker after the log message.
            if(interestPoint == null)
            {
                interestPoint = part;
            }
            else if(interestPoint.part != part)
            {
                UnityEngine.Debug.Log("XdeAsbInterestPoint  "+ interestPoint.name+" have to be a child of XdeAsbPart "+part.name);
                interestPoint = part;
            }
        }

        /// <summary>
        /// Finds or adds the rigid body on a joint object. Its settings are re-applied on every
        /// call, even to an existing body.
        /// </summary>
        protected XdeRigidBody SetUpRigidBodyJoint(Transform trans)
        {
            XdeRigidBody rigidBody = trans.GetComponent<XdeRigidBody>();

            if(rigidBody == null)
            {
                rigidBody = trans.gameObject.AddComponent<XdeRigidBody>();
            }
            // Joint bodies are nearly massless so they do not add inertia to the chain.
            rigidBody.mass = 1.0e-9f;
            // Weight is off so the chain of joint bodies is not pulled down on start.
            rigidBody.weightEnabledOnStart = false;
            rigidBody.customMomentsOfInertia = true;
            rigidBody.momentsOfInertia = new Vector3(1.0e-9f, 1.0e-9f, 1.0e-9f);

            return rigidBody;
        }

        /// <summary>
        /// FIXED and NONE build nothing here. For the _ON_BALL types the sliding joints are built
        /// first, because CreateBallJoints reparents them onto the ball hinges.
        /// </summary>
        protected void CreateJoints()
        {
            switch(jointType)
            {
                case JointType.PRISMATIC:
                CreatePrismaticJoints();
                break;

                case JointType.CYLINDRICAL:
                CreateCylindricalJoints();
                break;

                case JointType.SCREW:
                CreateScrewJoints();
                break;

                case JointType.PRISMATIC_ON_BALL:
                CreatePrismaticJoints();
                CreateBallJoints();
                break;

                case JointType.CYLINDRICAL_ON_BALL:
                CreateCylindricalJoints();
                CreateBallJoints();
                break;
            }
        }

        /// <summary>
        /// Adds or reuses an XdeUnitJointMonitor on the joint whose value the keypoints read, and
        /// points its targetJoint at it: the helical joint for SCREW, the prismatic joint for the
        /// sliding types.
        /// </summary>
        protected void CreateJointsMonitors()
        {
            XdeUnitJoint joint = null;
            //create joints monitors
            if (jointType == JointType.SCREW)
            {
                joint = helicalJoint;
            }
            else if (jointType != JointType.FIXED)
            {
                joint = prismaticJoint;
            }
            // For NONE the prismatic reference may be empty, and then no monitor is added.
            if(joint != null)
            {
                XdeUnitJointMonitor monitor = joint.gameObject.GetComponent<XdeUnitJointMonitor>();
                if(monitor == null)
                {
                    monitor = joint.gameObject.AddComponent<XdeUnitJointMonitor>();
                }
                if(monitor != null)
                {
                    monitor.targetJoint = joint;
                }
            }
        }

        /// <summary>
        /// Builds or updates the single prismatic joint for PRISMATIC and PRISMATIC_ON_BALL. The
        /// joint hangs from the support; the _ON_BALL case is reparented later by CreateBallJoints.
        /// </summary>
        protected void CreatePrismaticJoints()
        {
            // The axis starts in the interest point's frame; a zero vector remains only if
            // slidingAxis holds a value outside the enum.
            Vector3 axis = Vector3.zero;
            switch(slidingAxis)
            {
                case Axis.X:
                axis = Vector3.right;
                break;

                case Axis.Neg_X:
                axis = -Vector3.right;
                break;

                case Axis.Y:
                axis = Vector3.up;
                break;

                case Axis.Neg_Y:
                axis = -Vector3.up;
                break;

                case Axis.Z:
                axis = Vector3.forward;
                break;

                case Axis.Neg_Z:
                axis = -Vector3.forward;
                break;
            }
            // When the interest point is a child marker and not the part itself, the axis is
            // converted into the part's local frame. With the part unrotated and the marker turned
            // 90 degrees about Y, Axis.X (1,0,0) becomes (0,0,-1).
            if(interestPoint.part != interestPoint)
            {
                axis = transform.InverseTransformDirection(interestPoint.transform.TransformDirection(axis));
            }

            // The travel range always includes 0 whatever the sign of slidingLength: 0.01 gives
            // [0, 0.01] and -0.01 gives [-0.01, 0].
            float min = Mathf.Min(0.0f, slidingLength);
            float max = Mathf.Max(0.0f, slidingLength);
            // The existing reference is passed in, so an existing joint is updated in place and
            // not looked up again.
            prismaticJoint = CreatePrismaticJoint(prismaticJoint, this.transform.name+prismaticSuffix, min, max, axis);
            prismaticJoint.parentBody = support;
            if(stepType == StepType.DISASSEMBLING || stepType == StepType.DISASSEMBLING_AND_ASSEMBLING)
            {
                // For disassembly the part starts at the far end of its travel and is welded to
                // the joint's child body, so it is held in its assembled pose until a step unwelds
                // it.
                prismaticJoint.initialPosition = max;
                // The part is welded to the joint's child body at start, so it moves with the
                // slide until a step unwelds it.
                weldableJoint.parentBody = prismaticJoint.childBody;
                weldableJoint.weldAtStart = true;
            }
            else
            {
                // For assembly the joint starts at 0 and the part is not welded to the joint.
                prismaticJoint.initialPosition = 0.0;
                weldableJoint.parentBody = null;
            }
        }

        /// <summary>
        /// Builds the prismatic joint plus a hinge on the same axis, giving sliding and spinning
        /// about one line. The hinge object gets the " Hinge" suffix.
        /// </summary>
        protected void CreateCylindricalJoints()
        {
            Vector3 axis = Vector3.zero;
            switch(slidingAxis)
            {
                case Axis.X:
                axis = Vector3.right;
                break;

                case Axis.Neg_X:
                axis = -Vector3.right;
                break;

                case Axis.Y:
                axis = Vector3.up;
                break;

                case Axis.Neg_Y:
                axis = -Vector3.up;
                break;

                case Axis.Z:
                axis = Vector3.forward;
                break;

                case Axis.Neg_Z:
                axis = -Vector3.forward;
                break;
            }
            if(interestPoint.part != interestPoint)
            {
                axis = transform.InverseTransformDirection(interestPoint.transform.TransformDirection(axis));
            }

            float min = Mathf.Min(0.0f, slidingLength);
            float max = Mathf.Max(0.0f, slidingLength);
            prismaticJoint = CreatePrismaticJoint(prismaticJoint, this.transform.name+prismaticSuffix, min, max, axis);
            // Limits 0 and 0 are passed so the hinge has no range limits; see the check inside
            // CreateHingeJoint.
            hingeJoint1 = CreateHingeJoint(hingeJoint1, this.transform.name+hinge1Suffix, 0.0f, 0.0f, axis);

            hingeJoint1.parentBody = support;
            // Joint chain: support, then the hinge, then the prismatic joint, then the part. The
            // hinge has limits 0 and 0, and CreateHingeJoint skips the limit setup for that case,
            // so this hinge rotates freely around the sliding axis.
            prismaticJoint.parentBody = hingeJoint1.childBody;

            if(stepType == StepType.DISASSEMBLING || stepType == StepType.DISASSEMBLING_AND_ASSEMBLING)
            {
                prismaticJoint.initialPosition = max;
                weldableJoint.parentBody = prismaticJoint.childBody;
                weldableJoint.weldAtStart = true;
            }
            else
            {
                prismaticJoint.initialPosition = 0.0;
                weldableJoint.parentBody = null;
            }
            // The prismatic joint of a cylindrical setup, and the helical joint below, are set
            // welded at start whatever the step type.
            prismaticJoint.weldedAtStart = true;
        }

        /// <summary>
        /// Builds or updates the helical joint for SCREW, with limits from the turn angle. The
        /// screw type never gets ball hinges.
        /// </summary>
        protected void CreateScrewJoints()
        {
            Vector3 axis = Vector3.zero;
            switch(slidingAxis)
            {
                case Axis.X:
                axis = Vector3.right;
                break;

                case Axis.Neg_X:
                axis = -Vector3.right;
                break;

                case Axis.Y:
                axis = Vector3.up;
                break;

                case Axis.Neg_Y:
                axis = -Vector3.up;
                break;

                case Axis.Z:
                axis = Vector3.forward;
                break;

                case Axis.Neg_Z:
                axis = -Vector3.forward;
                break;
            }
            if(interestPoint.part != interestPoint)
            {
                axis = transform.InverseTransformDirection(interestPoint.transform.TransformDirection(axis));
            }

            // Screw travel in degrees is slidingLength / threadLead turns times 360. With
            // slidingLength 0.01 and threadLead 0.005 that gives 2 turns, which is 720 degrees; a
            // negative slidingLength gives a negative angle.
            float angle = (slidingLength / threadLead) * 360;
            float min = Mathf.Min(0.0f, angle);
            float max = Mathf.Max(0.0f, angle);
            // The lead passed to the helical joint is threadLead scaled by -1000, so 0.01 becomes
            // -10. The axis is also negated, so the sign of the lead and the direction of the axis
            // are tied together. Change both or neither.
            helicalJoint = CreateHelicalJoint(helicalJoint, this.transform.name + helicalSuffix, -1000.0f * threadLead, min, max, -axis);

            // The helical joint hangs directly from the support.
            helicalJoint.parentBody = support;
            if (stepType == StepType.DISASSEMBLING || stepType == StepType.DISASSEMBLING_AND_ASSEMBLING)
            {
                // Disassembly starts the screw at its full angle, 720 degrees in the example
                // above, with the part welded to the joint's child body.
                helicalJoint.initialAngle = angle;
                weldableJoint.parentBody = helicalJoint.childBody;
                weldableJoint.weldAtStart = true;
            }
            else
            {
                helicalJoint.initialAngle = 0.0;
                weldableJoint.parentBody = null;
            }
            helicalJoint.weldedAtStart = true;
        }

        /// <summary>
        /// The two ball hinges use the two axes perpendicular to the sliding axis, so together they
        /// allow a tilt of up to ±ballJointLimit around the sliding axis. The sign of the sliding
        /// axis carries over to these axes.
        /// </summary>
        protected void CreateBallJoints()
        {
            // Slides along X get ball axes Z then Y, along Y they get X then Z, and along Z they
            // get Y then X. The Neg_ values negate both.
            Vector3 axis = Vector3.zero;
            switch(slidingAxis)
            {
                case Axis.X:
                axis = Vector3.forward;
                break;

                case Axis.Neg_X:
                axis = -Vector3.forward;
                break;

                case Axis.Y:
                axis = Vector3.right;
                break;

                case Axis.Neg_Y:
                axis = -Vector3.right;
                break;

                case Axis.Z:
                axis = Vector3.up;
                break;

                case Axis.Neg_Z:
                axis = -Vector3.up;
                break;
            }

            if(interestPoint.part != interestPoint)
            {
                axis = transform.InverseTransformDirection(interestPoint.transform.TransformDirection(axis));
            }

            // With ballJointLimit 2 the hinge range is [-2, 2]. A value of 0 gives limits 0 and 0,
            // which CreateHingeJoint treats as no limits, so the ball then turns freely.
            hingeJoint2 = CreateHingeJoint(hingeJoint2, this.transform.name+hinge2Suffix, -ballJointLimit, ballJointLimit, axis);

            // The second ball axis is the remaining perpendicular, so together with the first one
            // and the sliding axis it covers all three directions.
            Vector3 axis2 = Vector3.zero;
            switch(slidingAxis)
            {
                case Axis.X:
                axis2 = Vector3.up;
                break;

                case Axis.Neg_X:
                axis2 = -Vector3.up;
                break;

                case Axis.Y:
                axis2 = Vector3.forward;
                break;

                case Axis.Neg_Y:
                axis2 = -Vector3.forward;
                break;

                case Axis.Z:
                axis2 = Vector3.right;
                break;

                case Axis.Neg_Z:
                axis2 = -Vector3.right;
                break;
            }

            if(interestPoint.part != interestPoint)
            {
                axis2 = transform.InverseTransformDirection(interestPoint.transform.TransformDirection(axis2));
            }

            // Both ball hinges share the name pattern and the position at the interest point; only
            // the axis differs.
            hingeJoint3 = CreateHingeJoint(hingeJoint3, this.transform.name+hinge3Suffix, -ballJointLimit, ballJointLimit, axis2);

            // This call must run after the prismatic or cylindrical joints exist. It places the
            // two ball hinges between the support and the first sliding joint: support, hinge 2,
            // hinge 3, then the prismatic or hinge1 joint. That overrides the parentBody set
            // earlier.
            hingeJoint2.parentBody = support;
            hingeJoint3.parentBody = hingeJoint2.childBody;
            if(jointType == JointType.PRISMATIC_ON_BALL)
            {
                prismaticJoint.parentBody = hingeJoint3.childBody;
            }
            else
            {
                hingeJoint1.parentBody = hingeJoint3.childBody;
            }
        }

        /// <summary>
        /// Finds or builds the GameObject for a prismatic joint, places it at the interest point
        /// and configures the joint's axis, limits and damping. It returns the joint, which the
        /// caller stores.
        /// </summary>
        private XdePrismaticJoint CreatePrismaticJoint(XdePrismaticJoint joint, string prismaticName, float min, float max, Vector3 axis)
        {
            Transform transform = null;
            // A lookup by name happens only when no reference is held. The search order is: a
            // child of the support, then a sibling of the part, then a new GameObject.
            if(joint == null)
            {
                prismaticName += idSuffix;
                if(support != null)
                {
                    transform = support.transform.Find(prismaticName);
                }
                if(transform == null && this.transform.parent != null)
                {
                    // Without a support, a joint is looked up and created as a sibling right after
                    // the part. A part at the scene root has no parent to search.
                    transform = this.transform.parent.Find(prismaticName);
                }
                // A GameObject found by name keeps its components, so an earlier joint on it is
                // reused below.
                if (transform == null)
                {
                    transform = new GameObject().transform;
                }
                transform.name = prismaticName;

                // Parenting is applied only on a lookup. A joint already held by reference keeps
                // whatever parent it has.
                if(support != null)
                {
                    transform.parent = support.transform;
                }
                else
                {
                    transform.parent = this.transform.parent;
                    transform.SetSiblingIndex(this.transform.GetSiblingIndex()+1);
                }
            }
            else
            {
                transform = joint.transform;
            }
            // The pose is reset to the interest point on every call, so a rebuild moves the joint
            // along with a moved interest point.
            transform.position = interestPoint.transform.position;
            transform.rotation = interestPoint.transform.rotation;

            // Joint objects get a near-massless rigid body before the joint component is
            // configured.
            XdeRigidBody rigidBody = SetUpRigidBodyJoint(transform);

            if(joint == null)
            {
                joint = transform.GetComponent<XdePrismaticJoint>();
                if(joint == null)
                {
                    joint = transform.gameObject.AddComponent<XdePrismaticJoint>();
                }
            }
            // The axis is given in the part's frame, converted earlier by the caller when the
            // interest point is a child marker.
            joint.axis = axis;
            joint.useMin = true;
            joint.useMax = true;
            // Both limits are zeroed before the real ones are set, so assigning min and max cannot
            // trip an ordering check against stale values.
            joint.minValue = 0.0f;
            joint.maxValue = 0.0f;
            joint.minValue = min;
            joint.maxValue = max;
            // The same light damping, 0.001, is set on every generated joint.
            joint.useDamping = true;
            joint.damping = 0.001f;

            // Each joint carries an XdeAsbPart, so that CreateStep can target the joint itself
            // when a keypoint validates the joint state.
            if(joint.gameObject.GetComponent<XdeAsbPart>() == null)
            {
                XdeAsbPart part = joint.gameObject.AddComponent<XdeAsbPart>();
            }

            return joint;
        }

        /// <summary>
        /// Same lookup, parenting and setup as CreatePrismaticJoint, for a hinge, with an optional
        /// offset along the axis.
        /// </summary>
        private XdeHingeJoint CreateHingeJoint(XdeHingeJoint joint, string hingeName, float min, float max, Vector3 axis, float centerOffset = 0.0f)
        {
            Transform transform = null;
            if(joint == null)
            {
                hingeName += idSuffix;
                if(support != null)
                {
                    transform = support.transform.Find(hingeName);
                }
                if(transform == null && this.transform.parent != null)
                {
                    transform = this.transform.parent.Find(hingeName);
                }
                if (transform == null)
                {
                    transform = new GameObject().transform;
                }

                transform.name = hingeName;
                if(support != null)
                {
                    transform.parent = support.transform;
                }
                else
                {
                    transform.parent = this.transform.parent;
                    transform.SetSiblingIndex(this.transform.GetSiblingIndex()+1);
                }
            }
            else
            {
                transform = joint.transform;
            }
            // The hinge sits at the interest point plus centerOffset times the axis turned into
            // world space. With offset 0.05 and axis (0,0,1) it sits 0.05 along the interest
            // point's forward.
            transform.position = interestPoint.transform.position + centerOffset * interestPoint.transform.TransformDirection(axis);
            transform.rotation = interestPoint.transform.rotation;

            XdeRigidBody rigidBody = SetUpRigidBodyJoint(transform);

            if(joint == null)
            {
                joint = transform.GetComponent<XdeHingeJoint>();
                if(joint == null)
                {
                    joint = transform.gameObject.AddComponent<XdeHingeJoint>();
                }
            }
            // The axis is re-applied on every call, so a changed slidingAxis updates an existing
            // hinge.
            joint.axis = axis;

            // Limits of 0 and 0 mean no limits. Earlier limit flags are not cleared in that case.
            if(min != 0.0f || max != 0.0f)
            {
                joint.useMin = true;
                joint.useMax = true;
                joint.maxValue = max;
                joint.minValue = min;
            }
            joint.useDamping = true;
            joint.damping = 0.001f;

            if(joint.gameObject.GetComponent<XdeAsbPart>() == null)
            {
                XdeAsbPart part = joint.gameObject.AddComponent<XdeAsbPart>();
            }

            return joint;
        }

        /// <summary>
        /// Same lookup, parenting and setup as CreatePrismaticJoint, for a helical joint, which
        /// also takes a lead.
        /// </summary>
        private XdeHelicalJoint CreateHelicalJoint(XdeHelicalJoint joint, string helicalName, float lead, float min, float max, Vector3 axis)
        {
            Transform transform = null;
            if(joint == null)
            {
                helicalName += idSuffix;
                if(support != null)
                {
                    transform = support.transform.Find(helicalName);
                }
                if(transform == null && this.transform.parent != null)
                {
                    transform = this.transform.parent.Find(helicalName);
                }
                if (transform == null)
                {
                    transform = new GameObject().transform;
                }

                transform.name = helicalName;
                if(support != null)
                {
                    transform.parent = support.transform;
                }
                else
                {
                    transform.parent = this.transform.parent;
                    transform.SetSiblingIndex(this.transform.GetSiblingIndex()+1);
                }
            }
            else
            {
                transform = joint.transform;
            }
            // No offset is applied; the helical joint sits exactly at the interest point.
            transform.position = interestPoint.transform.position;
            transform.rotation = interestPoint.transform.rotation;

            XdeRigidBody rigidBody = SetUpRigidBodyJoint(transform);

            if(joint == null)
            {
                joint = transform.GetComponent<XdeHelicalJoint>();
                if(joint == null)
                {
                    joint = transform.gameObject.AddComponent<XdeHelicalJoint>();
                }
            }
            joint.axis = axis;
            joint.lead = lead;

            // Limits are applied only when the angle range is not 0 to 0, as for hinges; a
            // slidingLength of 0 leaves the joint without new limits.
            if(min != 0.0f || max != 0.0f)
            {
                joint.useMin = true;
                joint.useMax = true;
                joint.maxValue = max;
                joint.minValue = min;
            }
            joint.useDamping = true;
            joint.damping = 0.001f;

            if(joint.gameObject.GetComponent<XdeAsbPart>() == null)
            {
                XdeAsbPart part = joint.gameObject.AddComponent<XdeAsbPart>();
            }

            return joint;
        }

        /// <summary>
        /// Builds the keypoints, then the placing steps that check them. Step 1, and step 2 for
        /// sliding joints, cover the first direction; the combined step types add steps 3 and 4 (or
        /// step 2 for FIXED) for the way back.
        /// </summary>
        protected void CreateSteps()
        {
            CreateKeypoints();
            string stepName = "";

            // The name prefix depends on joint type and direction. SCREW with ASSEMBLING, for a
            // part named Bolt whose keypoint 1 has a parent named Plate, gives "Screw Bolt on
            // Plate (step 1)".
            switch(jointType)
            {
                case JointType.FIXED:
                if(stepType == StepType.ASSEMBLING || stepType == StepType.ASSEMBLING_AND_DISASSEMBLING)
                {
                    stepName = placingPrefix+transform.name+" on ";
                }
                else
                {
                    stepName = "Removing "+transform.name+" from ";
                }
                break;

                case JointType.PRISMATIC:
                case JointType.CYLINDRICAL:
                if(stepType == StepType.ASSEMBLING || stepType == StepType.ASSEMBLING_AND_DISASSEMBLING)
                {
                    stepName = "Sliding fit "+transform.name+" on ";
                }
                else
                {
                    stepName = "Dismount "+transform.name+" from ";
                }
                break;

                case JointType.SCREW:
                if(stepType == StepType.ASSEMBLING || stepType == StepType.ASSEMBLING_AND_DISASSEMBLING)
                {
                    stepName = "Screw "+transform.name+" on ";
                }
                else
                {
                    stepName = "Unscrew "+transform.name+" from ";
                }
                break;

                case JointType.PRISMATIC_ON_BALL:
                case JointType.CYLINDRICAL_ON_BALL:
                if(stepType == StepType.ASSEMBLING || stepType == StepType.ASSEMBLING_AND_DISASSEMBLING)
                {
                    stepName = "Loose running fit "+transform.name+" on ";
                }
                else
                {
                    stepName = "Dismount "+transform.name+" from ";
                }
                break;
            }

            string local_stepName;
            // keypoint1 must already exist here; CreateKeypoints runs just before this to
            // guarantee that.
            if(keypoint1.parent != null)
            {
                local_stepName = stepName+keypoint1.parent.name+" (step 1)";
            }
            else
            {
                local_stepName = stepName+"null (step 1)";
            }
            // Step id 0 leaves the node position of a new step unshifted.
            step1 = CreateStep(step1, local_stepName, keypoint1,0);

            if(stepType == StepType.DISASSEMBLING || stepType == StepType.DISASSEMBLING_AND_ASSEMBLING)
            {
                // The start pose follows the step type: a disassembly scenario begins assembled,
                // an assembly scenario begins in storage.
                positionAtStart = PositionAtStart.AssembledPosition;
            }
            else
            {
                positionAtStart = PositionAtStart.StoragePosition;
            }
            // Every generated step unwelds the parts.
            step1.unweldParts = true;

            // FIXED has a single keypoint in the first direction, so it gets no step 2 here.
            if(jointType != JointType.FIXED)
            {
                if(keypoint2.parent != null)
                {
                    local_stepName = stepName+keypoint2.parent.name+" (step 2)";
                }
                else
                {
                    local_stepName = stepName+"null (step 2)";
                }
                step2 = CreateStep(step2, local_stepName, keypoint2,1);
                // The Contains guard keeps a regenerated step from listing step 1 twice.
                if (createStepsDependencies)
                {
                    if (step2.dependencies == null)
                    {
                        step2.dependencies = new List<XdeAsbStep>();
                    }
                    if(!step2.dependencies.Contains(step1))
                    {
                        step2.dependencies.Add(step1);
                    }
                }
                step2.unweldParts = true;
            }

            // The second half runs the opposite direction: its names follow the reverse of the
            // first half, so DISASSEMBLING_AND_ASSEMBLING now gets assembly names.
            if(stepType == StepType.ASSEMBLING_AND_DISASSEMBLING || stepType == StepType.DISASSEMBLING_AND_ASSEMBLING)
            {
                switch(jointType)
                {
                    case JointType.FIXED:
                    if(stepType == StepType.DISASSEMBLING_AND_ASSEMBLING)
                    {
                        stepName = placingPrefix+transform.name+" on ";
                    }
                    else
                    {
                        stepName = "Removing "+transform.name+" from ";
                    }
                    break;

                    case JointType.PRISMATIC:
                    case JointType.CYLINDRICAL:
                    if(stepType == StepType.DISASSEMBLING_AND_ASSEMBLING)
                    {
                        stepName = "Sliding fit "+transform.name+" on ";
                    }
                    else
                    {
                        stepName = "Dismount "+transform.name+" from ";
                    }
                    break;

                    case JointType.SCREW:
                    if(stepType == StepType.DISASSEMBLING_AND_ASSEMBLING)
                    {
                        // For a screw in disassembling-then-assembling, the second half uses the
                        // placing name and not "Screw".
                        stepName = placingPrefix+transform.name+" on ";
                    }
                    else
                    {
                        stepName = "Unscrew "+transform.name+" from ";
                    }
                    break;

                    case JointType.PRISMATIC_ON_BALL:
                    case JointType.CYLINDRICAL_ON_BALL:
                    if(stepType == StepType.DISASSEMBLING_AND_ASSEMBLING)
                    {
                        stepName = "Loose running fit "+transform.name+" on ";
                    }
                    else
                    {
                        stepName = "Dismount "+transform.name+" from ";
                    }
                    break;
                }


                // Sliding joints use keypoints 3 and 4 for the second half, each with its own
                // step.
                if(jointType != JointType.FIXED)
                {
                    if(keypoint3.parent != null)
                    {
                        local_stepName = stepName+keypoint3.parent.name+" (step 3)";
                    }
                    else
                    {
                        local_stepName = stepName+"null (step 3)";
                    }
                    step3 = CreateStep(step3, local_stepName, keypoint3,2);
                    step3.unweldParts = true;
                    if (createStepsDependencies)
                    {
                        if (step3.dependencies == null)
                        {
                            step3.dependencies = new List<XdeAsbStep>();
                        }
                        // Step 2 is added only when the list is empty, so a dependency set by hand
                        // is kept when the step is regenerated.
                        if (step3.dependencies.Count == 0)
                        {
                            step3.dependencies.Add(step2);
                        }
                    }

                    // For assembling then disassembling, the last step sends the part to storage
                    // or just releases it, matching how keypoint 4 was built.
                    if(stepType == StepType.ASSEMBLING_AND_DISASSEMBLING)
                    {
                        if(storagePositionSaved)
                        {
                            local_stepName = "Drop "+transform.name+" on its storage place (step 4)";
                        }
                        else
                        {
                            local_stepName = "Release "+transform.name+" (step 4)";
                        }
                    }
                    else
                    {
                        if(keypoint4.parent != null)
                        {
                            local_stepName = stepName+keypoint4.parent.name+" (step 4)";
                        }
                        else
                        {
                            local_stepName = stepName+"null (step 4)";
                        }
                    }
                    // Step id 3 shifts a new step node by 1050 units.
                    step4 = CreateStep(step4, local_stepName, keypoint4,3);
                    step4.unweldParts = true;
                    if (createStepsDependencies)
                    {
                        if (step4.dependencies == null)
                        {
                            step4.dependencies = new List<XdeAsbStep>();
                        }
                        if (!step4.dependencies.Contains(step3))
                        {
                            step4.dependencies.Add(step3);
                        }
                    }
                }
                else
                {
                    // FIXED has only two keypoints in all, so the way back is step 2 on keypoint
                    // 2.
                    if(keypoint2.parent != null)
                    {
                        // Unlike the other branches, this name has no "(step 2)" suffix when a
                        // parent exists.
                        local_stepName = stepName+keypoint2.parent.name;
                    }
                    else
                    {
                        local_stepName = stepName+"null (step 2)";
                    }
                    step2 = CreateStep(step2, local_stepName, keypoint2,1);
                    step2.unweldParts = true;
                    if (createStepsDependencies)
                    {
                        if (step2.dependencies == null)
                        {
                            step2.dependencies = new List<XdeAsbStep>();
                        }
                        if (!step2.dependencies.Contains(step1))
                        {
                            step2.dependencies.Add(step1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds or builds the placing step, then resets its interest points and makes sure its
        /// keypoint is listed. The step object is found under the part or under the scenario,
        /// matching where a new one is put.
        /// </summary>
        private XdeAsbPlacing CreateStep(XdeAsbPlacing placing, string stepName, XdeAsbKeypoint keypoint, int stepId)
        {
            // Lookup and parenting happen only when no step is held by reference. A held step
            // keeps its parent and pose.
            if(placing == null)
            {
                // The suffix is added before both the lookup and the naming, so each creator on a
                // shared GameObject finds only its own steps.
                stepName += idSuffix;
                Transform transform;
                // In play mode, or with no scenario, steps become children of this part; in the
                // editor they go under the scenario.
                if(Application.isPlaying || scenario == null)
                {
                    transform = this.transform.Find(stepName);
                }
                else
                {
                    transform = scenario.transform.Find(stepName);
                }
                if(transform == null)
                {
                    transform = new GameObject().transform;
                }
                transform.name = stepName;

                if(Application.isPlaying || scenario == null)
                {
                    transform.parent = this.transform;
                }
                else
                {
                    transform.parent = scenario.transform;
                }
                // Steps sit at their parent's origin; only their place in the hierarchy matters
                // here.
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                placing = transform.GetComponent<XdeAsbPlacing>();
                if(placing == null)
                {
                    placing = transform.gameObject.AddComponent<XdeAsbPlacing>();
                    // Each new step node is shifted 350 units per step index so the steps do not
                    // overlap in the graph view.
                    placing.nodePosition += new Vector2(stepId*350, 0);
                }
            }

            // The interest points are rebuilt on every call, so a stale target from an earlier
            // joint type does not stay.
            if(placing.interestPoints == null)
                placing.interestPoints = new List<XdeAsbInterestPoint>();
            else
                placing.interestPoints.Clear();
            // When a keypoint checks the joint state, the step watches the joint's part marker and
            // not the part itself. This needs the matching joint to exist for the joint type.
            if(keypoint.validationTarget == XdeAsbKeypoint.ValidationTarget.JointState)
            {
                // For SCREW the helical joint must exist, and for the other types the prismatic
                // joint. CreateKeypoints sets JointState only on joint types where that joint was
                // just built.
                XdeAsbPart targetPoint;
                if(jointType == JointType.SCREW)
                {
                    targetPoint = helicalJoint.GetComponent<XdeAsbPart>();
                }
                else
                {
                    targetPoint = prismaticJoint.GetComponent<XdeAsbPart>();
                }
                if (!placing.interestPoints.Contains(targetPoint))
                {
                    placing.interestPoints.Add(targetPoint);
                }
            }
            else
            {
                if (!placing.interestPoints.Contains(interestPoint))
                {
                    placing.interestPoints.Add(interestPoint);
                }
            }

            // Unlike interest points, the keypoint list is never cleared here: a keypoint is only
            // appended when absent, so keypoints added earlier stay listed.
            if(placing.keypoints == null)
                placing.keypoints = new List<XdeAsbKeypoint>();
            if (!placing.keypoints.Contains(keypoint))
            {
                placing.keypoints.Add(keypoint);
            }

            return placing;
        }

        /// <summary>
        /// Builds or updates the keypoints for the current joint and step types. FIXED uses one
        /// keypoint per direction: on the support for assembly, and a free one at the storage pose
        /// for disassembly. Sliding joints use two per direction: one on the joint, shifted back by
        /// slidingLength, that the part must reach, and one on the support, checked by joint value,
        /// that marks the end of travel.
        /// </summary>
        protected void CreateKeypoints()
        {
            float backOff = 0f;
            bool withSlidingOffset;
            bool alignOnParent = true;
            Transform transform;
            if(jointType == JointType.FIXED)
            {
                withSlidingOffset = false;
                if(stepType == StepType.ASSEMBLING || stepType == StepType.ASSEMBLING_AND_DISASSEMBLING)
                {
                    if(support != null)
                    {
                        transform = support.transform;
                    }
                    else transform = null;
                    keypoint1 = CreateKeypoint(keypoint1, key1Prefix+this.transform.name, withSlidingOffset, alignOnParent, transform);
                    // An assembled placement allows 0.025 of distance error; free placements below
                    // allow 0.1.
                    keypoint1.distanceTolerance = 0.025f;
                }
                else
                {
                    // disassembly true with no parent: the keypoint is placed at the storage pose
                    // if one is saved, else at the interest point, and any orientation is
                    // accepted.
                    keypoint1 = CreateKeypoint(keypoint1, key1Prefix+this.transform.name, withSlidingOffset, false, null, true);
                    keypoint1.distanceTolerance = 0.1f;
                }

                // Combined FIXED setups mirror keypoint 1 in keypoint 2: storage after assembly,
                // or the support after disassembly.
                if(stepType == StepType.ASSEMBLING_AND_DISASSEMBLING)
                {
                    keypoint2 = CreateKeypoint(keypoint2, key2Prefix+this.transform.name, withSlidingOffset, false, null, true);
                    keypoint2.distanceTolerance = 0.1f;
                }
                else if(stepType == StepType.DISASSEMBLING_AND_ASSEMBLING)
                {
                    if(support != null)
                    {
                        transform = support.transform;
                    }
                    else transform = null;
                    keypoint2 = CreateKeypoint(keypoint2, key2Prefix+this.transform.name, withSlidingOffset, alignOnParent, transform);
                    keypoint2.distanceTolerance = 0.025f;
                }
            }
            else
            {
                // Assembly on a sliding joint: keypoint 1 is the entry point, a child of the
                // joint, shifted back by slidingLength, where the part welds to the joint.
                if(stepType == StepType.ASSEMBLING || stepType == StepType.ASSEMBLING_AND_DISASSEMBLING)
                {
                    withSlidingOffset = true;
                    if(jointType == JointType.SCREW)
                    {
                        transform = helicalJoint.transform;
                    }
                    else
                    {
                        transform = prismaticJoint.transform;
                    }
                    keypoint1 = CreateKeypoint(keypoint1, key1Prefix+this.transform.name, withSlidingOffset, alignOnParent, transform);
                    keypoint1.distanceTolerance = 0.025f;

                    withSlidingOffset = false;
                    alignOnParent = true;
                    if(support != null)
                    {
                        transform = support.transform;
                    }
                    else transform = null;

                    if(jointType == JointType.CYLINDRICAL_ON_BALL || jointType == JointType.PRISMATIC_ON_BALL)
                    {
                        // The tolerance is widened by the sideways drift that the ball tilt allows
                        // over the sliding length, slidingLength times tan(limit). With 0.01 and 2
                        // degrees that is about 0.00035.
                        backOff = slidingLength*Mathf.Tan(Mathf.Deg2Rad*ballJointLimit);
                    }
                    // Keypoint 2 sits on the support at the assembled pose, with no offset and
                    // welding on.
                    keypoint2 = CreateKeypoint(keypoint2, key2Prefix+this.transform.name, withSlidingOffset, alignOnParent, transform);
                    // Keypoint 2 is validated against the joint value and not the pose. The
                    // comparison follows the sign of slidingLength, so "past the end of travel"
                    // works in either direction.
                    keypoint2.validationTarget = XdeAsbKeypoint.ValidationTarget.JointState;
                    if(slidingLength > 0.0f)
                        keypoint2.comparisonOperator = XdeAsbKeypoint.ComparisonOperator.GreaterThan;
                    else
                        keypoint2.comparisonOperator = XdeAsbKeypoint.ComparisonOperator.LessThan;
                    if(jointType == JointType.SCREW)
                    {
                        // Target joint angle for a screw in degrees, the same formula as the joint
                        // limit. The tolerance is 1 degree.
                        keypoint2.jointPositionTarget = 360.0f*slidingLength/threadLead;
                        keypoint2.jointPositionTolerance = 1.0f;
                        keypoint2.distanceTolerance = slidingLength*0.025f+backOff;
                    }
                    else
                    {
                        keypoint2.jointPositionTarget = slidingLength;
                        // Tolerance is 2.5 % of the travel, and its magnitude is used so a
                        // negative slidingLength still gives a positive tolerance. 0.01 gives
                        // 0.00025.
                        keypoint2.jointPositionTolerance = Mathf.Abs(slidingLength*0.025f);
                        keypoint2.distanceTolerance = keypoint2.jointPositionTolerance+backOff;
                    }

                    // Assembling then disassembling adds keypoint 3 back at the entry point and
                    // keypoint 4 as the final drop or release.
                    if(stepType == StepType.ASSEMBLING_AND_DISASSEMBLING)
                    {
                        withSlidingOffset = true;
                        alignOnParent = true;
                        // transform still holds the support, or null, from above, so keypoint 3 is
                        // a child of the support and shifted back by slidingLength.
                        keypoint3 = CreateKeypoint(keypoint3, key3Prefix + this.transform.name, withSlidingOffset, alignOnParent, transform);
                        keypoint3.validationTarget = XdeAsbKeypoint.ValidationTarget.JointState;
                        // The return keypoint uses the opposite comparison to keypoint 2: the
                        // joint has to move back toward 0.
                        if(slidingLength > 0.0f)
                            keypoint3.comparisonOperator = XdeAsbKeypoint.ComparisonOperator.LessThan;
                        else
                            keypoint3.comparisonOperator = XdeAsbKeypoint.ComparisonOperator.GreaterThan;
                        if(jointType == JointType.SCREW)
                        {
                            keypoint3.jointPositionTarget = 0.0f;
                            keypoint3.jointPositionTolerance = 1.0f;
                            // For a screw, the distance tolerance for the back-out keypoint is 360
                            // / threadLead, in the units of the joint angle, so it is much looser
                            // than the sliding case.
                            keypoint3.distanceTolerance = 360.0f/threadLead;
                        }
                        else
                        {
                            keypoint3.jointPositionTarget = 0.0f;
                            keypoint3.jointPositionTolerance = Mathf.Abs(slidingLength*0.025f);
                            keypoint3.distanceTolerance = keypoint3.jointPositionTolerance+backOff;
                        }

                        // The final keypoint has no parent and no alignment, so it stays
                        // world-relative.
                        withSlidingOffset = false;
                        alignOnParent = false;
                        transform = null;
                        if(storagePositionSaved)
                        {
                            withSlidingOffset = false;
                            // With a storage pose saved, the final keypoint is placed at that pose
                            // with loose orientation tolerances. Without one, it is offset along
                            // the slide and does not weld, which gives a plain release.
                            keypoint4 = CreateKeypoint(keypoint4, key4Prefix + this.transform.name, withSlidingOffset, alignOnParent, transform, true);
                        }
                        else
                        {
                            withSlidingOffset = true;
                            keypoint4 = CreateKeypoint(keypoint4, key4Prefix+this.transform.name, withSlidingOffset, alignOnParent, transform);
                            keypoint4.welding = XdeAsbKeypoint.Welding.None;
                        }
                        keypoint4.distanceTolerance = 0.1f;
                    }
                }
                else
                {
                    // Disassembly on a sliding joint: keypoint 1 is on the support, shifted back
                    // by slidingLength, and is met when the joint value passes back toward 0.
                    withSlidingOffset = true;
                    alignOnParent = true;
                    if(support != null)
                    {
                        transform = support.transform;
                    }
                    else transform = null;

                    if(jointType == JointType.CYLINDRICAL_ON_BALL || jointType == JointType.PRISMATIC_ON_BALL)
                    {
                        backOff = slidingLength*Mathf.Tan(Mathf.Deg2Rad*ballJointLimit);
                    }
                    keypoint1 = CreateKeypoint(keypoint1, key1Prefix+this.transform.name, withSlidingOffset, alignOnParent, transform);
                    keypoint1.validationTarget = XdeAsbKeypoint.ValidationTarget.JointState;
                    // With slidingLength 0.01 the joint must go below 0 plus its 0.00025
                    // tolerance; with -0.01 it must go above 0.
                    if(slidingLength > 0.0f)
                        keypoint1.comparisonOperator = XdeAsbKeypoint.ComparisonOperator.LessThan;
                    else
                        keypoint1.comparisonOperator = XdeAsbKeypoint.ComparisonOperator.GreaterThan;
                    if(jointType == JointType.SCREW)
                    {
                        keypoint1.jointPositionTarget = 0.0f;
                        keypoint1.jointPositionTolerance = 1.0f;
                        keypoint1.distanceTolerance = 360.0f/threadLead;
                    }
                    else
                    {
                        keypoint1.jointPositionTarget = 0.0f;
                        keypoint1.jointPositionTolerance = Mathf.Abs(slidingLength*0.025f);
                        keypoint1.distanceTolerance = keypoint1.jointPositionTolerance+backOff;
                    }

                    // Keypoint 2 is where the part goes once free of the joint: the storage pose
                    // if saved, else a non-welding point shifted along the slide.
                    withSlidingOffset = false;
                    alignOnParent = false;
                    transform = null;
                    if(storagePositionSaved)
                    {
                        keypoint2 = CreateKeypoint(keypoint2, key2Prefix+this.transform.name, withSlidingOffset, alignOnParent, transform, true);
                    }
                    else
                    {
                        withSlidingOffset = true;
                        keypoint2 = CreateKeypoint(keypoint2, key2Prefix+this.transform.name, withSlidingOffset, alignOnParent, transform);
                        keypoint2.welding = XdeAsbKeypoint.Welding.None;
                    }
                    keypoint2.distanceTolerance = 0.1f;

                    // Disassembling then assembling mirrors the assembly layout in keypoints 3 and
                    // 4: entry on the joint, then the end of travel on the support.
                    if(stepType == StepType.DISASSEMBLING_AND_ASSEMBLING)
                    {
                        withSlidingOffset = true;
                        alignOnParent = true;
                        if(jointType == JointType.SCREW)
                        {
                            transform = helicalJoint.transform;
                        }
                        else
                        {
                            transform = prismaticJoint.transform;
                        }
                        keypoint3 = CreateKeypoint(keypoint3, key3Prefix+this.transform.name, withSlidingOffset, alignOnParent, transform);
                        keypoint3.distanceTolerance = 0.025f;

                        withSlidingOffset = false;
                        alignOnParent = true;
                        if(support != null)
                        {
                            transform = support.transform;
                        }
                        else transform = null;
                        keypoint4 = CreateKeypoint(keypoint4, key4Prefix + this.transform.name, withSlidingOffset, alignOnParent, transform);
                        keypoint4.validationTarget = XdeAsbKeypoint.ValidationTarget.JointState;
                        if(slidingLength > 0.0f)
                            keypoint4.comparisonOperator = XdeAsbKeypoint.ComparisonOperator.GreaterThan;
                        else
                            keypoint4.comparisonOperator = XdeAsbKeypoint.ComparisonOperator.LessThan;
                        if(jointType == JointType.SCREW)
                        {
                            keypoint4.jointPositionTarget = 360.0f*slidingLength/threadLead;
                            keypoint4.jointPositionTolerance = 1.0f;
                            keypoint4.distanceTolerance = slidingLength*0.025f+backOff;
                        }
                        else
                        {
                            keypoint4.jointPositionTarget = slidingLength;
                            keypoint4.jointPositionTolerance = Mathf.Abs(slidingLength*0.025f);
                            keypoint4.distanceTolerance = keypoint4.jointPositionTolerance+backOff;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds or builds one keypoint object, places it at the storage pose or the interest
        /// point, sets its axis, tolerances, alignment and welding, shifts it along the slide if
        /// asked, and parents it.
        /// </summary>
        private XdeAsbKeypoint CreateKeypoint(XdeAsbKeypoint keypoint, string keyName, bool withSlidingOffest, bool alignOnParent, Transform parent, bool disassembly = false)
        {
            Transform transform = null;
            // A lookup happens only when no keypoint is held by reference. A held keypoint keeps
            // its object and is only re-placed below.
            if(keypoint == null)
            {
                keyName += idSuffix;
                // Without a given parent the search looks under the support, or, with no support,
                // under the part's parent. A part at the scene root with no support gets a new
                // object.
                if(parent == null)
                {
                    if(support != null)
                    {
                        transform = support.transform.Find(keyName);
                    }
                    else if(this.transform.parent != null)
                        transform = this.transform.parent.Find(keyName);

                }
                else
                {
                    transform = parent.Find(keyName);
                }
                if(transform == null)
                {
                    transform = new GameObject().transform;
                }
                transform.name = keyName;
            }
            else
            {
                transform = keypoint.transform;
            }

            // A GameObject found by name may already carry a keypoint component, which is then
            // reused.
            if(keypoint == null)
            {
                keypoint = transform.GetComponent<XdeAsbKeypoint>();
                if(keypoint == null)
                {
                    keypoint = transform.gameObject.AddComponent<XdeAsbKeypoint>();
                }
            }

            // Disassembly keypoints sit at the storage pose when one is saved. All others start at
            // the interest point and may be shifted along the slide below.
            if(disassembly && storagePositionSaved)
            {
                transform.position = storagePosition;
                transform.rotation = storageRotation;
            }
            else
            {
                transform.position = interestPoint.transform.position;
                transform.rotation = interestPoint.transform.rotation;
            }

            if(createCubeOnKeyPoints)
            {
                AddCubeMesh(transform.gameObject);
            }
            else
            {
                RemoveCubeMesh(transform.gameObject);
            }

            //set keypoint properties
            switch(slidingAxis)
            {
                case Axis.X:
                case Axis.Neg_X:
                keypoint.mainAxis = XdeAsbKeypoint.MainAxis.RightAndForward;
                break;

                case Axis.Y:
                case Axis.Neg_Y:
                keypoint.mainAxis = XdeAsbKeypoint.MainAxis.UpAndRight;
                break;

                case Axis.Z:
                case Axis.Neg_Z:
                keypoint.mainAxis = XdeAsbKeypoint.MainAxis.ForwardAndUp;
                break;
            }

            if(disassembly)
            {
                // Disassembly targets accept any orientation. Assembly targets allow 45 degrees on
                // the first axis.
                keypoint.angleToleranceAxis1 = 180.0f;
                keypoint.angleToleranceAxis2 = 180.0f;
            }
            else
            {
                keypoint.angleToleranceAxis1 = 45.0f;
                keypoint.angleToleranceAxis2 = 180.0f;
            }

            // Alignment means the part must reach the keypoint in position and orientation and is
            // then welded.
            if(alignOnParent)
            {
                // Cylindrical joints leave spin around the axis free, so only the first axis is
                // aligned.
                if(jointType == JointType.CYLINDRICAL || jointType == JointType.CYLINDRICAL_ON_BALL)
                {
                    keypoint.positionAlignment = XdeAsbKeypoint.PositionAlignment.XYZ;
                    keypoint.orientationAlignment = XdeAsbKeypoint.OrientationAlignment.Axis1;
                }
                else
                {
                    keypoint.positionAlignment = XdeAsbKeypoint.PositionAlignment.XYZ;
                    keypoint.orientationAlignment = XdeAsbKeypoint.OrientationAlignment.AllAxes;
                }
                keypoint.welding = XdeAsbKeypoint.Welding.Weld;
            }
            else
            {
                // Unaligned keypoints keep whatever welding value they had; callers set
                // Welding.None where that matters.
                keypoint.positionAlignment = XdeAsbKeypoint.PositionAlignment.None;
                keypoint.orientationAlignment = XdeAsbKeypoint.OrientationAlignment.None;
            }

            // The offset goes against the sliding axis by slidingLength, so the keypoint marks
            // where the part sits before the slide begins.
            if(withSlidingOffest)
            {
                // With the interest point facing the world axes at the origin, Axis.Y and
                // slidingLength 0.01 put the keypoint at (0, -0.01, 0); Neg_Y puts it at (0, 0.01,
                // 0).
                switch(slidingAxis)
                {
                    case Axis.X:
                    transform.position -= slidingLength*interestPoint.transform.right;
                    break;

                    case Axis.Neg_X:
                    transform.position += slidingLength*interestPoint.transform.right;
                    break;

                    case Axis.Y:
                    transform.position -= slidingLength*interestPoint.transform.up;
                    break;

                    case Axis.Neg_Y:
                    transform.position += slidingLength*interestPoint.transform.up;
                    break;

                    case Axis.Z:
                    transform.position -= slidingLength*interestPoint.transform.forward;
                    break;

                    case Axis.Neg_Z:
                    transform.position += slidingLength*interestPoint.transform.forward;
                    break;
                }
            }

            // Parenting happens after positioning, so the world pose computed above is kept.
            if(parent != null)
            {
                // The keypoint also records the parent in its own field, separate from the
                // hierarchy.
                transform.parent = parent;
                keypoint.parent = parent;
            }
            else
            {
                // Without a parent, the keypoint is told not to take its parent from the
                // hierarchy, so it stays world-relative.
                keypoint.setParentFromHierarchy = false;
                // A new keypoint without a parent stays at the scene root; one found by name stays
                // where it was found.
                keypoint.parent = null;
            }

            return keypoint;
        }

        /// <summary>
        /// Counts held keypoints. Unity's != null also treats destroyed ones as missing, so the
        /// count drops after DestroyKeypoints in edit mode.
        /// </summary>
        public int GetKeypointCount()
        {
            int count = 0;
            if (keypoint1 != null)
                count++;
            if (keypoint2 != null)
                count++;
            if (keypoint3 != null)
                count++;
            if (keypoint4 != null)
                count++;
            return count;
        }

        /// <summary>
        /// Moves the part so that its interest point matches the given keypoint's pose. Ids 1 to 4
        /// are accepted.
        /// </summary>
        public void PlacePartAtKeypoint(int keypointId)
        {
            if(interestPoint != null)
            {
                Transform partParent = null;
                Transform interestPointParent = null;
                int partSiblingIndex = 0;
                int interestPointSiblingIndex = 0;

                // The part is temporarily reparented under its interest point, so moving the
                // interest point onto the keypoint carries the part along. The original parents
                // and sibling order are restored afterwards.
                if(interestPoint.transform != transform)
                {
                    partParent = transform.parent;
                    partSiblingIndex = transform.GetSiblingIndex();
                    interestPointParent = interestPoint.transform.parent;
                    interestPointSiblingIndex = interestPoint.transform.GetSiblingIndex();

                    // The interest point is first lifted to the part's parent so that making the
                    // part its child does not form a loop in the hierarchy. SetParent keeps world
                    // poses by default, so nothing moves yet.
                    interestPoint.transform.SetParent(partParent);
                    transform.SetParent(interestPoint.transform);
                }

                // Ids outside 1 to 4, or a missing keypoint, leave the pose unchanged.
                if(keypointId==1 && keypoint1 != null)
                {
                    interestPoint.transform.rotation = keypoint1.transform.rotation;
                    interestPoint.transform.position = keypoint1.transform.position;
                }
                else if(keypointId==2 && keypoint2 != null)
                {
                    interestPoint.transform.rotation = keypoint2.transform.rotation;
                    interestPoint.transform.position = keypoint2.transform.position;
                }
                else if(keypointId==3 && keypoint3 != null)
                {
                    interestPoint.transform.rotation = keypoint3.transform.rotation;
                    interestPoint.transform.position = keypoint3.transform.position;
                }
                else if(keypointId==4 && keypoint4 != null)
                {
                    interestPoint.transform.rotation = keypoint4.transform.rotation;
                    interestPoint.transform.position = keypoint4.transform.position;
                }

                // Restoring parents and sibling indices keeps the part at its new world pose,
                // since SetParent keeps world poses.
                if(interestPoint.transform != transform)
                {
                    transform.SetParent(partParent);
                    transform.SetSiblingIndex(partSiblingIndex);
                    interestPoint.transform.SetParent(interestPointParent);
                    interestPoint.transform.SetSiblingIndex(interestPointSiblingIndex);
                }
            }
        }

        /// <summary>
        /// The storage pose is in world space and ignores the support. Nothing happens when no
        /// storage pose is saved.
        /// </summary>
        public void PlacePartAtStoragePosition()
        {
            if(storagePositionSaved)
            {
                transform.position = storagePosition;
                transform.rotation = storageRotation;
            }
        }

        public void SaveStoragePosition()
        {
            storagePosition = transform.position;
            storageRotation = transform.rotation;
            storagePositionSaved = true;

            // This only updates sibling creators that already had a storage pose. Creators without
            // one pick it up in SelectDefaultSettings.
            XdeAsbJointAndStepCreator[] creators = GetComponents<XdeAsbJointAndStepCreator>();
            for(int i = 0; i < creators.Length; i++)
            {
                if(creators[i] != this && creators[i].IsStoragePositionSaved)
                {
                    creators[i].storagePosition = storagePosition;
                    creators[i].storageRotation = storageRotation;
                    creators[i].storagePositionSaved = true;
                }
            }
        }

        /// <summary>
        /// Clears the storage pose. Keypoints built afterwards fall back to release points, and
        /// step 4 is named "Release" rather than "Drop".
        /// </summary>
        public void DeleteStoragePosition()
        {
            storagePosition = Vector3.zero;
            storageRotation = Quaternion.identity;
            storagePositionSaved = false;
        }

        public void SaveAssembledPosition()
        {
            // With a support, the assembled pose is stored relative to the support, so it follows
            // the support when that moves.
            if(support == null)
            {
                assembledPosition = transform.position;
                assembledRotation = transform.rotation;
            }
            else
            {
                assembledPosition = support.transform.InverseTransformPoint(transform.position);
                // With the support turned 90 degrees about Y and the part turned the same way, the
                // stored rotation is identity.
                assembledRotation = Quaternion.Inverse(support.transform.rotation)*transform.rotation;
            }
            assembledPositionSaved = true;
        }

        /// <summary>
        /// Puts the part back in its assembled pose. With placeSupport true, the support's creator
        /// is placed first, and so on up the chain of supports.
        /// </summary>
        public void PlacePartAtAssembledPosition(bool placeSupport = true)
        {
            if(assembledPositionSaved)
            {
                if(support != null)
                {
                    // Only the first creator on the support is asked to place it.
                    XdeAsbJointAndStepCreator creator = support.GetComponent<XdeAsbJointAndStepCreator>();
                    if(creator != null && placeSupport)
                    {
                        // The support's own creator is placed first, so this part's relative pose
                        // is applied to the support's final pose. This recurses up the chain of
                        // supports.
                        creator.PlacePartAtAssembledPosition(true);
                    }

                    // In play mode, parts that start disassembled are placed at keypoint 1, the
                    // far end of the slide, and not flush.
                    if((stepType == StepType.DISASSEMBLING || stepType == StepType.DISASSEMBLING_AND_ASSEMBLING) && jointType != JointType.FIXED && Application.isPlaying && keypoint1 != null)
                    {
                        PlacePartAtKeypoint(1);
                    }
                    else
                    {
                        // Support at (1,0,0), unrotated and at unit scale, with a stored
                        // (0,0.5,0): the part lands at (1,0.5,0).
                        transform.position = support.transform.TransformPoint(assembledPosition);
                        transform.rotation = support.transform.rotation*assembledRotation;
                    }
                }
                else
                {
                    // Without a support the stored pose is in world space and is applied as it is.
                    transform.position = assembledPosition;
                    transform.rotation = assembledRotation;
                }
            }
        }

        /// <summary>
        /// Clears the assembled pose. The next Create then saves the part's current pose as the
        /// assembled pose.
        /// </summary>
        public void DeleteAssembledPosition()
        {
            assembledPosition = Vector3.zero;
            assembledRotation = Quaternion.identity;
            assembledPositionSaved = false;
        }

        /// <summary>
        /// Gives a keypoint a visible cube by copying the mesh and material of a temporary cube
        /// primitive. Nothing changes once the object has a MeshFilter, so the scale is set only
        /// once.
        /// </summary>
        private static void AddCubeMesh(GameObject gameObject)
        {
            if(gameObject.GetComponent<MeshFilter>() == null)
            {
                // CreatePrimitive puts a new cube into the scene; it is destroyed at the end of
                // this method.
                GameObject primitive = GameObject.CreatePrimitive(PrimitiveType.Cube);

                MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
                meshFilter.sharedMesh = primitive.GetComponent<MeshFilter>().sharedMesh;
                if(gameObject.GetComponent<MeshRenderer>() == null)
                {
                    MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
                    meshRenderer.sharedMaterial = primitive.GetComponent<MeshRenderer>().sharedMaterial;
                }
                Vector3 scale;
                // For a new keypoint this runs before CreateKeypoint parents it, so the scale
                // comes from whatever parent the object has at that moment. A parent lossy scale
                // of (2,2,2) gives (0.02,0.02,0.02).
                if(gameObject.transform.parent != null)
                {
                    scale = gameObject.transform.parent.lossyScale;
                }
                else
                {
                    scale = Vector3.one;
                }
                // The cube is 1 % of the parent's scale, so it shows at roughly the same size in
                // world space.
                scale.Scale(new Vector3(0.01f, 0.01f, 0.01f));
                gameObject.transform.localScale = scale;

                // The box collider is added only when absent, and its size is Unity's default for
                // the mesh.
                if(gameObject.GetComponent<BoxCollider>() == null)
                {
                    BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
                }

                // The primitive is only a source for the mesh and material, so it is removed once
                // they are copied.
                if(Application.isPlaying)
                {
                    Destroy(primitive);
                }
                else
                {
                    DestroyImmediate(primitive);
                }
            }
        }

        /// <summary>
        /// Removes any BoxCollider, MeshRenderer and MeshFilter from the keypoint object, whether
        /// or not AddCubeMesh added them, using Destroy in play mode and DestroyImmediate in edit
        /// mode.
        /// </summary>
        private static void RemoveCubeMesh(GameObject gameObject)
        {
            BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();
            if(boxCollider != null)
            {
                if(Application.isPlaying)
                {
                    Destroy(boxCollider);
                }
                else
                {
                    DestroyImmediate(boxCollider);
                }
            }
            MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
            if(meshRenderer != null)
            {
                if(Application.isPlaying)
                {
                    Destroy(meshRenderer);
                }
                else
                {
                    DestroyImmediate(meshRenderer);
                }
            }
            MeshFilter meshFilter = gameObject.GetComponent<MeshFilter>();
            if(meshFilter != null)
            {
                if(Application.isPlaying)
                {
                    Destroy(meshFilter);
                }
                else
                {
                    DestroyImmediate(meshFilter);
                }
            }
        }
    }
}
