using Zenject;
using UnityEngine;
using xde.unity.math;
using RalmeTor.Core.Component;

namespace RalmeTor.Core.Monitoring
{
  /// <summary>
  /// Read-only interface to obtain the velocities of a
  /// circular beam.
  /// </summary>
  [AddComponentMenu("XDE/Monitoring/Xde Beam Velocity Monitor")]
  public class XdeBeamVelocityMonitor : XdeBehaviour
  {
    [Inject]
    private UCBeamVelocityMonitor m_component = null;
    public override IUnityComponent UnityComponent { get { return m_component; } }

    /// <summary> Circular beam to monitor </summary>
    public XdeCircularBeam beam;


    /// <summary>
    /// Velocities of the beam nodes. Angular velocity is in *radian*,
    /// Linear velocity is in meters.
    /// </summary>
    [Tooltip("Velocities of the beam nodes. Angular velocity is in *radian*, Linear velocity is in meters")]
    [ReadOnly]
    public Twist[] velocities;

    [Inject]
    private void Register()
    {
      // Only behaviours enabled in the hierarchy at injection are registered.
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
  }
}
