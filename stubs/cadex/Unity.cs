// Stand-in for the CAD Exchanger SDK: the Unity object factory, which turns a model's poly representations
// into GameObjects with meshes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace cadex
{
    public class Unity_ObjectFactoryParameters
    {
        private Shader m_shader;
        /// <summary>
        /// The factory in this stub never reads the PMI, mesh optimization, triangle set merging
        /// and LOD settings, nor the culled transition value, so setting them changes nothing,
        /// while the SDK's factory applies them to the objects it builds.
        /// </summary>
        private bool m_importPmi, m_meshOptimization, m_mergeTriangleSets, m_importLods, m_adapt;
        private float m_scale = 1f, m_lodsCulledTransition;

        public Shader Shader() { return m_shader; }
        public void SetShader(Shader p_value) { m_shader = p_value; }
        public bool ImportPMI() { return m_importPmi; }
        public void SetImportPMI(bool p_value) { m_importPmi = p_value; }
        public float ScaleFactor() { return m_scale; }
        public void SetScaleFactor(float p_value) { m_scale = p_value; }
        public bool MeshOptimization() { return m_meshOptimization; }
        public void SetMeshOptimization(bool p_value) { m_meshOptimization = p_value; }
        public bool MergeTriangleSets() { return m_mergeTriangleSets; }
        public void SetMergeTriangleSets(bool p_value) { m_mergeTriangleSets = p_value; }
        public bool ImportLODs() { return m_importLods; }
        public void SetImportLODs(bool p_value) { m_importLods = p_value; }
        public bool AdaptToUnityCoordinateSystem() { return m_adapt; }
        public void SetAdaptToUnityCoordinateSystem(bool p_value) { m_adapt = p_value; }
        public void SetLODsCulledTransitionValue(float p_value) { m_lodsCulledTransition = p_value; }
    }

    /// <summary>
    /// Builds one GameObject per scene graph element under a root named after the model, and one child
    /// with a MeshFilter and a MeshRenderer per triangle set. Coordinates are scaled, and with the
    /// adaptation on, turned from the right-handed Z-up CAD frame into Unity's left-handed Y-up one.
    /// </summary>
    public class Unity_ObjectFactory
    {
        private Unity_ObjectFactoryParameters m_parameters = new Unity_ObjectFactoryParameters();
        private readonly Base_ProgressStatus m_status = new Base_ProgressStatus();

        public void SetParameters(Unity_ObjectFactoryParameters p_parameters) { m_parameters = p_parameters; }
        public void SetProgressStatusObserver(Base_ProgressStatus.Observer p_observer) { m_status.Register(p_observer); }
        public Base_ProgressStatus ProgressStatus() { return m_status; }

        /// <summary>
        /// Unlike the SDK's factory, which builds asynchronously, this stub builds the whole
        /// hierarchy within this call. It calls p_completed before returning, or, on cancel,
        /// destroys the root and returns without calling it.
        /// </summary>
        public void CreateAsync(ModelData_Model p_model, string p_name, Action<GameObject> p_completed, Dictionary<GameObject, ModelData_SceneGraphElement> p_elements)
        {
            var root = new GameObject(p_name);
            var builder = new Builder(this, root.transform, p_elements);
            p_model.Accept(builder);
            if (m_status.WasCanceled())
            {
                UnityEngine.Object.DestroyImmediate(root);
                return;
            }
            m_status.SetValue(100f);
            p_completed?.Invoke(root);
        }

        private class Builder : ModelData_Model.ElementVisitor
        {
            private readonly Unity_ObjectFactory m_factory;
            private readonly Dictionary<GameObject, ModelData_SceneGraphElement> m_elements;
            private readonly Stack<Transform> m_parents = new Stack<Transform>();

            public Builder(Unity_ObjectFactory p_factory, Transform p_root, Dictionary<GameObject, ModelData_SceneGraphElement> p_elements)
            {
                m_factory = p_factory;
                m_elements = p_elements;
                m_parents.Push(p_root);
            }

            private GameObject Add(ModelData_SceneGraphElement p_element, string p_name)
            {
                var go = new GameObject(p_name);
                go.transform.SetParent(m_parents.Peek(), false);
                m_elements?.Add(go, p_element);
                return go;
            }

            public override bool VisitEnter(ModelData_Assembly p_assembly) { m_parents.Push(Add(p_assembly, p_assembly.Name().ToString()).transform); return !m_factory.m_status.WasCanceled(); }
            public override void VisitLeave(ModelData_Assembly p_assembly) { m_parents.Pop(); }
            public override bool VisitEnter(ModelData_Instance p_instance) { m_parents.Push(Add(p_instance, p_instance.Name().IsEmpty() && p_instance.Reference() != null ? p_instance.Reference().Name().ToString() : p_instance.Name().ToString()).transform); return !m_factory.m_status.WasCanceled(); }
            public override void VisitLeave(ModelData_Instance p_instance) { m_parents.Pop(); }

            public override void Apply(ModelData_Part p_part)
            {
                if (m_factory.m_status.WasCanceled()) return;
                var go = Add(p_part, p_part.Name().ToString());
                var poly = p_part.PolyRepresentation(ModelData_RepresentationMask.ModelData_RM_Any);
                if (poly == null) return;
                var shapes = poly.Get();
                for (uint i = 0; i < shapes.Size(); i++)
                {
                    var set = ModelData_IndexedTriangleSet.Cast(shapes.Element(i));
                    if (set == null || set.NumberOfFaces() == 0) continue;
                    var child = new GameObject(set.Name().IsEmpty() ? p_part.Name() + "_" + i : set.Name().ToString());
                    child.transform.SetParent(go.transform, false);
                    child.AddComponent<MeshFilter>().sharedMesh = CreateMesh(set, child.name);
                    var material = new Material(m_factory.m_parameters.Shader());
                    var appearance = p_part.Appearance();
                    if (appearance != null)
                    {
                        var c = appearance.GenericColor().Value();
                        material.color = new Color(c.R(), c.G(), c.B(), c.A());
                    }
                    child.AddComponent<MeshRenderer>().sharedMaterial = material;
                }
            }

            private Mesh CreateMesh(ModelData_IndexedTriangleSet p_set, string p_name)
            {
                bool adapt = m_factory.m_parameters.AdaptToUnityCoordinateSystem();
                float scale = m_factory.m_parameters.ScaleFactor();
                var c = p_set.Coordinates;
                var vertices = new Vector3[p_set.NumberOfVertices()];
                for (int v = 0; v < vertices.Length; v++)
                {
                    vertices[v] = adapt ? new Vector3(c[v * 3], c[v * 3 + 2], c[v * 3 + 1]) * scale
                                        : new Vector3(c[v * 3], c[v * 3 + 1], c[v * 3 + 2]) * scale;
                }
                var triangles = p_set.Indices.ToArray();
                if (adapt)
                {
                    // Swapping two axes mirrors the model, so the winding is turned back.
                    for (int t = 0; t < triangles.Length; t += 3) { int k = triangles[t + 1]; triangles[t + 1] = triangles[t + 2]; triangles[t + 2] = k; }
                }
                var mesh = new Mesh { name = p_name, vertices = vertices, triangles = triangles };
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                return mesh;
            }
        }
    }
}
