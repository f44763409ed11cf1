/*
 * Tallies the contents of a drawing as a visitor. Each visited element is counted by its type id,
 * the 2D curves inside curve sets and piecewise contours are counted by curve type, and point sets
 * add their point count. Report turns these three tallies into text, with one line per element
 * kind and per curve type. Counts only grow, so one counter instance sums everything it has been
 * applied to.
 */
using System.Collections.Generic;
using System.Text;

using cadex;

namespace GARTATRO.CadExchanger.Visitor
{
	public class DrawingCounter : ModelData_DrawingElementVoidVisitor
	{
		/// <summary>
		/// Keyed by the element's TypeId; GetDrawingElementString maps each key back to a label
		/// when reporting.
		/// </summary>
		private readonly Dictionary<int, int> m_drawingElementsNumber = new();
		private readonly Dictionary<ModelData_CurveType, int> m_curves2DNumber = new();

		/// <summary>
		/// Total points over all point sets, not the number of point sets, which go into the
		/// element tally.
		/// </summary>
		private uint m_point2DNumber;

		public override void Apply(ModelData_DrawingAngularDimension p_element)
		{
			CountElement(p_element);
		}

		public override void Apply(ModelData_DrawingCurveSet p_element)
		{
			CountElement(p_element);
			// Besides the set itself, every curve it holds is tallied by geometric type.
			for (uint i = 0; i < p_element.NumberOfCurves(); i++)
			{
				var curve = p_element.Curve(i);
				CountCurve2d(curve);
			}
		}

		public override void Apply(ModelData_DrawingDiametricDimension p_element)
		{
			CountElement(p_element);
		}

		public override void Apply(ModelData_DrawingHatch p_element)
		{
			CountElement(p_element);
		}

		public override void Apply(ModelData_DrawingLinearDimension p_element)
		{
			CountElement(p_element);
		}

		public override void Apply(ModelData_DrawingPiecewiseContour p_element)
		{
			CountElement(p_element);
			for (uint i = 0; i < p_element.NumberOfCurves(); i++)
			{
				var curve = p_element.Curve(i);
				CountCurve2d(curve);
			}
		}

		public override void Apply(ModelData_DrawingPointSet p_element)
		{
			CountElement(p_element);
			m_point2DNumber += p_element.NumberOfPoints();
		}

		public override void Apply(ModelData_DrawingRadialDimension p_element)
		{
			CountElement(p_element);
		}

		public override void Apply(ModelData_DrawingText p_element)
		{
			CountElement(p_element);
		}

		/// <summary>
		/// Element lines come first, then the points line, which is left out when no points were
		/// seen, then one line per curve type.
		/// </summary>
		public string Report()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("--- Drawing Elements in the model view: ---");

			foreach (var element in m_drawingElementsNumber)
				stringBuilder.AppendLine($"[{GetDrawingElementString(element.Key)}] : {element.Value}");

			stringBuilder.AppendLine("--- 2D Geometry in the model view: ---");
			if (m_point2DNumber != 0)
				stringBuilder.AppendLine(
					"Points: " + m_point2DNumber + "");

			foreach (var element in m_curves2DNumber)
				stringBuilder.AppendLine($"[{GetStringType(element.Key)}] : {element.Value}");

			return stringBuilder.ToString();
		}

		/// <summary>
		/// The first sighting of a type stores 1 and later ones increment it, so three texts yield
		/// [Texts] : 3.
		/// </summary>
		private void CountElement(ModelData_DrawingElement p_element)
		{
			var type = p_element.TypeId();
			if (m_drawingElementsNumber.ContainsKey(type) == false)
			{
				m_drawingElementsNumber.Add(type, 1);
				return;
			}

			m_drawingElementsNumber[type]++;
		}

		private void CountCurve2d(ModelData_Curve2d p_curve)
		{
			var type = p_curve.Type();
			if (m_curves2DNumber.ContainsKey(type) == false)
			{
				m_curves2DNumber.Add(type, 1);
				return;
			}

			m_curves2DNumber[type]++;
		}

		/// <summary>
		/// Returns "Unnamed" when the object's name is empty, otherwise the name as a string.
		/// </summary>
		public static string GetDrawingName(ModelData_BaseObject p_object)
		{
			return p_object.Name().IsEmpty() ? "Unnamed" : $"{p_object.Name()}";
		}

		/// <summary>
		/// Curve types without a label here are reported as "Undefined".
		/// </summary>
		private static string GetStringType(ModelData_CurveType p_type)
		{
			switch (p_type)
			{
				case ModelData_CurveType.ModelData_CT_Line:
					return "Lines";
				case ModelData_CurveType.ModelData_CT_Circle:
					return "Circles";
				case ModelData_CurveType.ModelData_CT_Ellipse:
					return "Ellipses";
				case ModelData_CurveType.ModelData_CT_Hyperbola:
					return "Hyperbolas";
				case ModelData_CurveType.ModelData_CT_Parabola:
					return "Parabolas";
				case ModelData_CurveType.ModelData_CT_Bezier:
					return "Bezier Curves";
				case ModelData_CurveType.ModelData_CT_BSpline:
					return "BSpline Curves";
				case ModelData_CurveType.ModelData_CT_Offset:
					return "Offset Curves";
				case ModelData_CurveType.ModelData_CT_Trimmed:
					return "Trimmed Curves";
				default:
					return "Undefined";
			}
		}

		/// <summary>
		/// Compares against each element class's own type id; an id matching none of the nine
		/// listed classes becomes "Undefined elements".
		/// </summary>
		private static string GetDrawingElementString(int p_type)
		{
			if (p_type == ModelData_DrawingAngularDimension.GetTypeId())
				return "Angular Dimensions";
			if (p_type == ModelData_DrawingDiametricDimension.GetTypeId())
				return "Diametric Dimensions";
			if (p_type == ModelData_DrawingHatch.GetTypeId())
				return "Hatches";
			if (p_type == ModelData_DrawingLinearDimension.GetTypeId())
				return "Linear Dimensions";
			if (p_type == ModelData_DrawingPiecewiseContour.GetTypeId())
				return "Piecewise Contours";
			if (p_type == ModelData_DrawingPointSet.GetTypeId())
				return "Point Sets";
			if (p_type == ModelData_DrawingRadialDimension.GetTypeId())
				return "Radial Dimensions";
			if (p_type == ModelData_DrawingText.GetTypeId())
				return "Texts";
			if (p_type == ModelData_DrawingCurveSet.GetTypeId())
				return "Curve Sets";

			return "Undefined elements";
		}
	}
}
