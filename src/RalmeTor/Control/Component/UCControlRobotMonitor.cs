/*
 * Binds a robot-monitor behaviour to its client component, which works on one body of a model.
 * Configure sends the model, the body, the torque limits and the force-polytope flag. Each Write
 * pushes a tool frame and a motion direction, but only when the injected config marks this client
 * as primary. Each Read pulls manipulability and mass eigen data, kinetic energy, effective mass,
 * frame velocity, forces and the force-polytope mesh into the behaviour. The eigen and mesh
 * containers are fields reused on every Read. The async methods change torque limits or polytope
 * computation remotely and return without a call before the client component exists.
 */
using xde.client.control;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using UnityEngine;
using System.Threading.Tasks;
using xde.unity.math;
using Zenject;
using XdeNetwork;
using System.Collections.Generic;
using System;

namespace RalmeTor.Control.Component
{
  public class UCControlRobotMonitor :
  UnityComponent<RobotMonitor, XdeControlRobotMonitor>
  {
    /// <summary>
    /// Injected by Zenject; if it is absent, both Write steps send nothing.
    /// </summary>
    [Inject]
    ClientConfig m_config;

    // keep them to avoid allocation pb
    xde_types.vector_double manipEigenValues = new xde_types.vector_double();
    xde_types.vector_vector3f manipEigenVectors = new xde_types.vector_vector3f();
    xde_types.vector_double massEigenValues = new xde_types.vector_double();
    xde_types.vector_vector3f massEigenVectors = new xde_types.vector_vector3f();
    xde_types.mesh_batch force_polytope = new xde_types.mesh_batch();

    //  =================================
    //  Implementation
    //  =================================
    public override void Configure()
    {
      m_icc.model = m_behaviour.model.Component.ClientComponent;
      m_icc.body = m_behaviour.body.Component;
      m_icc.p_default_max_torque = m_behaviour.defaultMaxTorque;
      m_icc.p_max_torques.data.Clear();
      // ConvertTorques leaves out bodies that are not enabled in the hierarchy.
      m_icc.p_max_torques = ConvertTorques(m_behaviour.maxTorques);
      m_icc.p_compute_force_polytope = m_behaviour.ComputeForcePolytope;


    }

    public override void Write()
    {
      WriteFrame();
      WriteMotionDirection();
    }

    public void WriteFrame()
    {
      // Non-primary clients skip this write entirely.
      if ((m_icc != null) && (m_config != null) && m_config.isPrimary)
      {
        if (m_behaviour.toolFrame != null)
          m_icc.write_frame(Displacementd.FromTransformWorld(m_behaviour.body.transform).inverse * Displacementd.FromTransformWorld(m_behaviour.toolFrame), false);
        else
          m_icc.write_frame(Displacementd.identity, false);
      }
    }

    public void WriteMotionDirection()
    {
      if ((m_icc != null) && (m_config != null) && m_config.isPrimary)
      {
        // With no sensor frame the direction stays the zero vector.
        Vector3 forward = Vector3.zero;
        if (m_behaviour.sensorFrame != null)
          forward = m_behaviour.sensorFrame.forward;
        if (m_behaviour.toolFrame != null)
          m_icc.write_motion_direction((Vector3d)(Displacement.FromTransformWorld(m_behaviour.toolFrame).inverse.rotation * forward), false);
        else
          m_icc.write_motion_direction((Vector3d)(Displacement.FromTransformWorld(m_behaviour.body.transform).inverse.rotation * forward), false);
      }
    }

    public override void Read()
    {
      // Each buffer is filled by ref first and its contents are then handed to the behaviour.
      m_icc.read_manipulability_eigenvalues(ref manipEigenValues);
      m_behaviour.manipulatibilityEigenValues = manipEigenValues.data;

      m_icc.read_manipulability_eigenvectors(ref manipEigenVectors);
      m_behaviour.manipulatibilityEigenVectors = manipEigenVectors.positions;

      m_icc.read_mass_eigenvalues(ref massEigenValues);
      m_behaviour.massEigenValues = massEigenValues.data;

      m_icc.read_mass_eigenvectors(ref massEigenVectors);
      m_behaviour.massEigenVectors = massEigenVectors.positions;

      m_icc.read_kinetic_energy(ref m_behaviour.kineticEnergy);

      m_icc.read_effective_mass(ref m_behaviour.effectiveMass);

      m_icc.read_frame_velocity(ref m_behaviour.toolFrameVelocity);

      // The first value is the maximum force overall; the second is the maximum along the motion
      // direction that Write sent.
      m_icc.read_max_force(ref m_behaviour.maxEffectiveEffort);
      m_icc.read_max_force_in_motion_direction(ref m_behaviour.effectiveEffort);


      // Force polytope export
      m_icc.read_force_polytope(ref force_polytope);
      // The polytope arrives as a mesh of vertices and triangle indices.
      m_behaviour.forcePolytopeVertices = force_polytope.vertices;
      m_behaviour.forcePolytopeFacets = force_polytope.triangles;
    }
    //  =================================

    //  =================================
    //  Methods
    //  =================================

    public async Task SetMaxTorques(List<XdeControlRobotMonitor.PairRBDouble> maxTorques)
    {
      if (m_icc == null)
        return;
      await m_icc.call_setMaxTorquesAsync(ConvertTorques(maxTorques));
    }

    private xde_types.vector_pair_ref_double ConvertTorques(List<XdeControlRobotMonitor.PairRBDouble> torques)
    {
      xde_types.vector_pair_ref_double customMaxTorques = xde_types.xde_vector_pair_ref_double.default_value();
      customMaxTorques.data = new XSMList<xde_types.pair_ref_double>();
      // Capacity is set to the full count even though disabled bodies may be dropped below.
      customMaxTorques.data.Capacity = torques.Count;

      for (int i = 0; i < torques.Count; i++)
      {
        // Disabled bodies are left out, so three entries with one disabled body yield a two-entry
        // vector.
        if (XdeBehaviour.EnabledInHierarchy(torques[i].body))
        {
          xde_types.pair_ref_double pair = new xde_types.pair_ref_double();
          pair.first = torques[i].body.Component.getId();
          pair.second = torques[i].torque;
          customMaxTorques.data.Add(pair);
        }
      }
      return customMaxTorques;
    }

    public async Task SetAllMaxTorques(float maxTorque)
    {
      if (m_icc == null)
        return;

      await m_icc.call_setAllMaxTorquesAsync(maxTorque);
    }

    public async Task EnableForcePolytopeComputation(bool enable)
    {
      if (m_icc == null)
        return;
      await m_icc.call_enableForcePolytopeComputationAsync(enable);
    }
    //  =================================
  }
}
