/*
 * Edits the physics and joint settings of one scene entity's part and keeps two copies of them in
 * step: the live values held by RigidBodyManager and KinematicsManager for the entity's transform,
 * and the RigidbodyBehaviour data stored on the entity. Most getters read the live values. Most
 * setters write the live value first, mirror it into the behaviour, then tell the
 * RigidBodyEntityManager that this entity's data changed. SyncWithData runs the other way,
 * replaying the stored behaviour fields through those same setters. CopyMetadataValues first
 * overwrites the behaviour from another one and then replays it. Setting PartType also raises a
 * joint type change.
 */
using System;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Studio;
using SIMULATION_STATE = RalmeTor.Core.SIMULATION_STATE;

namespace XRTwin.Data
{
    /// <summary>
    /// Apart from the weld flag cached in m_welded, this class keeps no physics values of its own;
    /// its getters ask the managers each time.
    /// </summary>
    public class RigidBodyHandler
    {
        #region Attributes
        /// <summary>
        /// Supplies the transform that every manager call and component lookup here is keyed on.
        /// </summary>
        private readonly ITransformHandler m_transformHandler;

        private readonly RigidBodyEntityManager m_rigidBodyEntityManager;

        /// <summary>
        /// Passed with every data update notification, and searched for its PHYSICS behaviour in
        /// the constructor.
        /// </summary>
        private readonly SceneEntity m_currentEntity;

        /// <summary>
        /// Persisted physics data of the entity: most setters mirror their value here, and
        /// SyncWithData reads it back into the scene.
        /// </summary>
        private readonly RigidbodyBehaviour m_behaviour;

        /// <summary>
        /// Scratch for the JointType getter, rebuilt on every non-mimic read.
        /// </summary>
        private string m_jointType;

        /// <summary>
        /// Last known weld state. It starts false and is refreshed only for weldable, hinge,
        /// helical and prismatic parts, so other part types report whatever it last held.
        /// </summary>
        private bool m_welded;

        /// <summary>
        /// Turns a stored parent entity id back into its SceneEntity during SyncWithData.
        /// </summary>
        private Func<int, SceneEntity> m_getParentEntity;

        /// <summary>
        /// Maps a parent GameObject to its entity so PartParent can record the parent's id.
        /// </summary>
        private Func<GameObject, SceneEntity> m_getEntityFromObject;
        #endregion

        #region Properties
        public ITransformHandler TransformHandler => m_transformHandler;
        #endregion

        #region Constructor
        /// <summary>
        /// The entity must carry a PHYSICS RigidbodyBehaviour, because the setters that mirror
        /// values write into it. m_welded starts false whatever the live weld state is.
        /// </summary>
        public RigidBodyHandler(ITransformHandler p_transformHandler, RigidBodyEntityManager p_rigidBodyEntityManager, SceneEntity p_entity)
        {
            m_getParentEntity = p_rigidBodyEntityManager.ParentPartProvider;
            m_getEntityFromObject = p_rigidBodyEntityManager.GetEntityFromGameobject;
            m_transformHandler = p_transformHandler;
            m_rigidBodyEntityManager = p_rigidBodyEntityManager;
            m_currentEntity = p_entity;
            m_currentEntity.TryGetBehaviour(Feature.PHYSICS, out RigidbodyBehaviour l_behaviour);
            m_behaviour = l_behaviour;
            m_welded = false;
        }
        #endregion

        #region Methods
        #region Gravity
        /// <summary>
        /// Gravity lives on RigidBodyManager as the part's weight flag, not on KinematicsManager.
        /// </summary>
        public bool EnableGravity
        {
            get => RigidBodyManager.GetWeightEnabled(m_transformHandler.Transform);
            set
            {
                RigidBodyManager.SetWeightEnabled(m_transformHandler.Transform, value);
                m_behaviour.m_enableGravity = value;
                OnEntitiesDataUpdated();
            }
        }
        #endregion

        #region Mass
        public float MassValue
        {
            get => (float)RigidBodyManager.GetMassValue(m_transformHandler.Transform);
            set
            {
                RigidBodyManager.SetMassValue(m_transformHandler.Transform, value);
                m_behaviour.m_massValue = value;
                OnEntitiesDataUpdated();
            }
        }
        #endregion

