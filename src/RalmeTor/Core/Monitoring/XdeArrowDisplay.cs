using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using xde_types;
using xde_types.core;

namespace RalmeTor.Core.Monitoring
{
  ///
  /// \brief \& Contact point layer pair monitoring
  ///
  [AddComponentMenu("")]
  [System.Obsolete("Use XdeContactsDisplay instead")]
  public class XdeArrowDisplay : MonoBehaviour
  {
    /// <summary>
    /// Largest instance count drawn per DrawMeshInstanced call; longer lists are split in batches
    /// of this size.
    /// </summary>
    private const int maxBatchSize = 1023;
    public XdeLayers layers;

    /// <summary>
    /// contact tolerance distance, should be set to Gauss Seidel tolerance.
    /// </summary>
    [Tooltip("contact tolerance distance, should be set to Gauss Seidel tolerance.")]
    public float tolerance = 1e-5f;

    /// <summary>
    /// deprecated
    /// </summary>
    [FormerlySerializedAs("kSize"), System.Obsolete("scale is now obsolete and unused. Use dedicated scaling attributes or Scale property instead")]
    public float scale = 0.05f;

    /// <summary>
    /// Copy the obsolete scale into the dedicated scaling attributes
    /// </summary>
    [InspectorButton("ResetToScale", BUTTON_CONDITION.NONE)]
    public bool affectObsoleteScaleToDedicatedOnes;

	  public enum ArrowSizingMethod
    {
      Fixed,
      ForceBased
    };
    public ArrowSizingMethod size = ArrowSizingMethod.Fixed;

    /// <summary>
    /// scale of arrows for currently active contact in violation with the tolerance distance
    /// </summary>
    [Tooltip("scale of arrows for currently active contact in violation with the tolerance distance")]
    public float scaleViolated = 0.05f;

    /// <summary>
    /// Scale of arrows for currently active contacts within the tolerance distance
    /// </summary>
    [Tooltip("Scale of arrows for currently active contacts within the tolerance distance")]
    public float scaleActive = 0.05f;

    /// <summary>
    /// Scale of contact arrows for inactive contacts
    /// </summary>
    [Tooltip("Scale of contact arrows for inactive contacts")]
    public float scaleInactive = 0.05f;

    /// <summary>
    /// Scale for all the contact arrows
    /// Setting this to any value will override other scaling options 
    /// </summary>
    public float Scale
    {
      // Write only; assigns the same scale to all three contact states.
      set
      {
        scaleViolated = value;
        scaleActive   = value;
        scaleInactive = value;
      }
    }

    /// <summary>
    /// deprecated
    /// </summary>
    [System.Obsolete("material is now obsolete and unused. Use dedicated materials attributes or Materials property instead")]
    [HideInInspector]
    public Material material;

    public bool showI = true;
    public bool showJ = true;

    /// <summary>
    /// Material to use for contact arrows violating or on the tolerance
    /// distance
    /// </summary>
    public Material materialViolated;
    /// <summary>
    /// Material to use for active contact arrows
    /// </summary>
    public Material materialActive;
    /// <summary>
    /// Material to use for inactive contact arrows
    /// </summary>
    public Material materialInactive;

    /// <summary>
    /// Materials to use for all the contact arrows
    /// Setting this to any material will override other materials attributes
    /// </summary>
    public Material Materials
    {
      set
      {
        // Each state gets its own copy, so later colour changes on one do not affect the others.
        materialViolated = new Material(value);
        materialActive   = new Material(value);
        materialInactive = new Material(value);
      }
    }

    private bool supportsInstancing = true;
    private Mesh arrowMesh;

    private List<Matrix4x4> mArrowIViolated = new List<Matrix4x4>();
    private List<Matrix4x4> mArrowIActive   = new List<Matrix4x4>();
    private List<Matrix4x4> mArrowIInactive = new List<Matrix4x4>();
    private List<Matrix4x4> mArrowJViolated = new List<Matrix4x4>();
    private List<Matrix4x4> mArrowJActive   = new List<Matrix4x4>();
    private List<Matrix4x4> mArrowJInactive = new List<Matrix4x4>();

    /// <summary>
    /// Make the mesh, material and size settings be consistent with the current default parameters
    /// </summary>
    private void ResetToScale()
    {
      Scale = scale;
    }
    private void ResetMaterial()
    {
      // An old single material is copied into the three state materials and cleared.
      if (material != null)
      {
        materialViolated = new Material(material);
        materialActive   = new Material(material);
        materialInactive = new Material(material);
        material = null;
      }

      // If the shader loads it replaces whatever was set above with red, yellow and green
      // instanced materials.
      Shader shader = Resources.Load("ContactArrowShader") as Shader;
      if (shader != null)
      {
        materialViolated = new Material(shader);
        materialActive   = new Material(shader);
        materialInactive = new Material(shader);
        materialViolated.SetColor("_Color", Color.red);
        materialActive.SetColor("_Color", Color.yellow);
        materialInactive.SetColor("_Color", Color.green);
        materialViolated.enableInstancing = true;
        materialActive.enableInstancing = true;
        materialInactive.enableInstancing = true;
      }
    }

