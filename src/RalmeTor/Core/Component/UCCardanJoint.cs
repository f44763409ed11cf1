/*
 * Maps a cardan-joint behaviour onto a CardanJoint client component, expressing its frame in
 * parent-body space and its angles in radians. Play-mode Configure and ConfigureInNoPlayMode share
 * ConfigureInternal, differing only in the flag passed to JointComponent.ConfigureJoint. The get
 * and set calls convert between the behaviour's degrees and the component's radians, and return
 * zero or do nothing while no component exists.
 */
using System;
using System.Threading.Tasks;
using xde.client.core;
using xde.client;
using xde.unity.math;
using UnityEngine;


namespace RalmeTor.Core.Component
{
  public class UCCardanJoint
    : UnityComponent<CardanJoint,XdeCardanJoint>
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

    public override void Configure()
    {
      ConfigureInternal(true);
    }

    private void ConfigureInternal(bool playMode)
    {
      JointComponent.ConfigureJoint(this, playMode);
      // Falls back to the behaviour's own transform; its right and up directions become axes U and
      // V, and its position becomes the center.
      var configTransform = this.m_behaviour.configurationTransform == null ?
          this.m_behaviour.transform : this.m_behaviour.configurationTransform;
      Vector3 axisu = configTransform.TransformDirection(Vector3.right);
      Vector3 axisv = configTransform.TransformDirection(Vector3.up);
      Vector3 point = configTransform.position;

      // With a parent body, center is turned into parent local space and multiplied by the
      // parent's lossy scale, and the axes are rotated into the parent frame; e.g. a parent turned
      // 90° about up maps world right (1,0,0) to local (0,0,1).
      if (this.m_behaviour.parentBody != null)
      {
        this.m_icc.p_center = this.m_behaviour.parentBody.transform.InverseTransformPoint(point);
        this.m_icc.p_center = Vector3.Scale(this.m_behaviour.parentBody.transform.lossyScale, this.m_icc.p_center);
        this.m_icc.p_axisU = Quaternion.Inverse(this.m_behaviour.parentBody.transform.rotation) * axisu;
        this.m_icc.p_axisV = Quaternion.Inverse(this.m_behaviour.parentBody.transform.rotation) * axisv;
      }
      else
      {
        this.m_icc.p_axisU = axisu;
        this.m_icc.p_axisV = axisv;
        this.m_icc.p_center = point;
      }
      this.m_icc.p_use_damping = this.m_behaviour.useDamping;
      this.m_icc.p_damping = this.m_behaviour.damping;
      // Angles and limits are kept in degrees on the behaviour and sent as radians, e.g. maxValueU
      // of 45 becomes about 0.785.
      this.m_icc.p_reference_angles = Mathf.Deg2Rad * this.m_behaviour.referenceAngles;
      this.m_icc.p_initial_angles = Mathf.Deg2Rad * this.m_behaviour.initialAngles;
      this.m_icc.p_initial_velocity = Mathf.Deg2Rad * this.m_behaviour.initialVelocity;
      this.m_icc.p_limitsU.use_min_limit = this.m_behaviour.useMinU;
      this.m_icc.p_limitsU.min_limit = Mathf.Deg2Rad * this.m_behaviour.minValueU;
      this.m_icc.p_limitsU.use_max_limit = this.m_behaviour.useMaxU;
      this.m_icc.p_limitsU.max_limit = Mathf.Deg2Rad * this.m_behaviour.maxValueU;

      this.m_icc.p_limitsV.use_min_limit = this.m_behaviour.useMinV;
      this.m_icc.p_limitsV.min_limit = Mathf.Deg2Rad * this.m_behaviour.minValueV;
      this.m_icc.p_limitsV.use_max_limit = this.m_behaviour.useMaxV;
      this.m_icc.p_limitsV.max_limit = Mathf.Deg2Rad * this.m_behaviour.maxValueV;
    }

    public async Task<Vector2> GetPosition()
    {
      if (this.m_icc == null)
        return Vector2.zero;

      Vector2 v;
      // Radians from the component return as degrees, e.g. (π/2, 0) becomes (90, 0).
      var i = await this.m_icc.call_getPositionsAsync();
      v = i;
      return Mathf.Rad2Deg * v;
    }

    public async Task SetPosition(Vector2 value)
    {
      if (this.m_icc == null)
        return;
      await this.m_icc.call_setPositionsAsync(Mathf.Deg2Rad * value);
    }

    public async Task SetVelocity(Vector2 value)
    {
      if (this.m_icc == null)
        return;
      await this.m_icc.call_setVelocityAsync(Mathf.Deg2Rad * value);
    }

    public Task CreateInNoPlayModeAsync(XdeClient client)
    {
      this.m_icc = (CardanJoint)client.CreateComponent(xde.client.core.CardanJoint.Type);
      return Task.FromResult((int)XC_RetType.XC_SUCCESS);
    }

    public void ConfigureInNoPlayMode()
    {
      ConfigureInternal(false);
    }
  }//UCCardanJoint
}