        #region JointType
        /// <summary>
        /// Builds a display label. Mimic parts are named after their mapping. Other parts use the
        /// PartType enum name, with MOBILE shown as FREE, the first letter upper-case, the rest
        /// lower-case and " joint" appended. Example: WELDABLE gives "Weldable joint" and MOBILE
        /// gives "Free joint". The mimic checks come first, because otherwise a mimic part would
        /// read as "Mimic joint".
        /// </summary>
        public string JointType
        {
            get
            {
                if (IsMimicHinge)
                {
                    return "Hinge joint";
                } else if (IsMimicPrismatic)
                {
                    return "Prismatic joint";
                } else
                {
                    m_jointType = PartType.ToString();
                    if (m_jointType == "MOBILE")
                    {
                        m_jointType = "FREE";
                    }
                    m_jointType = char.ToUpper(m_jointType[0]) + m_jointType.Substring(1).ToLower() + " joint";
                    return m_jointType;
                }
            }
        }
        #endregion

        #region PartType
        /// <summary>
        /// The setter re-physicalizes the target through the manager's KinematicsManager instance,
        /// then raises the joint type change before the general data update. IsWeld and IsMimic
        /// branch on this live value.
        /// </summary>
        public KinematicsManager.PartType PartType
        {
            get => KinematicsManager.GetPartType(m_transformHandler.Transform);
            set
            {
                m_rigidBodyEntityManager.KinematicsManager.PhysicalizeTarget(m_transformHandler.Transform, value, false);
                m_behaviour.m_partType = value;
                OnJointTypeChanged();
                OnEntitiesDataUpdated();
            }
        }
        #endregion

        #region Hierarchy part
        /// <summary>
        /// The setter first records the parent as an entity id in the behaviour, then re-parents in
        /// the kinematics. A null transform, or no resolver, stores -1, which SyncWithData reads as
        /// no parent.
        /// </summary>
        public Transform PartParent
        {
            get => KinematicsManager.GetPartParent(m_transformHandler.Transform);
            set
            {
                if (m_getEntityFromObject != null && value != null)
                {
                    ParentEntity = m_getEntityFromObject(value.gameObject);
                } else
                {
                    ParentEntity = null;
                }
                KinematicsManager.SetTargetParent(m_transformHandler.Transform, value);
                OnEntitiesDataUpdated();
            }
        }

        /// <summary>
        /// Write-only and silent: only the parent's Id reaches the behaviour, null stores -1, and
        /// no update is raised here.
        /// </summary>
        public SceneEntity ParentEntity
        {
            set
            {
                if (value != null)
                {
                    m_behaviour.m_parentEntityId = value.Id;
                    return;
                }
                m_behaviour.m_parentEntityId = -1;
            }
        }
        #endregion

        #region Translation damping
        public bool UseDamping
        {
            get => KinematicsManager.GetPartDampingUse(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetDampingUse(m_transformHandler.Transform, value);
                m_behaviour.m_useDamping = value;
                OnEntitiesDataUpdated();
            }
        }

        public float TranslationDampingValue
        {
            get => (float)KinematicsManager.GetPartTranslationDampingValue(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetTranslationDampingValue(m_transformHandler.Transform, value);
                m_behaviour.m_translationDampingValue = value;
                OnEntitiesDataUpdated();
            }
        }
        #endregion

        #region Rotation damping
        /// <summary>
        /// The rotation damping switch is the kinematics' axis damping flag.
        /// </summary>
        public bool UseRotationDamping
        {
            get => KinematicsManager.GetPartAxisDampingUse(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetAxisDampingUse(m_transformHandler.Transform, value);
                m_behaviour.m_useRotationDamping = value;
                OnEntitiesDataUpdated();
            }
        }

        public float RotationDampingValue
        {
            get => (float)KinematicsManager.GetPartRotationDampingValue(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetRotationDampingValue(m_transformHandler.Transform, value);
                m_behaviour.m_rotationDampingValue = value;
                OnEntitiesDataUpdated();
            }
        }

        public float AxisDampingValue
        {
            get => KinematicsManager.GetPartAxisDampingValue(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetAxisDampingValue(m_transformHandler.Transform, value);
                m_behaviour.m_axisDampingValue = value;
                OnEntitiesDataUpdated();
            }
        }
        #endregion

