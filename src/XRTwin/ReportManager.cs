/*
 * Builds an Excel risk report from the selected activities by filling a copy of an .xlsx template,
 * then writes it to the session's report path. CreateReport checks the template and starts a
 * worker thread that runs ExportXlsx. The thread and Update share three fields: m_isLoadingData,
 * m_count and m_export. Update reads them every frame to show a progress popup and, once the
 * export is flagged done, saves the workbook on the main thread. Locked template or report files
 * are reported through popups whose OK button retries the step until the file can be opened
 * exclusively.
 */
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace XRTwin
{
    public class ReportManager : MonoBehaviour
    {
        /// <summary>
        /// Supplies the template folder and name, the source sheet indices, the (x = column, y =
        /// row) cell coordinates for every value written, and the column widths and row height for
        /// the priority list.
        /// </summary>
        [SerializeField] private ReportTemplate m_reportTemplate;
        /// <summary>
        /// Popup prefab instantiated for every dialog here: errors, progress and the success
        /// message.
        /// </summary>
        [SerializeField] private LSPopup m_lsPopup;
        /// <summary>
        /// Progress popup instance; it is null whenever no export is being displayed.
        /// </summary>
        private LSPopup m_loadingExportPopup;

        /// <summary>
        /// Output workbook, built by ExportXlsx and written to disk by SaveReport.
        /// </summary>
        private IWorkbook m_report;
        private KeysComponent m_keysComponent;

        private string m_pathTemplate;

        /// <summary>
        /// Set to true by the export thread once it starts, and read by Update to decide whether to
        /// show and advance the progress popup.
        /// </summary>
        public bool m_isLoadingData;

        /// <summary>
        /// Completion flag raised after ExportXlsx returns; Update consumes it to save the report
        /// and reset the state.
        /// </summary>
        public bool m_export;

        /// <summary>
        /// Export progress from 0 to 1, written by ExportXlsx and copied into the progress popup's
        /// slider by Update.
        /// </summary>
        public float m_count;

        /// <summary>
        /// Create report from selected activities.
        /// </summary>
        /// <param name="p_keysComponent">Tasks and activities with settings.</param>
        public void CreateReport(KeysComponent p_keysComponent)
        {
            // With no activities there is nothing to put on the hazard sheets, so only a message
            // popup is shown.
            if (!p_keysComponent.Activities.Any())
            {
                OpenPopupNodata();
                return;
            }

            // Clears the state of any earlier export before a new one begins, so Update does not
            // act on stale flags.
            m_isLoadingData = false;
            m_export = false;
            m_count = 0;
            m_keysComponent = p_keysComponent;
            // The template path is relative to Application.dataPath; for example, folder
            // "Templates" and name "Report.xlsx" give <dataPath>/Templates/Report.xlsx.
            m_pathTemplate = Path.Combine(UnityEngine.Application.dataPath, Path.Combine(m_reportTemplate.m_templateFolder, m_reportTemplate.m_templateName));
            // When the template is missing or locked, CheckTemplateFile shows a popup and no
            // thread is started; the locked case resumes through OnCloseTemplateFile.
            if (CheckTemplateFile(m_pathTemplate))
            {
                // The workbook is built off the main thread so Update can keep animating progress.
                // Saving is not done here; the thread only raises m_export, and Update performs
                // the write and opens the popups.
                Thread export = new Thread(() =>
                {
                    if (!m_isLoadingData)
                    {
                        ExportXlsx(m_pathTemplate);
                        UnityEngine.Debug.Log("Create XLSX THREAD END...");
                        m_export = true;
                    }
                });
                export.Priority = System.Threading.ThreadPriority.Highest;
                export.Start();

            }
        }

        private void Update()
        {
            // The popup is created lazily on the first frame after the worker sets
            // m_isLoadingData.
            if (m_isLoadingData)
            {
                if (!m_loadingExportPopup)
                {
                    m_loadingExportPopup = LoadingExport();
                }

                m_loadingExportPopup.m_slider.value = m_count;
            }

            if (m_export)
            {
                // The progress popup is removed before the save attempt, so a locked-report popup
                // or the success popup appears on its own.
                Destroy(m_loadingExportPopup.gameObject);
                // If the report file is open elsewhere, saving is deferred to OnCloseReportFile
                // through the popup's OK button. The flags below are still reset.
                if (CheckReportFile(m_keysComponent.m_customSessionData.m_reportPath))
                {
                    SaveReport();
                }
                m_isLoadingData = false;
                m_export = false;
                m_loadingExportPopup = null;
            }
        }

        /// <summary>
        /// Create and fill sheet from template sheets.
        /// </summary>
        /// <param name="p_pathTemplate">Excel template path.</param>
        private void ExportXlsx(string p_pathTemplate)
        {
            // Raising this first lets Update start showing progress while the sheets are being
            // built.
            m_isLoadingData = true;
            FileStream _fileToSave = new FileStream(p_pathTemplate, FileMode.Open);
            IWorkbook templateReport = new XSSFWorkbook(_fileToSave);
            // Sheets are copied into this empty workbook in a fixed order. Index 0 is the session
            // sheet, 1 to N are one hazard sheet per activity, and N+1 is the priority list. The
            // GetSheetAt calls below depend on that order.
            m_report = new XSSFWorkbook();

            ISheet sheet = templateReport.GetSheetAt(m_reportTemplate.m_sessionSheet);
            sheet.CopyTo(m_report, sheet.SheetName, true, true);
            sheet = m_report.GetSheetAt(0);
            // Each template coordinate stores the column in x and the row in y, so GetRow takes y
            // and GetCell takes x. The template cell must already exist, because GetRow and
            // GetCell here do not create cells.
            sheet.GetRow(m_reportTemplate.m_sessionName.y).GetCell(m_reportTemplate.m_sessionName.x).SetCellValue(m_keysComponent.m_customSessionData.m_sessionName);
            sheet.GetRow(m_reportTemplate.m_date.y).GetCell(m_reportTemplate.m_date.x).SetCellValue(m_keysComponent.m_customSessionData.m_date);
            sheet.GetRow(m_reportTemplate.m_autor.y).GetCell(m_reportTemplate.m_autor.x).SetCellValue(m_keysComponent.m_customSessionData.m_author);
            sheet.GetRow(m_reportTemplate.m_site.y).GetCell(m_reportTemplate.m_site.x).SetCellValue(m_keysComponent.m_customSessionData.m_site);
            sheet.GetRow(m_reportTemplate.m_workstation.y).GetCell(m_reportTemplate.m_workstation.x).SetCellValue(m_keysComponent.m_customSessionData.m_workstation);
            sheet.GetRow(m_reportTemplate.m_description.y).GetCell(m_reportTemplate.m_description.x).SetCellValue(m_keysComponent.m_customSessionData.m_description);

            // The hazard template sheet is copied once per activity before any is filled, so sheet
            // i + 1 matches Activities[i].
            ISheet sheetHazardTable = templateReport.GetSheetAt(m_reportTemplate.m_hazardTableSheet);
            foreach (XrTwinActivity activity in m_keysComponent.Activities)
            {
                // The task number and activity number are printed 1-based. An activity with no
                // task found counts as task 0, which is printed as "1". For example, task index 1
                // and activity index 2 give "Risk 2.3".
                int indexTask = KeysComponent.FindTaskFromActivity(activity)?.m_index ?? 0;
                string id = "Risk " + (indexTask + 1) + "." + (activity.m_index + 1);

                sheetHazardTable.CopyTo(m_report, id, true, true);
            }

            for (int i = 0; i < m_keysComponent.Activities.Count; i++)
            {
                // The first loop fills the lower half of the progress bar. For 5 activities, i =
                // 0, 2 and 4 give 0, 0.25 and 0.5. Mathf.Max keeps the divisor at 1 when there is
                // a single activity.
                m_count = ((float)i / 2) / Mathf.Max(1, m_keysComponent.Activities.Count - 1);
                int indexTask = KeysComponent.FindTaskFromActivity(m_keysComponent.Activities[i])?.m_index ?? 0;
                // The ID written into the cell uses the activity title instead of "Risk", such as
                // "Fire 2.3", while the sheet name keeps "Risk 2.3".
                string id = m_keysComponent.Activities[i].m_title + " " + (indexTask + 1) + "." + (m_keysComponent.Activities[i].m_index + 1);
                ISheet sheetHazard = m_report.GetSheetAt(i + 1);

                sheetHazard.GetRow(m_reportTemplate.m_keyIDHazardTableSheet.y).GetCell(m_reportTemplate.m_keyIDHazardTableSheet.x).SetCellValue(id);
                sheetHazard.GetRow(m_reportTemplate.m_title.y).GetCell(m_reportTemplate.m_title.x).SetCellValue(m_keysComponent.Activities[i].m_title);
                sheetHazard.GetRow(m_reportTemplate.m_location.y).GetCell(m_reportTemplate.m_location.x).SetCellValue(m_keysComponent.Activities[i].m_location);
                sheetHazard.GetRow(m_reportTemplate.m_impactofHazard.y).GetCell(m_reportTemplate.m_impactofHazard.x).SetCellValue(m_keysComponent.Activities[i].m_impact);
                sheetHazard.GetRow(m_reportTemplate.m_activityName.y).GetCell(m_reportTemplate.m_activityName.x).SetCellValue(m_keysComponent.Activities[i].m_activityName);
                sheetHazard.GetRow(m_reportTemplate.m_TypeOfHazard.y).GetCell(m_reportTemplate.m_TypeOfHazard.x).SetCellValue(m_keysComponent.GetTypeHazard(m_keysComponent.Activities[i].m_hazardType));
                sheetHazard.GetRow(m_reportTemplate.m_descriptionPreMeasures.y).GetCell(m_reportTemplate.m_descriptionPreMeasures.x).SetCellValue(m_keysComponent.Activities[i].m_preMeasuresDescription);
                sheetHazard.GetRow(m_reportTemplate.m_likelihoodOccurrencePreMeasures.y).GetCell(m_reportTemplate.m_likelihoodOccurrencePreMeasures.x).SetCellValue(m_keysComponent.Activities[i].m_loPreMeasures);
                sheetHazard.GetRow(m_reportTemplate.m_frequencyExposurePreMeasures.y).GetCell(m_reportTemplate.m_frequencyExposurePreMeasures.x).SetCellValue(m_keysComponent.Activities[i].m_fePreMeasures);
                sheetHazard.GetRow(m_reportTemplate.m_degreeOfPossibleHarmPreMeasures.y).GetCell(m_reportTemplate.m_degreeOfPossibleHarmPreMeasures.x).SetCellValue(m_keysComponent.Activities[i].m_dphPreMeasures);
                sheetHazard.GetRow(m_reportTemplate.m_numberPersonsRiskPreMeasures.y).GetCell(m_reportTemplate.m_numberPersonsRiskPreMeasures.x).SetCellValue(m_keysComponent.Activities[i].m_npPreMeasures);
                sheetHazard.GetRow(m_reportTemplate.m_hazardRatingNumberHazardPreMeasures.y).GetCell(m_reportTemplate.m_hazardRatingNumberHazardPreMeasures.x).SetCellValue(m_keysComponent.Activities[i].m_hrnPreMeasures);
                sheetHazard.GetRow(m_reportTemplate.m_riskLevelHazardPreMeasures.y).GetCell(m_reportTemplate.m_riskLevelHazardPreMeasures.x).SetCellValue(m_keysComponent.Activities[i].m_riskPreMeasures);
                sheetHazard.GetRow(m_reportTemplate.m_descriptionPostMeasures.y).GetCell(m_reportTemplate.m_descriptionPostMeasures.x).SetCellValue(m_keysComponent.Activities[i].m_postMeasuresDescription);
                sheetHazard.GetRow(m_reportTemplate.m_likelihoodOccurrencePostMeasures.y).GetCell(m_reportTemplate.m_likelihoodOccurrencePostMeasures.x).SetCellValue(m_keysComponent.Activities[i].m_loPostMeasures);
                sheetHazard.GetRow(m_reportTemplate.m_frequencyExposurePostMeasures.y).GetCell(m_reportTemplate.m_frequencyExposurePostMeasures.x).SetCellValue(m_keysComponent.Activities[i].m_fePostMeasures);
                sheetHazard.GetRow(m_reportTemplate.m_degreeOfPossibleHarmPostMeasures.y).GetCell(m_reportTemplate.m_degreeOfPossibleHarmPostMeasures.x).SetCellValue(m_keysComponent.Activities[i].m_dphPostMeasures);
                sheetHazard.GetRow(m_reportTemplate.m_numberPersonsRiskPostMeasures.y).GetCell(m_reportTemplate.m_numberPersonsRiskPostMeasures.x).SetCellValue(m_keysComponent.Activities[i].m_npPostMeasures);
                sheetHazard.GetRow(m_reportTemplate.m_hazardRatingNumberHazardPostMeasures.y).GetCell(m_reportTemplate.m_hazardRatingNumberHazardPostMeasures.x).SetCellValue(m_keysComponent.Activities[i].m_hrnPostMeasures);
                sheetHazard.GetRow(m_reportTemplate.m_riskLevelHazardPostMeasures.y).GetCell(m_reportTemplate.m_riskLevelHazardPostMeasures.x).SetCellValue(m_keysComponent.Activities[i].m_riskPostMeasures);

                IDrawing drawing = sheetHazard.CreateDrawingPatriarch();
                // The picture spans from the start cell to the finish cell given in the template,
                // with zero offsets. MoveDontResize keeps its size when rows or columns change.
                XSSFClientAnchor anchor = new XSSFClientAnchor(0, 0, 0, 0, m_reportTemplate.m_positionStart.x, m_reportTemplate.m_positionStart.y, m_reportTemplate.m_positionFinish.x, m_reportTemplate.m_positionFinish.y)
                {
                    AnchorType = AnchorType.MoveDontResize
                };

                // Images are looked up by activity GUID as <imagesPath>/<guid>.jpg.
                string imagePath = Path.Combine(m_keysComponent.m_customSessionData.m_imagesPath, m_keysComponent.Activities[i].m_guid + ".jpg");
                // When that file does not exist, LoadImage returns 1, and that index is still
                // passed to CreatePicture.
                int pictureIdx = LoadImage(imagePath, m_report);
                XSSFPicture pict = (XSSFPicture)drawing.CreatePicture(anchor, pictureIdx);
                pict.LineStyle = LineStyle.DashDotGel;
            }

            ISheet priorityListSheet = templateReport.GetSheetAt(m_reportTemplate.m_priorityListSheet);
            priorityListSheet.CopyTo(m_report, priorityListSheet.SheetName, true, true);
            // The priority list is copied after all N hazard sheets, so it sits at index N + 1.
            priorityListSheet = m_report.GetSheetAt(m_keysComponent.Activities.Count + 1);
            List<XrTwinActivity> priorityList = m_keysComponent.OrderPriority();

            for (int i = 0; i < priorityList.Count; i++)
            {
                // The second loop fills the upper half of the progress bar, from 0.5 up to 1.0,
                // using the same spacing as the first loop.
                m_count = ((float)i / 2) / Mathf.Max(1, priorityList.Count - 1) + 0.5f;
                int indexTask = KeysComponent.FindTaskFromActivity(priorityList[i])?.m_index ?? 0;
                string id = priorityList[i].m_title + " " + (indexTask + 1) + "." + (priorityList[i].m_index + 1);

                // A new style object is created for every row. Setting WrapText through
                // priorityCell.CellStyle changes this shared object, so the ID cell that also uses
                // it wraps text too.
                ICellStyle cellStyle = m_report.CreateCellStyle();
                cellStyle.BorderTop = BorderStyle.Thick;
                cellStyle.BorderBottom = BorderStyle.Thick;
                cellStyle.BorderLeft = BorderStyle.Thick;
                cellStyle.BorderRight = BorderStyle.Thick;
                cellStyle.Alignment = HorizontalAlignment.Center;
                cellStyle.VerticalAlignment = VerticalAlignment.Center;

                // Data rows start at row index 3, below the rows the template already holds, with
                // priority 1 in the first of them.
                IRow row = priorityListSheet.CreateRow(i + 3);
                row.Height = m_reportTemplate.m_height;
                ICell priorityCell = row.CreateCell(m_reportTemplate.m_colPriority);
                priorityListSheet.SetColumnWidth(m_reportTemplate.m_colPriority, (int)m_reportTemplate.m_widthPriority);
                priorityCell.SetCellValue(i + 1);
                priorityCell.CellStyle = cellStyle;
                priorityCell.CellStyle.WrapText = true;

                ICell keyIDCell = row.CreateCell(m_reportTemplate.m_keydIDPriorityListSheet);
                priorityListSheet.SetColumnWidth(m_reportTemplate.m_keydIDPriorityListSheet, (int)m_reportTemplate.m_widthId);
                keyIDCell.SetCellValue(id);
                keyIDCell.CellStyle = cellStyle;

                ICell descriptionCell = row.CreateCell(m_reportTemplate.m_descriptionPriorityListSheet);
                priorityListSheet.SetColumnWidth(m_reportTemplate.m_descriptionPriorityListSheet, (int)m_reportTemplate.m_widthDescription);
                descriptionCell.SetCellValue(priorityList[i].m_preMeasuresDescription);
                descriptionCell.CellStyle = cellStyle;
                descriptionCell.CellStyle.WrapText = true;

                // A separate style is used for the rating and risk-level cells so that their fill
                // colour does not spread to the other cells in the row.
                ICellStyle cellStyleHazard = m_report.CreateCellStyle();
                cellStyleHazard.BorderTop = BorderStyle.Thick;
                cellStyleHazard.BorderBottom = BorderStyle.Thick;
                cellStyleHazard.BorderLeft = BorderStyle.Thick;
                cellStyleHazard.BorderRight = BorderStyle.Thick;
                cellStyleHazard.Alignment = HorizontalAlignment.Center;
                cellStyleHazard.VerticalAlignment = VerticalAlignment.Center;

                ICell hazardRatingCell = row.CreateCell(m_reportTemplate.m_hazardRatingPriorityListSheet);
                priorityListSheet.SetColumnWidth(m_reportTemplate.m_hazardRatingPriorityListSheet, (int)m_reportTemplate.m_widthHrn);
                hazardRatingCell.SetCellValue(priorityList[i].m_hrnPreMeasures);

                // The activity's display colour is matched with Unity's Color equality. Yellow,
                // (1, 0.65, 0) and red map to Excel's yellow, orange and red fills. Any other
                // colour is filled white.
                if (priorityList[i].m_backgroundColor == UnityEngine.Color.yellow)
                {
                    cellStyleHazard.FillForegroundColor = IndexedColors.Yellow.Index;
                }
                else if (priorityList[i].m_backgroundColor == new UnityEngine.Color(1f, 0.65f, 0))
                {
                    cellStyleHazard.FillForegroundColor = IndexedColors.Orange.Index;
                }
                else if (priorityList[i].m_backgroundColor == UnityEngine.Color.red)
                {
                    cellStyleHazard.FillForegroundColor = IndexedColors.Red.Index;
                }
                else
                {
                    cellStyleHazard.FillForegroundColor = IndexedColors.White.Index;
                }

                cellStyleHazard.FillPattern = FillPattern.SolidForeground;
                hazardRatingCell.CellStyle = cellStyleHazard;
                hazardRatingCell.SetCellValue(priorityList[i].m_hrnPreMeasures);
                hazardRatingCell.CellStyle.WrapText = true;

                ICell riskLevelCell = row.CreateCell(m_reportTemplate.m_riskLevelPriorityListSheet);
                priorityListSheet.SetColumnWidth(m_reportTemplate.m_riskLevelPriorityListSheet, (int)m_reportTemplate.m_widthRiskLevel);
                riskLevelCell.SetCellValue(priorityList[i].m_riskPreMeasures);
                // The risk-level cell reuses the hazard style, so it gets the same fill colour as
                // the rating cell.
                riskLevelCell.CellStyle = cellStyleHazard;
                riskLevelCell.CellStyle.WrapText = true;
            }
        }

        /// <summary>
        /// Load image for report from picture.
        /// </summary>
        /// <param name="p_path">Image path.</param>
        /// <param name="p_wb">Work sheets as template.</param>
        /// <returns>Index of image at the array of images work sheets.</returns>
        private int LoadImage(string p_path, IWorkbook p_wb)
        {
            // The index returned is the one the workbook assigns to the added picture, which
            // CreatePicture needs to reference it.
            if (File.Exists(p_path))
            {
                byte[] bytes;
                int idx;

                using (FileStream file = new FileStream(p_path, FileMode.Open, FileAccess.Read))
                {
                    bytes = new byte[file.Length];
                    // The whole file is read into one buffer sized to its length and stored in the
                    // workbook as JPEG data.
                    file.Read(bytes, 0, (int)file.Length);
                    file.Dispose();
                    // add picture data to this workbook.
                    idx = p_wb.AddPicture(bytes, PictureType.JPEG);
                }

                return idx;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Write excel report in file.
        /// </summary>
        private void SaveReport()
        {
            // FileMode.Create overwrites any existing report at that path. This runs only after
            // CheckReportFile or OnCloseReportFile has found the file unlocked.
            m_report.Write(new FileStream(m_keysComponent.m_customSessionData.m_reportPath, FileMode.Create, FileAccess.ReadWrite));
            OpenXlsxPopup();
        }

        private bool IsFileExists(string p_fileName)
        {
            return File.Exists(p_fileName);
        }

        private bool IsFileLocked(string p_fileName)
        {
            // A file counts as locked when it exists but cannot be opened with FileShare.None,
            // which raises an IOException. A missing file is reported as not locked.
            FileInfo file = new FileInfo(p_fileName);
            if (file.Exists)
            {
                try
                {
                    using (FileStream stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        return false;
                    }
                }
                catch (IOException)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check that the template file exists and is not open in another program.
        /// </summary>
        /// <param name="p_filePath">Excel template path.</param>
        private bool CheckTemplateFile(string p_filePath)
        {
            if (IsFileExists(p_filePath))
            {
                // The locked case shows a popup whose OK button rechecks the template and, once it
                // is free, runs the export through OnCloseTemplateFile. The missing case has no
                // retry.
                if (IsFileLocked(p_filePath))
                {
                    LSPopup popup = Instantiate(m_lsPopup);
                    popup.m_popupTitle.text = "Export Status";
                    popup.m_popupMessage.text = "To finish exporting we must close " + Path.GetFileName(p_filePath) + " file";
                    popup.m_popupMessage.color = UnityEngine.Color.red;
                    popup.m_applyText.text = "OK";
                    popup.m_cancelButton.gameObject.SetActive(false);
                    popup.m_popupEvent.AddListener(() =>
                    {
                        OnCloseTemplateFile(p_filePath);
                    });
                    return false;
                }

                return true;
            }
            else
            {
                LSPopup popup = Instantiate(m_lsPopup);
                popup.m_popupTitle.text = "Export Status";
                popup.m_popupMessage.text = "XLSX Template file is not found ";
                popup.m_popupMessage.color = UnityEngine.Color.red;
                popup.m_applyText.text = "OK";
                popup.m_cancelButton.gameObject.SetActive(false);
                return false;
            }
        }

        /// <summary>
        /// Check if report file is locked for check if the excel file is open to give a warning.
        /// </summary>
        /// <param name="p_filePath">Path of the file to determine whether it is locked.</param>
        private bool CheckReportFile(string p_filePath)
        {
            // A false result leaves saving to OnCloseReportFile, which is triggered when the popup
            // is confirmed.
            if (IsFileLocked(p_filePath))
            {
                LSPopup popup = Instantiate(m_lsPopup);
                popup.m_popupTitle.text = "Export Status";
                popup.m_popupMessage.text = "To finish exporting we must close " + Path.GetFileName(p_filePath) + " file";
                popup.m_popupMessage.color = UnityEngine.Color.red;
                popup.m_applyText.text = "OK";
                popup.m_cancelButton.gameObject.SetActive(false);
                popup.m_popupEvent.AddListener(() =>
                {
                    OnCloseReportFile(p_filePath);
                });
                return false;
            }

            return true;
        }

        private LSPopup LoadingExport()
        {
            LSPopup popup = Instantiate(m_lsPopup);
            // ExportMode switches the popup into its progress layout; Update then drives its
            // slider.
            popup.ExportMode();
            return popup;
        }

        private void OnCloseTemplateFile(string p_filePath)
        {
            // Each OK press while the file is still locked opens a new popup wired to this same
            // method, so the user can retry until the file is closed.
            if (IsFileLocked(p_filePath))
            {
                LSPopup popup = Instantiate(m_lsPopup);
                popup.m_popupTitle.text = "Export Status";
                popup.m_popupMessage.text = "The file is not closed to export you must close the " + Path.GetFileName(p_filePath) + " file";
                popup.m_popupMessage.color = UnityEngine.Color.red;
                popup.m_applyText.text = "OK";
                popup.m_cancelButton.gameObject.SetActive(false);
                popup.m_popupEvent.AddListener(() =>
                {
                    OnCloseTemplateFile(p_filePath);
                });
            }
            else
            {
                // On this path the export runs on the caller's thread instead of a worker. Raising
                // m_export afterwards makes Update perform the save as usual.
                ExportXlsx(m_pathTemplate);
                m_export = true;
            }
        }

        private void OnCloseReportFile(string p_filePath)
        {
            if (IsFileLocked(p_filePath))
            {
                LSPopup popup = Instantiate(m_lsPopup);
                popup.m_popupTitle.text = "Export Status";
                popup.m_popupMessage.text = "The file is not closed to export you must close the " + Path.GetFileName(p_filePath) + " file";
                popup.m_popupMessage.color = UnityEngine.Color.red;
                popup.m_applyText.text = "OK";
                popup.m_cancelButton.gameObject.SetActive(false);
                popup.m_popupEvent.AddListener(() =>
                {
                    OnCloseReportFile(p_filePath);
                });
            }
            else
            {
                // Once the file is free it is written directly, which also shows the success
                // popup.
                SaveReport();
            }
        }

        /// <summary>
        /// Button to open the report created after exporting it.
        /// </summary>
        private void OpenXlsxPopup()
        {
            LSPopup popup = Instantiate(m_lsPopup);
            popup.m_popupTitle.text = "Export Status";
            popup.m_popupMessage.alignment = TextAnchor.MiddleLeft;
            popup.m_popupMessage.resizeTextForBestFit = true;
            // The message shows the record file name without its extension, followed by the report
            // path.
            popup.m_popupMessage.text = "Report " + Path.GetFileNameWithoutExtension(m_keysComponent.m_customSessionData.m_recordName) + " successfully exported.\n";
            popup.m_popupMessage.text += "Folder: " + m_keysComponent.m_customSessionData.m_reportPath;
            popup.m_applyText.text = "Open Excel";
            popup.m_cancelText.text = "Continue";
            popup.m_popupEvent.AddListener(() =>
            {
                OpenReport(m_keysComponent.m_customSessionData.m_reportPath);
            });
        }

        /// <summary>
        /// Open report after exporting from local report folder.
        /// </summary>
        /// <param name="p_path">Report path.</param>
        private void OpenReport(string p_path)
        {
            try
            {
                // Process.Start with a file path opens it with the program associated with its
                // extension.
                Process.Start(p_path);
            }
            catch
            {
                LSPopup popup = Instantiate(m_lsPopup);
                popup.m_popupTitle.text = "Export Status";
                popup.m_popupMessage.text = "Cannot open .docx file.\nPlease install spreadsheet program.";
                popup.m_applyText.text = "OK";
                popup.m_cancelButton.gameObject.SetActive(false);
                // If that fails, the quoted report path is handed to explorer.exe after the
                // message popup is shown.
                Process.Start("explorer.exe", "\"" + p_path + "\"");
            }
        }

        private void OpenPopupNodata()
        {
            LSPopup popup = Instantiate(m_lsPopup);
            popup.m_popupTitle.text = "Export Status";
            popup.m_popupMessage.text = "Can not export file, it requires at least one activity.";
            popup.m_cancelButton.gameObject.SetActive(false);
            popup.m_applyText.text = "OK";
        }
    }
}
