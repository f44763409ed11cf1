/*
 * Holds the settings of a flexible beam, works out its nodes from them and shows them through an
 * XdeFlexibleRenderer on the same object. Reference nodes come either from a straight line between
 * two end transforms or from displacements stored in the beam's frame and moved into world frame
 * through the transform. A custom start configuration replaces them for rendering and for
 * closest-node attaches. Out of play mode, or when forced, UpdateRendering computes the nodes
 * itself; otherwise positions arrive through UpdateNodes and are kept as the last graphical
 * positions. A loaded state is brought back into the beam's frame and switches the beam to a
 * custom start in displacement mode.
 */
using System;
using UnityEngine;
using Zenject;
using xde_types;
using xde_types.core;
using xde.unity.math;
using RalmeTor.Core.Component;
using XdeRendering;

namespace RalmeTor.Core
{
    /// <summary>
    /// XdeBehaviour Class to control a XDE beam object (a flexible body of oriented nodes). For low
    /// level access to the XDE API of a beam, use RalmeTor.Core.Component.UCCircularBeam through the
    /// UnityComponent property.
    /// </summary>
    [AddComponentMenu("XDE/Bodies/Xde Circular Beam")]
    public class XdeCircularBeam : XdeBody, IXdeStateLoader
    {
        [Inject]
        private UCCircularBeam m_component;

        public BeamMaterial beamMaterial;

        public beam_configuration configurationType;

        /// <summary>
        /// Lumped ambient damping
        /// </summary>
        public double translationAmbientDamping = 0;

        // Used only if configurationType = straight
        public int straightBeamNbNodes = 20;
        /// <summary>
        /// Both ends are needed; if either is missing, the straight configuration yields no
        /// reference nodes.
        /// </summary>
        public Transform referenceStartPosition;
        public Transform referenceEndPosition;

        // Used only if configurationType = displacements, in the beam's frame
        public Displacement[] referenceConfiguration = new Displacement[0];

        // Deprecated position references, converted by ConvertPositionsConfig, in the beam's frame
        [HideInInspector]
        public Vector3[] referencePositions = new Vector3[0];

        // If true, startConfiguration is used, else the reference configuration
        public bool customStartConfiguration = false;
        public Displacement[] startConfiguration = new Displacement[0];
        public Twist[] startVelocities = new Twist[0];

        /// <summary>
        /// Bodies the beam is attached to; the attach mode gives the node
        /// </summary>
        public XdeCircularBeamAttach[] attachPoints = new XdeCircularBeamAttach[0];

        /// <summary>
        /// Angle tolerance (degrees) used to skip nodes of the rendered trajectory
        /// </summary>
        public float angleTolerance = 5;
        public int maxSkip = 5;
        public bool useCompression = false;

        private float beamLength;
        /// <summary>
        /// Replaced whole by UpdateNodes; GraphicalPositions copies it out on each read.
        /// </summary>
        private beam_positions graphicalPositions = xde_beam_positions.default_value();

        [Inject]
        void Register()
        {
            // A beam that is disabled in the hierarchy never registers with its component.
            if (!EnabledInHierarchy(this))
                return;
            m_component.RegisterBehaviour(this);
        }

        public override IBodyComponent BodyInterface { get { return m_component; } }
        public override xde.client.core.Body BodyClientComponent { get { return m_component.ClientComponent; } }
        public xde.client.core.Beam Component { get { return m_component.ClientComponent; } }
        public override IUnityComponent UnityComponent { get { return m_component; } }

        void Start()
        {
            var renderer = GetComponent<XdeFlexibleRenderer>();
            // Needs both the renderer and the material; the radius is set first so the forced
            // render below draws at the material's size, even in play mode.
            if (renderer && beamMaterial != null)
            {
                renderer.Radius = beamMaterial.Radius;
                UpdateRendering(true);
            }
        }

