/*
 * Extension helpers for rebuilding CAD parts and models. CopyPart clones a part's metadata without
 * geometry, and CopyPolyRepresentation and AddFilteredRepresentation then add selected
 * representations to such a copy. ApplyFilter rebuilds a model's roots after a filter visitor has
 * run.
 */
using System.Linq;
using GARTATRO.CadExchanger.Visitor;

namespace GARTATRO.CadExchanger
{
    public static class ModelExtensions
    {
        public static cadex.ModelData_Part CopyPart(this cadex.ModelData_Part p_part)
        {
            // The copy carries name, appearance, properties, PMI and layer membership but no
            // representations; those are added separately.
            var newPart = new cadex.ModelData_Part(p_part.Name());
            newPart.SetAppearance(p_part.Appearance());
            newPart.AddProperties(p_part.Properties());
            newPart.AddPMI(p_part.PMI());

            var layerIterator = new cadex.ModelData_SceneGraphElement.LayerIterator(p_part);
            while (layerIterator.HasNext())
            {
                newPart.AddToLayer(layerIterator.Next());
            }
            return newPart;
        }

        public static bool CopyPolyRepresentation(this cadex.ModelData_Part p_part, cadex.ModelData_Part p_copy)
        {
            var polyCount = false;
            // Visits the part to count triangles; representations are copied only when at least
            // one is found, and the return value says whether that happened.
            using (var counter = new RepresentationCounter(false, true))
            {
                p_part.Accept(counter);
                if (counter.Stats.Triangles != 0)
                {
                    p_copy.AddFilteredRepresentation(p_part, RepresentationFilter.POLY_ONLY);
                    polyCount = true;
                }
            }
            return polyCount;
        }

        public static void AddFilteredRepresentation(this cadex.ModelData_Part p_part, cadex.ModelData_Part p_source, RepresentationFilter p_filter)
        {
            var repIterator = new cadex.ModelData_Part.RepresentationIterator(p_source);
            while (repIterator.HasNext())
            {
                var representation = repIterator.Next();
                // POLY_ONLY adds every representation except B-Rep, NONE adds every one except
                // polygonal; any other filter value adds nothing.
                if (p_filter == RepresentationFilter.POLY_ONLY)
                {
                    if (representation.TypeId() != cadex.ModelData_BRepRepresentation.GetTypeId())
                    {
                        p_part.AddRepresentation(representation);
                    }
                }

                if (p_filter == RepresentationFilter.NONE)
                {
                    if (representation.TypeId() != cadex.ModelData_PolyRepresentation.GetTypeId())
                    {
                        p_part.AddRepresentation(representation);
                    }
                }
            }
        }
        
        public static void ApplyFilter(this cadex.ModelData_Model p_model, ModelFilter p_filter)
        {
            // The visitor runs first, so its Roots are filled before the model is cleared.
            p_model.Accept(p_filter);
            var related = new System.Collections.Generic.List<cadex.ModelData_SceneGraphElement>();
            var it = new cadex.ModelData_Model.ElementIterator(p_model);
            while (it.HasNext())
            {
                var element = it.Next();
                if (element.TypeId() != cadex.ModelData_Part.GetTypeId())
                {
                    related.Add(element);
                }
            }
            // Properties and drawing are read before Clear and put back after it, so the rebuild
            // keeps them.
            var properties = p_model.Properties();
            var drawing = p_model.Drawing();
            p_model.Clear();
            p_model.AddProperties(properties);
            p_model.SetDrawing(drawing);

            // Non-part elements come first, then the filter's roots; Union drops duplicates, so an
            // element in both lists is added once.
            foreach (var element in related.Union(p_filter.Roots))
            {
                p_model.AddRoot(element);
            }
        }
    }
}
