/*
 * Counts visited curve-set elements, one per set however many curves it holds.
 */
using cadex;

namespace GARTATRO.CadExchanger.Visitor
{
	public class DrawingLayerCounter : ModelData_DrawingElementVoidVisitor
	{
		private int m_curveCount;

		public int CurveCount => m_curveCount;

		public override void Apply(ModelData_DrawingCurveSet arg0)
		{
			m_curveCount++;
		}
	}
}
