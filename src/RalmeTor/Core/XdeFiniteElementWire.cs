using System;
using System.Collections.Generic;

using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Core;
using xde_types;
using xde_types.core;
using RalmeTor.Core.Utils;
using xde.unity.math;
using RalmeTor.Core.Component;
using XdeRendering;
using xde.client;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace RalmeTor.Core
{

    /// <summary>
    /// XdeBehaviour Class to Control a XDE wire object, If you want low level access to the XDE API for
    /// a wire, use the class RalmeTor.Core.Component.UCFiniteElementWire. You access to this component from a XdeBehaviour object using
    /// its XdeBehaviour.UnityComponent property
    /// </summary>
    [AddComponentMenu("XDE/Bodies/Xde Finite Element Wire")]
    [ExecuteInEditMode]
    public class XdeFiniteElementWire : XdeBody, IXdeStateLoader
    {
        // Editor values
        // creation and initialization
        [Inject]
        private UCFiniteElementWire m_component;
       
        public BeamMaterial beamMaterial;

        public wire_configuration configurationType;

        /// <summary>
        /// Lumped ambiant damping
        /// </summary>
        public double translationAmbientDamping = 0;

        public bool keep_rendering_updated = true;

        public int nbNodes = 20;
   

        // Used only if configurationType = XDE_WIRE_PREDEFINED
        public Vector3[] referenceConfiguration = new Vector3[0];

        // Used only if configurationType = XDE_WIRE_TWO_POINTS
        public Transform referenceStartPosition;
        public Transform referenceEndPosition;

        // If true, the array startConfiguration is used, else use the reference configuration
        public bool customStartConfiguration = false;

        // Used only if customStartConfiguration = true
        public Vector3[] startConfiguration = new Vector3[0];

        // Used only if customStartConfiguration = true and apply_velocity(see IXdeStateLoader) is used
        public Vector3[] startVelocities = new Vector3[0];

        /// <summary>
        /// If the wire is attached to a body. The transform of the body is used to determine the associated node
        /// </summary>
        public XdeCircularBeamAttach[] attachPoints;

        public bool showGizmos = true;
        public DisplayMode displayMode = DisplayMode.Initial;
        public Color axisColor = Color.red;
        public Color circlesColor = Color.cyan;
        public Color attachColor = Color.red;
        public bool displayAttachPoints = true;
        /// <summary>
        /// If displayAttachPoints is true. The displayed size of the attach points
        /// </summary>
        public float displayScale = 0.1f;
        public bool displayNodes;
        public bool displayAxis;
        /// <summary>
        /// Angle tolerance used to desactivate nodes in the rendering trajectory if needed
        /// </summary>
        public float angleTolerance = 5;
        public int maxSkip = 5;
        private float beamLength;
        private float segmentLength;

        public bool useCompression = false;

        xde_types.core.wire_positions graphicalPositions = xde_types.core.xde_wire_positions.default_value();
   
        [Inject]
        void Register()
        {
            if (!EnabledInHierarchy(this))
                return;

            m_component.RegisterBehaviour(this);
        }

        public override IBodyComponent BodyInterface { get { return m_component; } }
        public override xde.client.core.Body BodyClientComponent { get { return m_component.ClientComponent; } }
        public xde.client.core.FEWire Component { get { return m_component.ClientComponent; } }
        public override IUnityComponent UnityComponent { get { return m_component; } }

        void Reset()
        {
        }

        void Start()
        {
            var renderer = GetComponent<XdeFlexibleRenderer>();
            if (renderer && beamMaterial != null)
            {
                renderer.Radius = beamMaterial.Radius;
                UpdateRendering(true);
            }
        }

        public float BeamLength { get { return beamLength; } }
        public float SegmentLength { get { return segmentLength; } }
        /// <summary>
        /// Last graphical positions received from XDE. Use to draw the trajectory of the wire on the screen
        /// </summary>
        public Displacement[] GraphicalPositions
        {
            get
            {
                int n = graphicalPositions.positions.Count;
                Displacement[] d = new Displacement[n];
                for (int i = 0; i < n; i++)
                {
                    d[i] = new Displacement(graphicalPositions.positions[i], Quaternion.identity);
                }
                return d;
            }
        }

        /// <summary>
        /// Update the positions of the wire. Positions are expressed in the body's frame
        /// </summary>
        /// <param name="points"></param>
        public void UpdateNodes(Vector3[] points)
        {
            graphicalPositions.positions.Clear();
            for (int i = 0; i < points.Length; i++)
                graphicalPositions.positions.Add(points[i]);
            UpdateRendering(false);
        }

        public void UpdateNodes(Displacement[] points)
        {
            graphicalPositions.positions.Clear();
            for (int i = 0; i < points.Length; i++)
                graphicalPositions.positions.Add(points[i].position);
            UpdateRendering(false);
        }

        public void UpdateNodes(ref xde_types.core.wire_positions values)
        {
            graphicalPositions = values;
            UpdateRendering(false);
        }

        public void Update()
        {
            if (!Application.isPlaying)
            {
                UpdateLengths();
            }
            if (!Application.isPlaying && keep_rendering_updated)
            {
                UpdateRendering(false);
            }
        }

        public void UpdateRendering(bool forceFullUpdate)
        {
            if (!Application.isPlaying || forceFullUpdate)
            {
                UpdateRenderingWithoutPhysic();
            }

            if (graphicalPositions.positions.Count < 2)
                return;

            var lineRenderer = GetComponent<LineRenderer>();
            if (lineRenderer)
            {
                var world = transform.localToWorldMatrix;
                lineRenderer.positionCount = graphicalPositions.positions.Count;
                for (int i = 0; i < graphicalPositions.positions.Count; i++)
                {
                    lineRenderer.SetPosition(i, graphicalPositions.positions[i]);
                }
            }

            var renderer = GetComponent<XdeFlexibleRenderer>();
            if (renderer && !Application.isPlaying && beamMaterial != null)
            {
                renderer.Radius = beamMaterial.Radius;
            }
        }

        private void UpdateLengths()
        {
            beamLength = 0;
            segmentLength = 0;
            if (configurationType == wire_configuration.wc_straight)
            {
                if (referenceStartPosition != null && referenceEndPosition != null)
                {
                    beamLength = (referenceEndPosition.position - referenceStartPosition.position).magnitude;
                }
            }
            else
            {
                for (int i = 0; i < referenceConfiguration.Length - 1; i++)
                {
                    beamLength += (referenceConfiguration[i] - referenceConfiguration[i + 1]).magnitude;
                }
            }
            if (nbNodes > 0)
            {
                segmentLength = beamLength / nbNodes;
            }

        }

        public static Displacement[] StraightConfig(Vector3 start, Vector3 end, int n)
        {
            Displacement[] arr = new Displacement[n];
            Vector3 delta = (1.0f / (n - 1)) * (end - start);
            Vector3 direction = delta.normalized;
            Quaternion rotation = Quaternion.FromToRotation(Vector3.right, direction);
            for (int i = 0; i < n; i++)
            {
                arr[i] = new Displacement(start + (i * delta), rotation);
            }
            return arr;
        }

        public static Displacement[] NonOrientedConfig(Vector3[] positions)
        {
            if (positions.Length < 3)
            {
                return new Displacement[0];
            }
            Displacement[] arr = new Displacement[positions.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                arr[i].position = positions[i];
            }

            int n = positions.Length;

            Vector3 up = Vector3.up;
            Vector3 tmp = Vector3.Cross(positions[1] - positions[0], up);
            if (tmp.sqrMagnitude < Mathf.Epsilon)
            {
                up = Vector3.right;
            }
            for (int j = 0; j < n - 1; j++)
            {
                Vector3 d = positions[j + 1] - positions[j];
                d = d.normalized;
                Vector3 right = Vector3.Cross(d, up);
                if (right.sqrMagnitude < Mathf.Epsilon)
                {
                    if (Vector3.Cross(d, Vector3.up).sqrMagnitude < Mathf.Epsilon)
                    {
                        up = Vector3.right;
                    }
                    else
                    {
                        up = Vector3.up;
                    }
                    right = Vector3.Cross(d, up);
                }
                up = Vector3.Cross(right, d);
                up = up.normalized;
                arr[j].rotation = Quaternion.LookRotation(right, up);
            }
            arr[n - 1].rotation = arr[n - 2].rotation;
            return arr;
        }
        public void UpdateRenderingWithoutPhysic()
        {
            Displacement world = Displacement.FromTransformWorld(transform);

            graphicalPositions.compressed = false;

            if (!customStartConfiguration)
            {
                if (this.configurationType == xde_types.core.wire_configuration.wc_positions)
                {
                    graphicalPositions.positions.Clear();
                    foreach (var p in this.referenceConfiguration)
                        graphicalPositions.positions.Add(p);
                }
                else if (this.configurationType == xde_types.core.wire_configuration.wc_straight && referenceEndPosition != null && referenceStartPosition != null)
                {
                    Displacement[] positions = XdeFiniteElementWire.StraightConfig(referenceStartPosition.position, referenceEndPosition.position, this.nbNodes);

                    graphicalPositions.positions.Clear();
                    foreach (var p in positions)
                        graphicalPositions.positions.Add(p.position);
                }
            }
            else
            {
                graphicalPositions.positions.Clear();
                foreach (var p in this.startConfiguration)
                    graphicalPositions.positions.Add(p);
            }

            if (customStartConfiguration || configurationType != wire_configuration.wc_straight)
            {
                for (int i = 0; i < graphicalPositions.positions.Count; i++)
                {
                    graphicalPositions.positions[i] = world * graphicalPositions.positions[i];
                }
            }
        }

        public bool ApplyState(object o, bool apply_velocity)
        {
            if (o.GetType() == typeof(wire_state_complete))
            {
                wire_state_complete state = (wire_state_complete)o;
                // Used in editor

                this.graphicalPositions.positions.Clear();
                this.graphicalPositions.compressed = false;
                Displacement world = Displacement.FromTransformWorld(transform);
                Displacement invWorld = world.inverse;
                for (int i = 0; i < state.positions.Count; i++)
                {
                    graphicalPositions.positions.Add(world * (Vector3)state.positions[i]);
                }

                customStartConfiguration = true;
                this.startConfiguration = new Vector3[state.positions.Count];
                this.referenceConfiguration = new Vector3[state.ref_positions.Count];
                for (int i = 0; i < state.positions.Count; i++)
                {
                    startConfiguration[i] = invWorld * (Vector3)state.positions[i];
                }
                for (int i = 0; i < state.ref_positions.Count; i++)
                {
                    referenceConfiguration[i] = invWorld * (Vector3)state.ref_positions[i];
                }
                if (apply_velocity)
                {
                    this.startVelocities = new Vector3[state.velocities.Count];
                    for (int i = 0; i < startVelocities.Length; i++)
                        startVelocities[i] = (Vector3)state.velocities[i];
                }
                else
                {
                    this.startVelocities = new Vector3[0];
                }
                this.configurationType = xde_types.core.wire_configuration.wc_positions;
                UpdateRendering(true);
                return true;
            }
            return false;
        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            xde_types.core.wire_state_complete state = xde_types.core.xde_wire_state_complete.default_value();
            int size = xde_types.core.xde_wire_state_complete.deserialize(src, ref state, offset);
            ApplyState(state, apply_velocity);
            return size;
        }

        public void ImportStartConfiguration(string file_path, float scale)
        {
            List<List<string>> lines;
            CSVParser.ParseCSV(file_path, out lines);
            startConfiguration = new Vector3[lines.Count];
            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i];
                Displacement displacement = new Displacement();
                if (!CSVParser.TryParse(line, ref displacement))
                    break;

                displacement.position = scale * displacement.position;
                startConfiguration[i] = displacement.position;
            }
        }


        public void ImportReferencePosition(string file_path, float scale)
        {
            List<List<string>> lines;
            Vector3[] positions;
            CSVParser.ParseCSV(file_path, out lines);
            positions = new Vector3[lines.Count];
            Vector3 pos = new Vector3();
            for (int i = 0; i < lines.Count; i++)
            {
                List<string> line = lines[i];
                if (!CSVParser.TryParse(line, ref pos))
                    break;
                positions[i] = scale * pos;
                referenceConfiguration = positions;
            }
        }

        public void ImportReferenceConfiguration(string file_path, float scale)
        {
            List<List<string>> lines;
            CSVParser.ParseCSV(file_path, out lines);
            referenceConfiguration = new Vector3[lines.Count];
            Displacement displacement = new Displacement();
            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i];
                if (!CSVParser.TryParse(line, ref displacement))
                    break;

                displacement.position = scale * displacement.position;
                referenceConfiguration[i] = displacement.position;
            }
        }

        public int GetAttachIndex(XdeCircularBeamAttach attach)
        {
            if (attach.mode == beam_attach_mode.node_index)
                return attach.nodeId;
            else if (attach.mode == beam_attach_mode.start_node)
                return 0;
            else if (attach.mode == beam_attach_mode.end_node)
                return nbNodes - 1;
            else if (attach.mode == beam_attach_mode.proportion)
            {
                return Mathf.Clamp(Mathf.RoundToInt(attach.proportion * (nbNodes - 1)), 0, nbNodes - 1);
            }
            else if (attach.mode == beam_attach_mode.closest)
            {
                if (attach.body == null)
                    return -1;

                var pos = attach.body.transform.position;
                Displacement world = Displacement.FromTransformWorld(transform);
                if (customStartConfiguration)
                {
                    float squared_distance = float.MaxValue;
                    int i_index = 0;
                    var measure_pos = attach.body.transform.position;
                    for (int i = 0; i < startConfiguration.Length; i++)
                    {
                        Vector3 difference = pos - world * startConfiguration[i];
                        var new_distance = difference.magnitude;
                        if (new_distance < squared_distance)
                        {
                            squared_distance = new_distance;
                            i_index = i;
                        }
                    }

                    return i_index;
                }
                else if (configurationType == wire_configuration.wc_straight)
                {
                    Vector3 normal = referenceEndPosition.position - referenceStartPosition.position;
                    Vector3 pointToStart = pos - referenceStartPosition.position;
                    return Mathf.Clamp(Mathf.RoundToInt(Vector3.Dot(normal, pointToStart) / normal.sqrMagnitude * (nbNodes - 1)), 0, nbNodes - 1);
                }
                else
                {
                    float squared_distance = float.MaxValue;
                    int i_index = 0;
                    var measure_pos = attach.body.transform.position;
                    for (int i = 0; i < referenceConfiguration.Length; i++)
                    {
                        Vector3 difference = pos - world * referenceConfiguration[i];
                        var new_distance = difference.magnitude;
                        if (new_distance < squared_distance)
                        {
                            squared_distance = new_distance;
                            i_index = i;
                        }
                    }

                    return i_index;
                }
            }

            return 0;
        }

        public async Task SetBeamPositionsAsync(Vector3[] positions)
        {
            var list = xde_types.xde_vector_vector3f.default_value();

            for (int i = 0; i < positions.Length; i++)
            {
                list.positions.Add(positions[i]);
            }

            await this.Component.call_setPositionsAsync(list);
        }
        public async Task<Vector3[]> GetCurrentBeamPositionsAsync()
        {
            var positions = await this.Component.call_getCurrentConfigurationAsync();
            return positions.positions.ToArray();
        }

        public void OnDrawGizmos()
        {
            if (!showGizmos)
                return;
            DrawGizmos();
        }

        public void DrawGizmos()
        {
            if (displayAxis)
            {
                if (displayMode == DisplayMode.Reference)
                    DrawRefConfiguration(axisColor);
                else if (customStartConfiguration)
                    DrawStartConfiguration(axisColor);
                else
                    DrawRefConfiguration(axisColor);
            }

            if (displayAttachPoints && attachPoints != null)
            {
                var currentScale = displayScale;
                foreach (var attach in attachPoints)
                {
                    if (attach == null || attach.body == null)
                        continue;

                    var bodyPos = attach.body.transform.position;

                    var index = GetAttachIndex(attach);
                    var beamPos = bodyPos;
                    if (graphicalPositions.positions.Count == nbNodes)
                    {
                        beamPos = graphicalPositions.positions[index];
                    }
                    else
                    {
                        int nbAttachedPoints = graphicalPositions.positions.Count;

                        if (nbAttachedPoints > 0)
                        {

                            if (graphicalPositions.compressed)
                            {
                                int nodeIndex = 0;
                                int skipped = 0;
                                int count = 0;
                                for (int i = 0; i < graphicalPositions.skipped.Count; i++)
                                {
                                    skipped = graphicalPositions.skipped[i] + 1;
                                    count += skipped;
                                    if (count > index)
                                    {
                                        nodeIndex = i;
                                        break;
                                    }
                                }
                                if (nodeIndex == nbAttachedPoints - 1)
                                {
                                    beamPos = graphicalPositions.positions[nbAttachedPoints - 1];
                                }
                                else
                                {
                                    float lambda = ((float)count - index) / (float)skipped;
                                    beamPos = lambda * graphicalPositions.positions[nodeIndex] + (1 - lambda) * graphicalPositions.positions[nodeIndex + 1];
                                }
                            }
                            else
                            {
                                float pos = ((float)index * nbAttachedPoints) / nbNodes;
                                int nodeIndex = Mathf.FloorToInt(pos);
                                if (nodeIndex < nbAttachedPoints - 1)
                                {
                                    float lambda = pos - nodeIndex;
                                    beamPos = lambda * graphicalPositions.positions[nodeIndex + 1] + (1 - lambda) * graphicalPositions.positions[nodeIndex];
                                }
                                else
                                {
                                    beamPos = graphicalPositions.positions[nbAttachedPoints - 1];
                                }
                            }
                        }
                    }


                    Gizmos.color = attachColor;
                    Gizmos.DrawSphere(bodyPos, currentScale);
                    Gizmos.DrawCube(beamPos, new Vector3(currentScale, currentScale, currentScale));
                    Gizmos.DrawLine(bodyPos, beamPos);
                }
            }
        }

        public void OnDrawGizmosSelected()
        {
            DrawGizmos();
        }

        public enum DisplayMode
        {
            Reference,
            Initial
        }

        private void DrawRefConfiguration(Color color)
        {
            var tmp = Gizmos.color;
            Gizmos.color = color;
            Displacement world = Displacement.FromTransformWorld(transform);

            if (configurationType == wire_configuration.wc_straight)
            {
                if (referenceStartPosition != null && referenceEndPosition != null)
                {
                    Gizmos.DrawLine(referenceStartPosition.position, referenceEndPosition.position);
                }
                else
                {
                    Debug.LogError("Xde Beam : missing start or end position");
                }
            }
            else if (configurationType == wire_configuration.wc_positions && referenceConfiguration.Length > 1)
            {
                for (int i = 0; i < referenceConfiguration.Length - 1; i++)
                {
                    Gizmos.DrawLine(world * referenceConfiguration[i], world * referenceConfiguration[i + 1]);
                }
            }
            Gizmos.color = tmp;
        }


        private void DrawStartConfiguration(Color color)
        {
            Displacement world = Displacement.FromTransformWorld(transform);

            var tmp = Gizmos.color;
            Gizmos.color = color;
            if (startConfiguration.Length > 1)
            {
                for (int i = 0; i < startConfiguration.Length - 1; i++)
                {
                    Gizmos.DrawLine(world * startConfiguration[i], world * startConfiguration[i + 1]);
                }
            }
            Gizmos.color = tmp;
        }

    }

}
