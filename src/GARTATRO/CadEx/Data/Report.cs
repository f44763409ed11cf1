/*
 * Collects text lines, each indented two spaces per open block. BeginBlock and EndBlock open and
 * close blocks, and MergeReport adds another report's lines at the current depth.
 */
using System.Collections.Generic;
using System.Text;

namespace GARTATRO.CadEx.Data
{
    /// <summary>
    /// A text report of nested entries: each block indents the entries added in it.
    /// </summary>
    public class Report
    {
        private readonly List<string> m_entries = new List<string>();
        private int m_depth;

        public IReadOnlyList<string> Entries => m_entries;

        public void AddEntry(string p_entry)
        {
            m_entries.Add(new string(' ', 2 * m_depth) + p_entry);
        }

        public void BeginBlock()
        {
            m_depth++;
        }

        public void EndBlock()
        {
            // Extra EndBlock calls leave the depth at zero instead of making it negative.
            if (m_depth > 0)
                m_depth--;
        }

        public void MergeReport(Report p_report)
        {
            // Merged entries keep their own indentation and gain this report's on top: at depth 1,
            // "  x" becomes "    x".
            foreach (var entry in p_report.m_entries)
                AddEntry(entry);
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            foreach (var entry in m_entries)
                builder.AppendLine(entry);
            return builder.ToString();
        }
    }
}
