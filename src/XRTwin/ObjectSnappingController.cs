using System.Linq;
using GARTATRO.RuntimeEditor;
using GARTATRO.XRSuite.UI;
using UnityEngine;
using LS.Common.utils;

namespace XRTwin
{
    public class ObjectSnappingController : MonoBehaviour, IInteractiveTool
    {
        [SerializeField]
        private XRApplication m_application;
        [SerializeField]
        private ToolsController m_toolsController;

        [SerializeField]
        private Material m_ghostMat;
        
        [SerializeField]
        private MeshFilter m_startShapeMesh;
        [SerializeField]
        private MeshFilter m_destinationShapeMesh;

        [SerializeField]
        private XRToggle m_objectSnappingToogle;
        
        [SerializeField]
        private LayerMask m_ghostLayer;
        
        [SerializeField]
        private Color m_gizmoColor = new Color(0, 0.5215687f, 1, 0.75f);

        private GizmoController m_gizmoController;

        private MouseInteractions m_snappingInteractions;

        private GameObject m_selectedShapeGO;
        
        private GameObject m_ObjectToBeSnapped;

        private Shape m_selectedShape;
        private Shape m_destinationShape;
        private GameObject m_destinationGo;
        private Vector3[] m_hoveredShapeWorldPoints;
        private GameObject m_ghost;
        
        private bool m_isInverted;
        private bool m_refreshGhost;
        
        private Shape m_hoveredShape;

        private bool m_isSnapping;
        
        private const string SNAPPING_CMD = "objectsnapping";

        public InteractiveTool Tool => InteractiveTool.OBJECTSNAPPING;

        private void OnEnable()
        {
            if (m_snappingInteractions != null)
            {
                m_snappingInteractions.Hover.ActionOnClosestHit += OnHover;
                m_snappingInteractions.Click.ActionOnClosestHit += OnClick;
            }
            m_toolsController.ToolChanged += OnToolChanged;
        }

        private void Start()
        {
            m_isSnapping = false;
            
            m_selectedShapeGO = null;
            m_ObjectToBeSnapped = null;
            m_selectedShape = null;
            m_hoveredShape = null;

            m_snappingInteractions = m_toolsController.GetMouseInteractions(InteractiveTool.OBJECTSNAPPING);
            m_snappingInteractions.Click.RaycastOptions.DetectPcl = true;
            m_snappingInteractions.Hover.RaycastOptions.DetectPcl = true;
            m_snappingInteractions.Hover.ActionOnClosestHit += OnHover;
            m_snappingInteractions.Click.ActionOnClosestHit += OnClick;

            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered += OnLauncherEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered += OnDesignEntered;
        }

        private void OnDisable()
        {
            Reset();
  
            if (m_snappingInteractions != null)
            {
                m_snappingInteractions.Hover.ActionOnClosestHit -= OnHover;
                m_snappingInteractions.Click.ActionOnClosestHit -= OnClick;
            }
            
            m_toolsController.ToolChanged -= OnToolChanged;
        }

        private void OnDestroy()
        {
            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered -= OnLauncherEntered;
            m_application.ApplicationModeMachine[XRApplicationMode.DESIGN].Entered -= OnDesignEntered;
        }

        private void OnHover(UniversalRaycastHit p_hit)
        {
            if (m_gizmoController != null)
            {
                m_gizmoController.RemoveAllGizmos();
            }

            if (m_selectedShape != null && m_selectedShapeGO != null)
            {
                Gizmo selectedGizmo = ShapeUtility.GetGizmoFromShape(m_selectedShape, m_selectedShapeGO.transform);
                if (selectedGizmo is not null)
                {
                    m_gizmoController.DrawGizmo(selectedGizmo);
                }
            }
            
            if (p_hit.transform == null)
            {
                m_ghost?.SetActive(false);
                m_destinationShapeMesh.gameObject.SetActive(false);
                m_hoveredShape = null;
                return;
            }

            Shape shape = m_toolsController.ShapeDetectionController.GetShape(p_hit);
            if (shape == null)
            {
                if (!m_isSnapping)
                {
                    m_ghost?.SetActive(false);
                    m_destinationShapeMesh.gameObject.SetActive(false);
                    m_hoveredShape = null;
                    return;
                }

                shape = new Shape()
                {
                    axis = p_hit.transform.InverseTransformDirection(p_hit.normal),
                    center = p_hit.transform.InverseTransformPoint(p_hit.point),
                    id = -1,
                    lines = new Vector3[] {},
                    radius = 0.5f,
                    type = Shape.Type.CIRCLE,
                };
            }
            
            if (m_hoveredShape != shape)
            {
                m_hoveredShape = shape;
                
                if (m_hoveredShape.lines.Length >= 3)
                {
                    m_destinationShapeMesh.gameObject.SetActive(true);
                    HoveredNewShape(p_hit.transform, m_hoveredShape);
                }
                else
                {
                    m_destinationShapeMesh.gameObject.SetActive(false);
                }
            }
            
            Gizmo hoveredGizmo = ShapeUtility.GetGizmoFromShape(shape, p_hit.transform);
            if (hoveredGizmo is not null)
            {
                m_gizmoController.DrawGizmo(hoveredGizmo);
            }

            if (m_selectedShapeGO != p_hit.transform.gameObject)
            {
                if (m_isSnapping)
                {
                    m_destinationGo = p_hit.transform.gameObject;
                    ShowDestinationGhost(shape, m_destinationGo);
                }
            }
            else
            {
                m_ghost?.SetActive(false);
                m_destinationShapeMesh.gameObject.SetActive(false);
                m_destinationGo = null;
                m_destinationShape = null;
                
                #if UNITY_ANDROID
                    if (m_selectedShape != null)
                    {
                        FirstClick(m_selectedShape, p_hit);
                    }
                #endif
            }
        }

