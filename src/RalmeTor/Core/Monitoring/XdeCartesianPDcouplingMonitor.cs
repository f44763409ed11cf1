using Zenject;
using UnityEngine;
using xde.unity.math;
using RalmeTor.Core.Component;

namespace RalmeTor.Core.Monitoring
{
  ///
  /// \brief \& Monitoring of the Cartesian PD coupling
  ///
  /// The monitoring consists in querying the generalized wrench of the 
  /// coupling between the "Current Position" and "Target Position" bodies,
  /// corrected by the PD.
  /// This wrench is expressed in the "Current position" frame, and output in
  // Unity coordinate system (left handed).
  [RequireComponent(typeof(XdeCartesianPDcoupling))]
  [AddComponentMenu("XDE/Bodies/Xde Cartesian PD Coupling Monitor")]
  public class XdeCartesianPDcouplingMonitor : XdeBehaviour
  {
    [Inject]
    private UCCartesianPDCouplingMonitor m_component = null;

    /// \& Cartesian PD Coupling
    public XdeCartesianPDcoupling   coupling;

    /// \& Wrench of the cartesian PD coupling
    [ReadOnly]
    public Wrench wrench;

    [Inject]
    private void Register()
    {
      // A monitor disabled when injected is never registered and its wrench is not updated.
      if (EnabledInHierarchy(this))
        m_component.RegisterBehaviour(this);
    }

    public UCCartesianPDCouplingMonitor Component { get { return m_component; } }
    public override IUnityComponent UnityComponent { get { return m_component; } }

    private void Reset()
    {
      // Keeps an explicitly assigned coupling; otherwise takes the one required on this object.
      if (coupling == null)
      {
        coupling = GetComponent<XdeCartesianPDcoupling>();
      }
    }
  }
}
