/*
 * Converts the curve sets of a drawing layer into Unity line geometry grouped by color.
 * SetProgressScope first counts the layer's curve sets to size the progress range. Then, as the
 * layer is visited, each curve set picks its color and appends its curves to that color's
 * SimpleMesh. Every curve is sampled at eleven points, and straight stretches are reduced to their
 * endpoints. TryGetMeshesData hands the collected meshes to the caller and empties the internal
 * store.
 */
using System.Collections.Generic;
using UnityEngine;
using cadex;

namespace GARTATRO.CadExchanger.Visitor
{
	// Class for creating layer
	public class DrawingLayerCreator : ModelData_DrawingElementVoidVisitor
	{
		/// <summary>
		/// Line-list data: each consecutive pair in Indices is one segment between two entries of
		/// Vertices.
		/// </summary>
		public class SimpleMesh
		{
			private List<Vector3> m_vertices;
			private List<int> m_indices;

			public List<Vector3> Vertices => m_vertices;
			public List<int> Indices => m_indices;

			public SimpleMesh()
			{
				m_vertices = new List<Vector3>();
				m_indices = new List<int>();
			}
		}


		/// <summary>
		/// Drawing coordinates are divided by this, so 2500 becomes 2.5.
		/// </summary>
		private const float RESIZE_COEF = 1000f;
		private const int UINT16 = 65536;

		public Color CurrentLayerColor { get; set; }

		private readonly ModelData_DrawingView m_view;
		/// <summary>
		/// One mesh per distinct color; curve sets with exactly equal colors share it.
		/// </summary>
		private readonly Dictionary<Color, SimpleMesh> m_meshesData;
		private Base_ProgressScope m_progressScope;

		public DrawingLayerCreator(ModelData_DrawingView p_view)
		{
			m_view = p_view;
			m_meshesData = new Dictionary<Color, SimpleMesh>();
			CurrentLayerColor = Color.magenta;
		}

		/// <summary>
		/// Call before visiting the layer. The range is the number of curve sets, matching the one
		/// step each Apply takes.
		/// </summary>
		public void SetProgressScope(Base_ProgressScope p_scope, ModelData_DrawingLayer p_layer)
		{
			m_progressScope = p_scope;
			var drawingCounter = new DrawingLayerCounter();
			p_layer.Accept(drawingCounter);
			m_progressScope.SetRange(0, drawingCounter.CurveCount);
		}

		public override void Apply(ModelData_DrawingCurveSet p_element)
		{
			using var scope = new Base_ProgressScope(m_progressScope, 1);
			var color = CurrentLayerColor;
			// The view's appearance for the element overrides the layer color. Only RGB is taken,
			// so alpha is 1.
			var appearance = m_view.ElementAppearance(p_element);
			if (appearance != null)
			{
				var appearanceColor = appearance.GenericColor().Value();
				color = new Color(appearanceColor.R(), appearanceColor.G(), appearanceColor.B());
			}

			var mesh = GetOrCreateColorMesh(color);

			for (uint i = 0; i < p_element.NumberOfCurves(); i++)
			{
				var curve = p_element.Curve(i);
				PopulateMesh(curve, mesh);
			}
		}

		private SimpleMesh GetOrCreateColorMesh(Color p_color)
		{
			m_meshesData.TryAdd(p_color, new SimpleMesh());
			return m_meshesData[p_color];
		}

		/// <summary>
		/// Returns false with null when nothing was collected. Otherwise the caller receives the
		/// same SimpleMesh objects, and later curve sets start new meshes.
		/// </summary>
		public bool TryGetMeshesData(out Dictionary<Color, SimpleMesh> p_meshesData)
		{
			if (m_meshesData.Count == 0)
			{
				p_meshesData = null;
				return false;
			}

			p_meshesData = new Dictionary<Color, SimpleMesh>();
			foreach (var (color, meshData) in m_meshesData)
				p_meshesData.Add(color, meshData);

			m_meshesData.Clear();
			return true;
		}

