/*
 * Renders a beam as a line strip through its visible nodes. Each SetPositions call converts world
 * displacements into local space, drops hidden nodes at both ends, and stores each node's rotated
 * Y axis as the normal and rotated Z axis as the tangent, plus u texture coordinates when enabled.
 * Line indices are rebuilt only when the visible count changes. The radius reaches rendering only
 * through the material's _Radius property, so InitMaterial has to have run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using RalmeTor.Core;
using xde.unity.math;

namespace XdeRendering
{
    [ExecuteInEditMode]
    [AddComponentMenu("")]
    [Obsolete("Use XdeBeamMeshRenderer instead")]
    public class XdeBeamRenderer : XdeFlexibleRenderer
    {
        [FormerlySerializedAs("_radius")]
        // radius directly controls how it is rendered, it reproduces the XDE renderer
        [SerializeField]
        [ReadOnly] private float radius = 0.01f;

        /// <summary>
        /// The getter returns the stored radius, while the setter pushes the effective radius, the
        /// override when positive, to the material.
        /// </summary>
        public override float Radius {
            get
            {
                return radius;
            }
            set
            {
                radius = value;
                var realRadius = radiusOverride > 0f ? radiusOverride : radius;
                if (wireMaterial != null)
                {
                    wireMaterial.SetFloat("_Radius", realRadius);
                }
            }
        }

        private MeshFilter meshFilter;

        [FormerlySerializedAs("use_texture")]
        public bool useTexture = false;

        [FormerlySerializedAs("template_material")]
        [HideInInspector]
        public Material templateMaterial;

        private Material wireMaterial;
        private Material localMaterial;

        // material creation might depend on outer classes, granularity is needed

        /// Determine how much the texture coordinates range vary between 2 nodes
        public float textureRange = 1f;

        /** number of nodes at start that are skipped, because vanishing */
        public int ignoredStartNodes = 0;

        /** number of nodes at the end that are skipped, because vanishing */
        public int ignoredEndNodes = -1;

        /** if > 0 will use this radius instead of one provided by a beam */
        public float radiusOverride = 0f;

        [ReadOnly]
        public int nbDisplayedPoints;

        // liste des positions a passer a la Mesh

        private List<Vector3> positions;
        private List<Vector3> coAxisY;
        private List<Vector4> coAxisZ;
        private List<Vector2> uvcoords;
        private List<int> indices; // range(max(nodes)[

        // tools
        private Vector3 Y = Vector3.up;
        private Vector3 Z = Vector3.forward;

        private bool sizeChanged = false;

        private bool initDone = false;
        public void InitRadius() {
            XdeCircularBeam beam = GetComponent<XdeCircularBeam>();
            if (beam != null && beam.beamMaterial != null) {
                radius = beam.beamMaterial.Radius;
            }
        }

        /// <summary>
        /// Gives this renderer its own material instance: in play mode Renderer.material copies the
        /// assigned template, in edit mode an explicit copy becomes the shared material. With no
        /// template it only logs a warning and leaves the material unset.
        /// </summary>
        public void InitMaterial()
        {

            if (templateMaterial == null)
            {
                Debug.LogWarning("beam renderer requires a template material");
                return;
            }
            // always use a new instance of this material
            MeshRenderer renderer = GetComponent<MeshRenderer>();
            if (Application.isPlaying)
            {
                renderer.sharedMaterial = templateMaterial;
                wireMaterial = renderer.material;
            }
            else
            {
                localMaterial = new Material(templateMaterial);
                wireMaterial = localMaterial;
                renderer.sharedMaterial = localMaterial;
            }
            // the outer radius is slightly bigger than the radius
            float realRadius = radiusOverride > 0f ? radiusOverride : radius;
            wireMaterial.SetFloat("_Radius", realRadius);
        }

        void InitRendering() {
            if (initDone) {
                return;
            }
            if (meshFilter == null && GetComponent<MeshFilter>() != null) {
                meshFilter = GetComponent<MeshFilter>();
            }
            meshFilter.sharedMesh = new Mesh();
            // all lists are created:
            initDone = true;
            positions = new List<Vector3>();
            uvcoords = new List<Vector2>();
            coAxisY = new List<Vector3>();
            coAxisZ = new List<Vector4>();
            indices = new List<int>();
            // The radius and material are set up only when no material exists yet, so an existing
            // instance is kept.
            if (wireMaterial == null) {
                InitRadius();
                InitMaterial();
            }
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the inspector; it loads the
        /// default template from Resources before building the material.
        /// </summary>
        void Reset() {
            Material m = (Material)(Resources.Load("Beam/BeamMaterial"));
            templateMaterial = m;
            InitMaterial();
            // will generate beam positions if they have not been received yet
            XdeCircularBeam beam = GetComponent<XdeCircularBeam>();
            if (beam != null) {
                beam.UpdateRendering(true);
            }
        }

        void OnEnable() {
            InitRendering();
        }

        /// <summary>
        /// Requires InitMaterial to have produced wireMaterial.
        /// </summary>
        public void SetColor(Color c) {
            wireMaterial.SetColor("_Color", c);
        }

        /// <summary>
        /// Stored only; applied on the next SetPositions call.
        /// </summary>
        public override void SetHiddenNodes(int num_hidden_start, int num_hidden_end)
        {
            ignoredStartNodes = num_hidden_start;
            ignoredEndNodes = num_hidden_end;
        }

        public override void SetPositions(Displacement[] disp)
        {
            if (!Application.isPlaying) { // sometimes, object does not receive Awake
                InitRendering();
            }
            if (!initDone) {
                return;
            }
            // Hidden counts below zero count as zero, so the default ignoredEndNodes of -1 hides
            // nothing.
            int visibleCount = disp.Length - (ignoredStartNodes > 0 ? ignoredStartNodes : 0) - (ignoredEndNodes > 0 ? ignoredEndNodes : 0);
            // UVs are rebuilt only when the visible count changes, keeping them the same length as
            // the vertices UpdateMesh assigns.
            if (useTexture && visibleCount != uvcoords.Count && visibleCount > 0)
            {
                uvcoords.Clear();
                // UV u runs from 0 toward textureRange across the visible nodes only.
                // For example, with 4 visible nodes and a range of 1, u takes the values 0, 0.25, 0.5 and
                // 0.75.
                float scale = textureRange / (float)visibleCount;
                for (int i = 0; i < visibleCount; i++)
                {
                    uvcoords.Add(new Vector2((float)i * scale, 0f));
                }
            }
            int start = ignoredStartNodes > 0 ? ignoredStartNodes : 0;
            int stop = ignoredEndNodes > 0 ? ignoredEndNodes : 0;
            positions.Clear();
            coAxisY.Clear();
            coAxisZ.Clear();
            // With fewer than two nodes the lists are emptied but UpdateMesh is not called, so the
            // mesh keeps its previous content.
            if (disp.Length < 2)
            {
                return;
            }
            Displacement w2l = Displacement.FromTransformWorld(transform).inverse;
            // Example: 10 nodes with 2 hidden at the start and 1 at the end copy disp[2] through
            // disp[8].
            for(int i=0; i<disp.Length-start-stop; i++) {
                Displacement d = w2l * (disp[i+start]);
                positions.Add(d.position);
                coAxisY.Add(d.rotation * Y);
                Vector3 z = d.rotation * Z;
                coAxisZ.Add(new Vector4(z.x, z.y, z.z, 1f));
            }
            // Indices are simply 0 to count - 1 in order; rebuilding them sets sizeChanged, so
            // UpdateMesh clears the mesh and reassigns the topology.
            if (disp.Length >= 2 && disp.Length - start - stop != indices.Count)
            {
                indices.Clear();
                for (int i = 0; i < disp.Length - start - stop; i++) {
                    indices.Add(i);
                }
                sizeChanged = true;
            }
            UpdateMesh();
        }

        public override void SetPositions(xde_types.core.beam_positions pos)
        {
            if (!Application.isPlaying) { // sometimes, object does not receive Awake
                InitRendering();
            }
            if (!initDone) {
                return;
            }
            int start = ignoredStartNodes > 0 ? ignoredStartNodes : 0;
            int stop = ignoredEndNodes > 0 ? ignoredEndNodes : 0;
            // last_index is the number of visible nodes, not an index: positions.Count minus both
            // hidden counts.
            var last_index = pos.positions.Count-start-stop;
            nbDisplayedPoints = last_index; // for debugging
            if (useTexture && last_index != uvcoords.Count && last_index > 0)
            {
                uvcoords.Clear();
                float scale = textureRange / (float)last_index;
                for (int i = 0; i < last_index; i++)
                {
                    uvcoords.Add(new Vector2((float)i * scale, 0f));
                }
            }
            positions.Clear();
            coAxisY.Clear();
            coAxisZ.Clear();
            if (pos.positions.Count < 2)
            {
                return;
            }
            Displacement w2l = Displacement.FromTransformWorld(transform).inverse;
            for(int i=0; i<last_index; i++) {
                Displacement d = w2l * pos.positions[i+start].displacement;
                positions.Add(d.position);
                coAxisY.Add(d.rotation * Y);
                Vector3 z = d.rotation * Z;
                coAxisZ.Add(new Vector4(z.x, z.y, z.z, 1f));
            }
            if (last_index != indices.Count)
            {
                indices.Clear();
                for (int i = 0; i < last_index; i++) {
                    indices.Add(i);
                }
                sizeChanged = true;
            }
            UpdateMesh();
        }

        private void UpdateMesh()
        {
            Mesh mesh = meshFilter.sharedMesh;
            if (sizeChanged)
            {
                mesh.Clear();
            }
            // All vertex attributes are replaced on each call; normals carry the frames' Y axes
            // and tangents their Z axes, not surface directions.
            mesh.vertices = positions.ToArray();
            if (useTexture)
            {
                mesh.uv = uvcoords.ToArray();
            }
            mesh.normals = coAxisY.ToArray();
            mesh.tangents = coAxisZ.ToArray();
            // Indices are set after the new vertices, so they match the current vertex count.
            if (sizeChanged)
            {
                mesh.SetIndices(indices.ToArray(), MeshTopology.LineStrip, 0);
                sizeChanged = false;
            }
            mesh.RecalculateBounds();
        }
    }
}
