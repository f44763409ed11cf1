/*
 * Builds the visual indicators for the robot monitor display on the same object. On Start it
 * creates a child "Robot Monitor Display" carrying a SerializerCuller and fills the display's
 * seven indicator slots with spheres and arrows, each with its own transparent material. Any
 * previous child is destroyed first, and OnDestroy removes the child together with the indicators.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Control;

namespace RalmeTor.Studio
{
  public class XdeControlRobotMonitorComplement : MonoBehaviour
  {
    /// <summary>
    /// Filled by Reset when added in the editor, or by Awake if still empty; it must be set before
    /// Start runs.
    /// </summary>
    public XdeControlRobotMonitorDisplay monitorDisplay;
    private GameObject displayGO;

    void Reset()
    {
      monitorDisplay = GetComponent<XdeControlRobotMonitorDisplay>();
    }
    
    void Awake()
    {
      if (monitorDisplay == null)
      {
        monitorDisplay = GetComponent<XdeControlRobotMonitorDisplay>();
      }
    }

    void Start()
    {
      CreateRobotMonitorDisplayObjects();
    }

    void CreateRobotMonitorDisplayObjects()
    {
      // Clean display game object
      if(displayGO)
        DestroyImmediate(displayGO);
      
      // Create display graphics elems for xde hierarchy
      displayGO = new GameObject("Robot Monitor Display");
      displayGO.transform.parent = transform;
      // The culler is added to the generated child object, not to this object.
      displayGO.AddComponent<SerializerCuller>();
 
      monitorDisplay.manipIndicator          = CreateSphere();
      monitorDisplay.massIndicator           = CreateSphere();
      monitorDisplay.effortIndicator         = CreateArrow();
      monitorDisplay.projectedMassIndicator  = CreateArrow();
      monitorDisplay.kineticEnergyIndicator  = CreateSphere();
      monitorDisplay.toolFrameVelocityIndicator = CreateArrow();
      monitorDisplay.forcePolytopeIndicator  = CreateSphere();
    }

    void OnDestroy()
    {
      if(displayGO)
        DestroyImmediate(displayGO);
    }

    MeshRenderer CreateSphere()
    {
      GameObject refGO = GameObject.CreatePrimitive(PrimitiveType.Sphere);
      // The collider is removed so indicator spheres do not collide with anything.
      DestroyImmediate(refGO.GetComponent<SphereCollider>());
      refGO.transform.parent = displayGO.transform;
      MeshRenderer meshRdr = refGO.GetComponent<MeshRenderer>();
      meshRdr.material = new Material(Shader.Find("Transparent/Diffuse"));
      return meshRdr;
    }

    MeshRenderer CreateArrow()
    {
      // Clones the "VelocityArrow" prefab from a Resources folder; the clone's root must carry a
      // MeshRenderer.
      GameObject refGO = Instantiate(Resources.Load<GameObject>("VelocityArrow"));
      refGO.transform.parent = displayGO.transform;
      MeshRenderer meshRdr = refGO.GetComponent<MeshRenderer>();
      meshRdr.material = new Material(Shader.Find("Transparent/Diffuse"));
      return meshRdr;
    }
  }
}
