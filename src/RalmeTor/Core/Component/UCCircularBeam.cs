/*
 * Drives a circular beam body between a Unity behaviour and the simulation client. Configure
 * translates the material, the reference and start configurations, start velocities, attach points
 * and compression settings into the client component, and throws when the material or its layer
 * composition is missing. Read pulls node displacements, expands bounding-box-normalised
 * positions, then either hands compressed data straight to the behaviour or feeds it into per-node
 * position triplets. Interpolate turns those triplets into smoothed poses, but only for
 * uncompressed frames, which it learns from the flag Read sets.
 */
using System;
using UnityEngine;
using xde.client.core;
using xde.unity;
using xde.unity.math;
using xde_types;
using xde_types.core;
using RalmeTor.Core.Monitoring;
using XdeNetwork;
using Zenject;

namespace RalmeTor.Core.Component
{
	public class UCCircularBeam : UnityComponent<xde.client.core.Beam, XdeCircularBeam>, IBodyComponent
	{
		/// <summary>
		/// Reused buffer that read_positions fills by reference on every Read.
		/// </summary>
		private beam_positions beamPositions = xde_types.core.xde_beam_positions.default_value();

		[Inject]
		private XdeInterpolation m_interpolation;

		/// <summary>
		/// Holds one triplet per node and is rebuilt only when the node count changes.
		/// m_interPositions is allocated with the same length each time.
		/// </summary>
		private PositionTriplet[] m_positionsTriplets = new PositionTriplet[0];

		private Displacement[] m_interPositions = new Displacement[0];

		/// <summary>
		/// Set by Read and consumed by Interpolate. True means the behaviour already received this
		/// frame's nodes, so interpolation is skipped.
		/// </summary>
		private bool m_dataCompressed;		

