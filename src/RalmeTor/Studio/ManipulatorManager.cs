/*
 * Finds, selects and configures the manipulators under sceneObjects, and resolves the cameras they
 * can be observed from. RefreshManipulatorCount and RefreshCameraCount scan the scene and cache
 * the manipulator list and the additional cameras. SetCurrentManipulator then picks one
 * manipulator by a 1-based index, and the robot-configuration methods act on that selection. Most
 * other methods take a manipulator transform, fetch one component through IsPartValid, and read or
 * write its settings, returning fixed defaults when the component is absent. Virtuose templates
 * sit in a dictionary keyed by name that LoadVirtuoseConfigurationFile fills from XML and
 * SaveVirtuoseConfigurationFile writes back in the same layout.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Text;
using System.Security;
using System.Threading.Tasks;

using UnityEngine;
using xde.unity;
using xde.unity.math;
using RalmeTor.Core;


namespace RalmeTor.Studio
{
    /// <summary>
    /// State kept here is the current selection, the cached scans of manipulators and cameras, and
    /// the Virtuose template dictionary; all other settings are read from or written to components
    /// on the manipulator objects themselves.
    /// </summary>
    public class ManipulatorManager : MonoBehaviour
    {
        /// <summary>
        /// Manipulator types.
        /// It is the type hardware/software pair.
        /// </summary>
        public enum MANIPULATOR_TYPE
        {
            /// <summary>
            /// NONE is what GetManipulationType returns for a transform without an
            /// XdeManipulatorComplement, and CreateManipulator instantiates nothing for it.
            /// </summary>
            NONE = 0,
            /// <summary>
            /// Each value below maps to exactly one prefab field in CreateManipulator.
            /// </summary>
            CUSTOM_VELOCITY_PROVIDER_VBM,
            KEYBOARD_VBM,
            SPACEMOUSE_VBM,
            /// <summary>
            /// SetManipulationAutoAttach ignores manipulators of this type, and
            /// SetRobotConfiguration gives them their own gripper controller instead of the simple
            /// one.
            /// </summary>
            VIRTUOSE_HBM,
            STEAM_VR_VBM
        }

        /// <summary>
        /// Virtuose configuration template.
        /// </summary>
        public class VirtuoseConfig
        {
            /// <summary>
            /// Declare the buttons of the Virtuose.
            /// Default values mean that the button is not set.
            /// Buttons are off by default.
            /// </summary>
            public int attachButton = -1, detachButton = -1, clawPlusButton = -1, clawMinusButton = -1, lockButton = -1;
            /// <summary>
            /// See constructor of manipulator for explanation.
            /// </summary>
            public string address = "";
            /// <summary>
            /// See constructor of manipulator for explanation.
            /// </summary>
            public int buttonMode = -1;
            /// <summary>
            /// baseframe local translation parameterized by euler angles in order X,Y,Z
            /// </summary>
            public Vector3 baseFrame = Vector3.zero;
            /// <summary>
            /// Filled from the trigger_source and trigger_index attributes of the Buttons element,
            /// defaulting to 0 when missing; the saver writes them back unless they are -1.
            /// </summary>
            public int triggerSource = 0, triggerIndex = 0;
            /// <summary>
            /// claws properties
            /// </summary>
            public float clawMin = 0.0f;
            /// <summary>
            /// clawMin and clawMax come from the min and max attributes of the ClawAngle element
            /// and are written back there by SaveVirtuoseConfigurationFile.
            /// </summary>
            public float clawMax = 0.0f;
            /// <summary>
            /// control properties
            /// </summary>
            public bool controlTranslationActive = false;
            public bool controlRotationActive = false;
            /// <summary>
            /// The loader falls back to 0.1 for controlRadius and 30 for controlAngle when the
            /// SpeedControl attributes are missing, so these 0.0 initializers only hold for configs
            /// built in code.
            /// </summary>
            public double controlRadius = 0.0;
            public double controlAngle = 0.0;

            // aditional
            public string description = "";
        }

        /// <summary>
        /// Found once in Awake; CameraCount and GetPlayerCamera read its player list, so they need
        /// Awake to have run and a PlayerManager to exist in the scene.
        /// </summary>
        private PlayerManager player;

        /// <summary>
        /// Root under which CreateManipulator parents new manipulators and under which both refresh
        /// methods search for manipulators and cameras.
        /// </summary>
        public GameObject sceneObjects;

        /// <summary>
        /// Velocity provider prefab.
        /// </summary>
        public GameObject velocityProviderTemplate;

        /// <summary>
        /// keyboard preha.
        /// </summary>
        public GameObject keyboardTemplate;

        /// <summary>
        /// Spacemouse prefab.
        /// </summary>
        public GameObject spacemouseTemplate;

        /// <summary>
        /// Virtuose prefab.
        /// </summary>
        public GameObject virtuoseTemplate;

        /// <summary>
        /// SteamVR prefab.
        /// </summary>
        public GameObject steamVRTemplate;

        /// <summary>
        /// Number floating options for parsing functions to datasources.
        /// </summary>
        NumberStyles numberStyle = NumberStyles.Number;
        /// <summary>
        /// Used only by ParseFloat: the invariant culture makes '.' the decimal separator whatever
        /// the machine's locale, and NumberStyles.Number allows a sign, a decimal point and
        /// thousands separators but no exponent.
        /// </summary>
        CultureInfo cultureInfo = CultureInfo.InvariantCulture;

        /// <summary>
        /// The current manipulator selected in the menu.
        /// </summary>
        private Transform manipulator = null;

        /// <summary>
        /// Get the current manipulator transform.
        /// </summary>
        public Transform Manipulator
        {
            get
            {
                return manipulator;
            }
        }

        /// <summary>
        /// Get the manipulator type.
        /// </summary>
        private MANIPULATOR_TYPE manipulatorType = MANIPULATOR_TYPE.NONE;

        /// <summary>
        /// Updated only by SetCurrentManipulator, so it reflects the type of the selection made at
        /// that time.
        /// </summary>
        public MANIPULATOR_TYPE ManipulatorType
        {
            get
            {
                return manipulatorType;
            }
        }

        /// <summary>
        /// Get the total number of manipulator in the scene.
        /// </summary>
        private int manipulatorCount = 0;

        /// <summary>
        /// Set by RefreshManipulatorCount; SetCurrentManipulator checks its 1-based index against
        /// this value.
        /// </summary>
        public int ManipulatorCount
        {
            get
            {
                return manipulatorCount;
            }
        }

        /// <summary>
        /// List of all manipulators, hold to perform generic assignment to manipulator.
        /// </summary>
        private List<Transform> allManipulators = new List<Transform>();

        /// <summary>
        /// The reference to the main camera inside the scene.
        /// </summary>
        private GameObject mainCamera;

        /// <summary>
        /// Set only by RefreshCameraCount, from the length of the scanned CameraOpenGLGenerator
        /// array.
        /// </summary>
        private int additionalCameraCount = 0;
        /// <summary>
        /// Get the total number of cameras management inside the scene.
        /// </summary>
        public int AdditionalCameraCount { get { return additionalCameraCount; } }


        /// <summary>
        /// Contains the camera (valorized from scene).
        /// </summary>
        private CameraOpenGLGenerator[] additionalCamera = null;
        /// <summary>
        /// Indexes the array cached by RefreshCameraCount, so that method must run first and index
        /// must lie in [0, AdditionalCameraCount); a null label yields an empty string.
        /// </summary>
        public string AdditionalCameraName(int index)
        {
            return additionalCamera[index]?.label ?? "";
        }

        /// <summary>
        /// Manager of Virtuose configurations.
        /// </summary>
        private Dictionary<string, VirtuoseConfig> virtuosesTemplates = new Dictionary<string, VirtuoseConfig>();

        /// <summary>
        /// Caches the PlayerManager before any Start method runs, so the camera helpers can use it
        /// from the first frame.
        /// </summary>
        void Awake()
        {
            player = FindObjectOfType<PlayerManager>();
        }

        /// <summary>
        /// Points the manipulator on manipTransform at rbt's rigid body, but only when
        /// KinematicsManager classifies rbt as a part type other than NONE; an unclassified part or
        /// a null rbt passes null instead. A manipTransform without XdeManipulator is ignored.
        /// </summary>
        public void SetCurrentTargetManipulationTarget(Transform manipTransform, Transform rbt)
        {
            var manip = manipTransform.GetComponent<XdeManipulator>();
            if (manip == null)
            {
                return;
            }
            if (rbt != null)
            {
                // xrb is null when rbt has no XdeRigidBody, in which case null is passed to the
                // manipulator as well.
                var xrb = rbt.GetComponent<XdeRigidBody>();
                manip.SetTargetRigidBody(RalmeTor.Studio.KinematicsManager.GetPartType(rbt) != KinematicsManager.PartType.NONE ? xrb : null);
            }
            else
            {
                manip.SetTargetRigidBody(null);
            }
        }

        /// <summary>
        /// Get the total number of cameras management inside the scene.
        /// </summary>
        public int CameraCount
        {
            get
            {
                // Counts the main camera as one, plus one per player entry and one per additional
                // camera: with 2 players and 3 additional cameras the result is 6. The additional
                // part is only as fresh as the last RefreshCameraCount call.
                return 1 //MainCamera
                       + player.players.Count //Players cameras
                       + additionalCameraCount; //Additional scripted camera
            }
        }

        /// <summary>
        /// Refresh the result of CameraCount.
        /// In case a camera is added/destroyed from the scene.
        /// </summary>
        public void RefreshCameraCount()
        {
            // Camera.main is the first enabled camera tagged MainCamera; every camera lookup falls
            // back to this cached object, and mainCamera is assigned nowhere else, so those
            // fallbacks are null until this method has run.
            mainCamera = Camera.main?.gameObject;
            // Only active children are found, since includeInactive is left at its default.
            additionalCamera = sceneObjects.GetComponentsInChildren<CameraOpenGLGenerator>();
            additionalCameraCount = additionalCamera?.Length ?? 0;
        }

        /// <summary>
        /// Resolves a transform for the player at index in the requested frame. An index at or
        /// beyond PlayerCount logs a warning and falls back to the main camera, and a player entry
        /// with no GameObject is replaced by the main camera's transform before the frame-specific
        /// search.
        /// </summary>
        private Transform GetPlayerCamera(int index, XdeManipulatorComplement.CAMERA_FRAME cameraFrame)
        {
            int nbPlayers = player.PlayerCount;
            if (index >= nbPlayers)
            {
                Debug.LogWarning("Invalid number of player " + index);
                return mainCamera?.transform;
            }

            var playerGO = player.players[index].player;
            var vrPlayer = playerGO != null ? playerGO.transform 
                                            : mainCamera?.transform;
            if (vrPlayer == null)
            {
                return null;
            }

            if (cameraFrame == XdeManipulatorComplement.CAMERA_FRAME.EYE_FRAME)
            {
                // EYE_FRAME looks for Devices/HTCVive, then Devices/SteamVR, and under that head
                // node tries 'Camera (eye)', 'Camera (head)' and 'Camera' in that order; the
                // result is null if the head exists but has none of these children.
                Transform devices = vrPlayer.Find("Devices");

                Transform headTransform = devices?.Find("HTCVive");
                if (headTransform == null)
                {
                    headTransform = devices?.Find("SteamVR");
                }

                Transform eyeTransform = null;
                if (headTransform != null)
                {
                    eyeTransform = headTransform.Find("Camera (eye)");
                    if (eyeTransform == null)
                    {
                        eyeTransform = headTransform.Find("Camera (head)");
                    }
                    if (eyeTransform == null)
                    {
                        eyeTransform = headTransform.Find("Camera");
                    }
                    return eyeTransform;
                }
                else
                { // do not use the desktop Camera in VR, use the headset instead
                    // Without a headset node, a DesktopCamera child is preferred, then the main
                    // camera.
                    var cam = vrPlayer.Find("DesktopCamera");
                    if (cam != null)
                    {
                        return cam.transform;
                    }
                    return mainCamera?.transform;
                }
            }

            if (cameraFrame == XdeManipulatorComplement.CAMERA_FRAME.ZERO_FRAME)
            {
                // ZERO_FRAME gives the player's child named Zero and has no fallback: a missing
                // child returns null.
                Transform namedCamera = vrPlayer.Find("Zero");
                if (namedCamera != null)
                {
                    return namedCamera.transform;
                }
                else { return null; }
            }

            if (cameraFrame == XdeManipulatorComplement.CAMERA_FRAME.EYE_2D_FRAME)
            {
                // EYE_2D_FRAME first resolves the eye by recursing with EYE_FRAME, so it follows
                // that search order and returns null when no eye is found.
                var trans = GetPlayerCamera(index, XdeManipulatorComplement.CAMERA_FRAME.EYE_FRAME);
                if (!trans) 
                {
                    return null;  
                }
                // An existing Transform2DProjection anywhere under the player is reused, so the
                // projection object is created only on the first call for that player.
                var t2d = vrPlayer.GetComponentInChildren<XRTwin.Transform2DProjection>();
                if (t2d == null)
                {
                    // The new object is named after the eye with '(Projected)' appended, e.g.
                    // 'Camera (eye)(Projected)', and its projection is bound to the eye transform.
                    GameObject projectionObject = new GameObject(trans.name + "(Projected)");
                    t2d = projectionObject.AddComponent<XRTwin.Transform2DProjection>();
                    t2d.ProjectedTransform = trans;
                    // It becomes a sibling of the eye so that both share the eye's parent frame;
                    // only an eye with no parent gets it as a child instead.
                    if (trans.parent != null)
                    {
                        projectionObject.transform.SetParent(trans.parent);
                    }
                    else
                    {
                        projectionObject.transform.SetParent(trans);
                    }
                    // Sibling index eye+1 puts the projection directly after the eye in the
                    // hierarchy.
                    projectionObject.transform.SetSiblingIndex(trans.GetSiblingIndex()+1);
                }
                return t2d.transform;
            }

            // Any other frame value falls back to the main camera.
            return mainCamera?.transform;
        }

        /// <summary>
        /// Reads the array cached by RefreshCameraCount, which must have run because
        /// additionalCamera starts as null. Out-of-range indices, negatives included, fall back to
        /// the main camera, and a camera without a Preview gives null.
        /// </summary>
        private Transform GetAdditionalCamera(int index)
        {
            if (index < 0 || index >= additionalCamera.Length)
            {
                return mainCamera?.transform;
            }
            return additionalCamera[index].Preview?.transform;
        }

        /// <summary>
        /// Dispatches on cameraType: MAIN_CAMERA ignores index and frame, PLAYER_CAMERA uses both,
        /// and ADDITIONAL_CAMERA uses only the index; any other value gives the main camera.
        /// </summary>
        public Transform GetCamera(XdeManipulatorComplement.CAMERA_TYPE cameraType, int cameraIndex, XdeManipulatorComplement.CAMERA_FRAME cameraFrame)
        {
            switch (cameraType)
            {
                case XdeManipulatorComplement.CAMERA_TYPE.MAIN_CAMERA:
                    return mainCamera?.transform;
                case XdeManipulatorComplement.CAMERA_TYPE.PLAYER_CAMERA:
                    return GetPlayerCamera(cameraIndex, cameraFrame);
                case XdeManipulatorComplement.CAMERA_TYPE.ADDITIONAL_CAMERA:
                    return GetAdditionalCamera(cameraIndex);
            }
            return mainCamera?.transform;
        }

        /// <summary>
        /// Shared lookup behind most accessors here: a null target yields a null result, otherwise
        /// the component of type T on target, and the return value tells whether one was found.
        /// </summary>
        public static bool IsPartValid<T> (Transform target, out T result) where T: Component
        {
            // Why we do not check null with "is" -> because it justs return true
            result = ((target != null) ? target.GetComponent<T>() : default(T));
            return result != null;
        }

        /// <summary>
        /// Overload for callers that only need the yes or no answer and discard the component.
        /// </summary>
        public static bool IsPartValid<T> (Transform target) where T : Component
        {
            T result = default(T);
            return IsPartValid<T>(target, out result);
        }

        /// <summary>
        /// Instantiates the prefab for the given type and parents it under sceneObjects; NONE or an
        /// unlisted value creates nothing. The manipulator list and count are not updated here,
        /// since only RefreshManipulatorCount rescans sceneObjects.
        /// </summary>
        public void CreateManipulator(MANIPULATOR_TYPE manipulatorType)
        {
            switch (manipulatorType)
            {
                case MANIPULATOR_TYPE.CUSTOM_VELOCITY_PROVIDER_VBM:
                    // Assigning transform.parent keeps the instance's world position rather than
                    // its local one.
                    Instantiate(velocityProviderTemplate).transform.parent = sceneObjects.transform;
                    return;
                case MANIPULATOR_TYPE.KEYBOARD_VBM:
                    Instantiate(keyboardTemplate).transform.parent = sceneObjects.transform;
                    return;
                case MANIPULATOR_TYPE.SPACEMOUSE_VBM:
                    Instantiate(spacemouseTemplate).transform.parent = sceneObjects.transform;
                    return;
                case MANIPULATOR_TYPE.VIRTUOSE_HBM:
                    Instantiate(virtuoseTemplate).transform.parent = sceneObjects.transform;
                    return;
                case MANIPULATOR_TYPE.STEAM_VR_VBM:
                    Instantiate(steamVRTemplate).transform.parent = sceneObjects.transform;
                    return;
            }
        }

        /// <summary>
        /// Removes the current selection. The gripper controller of its robot configuration is
        /// destroyed first, while the complement is still reachable, and then the manipulator
        /// object itself.
        /// </summary>
        public void DestroyManipulator()
        {
            if (IsPartValid<XdeManipulatorComplement>(manipulator, out XdeManipulatorComplement complement)
                && complement.robotConfiguration != null)
            {
                if (IsPartValid<XdeRobotConfiguration>(complement.robotConfiguration, out XdeRobotConfiguration robotConfiguration))
                {
                    RobotManager.DestroyGripperController(robotConfiguration.transform);
                }
            }

            if (manipulator != null)
            {
                // DestroyImmediate removes the object at once rather than at frame end; the cached
                // list and count still include it until RefreshManipulatorCount runs.
                DestroyImmediate(manipulator.gameObject);
            }
        }

        /// <summary>
        /// Rebuilds the list from every XdeManipulator under sceneObjects and skips position-based
        /// ones, the as test also catching subclasses of XdePositionBasedManipulator. The hierarchy
        /// search order fixes the 1-based indices that SetCurrentManipulator uses.
        /// </summary>
        public void RefreshManipulatorCount()
        {
            allManipulators = new List<Transform>();

            var Toto = sceneObjects.GetComponentsInChildren<XdeManipulator>();
            for (int i = 0; i < Toto.Length; i++)
            {
                    if (Toto[i] as XdePositionBasedManipulator == null)
                        allManipulators.Add(Toto[i].transform);
            }
            manipulatorCount = allManipulators.Count;
        }

        /// <summary>
        /// Set the manipulator for this simulation accord its index in the total list.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool SetCurrentManipulator(int index)
        {
            // Indices are 1-based: with 3 manipulators, 1 to 3 select allManipulators[0] to [2],
            // while 0, negatives or 4 clear the selection and return false. The type is recomputed
            // either way, giving NONE when nothing is selected.
            bool result = index > 0 && index <= this.ManipulatorCount;
            if (result)
            {
                manipulator = allManipulators[index-1]?.gameObject?.transform;
            }
            else
            {
                manipulator = null;
            }

            manipulatorType = GetManipulationType(manipulator);
            return result;
        }

        /// <summary>
        /// Get the type of the currently selected manipulator.
        /// </summary>
        public MANIPULATOR_TYPE GetManipulationType(Transform value)
        {
            // Reads the type stored on the XdeManipulatorComplement; a null transform or one
            // without a complement counts as NONE.
            var comp = value?.GetComponent<XdeManipulatorComplement>();
            if (comp == null)
                return MANIPULATOR_TYPE.NONE;

            return comp.type;
        }
        /// <summary>
        /// Get the mounting target. Stop mount Goal. xde.core.URigidBody
        /// </summary>
        public Transform GetManipulationTarget(Transform manipTransform)
        {
            // manipTransform must not be null; the result is the transform of the target rigid
            // body, or null when there is no XdeManipulator or no target.
            var manip = manipTransform.GetComponent<RalmeTor.Core.XdeManipulator>();
            if (manip?.TargetRigidBody != null)
                return manip.TargetRigidBody.transform;
            return null;
        }

        /// <summary>
        /// Get the driving device. Move Goal, Speed provider. Transform
        /// </summary>
        public Transform GetManipulationDevice(Transform manipTransform)
        {
            // Only velocity-based manipulators carry a device, so any other kind gives null.
            var manip = manipTransform.GetComponent<RalmeTor.Core.XdeVelocityBasedManipulator>();
            if (manip?.device != null)
                return manip.device?.transform;
            return null;
        }

        public bool GetManipulationAutoAttach(Transform manipTransform)
        {
            // False when the transform has no XdeManipulator.
            return manipTransform.GetComponent<RalmeTor.Core.XdeManipulator>()?.AutoAttach ?? false;
        }

        /// <summary>
        /// Requests for VIRTUOSE_HBM manipulators are dropped before the XdeManipulator lookup, so
        /// their AutoAttach value stays unchanged.
        /// </summary>
        public void SetManipulationAutoAttach(Transform manipTransform, bool value)
        {
            // disallow this on shared control
            if (IsPartValid<XdeManipulatorComplement>(manipTransform, out XdeManipulatorComplement complement)
                && complement.type == MANIPULATOR_TYPE.VIRTUOSE_HBM)
                return;

            if (IsPartValid<XdeManipulator>(manipTransform, out XdeManipulator xm))
            {
                xm.AutoAttach = value;
            }
        }

        /// <summary>
        /// Starts the manipulator's asynchronous attach; the returned task is not awaited, so this
        /// method does not wait for the attach to finish.
        /// </summary>
        public void AttachManipulator(Transform manipTransform)
        {
            if (IsPartValid<XdeManipulator>(manipTransform, out XdeManipulator manip))
            {
                manip.AttachAsync();
            }
        }

        /// <summary>
        /// Mirrors AttachManipulator for detaching: the detach call is started and not awaited.
        /// </summary>
        public void DetachManipulator(Transform manipTransform)
        {
            if (IsPartValid<XdeManipulator>(manipTransform, out XdeManipulator manip))
            {
                manip.DetachAsync();
            }
        }

        /// <summary>
        /// Recovers the player index from a client id of the form 'player_N' by dropping its first
        /// seven characters, so 'player_3' gives 3. Ids shorter than eight characters, or a
        /// transform without XdeIdentity, give 1; a suffix that is not an integer makes int.Parse
        /// throw.
        /// </summary>
        public int GetManipulationClient(Transform manipTransform)
        {
            var clientIdNumber = "";
            if (IsPartValid<XdeNetwork.XdeIdentity>(manipTransform, out XdeNetwork.XdeIdentity identity))
            {
                // encode as index of player in the team -> client Id = "player_0"
                if (identity.clientId.Length >= 8)
                {
                    clientIdNumber = identity.clientId.Substring(7);
                }
            }
            if (clientIdNumber == "")
            {
                return 1;
            }
            return int.Parse(clientIdNumber, CultureInfo.InvariantCulture.NumberFormat);
        }

        /// <summary>
        /// Inverse of GetManipulationClient: index 2 stores 'player_2', which reads back as 2.
        /// </summary>
        public void SetManipulationClient(Transform manipTransform, int index)
        {
            if (IsPartValid<XdeNetwork.XdeIdentity>(manipTransform, out XdeNetwork.XdeIdentity identity))
            {
                // encode as index of player in the team -> client Id = "player_0"
                identity.clientId = "player_" + index;
            }
        }


        /// <summary>
        /// Fills the three camera settings stored on the complement; without one the outputs stay
        /// at the main camera, index 0 and EYE_FRAME.
        /// </summary>
        public void GetObservationFrameInfo(Transform manipTransform, out XdeManipulatorComplement.CAMERA_TYPE cameraType, out int cameraIndex, out XdeManipulatorComplement.CAMERA_FRAME cameraFrame)
        {
            cameraType = XdeManipulatorComplement.CAMERA_TYPE.MAIN_CAMERA;
            cameraIndex = 0;
            cameraFrame = XdeManipulatorComplement.CAMERA_FRAME.EYE_FRAME;

            if (IsPartValid<XdeManipulatorComplement>(manipTransform, out XdeManipulatorComplement complement))
            {
                cameraType = complement.cameraType;
                cameraIndex = complement.cameraIndex;
                cameraFrame = complement.cameraFrame;
            }
        }

        /// <summary>
        /// Only records the choice on the complement; the frame the manipulator actually observes
        /// from is set separately through SetObservationFrame, for example with the transform
        /// GetCamera returns for these same values.
        /// </summary>
        public void SetObservationFrameInfo(Transform manipTransform, XdeManipulatorComplement.CAMERA_TYPE cameraType, int cameraIndex, XdeManipulatorComplement.CAMERA_FRAME cameraFrame)
        {
            if (IsPartValid<XdeManipulatorComplement>(manipTransform, out XdeManipulatorComplement complement))
            {
                complement.cameraType = cameraType;
                complement.cameraIndex = cameraIndex;
                complement.cameraFrame = cameraFrame;
            }
        }

        /// <summary>
        /// Assigns the observation frame of a velocity-based manipulator; transforms of any other
        /// kind are ignored.
        /// </summary>
        public void SetObservationFrame(Transform manipTransform, Transform frame)
        {
            if (IsPartValid<XdeVelocityBasedManipulator>(manipTransform, out XdeVelocityBasedManipulator xm))
            {
                xm.observationFrame = frame;
            }
        }

        /// <summary>
        /// Empty string when the transform has no complement.
        /// </summary>
        public string GetManipulatorDescription(Transform manipTransform)
        {
            if (!IsPartValid<XdeManipulatorComplement>(manipTransform, out XdeManipulatorComplement complement))
            {
                return "";
            }
            return complement.description;
        }

        public void SetManipulatorDescription(Transform manipTransform, string description)
        {
            if (IsPartValid<XdeManipulatorComplement>(manipTransform, out XdeManipulatorComplement complement))
            {
                complement.description = description;
            }
        }

        /// <summary>
        /// Get the custom velocity values
        /// </summary>
        public bool GetDesiredVelocity(Transform trans, out Twist velocity)
        {
            // Without an XdeVelocityProvider the output is a default Twist and the result false,
            // so callers must check the return value before using the velocity.
            if (!IsPartValid<XdeVelocityProvider>(trans, out XdeVelocityProvider provider))
            {
                velocity = new Twist();
                return false;
            }

            velocity = provider.velocity;

            return true;
        }

        /// <summary>
        /// Set the custom velocity values
        /// </summary>
        public void SetDesiredVelocity(Transform trans, Twist velocity)
        {
            // Transforms without an XdeVelocityProvider are left unchanged.
            if (IsPartValid<XdeVelocityProvider>(trans, out XdeVelocityProvider provider))
            {
                provider.velocity = velocity;
            }
        }
        /// <summary>
        /// ToolTip key
        /// </summary>
        public bool GetKeyboardInputs(Transform trans, out KeyCode upKey, out KeyCode downKey, out KeyCode leftKey, out KeyCode rightKey, out KeyCode backKey, out KeyCode frontKey)
        {
            // All six keys are KeyCode.None and the result false when the transform is null or has
            // no XdeCustomKeyboard.
            Interact.XdeExtension.XdeCustomKeyboard keyboardComponent = trans?.GetComponent<Interact.XdeExtension.XdeCustomKeyboard>();

            var keyboard = keyboardComponent != null ? keyboardComponent : null;
            {
                if (!IsPartValid<Interact.XdeExtension.XdeCustomKeyboard>(trans, out keyboard))
                {
                    upKey = downKey = leftKey = rightKey = backKey = frontKey = KeyCode.None;
                    return false;
                }
                upKey = keyboard.m_upKey;
                downKey = keyboard.m_downKey;
                leftKey = keyboard.m_leftKey;
                rightKey = keyboard.m_rightKey;
                backKey = keyboard.m_backKey;
                frontKey = keyboard.m_frontKey;
                return true;
            }
        }

        /// <summary>
        /// change some gains for Change manipulator mouse
        /// </summary>
        /// <param name="smt">SpaceMouse Transform</param>
        public void SetSpacemouseLinearSpeedGain(Transform smt, double value)
        {
            // All the spacemouse accessors share this pattern: setters ignore a transform without
            // XdeSpaceMouse, and getters then return 0.0 or false.
            if (!IsPartValid<XdeSpaceMouse>(smt, out XdeSpaceMouse mouse))
            {
                return;
            }
            mouse.SetLinearSpeed(value);
        }

        public void SetSpacemouseAngularSpeedGain(Transform smt, double value)
        {
            if (!IsPartValid<XdeSpaceMouse>(smt, out XdeSpaceMouse mouse))
            {
                return;
            }
            mouse.SetAngularSpeed(value);
        }

        public void SetSpacemouseDominatingMode(Transform smt, bool value)
        {
            if (!IsPartValid<XdeSpaceMouse>(smt, out XdeSpaceMouse mouse))
            {
                return;
            }
            mouse.dominatingModeOn = value;
        }

        public int GetSpacemouseCount()
        {
            // Asks the static XdeSpaceMouseBridge for its count, with no manipulator transform
            // involved.
            return RalmeTor.Core.XdeSpaceMouseBridge.SpacemouseCount();
        }

        /// <summary>
        /// Returns null when the transform has no XdeSpaceMouse, a fixed status message while the
        /// scene's simulation is not ACTIVE, and otherwise the awaited result of the device query.
        /// An XdeScene must exist for the state check.
        /// </summary>
        public async Task<string> GetSpacemouseType(Transform smt)
        {
            if (!IsPartValid<XdeSpaceMouse>(smt, out XdeSpaceMouse mouse))
            {
                return null;
            }
            if (FindObjectOfType<XdeScene>().SimulationState == SIMULATION_STATE.ACTIVE)
            {
                return await mouse.GetSpacemouseTypeAsync();
            }
            return "Simulation not started yet";
        }

        public double GetSpacemouseLinearSpeedGain(Transform smt)
        {
            if (!IsPartValid<XdeSpaceMouse>(smt, out XdeSpaceMouse mouse))
            {
                return 0.0d;
            }
            return mouse.LinearSpeed;
        }

        public double GetSpacemouseAngularSpeedGain(Transform smt)
        {
            if (!IsPartValid<XdeSpaceMouse>(smt, out XdeSpaceMouse mouse))
            {
                return 0.0d;
            }
            return mouse.AngularSpeed;
        }

        public bool GetSpacemouseDominatingMode(Transform smt)
        {
            if (!IsPartValid<XdeSpaceMouse>(smt, out XdeSpaceMouse mouse))
            {
                return false;
            }
            return mouse.dominatingModeOn;
        }

        #region Robot configuration
        /// <summary>
        /// Returns the transform of the configuration's target, or null when robotTransform has no
        /// XdeRobotConfiguration.
        /// </summary>
        public Transform GetRobotTarget(Transform robotTransform)
        {
            XdeRobotConfiguration robotConfiguration = null;
            if (IsPartValid<XdeRobotConfiguration>(robotTransform, out robotConfiguration))
            {
                return robotConfiguration.target.transform;
            }

            return null;
        }
        #endregion


        #region Robot Complement configuration

        /// <summary>
        /// This region works on the manipulator chosen by SetCurrentManipulator, not on a
        /// parameter; with no selection, or a selection without a complement, the getters return
        /// null.
        /// </summary>
        public string GetRobotName()
        {
            XdeManipulatorComplement manipulatorComplement = null;
            if (IsPartValid<XdeManipulatorComplement>(manipulator, out manipulatorComplement))
            {
                if (manipulatorComplement.robotConfiguration != null)
                    return manipulatorComplement.robotConfiguration.name;
            }
            return null;
        }
        public Transform GetRobotConfiguration()
        {
            XdeManipulatorComplement manipulatorComplement = null;
            if (IsPartValid<XdeManipulatorComplement>(manipulator, out manipulatorComplement))
            {
                return manipulatorComplement.robotConfiguration?.transform;
            }

            return null;
        }

        /// <summary>
        /// Replaces the robot attached to the current manipulator: the old robot's gripper
        /// controller is destroyed, the new transform is stored, and a controller that matches the
        /// manipulator type is created. Passing null only detaches the old robot.
        /// </summary>
        public void SetRobotConfiguration(Transform trans)
        {
            XdeManipulatorComplement manipulatorComplement = null;
            if (!IsPartValid<XdeManipulatorComplement>(manipulator, out manipulatorComplement))
            {
                return;
            }

            if (manipulatorComplement.robotConfiguration != null)
            {
                XdeRobotConfiguration previousRobotConfiguration = null;
                if (IsPartValid<XdeRobotConfiguration>(manipulatorComplement.robotConfiguration, out previousRobotConfiguration))
                {
                    RobotManager.DestroyGripperController(previousRobotConfiguration.transform);
                }
            }

            // The new transform is stored before it is checked, so a transform without
            // XdeRobotConfiguration is still kept on the complement but gets no gripper
            // controller.
            manipulatorComplement.robotConfiguration = trans; // set new one
            if (trans != null)
            {
                XdeRobotConfiguration newRobotConfiguration = null;
                if (!IsPartValid<XdeRobotConfiguration>(trans, out newRobotConfiguration))
                {
                    return;
                }
                // VIRTUOSE_HBM gets a controller tied to the current manipulator, NONE gets none,
                // and every other type gets a simple gripper controller.
                switch (manipulatorComplement.type)
                {
                    case MANIPULATOR_TYPE.NONE:
                        break;
                    case MANIPULATOR_TYPE.VIRTUOSE_HBM:
                        RobotManager.AssociateVirtuoseGripperController(newRobotConfiguration.transform, manipulator);
                        break;
                    default:
                        RobotManager.AssociateSimpleGripperController(newRobotConfiguration.transform);
                        break;
                }
            }
        }


        /// <summary>
        /// Adds the scenario-driven target component only to velocity-based manipulators and only
        /// once; a second call finds the existing component and does nothing.
        /// </summary>
        public void CreateTargetManipulatorAccordingScenario(Transform trans)
        {
            XdeVelocityBasedManipulator manip;
            if (IsPartValid<XdeVelocityBasedManipulator>(trans, out manip))
            {
                RalmeTor.Assembly.XdeAsbManipulatorTargetAccordingScenario scenario;
                if (!IsPartValid<RalmeTor.Assembly.XdeAsbManipulatorTargetAccordingScenario>(trans, out scenario))
                {
                    scenario = trans.gameObject.AddComponent<RalmeTor.Assembly.XdeAsbManipulatorTargetAccordingScenario>();
                    scenario.manipulator = manip;
                }
            }
        }

        /// <summary>
        /// Destroy is delayed until after the current Update loop, so
        /// GetTargetManipulatorAccordingScenario can still report true within the same frame.
        /// </summary>
        public void RemoveTargetManipulatorAccordingScenario(Transform trans)
        {
            RalmeTor.Assembly.XdeAsbManipulatorTargetAccordingScenario scenario;
            if (IsPartValid<RalmeTor.Assembly.XdeAsbManipulatorTargetAccordingScenario>(trans, out scenario))
            {
                Destroy(scenario);
            }
        }

        /// <summary>
        /// Has no effect unless CreateTargetManipulatorAccordingScenario has added the component
        /// first.
        /// </summary>
        public void SetManipulatorScenario(Transform trans, RalmeTor.Assembly.XdeAsbScenario scenario)
        {
            RalmeTor.Assembly.XdeAsbManipulatorTargetAccordingScenario target;
            if (IsPartValid<RalmeTor.Assembly.XdeAsbManipulatorTargetAccordingScenario>(trans, out target))
            {
                target.Scenario = scenario;
            }
        }

        public bool GetTargetManipulatorAccordingScenario(Transform manipTransform)
        {
            // True only when the component exists on manipTransform, which must not be null.
            var scenario = manipTransform.GetComponent<RalmeTor.Assembly.XdeAsbManipulatorTargetAccordingScenario>();
            if (!scenario)
            {
                return false;
            }
            return true;
        }

        public RalmeTor.Assembly.XdeAsbScenario GetTargetManipulatorScenario(Transform manipTransform)
        {
            // Null when the scenario-target component is missing, otherwise the scenario it holds.
            var scenario = manipTransform.GetComponent<RalmeTor.Assembly.XdeAsbManipulatorTargetAccordingScenario>();
            if (!scenario)
            {
                return null;
            }
            return scenario.Scenario;
        }

        #endregion

        #region Virtuose
        public string GetVirtuoseAddress(Transform manipulator)
        {
            return "";
        }

        public void SetVirtuoseAddress(Transform manipulator, string address)
        {
        }

        public int GetVirtuoseButtonMode(Transform manipulator)
        {
            return 0;
        }

        public void SetVirtuoseButtonMode(Transform manipulator, int value)
        {
        }

        public Vector3 GetVirtuoseBaseFrame(Transform manipulator)
        {
            return new Vector3(270.0f, 0.0f, 0.0f);
        }

        public void SetVirtuoseBaseFrame(Transform manipulator, Vector3 baseFrame)
        {
        }

        public void GetVirtuoseButtons(Transform manipulator, out int attachButton, out int detachButton, out int lockButton)
        {
            attachButton = -1;
            detachButton = -1;
            lockButton = -1;
        }

        public void SetVirtuoseButtons(Transform manipulator, int attachButton, int detachButton, int lockButton = -1)
        {
        }

        /// <summary>
        /// Set the claw configuration
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="closeAngle"></param>
        /// <param name="openAngle"></param>
        /// <param name="positiveRotationButton"></param>
        /// <param name="negativeRotationButton"></param>
        /// <param name="triggerSource"></param>
        /// <param name="triggerIndex"></param>
        public void SetVirtuoseClawConfiguration(Transform trans, double closeAngle, double openAngle, int positiveRotationButton, int negativeRotationButton, int triggerSource, int triggerIndex)
        {
            XdeManipulatorComplement mcomp;
            // Copies the claw settings onto the complement first, so they are kept even when no
            // robot is attached.
            if (!IsPartValid<XdeManipulatorComplement>(trans, out mcomp))
            {
                return;
            }

            mcomp.closeAngle = (float)closeAngle;
            mcomp.openAngle = (float)openAngle;
            mcomp.positiveRotationButton = positiveRotationButton;
            mcomp.negativeRotationButton = negativeRotationButton;
            mcomp.triggerSource = triggerSource;
            mcomp.triggerIndex = triggerIndex;

            // Only with a valid XdeRobotConfiguration are the same values pushed to the robot's
            // gripper through RobotManager.
            XdeRobotConfiguration robotConfig;
            if (!IsPartValid<XdeRobotConfiguration>(mcomp.robotConfiguration, out robotConfig))
            {
                return;
            }

            RobotManager.ApplyConfiguration(robotConfig.transform, closeAngle, openAngle, positiveRotationButton, negativeRotationButton, triggerSource, triggerIndex);
        }

        /// <summary>
        /// Get the claw configuration
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="closeAngle"></param>
        /// <param name="openAngle"></param>
        /// <param name="positiveRotationButton"></param>
        /// <param name="negativeRotationButton"></param>
        /// <param name="triggerSource"></param>
        /// <param name="triggerIndex"></param>
        public bool GetVirtuoseClawConfiguration(Transform trans, out double closeAngle, out double openAngle, out int positiveRotationButton, out int negativeRotationButton, out int triggerSource, out int triggerIndex)
        {
            closeAngle = 0.0f;
            openAngle = 1.0f;
            positiveRotationButton = -1;
            negativeRotationButton = -1;
            triggerSource = 0;
            triggerIndex = 0;

            return false;
        }

        public bool GetVirtuoseGains(Transform manipulator, out double kt, out double bt, out double kr, out double br)
        {
            kt = kr = bt = br = 0.0d;
            return false;
        }

        public void SetVirtuoseGains(Transform manipulator, double kt, double bt, double kr, double br)
        {
        }

        public bool GetVirtuoseForceFactor(Transform manipulator, out double forceFactor)
        {
            forceFactor = 0.0d;
            return false;
        }

        public bool GetVirtuoseSpeedControl(Transform manipulator, out double controlFactor, out bool controlTranslationActive, out double controlRadius, out bool controlRotationActive, out double controlAngle)
        {
            controlFactor = 0.0d;
            controlTranslationActive = false;
            controlRadius = 0.0d;
            controlRotationActive = false;
            controlAngle = 0.0d;
            return false;
        }

        public void SetVirtuoseForceFactor(Transform manipulator, double forceFactor)
        {
        }

        public void SetVirtuoseSpeedControl(Transform manipulator, double controlFactor, bool controlTranslationActive, double controlRadius, bool controlRotationActive, double controlAngle)
        {
        }

        public bool OnTestVirtuoseConnection(string address)
        {
            return false;
        }
        #endregion

        #region confirguration file management
        /// <summary>
        /// Removing a label that is not present leaves the dictionary unchanged.
        /// </summary>
        public void RemoveConfigurationTemplate(string label)
        {
            if (virtuosesTemplates.ContainsKey(label))
            {
                virtuosesTemplates.Remove(label);
            }
        }

        /// <summary>
        ///  not operational anymore
        /// </summary>
        public void OverwriteConfigurationTemplate(Transform manipulator, string label)
        {
        }

        /// <summary>
        /// not operational anymore
        /// </summary>
        public void LoadVirtuoseModel(Transform manipulator, string label)
        {
        }
        #endregion

        #region Virtuose
        /// <summary>
        /// Null or empty text gives defaultValue; otherwise bool.Parse accepts 'true' or 'false' in
        /// any letter case, including the 'True' and 'False' the saver writes, and throws on
        /// anything else.
        /// </summary>
        private bool ParseBool (string value, bool defaultValue = false)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return bool.Parse(value);
            }
            return defaultValue;
        }

        /// <summary>
        /// Null or empty text gives defaultValue; other text goes through int.Parse with the
        /// current culture and throws FormatException if it is not an integer.
        /// </summary>
        private int ParseInt(string value, int defaultValue = 0)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return int.Parse(value);
            }
            return defaultValue;
        }

        /// <summary>
        /// Tries float first, then double narrowed to float, both with the invariant culture, so
        /// '0.25' gives 0.25f. Text that both reject, such as '1e-3' because exponents are not
        /// allowed, logs an error and returns defaultValue, as do null and empty text.
        /// </summary>
        private float ParseFloat(string value, float defaultValue = 0)
        {
            if (!string.IsNullOrEmpty(value))
            {
                float result;
                if (float.TryParse(value, numberStyle, cultureInfo, out result))
                {
                    return result;
                }
                double result2;
                if (double.TryParse(value, numberStyle, cultureInfo, out result2))
                {
                    return (float)result2;
                }

                Debug.LogError("Field does not have the proper format" + value);
            }

            return defaultValue;
        }

        /// <summary>
        /// Returns the template names sorted with string.Compare, which compares by the current
        /// culture rather than by ordinal character codes.
        /// </summary>
        public List<string> GetVirtuoseTemplateList()
        {
            var result = new List<string>();
            foreach(var pair in virtuosesTemplates)
            {
                result.Add(pair.Key);
            }
            result.Sort(delegate (string x, string y)
            {
                return string.Compare(x, y);
            });
            return result;
        }

        /// <summary>
        /// Merges templates from an XML file into the dictionary; a missing path or file returns
        /// without change. Each child of the root Manipulators element becomes one VirtuoseConfig
        /// keyed by its name attribute, so a repeated name keeps the last entry and existing
        /// entries with that name are overwritten.
        /// </summary>
        public void LoadVirtuoseConfigurationFile(string scenePath)
        {
            if (string.IsNullOrEmpty(scenePath) || !File.Exists(scenePath))
            {
                return;
            }

            // The dictionary is created with the manager and recreated here if missing. The
            // template list, remove and save methods all use it.
            if (virtuosesTemplates == null)
            {
                virtuosesTemplates = new Dictionary<string, VirtuoseConfig>();
            }

            // set up XmlDocument
            XmlDocument document = new XmlDocument();
            // A null XmlResolver keeps the loader from fetching external DTDs or entities
            // referenced by the file.
            document.XmlResolver = null;
            document.Load(scenePath);


            // loop for finding all manipulators
            foreach (XmlNode child in document.DocumentElement.SelectSingleNode("/Manipulators").ChildNodes)
            {
                // Children are read whatever their element name; SaveVirtuoseConfigurationFile
                // writes them as Virtuose elements.
                var desc = child.Attributes["name"]?.Value;
                var address = child["Ip"].Attributes["address"]?.Value;

                var speedControl = child["SpeedControl"];
                // The SpeedControl element must be present; missing translation and rotation read
                // as false, and missing radius and angle default to 0.1 and 30.
                bool translation = ParseBool(speedControl.Attributes["translation"]?.Value);
                float radius = ParseFloat(speedControl.Attributes["radius"]?.Value, 0.1f);
                bool rotation = ParseBool(speedControl.Attributes["rotation"]?.Value);
                float angle = ParseFloat(speedControl.Attributes["angle"]?.Value, 30.0f);

                var baseFrameNode = child["BaseFrame"];
                // BaseFrame is optional: a missing element or attribute leaves that component at
                // 0.
                float baseX = ParseFloat(baseFrameNode?.Attributes["X"]?.Value);
                float baseY = ParseFloat(baseFrameNode?.Attributes["Y"]?.Value);
                float baseZ = ParseFloat(baseFrameNode?.Attributes["Z"]?.Value);

                var buttons = child["Buttons"];
                var mode = buttons?.Attributes["mode"]?.Value;
                // Mode becomes 0 for none, 2 for advanced, written all upper or all lower case,
                // and 1 for anything else, including a missing mode or 'default'.
                int buttonMode = 1; // default
                if (mode == "NONE" || mode == "none")
                {
                    buttonMode = 0;
                }
                else if (mode == "ADVANCED" || mode == "advanced")
                {
                    buttonMode = 2;
                }
               
               
                // Missing button attributes stay -1, meaning not set, while the trigger attributes
                // default to 0.
                int lockButton = ParseInt(buttons?.Attributes["lock"]?.Value, -1);
                int clawPlus = ParseInt(buttons?.Attributes["claw_plus"]?.Value, -1);
                int clawMinus = ParseInt(buttons?.Attributes["claw_minus"]?.Value, -1);
                int attach = ParseInt(buttons?.Attributes["attach"]?.Value, -1);
                int detach = ParseInt(buttons?.Attributes["detach"]?.Value, -1);
                int triggerSource = ParseInt(buttons?.Attributes["trigger_source"]?.Value, 0);
                int triggerIndex = ParseInt(buttons?.Attributes["trigger_index"]?.Value, 0);

                var clawAngleNode = child["ClawAngle"];
                // The ClawAngle element must be present; a missing min or max reads as 0.
                float min = ParseFloat(clawAngleNode.Attributes["min"]?.Value);
                float max = ParseFloat(clawAngleNode.Attributes["max"]?.Value);

                var configuration = new VirtuoseConfig
                {
                    attachButton = attach,
                    detachButton = detach,
                    clawPlusButton = clawPlus,
                    clawMinusButton = clawMinus,
                    lockButton = lockButton,
                    triggerSource = triggerSource,
                    triggerIndex = triggerIndex,
                    clawMax = max,
                    clawMin = min,
                    address = address,
                    buttonMode = buttonMode,
                    baseFrame = new Vector3(baseX, baseY, baseZ),
                    controlTranslationActive = translation,
                    controlRadius = radius,
                    controlRotationActive = rotation,
                    controlAngle = angle,
                    description = desc
                };

                virtuosesTemplates[desc] = configuration;
            }
        }

        /// <summary>
        /// Writes every template as a Virtuose element inside a Manipulators root, in the layout
        /// LoadVirtuoseConfigurationFile reads, replacing the file's previous contents. An empty
        /// path writes nothing.
        /// </summary>
        public void SaveVirtuoseConfigurationFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            var sb = new StringBuilder();
            foreach (var key in virtuosesTemplates)
            {
                var description = key.Value;
                // SecurityElement.Escape turns characters such as & and quotes into XML entities,
                // so names and addresses stay well-formed attribute values.
                sb.Append("  <Virtuose name=\"").Append(SecurityElement.Escape(description.description)).Append("\">\n");
                sb.Append("    <Ip address=\"").Append(SecurityElement.Escape(description.address)).Append("\"/>\n");
                // Booleans are appended as True or False, which ParseBool reads back, and numbers
                // use the invariant culture so they round-trip through ParseFloat: a radius of 0.1
                // is written as '0.1'.
                sb.Append("    <SpeedControl")
                    .Append(" translation=\"").Append(description.controlTranslationActive).Append("\"")
                    .Append(" radius=\"").Append(description.controlRadius.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append("\"")
                    .Append(" rotation=\"").Append(description.controlRotationActive).Append("\"")
                    .Append(" angle=\"").Append(description.controlAngle.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append("\"")
                    .Append("/>\n");

                sb.Append("    <BaseFrame")
                    .Append(" X=\"").Append(description.baseFrame.x.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append("\"")
                    .Append(" Y=\"").Append(description.baseFrame.y.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append("\"")
                    .Append(" Z=\"").Append(description.baseFrame.z.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append("\"")
                    .Append("/>\n");

                sb.Append("    <Buttons")
                    .Append(" mode=");
                // Modes 0, 1 and 2 are written as none, default and advanced, which the loader
                // maps back to the same numbers.
                if (description.buttonMode == 0)
                    sb.Append("\"none\"");
                else if (description.buttonMode == 1)
                    sb.Append("\"default\"");
                else if (description.buttonMode == 2)
                    sb.Append("\"advanced\"");

                // Buttons at -1 are left out, and the loader restores -1 for missing button
                // attributes, so a button that is not set stays unset after a save and reload.
                if (description.lockButton != -1)
                {
                    sb.Append(" lock=\"").Append(description.lockButton.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append("\"");
                }
                if (description.clawPlusButton != -1)
                {
                    sb.Append(" claw_plus=\"").Append(description.clawPlusButton.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append("\"");
                }
                if (description.clawMinusButton != -1)
                {
                    sb.Append(" claw_minus=\"").Append(description.clawMinusButton.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append("\"");
                }
                if (description.attachButton != -1)
                {
                    sb.Append(" attach=\"").Append(description.attachButton.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append("\"");
                }
                if (description.detachButton != -1) 
                {
                    sb.Append(" detach=\"").Append(description.detachButton.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append("\"");
                }
                if (description.triggerSource != -1)
                {
                    sb.Append(" trigger_source=\"").Append(description.triggerSource.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append("\"");
                }
                if (description.triggerIndex != -1)
                {
                    sb.Append(" trigger_index=\"").Append(description.triggerIndex.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append("\"");
                }
                sb.Append("/>\n");

                sb.Append("    <ClawAngle")
                    .Append(" min=\"").Append(description.clawMin.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append("\"")
                    .Append(" max=\"").Append(description.clawMax.ToString(CultureInfo.InvariantCulture.NumberFormat)).Append("\"")
                    .Append("/>\n");
                sb.Append("  </Virtuose>\n");
            }
            // The buffered elements go between the opening and closing root tags; the file is
            // overwritten rather than appended to, and the using block closes the writer even if
            // writing throws.
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                writer.WriteLine("<Manipulators>");
                writer.Write(sb);
                writer.WriteLine("</Manipulators>");
            }
        }
        #endregion

        #region SteamVR
        /// <summary>
        /// Set the linear gain.
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="value"></param>
        public void SetSteamVrLinearScale(Transform trans, float value)
        {
            // The SteamVR setters ignore transforms without XdeSteamVrVelocityManipulator; the
            // scale getters then return 1.0 and the axis getters -1.
            if (!IsPartValid<XdeSteamVrVelocityManipulator>(trans, out XdeSteamVrVelocityManipulator support))
            {
                return;
            }
            support.linearScale = value;
        }

        /// <summary>
        /// Set the angular gain.
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="value"></param>
        public void SetSteamVrAngularScale(Transform trans, float value)
        {
            if (!IsPartValid<XdeSteamVrVelocityManipulator>(trans, out XdeSteamVrVelocityManipulator support))
            {
                return;
            }
            support.angularScale = value;
        }

        /// <summary>
        /// Get the linear gain.
        /// </summary>
        /// <param name="trans"></param>
        /// <returns></returns>
        public float GetSteamVrLinearScale(Transform trans)
        {
            if (!IsPartValid<XdeSteamVrVelocityManipulator>(trans, out XdeSteamVrVelocityManipulator support))
            {
                return 1.0f;
            }
            return support.linearScale;
        }

        /// <summary>
        /// Get the angular gain.
        /// </summary>
        /// <param name="trans"></param>
        /// <returns></returns>
        public float GetSteamVrAngularScale(Transform trans)
        {
            if (!IsPartValid<XdeSteamVrVelocityManipulator>(trans, out XdeSteamVrVelocityManipulator support))
            {
                return 1.0f;
            }
            return support.angularScale;
        }

        /// <summary>
        /// Control Left Axis X
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="value"></param>
        public void SetSteamVrControllerLeftAxisX(Transform trans, float value)
        {
            if (!IsPartValid<XdeSteamVrVelocityManipulator>(trans, out XdeSteamVrVelocityManipulator support))
            {
                return;
            }
            // VelocityDoFs slots are fixed: 0 is left X, 1 left Y, 2 right X and 3 right Y. The
            // float is converted to the VelocityDoF enum by truncating toward zero, so 2.0 and 2.7
            // both select value 2.
            support.VelocityDoFs[0] = (XdeSteamVrVelocityManipulator.VelocityDoF)value;
        }

        /// <summary>
        /// Get Left Axis X
        /// </summary>
        /// <param name="trans"></param>
        public int GetSteamVrControllerLeftAxisX(Transform trans)
        {
            if (!IsPartValid<XdeSteamVrVelocityManipulator>(trans, out XdeSteamVrVelocityManipulator support))
            {
                return -1;
            }
            // Returns the slot's enum value as its integer, which the setter accepts back
            // unchanged for whole numbers.
            return (int)support.VelocityDoFs[0];
        }

        /// <summary>
        /// Control Left Axis Y
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="value"></param>
        public void SetSteamVrControllerLeftAxisY(Transform trans, float value)
        {
            if (!IsPartValid<XdeSteamVrVelocityManipulator>(trans, out XdeSteamVrVelocityManipulator support))
            {
                return;
            }
            // Slot 1 holds the mapping for the left controller's Y axis.
            support.VelocityDoFs[1] = (XdeSteamVrVelocityManipulator.VelocityDoF)value;
        }

        /// <summary>
        /// Get Left Axis Y
        /// </summary>
        /// <param name="trans"></param>
        public int GetSteamVrControllerLeftAxisY(Transform trans)
        {
            if (!IsPartValid<XdeSteamVrVelocityManipulator>(trans, out XdeSteamVrVelocityManipulator support))
            {
                return -1;
            }
            return (int)support.VelocityDoFs[1];
        }

        /// <summary>
        /// Control Right Axis X
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="value"></param>
        public void SetSteamVrControllerRightAxisX(Transform trans, float value)
        {
            if (!IsPartValid<XdeSteamVrVelocityManipulator>(trans, out XdeSteamVrVelocityManipulator support))
            {
                return;
            }
            // Slot 2 holds the mapping for the right controller's X axis.
            support.VelocityDoFs[2] = (XdeSteamVrVelocityManipulator.VelocityDoF)value;
        }

        /// <summary>
        /// Get Right Axis X
        /// </summary>
        /// <param name="trans"></param>
        public int GetSteamVrControllerRightAxisX(Transform trans)
        {
            if (!IsPartValid<XdeSteamVrVelocityManipulator>(trans, out XdeSteamVrVelocityManipulator support))
            {
                return -1;
            }
            return (int)support.VelocityDoFs[2];
        }

        /// <summary>
        /// ControlRight Axis Y
        /// </summary>
        /// <param name="trans"></param>
        /// <param name="value"></param>
        public void SetSteamVrControllerRightAxisY(Transform trans, float value)
        {
            if (!IsPartValid<XdeSteamVrVelocityManipulator>(trans, out XdeSteamVrVelocityManipulator support))
            {
                return;
            }
            // Slot 3 holds the mapping for the right controller's Y axis.
            support.VelocityDoFs[3] = (XdeSteamVrVelocityManipulator.VelocityDoF)value;
        }

        /// <summary>
        /// Get Right Axis Y
        /// </summary>
        /// <param name="trans"></param>
        public int GetSteamVrControllerRightAxisY(Transform trans)
        {
            if (!IsPartValid<XdeSteamVrVelocityManipulator>(trans, out XdeSteamVrVelocityManipulator support))
            {
                return -1;
            }
            return (int)support.VelocityDoFs[3];
        }
        #endregion
    }
}
