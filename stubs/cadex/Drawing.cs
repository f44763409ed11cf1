// Stand-in for the CAD Exchanger SDK: 2D drawings (sheets, views, layers, elements, curves). No reader of
// the stand-in makes a drawing, so these only hold what is put in them.
using System;
using System.Collections.Generic;

namespace cadex
{
    public enum ModelData_CurveType
    {
        ModelData_CT_Undefined, ModelData_CT_Line, ModelData_CT_Circle, ModelData_CT_Ellipse, ModelData_CT_Hyperbola,
        ModelData_CT_Parabola, ModelData_CT_Bezier, ModelData_CT_BSpline, ModelData_CT_Offset, ModelData_CT_Trimmed
    }

    public class ModelData_Point2d
    {
        private readonly double m_x, m_y;
        public ModelData_Point2d(double p_x, double p_y) { m_x = p_x; m_y = p_y; }
        public double X() { return m_x; }
        public double Y() { return m_y; }
    }

    /// <summary>A straight segment from one point to another over [0, 1].</summary>
    public class ModelData_Curve2d : ModelData_BaseObject
    {
        private readonly ModelData_Point2d m_start, m_end;
        public ModelData_Curve2d(ModelData_Point2d p_start, ModelData_Point2d p_end) { m_start = p_start; m_end = p_end; }
        public ModelData_CurveType Type() { return ModelData_CurveType.ModelData_CT_Line; }
        public double UMin() { return 0; }
        public double UMax() { return 1; }
        public ModelData_Point2d Value(double p_u) { return new ModelData_Point2d(m_start.X() + (m_end.X() - m_start.X()) * p_u, m_start.Y() + (m_end.Y() - m_start.Y()) * p_u); }
        public double Curvature(double p_u) { return 0; }
    }

    public abstract class ModelData_DrawingElement : ModelData_BaseObject
    {
        internal abstract void Accept(ModelData_DrawingElementVoidVisitor p_visitor);
    }

    public class ModelData_DrawingCurveSet : ModelData_DrawingElement
    {
        internal readonly List<ModelData_Curve2d> m_curves = new List<ModelData_Curve2d>();
        public static int GetTypeId() { return IdOf(typeof(ModelData_DrawingCurveSet)); }
        public uint NumberOfCurves() { return (uint)m_curves.Count; }
        public ModelData_Curve2d Curve(uint p_index) { return m_curves[(int)p_index]; }
        internal override void Accept(ModelData_DrawingElementVoidVisitor p_visitor) { p_visitor.Apply(this); }
    }

    public class ModelData_DrawingPiecewiseContour : ModelData_DrawingElement
    {
        internal readonly List<ModelData_Curve2d> m_curves = new List<ModelData_Curve2d>();
        public static int GetTypeId() { return IdOf(typeof(ModelData_DrawingPiecewiseContour)); }
        public uint NumberOfCurves() { return (uint)m_curves.Count; }
        public ModelData_Curve2d Curve(uint p_index) { return m_curves[(int)p_index]; }
        internal override void Accept(ModelData_DrawingElementVoidVisitor p_visitor) { p_visitor.Apply(this); }
    }

    public class ModelData_DrawingPointSet : ModelData_DrawingElement
    {
        internal readonly List<ModelData_Point2d> m_points = new List<ModelData_Point2d>();
        public static int GetTypeId() { return IdOf(typeof(ModelData_DrawingPointSet)); }
        public uint NumberOfPoints() { return (uint)m_points.Count; }
        internal override void Accept(ModelData_DrawingElementVoidVisitor p_visitor) { p_visitor.Apply(this); }
    }

    public class ModelData_DrawingAngularDimension : ModelData_DrawingElement
    {
        public static int GetTypeId() { return IdOf(typeof(ModelData_DrawingAngularDimension)); }
        internal override void Accept(ModelData_DrawingElementVoidVisitor p_visitor) { p_visitor.Apply(this); }
    }

    public class ModelData_DrawingDiametricDimension : ModelData_DrawingElement
    {
        public static int GetTypeId() { return IdOf(typeof(ModelData_DrawingDiametricDimension)); }
        internal override void Accept(ModelData_DrawingElementVoidVisitor p_visitor) { p_visitor.Apply(this); }
    }