		private xde.unity.math.Displacement disp = xde_types.xde_displacementf.default_value();

		
		public override void Configure()
		{
			XdeCircularBeam behaviour = m_behaviour;
			((xde.client.core.Body)m_icc).p_name = m_behaviour.name + "_beam_" + behaviour.GetInstanceID();
			if ((UnityEngine.Object)behaviour.contactMaterial != (UnityEngine.Object)null)
			{
				m_icc.p_contact_material = behaviour.contactMaterial.Id;
			}
			m_icc.p_nb_nodes = behaviour.straightBeamNbNodes;
			m_icc.p_ambient_trans_damping = behaviour.translationAmbientDamping;
			BeamMaterial beamMaterial = behaviour.beamMaterial;
			if ((UnityEngine.Object)beamMaterial == (UnityEngine.Object)null)
			{
				throw new Exception("Beam <" + behaviour.name + "> doesn't have any material");
			}
			m_icc.p_damping_coeff = beamMaterial.damping;
			m_icc.p_stiffness_computation_mode = beamMaterial.stiffnessComputationMode;
			// In layer mode the stiffness comes from the layer list, which must not be empty. In
			// any other mode the diagonal stiffness values are passed on as given.
			if (beamMaterial.stiffnessComputationMode == beam_stiffness_computation_mode.material_layers)
			{
				m_icc.p_linear_mass = beamMaterial.LinearMass;
				if (beamMaterial.composition != null && beamMaterial.composition.Length != 0)
				{
					for (int i = 0; i < beamMaterial.composition.Length; i++)
					{
						beam_material item = new beam_material();
						// Young's modulus is scaled by 1e9 before sending, so a layer value of 200
						// becomes 2e11.
						item.young = beamMaterial.composition[i].young * 1000000000.0;
						item.poisson = beamMaterial.composition[i].poissonRatio;
						item.radius = beamMaterial.composition[i].radius;
						m_icc.p_composition.materials.Add(item);
					}
				}
				else
				{
					throw new Exception("A beam must have at least one layer in its composition");
				}
			}
			else
			{
				m_icc.p_linear_mass = beamMaterial.linearMass;
				m_icc.p_radius = beamMaterial.radius;
				m_icc.p_torsional_stiffness = beamMaterial.diagonalStiffness.torsionalStiffness;
				m_icc.p_axial_stiffness = beamMaterial.diagonalStiffness.axialStiffness;
				m_icc.p_bending_stiffness_Y = beamMaterial.diagonalStiffness.bendingStiffnessY;
				m_icc.p_bending_stiffness_Z = beamMaterial.diagonalStiffness.bendingStiffnessZ;
				m_icc.p_transverse_shear_stiffness_Y = beamMaterial.diagonalStiffness.transverseShearStiffnessY;
				m_icc.p_transverse_shear_stiffness_Z = beamMaterial.diagonalStiffness.transverseShearStiffnessZ;
			}
			// World pose of the beam. The reference and start displacements are authored relative
			// to it and are premultiplied by it below.
			Displacementd value = Displacementd.FromTransformWorld(m_behaviour.transform);
			// A configuration value equal to the number of beam_configuration names lies past the
			// named members when those run 0..n-1. The warning treats such a value as the
			// positions type and converts it, and this has to happen before configurationType is
			// copied on the next lines.
			if ((int)m_behaviour.configurationType == Enum.GetNames(typeof(beam_configuration)).Length)
			{
				Debug.LogWarning("Deprecation warning : configuration type positions has been removed, converting it to displacements", behaviour.gameObject);
				m_behaviour.ConvertPositionsConfig();
			}
			m_icc.p_configuration_type = behaviour.configurationType;
			if (behaviour.configurationType == beam_configuration.straight)
			{
				m_icc.p_reference_start = behaviour.referenceStartPosition.position;
				m_icc.p_reference_end = behaviour.referenceEndPosition.position;
				m_icc.p_nb_nodes = behaviour.straightBeamNbNodes;
			}
			else if (behaviour.configurationType == beam_configuration.displacements)
			{
				m_icc.p_reference_displacements.positions.Clear();
				for (int j = 0; j < behaviour.referenceConfiguration.Length; j++)
				{
					m_icc.p_reference_displacements.positions.Add(value * Displacementd.CastAndNormalize(behaviour.referenceConfiguration[j]));
				}
			}
			for (int k = 0; k < behaviour.startVelocities.Length; k++)
			{
				m_icc.p_start_velocities.velocities.Add(behaviour.startVelocities[k]);
			}
			// A custom start configuration must match the node count: straightBeamNbNodes for a
			// straight beam, or the reference count for displacements. On a mismatch an error is
			// logged and p_custom_start_position is set to false.
			bool startConfigurationValid = true;
			if (behaviour.customStartConfiguration)
			{
				if (behaviour.configurationType == beam_configuration.straight && behaviour.straightBeamNbNodes != behaviour.startConfiguration.Length)
				{
					Debug.LogError("XdeBeam : Start configuration should have " + behaviour.straightBeamNbNodes + " nodes. Ignoring");
					startConfigurationValid = false;
				}
				if (behaviour.configurationType == beam_configuration.displacements && behaviour.referenceConfiguration.Length != behaviour.startConfiguration.Length)
				{
					Debug.LogError("XdeBeam : Start configuration should have " + behaviour.referenceConfiguration.Length + " nodes. Ignoring");
					startConfigurationValid = false;
				}
			}
			if (startConfigurationValid)
			{
				m_icc.p_custom_start_position = behaviour.customStartConfiguration;
				if (behaviour.customStartConfiguration)
				{
					m_icc.p_start_position.positions.Clear();
					for (int l = 0; l < behaviour.startConfiguration.Length; l++)
					{
						m_icc.p_start_position.positions.Add(value * Displacementd.CastAndNormalize(behaviour.startConfiguration[l]));
					}
				}
			}
			else
			{
				m_icc.p_custom_start_position = false;
			}
			if (behaviour.attachPoints != null && behaviour.attachPoints.Length != 0)
			{
				for (int m = 0; m < behaviour.attachPoints.Length; m++)
				{
					XdeCircularBeamAttach xdeCircularBeamAttach = behaviour.attachPoints[m];
					// Each active attach point gets its node index from the behaviour before its
					// component is added. Inactive ones are skipped with a warning, so
					// attach_points can end up shorter than attachPoints.
					if (XdeBehaviour.EnabledInHierarchy(xdeCircularBeamAttach))
					{
						xdeCircularBeamAttach.computedIndex = behaviour.GetAttachIndex(xdeCircularBeamAttach);
						xdeCircularBeamAttach.Component.p_node_index = xdeCircularBeamAttach.computedIndex;
						m_icc.attach_points.Add(behaviour.attachPoints[m].Component);
					}
					else
					{
						Debug.LogWarning($"Circular Beam : attach point #{m} was null or inactive and ignored", behaviour);
					}
				}
			}
			m_icc.p_beam_compression.enabled = behaviour.useCompression;
			// The tolerance is authored in degrees, so 5 becomes about 0.0873 rad.
			m_icc.p_beam_compression.angle_tolerance = Mathf.Deg2Rad * behaviour.angleTolerance;
			m_icc.p_beam_compression.max_skip = behaviour.maxSkip;
		}