    private void Reset()
    {
      layers = GetComponent<XdeLayers>();
      ResetMaterial();
    }

    private XdeScene scene;

    ///
    ///\brief 
    ///
    /// Called only once
    ///
    private void Start()
    {
      scene = FindObjectOfType<XdeScene>();

      // Without instancing support Update draws nothing.
      supportsInstancing = SystemInfo.supportsInstancing;

      if (materialViolated == null)
      {
        ResetMaterial();
      }

      // The arrow prefab must exist in Resources; a missing one makes the following line throw.
      GameObject arrow = Resources.Load("ContactArrow") as GameObject;
      arrowMesh = arrow.GetComponent<MeshFilter>().sharedMesh;
      if (layers == null)
      {
        Debug.LogWarning("XdeArrowDisplay : no layer");
        return;
      }
    }

    private void Draw(List<Matrix4x4> list, Material material)
    {
      // Example: 2500 arrows draw as batches of 1023, 1023 and 454.
      if (list.Count < maxBatchSize)
      {
        Graphics.DrawMeshInstanced(arrowMesh, 0, material, list);
        return;
      }

      int count = list.Count;
      int index = 0;
      while (count > maxBatchSize)
      {
        var batch = list.GetRange(index, maxBatchSize);
        count -= maxBatchSize;
        index += maxBatchSize;
        Graphics.DrawMeshInstanced(arrowMesh, 0, material, batch);
      }
      var last_batch = list.GetRange(index, count);
      Graphics.DrawMeshInstanced(arrowMesh, 0, material, last_batch);
    }

    ///
    /// \brief \& method to update contact display
    ///
    private void Update()
    {
      if (layers == null)
      {
        return;
      }

      if(!supportsInstancing)
      {
        return;
      }

      // Arrows are rebuilt from scratch every frame from the latest contact points.
      contact_events matrix = layers.LayerMatrix.ContactPoints;

      if (matrix == null)
      {
        return;
      }

      if (!showI && !showJ)
        return;

      Vector3 scaleVec = new Vector3();
      mArrowIViolated.Clear();
      mArrowIActive.Clear();
      mArrowIInactive.Clear();
      mArrowJViolated.Clear();
      mArrowJActive.Clear();
      mArrowJInactive.Clear();
      for (int layerpairId = 0; layerpairId < matrix.layer_pairs.Count; layerpairId++)
      {
        contact_layerpair layerpair = matrix.layer_pairs[layerpairId];
        for (int bodypairId = 0; bodypairId < layerpair.body_pairs.Count; bodypairId++)
        {
          contact_bodypair bodypair = layerpair.body_pairs[bodypairId];
          for (int contactId = 0; contactId < bodypair.points.Count; contactId++)
          {
            contact_point contact = bodypair.points[contactId];

            var relative_scale = 1.0f;
            if (size == ArrowSizingMethod.ForceBased)
            {
              // With Gauss Seidel the normal force is used, otherwise penetration times penalty
              // stiffness; either is clamped to 0..1, so ForceBased arrows never exceed the fixed
              // size.
              relative_scale
                = Mathf.Clamp(scene.engine == collision_solver.LMD
                              ? contact.n_force
                              : contact.gap < 0.0f ? -contact.gap * (float)scene.contactPenaltyStiffness : 0.0f,
                              0.0f,
                              1.0f);
            }

            //Contact state is defined by solver tolerance
            List<Matrix4x4> arrows = mArrowIActive;
            // Gap above tolerance is inactive, within plus or minus tolerance is active, below
            // minus tolerance is violated.
            if (contact.gap > tolerance)
            {
              arrows = mArrowIInactive;
              scaleVec = new Vector3(scaleInactive * relative_scale,
                                     scaleInactive * relative_scale,
                                     scaleInactive * relative_scale);
            }
            else if (contact.gap > -tolerance)
            {
              scaleVec = new Vector3(scaleActive * relative_scale,
                                     scaleActive * relative_scale,
                                     scaleActive * relative_scale);
            }
            else
            {
              arrows = mArrowIViolated;
              scaleVec = new Vector3(scaleViolated * relative_scale,
                                     scaleViolated * relative_scale,
                                     scaleViolated * relative_scale);
            }

            if (showI)
            {
              // Each arrow at one contact point faces along the other body's normal.
              arrows.Add(Matrix4x4.TRS(contact.a_i,
                          Quaternion.LookRotation(contact.n_j), scaleVec));
            }

            if (showJ)
            {
              arrows.Add(Matrix4x4.TRS(contact.a_j,
                          Quaternion.LookRotation(contact.n_i), scaleVec));
            }
          }
        }
      }

      Draw(mArrowIViolated, materialViolated);
      Draw(mArrowJViolated, materialViolated);
      Draw(mArrowIActive,   materialActive);
      Draw(mArrowJActive,   materialActive);
      Draw(mArrowIInactive, materialInactive);
      Draw(mArrowJInactive, materialInactive);
    }
  }
}
