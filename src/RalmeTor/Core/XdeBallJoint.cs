/*
 * Ball joint behaviour. It holds editable settings: a center in configurationTransform's space, an
 * initial angular velocity in degrees per second, and rotation damping. It registers an injected
 * UCBallJoint when active and forwards orientation and velocity reads and writes to it. To restore
 * saved simulation state, ApplySerializedState deserializes a ball_joint_state from a byte buffer
 * at a given offset and passes it to ApplyState, which copies the stored velocity into
 * initialVelocity. A resolve-only component is created by GetComponentForResolve and read back by
 * GetClientComponentForResolve.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

using xde.unity.math;
using xde.client.core;

using RalmeTor.Core;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core
{
  [AddComponentMenu("XDE/Joints/Xde Ball Joint")]
  public class XdeBallJoint : XdeJoint,
    IXdeStateLoader,
    IXdeEditorBehaviour
  {
    /* What UnitJoint use internally and returns through the 'Component' property */
    [Inject]
    UCBallJoint m_component;

    [Tooltip("Joint center is specified in this transform's space")]
    public Transform configurationTransform;
    public Vector3 center;

    [InspectorButton("AddPickAxisButton", "IsPickAxisButtonEnabled")]
    public bool pickAxis;
    
    [Tooltip("[degree/s]")]
    public Vector3 initialVelocity;
    public double rotationDamping;

    [Inject]
    void Register()
    {
      if(EnabledInHierarchy(this))
      {
        m_component.RegisterBehaviour(this);
        base.Register(m_component);
      }
    }

    public UCBallJoint Component
    {
      get {return  m_component;}
    }

    public override bool IsAlwaysReduced() => false;

    /// <summary>
    /// Reduced features are reported only when damping is nonzero. IsAlwaysReduced is false, so the
    /// joint is never reduced unconditionally.
    /// </summary>
    public override bool HasReducedFeatures() => rotationDamping != 0 ? true : false;

    void Reset()
    {
      base.Reset();
      // By default the center is expressed in this object's own local space.
      configurationTransform =gameObject.transform;
    }

    public async Task<Quaternion> GetPositionAsync()
    {
      // Returns identity when the component or its client is missing, so such a result looks the
      // same as a real identity orientation.
      if (m_component!=null && m_component.ClientComponent!=null)
        return await m_component.GetPosition();
      return Quaternion.identity;
    }

    public async void SetPosition(Quaternion value)
    {
       await SetPositionAsync(value);
    }

    public async Task SetPositionAsync(Quaternion value)
    {
        await m_component.SetPosition(xde.unity.math.Quaterniond.CastAndNormalize(value));
    }

    public async void SetVelocities(Vector3 value)
    {
       await SetVelocitiesAsync(value);
    }

    public async Task SetVelocitiesAsync(Vector3 value)
    {
        await m_component.SetVelocities(value);
    }

    #region resolve

    UCBallJoint m_component_for_resolve;

    public UCBallJoint ComponentForResolve
    {
      get { return m_component_for_resolve;}
    }
    
    public override xde.client.IClientComponent GetClientComponentForResolve()
    {
      return m_component_for_resolve.ClientComponent;
    }

    public IUnityEditorComponent GetComponentForResolve()
    {
      m_component_for_resolve = new UCBallJoint();
      m_component_for_resolve.RegisterBehaviour(this);
      return m_component_for_resolve;
    }
    #endregion 

    public bool ApplyState(object o,bool apply_velocity)
    {
      // Matches the exact state type only. For any other state object it returns false and leaves
      // initialVelocity unchanged.
      if(o.GetType() == typeof(xde_types.core.ball_joint_state))
      {
        xde_types.core.ball_joint_state s = (xde_types.core.ball_joint_state)o;
        if (apply_velocity)
        {
          Vector3 vel = (Vector3)s.velocity;
          // The stored velocity is in radians per second and the field is in degrees per second.
          // For example, (0, π, 0) becomes (0, 180, 0).
          initialVelocity = Mathf.Rad2Deg * vel;
        }
        else
          initialVelocity = Vector3.zero;
        return true;
      }
      return false;
    }

    public int ApplySerializedState(byte[] src,int offset,bool apply_velocity)
    {
       // default_value supplies the struct that deserialize fills. The returned offset points past
       // the consumed bytes, so a following record can be read from there.
       xde_types.core.ball_joint_state s =  xde_types.core.xde_ball_joint_state.default_value();
      int new_offset = xde_types.core.xde_ball_joint_state.deserialize(src, ref s,offset);
      ((IXdeStateLoader)this).ApplyState(s,apply_velocity);
      return new_offset;
    }
  }
}
