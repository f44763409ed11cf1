/*
 * Re-pivots a scene entity. When the node, model, rigid body or group manager raises MoveOrigin,
 * the entity is stored and the "movepivot" command runs. While this tool is active, hovering finds
 * a shape under the cursor and previews it as a plane mesh and a gizmo. A click builds a frame at
 * the shape's center facing its axis, rewrites the mesh vertices, stored shapes and child
 * transforms into that frame, then moves the object onto it. ToolChanged drives Init and Reset,
 * and a gizmo controller exists only after design mode is entered.
 */
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using UnityEngine;
using XRTwin.Data;
using Zenject;

namespace XRTwin
{
    public class MoveOriginController : MonoBehaviour
    {
        [SerializeField]
        private XRApplication m_application;
        [SerializeField]
        private ToolsController m_toolsController;

        [SerializeField]
        private MeshFilter m_destinationShapeMesh;
        [SerializeField]
        private Transform m_ghostHolder;

        private GizmoController m_gizmoController;

        private MouseInteractions m_snappingInteractions;

        private Color m_gizmoColor = new Color(0, 0.5215687f, 1, 0.75f);

        /// <summary>
        /// Set by OnMoveOrigin and cleared by Reset; OnClick dereferences m_selectedGO, so a click
        /// needs a prior MoveOrigin request.
        /// </summary>
        private GameObject m_selectedGO;
        private SceneEntity m_selectedEntity;

        /// <summary>
        /// Toggled by the INVERT alteration and cleared by Reset; it flips the shape axis used for
        /// both the preview gizmo and the new pivot rotation.
        /// </summary>
        private bool m_isInverted;

        /// <summary>
        /// Compared by reference, so the plane mesh is rebuilt only when a different shape is
        /// hovered; OnEnable clears it so the first hover rebuilds.
        /// </summary>
        private Shape m_hoveredShape;
        private Vector3[] m_hoveredShapeWorldPoints;

        private const string MOVEORIGIN_CMD = "movepivot";

        private void Start()
        {
            // On the first enable OnEnable runs before Start while m_snappingInteractions is still
            // null, so hover and click are subscribed here; later re-enables subscribe in
            // OnEnable.
            m_snappingInteractions = m_toolsController.GetMouseInteractions(InteractiveTool.MOVEORIGIN);
            m_snappingInteractions.Hover.ActionOnClosestHit += OnHover;
            m_snappingInteractions.Click.ActionOnClosestHit += OnClick;
            
            // These manager subscriptions are made once and are not undone in OnDisable, so
            // MoveOrigin requests still reach this component while it is disabled.
            m_application.DataModel.Managers.Nodes.MoveOrigin += OnMoveOrigin;
            m_application.DataModel.Managers.Models.MoveOrigin += OnMoveOrigin;
            m_application.DataModel.Managers.RigidBodies.MoveOrigin += OnMoveOrigin;
            m_application.DataModel.Managers.Groups.MoveOrigin += OnMoveOrigin;
        }

        private void OnEnable()
        {
            if (m_snappingInteractions != null)
            {
                m_snappingInteractions.Hover.ActionOnClosestHit += OnHover;
                m_snappingInteractions.Click.ActionOnClosestHit += OnClick;
            }

            m_hoveredShape = null;

            m_toolsController.ToolChanged += OnToolChanged;

            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered += OnLauncherEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered += OnDesignEntered;
        }

        private void OnDisable()
        {
            // Reset runs first so gizmos, selection, the preview mesh and the ToolAltered
            // subscription are cleared before the handlers are dropped.
            Reset();
  
            if (m_snappingInteractions != null)
            {
                m_snappingInteractions.Hover.ActionOnClosestHit -= OnHover;
                m_snappingInteractions.Click.ActionOnClosestHit -= OnClick;
            }

            m_toolsController.ToolChanged -= OnToolChanged;

            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered -= OnLauncherEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered -= OnDesignEntered;
        }
        
