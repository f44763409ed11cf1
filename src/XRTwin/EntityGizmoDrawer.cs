using LS.Interact.Utility;
using GARTATRO.RuntimeEditor;
using GARTATRO.Utility;
using System.Linq;
using UnityEngine;
using RalmeTor.Studio;
using XRTwin.Data;

namespace XRTwin
{
    /// <summary>
    /// Script that draws a gizmo when objects belonging to studio are selected.
    /// </summary>
    public class EntityGizmoDrawer : MonoBehaviour
    {
        [SerializeField]
        private XRApplication m_application;

        GizmoController m_gizmoController;

        private void Start()
        {
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered += OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited += OnDesignExited;

            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered += OnLauncherEntered;
        }

        private void OnDestroy()
        {
            m_application.DataModel.Selection.SelectionChanged -= OnSelectionChanged;
            m_application.DataModel.DataUpdated -= OnDataUpdated;

            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered -= OnDesignEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Exited -= OnDesignExited;

            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered -= OnLauncherEntered;
        }

        /// <summary>
        /// The controller is created lazily and survives design exits, and only launcher mode
        /// destroys it.
        /// </summary>
        private void OnDesignEntered()
        {
            if (m_gizmoController == null)
            {
                m_gizmoController = gameObject.AddComponent<GizmoController>();
            }

            // Selection and data events are listened to only inside design mode; OnDesignExited
            // removes them.
            m_application.DataModel.Selection.SelectionChanged += OnSelectionChanged;
            m_application.DataModel.DataUpdated += OnDataUpdated;

            RefreshGizmo();
        }

        private void OnDesignExited()
        {
            // Design must have been entered first, because the controller is created there.
            m_gizmoController.RemoveAllGizmos();

            m_application.DataModel.Selection.SelectionChanged -= OnSelectionChanged;
            m_application.DataModel.DataUpdated -= OnDataUpdated;
        }

        private void OnLauncherEntered()
        {
            if(m_gizmoController)
            {
                Destroy(m_gizmoController);
                m_gizmoController = null;
            }
        }

        private void OnDataUpdated(Entity p_obj)
        {
            RefreshGizmo();
        }

        void OnSelectionChanged()
        {
            RefreshGizmo();
        }