        public int NbNodes
        {
            // Counts reference nodes only, so a custom start configuration of another length does
            // not change it.
            get { return configurationType == beam_configuration.straight ? straightBeamNbNodes : referenceConfiguration.Length; }
        }

        public float BeamLength { get { return beamLength; } }

        /// <summary>
        /// Reference nodes in world frame, null when the straight configuration misses an end
        /// </summary>
        public Displacement[] ReferenceDisplacement
        {
            get
            {
                if (configurationType == beam_configuration.straight)
                {
                    if (referenceStartPosition == null || referenceEndPosition == null)
                        return null;
                    return XdeFiniteElementWire.StraightConfig(referenceStartPosition.position, referenceEndPosition.position, straightBeamNbNodes);
                }
                // Each stored displacement is in the beam's frame; composing it with the object's
                // world transform on the left puts it in world frame.
                Displacement world = Displacement.FromTransformWorld(transform);
                Displacement[] d = new Displacement[referenceConfiguration.Length];
                for (int i = 0; i < d.Length; i++)
                    d[i] = world * referenceConfiguration[i];
                return d;
            }
        }

        /// <summary>
        /// Last graphical positions received from XDE (world frame)
        /// </summary>
        public Displacement[] GraphicalPositions
        {
            get
            {
                // A fresh array is built on every read, so changes made to it don't reach the
                // beam.
                int n = graphicalPositions.positions.Count;
                Displacement[] d = new Displacement[n];
                for (int i = 0; i < n; i++)
                    d[i] = graphicalPositions.positions[i].displacement;
                return d;
            }
        }

        public void UpdateNodes(Displacement[] points)
        {
            // The kept positions are rebuilt from the given nodes and marked uncompressed, and the
            // renderer then gets the same nodes.
            graphicalPositions.compressed = false;
            graphicalPositions.positions.Clear();
            for (int i = 0; i < points.Length; i++)
                graphicalPositions.positions.Add(new NormalizedDisplacement(points[i]));
            var renderer = GetComponent<XdeFlexibleRenderer>();
            if (renderer) renderer.SetPositions(points);
        }

        public void UpdateNodes(ref beam_positions values)
        {
            // The received positions are kept as they come, compressed flag included, and passed
            // straight to the renderer.
            graphicalPositions = values;
            var renderer = GetComponent<XdeFlexibleRenderer>();
            if (renderer) renderer.SetPositions(values);
        }

        /// <summary>
        /// Out of play mode (or when forced), the nodes are computed from the configuration
        /// </summary>
        public void UpdateRendering(bool forceFullUpdate)
        {
            // In play mode without force, nodes come from XDE through UpdateNodes, so nothing is
            // computed here.
            if (Application.isPlaying && !forceFullUpdate)
                return;
            Displacement[] nodes;
            if (customStartConfiguration)
            {
                Displacement world = Displacement.FromTransformWorld(transform);
                nodes = new Displacement[startConfiguration.Length];
                for (int i = 0; i < nodes.Length; i++)
                    nodes[i] = world * startConfiguration[i];
            }
            else
                nodes = ReferenceDisplacement ?? new Displacement[0];
            UpdateNodes(nodes);
        }

        public void UpdateLengths()
        {
            // Sums the distances between consecutive reference nodes: nodes at (0,0,0), (3,4,0)
            // and (3,4,12) give 5 + 12 = 17. It stays 0 with no reference nodes or only one, and
            // it ignores a custom start configuration.
            beamLength = 0;
            Displacement[] nodes = ReferenceDisplacement;
            if (nodes == null)
                return;
            for (int i = 0; i < nodes.Length - 1; i++)
                beamLength += (nodes[i + 1].position - nodes[i].position).magnitude;
        }

        /// <summary>
        /// Turns the deprecated position references into displacement references, orienting each
        /// node along the beam
        /// </summary>
        public void ConvertPositionsConfig()
        {
            // The old positions are emptied and the type is switched, so from then on only
            // referenceConfiguration is read.
            referenceConfiguration = XdeFiniteElementWire.NonOrientedConfig(referencePositions);
            referencePositions = new Vector3[0];
            configurationType = beam_configuration.displacements;
        }

