/*
 * Keeps report items in a list that the UI edits by index, and writes them to an .xlsx workbook
 * with NPOI. Removing and swapping check their indices and raise ReportItemsChanged. ExportReport
 * builds a header row and one row per item, anchors each existing PNG screenshot in the fourth
 * column of its row, and writes the workbook to reportPath, replacing any file already there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using UnityEngine;

namespace RalmeTor.Studio
{
    /// <summary>
    /// The Studio's report: a list of items, each a screenshot with a note and the simulation time
    /// it was taken at, exported to an Excel file (one row per item, the screenshot beside it).
    /// </summary>
    public class ReportManager : MonoBehaviour
    {
        /// <summary>
        /// Marked Serializable so Unity stores the public items list with the component.
        /// </summary>
        [Serializable]
        public class ReportItem
        {
            public string screenshotPath = "";
            public string note = "";
            public float time;
        }

        public List<ReportItem> items = new List<ReportItem>();
        public string reportPath = "";

        public event Action ReportItemsChanged;
        public event Action ScreenshotTaken;

        public void RemoveReportItem(int index)
        {
            if (index < 0 || index >= items.Count) return;
            items.RemoveAt(index);
            ReportItemsChanged?.Invoke();
        }

        /// <summary>Does nothing when either index is outside the list (the first item can't go left).</summary>
        public void SwapReportItems(int a, int b)
        {
            if (a < 0 || b < 0 || a >= items.Count || b >= items.Count) return;
            (items[a], items[b]) = (items[b], items[a]);
            ReportItemsChanged?.Invoke();
        }

        public void SetReportItemNote(int index, string note)
        {
            // Out-of-range indices are ignored, and a note change raises no ReportItemsChanged.
            if (index >= 0 && index < items.Count) items[index].note = note;
        }

        public void BrowseReportFile()
        {
            // The dialog opens on the current file name; reportPath changes only when the user
            // confirms with OK.
            using (var dialog = new System.Windows.Forms.SaveFileDialog { Filter = "Excel report (*.xlsx)|*.xlsx", FileName = Path.GetFileName(reportPath) })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) reportPath = dialog.FileName;
            }
        }

        public void ExportReport()
        {
            IWorkbook report = new XSSFWorkbook();
            ISheet sheet = report.CreateSheet("Report");
            IRow header = sheet.CreateRow(0);
            header.CreateCell(0).SetCellValue("Item");
            header.CreateCell(1).SetCellValue("Time (s)");
            header.CreateCell(2).SetCellValue("Note");
            header.CreateCell(3).SetCellValue("Screenshot");
            IDrawing drawing = sheet.CreateDrawingPatriarch();
            for (int i = 0; i < items.Count; i++)
            {
                // Row 0 is the header, so item i goes to row i + 1 and is numbered i + 1; the
                // first item is row 1, numbered 1.
                IRow row = sheet.CreateRow(i + 1);
                row.CreateCell(0).SetCellValue(i + 1);
                row.CreateCell(1).SetCellValue(items[i].time);
                row.CreateCell(2).SetCellValue(items[i].note);
                // A screenshot file that does not exist is skipped, leaving that row's picture
                // cell empty.
                if (File.Exists(items[i].screenshotPath))
                {
                    int picture = report.AddPicture(File.ReadAllBytes(items[i].screenshotPath), PictureType.PNG);
                    // The anchor spans columns 3 to 4 and rows i + 1 to i + 2, so the image fills
                    // exactly the Screenshot cell of its item's row.
                    drawing.CreatePicture(new XSSFClientAnchor(0, 0, 0, 0, 3, i + 1, 4, i + 2), picture);
                }
            }
            // FileMode.Create overwrites any existing file at reportPath.
            using (var stream = new FileStream(reportPath, FileMode.Create, FileAccess.Write))
            {
                report.Write(stream);
            }
        }
    }
}