        #region Welding
        /// <summary>
        /// Kept apart from IsWeld. For a weldable part outside an active simulation, IsWeld reads
        /// the joint's weldAtStart instead of the live weld.
        /// </summary>
        public bool WeldAtStart
        {
            get => KinematicsManager.GetPartWeldAtStart(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetWeldAtStart(m_transformHandler.Transform, value);
                m_behaviour.m_weldAtStart = value;
                OnEntitiesDataUpdated();
            }
        }

        /// <summary>
        /// Only weldable, hinge, helical and prismatic parts have a weld state. For any other type
        /// the getter returns the cached m_welded, and the setter changes nothing in the scene.
        /// </summary>
        public bool IsWeld
        {
            get
            {
                switch (PartType)
                {
                    case KinematicsManager.PartType.WELDABLE:
                        XdeWeldableJoint l_weldableJoint = m_transformHandler.Transform.GetComponent<XdeWeldableJoint>();
                        // The scene is searched for XdeScene on every read of a weldable part.
                        XdeScene l_scene = UnityEngine.Object.FindObjectOfType<XdeScene>();
                        // During an active simulation the weld state is queried asynchronously
                        // under the scene's lock, and the callback stores it in m_welded. The
                        // getter returns m_welded as it stands when it returns. Outside a running
                        // simulation, the configured weldAtStart is used.
                        if (l_scene.SimulationState == SIMULATION_STATE.ACTIVE)
                        {
                            l_scene.RunWithLock(async () =>
                            {
                                bool l_value = await l_weldableJoint.WeldedAsync();
                                m_welded = l_value;
                            });
                        } else
                        {
                            m_welded = l_weldableJoint.weldAtStart;
                        }
                        break;
                    case KinematicsManager.PartType.HINGE:
                    case KinematicsManager.PartType.HELICAL:
                    case KinematicsManager.PartType.PRISMATIC:
                        XdeUnitJoint l_unitJoint = m_transformHandler.Transform.GetComponent<XdeUnitJoint>();
                        m_welded = l_unitJoint.Welded;
                        break;
                }
                return m_welded;
            }
            set
            {
                switch (PartType)
                {
                    // Weldable parts weld or unweld through XdeWeldableJoint, while unit joints
                    // take the flag directly through Weld(bool).
                    case KinematicsManager.PartType.WELDABLE:
                        XdeWeldableJoint l_weldableJoint = m_transformHandler.Transform.GetComponent<XdeWeldableJoint>();
                        if (value)
                        {
                            l_weldableJoint.Weld();
                        } else
                        {
                            l_weldableJoint.Unweld();
                        }
                        m_welded = value;
                        OnEntitiesDataUpdated();
                        break;
                    case KinematicsManager.PartType.HINGE:
                    case KinematicsManager.PartType.HELICAL:
                    case KinematicsManager.PartType.PRISMATIC:
                        XdeUnitJoint l_unitJoint = m_transformHandler.Transform.GetComponent<XdeUnitJoint>();
                        l_unitJoint.Weld(value);
                        m_welded = value;
                        OnEntitiesDataUpdated();
                        break;
                }
                // Runs for every part type, so types outside the switch store the unchanged cached
                // state rather than the requested value.
                m_behaviour.m_isWeld = m_welded;
            }
        }
        #endregion

        #region Axis
        /// <summary>
        /// Writes the live axis center, which CenterMimic shares; this property mirrors it into
        /// m_center.
        /// </summary>
        public Vector3 Center
        {
            get => KinematicsManager.GetPartAxisCenter(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetAxisCenter(m_transformHandler.Transform, value);
                m_behaviour.m_center = value;
                OnEntitiesDataUpdated();
            }
        }

        public Vector3 Axis
        {
            get => KinematicsManager.GetPartAxis(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetAxis(m_transformHandler.Transform, value);
                m_behaviour.m_axis = value;
                OnEntitiesDataUpdated();
            }
        }

        /// <summary>
        /// Not mirrored into the behaviour, so SyncWithData and CopyMetadataValues leave the axis
        /// referential as it is.
        /// </summary>
        public Transform ReferenceTransform
        {
            get => KinematicsManager.GetPartAxisReferential(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetAxisReferential(m_transformHandler.Transform, value);
                OnEntitiesDataUpdated();
            }
        }