		private void PopulateMesh(ModelData_Curve2d p_curve, SimpleMesh p_mesh)
		{
			// New indices are offset by the vertices already present, so several curves can share
			// one mesh.
			var verticesStartIndex = p_mesh.Vertices.Count;
			var first = p_curve.UMin();
			// Eleven samples, ends included: UMin 0 and UMax 5 give step 0.5 and samples 0, 0.5,
			// ..., 5.
			var step = (p_curve.UMax() - first) / 10;
			var current = first;
			var vertices = new List<Vector3>();
			var curvatures = new List<double>();
			var hasNotZeroCurvature = false;
			for (var i = 0; i <= 10; i++)
			{
				var p = p_curve.Value(current);
				// Drawing X maps to Unity X and drawing Y to Unity Z, laying the drawing flat in
				// the XZ plane.
				var v = new Vector3((float)p.X() / RESIZE_COEF, 0, (float)p.Y() / RESIZE_COEF);
				vertices.Add(v);
				curvatures.Add(p_curve.Curvature(current));
				if (hasNotZeroCurvature == false)
					hasNotZeroCurvature = p_curve.Curvature(current) > float.Epsilon; 
				current += step;
			}

			// если кривая линейна (для линии и прямолинейного сегмента все точки на одной кривизне 0)
			// то создаём две вершины и одно ребро линии
			if (hasNotZeroCurvature == false)
			{
				var v1 = vertices[0];
				var v2 = vertices[vertices.Count - 1];
				p_mesh.Vertices.Add(v1);
				p_mesh.Vertices.Add(v2);
				p_mesh.Indices.Add(verticesStartIndex);
				p_mesh.Indices.Add(verticesStartIndex + 1);
				return;
			}

			// создаём смещённую линию если первые N точек прямые
			// т.е. убираем вершины и рёбра где кривизна 0
			// добавляем начальную и конечную вершину попавшейся последовательности
			// и убираем все остальные
			var zeroPairs = GetConsecutiveZeros(curvatures);
			var indexToAdd = 0;
			var localPairIndex = 0;
			// Trace for run (0,3): i=0 adds samples 0 and 3 as two vertices joined by a segment,
			// i=1..3 add nothing, and i=4 adds sample 4 joined to sample 3's vertex.
			for (var i = 0; i < vertices.Count; i++)
			{
				if (localPairIndex < zeroPairs.Count && i >= zeroPairs[localPairIndex].Item1 &&
				    i <= zeroPairs[localPairIndex].Item2)
				{
					if (i == zeroPairs[localPairIndex].Item1)
					{
						p_mesh.Vertices.Add(vertices[zeroPairs[localPairIndex].Item1]);
						p_mesh.Vertices.Add(vertices[zeroPairs[localPairIndex].Item2]);
						if (i > 0)
						{
							p_mesh.Indices.Add(verticesStartIndex + indexToAdd - 1);
							p_mesh.Indices.Add(verticesStartIndex + indexToAdd);
						}
						p_mesh.Indices.Add(verticesStartIndex + indexToAdd);
						p_mesh.Indices.Add(verticesStartIndex + indexToAdd + 1);
						indexToAdd += 2;
					}

					if (i == zeroPairs[localPairIndex].Item2)
						localPairIndex++;
				}
				else
				{
					p_mesh.Vertices.Add(vertices[i]);
					if (i > 0)
					{
						p_mesh.Indices.Add(verticesStartIndex + indexToAdd - 1);
						p_mesh.Indices.Add(verticesStartIndex + indexToAdd);
					}

					indexToAdd++;
				}
			}
		}

		/// <summary>
		/// Returns inclusive index ranges of two or more consecutive near-zero curvatures. For
		/// example, [0,0,0,0,k,...] gives (0,3), while a lone zero between curved samples gives
		/// nothing and stays an ordinary vertex.
		/// </summary>
		private List<(int, int)> GetConsecutiveZeros(List<double> p_curvatures)
		{
			var ranges = new List<(int, int)>();
			var startIndex = -1;
			for (var i = 0; i < p_curvatures.Count; i++)
			{
				if (p_curvatures[i] < float.Epsilon)
				{
					if (startIndex == -1)
						startIndex = i;

					if (i == p_curvatures.Count - 1)
						if (i - startIndex > 0)
							ranges.Add((startIndex, i));
				}
				else
				{
					if (startIndex != -1 && i - startIndex > 1)
						ranges.Add((startIndex, i - 1));

					startIndex = -1;
				}
			}

			return ranges;
		}
	}
}