    public class ModelData_DrawingHatch : ModelData_DrawingElement
    {
        public static int GetTypeId() { return IdOf(typeof(ModelData_DrawingHatch)); }
        internal override void Accept(ModelData_DrawingElementVoidVisitor p_visitor) { p_visitor.Apply(this); }
    }

    public class ModelData_DrawingLinearDimension : ModelData_DrawingElement
    {
        public static int GetTypeId() { return IdOf(typeof(ModelData_DrawingLinearDimension)); }
        internal override void Accept(ModelData_DrawingElementVoidVisitor p_visitor) { p_visitor.Apply(this); }
    }

    public class ModelData_DrawingRadialDimension : ModelData_DrawingElement
    {
        public static int GetTypeId() { return IdOf(typeof(ModelData_DrawingRadialDimension)); }
        internal override void Accept(ModelData_DrawingElementVoidVisitor p_visitor) { p_visitor.Apply(this); }
    }

    public class ModelData_DrawingText : ModelData_DrawingElement
    {
        public static int GetTypeId() { return IdOf(typeof(ModelData_DrawingText)); }
        internal override void Accept(ModelData_DrawingElementVoidVisitor p_visitor) { p_visitor.Apply(this); }
    }

    public abstract class ModelData_DrawingElementVoidVisitor
    {
        public virtual void Apply(ModelData_DrawingAngularDimension p_element) { }
        public virtual void Apply(ModelData_DrawingCurveSet p_element) { }
        public virtual void Apply(ModelData_DrawingDiametricDimension p_element) { }
        public virtual void Apply(ModelData_DrawingHatch p_element) { }
        public virtual void Apply(ModelData_DrawingLinearDimension p_element) { }
        public virtual void Apply(ModelData_DrawingPiecewiseContour p_element) { }
        public virtual void Apply(ModelData_DrawingPointSet p_element) { }
        public virtual void Apply(ModelData_DrawingRadialDimension p_element) { }
        public virtual void Apply(ModelData_DrawingText p_element) { }
    }

    public class ModelData_DrawingLayer : ModelData_BaseObject
    {
        internal readonly List<ModelData_DrawingElement> m_elements = new List<ModelData_DrawingElement>();
        private readonly ModelData_Appearance m_appearance;
        public ModelData_DrawingLayer(Base_UTF16String p_name, ModelData_Appearance p_appearance) { m_name = p_name; m_appearance = p_appearance; }
        public ModelData_Appearance Appearance() { return m_appearance; }
        public void Accept(ModelData_DrawingElementVoidVisitor p_visitor) { foreach (var e in m_elements) e.Accept(p_visitor); }
    }

    public class ModelData_DrawingView : ModelData_BaseObject
    {
        private readonly Dictionary<ModelData_DrawingElement, ModelData_Appearance> m_appearances = new Dictionary<ModelData_DrawingElement, ModelData_Appearance>();
        public ModelData_Appearance ElementAppearance(ModelData_DrawingElement p_element) { return m_appearances.TryGetValue(p_element, out var a) ? a : null; }
    }

    public class ModelData_DrawingSheet : ModelData_BaseObject
    {
        public class ViewIterator : Base_Iterator<ModelData_DrawingView>
        {
            public ViewIterator(ModelData_DrawingSheet p_sheet) : base(p_sheet.m_views) { }
        }

        internal readonly List<ModelData_DrawingView> m_views = new List<ModelData_DrawingView>();
        public uint NumberOfViews() { return (uint)m_views.Count; }
    }

    public class ModelData_Drawing : ModelData_BaseObject
    {
        public class LayerIterator : Base_Iterator<ModelData_DrawingLayer>
        {
            public LayerIterator(ModelData_Drawing p_drawing) : base(p_drawing.m_layers) { }
        }

        public class SheetIterator : Base_Iterator<ModelData_DrawingSheet>
        {
            public SheetIterator(ModelData_Drawing p_drawing) : base(p_drawing.m_sheets) { }
        }

        internal readonly List<ModelData_DrawingLayer> m_layers = new List<ModelData_DrawingLayer>();
        internal readonly List<ModelData_DrawingSheet> m_sheets = new List<ModelData_DrawingSheet>();
        public uint NumberOfLayers() { return (uint)m_layers.Count; }
    }
}