        public float ScrewValue
        {
            get => (float)KinematicsManager.GetPartHelicalLead(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetHelicalLead(m_transformHandler.Transform, value);
                m_behaviour.m_screwValue = value;
                OnEntitiesDataUpdated();
            }
        }
        #endregion

        #region Limit
        public bool UseAxisMinValue
        {
            get => KinematicsManager.GetPartAxisMinUse(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetAxisMinUse(m_transformHandler.Transform, value);
                m_behaviour.m_useAxisMinValue = value;
                OnEntitiesDataUpdated();
            }
        }

        public float MinAxisValue
        {
            get => KinematicsManager.GetPartAxisMinValue(m_transformHandler.Transform);
            set
            {
                // While a maximum is in use, the minimum is clamped so that it cannot exceed the
                // live maximum, and the clamped value is what both the kinematics and the
                // behaviour store. Example: with max 1.0 in use, setting 1.5 stores 1.0; with the
                // max unused, 1.5 is stored as is.
                float l_minLimitValue = UseAxisMaxValue ? Math.Min(value, MaxAxisValue) : value;
                KinematicsManager.SetTargetAxisMinValue(m_transformHandler.Transform, l_minLimitValue);
                m_behaviour.m_minAxisValue = l_minLimitValue;
                OnEntitiesDataUpdated();
            }
        }

        public bool UseAxisMaxValue
        {
            get => KinematicsManager.GetPartAxisMaxUse(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetAxisMaxUse(m_transformHandler.Transform, value);
                m_behaviour.m_useAxisMaxValue = value;
                OnEntitiesDataUpdated();
            }
        }

        public float MaxAxisValue
        {
            get => KinematicsManager.GetPartAxisMaxValue(m_transformHandler.Transform);
            set
            {
                // The same rule from the other side: while a minimum is in use, the maximum cannot
                // fall below the live minimum. Example: with min 0.2 in use, setting 0.1 stores
                // 0.2.
                float l_maxLimitValue = UseAxisMinValue ? Math.Max(value, MinAxisValue) : value;
                KinematicsManager.SetTargetAxisMaxValue(m_transformHandler.Transform, l_maxLimitValue);
                m_behaviour.m_maxAxisValue = l_maxLimitValue;
                OnEntitiesDataUpdated();
            }
        }

        public float InitialAngle
        {
            get => (float)KinematicsManager.GetPartAxisInitialPosition(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetAxisInitialPosition(m_transformHandler.Transform, value);
                m_behaviour.m_initialAngle = value;
                OnEntitiesDataUpdated();
            }
        }
        #endregion

        #region Friction
        public bool UseFriction
        {
            get => KinematicsManager.GetPartAxisFrictionUse(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetAxisFrictionUse(m_transformHandler.Transform, value);
                m_behaviour.m_useFriction = value;
                OnEntitiesDataUpdated();
            }
        }

        public float AxisFrictionValue
        {
            get => KinematicsManager.GetPartAxisFrictionValue(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetAxisFrictionValue(m_transformHandler.Transform, value);
                m_behaviour.m_axisFrictionValue = value;
                OnEntitiesDataUpdated();
            }
        }
        #endregion

        #region ReferencePosition
        /// <summary>
        /// Read-only: there is no setter and no behaviour field for it.
        /// </summary>
        public float ReferencePosition { get => (float)KinematicsManager.GetPartAxisReferencePosition(m_transformHandler.Transform); }
        #endregion

