/*
 * Mirrors a finite-element wire behaviour into its simulation client component and brings its node
 * positions back every frame. Configure copies name, material, reference shape, optional start
 * shape, attach points and compression settings into m_icc, and throws if the material is missing
 * or, in Young mode, does not have exactly one layer. Read pulls positions from the client:
 * compressed data goes straight to the behaviour, otherwise each node position is fed into a
 * PositionTriplet. Interpolate then uses the injected interpolation to turn those triplets into
 * displacements and pushes them to the behaviour, so it depends on Read having filled the triplets
 * first.
 */
using System;
using UnityEngine;
using Zenject;
using xde.client.core;
using xde_types.core;

namespace RalmeTor.Core.Component
{

    public class UCFiniteElementWire : UnityComponent<FEWire, XdeFiniteElementWire>, IBodyComponent
    {

        /// <summary>
        /// Injected by Zenject; only Interpolate uses it, to turn the stored position triplets into
        /// this frame's displacements.
        /// </summary>
        [Inject]
        XdeNetwork.XdeInterpolation m_interpolation;

        public override void Configure()
        {
            // The name combines the object name with its instance id, e.g. object "cable" with id
            // 1234 gives "cable_fewire_1234", so two wires with the same object name still get
            // distinct names.
            m_icc.p_name = String.Format("{0}_fewire_{1}",
                    m_behaviour.name, m_behaviour.GetInstanceID());

            // The contact material is optional; without one, the client component keeps its own
            // value.
            if (m_behaviour.contactMaterial != null)
                m_icc.p_contact_material = m_behaviour.contactMaterial.Id;

            m_icc.p_nb_nodes = m_behaviour.nbNodes;
            m_icc.p_ambient_damping = m_behaviour.translationAmbientDamping;

            var mat = m_behaviour.beamMaterial;
            if (mat == null)
                throw new System.Exception("Finite Element Wire  <" + m_behaviour.name + "> doesn't have any material");
            m_icc.p_damping_coeff = mat.damping;

            // Only material_layers maps to Young-modulus stiffness; every other beam mode uses the
            // axial stiffness from the material's diagonal stiffness.
            var smode = mat.stiffnessComputationMode == beam_stiffness_computation_mode.material_layers ?
                wire_stiffness_computation_mode.ws_young :
                wire_stiffness_computation_mode.ws_axial_stiffness;

            m_icc.p_stiffness_computation_mode = smode;
            m_icc.p_radius = mat.Radius;
            if (smode == wire_stiffness_computation_mode.ws_young)
            {
                // The Young branch reads the LinearMass property, while the axial branch reads the
                // linearMass field.
                m_icc.p_linear_mass = mat.LinearMass;
                // Exactly one layer is required; a null, empty or multi-layer composition reaches
                // the throw below.
                if (mat.composition != null && mat.composition.Length == 1)
                {
                    var layer = mat.composition[0];
                    // The layer's Young value is scaled by 1e9 before sending, so a layer value of
                    // 200 becomes 2e11.
                    m_icc.p_young = layer.young * 1e9;
                }
                else
                {
                    throw new Exception("Finite Element Wire " + m_behaviour.name +
                            " material needs to have one layer");
                }
            }
            else
            {
                m_icc.p_linear_mass = mat.linearMass;
                m_icc.p_axial_stiffness = mat.diagonalStiffness.axialStiffness;
            }

            // The wire's world pose: reference and start positions below are multiplied by it, so
            // they are authored in the wire's local frame and sent in world coordinates.
            var H_w_se3 = xde.unity.math.Displacement.FromTransformWorld(m_behaviour.transform);
            m_icc.p_configuration_type = m_behaviour.configurationType;
            if (m_behaviour.configurationType == wire_configuration.wc_straight)
            {
                // Straight mode takes the end markers' world positions directly, without applying
                // H_w_se3.
                m_icc.p_reference_start = m_behaviour.referenceStartPosition.position;
                m_icc.p_reference_end = m_behaviour.referenceEndPosition.position;
                m_icc.p_nb_nodes = m_behaviour.nbNodes;
            }
            else if (m_behaviour.configurationType == wire_configuration.wc_positions)
            {
                // Cleared before refilling, so the list holds exactly one entry per reference
                // configuration element.
                m_icc.p_reference_positions.positions.Clear();
                for (int i = 0; i < m_behaviour.referenceConfiguration.Length; i++)
                    m_icc.p_reference_positions.positions.Add(H_w_se3 * m_behaviour.referenceConfiguration[i]);
            }

            // start config
            for (int i = 0; i < m_behaviour.startVelocities.Length; i++)
                m_icc.p_start_velocities.positions.Add(m_behaviour.startVelocities[i]);

            // Stays true unless a length check below fails; when no custom start is requested it
            // stays true and false is forwarded below anyway.
            bool boolCustomStart = true;

            if (m_behaviour.customStartConfiguration)
            {
                if (m_behaviour.configurationType == wire_configuration.wc_straight)
                {
                    // In straight mode there must be one start pose per node, e.g. nbNodes 10
                    // needs 10 entries; a mismatch only logs an error and falls back to the
                    // default start instead of throwing.
                    if (m_behaviour.nbNodes != m_behaviour.startConfiguration.Length)
                    {
                        Debug.LogError("XdeFiniteElementWire : Start configuration should have " + m_behaviour.nbNodes + " nodes. Ignoring");
                        boolCustomStart = false;
                    }
                }
                if (m_behaviour.configurationType == wire_configuration.wc_positions)
                {
                    // In positions mode the count must match the reference configuration rather
                    // than nbNodes.
                    if (m_behaviour.referenceConfiguration.Length != m_behaviour.startConfiguration.Length)
                    {
                        Debug.LogError("XdeFiniteElementWire : Start configuration should have " + m_behaviour.referenceConfiguration.Length + " nodes. Ignoring");
                        boolCustomStart = false;
                    }
                }
            }

            if (boolCustomStart)
            {
                m_icc.p_custom_start_position = m_behaviour.customStartConfiguration;
                if (m_behaviour.customStartConfiguration)
                {
                    m_icc.p_start_position.positions.Clear();
                    for (int i = 0; i < m_behaviour.startConfiguration.Length; i++)
                        m_icc.p_start_position.positions.Add(H_w_se3 * m_behaviour.startConfiguration[i]);
                }
            } else
            {
                m_icc.p_custom_start_position = false;
            }

            // attach points
            if (m_behaviour.attachPoints != null
                    && m_behaviour.attachPoints.Length != 0)
            {

                for (int i = 0; i < m_behaviour.attachPoints.Length; i++)
                {
                    // Null or disabled attach points are skipped with a warning, so the client
                    // list can be shorter than the behaviour's array.
                    if (m_behaviour.attachPoints[i] != null
                            && XdeBehaviour.EnabledInHierarchy(m_behaviour.attachPoints[i]))
                    {
                        var c_beam = m_behaviour.attachPoints[i];
                        // The behaviour computes the node index, which is stored both on the
                        // attach point and on its client component before that component is added
                        // to the wire.
                        c_beam.computedIndex = m_behaviour.GetAttachIndex(c_beam);
                        c_beam.Component.p_node_index = c_beam.computedIndex;
                        m_icc.attach_points.Add(m_behaviour.attachPoints[i].Component);
                    }
                    else
                    {
                        Debug.LogWarning(
                            string.Format("Finite Element wire : attach point #{0} was null or inactive and ignored", i),
                            m_behaviour);
                    }
                }
            }

            m_icc.p_compression.enabled = m_behaviour.useCompression;
            // Angle tolerance is edited in degrees and sent in radians, e.g. 5 degrees becomes
            // about 0.0873.
            m_icc.p_compression.angle_tolerance = Mathf.Deg2Rad * m_behaviour.angleTolerance;
            m_icc.p_compression.max_skip = m_behaviour.maxSkip;
        }

