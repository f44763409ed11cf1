// Stand-in for the CAD Exchanger SDK: the writers of plain mesh files (ASCII STL and OBJ), which write the
// triangles of a model's poly representations; the other formats need the CAD kernel and have no writer here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace cadex
{
    /// <summary>Takes a model's parts (Transfer) and then writes them to a file (WriteFile).</summary>
    public abstract class Base_Writer
    {
        protected Base_ProgressStatus m_status;
        protected readonly List<KeyValuePair<string, ModelData_IndexedTriangleSet>> m_sets = new List<KeyValuePair<string, ModelData_IndexedTriangleSet>>();

        public void SetProgressStatus(Base_ProgressStatus p_status) { m_status = p_status; }

        public bool Transfer(ModelData_Model p_model)
        {
            m_sets.Clear();
            p_model.Accept(new PartCollector(m_sets));
            return m_sets.Count > 0;
        }

        public bool WriteFile(Base_UTF16String p_fileName)
        {
            var text = new StringBuilder();
            for (int i = 0; i < m_sets.Count; i++)
            {
                if (m_status != null && m_status.WasCanceled()) return false;
                Write(text, m_sets[i].Key, m_sets[i].Value);
                m_status?.SetValue(100f * (i + 1) / m_sets.Count);
            }
            try { File.WriteAllText(p_fileName.ToString(), text.ToString()); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return false; }
            return true;
        }

        protected abstract void Write(StringBuilder p_text, string p_name, ModelData_IndexedTriangleSet p_set);

        protected static string Format(float p_value) { return p_value.ToString("R", CultureInfo.InvariantCulture); }

        protected static float[] Vertex(ModelData_IndexedTriangleSet p_set, int p_index)
        {
            return new[] { p_set.Coordinates[p_index * 3], p_set.Coordinates[p_index * 3 + 1], p_set.Coordinates[p_index * 3 + 2] };
        }

        private class PartCollector : ModelData_Model.ElementVisitor
        {
            private readonly List<KeyValuePair<string, ModelData_IndexedTriangleSet>> m_sets;
            public PartCollector(List<KeyValuePair<string, ModelData_IndexedTriangleSet>> p_sets) { m_sets = p_sets; }

            public override void Apply(ModelData_Part p_part)
            {
                var poly = p_part.PolyRepresentation(ModelData_RepresentationMask.ModelData_RM_Any);
                if (poly == null) return;
                for (uint i = 0; i < poly.Get().Size(); i++)
                {
                    var set = ModelData_IndexedTriangleSet.Cast(poly.Get().Element(i));
                    if (set != null && set.NumberOfFaces() > 0) m_sets.Add(new KeyValuePair<string, ModelData_IndexedTriangleSet>(p_part.Name().ToString(), set));
                }
            }
        }
    }

    /// <summary>ASCII STL: one solid a triangle set, with each facet's normal.</summary>
    public class STL_Writer : Base_Writer
    {
        protected override void Write(StringBuilder p_text, string p_name, ModelData_IndexedTriangleSet p_set)
        {
            p_text.Append("solid ").Append(p_name).Append('\n');
            for (int t = 0; t < p_set.NumberOfFaces(); t++)
            {
                float[] a = Vertex(p_set, p_set.Indices[t * 3]), b = Vertex(p_set, p_set.Indices[t * 3 + 1]), c = Vertex(p_set, p_set.Indices[t * 3 + 2]);
                float ux = b[0] - a[0], uy = b[1] - a[1], uz = b[2] - a[2], vx = c[0] - a[0], vy = c[1] - a[1], vz = c[2] - a[2];
                float nx = uy * vz - uz * vy, ny = uz * vx - ux * vz, nz = ux * vy - uy * vx;
                float length = (float)Math.Sqrt(nx * nx + ny * ny + nz * nz);
                if (length > 0) { nx /= length; ny /= length; nz /= length; }
                p_text.Append("  facet normal ").Append(Format(nx)).Append(' ').Append(Format(ny)).Append(' ').Append(Format(nz)).Append("\n    outer loop\n");
                foreach (var v in new[] { a, b, c })
                    p_text.Append("      vertex ").Append(Format(v[0])).Append(' ').Append(Format(v[1])).Append(' ').Append(Format(v[2])).Append('\n');
                p_text.Append("    endloop\n  endfacet\n");
            }
            p_text.Append("endsolid ").Append(p_name).Append('\n');
        }
    }

    /// <summary>OBJ: one object a triangle set, its vertices (v) and triangles (f, numbered from 1 over the file).</summary>
    public class OBJ_Writer : Base_Writer
    {
        private int m_written;

        protected override void Write(StringBuilder p_text, string p_name, ModelData_IndexedTriangleSet p_set)
        {
            if (p_text.Length == 0) m_written = 0;
            p_text.Append("o ").Append(p_name).Append('\n');
            for (int v = 0; v < p_set.NumberOfVertices(); v++)
            {
                float[] p = Vertex(p_set, v);
                p_text.Append("v ").Append(Format(p[0])).Append(' ').Append(Format(p[1])).Append(' ').Append(Format(p[2])).Append('\n');
            }
            for (int t = 0; t < p_set.NumberOfFaces(); t++)
            {
                p_text.Append("f ").Append(m_written + p_set.Indices[t * 3] + 1).Append(' ').Append(m_written + p_set.Indices[t * 3 + 1] + 1).Append(' ').Append(m_written + p_set.Indices[t * 3 + 2] + 1).Append('\n');
            }
            m_written += p_set.NumberOfVertices();
        }
    }
}