        private void HoveredNewShape(Transform p_objectTransform,Shape p_shape)
        {
            Matrix4x4 localToWorldMatrix = p_objectTransform.localToWorldMatrix;

            Vector3 worldCenter = localToWorldMatrix.MultiplyPoint(p_shape.center);
            m_hoveredShapeWorldPoints = ShapeUtility.RetrieveShapePoints(p_shape, p_objectTransform.gameObject);
            Vector3 worldNormal = Vector3.Cross(m_hoveredShapeWorldPoints[0] - m_hoveredShapeWorldPoints[1], m_hoveredShapeWorldPoints[2] - m_hoveredShapeWorldPoints[1]);
            m_destinationShapeMesh.mesh = ShapeUtility.GetPlaneMesh(m_hoveredShapeWorldPoints, worldNormal, worldCenter);
            m_destinationShapeMesh.gameObject.SetActive(true);
        }

        private void ShowDestinationGhost(Shape p_shape, GameObject p_gameObject)
        {
            if (m_ghost == null)
            {
                return;
            }
            
            m_ghost.SetActive(true);
            
            if (m_destinationShape != p_shape || m_refreshGhost)
            {
                m_destinationShape = p_shape;

                Quaternion rotation = m_ObjectToBeSnapped.transform.rotation;
                Vector3 position = m_ObjectToBeSnapped.transform.position;
                
                m_ghost.transform.SetPositionAndRotation(position,rotation);
                
                Matrix4x4 ltwSelected = m_selectedShapeGO.transform.localToWorldMatrix;
                Matrix4x4 ltwHoverd = p_gameObject.transform.localToWorldMatrix;
                
                Vector3 worldSelectedAxis = ltwSelected.MultiplyVector(m_selectedShape.axis).normalized;
                Vector3 worldHoveredAxis = ltwHoverd.MultiplyVector(p_shape.axis).normalized;
                
                Quaternion rotationToAdd = Quaternion.FromToRotation(worldSelectedAxis,m_isInverted?worldHoveredAxis:-worldHoveredAxis);
                
                m_ghost.transform.rotation = rotationToAdd * rotation;
                
                Vector3 worldSelectedCenter = ltwSelected.MultiplyPoint(m_selectedShape.center);
                Vector3 offSet = worldSelectedCenter - m_ghost.transform.position;
                offSet = rotationToAdd * offSet;
                worldSelectedCenter = m_ghost.transform.position + offSet;
                Vector3 worldHoveredShapeCenter = ltwHoverd.MultiplyPoint(p_shape.center);
           
                m_ghost.transform.position = position + (worldHoveredShapeCenter - worldSelectedCenter); 

                m_refreshGhost = false;
            }
        }
        
        private void OnClick(UniversalRaycastHit p_hit)
        {
            if (p_hit.transform == null)
            {
                Reset();
                return;
            }

            Shape shape = m_toolsController.ShapeDetectionController.GetShape(p_hit);

            if (!m_isSnapping)
            {
                if (shape != null)
                {
                    FirstClick(shape, p_hit);
                }
                else
                {
                    Reset();
                }
            }
            else
            {
                SecondClick();
            }
        }