		public void RegisterInterpolation()
		{
			m_manager.RegisterBody(m_icc, m_behaviour);
		}

		public override void Read()
		{
			m_icc.read_positions(ref beamPositions);
			// Bounding box of this body from the client, used to undo position normalisation.
			Vector3 offset = m_manager.Client.BoundingBoxMin(m_icc.getId());
			Vector3 delta = m_manager.Client.BoundingBoxSize(m_icc.getId());
			// The first node's compression level decides for all nodes. Normalised coordinates map
			// back as p*size+min; for example, x=0.5 with size 2 and min -1 gives 0.
			if (beamPositions.positions[0].compression_level > 0)
			{
				for (int i = 0; i < beamPositions.positions.Count; i++)
				{
					disp = beamPositions.positions[i].displacement;
					disp.position.x = disp.position.x * delta.x + offset.x;
					disp.position.y = disp.position.y * delta.y + offset.y;
					disp.position.z = disp.position.z * delta.z + offset.z;
					beamPositions.positions[i] = new NormalizedDisplacement(disp);
				}
			}
			// Compressed frames bypass the triplets and go straight to the behaviour.
			if (beamPositions.compressed)
			{
				m_behaviour.UpdateNodes(ref beamPositions);
				m_dataCompressed = true;
				return;
			}
			// When the node count is unchanged, each triplet takes the new displacement in place.
			// Otherwise both arrays are reallocated together and seeded from this frame.
			if (m_positionsTriplets.Length == beamPositions.positions.Count)
			{
				for (int j = 0; j < beamPositions.positions.Count; j++)
				{
					m_positionsTriplets[j].SetNewDisplacement(beamPositions.positions[j].displacement);
				}
			}
			else
			{
				m_positionsTriplets = new PositionTriplet[beamPositions.positions.Count];
				m_interPositions = new Displacement[beamPositions.positions.Count];
				for (int k = 0; k < beamPositions.positions.Count; k++)
				{
					PositionTriplet positionTriplet = default(PositionTriplet);
					positionTriplet.SetNewDisplacement(beamPositions.positions[k].displacement);
					m_positionsTriplets[k] = positionTriplet;
				}
			}
			m_dataCompressed = false;
		}

		public void Interpolate(bool published)
		{
			// Nothing to do when the frame was not published or when Read already pushed
			// compressed nodes.
			if (!published || m_dataCompressed)
			{
				return;
			}
			// Read seeds all triplets in the same pass, so the first triplet's state stands for
			// the rest.
			if (m_positionsTriplets.Length != 0 && m_positionsTriplets[0].IsInitialized)
			{
				for (int i = 0; i < m_positionsTriplets.Length; i++)
				{
					m_interPositions[i] = m_interpolation.UpdatePosition(m_positionsTriplets[i]);
				}
				m_behaviour.UpdateNodes(m_interPositions);
			}
		}
	}
}
