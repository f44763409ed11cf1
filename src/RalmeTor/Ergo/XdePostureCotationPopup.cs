/*
 * Drives a scoring UI panel: each frame it colors body images and score cells from the scores of
 * an XdeGenericPostureCotation, and it shows and hides start/stop buttons for scoring, recording
 * and replay. Child objects are located by fixed path names in Awake. Export buttons follow
 * exporter events subscribed in OnEnable, while cotation state, images, scores and elapsed time
 * are polled in Update. Public On* methods are UI callbacks; they forward to the cotation or
 * exporter and check the file name before recording, replaying or exporting a report.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Core.Utils;

namespace RalmeTor.Ergo {
    [AddComponentMenu("XDE/Ergo/Xde Posture Cotation Popup")]
    public class XdePostureCotationPopup : MonoBehaviour {
        /// <summary>
        /// Image n+1 under Images is colored by the score at entry n. These ids index
        /// cotation.scores directly, so the score list must be longer than the largest id.
        /// </summary>
        private int[] cotationImageIds = new int[] { 0, 1, 2, 8, 9, 10, 16, 17, 18, 18, 18, 18, 18, 18 };
        private List<RawImage> cotationImages = new List<RawImage>();

        /// <summary>
        /// Score n+1 under Scores shows the score at entry n, as text and as a color.
        /// </summary>
        private int[] cotationScoreIds = new int[] { 7, 15, 22, 23, 24 };
        private List<Text> cotationScoreTexts = new List<Text>();
        private List<Image> cotationScoreImages = new List<Image>();
        /// <summary>
        /// A score value is used as an index here, so image scores must be whole numbers from 0 to
        /// 9. A score of 3 picks the fourth color.
        /// </summary>
        private Color[] cotationImageColors = new Color[] {
            new Color(246.0f / 255.0f, 244.0f / 255.0f, 244.0f / 255.0f),
            new Color(108.0f / 255.0f, 203.0f / 255.0f, 0.0f / 255.0f),
            new Color(183.0f / 255.0f, 203.0f / 255.0f, 0.0f / 255.0f),
            new Color(216.0f / 255.0f, 161.0f / 255.0f, 0.0f / 255.0f),
            new Color(227.0f / 255.0f, 2.0f / 255.0f, 2.0f / 255.0f),
            new Color(227.0f / 255.0f, 2.0f / 255.0f, 2.0f / 255.0f),
            new Color(189.0f / 255.0f, 17.0f / 255.0f, 17.0f / 255.0f),
            new Color(133.0f / 255.0f, 22.0f / 255.0f, 22.0f / 255.0f),
            new Color(133.0f / 255.0f, 22.0f / 255.0f, 22.0f / 255.0f),
            new Color(133.0f / 255.0f, 22.0f / 255.0f, 22.0f / 255.0f)
        };
        /// <summary>
        /// Indexed the same way by the displayed scores, which must also lie from 0 to 9.
        /// </summary>
        private Color[] cotationScoreColors = new Color[] {
            Color.white,
            new Color(146.0f / 255.0f, 208.0f / 255.0f, 80.0f / 255.0f),
            new Color(146.0f / 255.0f, 208.0f / 255.0f, 80.0f / 255.0f),
            new Color(255.0f / 255.0f, 225.0f / 255.0f, 129.0f / 255.0f),
            new Color(255.0f / 255.0f, 225.0f / 255.0f, 129.0f / 255.0f),
            new Color(255.0f / 255.0f, 192.0f / 255.0f, 0.0f / 255.0f),
            new Color(255.0f / 255.0f, 192.0f / 255.0f, 0.0f / 255.0f),
            new Color(192.0f / 255.0f, 0.0f / 255.0f, 0.0f / 255.0f),
            new Color(192.0f / 255.0f, 0.0f / 255.0f, 0.0f / 255.0f),
            new Color(192.0f / 255.0f, 0.0f / 255.0f, 0.0f / 255.0f)
        };

        public XdeGenericPostureCotation cotation;
        public XdePostureCotationExporter cotationExporter;

        private GameObject cotationPanel;
        private GameObject weightPanel;
        private GameObject exportPanel;
        private GameObject musclePanel;
        private GameObject forcePanel;

        private GameObject beginCotationButton;
        private GameObject endCotationButton;

        private Text rightWeightValue;
        private Text leftWeightValue;

        private Toggle muscleToggle;
        private Toggle forceToggle;

        private Text exportTime;
        private InputField exportFile;
        private GameObject beginExportButton;
        private GameObject endExportButton;
        private GameObject beginReplayButton;
        private GameObject endReplayButton;
        private GameObject pauseReplayButton;
        private GameObject resumeReplayButton;

        private Text warningMessage;

        /// <summary>
        /// Every path looked up here must exist under this object with exactly these names. The
        /// counts of Image and Score children must match the lengths of the two id arrays.
        /// </summary>
        void Awake() {
            cotationPanel = transform.Find("Cotation").gameObject;
            weightPanel = transform.Find("Weight").gameObject;
            exportPanel = transform.Find("Export").gameObject;
            musclePanel = transform.Find("Muscle").gameObject;
            forcePanel = transform.Find("Force").gameObject;

            beginCotationButton = cotationPanel.transform.Find("StartButton").gameObject;
            endCotationButton = cotationPanel.transform.Find("StopButton").gameObject;

            muscleToggle = musclePanel.transform.Find("MuscleToggle").GetComponent<Toggle>();
            forceToggle = forcePanel.transform.Find("ForceToggle").GetComponent<Toggle>();

            rightWeightValue = weightPanel.transform.Find("RightWeightValue").GetComponent<Text>();
            leftWeightValue = weightPanel.transform.Find("LeftWeightValue").GetComponent<Text>();

            for (int i = 0; i < cotationImageIds.Length; i++) {
                cotationImages.Add(cotationPanel.transform.Find("Images/Image" + (i + 1).ToString()).GetComponent<RawImage>());
            }

            for (int i = 0; i < cotationScoreIds.Length; i++) {
                cotationScoreTexts.Add(cotationPanel.transform.Find("Scores/Score" + (i + 1).ToString() + "/Text").GetComponent<Text>());
                cotationScoreImages.Add(cotationPanel.transform.Find("Scores/Score" + (i + 1).ToString() + "/Image").GetComponent<Image>());
            }

            exportTime = exportPanel.transform.Find("Time").GetComponent<Text>();
            exportFile = exportPanel.transform.Find("FileName").GetComponent<InputField>();
            beginExportButton = exportPanel.transform.Find("BeginExportButton").gameObject;
            endExportButton = exportPanel.transform.Find("EndExportButton").gameObject;
            beginReplayButton = exportPanel.transform.Find("BeginReplayButton").gameObject;
            endReplayButton = exportPanel.transform.Find("EndReplayButton").gameObject;
            pauseReplayButton = exportPanel.transform.Find("PauseReplayButton").gameObject;
            resumeReplayButton = exportPanel.transform.Find("ResumeReplayButton").gameObject;

            warningMessage = transform.Find("WarningMessage").GetComponent<Text>();
        }

        /// <summary>
        /// Subscribes to the references assigned at this moment; a cotation or exporter assigned
        /// later is not hooked up until the component is disabled and enabled again. RefreshPanels
        /// then syncs the whole UI at once.
        /// </summary>
        void OnEnable() {
            if (cotation != null) {
                cotation.WeightChanged += RefreshWeightPanel;
            }
            if (cotationExporter != null) {
                cotationExporter.RecordStarted += RefreshExportButtons;
                cotationExporter.RecordEnded += RefreshExportButtons;
                cotationExporter.ReplayStarted += RefreshExportButtons;
                cotationExporter.ReplayPaused += RefreshExportButtons;
                cotationExporter.ReplayResumed += RefreshExportButtons;
                cotationExporter.ReplayEnded += RefreshExportButtons;
            }
            RefreshPanels();
        }

        /// <summary>
        /// Removes exactly the handlers OnEnable added, so no event keeps calling into a disabled
        /// popup.
        /// </summary>
        void OnDisable() {
            if (cotation != null) {
                cotation.WeightChanged -= RefreshWeightPanel;
            }
            if (cotationExporter != null) {
                cotationExporter.RecordStarted -= RefreshExportButtons;
                cotationExporter.RecordEnded -= RefreshExportButtons;
                cotationExporter.ReplayStarted -= RefreshExportButtons;
                cotationExporter.ReplayPaused -= RefreshExportButtons;
                cotationExporter.ReplayResumed -= RefreshExportButtons;
                cotationExporter.ReplayEnded -= RefreshExportButtons;
            }
        }

        /// <summary>
        /// Destroying the popup also stops and resets scoring and ends any recording or replay in
        /// progress.
        /// </summary>
        void OnDestroy() {
            cotation?.StopCotation();
            cotation?.ResetCotation();
            cotationExporter?.StopCurrentOperation();
        }

        /// <summary>
        /// Polled every frame because there is no event for these. Export buttons change only
        /// through exporter events and RefreshPanels.
        /// </summary>
        void Update() {
            RefreshCotationButtons();
            RefreshCotationImages();
            RefreshCotationScores();
            RefreshExportTime();
        }

        private void RefreshPanels() {
            RefreshCotationButtons();
            RefreshExportFileName();
            RefreshExportButtons();
            RefreshWeightPanel();
            RefreshMusclePanel();
            RefreshForcePanel();
        }

        private void RefreshWeightPanel() {
            if (cotation == null) return;

            // Weights are shown in the user's culture, while the grid and record files use
            // invariant formatting.
            rightWeightValue.text = cotation.RightObjectWeight.ToString(CultureInfo.CurrentCulture.NumberFormat);
            leftWeightValue.text = cotation.LeftObjectWeight.ToString(CultureInfo.CurrentCulture.NumberFormat);
        }

        /// <summary>
        /// Matches the WeightChanged event's signature. It ignores its arguments and rereads both
        /// weights.
        /// </summary>
        private void RefreshWeightPanel(bool isRightHand, float weight) {
            RefreshWeightPanel();
        }

        private void RefreshMusclePanel() {
            // Muscle and force options exist only on the XdePostureCotation subtype; for other
            // cotation types the toggles stay as they are.
            XdePostureCotation cotation = this.cotation as XdePostureCotation;
            if (cotation != null) {
                muscleToggle.isOn = cotation.useMuscle;
            }
        }

        private void RefreshForcePanel() {
            XdePostureCotation cotation = this.cotation as XdePostureCotation;
            if (cotation != null) {
                forceToggle.isOn = cotation.useForce;
            }
        }

        private void RefreshCotationButtons() {
            if (cotation == null) return;

            beginCotationButton.SetActive(!cotation.CotationIsActive);
            endCotationButton.SetActive(cotation.CotationIsActive);
        }

        private void RefreshCotationImages() {
            if (cotation == null) return;

            for (int i = 0; i < cotationImageIds.Length; i++) {
                // The score is cast to int to pick a color, dropping any fraction, so 2.7 shows as
                // color index 2.
                cotationImages[i].color = cotationImageColors[(int)cotation.scores[cotationImageIds[i]]];
            }
        }

        private void RefreshCotationScores() {
            if (cotation == null) return;

            for (int i = 0; i < cotationScoreIds.Length; i++) {
                cotationScoreTexts[i].text = cotation.scores[cotationScoreIds[i]].ToString();
                cotationScoreImages[i].color = cotationScoreColors[(int)cotation.scores[cotationScoreIds[i]]];
            }
        }

        private void RefreshExportFileName() {
            if (cotationExporter == null) return;

            exportFile.text = cotationExporter.recordFile;
        }

        private void RefreshExportButtons() {
            if (cotationExporter == null) return;

            // Starting either recording or replay is offered only while the exporter is idle.
            // Pause and resume swap places according to IsPaused while a replay runs.
            beginExportButton.SetActive(!cotationExporter.IsOperating);
            endExportButton.SetActive(cotationExporter.IsRecording);
            beginReplayButton.SetActive(!cotationExporter.IsOperating);
            endReplayButton.SetActive(cotationExporter.IsReplaying);
            pauseReplayButton.SetActive(cotationExporter.IsReplaying && !cotationExporter.IsPaused);
            resumeReplayButton.SetActive(cotationExporter.IsReplaying && cotationExporter.IsPaused);
        }

        private void RefreshExportTime() {
            if (cotationExporter == null) return;

            // Shows the recording clock while recording and the replay clock otherwise, including
            // when idle.
            float time = cotationExporter.IsRecording ? cotationExporter.RecordTime : cotationExporter.ReplayTime;

            // For example, 3725.4 seconds gives hours 1, minutes Floor(62.09) % 60 = 2 and seconds
            // 3725 % 60 = 5, shown as "1:02:05".
            float hours = Mathf.Floor(time / 3600);
            float minutes = Mathf.Floor(time / 60) % 60;
            float seconds = Mathf.Floor(time) % 60;

            exportTime.text = string.Format("{0}:{1:00}:{2:00}", hours, minutes, seconds);
        }

        /// <summary>
        /// Shows the message and clears it after two seconds. Each call starts its own timer, so a
        /// message shown less than two seconds after another one is cleared when the earlier timer
        /// ends.
        /// </summary>
        private void SetWarningMessage(string message) {
            warningMessage.text = message;
            StartCoroutine(SetWarningMessageInDt(2.0f, ""));
        }

        private System.Collections.IEnumerator SetWarningMessageInDt(float dt, string message) {
            yield return new WaitForSeconds(dt);
            warningMessage.text = message;
        }

        public void OnResetCotation() {
            cotation?.ResetCotation();
        }

        public void OnStartCotation() {
            cotation?.StartCotation();
            RefreshCotationButtons();
        }

        public void OnStopCotation() {
            cotation?.StopCotation();
            RefreshCotationButtons();
        }

        public void OnSetRightObjectWeightUp() {
            cotation?.SetRightObjectWeight(cotation.RightObjectWeight + 1.0f);
        }
        public void OnSetRightObjectWeightDown() {
            // Weights never go below zero: 0.5 minus 1 becomes 0, not -0.5.
            cotation?.SetRightObjectWeight(Mathf.Max(0.0f, cotation.RightObjectWeight - 1.0f));
        }
        public void OnSetLeftObjectWeightUp() {
            cotation?.SetLeftObjectWeight(cotation.LeftObjectWeight + 1.0f);
        }
        public void OnSetLeftObjectWeightDown() {
            cotation?.SetLeftObjectWeight(Mathf.Max(0.0f, cotation.LeftObjectWeight - 1.0f));
        }

        public void OnSetUseMuscle() {
            XdePostureCotation cotation = this.cotation as XdePostureCotation;
            if (cotation != null) {
                cotation.useMuscle = muscleToggle.isOn;
            }
        }

        public void OnSetUseForce() {
            XdePostureCotation cotation = this.cotation as XdePostureCotation;
            if (cotation != null) {
                cotation.useForce = forceToggle.isOn;
            }
        }

        /// <summary>
        /// Copies the typed file name into the exporter. The start and export handlers check
        /// recordFile, not the text field, so this must run before them.
        /// </summary>
        public void OnRecordFileBrowse() {
            if (cotationExporter != null) {
                cotationExporter.recordFile = exportFile.text;
            }
        }

        public void OnStartRecording() {
            if (cotationExporter == null) return;

            if (cotationExporter.recordFile.Length == 0) {
                SetWarningMessage("Please specify a valid export file.");
                return;
            }

            cotationExporter.StartRecording();
        }

        public void OnStopRecording() {
            cotationExporter?.StopRecording();
        }

        public void OnStartReplaying() {
            if (cotationExporter == null) return;

            // Replay also needs the file to exist already; recording only needs a non-empty name.
            if (cotationExporter.recordFile.Length == 0 || !File.Exists(cotationExporter.recordFile)) {
                SetWarningMessage("Please specify a valid replay file.");
                return;
            }

            cotationExporter.StartReplaying();
        }

        public void OnStopReplaying() {
            cotationExporter?.StopReplaying();
        }

        public void OnPauseReplay() {
            cotationExporter?.PauseCurrentOperation();
        }

        public void OnResumeReplay() {
            cotationExporter?.ResumeCurrentOperation();
        }

        public void OnExportInstantReport() {
            if (cotationExporter == null) return;

            if (cotationExporter.recordFile.Length == 0) {
                SetWarningMessage("Please specify a valid export file.");
                return;
            }

            // Checked here so the user sees a warning, because ExportInstantReport returns
            // silently when this check fails.
            if (!cotationExporter.CheckExporter(false)) {
                SetWarningMessage("Exporter is already at work.");
                return;
            }

            cotationExporter.ExportInstantReport();
        }
    }
}