        private void FirstClick(Shape p_shape, UniversalRaycastHit p_hit)
        {
            m_isSnapping = true;
            
            m_selectedShape = p_shape;
            m_selectedShapeGO = p_hit.transform.gameObject;
            m_ObjectToBeSnapped = FindHighestParent(p_hit);
            
            m_startShapeMesh.mesh = m_destinationShapeMesh.mesh;
            m_startShapeMesh.gameObject.SetActive(true);
            
            if (m_ghost != null)
            {
                Destroy(m_ghost);
            }
            m_ghost = Instantiate(m_ObjectToBeSnapped, m_ObjectToBeSnapped.transform.parent, true);
            
            MeshRenderer[] renderers = m_ghost.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < renderers.Length; ++i)
            {
                Material[] materials = new Material[renderers[i].materials.Length];
                for (int j = 0; j < renderers[i].materials.Length; ++j)
                {
                    materials[j] = m_ghostMat;
                }
                renderers[i].materials = materials;
            }
            m_ghost.SetActive(false);
            
            
            SetLayerRecursively(m_ghost, LayerMask.NameToLayer("Ignore Raycast"));
            
            m_application.CursorSkinController.ToolTipText = "2. Select the face to snap the object onto";
        }

        private GameObject FindHighestParent(UniversalRaycastHit p_hit)
        {
            if (m_application.DataModel.Selection.GameObjects.Any())
            {
                foreach (GameObject f in m_application.DataModel.Selection.GameObjects)
                {
                    if (p_hit.transform.IsChildOf(f.transform))
                    {
                        return f;
                    }
                }
            }

            GameObject ret = p_hit.transform.gameObject;
            while ((ret.transform.parent != null) && ret.transform.parent.childCount == 1)
            {
                ret = ret.transform.parent.gameObject;
            }

            return ret;
        }
        
        private void SecondClick()
        {
            if (!m_ghost.activeSelf)
            {
                return;
            }

            m_ObjectToBeSnapped.transform.SetPositionAndRotation(m_ghost.transform.position,m_ghost.transform.rotation);
            m_application.DataModel.GetEntityFromObject(m_ObjectToBeSnapped).RefreshTransformHandler();
            
            m_toolsController.BackToSelection();
        }
        
        private void Init()
        {
            m_application.CursorSkinController.ToolTipText = "1. Select the face from the object to be snapped";
            m_toolsController.ToolAltered += OnToolAltered;
        }

        private void Reset()
        {
            m_toolsController.ToolAltered -= OnToolAltered;
            
            m_isSnapping = false;
            m_isInverted = false;
            
            m_selectedShapeGO = null;
            m_ObjectToBeSnapped = null;
            m_selectedShape = null;
            m_hoveredShape = null;
            
            m_hoveredShapeWorldPoints = null;
            m_destinationShape = null;
            m_destinationGo = null;
            
            m_startShapeMesh.gameObject.SetActive(false);
            m_destinationShapeMesh.gameObject.SetActive(false);
            
            if  (m_ghost != null)
            {
                Destroy(m_ghost);
                m_ghost = null;
            }
            
            if (m_gizmoController != null)
            {
                m_gizmoController.RemoveAllGizmos();
            }
        }
        
        private void SetLayerRecursively(GameObject p_go, int p_newLayer)
        {
            if (p_go == null)
            {
                return;
            }
            p_go.layer = p_newLayer;
            
            foreach (Transform child in p_go.transform) 
            {
                if (child == null)
                {
                    continue;
                }
                SetLayerRecursively(child.gameObject, p_newLayer);
            }
        }
        
        private void OnToolChanged(InteractiveTool p_interactiveTool)
        {
            if (p_interactiveTool == InteractiveTool.OBJECTSNAPPING)
            {
                Init();
            }
            else
            {
                Reset();
                m_objectSnappingToogle.SetOnWithoutNotify(false);
            }
        }
        
        private void OnToolAltered(AlterationType p_type)
        {
            if (p_type == AlterationType.INVERT)
            {
                if (!m_isSnapping || m_destinationGo == null ||  m_destinationShape == null)
                {
                    return;
                }
                m_isInverted = !m_isInverted;
                m_refreshGhost = true;
                
                ShowDestinationGhost(m_destinationShape, m_destinationGo);
            }
        }
        
        private void OnLauncherEntered()
        {
            if (m_gizmoController)
            {
                Destroy(m_gizmoController);
                m_gizmoController = null;
            }
        }

        public void OnDesignEntered()
        {
            if (m_gizmoController == null)
            {
                m_gizmoController = gameObject.AddComponent<GizmoController>();
                m_gizmoController.m_lineColor = m_gizmoColor;
            }
            
        }

        public void OnDesignExited()
        {}

        public void OnSimulationEntered()
        {}

        public void OnSimulationExited()
        {}
    }
}
