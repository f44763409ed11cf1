/*
 * Records edits to scene objects as a list of items, each holding a target transform, its world
 * displacement before and after the edit, and a flag naming the axis of interest. Callers add an
 * item before an edit and then save, revert or remove the last one. Saving, reverting, removing,
 * clearing and pruning raise HistoryChanged; adding does not. Items whose targets were destroyed
 * are pruned when the kinematics manager reports objects checked. The list can be exported into a
 * copy of an Excel template, one row per item, using the delta that GetDelta computes for the
 * item's flag.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using NPOI.XSSF.UserModel;
using System;

using xde.unity.math;
using System.Windows.Forms;

namespace RalmeTor.Studio
{
    public class HistoryManager : MonoBehaviour
    {
        public delegate void HistoryChangedHandler();
        public event HistoryChangedHandler HistoryChanged;

        /// <summary>
        /// Ordered oldest first; the Save, Revert and Remove methods act only on the last item.
        /// </summary>
        public List<HistoryItem> items = new List<HistoryItem>();

        public string exportPath = "";
        public string exportTemplatePath = "";

        public enum HistoryFlag
        {
            TRANSLATE_X,
            TRANSLATE_Y,
            TRANSLATE_Z,
            ROTATE_X,
            ROTATE_Y,
            ROTATE_Z,
            NONE
        }

        public class HistoryItem
        {
            public Transform target;

            public Displacement initState;
            public Displacement endState;

            /// <summary>
            /// Starts as TRANSLATE_X, the enum's zero value, until SaveLastHistoryItem assigns the
            /// real flag.
            /// </summary>
            public HistoryFlag flag;

            public HistoryItem (Transform t)
            {
                target = t;
                // Both states start equal, so an item whose end was never saved reports a delta of
                // 0.
                SaveInitState();
                SaveEndState();
            }

            public void SaveInitState()
            {
                initState = Displacement.FromTransformWorld(target);
            }

            public void SaveEndState()
            {
                endState = Displacement.FromTransformWorld(target);
            }

            public void GoToInitState()
            {
                initState.ToTransformWorld(target);
            }

            public void GoToEndState()
            {
                endState.ToTransformWorld(target);
            }

            public float GetDelta()
            {
                // Each case takes the displacement from the initial to the end state,
                // initState.inverse * endState, and returns one translation component or one Euler
                // angle of its rotation; NONE returns 0.
                switch (flag)
                {
                    case HistoryFlag.TRANSLATE_X:
                        return (initState.inverse * endState).position.x;

                    case HistoryFlag.TRANSLATE_Y:
                        return (initState.inverse * endState).position.y;

                    case HistoryFlag.TRANSLATE_Z:
                        return (initState.inverse * endState).position.z;

                    case HistoryFlag.ROTATE_X:
                        Displacement d = initState.inverse * endState;
                        return d.rotation.eulerAngles.x;

                    case HistoryFlag.ROTATE_Y:
                        d = initState.inverse * endState;
                        return d.rotation.eulerAngles.y;

                    case HistoryFlag.ROTATE_Z:
                        d = initState.inverse * endState;
                        return d.rotation.eulerAngles.z;

                    default:
                        return 0;
                }
            }

            public override string ToString()
            {
                string str = target.name;
                str += " " + flag.ToString();
                str += " " + GetDelta().ToString();
                return str;
            }
        }

        private void Awake()
        {
            exportTemplatePath = ApplicationSettings.HistoryTemplateFile;
            // ObjectsChecked is a static event, so this manager hears it without a reference to
            // any KinematicsManager instance.
            KinematicsManager.ObjectsChecked += CheckHistory;
        }

        public void BrowseHistoryFile()
        {
            OpenFileDialog d = new OpenFileDialog();

            d.AutoUpgradeEnabled = false;
            d.RestoreDirectory = true;
            // The file need not exist, so the user can name a new export file through an open
            // dialog.
            d.CheckFileExists = false;

            // Starts in the application data folder when no path is set, otherwise in the folder
            // of the current path.
            if (exportPath.Length == 0)
            {
                d.InitialDirectory = UnityEngine.Application.dataPath;
            }
            else
            {
                d.InitialDirectory = Path.GetDirectoryName(exportPath);
            }
            d.Filter = "Excel files (*.xlsx) | *.xlsx";

            if (d.ShowDialog() == DialogResult.OK)
            {
                exportPath = d.FileName;
            }
        }

        public void BrowseTemplateFile()
        {
            OpenFileDialog d = new OpenFileDialog();

            d.AutoUpgradeEnabled = false;
            d.RestoreDirectory = true;
            // The template is read, so it must already exist.
            d.CheckFileExists = true;

            if (exportTemplatePath.Length == 0)
            {
                d.InitialDirectory = UnityEngine.Application.dataPath;
            }
            else
            {
                d.InitialDirectory = Path.GetDirectoryName(exportTemplatePath);
            }
            d.Filter = "Excel files (*.xlsx) | *.xlsx";

            if (d.ShowDialog() == DialogResult.OK)
            {
                exportTemplatePath = d.FileName;
            }
        }

        public void AddHistoryItem(Transform target)
        {
            // Call before the edit: the constructor captures the target's current world pose as
            // both the start and the end.
            items.Add(new HistoryItem(target));
        }

        public void SaveLastHistoryItem(HistoryFlag flag)
        {
            if (items.Count == 0) return;

            // Only the end state and flag change; the start captured by AddHistoryItem stays.
            items[items.Count - 1].SaveEndState();
            items[items.Count - 1].flag = flag;

            if (HistoryChanged != null)
            {
                HistoryChanged();
            }
        }

        public void RevertLastHistoryItem()
        {
            if (items.Count == 0) return;

            // Moves the target back but keeps the item, whose start and end are unchanged.
            items[items.Count - 1].GoToInitState();

            if (HistoryChanged != null)
            {
                HistoryChanged();
            }
        }

        public void RemoveLastHistoryItem()
        {
            if (items.Count == 0) return;

            items.RemoveAt(items.Count - 1);

            if (HistoryChanged != null)
            {
                HistoryChanged();
            }
        }

        public void RevertAndRemoveLastHistoryItem()
        {
            if (items.Count == 0) return;

            // Reverted before removal, since the item holding the start state is gone afterwards.
            items[items.Count - 1].GoToInitState();
            items.RemoveAt(items.Count - 1);

            if (HistoryChanged != null)
            {
                HistoryChanged();
            }
        }

        public void ClearAllItems()
        {
            items.Clear();

            if (HistoryChanged != null)
            {
                HistoryChanged();
            }
        }

        public override string ToString()
        {
            string str = "";

            for (int i = 0; i < items.Count; i++)
            {
                str += (i + 1).ToString() + " " + items[i].ToString() + "\n";
            }
            return str;
        }

        public void CheckHistory ()
        {
            List<int> toRemove = new List<int>();

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].target == null)
                {
                    toRemove.Add(i);
                }
            }

            // HistoryChanged fires only when something was pruned.
            bool callHC = toRemove.Count > 0;

            for (int i = 0; i < toRemove.Count; i++)
            {
                // Indices are ascending, and each earlier removal shifts later items down by one,
                // so the i-th index is reduced by i: for [1, 3], index 1 is removed, and then the
                // item first at 3 sits at 2.
                items.RemoveAt(toRemove[i] - i);
            }

            if (callHC && HistoryChanged != null)
            {
                HistoryChanged();
            }
        }

        public void ExportHistory()
        {
            // Returns without error when the template is missing or no export path was chosen.
            if (!File.Exists(exportTemplatePath) || exportPath.Length == 0)
                return;

            XSSFWorkbook xssWorkbook;

            // The template stream is closed once the workbook is loaded; the export is written to
            // exportPath instead.
            using (var fileStream = new FileStream(exportTemplatePath, FileMode.Open, FileAccess.Read))
            {
                xssWorkbook = new XSSFWorkbook(fileStream);
            }

            XSSFSheet xssSheet = xssWorkbook.GetSheet("Feuil1") as XSSFSheet;

            // Cell styles are captured from the template's third row before the loop rebuilds rows
            // from index 2 onward.
            short rowHeight = xssSheet.GetRow(2).Height;
            XSSFCellStyle cellStyle_content_id = xssSheet.GetRow(2).GetCell(0).CellStyle as XSSFCellStyle;
            XSSFCellStyle cellStyle_content_name = xssSheet.GetRow(2).GetCell(1).CellStyle as XSSFCellStyle;
            XSSFCellStyle cellStyle_content_flag = xssSheet.GetRow(2).GetCell(2).CellStyle as XSSFCellStyle;
            XSSFCellStyle cellStyle_content_value = xssSheet.GetRow(2).GetCell(3).CellStyle as XSSFCellStyle;

            // Row 0, cell 1 receives the export time, formatted with no colons or spaces.
            xssSheet.GetRow(0).GetCell(1).SetCellValue(DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));

            for (int i = 0; i < items.Count; i++)
            {
                // Item i goes to row i + 2 with a one-based id, so the first item lands in the
                // third row with id 1.
                xssSheet.CreateRow(i + 2);

                xssSheet.GetRow(i + 2).CreateCell(0);
                xssSheet.GetRow(i + 2).GetCell(0).CellStyle = cellStyle_content_id;
                xssSheet.GetRow(i + 2).GetCell(0).SetCellValue(i + 1);

                xssSheet.GetRow(i + 2).CreateCell(1);
                xssSheet.GetRow(i + 2).GetCell(1).CellStyle = cellStyle_content_name;
                xssSheet.GetRow(i + 2).GetCell(1).SetCellValue(items[i].target.name);

                xssSheet.GetRow(i + 2).CreateCell(2);
                xssSheet.GetRow(i + 2).GetCell(2).CellStyle = cellStyle_content_flag;
                xssSheet.GetRow(i + 2).GetCell(2).SetCellValue(items[i].flag.ToString());

                xssSheet.GetRow(i + 2).CreateCell(3);
                xssSheet.GetRow(i + 2).GetCell(3).CellStyle = cellStyle_content_value;
                xssSheet.GetRow(i + 2).GetCell(3).SetCellValue(items[i].GetDelta());
            }

            // FileMode.Create overwrites any file already at the export path.
            using (FileStream stream = new FileStream(exportPath, FileMode.Create, FileAccess.Write))
            {
                xssWorkbook.Write(stream);
            }
        }
    }
}
