/*
 * Maps a ball-joint behaviour onto a BallJoint client component and forwards position and velocity
 * calls to it. Play-mode Configure and ConfigureInNoPlayMode share ConfigureInternal, differing
 * only in the flag passed to JointComponent.ConfigureJoint, and need the component to exist first.
 */
using System;
using System.Threading.Tasks;
using xde.client.core;
using xde.client;
using xde.unity.math;
using UnityEngine;

namespace RalmeTor.Core.Component
{
  public class UCBallJoint
    : UnityComponent<BallJoint,XdeBallJoint>
    , IJointComponent
    , IUnityEditorComponent
  {
    public Joint Joint
    {
      get
      {
        return this.m_icc;
      }
    }

    private void ConfigureInternal(bool playMode)
    {
      JointComponent.ConfigureJoint(this, playMode);

      // Without a configuration transform, center is taken as parent-local and only scaled, e.g.
      // center (1,0,0) under parent lossy scale (2,2,2) becomes (2,0,0); with one, center goes to
      // world space, then into parent local space, then is scaled.
      if (this.m_behaviour.configurationTransform == null)
      {
        if (this.m_behaviour.parentBody!=null)
          this.m_icc.p_center=Vector3.Scale(this.m_behaviour.parentBody.transform.lossyScale, this.m_behaviour.center);
        else
          this.m_icc.p_center=this.m_behaviour.center;
      }
      else
      {
        var p = this.m_behaviour.configurationTransform.TransformPoint(this.m_behaviour.center);
        if (this.m_behaviour.parentBody!=null)
        {
          this.m_icc.p_center=this.m_behaviour.parentBody.transform.InverseTransformPoint(p);
          this.m_icc.p_center=Vector3.Scale(this.m_behaviour.parentBody.transform.lossyScale, this.m_icc.p_center);
        }
        else
          this.m_icc.p_center=p;
      }

      this.m_icc.p_rotation_damping = this.m_behaviour.rotationDamping;
      // initialVelocity is held in degrees and sent in radians, e.g. 90 becomes about 1.571.
      this.m_icc.p_initial_velocity = Mathf.Deg2Rad* this.m_behaviour.initialVelocity;
    }

    public override void Configure()
    {
      ConfigureInternal(true);
    }

    public async Task<Quaternion> GetPosition()
    {
      // The quaternion from the server is cast and normalized before it is returned.
      return Quaterniond.CastAndNormalize(await this.m_icc.call_getPositionAsync());
    }

    public async Task SetPosition(Quaterniond value)
    {
      await this.m_icc.call_setPositionAsync(value);
    }

    public async Task SetVelocities(Vector3 value)
    {
      await this.m_icc.call_setVelocitiesAsync(value);
    }

    public Task CreateInNoPlayModeAsync(XdeClient client)
    {
      this.m_icc = (BallJoint)client.CreateComponent(xde.client.core.BallJoint.Type);
      return Task.FromResult((int)XC_RetType.XC_SUCCESS);
    }

    public void ConfigureInNoPlayMode()
    {
      ConfigureInternal(false);
    }

  }//UCBallJoint
}