        private void OnMoveOrigin(SceneEntity p_entity)
        {
            m_selectedEntity = p_entity;
            m_selectedGO = m_selectedEntity.ScenePart;
            // The entity is stored before the command runs, so the selection is in place before
            // any hover or click reaches this tool.
            m_toolsController.Execute(MOVEORIGIN_CMD);
        }

        private void Init()
        {
            m_application.CursorSkinController.ToolTipText = "1. Select new origin";
            // ToolAltered is subscribed only while this tool is active; Reset removes it.
            m_toolsController.ToolAltered += OnToolAltered;
        }

        private void Reset()
        {
            if (m_gizmoController != null)
            {
                m_gizmoController.RemoveAllGizmos();
            }

            m_selectedGO = null;
            m_selectedEntity = null;
            m_isInverted = false;

            m_destinationShapeMesh.gameObject.SetActive(false);

            m_toolsController.ToolAltered -= OnToolAltered;
        }

        private void OnToolChanged(InteractiveTool p_interactiveTool)
        {
            if (p_interactiveTool == InteractiveTool.MOVEORIGIN)
            {
                Init();
            }
            else
            {
                Reset();
            }
        }

        private void OnToolAltered(AlterationType p_type)
        {
            if (p_type == AlterationType.INVERT)
            {
                m_isInverted = !m_isInverted;
            }
        }

        private void OnHover(UniversalRaycastHit p_hit)
        {
            if (m_gizmoController != null)
            {
                m_gizmoController.RemoveAllGizmos();
            }

            Shape shape = m_toolsController.ShapeDetectionController.GetShape(p_hit);
            
            if (shape == null)
            {
                m_destinationShapeMesh.gameObject.SetActive(false);
                return;
            }
            
            m_destinationShapeMesh.gameObject.SetActive(true);

            // Shapes with fewer than three lines leave the previous plane mesh showing and are not
            // recorded, so they are checked again on the next hover.
            if ((m_hoveredShape != shape) && (shape.lines.Length >= 3))
            {
                m_hoveredShape = shape;
                HoveredNewShape(p_hit.transform, shape);
            }

            Gizmo gizmo = ShapeUtility.GetGizmoFromShape(shape, p_hit.transform, true, m_isInverted);
            if (gizmo is not null && m_gizmoController != null)
            {
                m_gizmoController.DrawGizmo(gizmo);
            }
        }
        
