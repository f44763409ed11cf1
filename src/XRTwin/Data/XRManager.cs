/*
 * Creates one manager per entity type and stores each instance in two dictionaries keyed by
 * EntityType, one typed for public use and one for internal use. It classifies Unity objects by
 * their components to choose a manager and a list of features. Callers attach shared event
 * handlers and a clipboard to every manager in one call, and can push one asset path to all of
 * them. Each manager's reparent event comes back here, so models under a rigidbody get the
 * physicalized icon, recomputed down the hierarchy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Interact;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using xde.unity;
using cysario.unity;
using RalmeTor.Assembly;
using RalmeTor.Core;
using RalmeTor.Studio;
using XRTwin.Data.Video;
using Object = UnityEngine.Object;

namespace XRTwin.Data
{
    /// <summary>
    /// Enumeration yields the public managers in dictionary order.
    /// </summary>
    public class XRManager : IEnumerable<IEntityManager>
    {
        /// <summary>
        /// Given to model entities under a rigidbody. It is compared with Entity.Icon to detect
        /// when the icon must be reverted.
        /// </summary>
        private const string PHYSICALIZED_MODEL_ICON = "PhysicalizedModel";

        /// <summary>
        /// List of <see cref="IEntityManager"/>.
        /// </summary>
        public Dictionary<EntityType, IEntityManager> Managers => m_managers;
        /// <summary>
        /// Holds the same instances as Managers, typed for the internal interface.
        /// </summary>
        internal Dictionary<EntityType, IEntityManagerInternal> InternalManagers => m_internalManagers;

        #region Managers

        /// <summary>
        /// Typed shortcuts to dictionary entries, set once by CreateManagers.
        /// </summary>
        public NodeManager Nodes { get; private set; }
        public ImageEntityManager Images { get; private set; }
        public TargetEntityManager Targets { get; private set; }
        public ModelManager Models { get; private set; }
        public PlayerEntityManager Players { get; private set; }
        public PointCloudEntityManager PointClouds { get; private set; }
        public RigidBodyEntityManager RigidBodies { get; private set; }
        public RobotEntityManager Robots { get; private set; }
        public AudioEntityManager Audios { get; private set; }
        public VideoEntityManager Videos { get; private set; }
        public VirtualCameraEntityManager VirtualCameras { get; private set; }
        public EnvironmentEntityManager Environments { get; private set; }
        public ScenarioEntityManager Scenario { get; private set; }
        public GroupEntityManager Groups { get; private set; }
        public DrawingManager Drawings { get; private set; }

        #endregion

        /// <summary>
        /// List of <see cref="IEntityManager"/>.
        /// </summary>
        private readonly Dictionary<EntityType, IEntityManager> m_managers;
        private readonly Dictionary<EntityType, IEntityManagerInternal> m_internalManagers;

        /// <summary>
        /// Constructs a new <see cref="XRManager"/> object.
        /// </summary>
        public XRManager(XRModelConfiguration p_xrModelConfiguration)
        {
            // Both dictionaries must exist before CreateManagers fills them.
            m_managers = new Dictionary<EntityType, IEntityManager>();
            m_internalManagers = new Dictionary<EntityType, IEntityManagerInternal>();

            CreateManagers(p_xrModelConfiguration);
        }

        /// <summary>
        /// Registers <see cref="EntityCreationHandler"/>, <see cref="EntityDeletionHandler"/> and <see cref="EntityUpdateHandler"/> to
        /// all <see cref="IEntityManager"/> objects.
        /// </summary>
        /// <param name="p_creation"><see cref="EntityCreationHandler"/> object.</param>
        /// <param name="p_deletion"><see cref="EntityDeletionHandler"/> object.</param>
        /// <param name="p_update"><see cref="EntityUpdateHandler"/> object.</param>
        public void RegisterHandlers(EntityCreationHandler p_creation, EntityDeletionHandler p_deletion, EntityUpdateHandler p_update,
            EntityTypeChangedHandler p_entityType, EntityUpdateDataHandler p_entityData, EntityNameChangedHandler p_nameChanged,
            EntityVisibilityChangedHandler p_visibilityChanged, FeatureUpdatedHandler p_featuresUpdated, EntityGameObjectUpdateHandler p_gameObjectUpdate,
            XRClipboard p_clipboard)
        {
            // Handlers are added to every manager. Registering the same delegates twice makes each
            // event call them twice, so pair each call with UnregisterHandlers.
            foreach (IEntityManager l_manager in m_managers.Values)
            {
                l_manager.EntitiesCreated += p_creation;
                l_manager.EntitiesRemoved += p_deletion;
                l_manager.EntitiesUpdated += p_update;
                l_manager.EntitiesTypeChanged += p_entityType;
                l_manager.EntitiesDataUpdated += p_entityData;
                l_manager.EntitiesNameChanged += p_nameChanged;
                l_manager.EntitiesVisibilityChanged += p_visibilityChanged;
                l_manager.FeaturesUpdated += p_featuresUpdated;
                l_manager.EntitiesGameObjectUpdated += p_gameObjectUpdate;
                // All managers share one clipboard instance.
                l_manager.Clipboard = p_clipboard;
            }
        }

        /// <summary>
        /// Unregisters <see cref="EntityCreationHandler"/>, <see cref="EntityDeletionHandler"/> and <see cref="EntityUpdateHandler"/> to
        /// all <see cref="IEntityManager"/> objects.
        /// </summary>
        /// <param name="p_creation"><see cref="EntityCreationHandler"/> object.</param>
        /// <param name="p_deletion"><see cref="EntityDeletionHandler"/> object.</param>
        /// <param name="p_update"><see cref="EntityUpdateHandler"/> object.</param>
        public void UnregisterHandlers(EntityCreationHandler p_creation, EntityDeletionHandler p_deletion,
            EntityUpdateHandler p_update, EntityTypeChangedHandler p_entityType, EntityUpdateDataHandler p_entityData,
            EntityNameChangedHandler p_nameChanged, EntityVisibilityChangedHandler p_visibilityChanged,
            FeatureUpdatedHandler p_featuresUpdated, EntityGameObjectUpdateHandler p_gameObjectUpdate)
        {
            // Removes the same delegates and clears the clipboard. Removing a delegate that was
            // never added leaves an event unchanged.
            foreach (IEntityManager l_manager in m_managers.Values)
            {
                l_manager.EntitiesCreated -= p_creation;
                l_manager.EntitiesRemoved -= p_deletion;
                l_manager.EntitiesUpdated -= p_update;
                l_manager.EntitiesTypeChanged -= p_entityType;
                l_manager.EntitiesDataUpdated -= p_entityData;
                l_manager.EntitiesNameChanged -= p_nameChanged;
                l_manager.EntitiesVisibilityChanged -= p_visibilityChanged;
                l_manager.FeaturesUpdated -= p_featuresUpdated;
                l_manager.EntitiesGameObjectUpdated -= p_gameObjectUpdate;
                l_manager.Clipboard = null;
            }
        }

        /// <summary>
        /// Identifies the game object manager from contained components.
        /// </summary>
        public IEntityManager IdentifyManager(Transform p_gameObject)
        {
            // Players
            if (p_gameObject.GetComponent<PlayerInfo>())
            {
                // Checks run in a fixed order and the first match wins. PlayerInfo outranks every
                // other component.
                return Players;
            }

            // Targets
            if (p_gameObject.GetComponent<XdeAsbKeypoint>() || p_gameObject.GetComponent<XdeAsbKeypoint>())
            {
                return Targets;
            }

            // Rigidbodies
            if (p_gameObject.GetComponent<XdeRigidBody>())
            {
                // Example: an object with both XdeRigidBody and MeshRenderer goes to RigidBodies,
                // not Models.
                return RigidBodies;
            }

            // Point Clouds
            if (p_gameObject.GetComponent<OctopclTreeServer>() || p_gameObject.GetComponent<OctopclTree>())
            {
                return PointClouds;
            }

            // Models
            if (p_gameObject.GetComponent<MeshRenderer>())
            {
                // Any remaining object with a MeshRenderer counts as a model, even if it also has
                // an AudioSource or VideoPlayer.
                return Models;
            }

            // Audios
            if (p_gameObject.GetComponent<AudioSource>())
            {
                return Audios;
            }

            // Videos
            if (p_gameObject.GetComponent<VideoPlayer>())
            {
                return Videos;
            }

            //Images
            if (p_gameObject.GetComponent<RawImage>())
            {
                return Images;
            }

            // Checked after the media components, so a scenario object that has one of them is
            // classed as media. Robots, VirtualCameras, Environments, Groups and Drawings are
            // never returned here, and anything unmatched falls to Nodes.
            if (p_gameObject.GetComponent<XdeAsbScenario>())
            {
                return Scenario;
            }

            // In case of an unknown type, return a node.
            return Nodes;
        }

        /// <summary>
        /// Collects at most one subscriber feature, one publisher feature and PART_SOURCE, in that
        /// order. An object with none of them yields an empty list.
        /// </summary>
        public static List<Feature> IdentifyWebserviceFeatures(Transform p_gameObject)
        {
            List<Feature> l_webserviceFeatures = new List<Feature>();

            // Check for subscriber type for the entity
            WebserviceController.NetworkSubscriber l_subType = WebserviceController.GetSubscriberType(p_gameObject.transform);
            if (l_subType != WebserviceController.NetworkSubscriber.NONE)
            {
                // Add Associated Interface Feature for subscriber for the detected type
                l_webserviceFeatures.Add(WebserviceController.GetSubAssociatedFeature(l_subType));
            }

            // Check for publisher type for the entity
            WebserviceController.NetworkPublisher l_pubType = WebserviceController.GetPublisherType(p_gameObject.transform);
            if (l_pubType != WebserviceController.NetworkPublisher.NONE)
            {
                // Add Associated Interface Feature for publisher for the detected type
                l_webserviceFeatures.Add(WebserviceController.GetPubAssociatedFeature(l_pubType));
            }

            // Part Source component
            if (p_gameObject.GetComponent<XdeWSTargetDuplicate>())
            {
                // Added whenever XdeWSTargetDuplicate is present, regardless of the subscriber and
                // publisher types above.
                l_webserviceFeatures.Add(Feature.PART_SOURCE);
            }

            return l_webserviceFeatures;
        }

        /// <summary>
        /// Identifies the game object <see cref="Feature"/>s from contained components.
        /// </summary>
        /// <param name="p_gameObject">The game object to evaluate.</param>
        /// <returns>Found <see cref="Feature"/>s.</returns>
        public List<Feature> IdentifyFeatures(Transform p_gameObject)
        {
            // Feature list
            List<Feature> l_resultFeatures = new List<Feature>();

            // Logic :
            // |--> If user --> return (clear)
            // |--> If target --> return (clear)
            // |--> If physics --> return (has the possibility to be a model too)
            //        |--> if actuator
            //        |--> if appearance (model)
            // |--> If other object with mesh renderer --> appearance

            if (p_gameObject.GetComponent<PlayerInfo>()) // Player
            {
                // Only the first matching branch applies. A player object gets USER and no mesh
                // features even if it has a MeshRenderer.
                l_resultFeatures.Add(Feature.USER);
            }
            else if (p_gameObject.GetComponent<XdeAsbKeypoint>()) // Target
            {
                l_resultFeatures.Add(Feature.TARGET);
            }
            else if (p_gameObject.GetComponent<XdeRigidBody>()) // Physics, Actuator, Appearance (If 3D model it sure has)
            {
                // Example: a rigidbody with a joint controller and a mesh yields PHYSICS,
                // ACTUATOR, APPEARANCE and SHAPE.
                l_resultFeatures.Add(Feature.PHYSICS);

                if (p_gameObject.GetComponent<XdeUnitJointPDController>())
                {
                    l_resultFeatures.Add(Feature.ACTUATOR);
                }

                if (p_gameObject.GetComponent<MeshRenderer>())
                {
                    l_resultFeatures.Add(Feature.APPEARANCE);
                    l_resultFeatures.Add(Feature.SHAPE);
                }
            }
            else if (p_gameObject.GetComponent<MeshRenderer>()) // Default appearance (could be 3D model in this scenario but a general entity too)
            {
                l_resultFeatures.Add(Feature.APPEARANCE);
                l_resultFeatures.Add(Feature.SHAPE);
            }
            else if (p_gameObject.GetComponent<OctopclTreeServer>() || p_gameObject.GetComponent<OctopclTree>()) // Point Cloud
            {
                // Reached only when no earlier branch matched, so a point cloud that also has a
                // MeshRenderer is reported as APPEARANCE and SHAPE instead.
                l_resultFeatures.Add(Feature.POINTCLOUD);
            }
            else if (p_gameObject.GetComponent<AudioSource>() || p_gameObject.GetComponent<VideoPlayer>() || p_gameObject.GetComponent<AsbAudio>()) // Media
            {
                // Audio, video and AsbAudio objects all map to the single MEDIA feature.
                l_resultFeatures.Add(Feature.MEDIA);
            }
            else if (p_gameObject.GetComponent<XdeAsbScenario>())
            {
                l_resultFeatures.Add(Feature.SCENARIO);
            }

            // Webservice features
            l_resultFeatures.AddRange(IdentifyWebserviceFeatures(p_gameObject));

            // The list is empty when nothing matched. Webservice features, added for every object,
            // come last.
            return l_resultFeatures;
        }

        public IEnumerator<IEntityManager> GetEnumerator()
        {
            return m_managers.Values.GetEnumerator();
        }

        /// <summary>
        /// The non-generic form delegates to the typed enumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Every manager receives the same path.
        /// </summary>
        public void SetAssetPath(string p_path)
        {
            foreach (IEntityManager l_manager in this)
            {
                l_manager.AssetPath = p_path;
            }
        }

        /// <summary>
        /// Gives a model entity the physicalized icon when a rigidbody lies above it, and otherwise
        /// restores its manager's icon. It recurses into children when asked, or when this entity's
        /// icon switched into or out of that state. Example: a MODEL moved under a rigidbody gets
        /// the icon, and its children are checked with the flag still true. After it is moved back
        /// out, the stale icon triggers a reset and another pass over the children.
        /// </summary>
        public void CheckEntityPhysicalizedIcon(Entity p_entity, bool p_rigidbodyInParent, bool p_deepCheck = false)
        {
            // A true flag from the caller is taken as given and the parent walk is skipped. Only
            // false is rechecked.
            if (!p_rigidbodyInParent && p_entity.HasRigidbodyInParents())
            {
                p_rigidbodyInParent = true;
            }

            // EntityType is tested as a bit field, so any type that includes the MODEL bit
            // qualifies.
            bool l_setModelIcon = p_rigidbodyInParent && (p_entity.EntityType & EntityType.MODEL) != 0;
            // Evaluated before the icon is overwritten, so it still sees the old physicalized
            // icon.
            bool l_resetIcon = p_entity.Icon == PHYSICALIZED_MODEL_ICON && !l_setModelIcon;

            if (l_setModelIcon)
            {
                p_entity.Icon = PHYSICALIZED_MODEL_ICON;
            }
            else if (p_entity.Manager != null)
            {
                // When the icon is not set to physicalized and the entity has no manager, its icon
                // is left as it is.
                p_entity.Icon = p_entity.Manager.IconName;
            }

            // With no icon change and no deep check, recursion stops at this entity.
            if (p_deepCheck || l_setModelIcon || l_resetIcon)
            {
                foreach (Entity l_childEntity in p_entity.Children)
                {
                    CheckEntityPhysicalizedIcon(l_childEntity, p_rigidbodyInParent, p_deepCheck);
                }
            }
        }

        /// <summary>
        /// The flag is recomputed for the new hierarchy and a deep check is forced, because every
        /// descendant's rigidbody context may have changed.
        /// </summary>
        private void OnEntityReparented(Entity p_entity, Entity p_oldParent, Entity p_newParent)
        {
            // Rigidbody context is changed according to its hierarchy
            CheckEntityPhysicalizedIcon(p_entity, p_entity.HasRigidbodyInParents(), true);
        }

        /// <summary>
        /// Builds T through a constructor taking the icon name and the configuration, which must
        /// exist or Activator throws. The same instance goes into both dictionaries, and
        /// Dictionary.Add throws on a repeated EntityType, so each type maps to one manager.
        /// </summary>
        private T CreateManager<T>(EntityType p_entityType, string p_iconName, XRModelConfiguration p_xrModelConfiguration) where T : class, IEntityManagerInternal
        {
            T l_instance = Activator.CreateInstance(typeof(T), p_iconName, p_xrModelConfiguration) as T;
            m_managers.Add(p_entityType, l_instance);
            m_internalManagers.Add(p_entityType, l_instance);

            // Self subscription.
            l_instance.EntityReParented += OnEntityReparented;

            return l_instance;
        }

        /// <summary>
        /// Creates fifteen managers, and each string argument is that manager's icon name. The
        /// target manager is registered under KEYPOINT.
        /// </summary>
        private void CreateManagers(XRModelConfiguration p_xrModelConfiguration)
        {
            Nodes = CreateManager<NodeManager>(EntityType.NODE, "Node", p_xrModelConfiguration);
            Images = CreateManager<ImageEntityManager>(EntityType.IMAGE, "Image", p_xrModelConfiguration);
            Targets = CreateManager<TargetEntityManager>(EntityType.KEYPOINT, "Target", p_xrModelConfiguration);
            Models = CreateManager<ModelManager>(EntityType.MODEL, "Model3D", p_xrModelConfiguration);
            Players = CreateManager<PlayerEntityManager>(EntityType.PLAYER, "User", p_xrModelConfiguration);
            PointClouds = CreateManager<PointCloudEntityManager>(EntityType.POINTCLOUD, "PointCloud", p_xrModelConfiguration);
            RigidBodies = CreateManager<RigidBodyEntityManager>(EntityType.RIGIDBODY, "Physics", p_xrModelConfiguration);
            Robots = CreateManager<RobotEntityManager>(EntityType.ROBOT, "Robot", p_xrModelConfiguration);
            Audios = CreateManager<AudioEntityManager>(EntityType.SOUND, "Audio", p_xrModelConfiguration);
            Videos = CreateManager<VideoEntityManager>(EntityType.VIDEO, "Video", p_xrModelConfiguration);
            VirtualCameras = CreateManager<VirtualCameraEntityManager>(EntityType.VIRTUAL_CAMERA, "Camera", p_xrModelConfiguration);
            Environments = CreateManager<EnvironmentEntityManager>(EntityType.ENVIRONMENT, "Environment", p_xrModelConfiguration);
            Scenario = CreateManager<ScenarioEntityManager>(EntityType.SCENARIO, "Scenario", p_xrModelConfiguration);
            Groups = CreateManager<GroupEntityManager>(EntityType.GROUP, "CombineMesh", p_xrModelConfiguration);
            Drawings = CreateManager<DrawingManager>(EntityType.DRAWING, "Drawing", p_xrModelConfiguration);

            // For clipboard
            Models.NodeManager = Nodes;
            // Only Models and Drawings receive the node manager.
            Drawings.NodeManager = Nodes;
        }
    }
}
