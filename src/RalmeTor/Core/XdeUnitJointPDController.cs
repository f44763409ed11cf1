using System.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace RalmeTor.Core
{
  /** Drive a unit joint value using a PD controller on position and velocity.
  */
  [AddComponentMenu("XDE/Joints/Xde Unit Joint PD Controller")]
  public class XdeUnitJointPDController : XdeBehaviour, IXdeStateLoader
  {
    [Inject] RalmeTor.Core.Component.UCUnitJointPDController m_component;
    
      /*! The target unit joint.
      */
    public XdeUnitJoint targetJoint;
    [HideInInspector]
    public xde_types.core.coupling_mode mode;

    //* The desired position.
    [HideInInspector]
    public double desiredPosition;

    //* The desired velocity.
    [HideInInspector]
    public double desiredVelocity;

    //* The proportional gain applied to the position error.
    [HideInInspector]
    public double proportionalGain;

    //* The derived gain applied to the velocity error.
    [HideInInspector]
    public double derivedGain;
    
    //* The initial value of desiredPosition.
    [HideInInspector]
    public double initialDesiredPosition;

    /*! Enable/disable the PD controller at starting of simulation.
    If false, the joint won't move at all until it has been enabled
    from code, by calling one of the EnableControl methods.
    */
    [HideInInspector]
    public bool enableOnStart = true;

    /// <summary>
    /// Mirrors the requested state. It is set from enableOnStart at injection.
    /// </summary>
    private bool controlEnabled = false;

    public override RalmeTor.Core.Component.IUnityComponent UnityComponent
    {
      get
      {
        return m_component;
      }
    }

    public RalmeTor.Core.Component.UCUnitJointPDController Component
    {
      get
      {
        return m_component;
      }
    }

    [Inject]
    private void Register() 
    {
      if(XdeBehaviour.EnabledInHierarchy(this))
        m_component.RegisterBehaviour(this);
      controlEnabled = enableOnStart;
    }
                    
    private void Reset() 
    {
      targetJoint = GetComponent<XdeUnitJoint>();
    }

    // Returns true if the control is enabled
    public bool ControlEnabled {get {return controlEnabled;}}

    public async void EnableControl(bool value)
    {
      await EnableControlAsync(value);
    }
                    
    public async System.Threading.Tasks.Task EnableControlAsync(bool value)
    {
      // Without a component the request is ignored, and controlEnabled is left unchanged.
      if (m_component != null)
      {
        controlEnabled = value;
        if (value)
          await m_component.EnableControl();        
        else
          await m_component.DisableControl();
      }
    }

    /// <summary>
    /// Stores both targets before Write so the component reads consistent values. Nothing is stored
    /// when there is no component.
    /// </summary>
    public void Write(double desiredPosition, double desiredVelocity)
    {
      if (m_component != null)
      {
        this.desiredPosition = desiredPosition;
        this.desiredVelocity = desiredVelocity;
        m_component.Write();
      }
    }

    // Sets the gains of the PD controller applied to the joint. This function
    // has no effect if the joint is not connected to the physic simulation.
    public async void SetGains(double proportionalGain, double derivedGain)
    {
      await SetGainsAsync(proportionalGain, derivedGain);
    }

    public async Task SetGainsAsync(double proportionalGain, double derivedGain)
    {
      // The gains are stored even without a component, so they are kept for when the controller
      // connects.
      this.proportionalGain = proportionalGain;
      this.derivedGain = derivedGain;
      if (m_component != null)
        await m_component.SetGains(this.proportionalGain, this.derivedGain);
    }

    
    // Sets the desired position enslaved by this controller.
    // Don't set the value directly in this.desiredPosition, because the value won't be propagated if
    // write() is called afterwards.
    public void WriteDesiredPosition(double value)
    {
      Write(value, desiredVelocity);
    }

    // Sets the desired velocity enslaved by this controller.
    // Don't set the value directly in this.desiredVelocity, because the value won't be propagated if
    // write() is called afterwards.
    public void WriteDesiredVelocity(double value)
    {
      Write(desiredPosition, value);
    }

    // Sets the proportional gain Kp. Cannot be called if the controller is not connected to
    // the simulation.
    public void SetProportionalGain(double value)
    {
      // Uses the async void wrapper, so the call returns before the simulation applies the gains.
      SetGains(value, derivedGain);
    }

    // Sets the derived gain Kd. Cannot be called if the controller is not connected to
    // the simulation.
    public void SetDerivedGain(double value)
    {
      SetGains(proportionalGain, value);
    }
    
    
    /// <summary>
    /// Returns true when the state type matches, even if no target joint exists to apply it to.
    /// Positions and velocities are divided by the joint Scale to convert simulation units into the
    /// stored values.
    /// </summary>
    public bool ApplyState(object o, bool apply_velocity)
    {
      if (o.GetType()==typeof(xde_types.core.unit_joint_PD_state))
      {
        if (targetJoint == null)
          return true;
        xde_types.core.unit_joint_PD_state state = (xde_types.core.unit_joint_PD_state)o; 
        enableOnStart = state.enabled;
        desiredPosition = state.desired_position/targetJoint.Scale;
        desiredVelocity = state.desired_velocity/targetJoint.Scale;
        proportionalGain =state.Kp;
        derivedGain = state.Kd;
        // Divided by Scale, like desiredPosition.
        initialDesiredPosition = state.initial_desired_position/targetJoint.Scale;
        return true;
      }
      return false;
    }
    
    public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
    {
      xde_types.core.unit_joint_PD_state state = xde_types.core.xde_unit_joint_PD_state.default_value();
      int sizes = xde_types.core.xde_unit_joint_PD_state.deserialize(src, ref state, offset);
      // The returned byte count lets callers move on to the next serialized state.
      ApplyState(state, apply_velocity);
      return sizes;      
    }
  }
}