        #region Mimic
        /// <summary>
        /// Setting true makes the part a mimic. Setting false turns it back into a hinge or a
        /// prismatic joint according to its mapping type, and leaves the type unchanged if the
        /// mapping is neither.
        /// </summary>
        public bool IsMimic
        {
            get => PartType == KinematicsManager.PartType.MIMIC;
            set
            {
                // Axis and center are captured before any re-physicalization and written back
                // afterwards, so the part keeps them across the type switch.
                Vector3 l_axis = KinematicsManager.GetPartAxis(m_transformHandler.Transform);
                Vector3 l_center = KinematicsManager.GetPartAxisCenter(m_transformHandler.Transform);
                if (value)
                {
                    KinematicsManager.PartType l_oldType = KinematicsManager.GetPartType(m_transformHandler.Transform);
                    m_rigidBodyEntityManager.KinematicsManager.PhysicalizeTarget(m_transformHandler.Transform, KinematicsManager.PartType.MIMIC, false);
                    // The old type decides the mapping. A hinge maps as Hinge, and any other type
                    // maps as Linear. A part that is already mimic keeps its mapping.
                    if (l_oldType != KinematicsManager.PartType.MIMIC)
                    KinematicsManager.SetTargetMappingType(m_transformHandler.Transform, l_oldType == KinematicsManager.PartType.HINGE ? xde_types.core.mapped_joint_type.HINGE : xde_types.core.mapped_joint_type.PRISMATIC);
                } else
                {
                    // Reverting uses the mapping type that was set when the part became a mimic.
                    if (KinematicsManager.GetPartMappingType(m_transformHandler.Transform) == xde_types.core.mapped_joint_type.HINGE)
                    {
                        m_rigidBodyEntityManager.KinematicsManager.PhysicalizeTarget(m_transformHandler.Transform, KinematicsManager.PartType.HINGE, false);
                    }
                    if (KinematicsManager.GetPartMappingType(m_transformHandler.Transform) == xde_types.core.mapped_joint_type.PRISMATIC)
                    {
                        m_rigidBodyEntityManager.KinematicsManager.PhysicalizeTarget(m_transformHandler.Transform, KinematicsManager.PartType.PRISMATIC, false);
                    }
                }
                KinematicsManager.SetTargetAxis(m_transformHandler.Transform, l_axis);
                KinematicsManager.SetTargetAxisCenter(m_transformHandler.Transform, l_center);
                m_behaviour.m_isMimic = value;
                // The stored type is read back from the kinematics instead of taken from value, so
                // it records the type actually set, e.g. HINGE after leaving a hinge-mapped mimic.
                m_behaviour.m_partType = KinematicsManager.GetPartType(m_transformHandler.Transform);
                // The mimic axis and center fields receive the captured live values, replacing
                // what the behaviour held.
                m_behaviour.m_axisMimic = l_axis;
                m_behaviour.m_centerMimic = l_center;
                OnEntitiesDataUpdated();
            }
        }
        /// <summary>
        /// Both flags need the part to be a mimic first; the mapping type alone is not enough.
        /// </summary>
        public bool IsMimicHinge { get => IsMimic && KinematicsManager.GetPartMappingType(m_transformHandler.Transform) == xde_types.core.mapped_joint_type.HINGE; }
        public bool IsMimicPrismatic { get => IsMimic && KinematicsManager.GetPartMappingType(m_transformHandler.Transform) == xde_types.core.mapped_joint_type.PRISMATIC; }

        /// <summary>
        /// Like ReferenceTransform, the controlling joint is set only in the kinematics and is not
        /// restored by SyncWithData.
        /// </summary>
        public Transform MimicControllingJoint
        {
            get => KinematicsManager.GetPartMappingControllingJoint(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetMappingControllingJoint(m_transformHandler.Transform, value);
                OnEntitiesDataUpdated();
            }
        }

        /// <summary>
        /// SyncWithData restores this and Offset for every part type, not only for mimics.
        /// </summary>
        public float MultiplicationFactor
        {
            get => KinematicsManager.GetPartMappingScale(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetMappingScale(m_transformHandler.Transform, value);
                m_behaviour.m_multiplicationFactor = value;
                OnEntitiesDataUpdated();
            }
        }

        public float Offset
        {
            get => KinematicsManager.GetPartMappingOffset(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetMappingOffset(m_transformHandler.Transform, value);
                m_behaviour.m_offset = value;
                OnEntitiesDataUpdated();
            }
        }

        /// <summary>
        /// Shares the live center with Center but mirrors into m_centerMimic, so whichever of the
        /// two was set last decides the center in the scene.
        /// </summary>
        public Vector3 CenterMimic
        {
            get => KinematicsManager.GetPartAxisCenter(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetAxisCenter(m_transformHandler.Transform, value);
                m_behaviour.m_centerMimic = value;
                OnEntitiesDataUpdated();
            }
        }

        /// <summary>
        /// As with CenterMimic, the live axis is shared with Axis, and the last one set wins in the
        /// scene.
        /// </summary>
        public Vector3 AxisMimic
        {
            get => KinematicsManager.GetPartAxis(m_transformHandler.Transform);
            set
            {
                KinematicsManager.SetTargetAxis(m_transformHandler.Transform, value);
                m_behaviour.m_axisMimic = value;
                OnEntitiesDataUpdated();
            }
        }
        #endregion
        #endregion

