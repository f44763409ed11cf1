using System;
using System.Collections.Generic;
using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// Behaviour stores the data associated with a feature.
    /// API user should create child classes of Behaviour when a new feature is made.
    /// </summary>
    public abstract class Behaviour
    {
        /// <summary>
        /// Dictionary of all the behaviour.
        /// </summary>
        private static Dictionary<Tuple<Feature, EntityType>, Behaviour> s_behaviours;
        /// <summary>
        /// The feature is fixed at construction and copied by the copy constructor.
        /// </summary>
        private Feature m_feature;

        /// <summary>
        /// Feature of the Behaviour.
        /// </summary>
        public Feature Feature { get { return m_feature; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="p_feature">Feature associated with the behaviour.</param>
        public Behaviour(Feature p_feature)
        {
            m_feature = p_feature;
        }

        /// <summary>
        /// Copy Constructor.
        /// </summary>
        /// <param name="p_behaviour">Behaviour to copy.</param>
        public Behaviour(Behaviour p_behaviour)
        {
            m_feature = p_behaviour.m_feature;
        }

        /// <summary>
        /// Clone is used to copy the behaviour without sharing references.
        /// API users need to create the appropriate new() for all their behaviours.
        /// </summary>
        /// <returns></returns>
        public abstract Behaviour Clone();

        /// <summary>
        /// Initializes the dictionnary.
        /// </summary>
        public static void InitializeBehaviours()
        {

            // This replaces any earlier registry. It must run before CreateBehaviour, GetType or
            // GetBehaviour are used, since those read s_behaviours.
            s_behaviours = new Dictionary<Tuple<Feature, EntityType>, Behaviour>()
            {
                { new Tuple<Feature, EntityType>(Data.Feature.IDENTITY, EntityType.ALL), new IdentityBehaviour(Data.Feature.IDENTITY) },
                { new Tuple<Feature, EntityType>(Data.Feature.TRANSFORM, EntityType.ALL), new TransformBehaviour(Data.Feature.TRANSFORM) },
                { new Tuple<Feature, EntityType>(Data.Feature.STATISTICS, EntityType.ALL), new StatisticsBehaviour(Data.Feature.STATISTICS) },
                { new Tuple<Feature, EntityType>(Data.Feature.APPEARANCE, EntityType.MODEL | EntityType.RIGIDBODY | EntityType.GROUP | EntityType.DRAWING),  new MeshAppearanceBehaviour(Data.Feature.APPEARANCE) },
                { new Tuple<Feature, EntityType>(Data.Feature.APPEARANCE, EntityType.POINTCLOUD), new PCAppearanceBehaviour(Data.Feature.APPEARANCE) },
                { new Tuple<Feature, EntityType>(Data.Feature.CAMERA, EntityType.VIRTUAL_CAMERA), new CameraBehaviour(Data.Feature.CAMERA) },
                { new Tuple<Feature, EntityType>(Data.Feature.PHYSICS, EntityType.RIGIDBODY), new RigidbodyBehaviour(Data.Feature.PHYSICS) },
                { new Tuple<Feature, EntityType>(Data.Feature.SHAPE, EntityType.MODEL | EntityType.RIGIDBODY | EntityType.GROUP), new ShapeBehaviour(Data.Feature.SHAPE) },
                { new Tuple<Feature, EntityType>(Data.Feature.USER, EntityType.PLAYER), new UserBehaviour(Data.Feature.USER) },
                { new Tuple<Feature, EntityType>(Data.Feature.COMBINED, EntityType.MODEL | EntityType.RIGIDBODY | EntityType.GROUP), new CombinedBehaviour(Data.Feature.COMBINED) },
                { new Tuple<Feature, EntityType>(Data.Feature.MEDIA, EntityType.IMAGE | EntityType.SOUND | EntityType.VIDEO), new MediaBehaviour(Data.Feature.MEDIA) },
                { new Tuple<Feature, EntityType>(Data.Feature.ENVIRONMENT, EntityType.ENVIRONMENT), new EnvironmentBehaviour(Data.Feature.ENVIRONMENT) },
                { new Tuple<Feature, EntityType>(Data.Feature.POINTCLOUD, EntityType.POINTCLOUD), new PointCloudBehaviour(Data.Feature.POINTCLOUD) },
                { new Tuple<Feature, EntityType>(Data.Feature.ACTUATOR, EntityType.RIGIDBODY), new ActuatorBehaviour(Data.Feature.ACTUATOR) },
                { new Tuple<Feature, EntityType>(Data.Feature.CAD_PROPERTIES, EntityType.NODE | EntityType.MODEL | EntityType.RIGIDBODY), new CadPropertiesBehaviour(Data.Feature.CAD_PROPERTIES) },
                { new Tuple<Feature, EntityType>(Data.Feature.WS_CONTROLLER, EntityType.RIGIDBODY), new WSControllerBehaviour(Data.Feature.WS_CONTROLLER) },
                { new Tuple<Feature, EntityType>(Data.Feature.WS_GRIPPER, EntityType.RIGIDBODY), new WSGripperBehaviour(Data.Feature.WS_GRIPPER) },
                { new Tuple<Feature, EntityType>(Data.Feature.WS_SENSOR, EntityType.NODE|EntityType.RIGIDBODY), new WSSensorBehaviour(Data.Feature.WS_SENSOR) },
                { new Tuple<Feature, EntityType>(Data.Feature.WS_CONVEYOR, EntityType.RIGIDBODY), new WSEmptyBehaviour(Data.Feature.WS_CONVEYOR) },
                { new Tuple<Feature, EntityType>(Data.Feature.WS_SETCOLOR, EntityType.MODEL|EntityType.RIGIDBODY), new WSSetColorBehaviour(Data.Feature.WS_SETCOLOR) },
                { new Tuple<Feature, EntityType>(Data.Feature.WS_ASSEMBLY, EntityType.RIGIDBODY), new WSEmptyBehaviour(Data.Feature.WS_ASSEMBLY) },
                { new Tuple<Feature, EntityType>(Data.Feature.WS_TRIGGER, EntityType.RIGIDBODY), new WSTriggerBehaviour(Data.Feature.WS_TRIGGER) },
                { new Tuple<Feature, EntityType>(Data.Feature.WS_SETPOSITION, EntityType.RIGIDBODY), new WSEmptyBehaviour(Data.Feature.WS_SETPOSITION) },
                { new Tuple<Feature, EntityType>(Data.Feature.WS_COLLIDER, EntityType.RIGIDBODY), new WSEmptyBehaviour(Data.Feature.WS_COLLIDER) },
            };
        }

        /// <summary>
        /// CreateBehaviour is the default method to create a new instance of a necessary behaviour.
        /// </summary>
        /// <param name="p_feature">Feature to create.</param>
        /// <param name="p_entityType">Type of the Entity associated with.</param>
        /// <returns>The instance of the behaviour</returns>
        public static Behaviour CreateBehaviour(Feature p_feature, EntityType p_entityType)
        {
            // Lookup returns a prototype that is shared by everyone. Cloning it keeps callers from
            // changing the registered template.
            var behaviour = GetBehaviour(p_feature, p_entityType);
            if (behaviour != null)
                return behaviour.Clone();
            else
                Debug.LogWarning("There is no behaviour associated with the feature " + p_feature + " associated with entityType " + p_entityType);

            // Callers must handle null when no prototype matches the feature and entity type.
            return null;
        }

        /// <summary>
        /// Returns the type of a behaviour.
        /// </summary>
        /// <param name="p_feature">Feature associated with behaviour.</param>
        /// <param name="p_entityType">EntityType associated with behaviour.</param>
        /// <returns>The Type of the behaviour</returns>
        public static Type GetType(Feature p_feature, EntityType p_entityType)
        {
            // This throws when nothing matches, unlike CreateBehaviour, which returns null.
            return GetBehaviour(p_feature, p_entityType).GetType();
        }

        /// <summary>
        /// GetBehaviour returns the content of a behaviour from the Dictionary s_behaviours.
        /// </summary>
        /// <param name="p_feature">Feature to create.</param>
        /// <param name="p_entityType">Type of the Entity.</param>
        /// <returns>The behaviour wanted</returns>
        private static Behaviour GetBehaviour(Feature p_feature, EntityType p_entityType)
        {
            // This is a linear scan, so the first matching entry in enumeration order wins. The
            // dictionary's exact-key lookup cannot be used, because keys are type masks.
            foreach (var kvp in s_behaviours)
            {
                // A match needs every bit of p_entityType inside the registered mask. For example,
                // RIGIDBODY matches the key MODEL|RIGIDBODY|GROUP for APPEARANCE, and a zero type
                // matches any mask of that feature.
                if (kvp.Key.Item1 == p_feature && (kvp.Key.Item2 & p_entityType) == p_entityType)
                    return kvp.Value;
            }
            return null;
        }

        /// <summary>
        /// Virtual method for initializing a behaviour's members when needed.
        /// </summary>
        /// <param name="p_entity">SceneEntity used to initialize.</param>
        public virtual void Init(SceneEntity p_entity)
        {
        }

        /// <summary>
        /// Copies one behaviour into another.
        /// </summary>
        /// <param name="p_behaviour"></param>
        public virtual void Copy(Behaviour p_behaviour)
        {
        }
    }
}
