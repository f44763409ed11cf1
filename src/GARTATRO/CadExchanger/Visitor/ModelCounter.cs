/*
 * Walks a model counting assemblies, instances and parts. When a Report is attached, it also
 * writes an indented outline of the hierarchy with per-part representation details. Each Enter
 * method opens a report block and the matching Leave method closes it, so the nesting follows the
 * tree. ModelFilter uses only the Parts count, to size its progress range.
 */
using cadex;
using GARTATRO.CadEx.Data;

namespace GARTATRO.CadExchanger.Visitor
{
	public class ModelCounter : ModelData_Model.VoidElementVisitor
	{
		public int Assemblies { get; private set; }
		public int Parts { get; private set; }
		public int Instances { get; private set; }

		public Statistics Stats { get; }
		public Report Report { get; set; }

		public ModelCounter()
		{
			Assemblies = 0;
			Parts = 0;
			Instances = 0;

			Stats = new Statistics();
			Report = null;
		}

		public override bool VisitEnter(ModelData_Assembly p_assembly)
		{
			Report?.AddEntry($"Assembly \"{p_assembly.Name()}\"");
			Report?.BeginBlock();

			Assemblies++;

			return base.VisitEnter(p_assembly);
		}

		public override void VisitLeave(ModelData_Assembly p_assembly)
		{
			base.VisitLeave(p_assembly);
			Report?.EndBlock();
		}

		public override bool VisitEnter(ModelData_Instance p_instance)
		{
			Report?.AddEntry($"Instance \"{p_instance.Name()}\"");
			Report?.BeginBlock();

			Instances++;

			return base.VisitEnter(p_instance);
		}

		public override void VisitLeave(ModelData_Instance p_instance)
		{
			base.VisitLeave(p_instance);
			Report?.EndBlock();
		}

		/// <summary>
		/// Representation statistics are gathered and summed into Stats only when a Report is set;
		/// Parts is counted either way.
		/// </summary>
		public override void Apply(ModelData_Part p_part)
		{
			if (Report != null)
			{
				// Both counting flags are on, with a separate report that is nested under this
				// part's entry.
				var visitor = new RepresentationCounter(true, true);
				visitor.Report = new Report();
				p_part.Accept(visitor);
				Report.AddEntry($"-Part \"{p_part.Name()}\" has {visitor.Stats.BRep + visitor.Stats.Polygonal} representations");
				Report.BeginBlock();
				Report.MergeReport(visitor.Report);
				Report.EndBlock();

				Stats.BRep += visitor.Stats.BRep;
				Stats.Polygonal += visitor.Stats.Polygonal;
				Stats.Shapes += visitor.Stats.Shapes;
				Stats.Triangles += visitor.Stats.Triangles;
			}

			Parts++;
		}
	}
}
