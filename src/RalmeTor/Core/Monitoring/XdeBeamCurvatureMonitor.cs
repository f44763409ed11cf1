using System.Collections.Generic;
using Zenject;
using UnityEngine;
using xde.client.core;
using RalmeTor.Core.Component;

namespace RalmeTor.Core.Monitoring
{
  /// <summary>
  /// Read-only interface to obtain the curvatures of
  /// a circular beam.
  /// </summary>
  [AddComponentMenu("XDE/Monitoring/Xde Beam Curvature Monitor")]
  public class XdeBeamCurvatureMonitor : XdeBehaviour
  {
    [Inject]
    private UCBeamCurvatureMonitor m_component = null;
    public override IUnityComponent UnityComponent { get { return m_component; } }

    /// <summary> Circular beam to monitor </summary>
    public XdeCircularBeam beam;

    /// <summary>
    /// Control the display of curvature indicator gizmos.
    /// </summary>
    [HideInInspector]
    public bool showGizmos = false;

    /// <summary>
    /// Curvature gizmo drawing scale factor (use the scene view to see the gizmos)
    /// </summary>
    [HideInInspector]
    public float gizmoScale = 0.5f;

    /// <summary>
    /// Curvature of the beam nodes. Their magnitude is the inverse
    /// of the curvature radius.
    /// </summary>
    [Tooltip("Curvature of the beam nodes. Their magnitude is the inverse of the curvature radius")]
    [ReadOnly]
    public List<Vector3> curvatures = new List<Vector3>();

    [Inject]
    private void Register()
    {
      // Only behaviours enabled in the hierarchy at injection are registered with the component.
      if (EnabledInHierarchy(this))
        m_component.RegisterBehaviour(this);
    }

    /// <summary>
    /// Reset the attributes
    /// </summary>
    public void Reset()
    {
      beam = GetComponent<XdeCircularBeam>();
    }

    /// <summary>
    /// Draw the beam curvature indicators as gizmos
    /// </summary>
    private void OnDrawGizmosSelected()
    {
      if (!showGizmos || beam == null)
      {
        return;
      }

      // Curvatures stay empty until the monitor has read data, so nothing is drawn before that.
      if (curvatures.Count == 0)
      {
        return;
      }

      var poses = beam.GraphicalPositions;

      Gizmos.color = Color.cyan;
      for (int k = 0; k < curvatures.Count; k++)
      {
        Vector3 c = curvatures[k];
        // Curvature k is drawn at beam position k; the beam must have at least as many positions
        // as curvatures.
        Vector3 p = poses[k].position;
        // Line length is the curvature magnitude times gizmoScale; example: radius 2 gives 0.5,
        // times 0.5 gives 0.25.
        Gizmos.DrawLine(p, p + gizmoScale * c);
      }
    }
  }
}