        public void RegisterInterpolation()
        {
            // Passes this wire's client component and behaviour to the manager's body
            // registration.
            m_manager.RegisterBody(m_icc, m_behaviour);
        }

        /// <summary>
        /// Reused buffer that read_positions fills by reference on each Read.
        /// </summary>
        xde_types.core.wire_positions vector = xde_types.core.xde_wire_positions.default_value ();
        /// <summary>
        /// One triplet per node; it starts empty, so the first uncompressed Read always rebuilds
        /// the arrays.
        /// </summary>
        PositionTriplet [] m_positionsTriplets = new PositionTriplet [0];
        /// <summary>
        /// Output buffer for Interpolate, always reallocated together with the triplets so both
        /// have the same length.
        /// </summary>
        xde.unity.math.Displacement [] m_interPositions = new xde.unity.math.Displacement [0];

        /// <summary>
        /// Set by Read; when true, Interpolate returns early because Read already sent the
        /// compressed nodes to the behaviour.
        /// </summary>
        bool m_dataCompressed = false;

        public override void Read()
        {
            m_icc.read_positions(ref vector);
            m_manager.Client.BoundingBoxMin(m_icc.getId());
            m_manager.Client.BoundingBoxSize(m_icc.getId());

            if (vector.compressed)
            {
                m_behaviour.UpdateNodes(ref vector);
                m_dataCompressed = true;
            }
            else
            {
                // If the node count is unchanged, each existing triplet receives the new position,
                // so its earlier samples stay available for interpolation.
                if (m_positionsTriplets.Length == vector.positions.Count)
                {
                    for (int i = 0; i < vector.positions.Count; ++i)
                        m_positionsTriplets[i].SetNewDisplacement(
                                new xde.unity.math.Displacement(vector.positions[i], Quaternion.identity));
                }
                else
                {
                    // erase and recreate corresponding structures
                    m_positionsTriplets = new PositionTriplet[vector.positions.Count];
                    // A count change rebuilds both arrays, and each new triplet holds only this
                    // frame's position.
                    m_interPositions = new xde.unity.math.Displacement[vector.positions.Count];
                    for (int i = 0; i < vector.positions.Count; ++i)
                    {
                        PositionTriplet ptp = new PositionTriplet();
                        ptp.SetNewDisplacement(
                                new xde.unity.math.Displacement(vector.positions[i], Quaternion.identity));
                        m_positionsTriplets[i] = ptp;
                    }
                }
                m_dataCompressed = false;
            }
        }

        public void Interpolate(bool published)
        {
            if (!published || m_dataCompressed)
                return;

            // Nothing is updated until the first triplet reports IsInitialized; an empty array, as
            // before any uncompressed Read, also skips.
            if (m_positionsTriplets.Length != 0 && m_positionsTriplets[0].IsInitialized) {
                for (int i = 0; i < m_positionsTriplets.Length; ++i)
                    m_interPositions[i] = m_interpolation.UpdatePosition(m_positionsTriplets[i]);

                m_behaviour.UpdateNodes(m_interPositions);
            }
        }

    }
}
