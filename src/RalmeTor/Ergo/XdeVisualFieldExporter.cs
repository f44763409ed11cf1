using System.Text;
using UnityEngine;
using RalmeTor.Core.Utils;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// Exports visible parts from point of view with their central and peripheral stimulus.
    /// </summary>
    public class XdeVisualFieldExporter : XdeCustomExporter
    {
        /// <summary>
        /// The parameterized visual field to export.
        /// </summary>
        public XdeVisualField visualField;

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, pre-filling the
        /// reference from the same object.
        /// </summary>
        private void Reset()
        {
            visualField = GetComponent<XdeVisualField>();
        }

        /// <summary>
        /// Writes export data titles
        /// </summary>
        protected override void InitDataTitles()
        {
            StringBuilder datatitled = new StringBuilder();
            datatitled.Append(SingleTitleToString("Time"));
            datatitled.Append(SingleTitleToString("Part"));
            datatitled.Append(SingleTitleToString("Central Vision"));
            datatitled.Append(SingleTitleToString("Peripheral Vision"));
            dataTitles = datatitled.ToString();
        }

        /// <summary>
        /// Writes one single data with time, part, central and peripheral visions.
        /// </summary>
        protected override string WriteData()
        {
            StringBuilder datas = new StringBuilder();
            int nbVisibleParts = visualField.VisibleParts.Count;
            // With no visible part a single row holds only the time, so each record still has its
            // time stamp.
            if (nbVisibleParts == 0)
                datas.Append(FloatToString(recordTime));
            int cpt = -1;
            foreach (var kv in visualField.VisibleParts)
            {
                datas.Append(FloatToString(recordTime));
                datas.Append(SingleTitleToString(kv.Key.name));
                datas.Append(FloatToString(kv.Value.centralVisibility));
                datas.Append(FloatToString(kv.Value.peripheralVisibility));
                cpt++;
                // Puts a line break between parts but not after the last, so the caller controls
                // the record end.
                if (cpt < nbVisibleParts-1)
                    datas.AppendLine();
            }
            return datas.ToString();
        }

        /// <summary>
        /// Reading custom data not implemented.
        /// </summary>
        /// <param name="data">The file content data.</param>
        protected override void ReadData(string[] data)
        {
           
        }
    }
}