        /// <summary>
        /// Method that decides what type of gizmo has to be drawn
        /// </summary>
        /// <param name="p_Entity">Part selected on the studio that must be used to know the info to draw gizmo</param>
        private void DrawGizmo(RigidBodyEntity p_Entity)
        {
            Gizmo l_newGizmo = new Gizmo();

            // A CAD part with neither mimic flag keeps the gizmo type of a new Gizmo.
            switch (p_Entity.RigidBodyHandler.PartType)
            {
                case KinematicsManager.PartType.HINGE:
                    l_newGizmo.GizmoType = Gizmo.GizmoTypes.GIZMO_TYPE_REVOLUTE;
                    break;

                case KinematicsManager.PartType.PRISMATIC:
                    l_newGizmo.GizmoType = Gizmo.GizmoTypes.GIZMO_TYPE_PRISMATIC;
                    break;

                case KinematicsManager.PartType.MIMIC:
                    if (p_Entity.RigidBodyHandler.IsMimicHinge)
                    {
                        l_newGizmo.GizmoType = Gizmo.GizmoTypes.GIZMO_TYPE_REVOLUTE;
                    }

                    if (p_Entity.RigidBodyHandler.IsMimicPrismatic)
                    {
                        l_newGizmo.GizmoType = Gizmo.GizmoTypes.GIZMO_TYPE_PRISMATIC;
                    }
                    break;

                case KinematicsManager.PartType.BALL:
                    l_newGizmo.GizmoType = Gizmo.GizmoTypes.GIZMO_TYPE_SPHERICAL;
                    break;

                case KinematicsManager.PartType.HELICAL:
                    l_newGizmo.GizmoType = Gizmo.GizmoTypes.GIZMO_TYPE_SCREW;
                    break;

                // Fixed and free parts have no joint axis, so no gizmo is drawn.
                case KinematicsManager.PartType.FIXED:
                    return;

                case KinematicsManager.PartType.MOBILE:
                    return;
            }

            //use ReferenceTransform when:
            // 1)  mimic item
            // 2) part not nested into another part. If this part is not nested and its ReferenceTransform is not null, then is mimic part.
            Transform l_isReferenceTransform = p_Entity.RigidBodyHandler.ReferenceTransform;

            // ReferenceTransform should be null for all parts except for mimicking parts. Use it to check if part is mimicking a CAD model.
            if (l_isReferenceTransform != null)
            {
                //this is needed because the g.o. to which has to be bound the gizmo could be different from the part's go (mimic item)
                l_newGizmo.Parent = l_isReferenceTransform;

                //we need to pass the inverse of part scale because while l_isReferenceTransform could have any scale, the part scale is accounted into the gizmo mesh and scaling the gizmo is undesirable.
                Vector3 l_inverseScale = l_isReferenceTransform.lossyScale;
                // Dividing by the parent's world scale cancels it: scale (2, 2, 2) and center (1,
                // 0, 0) give (0.5, 0, 0), which comes back to (1, 0, 0) in world space.
                l_newGizmo.Center = Vector3.Scale(new Vector3(1 / l_inverseScale.x, 1 / l_inverseScale.y, 1 / l_inverseScale.z), p_Entity.RigidBodyHandler.Center);
            }
            else  
            {
                Transform l_partParent = p_Entity.RigidBodyHandler.PartParent;

                //if part is nested, we need to scale the gizmo, otherwise is not needed. (we need to know the parent including scale)
                if (l_partParent != null)
                {
                    l_newGizmo.Parent = p_Entity.RigidBodyHandler.TransformHandler.Transform;

                    //we need to pass the inverse of part scale because while l_isReferenceTransform could have any scale, the part scale is accounted into the gizmo mesh and scaling the gizmo is undesirable.
                    Vector3 l_inverseScale = l_partParent.lossyScale;
                    l_newGizmo.Center = Vector3.Scale(new Vector3(1 / l_inverseScale.x, 1 / l_inverseScale.y, 1 / l_inverseScale.z), p_Entity.RigidBodyHandler.Center);
                }
                else
                {
                    l_newGizmo.Parent = p_Entity.RigidBodyHandler.TransformHandler.Transform;
                    l_newGizmo.Center = p_Entity.RigidBodyHandler.Center;
                }
            }

            l_newGizmo.Axis = p_Entity.RigidBodyHandler.Axis;

            l_newGizmo.useMinLimit = p_Entity.RigidBodyHandler.UseAxisMinValue;
            l_newGizmo.useMaxLimit = p_Entity.RigidBodyHandler.UseAxisMaxValue;

            // For screws the axis limits are scaled by ScrewValue / 360000: ScrewValue 10 and a
            // limit of 36000 give 1.
            if (p_Entity.RigidBodyHandler.PartType == KinematicsManager.PartType.HELICAL)
            {
                l_newGizmo.MinLimit = p_Entity.RigidBodyHandler.ScrewValue * p_Entity.RigidBodyHandler.MinAxisValue / 360000;
                l_newGizmo.MaxLimit = p_Entity.RigidBodyHandler.ScrewValue * p_Entity.RigidBodyHandler.MaxAxisValue / 360000;
            }
            else
            {
                l_newGizmo.MinLimit = p_Entity.RigidBodyHandler.MinAxisValue;
                l_newGizmo.MaxLimit = p_Entity.RigidBodyHandler.MaxAxisValue;
            }

            if (l_newGizmo.GizmoType == Gizmo.GizmoTypes.GIZMO_TYPE_REVOLUTE)
            {
                //The part tangent direction should complement the axis direction to form a plane. This direction becomes the shifted reference direction (i.e. 0° position).
                Vector3 l_tangentDirectionToAnchorpart = -p_Entity.RigidBodyHandler.Center;

                // Anchor direction is from the part center toward the origin, flattened onto the
                // plane normal to the axis.
                l_newGizmo.TangentDirection = ComputeTangentialComponent(p_Entity.RigidBodyHandler.Axis, l_tangentDirectionToAnchorpart);

                //In case the tangent direction cannot be computed because the nested/free-floating part has not been moved yet (Center Of Mass is too close to axis), take an alternative direction.
                if (l_newGizmo.TangentDirection == Vector3.zero)
                {
                    //Take the Unity up direction as the tangent direction.
                    l_newGizmo.TangentDirection = Vector3.up;

                    //If the axis is (almost) aligned with the up direction, take the Unity right direction instead.
                    if (ComputeTangentialComponent(l_newGizmo.Axis, l_newGizmo.TangentDirection) == Vector3.zero)
                    {
                        l_newGizmo.TangentDirection = Vector3.right;
                    }
                }
            }

            l_newGizmo.ReferenceOffset = p_Entity.RigidBodyHandler.ReferencePosition;
            m_gizmoController.DrawGizmo(l_newGizmo);
        }

        /// <summary>
        /// Computes the component of vector v that is orthogonal to the given rotation axis.
        /// </summary>
        /// <param name="direction">the rotation axis vector</param>
        /// <param name="v">the vector to consider</param>
        private static Vector3 ComputeTangentialComponent(Vector3 direction, Vector3 v)
        {
            float l_debugScalarProj = Vector3.Dot(direction, v);
            return (v - (direction * l_debugScalarProj)).normalized;
        }

        void RefreshGizmo()
        {
            // Redraws from scratch, so gizmos of parts no longer selected go away.
            m_gizmoController.RemoveAllGizmos();
            var l_selection = m_application.DataModel.Selection.Entities.ToList<SceneEntity>();
            foreach (SceneEntity selectedEntity in l_selection)
            {
                // Only rigid bodies carry joint data; other entity types get no gizmo.
                if (selectedEntity.EntityType == EntityType.RIGIDBODY)
                {
                    DrawGizmo(selectedEntity as RigidBodyEntity);
                }
            }
        }
    }
}