        private void OnClick(UniversalRaycastHit p_hit)
        {
            // Clicking empty space or a spot with no detected shape leaves the pivot unchanged and
            // returns to selection.
            if (p_hit.transform == null)
            {
                m_toolsController.BackToSelection();
                return;
            }
            
            Shape shape = m_toolsController.ShapeDetectionController.GetShape(p_hit);
            if (shape == null)
            {
                m_toolsController.BackToSelection();
                return;
            }

            // A temporary frame at the shape's world center, facing its world axis (negated when
            // inverted), with the selected object's world scale.
            GameObject placement = new GameObject
            {
                transform =
                {
                    position = p_hit.transform.TransformPoint(shape.center),
                    rotation = Quaternion.LookRotation(p_hit.transform.TransformDirection(m_isInverted ? -shape.axis : shape.axis)),
                    localScale = m_selectedGO.transform.lossyScale
                }
            };
            
            // Maps the object's local coordinates into the new frame's local coordinates. Example:
            // object at the world origin with unit scale and the frame at (1,0,0): a vertex at
            // local (1,0,0) becomes (0,0,0).
            Matrix4x4 worldToPivot = placement.transform.worldToLocalMatrix * m_selectedGO.transform.localToWorldMatrix;
            
            if (m_selectedGO.TryGetComponent(out MeshFilter meshFilter))
            {
                // Reading meshFilter.mesh gives this object its own mesh instance, so the vertex
                // rewrite does not touch the shared asset.
                GARTATRO.Tools.ApplyTransform.ChangeMeshReferential(meshFilter.mesh, worldToPivot);
            }

            // LOD bounds are recomputed because the vertices just moved.
            foreach (var lodgroup in m_selectedGO.GetComponentsInChildren<LODGroup>())
            {
                lodgroup.RecalculateBounds();
            }
            
            // Only position and rotation are copied; the object's own localScale is left as it
            // was.
            m_selectedGO.transform.position = placement.transform.position;
            m_selectedGO.transform.rotation = placement.transform.rotation;
            Destroy(placement);

            SceneEntity selectedEntity =
                m_application.DataModel.SceneParts[m_selectedGO.GetInstanceID()];
            selectedEntity.RefreshTransformHandler();

            // Stored shapes are kept in object-local space, so they get the same matrix as the
            // vertices to stay aligned with the rewritten mesh.
            if (selectedEntity.TryGetBehaviour(Feature.SHAPE, out ShapeBehaviour shapeBehaviour))
            {
                foreach (var face in shapeBehaviour.faces)
                {
                    foreach (var s in face.shapes)
                    {
                        s.center = worldToPivot.MultiplyPoint(s.center);
                        s.axis = worldToPivot.MultiplyVector(s.axis);
                        for (int i = 0; i < s.lines.Length; i++)
                        {
                            s.lines[i] = worldToPivot.MultiplyPoint(s.lines[i]);
                        }
                    }
                }
            }
            
            // Child local positions and rotations are expressed in the old pivot's space, so they
            // are moved into the new frame and their transform handlers are refreshed.
            foreach (SceneEntity child in selectedEntity.Children)
            {
                child.ScenePart.transform.localPosition = worldToPivot.MultiplyPoint3x4(child.ScenePart.transform.localPosition); 
                child.ScenePart.transform.localRotation = (Quaternion) (worldToPivot.rotation * child.ScenePart.transform.localRotation);
                
                child.RefreshTransformHandler();
            }

            // The collider gets the mesh rewritten above, so its collisions follow the new
            // vertices.
            if (m_selectedGO.TryGetComponent(out MeshCollider collider))
            {
                collider.sharedMesh = meshFilter.mesh;
            }

            m_toolsController.BackToSelection();
        }

        private void OnLauncherEntered()
        {
            // Without a gizmo controller, hovers still update the plane mesh but draw no gizmo.
            if (m_gizmoController)
            {
                Destroy(m_gizmoController);
                m_gizmoController = null;
            }
        }

        private void OnDesignEntered()
        {
            if (m_gizmoController == null)
            {
                // Added once per entry into design mode, on this GameObject, with the tool's line
                // color.
                m_gizmoController = gameObject.AddComponent<GizmoController>();
                m_gizmoController.m_lineColor = m_gizmoColor;
            }
        }

        private void HoveredNewShape(Transform p_objectTransform, Shape p_shape)
        {
            Matrix4x4 localToWorldMatrix = p_objectTransform.localToWorldMatrix;

            Vector3 worldCenter = localToWorldMatrix.MultiplyPoint(p_shape.center);
            m_hoveredShapeWorldPoints = ShapeUtility.RetrieveShapePoints(p_shape, p_objectTransform.gameObject);
            // The normal is the cross product of the first three world points around point 1.
            // Example: (1,0,0), (0,0,0), (0,1,0) give (1,0,0)×(0,1,0) = (0,0,1).
            Vector3 worldNormal = Vector3.Cross(m_hoveredShapeWorldPoints[0] - m_hoveredShapeWorldPoints[1], m_hoveredShapeWorldPoints[2] - m_hoveredShapeWorldPoints[1]);

            m_destinationShapeMesh.mesh = ShapeUtility.GetPlaneMesh(m_hoveredShapeWorldPoints, worldNormal, worldCenter);
        }
    }
}