        #region Rigidbody behaviour
        /// <summary>
        /// Pushes the stored behaviour back into the scene by assigning each field through its
        /// setter. Each step therefore rewrites that same field and raises a data update. PartType
        /// is restored before IsWeld and the mimic block, because their branches depend on the live
        /// type.
        /// </summary>
        public void SyncWithData()
        {
            //We get all data from rigidbody behaviour
            EnableGravity = m_behaviour.m_enableGravity;
            MassValue = m_behaviour.m_massValue;
            PartType = m_behaviour.m_partType;
            UseDamping = m_behaviour.m_useDamping;
            TranslationDampingValue = m_behaviour.m_translationDampingValue;
            UseRotationDamping = m_behaviour.m_useRotationDamping;
            RotationDampingValue = m_behaviour.m_rotationDampingValue;
            AxisDampingValue = m_behaviour.m_axisDampingValue;
            WeldAtStart = m_behaviour.m_weldAtStart;
            IsWeld = m_behaviour.m_isWeld;
            Center = m_behaviour.m_center;
            Axis = m_behaviour.m_axis;
            ScrewValue = m_behaviour.m_screwValue;
            UseAxisMinValue = m_behaviour.m_useAxisMinValue;
            UseAxisMaxValue = m_behaviour.m_useAxisMaxValue;
            // The stored maximum goes straight into the kinematics first, so that MinAxisValue
            // clamps against it rather than against the previous live maximum; MaxAxisValue then
            // clamps against the restored minimum. Example: live max 0.5, stored min 0.8 and max
            // 1.0, both limits on: without this line the minimum would be stored as 0.5.
            KinematicsManager.SetTargetAxisMaxValue(m_transformHandler.Transform, m_behaviour.m_maxAxisValue);
            MinAxisValue = m_behaviour.m_minAxisValue;
            MaxAxisValue = m_behaviour.m_maxAxisValue;
            UseFriction = m_behaviour.m_useFriction;
            AxisFrictionValue = m_behaviour.m_axisFrictionValue;
            // Because PartType has already made the part a mimic, IsMimic = true keeps its mapping
            // and IsMimic = false reverts the part by its mapping type. IsMimic also overwrites
            // m_centerMimic and m_axisMimic with the live center and axis before the next two
            // lines read them.
            if (m_behaviour.m_partType == KinematicsManager.PartType.MIMIC)
            {
                IsMimic = m_behaviour.m_isMimic;
                CenterMimic = m_behaviour.m_centerMimic;
                AxisMimic = m_behaviour.m_axisMimic;
            }
            MultiplicationFactor = m_behaviour.m_multiplicationFactor;
            Offset = m_behaviour.m_offset;
            // The parent is restored from its stored id. An id of -1, or no resolver, clears the
            // parent. An id the resolver cannot find leaves the current parent in place.
            // SetTargetParent is called directly, so the stored id is not rewritten.
            if (m_getParentEntity != null && m_behaviour.m_parentEntityId != -1)
            {
                SceneEntity l_parentEntity = m_getParentEntity(m_behaviour.m_parentEntityId);
                if (l_parentEntity != null)
                {
                    KinematicsManager.SetTargetParent(m_transformHandler.Transform, l_parentEntity.ScenePart.transform);
                }
            } else
            {
                KinematicsManager.SetTargetParent(m_transformHandler.Transform, null);
            }
        }

        /// <summary>
        /// Overwrites this entity's behaviour with another's values, then applies them to the scene
        /// through SyncWithData.
        /// </summary>
        public void CopyMetadataValues(RigidbodyBehaviour p_rigidbodyBehaviour)
        {
            m_behaviour.Copy(p_rigidbodyBehaviour);
            SyncWithData();
        }
        #endregion

        #region Events
        /// <summary>
        /// Every mirrored change goes through here, so the manager learns which entity changed.
        /// </summary>
        private void OnEntitiesDataUpdated()
        {
            m_rigidBodyEntityManager.OnEntitiesDataUpdated(m_currentEntity);
        }

        /// <summary>
        /// Raised only from the PartType setter, before that setter's data update; it names no
        /// entity.
        /// </summary>
        private void OnJointTypeChanged()
        {
            m_rigidBodyEntityManager.OnJointTypeChanged();
        }
        #endregion
    }
}
