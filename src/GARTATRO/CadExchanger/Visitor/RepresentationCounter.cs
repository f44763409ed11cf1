/*
 * Visits a part's representations and counts them in Stats. Every B-Rep and polygonal
 * representation bumps its counter, and the constructor flags decide whether bodies are classified
 * by type and triangles summed. When a Report is attached, each representation gets an entry, with
 * nested detail lines when counting is on. Stats is never reset, so totals accumulate across
 * everything this instance visits.
 */
using System.Collections.Generic;
using cadex;
using GARTATRO.CadEx.Data;

namespace GARTATRO.CadExchanger.Visitor
{
	public class RepresentationCounter : ModelData_Part.VoidRepresentationVisitor
	{
		public Statistics Stats { get; }
		public bool IsShapeCounted { get; }
		public bool IsTriangleCounted { get; }

		public Report Report { get; set; }

		public RepresentationCounter(bool p_countShape, bool p_countTriangle)
		{
			Stats = new Statistics();
			IsShapeCounted = p_countShape;
			IsTriangleCounted = p_countTriangle;
			Report = null;
		}

		public override void Apply(ModelData_BRepRepresentation p_brep)
		{
			int undefined = 0;
			int acorn = 0;
			int wireframe = 0;
			int sheet = 0;
			int solid = 0;

			if (IsShapeCounted)
			{
				var details = new List<string>();
				var bodyList = p_brep.Get();
				if (bodyList != null)
				{
					// Shapes is a running total, and the header below shows it, so a second B-Rep
					// with 3 bodies after one with 2 reports 5 shapes.
					Stats.Shapes += (int)bodyList.Size();
					for (uint i = 0; i < bodyList.Size(); ++i)
					{
						var body = bodyList.Element(i);
						switch (body.BodyType())
						{
							case ModelData_BodyType.ModelData_BT_Undefined:
								++undefined;
								details.Add($"Undefined \"{p_brep.Name(body)}\"");
								break;
							case ModelData_BodyType.ModelData_BT_Acorn:
								++acorn;
								details.Add($"Acorn \"{p_brep.Name(body)}\"");
								break;
							case ModelData_BodyType.ModelData_BT_Wireframe:
								++wireframe;
								details.Add($"Wireframe \"{p_brep.Name(body)}\"");
                                break;
							case ModelData_BodyType.ModelData_BT_Sheet:
								++sheet;
								details.Add($"Sheet \"{p_brep.Name(body)}\"");
								break;
							case ModelData_BodyType.ModelData_BT_Solid:
								++solid;
								details.Add($"Solid \"{p_brep.Name(body)}\"");
								break;
							// Body types outside these five still count toward Shapes but get no
							// bucket or detail line.
							default:
								break;
						}
					}
				}

				// Layout: a header, an indented block with the five counts, and a deeper block
				// listing each body.
				Report?.AddEntry($"| BRep \"{p_brep.Name()}\" ({Stats.Shapes} shapes)");
				Report?.BeginBlock();
				Report?.AddEntry($"{undefined} undefined");
				Report?.AddEntry($"{acorn} acorn");
				Report?.AddEntry($"{wireframe} wireframe");
				Report?.AddEntry($"{sheet} sheet");
				Report?.AddEntry($"{solid} solid");

				Report?.BeginBlock();
				foreach (var itm in details)
				{
					Report?.AddEntry(itm);
				}
				Report?.EndBlock();

				Report?.EndBlock();
			}
			else
			{
				Report?.AddEntry($"| BRep \"{p_brep.Name()}\"");
			}

			// Counted even when shape counting is off or the body list is null.
			Stats.BRep++;
		}

		public override void Apply(ModelData_PolyRepresentation p_poly)
		{
			if (IsTriangleCounted)
			{
				var details = new List<string>();
				var shapeList = p_poly.Get();
				if (shapeList != null)
				{
					for (uint i = 0; i < shapeList.Size(); ++i)
					{
						var shape = shapeList.Element(i);
						// Only indexed triangle sets add faces to Triangles; any other shape is
						// just listed by name.
						if (shape.TypeId() == ModelData_IndexedTriangleSet.GetTypeId())
						{
							var triSet = ModelData_IndexedTriangleSet.Cast(shape);
							Stats.Triangles += triSet.NumberOfFaces();
							details.Add($"TriangleSet \"{shape.Name()}\"");
						}
						else
						{
							details.Add($"Shape \"{shape.Name()}\"");
						}
					}
				}

				// Triangles is likewise cumulative over all polygonal representations visited so
				// far.
				Report?.AddEntry($"| Poly \"{p_poly.Name()}\" ({Stats.Triangles} triangles)");
				Report?.BeginBlock();

				foreach (var itm in details)
				{
					Report?.AddEntry(itm);
				}

				Report?.EndBlock();
			}
			else
			{
				Report?.AddEntry($"| Poly \"{p_poly.Name()}\"");
			}

			Stats.Polygonal++;
		}
	}
}