        public int GetAttachIndex(XdeCircularBeamAttach attach)
        {
            // Node count from the reference configuration, used by the end_node and proportion
            // modes.
            int n = NbNodes;
            switch (attach.mode)
            {
                case beam_attach_mode.start_node:
                    return 0;
                case beam_attach_mode.end_node:
                    return n - 1;
                case beam_attach_mode.node_index:
                    return attach.nodeId;
                case beam_attach_mode.proportion:
                    // Scales the last index and rounds it: with 20 nodes, 0.3 * 19 = 5.7 gives
                    // node 6. The clamp keeps the result between the first and last node.
                    return Mathf.Clamp(Mathf.RoundToInt(attach.proportion * (n - 1)), 0, n - 1);
                case beam_attach_mode.closest:
                    if (attach.body == null)
                        return -1;
                    Displacement[] nodes = ReferenceDisplacement;
                    // With a custom start, the closest node is searched among the start nodes
                    // rather than the references.
                    if (customStartConfiguration)
                    {
                        Displacement world = Displacement.FromTransformWorld(transform);
                        nodes = Array.ConvertAll(startConfiguration, d => world * d);
                    }
                    // Returns -1 when no node can be chosen: either there is no body or there are
                    // no nodes.
                    if (nodes == null)
                        return -1;
                    Vector3 pos = attach.body.transform.position;
                    int index = 0;
                    float best = float.MaxValue;
                    for (int i = 0; i < nodes.Length; i++)
                    {
                        float distance = (pos - nodes[i].position).magnitude;
                        // The strict comparison keeps the first node on a tie; an empty array
                        // leaves index 0.
                        if (distance < best)
                        {
                            best = distance;
                            index = i;
                        }
                    }
                    return index;
            }
            // Modes not listed above fall back to the first node.
            return 0;
        }

        /// <summary>
        /// Takes a complete beam state: the start configuration, the references and, when asked,
        /// the velocities
        /// </summary>
        public bool ApplyState(object o, bool applyVelocity)
        {
            // Exact type match: any other state object is refused with false and nothing changes.
            if (o.GetType() != typeof(beam_state_complete))
                return false;
            beam_state_complete state = (beam_state_complete)o;
            // States hold world-frame nodes; the inverse of the object's world transform turns
            // them into the beam's frame, where the configuration arrays are kept.
            Displacement invWorld = Displacement.FromTransformWorld(transform).inverse;
            startConfiguration = new Displacement[state.positions.Count];
            for (int i = 0; i < startConfiguration.Length; i++)
                startConfiguration[i] = invWorld * Displacementd.CastAndNormalize(state.positions[i]);
            referenceConfiguration = new Displacement[state.ref_positions.Count];
            for (int i = 0; i < referenceConfiguration.Length; i++)
                referenceConfiguration[i] = invWorld * Displacementd.CastAndNormalize(state.ref_positions[i]);
            // Velocities are kept only when asked; otherwise the array is emptied.
            startVelocities = applyVelocity ? state.velocities.ToArray() : new Twist[0];
            // A custom start in displacement mode makes rendering and closest attaches use the
            // loaded nodes, which the forced render then shows.
            customStartConfiguration = true;
            configurationType = beam_configuration.displacements;
            UpdateRendering(true);
            return true;
        }

        public int ApplySerializedState(byte[] src, int offset, bool applyVelocity)
        {
            beam_state_complete state = xde_beam_state_complete.default_value();
            // The byte count read is returned whatever ApplyState answers, so a caller reading
            // several states from one buffer can move its offset past this one.
            int size = xde_beam_state_complete.deserialize(src, ref state, offset);
            ApplyState(state, applyVelocity);
            return size;
        }
    }
}
