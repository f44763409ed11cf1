// Stand-in for the CAD Exchanger SDK: the model, its scene graph, representations, properties and visitors.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace cadex
{
    public enum ModelData_RepresentationMask { ModelData_RM_Any, ModelData_RM_FineLOD, ModelData_RM_CoarseLOD }
    public enum ModelData_BodyType { ModelData_BT_Undefined, ModelData_BT_Acorn, ModelData_BT_Wireframe, ModelData_BT_Sheet, ModelData_BT_Solid }

    /// <summary>Iterates a snapshot of a list with HasNext and Next.</summary>
    public class Base_Iterator<T>
    {
        private readonly List<T> m_items;
        private int m_index;
        internal Base_Iterator(IEnumerable<T> p_items) { m_items = new List<T>(p_items); }
        public bool HasNext() { return m_index < m_items.Count; }
        public T Next() { return m_items[m_index++]; }
    }

    public class ModelData_BaseObject : IDisposable
    {
        private static readonly Dictionary<Type, int> s_typeIds = new Dictionary<Type, int>();
        protected Base_UTF16String m_name = new Base_UTF16String(string.Empty);

        internal static int IdOf(Type p_type)
        {
            lock (s_typeIds)
            {
                if (!s_typeIds.TryGetValue(p_type, out var id)) s_typeIds.Add(p_type, id = s_typeIds.Count + 1);
                return id;
            }
        }

        public int TypeId() { return IdOf(GetType()); }
        public Base_UTF16String Name() { return m_name; }
        /// <summary>
        /// Does nothing in this stub, whereas in the SDK's wrappers Dispose releases the native
        /// object the wrapper holds.
        /// </summary>
        public void Dispose() { }
    }

    public class ModelData_Color
    {
        private readonly float m_r, m_g, m_b, m_a;
        public ModelData_Color(float p_r, float p_g, float p_b, float p_a = 1f) { m_r = p_r; m_g = p_g; m_b = p_b; m_a = p_a; }
        public float R() { return m_r; }
        public float G() { return m_g; }
        public float B() { return m_b; }
        public float A() { return m_a; }
    }

    public class ModelData_GenericColor
    {
        private readonly ModelData_Color m_value;
        public ModelData_GenericColor(ModelData_Color p_value) { m_value = p_value; }
        public ModelData_Color Value() { return m_value; }
    }

    public class ModelData_Appearance : ModelData_BaseObject
    {
        private readonly ModelData_GenericColor m_color;
        public ModelData_Appearance(ModelData_Color p_color) { m_color = new ModelData_GenericColor(p_color); }
        public ModelData_GenericColor GenericColor() { return m_color; }
    }

    public class ModelData_Point
    {
        private readonly double m_x, m_y, m_z;
        public ModelData_Point(double p_x, double p_y, double p_z) { m_x = p_x; m_y = p_y; m_z = p_z; }
        public double X() { return m_x; }
        public double Y() { return m_y; }
        public double Z() { return m_z; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", m_x, m_y, m_z); }
    }

    public class ModelData_Box
    {
        private readonly ModelData_Point m_min, m_max;
        public ModelData_Box(ModelData_Point p_min, ModelData_Point p_max) { m_min = p_min; m_max = p_max; }
        public override string ToString() { return m_min + " - " + m_max; }
    }

    public class ModelData_PMIData : ModelData_BaseObject { }
    public class ModelData_Layer : ModelData_BaseObject { }

    /// <summary>Named values of a scene graph element.</summary>
    public class ModelData_PropertyTable : ModelData_BaseObject
    {
        public class TimeType
        {
            private readonly DateTime m_value;
            public TimeType(DateTime p_value) { m_value = p_value; }
            public override string ToString() { return m_value.ToString("s", CultureInfo.InvariantCulture); }
        }

        public abstract class Visitor
        {
            public virtual void Apply(Base_UTF16String p_name, int p_value) { }
            public virtual void Apply(Base_UTF16String p_name, long p_value) { }
            public virtual void Apply(Base_UTF16String p_name, float p_value) { }
            public virtual void Apply(Base_UTF16String p_name, double p_value) { }
            public virtual void Apply(Base_UTF16String p_name, TimeType p_value) { }
            public virtual void Apply(Base_UTF16String p_name, Base_UTF16String p_value) { }
            public virtual void Apply(Base_UTF16String p_name, ModelData_Point p_value) { }
            public virtual void Apply(Base_UTF16String p_name, ModelData_Box p_value) { }
        }

        private readonly List<KeyValuePair<Base_UTF16String, object>> m_values = new List<KeyValuePair<Base_UTF16String, object>>();

        public void Add(Base_UTF16String p_name, object p_value) { m_values.Add(new KeyValuePair<Base_UTF16String, object>(p_name, p_value)); }

        public void Accept(Visitor p_visitor)
        {
            foreach (var pair in m_values)
            {
                switch (pair.Value)
                {
                    case int i: p_visitor.Apply(pair.Key, i); break;
                    case long l: p_visitor.Apply(pair.Key, l); break;
                    case float f: p_visitor.Apply(pair.Key, f); break;
                    case double d: p_visitor.Apply(pair.Key, d); break;
                    case TimeType t: p_visitor.Apply(pair.Key, t); break;
                    case ModelData_Point p: p_visitor.Apply(pair.Key, p); break;
                    case ModelData_Box b: p_visitor.Apply(pair.Key, b); break;
                    default: p_visitor.Apply(pair.Key, new Base_UTF16String(Convert.ToString(pair.Value, CultureInfo.InvariantCulture))); break;
                }
            }
        }
    }

    public class ModelData_SceneGraphElement : ModelData_BaseObject
    {
        public class LayerIterator : Base_Iterator<ModelData_Layer>
        {
            public LayerIterator(ModelData_SceneGraphElement p_element) : base(p_element.m_layers) { }
        }

        private readonly List<ModelData_Layer> m_layers = new List<ModelData_Layer>();
        private ModelData_Appearance m_appearance;
        private ModelData_PropertyTable m_properties;
        private ModelData_PMIData m_pmi;

        public ModelData_Appearance Appearance() { return m_appearance; }
        public void SetAppearance(ModelData_Appearance p_appearance) { m_appearance = p_appearance; }
        public ModelData_PropertyTable Properties() { return m_properties; }
        public void AddProperties(ModelData_PropertyTable p_properties) { if (p_properties != null) m_properties = p_properties; }
        public ModelData_PMIData PMI() { return m_pmi; }
        public void AddPMI(ModelData_PMIData p_pmi) { if (p_pmi != null) m_pmi = p_pmi; }
        public void AddToLayer(ModelData_Layer p_layer) { m_layers.Add(p_layer); }
    }

    public class ModelData_Representation : ModelData_BaseObject { }

    public class ModelData_Body : ModelData_BaseObject
    {
        private readonly ModelData_BodyType m_type;
        public ModelData_Body(ModelData_BodyType p_type) { m_type = p_type; }
        public ModelData_BodyType BodyType() { return m_type; }
    }

    public class ModelData_BodyList
    {
        internal readonly List<ModelData_Body> m_bodies = new List<ModelData_Body>();
        public uint Size() { return (uint)m_bodies.Count; }
        public ModelData_Body Element(uint p_index) { return m_bodies[(int)p_index]; }
    }

    /// <summary>Exact geometry. No reader of this stand-in makes one.</summary>
    public class ModelData_BRepRepresentation : ModelData_Representation
    {
        private readonly ModelData_BodyList m_bodies = new ModelData_BodyList();
        public static int GetTypeId() { return IdOf(typeof(ModelData_BRepRepresentation)); }
        public ModelData_BodyList Get() { return m_bodies; }
        public Base_UTF16String Name(ModelData_Body p_body) { return p_body.Name(); }
    }

    public class ModelData_PolyVertexSet : ModelData_BaseObject { }

    /// <summary>Triangles: three indices a face into the coordinates.</summary>
    public class ModelData_IndexedTriangleSet : ModelData_PolyVertexSet
    {
        public readonly List<float> Coordinates = new List<float>();
        public readonly List<int> Indices = new List<int>();
        public static int GetTypeId() { return IdOf(typeof(ModelData_IndexedTriangleSet)); }
        public static ModelData_IndexedTriangleSet Cast(ModelData_PolyVertexSet p_set) { return p_set as ModelData_IndexedTriangleSet; }
        public int NumberOfFaces() { return Indices.Count / 3; }
        public int NumberOfVertices() { return Coordinates.Count / 3; }
    }

    public class ModelData_PolyShapeList
    {
        internal readonly List<ModelData_PolyVertexSet> m_shapes = new List<ModelData_PolyVertexSet>();
        public uint Size() { return (uint)m_shapes.Count; }
        public ModelData_PolyVertexSet Element(uint p_index) { return m_shapes[(int)p_index]; }
        public void Append(ModelData_PolyVertexSet p_shape) { m_shapes.Add(p_shape); }
    }

    public class ModelData_PolyRepresentation : ModelData_Representation
    {
        private readonly ModelData_PolyShapeList m_shapes = new ModelData_PolyShapeList();
        public static int GetTypeId() { return IdOf(typeof(ModelData_PolyRepresentation)); }
        public ModelData_PolyShapeList Get() { return m_shapes; }
    }

    public class ModelData_Part : ModelData_SceneGraphElement
    {
        public class RepresentationIterator : Base_Iterator<ModelData_Representation>
        {
            public RepresentationIterator(ModelData_Part p_part) : base(p_part.m_representations) { }
        }

        public abstract class VoidRepresentationVisitor : IDisposable
        {
            public virtual void Apply(ModelData_BRepRepresentation p_brep) { }
            public virtual void Apply(ModelData_PolyRepresentation p_poly) { }
            public void Dispose() { }
        }

        private readonly List<ModelData_Representation> m_representations = new List<ModelData_Representation>();

        public ModelData_Part(Base_UTF16String p_name) { m_name = p_name; }
        public static int GetTypeId() { return IdOf(typeof(ModelData_Part)); }
        public void AddRepresentation(ModelData_Representation p_representation) { m_representations.Add(p_representation); }
        public ModelData_BRepRepresentation BRepRepresentation() { return m_representations.Find(r => r is ModelData_BRepRepresentation) as ModelData_BRepRepresentation; }
        /// <summary>
        /// The mask is ignored in this stub, which returns the first polygonal representation
        /// whatever level of detail is asked for, unlike the SDK, which picks the representation
        /// that matches the mask.
        /// </summary>
        public ModelData_PolyRepresentation PolyRepresentation(ModelData_RepresentationMask p_mask) { return m_representations.Find(r => r is ModelData_PolyRepresentation) as ModelData_PolyRepresentation; }

        public void Accept(VoidRepresentationVisitor p_visitor)
        {
            foreach (var r in m_representations)
            {
                if (r is ModelData_BRepRepresentation brep) p_visitor.Apply(brep);
                else if (r is ModelData_PolyRepresentation poly) p_visitor.Apply(poly);
            }
        }
    }

    public class ModelData_Instance : ModelData_SceneGraphElement
    {
        private ModelData_SceneGraphElement m_reference;
        public ModelData_Instance(ModelData_SceneGraphElement p_reference) { m_reference = p_reference; }
        public ModelData_SceneGraphElement Reference() { return m_reference; }
        public void SetReference(ModelData_SceneGraphElement p_reference) { m_reference = p_reference; }
    }

    public class ModelData_Assembly : ModelData_SceneGraphElement
    {
        internal readonly List<ModelData_Instance> m_instances = new List<ModelData_Instance>();
        public ModelData_Assembly(Base_UTF16String p_name) { m_name = p_name; }
        public void AddInstance(ModelData_Instance p_instance) { m_instances.Add(p_instance); }
    }

    public class ModelData_Model : ModelData_BaseObject
    {
        public abstract class ElementVisitor
        {
            public virtual bool VisitEnter(ModelData_Assembly p_assembly) { return true; }
            public virtual void VisitLeave(ModelData_Assembly p_assembly) { }
            public virtual bool VisitEnter(ModelData_Instance p_instance) { return true; }
            public virtual void VisitLeave(ModelData_Instance p_instance) { }
            public virtual void Apply(ModelData_Part p_part) { }
        }

        public class VoidElementVisitor : ElementVisitor { }

        public class ElementIterator : Base_Iterator<ModelData_SceneGraphElement>
        {
            public ElementIterator(ModelData_Model p_model) : base(p_model.m_roots) { }
        }

        private readonly List<ModelData_SceneGraphElement> m_roots = new List<ModelData_SceneGraphElement>();
        private ModelData_PropertyTable m_properties;
        private ModelData_Drawing m_drawing;

        public bool IsEmpty() { return m_roots.Count == 0 && m_drawing == null; }
        public void Clear() { m_roots.Clear(); m_properties = null; m_drawing = null; }
        public void AddRoot(ModelData_SceneGraphElement p_element) { m_roots.Add(p_element); }
        public ModelData_PropertyTable Properties() { return m_properties; }
        public void AddProperties(ModelData_PropertyTable p_properties) { if (p_properties != null) m_properties = p_properties; }
        public ModelData_Drawing Drawing() { return m_drawing; }
        public void SetDrawing(ModelData_Drawing p_drawing) { m_drawing = p_drawing; }

        /// <summary>The SDK's own formats (.xml, .cdx) need the native kernel: the stand-in can't open them.</summary>
        public bool Open(Base_UTF16String p_fileName, bool p_readOnly, Base_ProgressStatus p_status) { return false; }

        public void Accept(ElementVisitor p_visitor)
        {
            foreach (var root in m_roots.ToArray()) Visit(root, p_visitor);
        }

        private static void Visit(ModelData_SceneGraphElement p_element, ElementVisitor p_visitor)
        {
            switch (p_element)
            {
                case ModelData_Part part:
                    p_visitor.Apply(part);
                    break;
                case ModelData_Assembly assembly:
                    if (p_visitor.VisitEnter(assembly))
                        foreach (var instance in assembly.m_instances.ToArray()) Visit(instance, p_visitor);
                    p_visitor.VisitLeave(assembly);
                    break;
                case ModelData_Instance instance:
                    if (p_visitor.VisitEnter(instance) && instance.Reference() != null) Visit(instance.Reference(), p_visitor);
                    p_visitor.VisitLeave(instance);
                    break;
            }
        }
    }

    public class ModelAlgo_BRepMesherParameters
    {
        private double m_angular = 0.5, m_chordal = 0.01;
        private bool m_relative;
        public double AngularDeflection() { return m_angular; }
        public void SetAngularDeflection(double p_value) { m_angular = p_value; }
        public double ChordalDeflection() { return m_chordal; }
        public void SetChordalDeflection(double p_value) { m_chordal = p_value; }
        public void SetIsRelativeChordalDeflection(bool p_value) { m_relative = p_value; }
    }

    /// <summary>Meshing exact geometry needs the CAD kernel; the stand-in's models have none, so there is nothing to mesh.</summary>
    public class ModelAlgo_BRepMesher
    {
        private readonly ModelAlgo_BRepMesherParameters m_parameters;
        public ModelAlgo_BRepMesher(ModelAlgo_BRepMesherParameters p_parameters) { m_parameters = p_parameters; }
        public void Compute(ModelData_Part p_part) { }
    }

    public class ModelSimplifier_MeshSimplifierParameters
    {
        public enum DegreeOfSimplificationType { DEGREE_LOW, DEGREE_MEDIUM, DEGREE_HIGH }
        public DegreeOfSimplificationType Degree { get; private set; }
        public void SetDegreeOfSimplification(DegreeOfSimplificationType p_degree) { Degree = p_degree; }
    }

    /// <summary>Mesh decimation is part of the CAD kernel: the stand-in hands the model back as it is.</summary>
    public class ModelSimplifier_MeshSimplifier
    {
        private ModelSimplifier_MeshSimplifierParameters m_parameters;
        public void SetParameters(ModelSimplifier_MeshSimplifierParameters p_parameters) { m_parameters = p_parameters; }
        public ModelData_Model Perform(ModelData_Model p_model) { return p_model; }
    }
}
