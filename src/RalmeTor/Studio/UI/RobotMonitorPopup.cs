/*
 * Lets the user pick one of the robot monitors found under the scene objects, edit its links,
 * limits and display options, watch its live values and export them to a CSV file. Awake resolves
 * every UI element by child name once. OnEnable subscribes RefreshPanels to target changes and
 * runs it; RefreshPanels rebuilds the monitor list, clamps monitorId, picks currentMonitor and
 * currentDisplayer and copies their settings into the fields. Update then redraws the live values
 * and body images every frame. The UI callbacks write edits back into the monitor or displayer and
 * push them through the control manager, and many of them end with RefreshPanels.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using UnityEngine;
using UnityEngine.UI;

using RalmeTor.Control;
using RalmeTor.Core;

namespace RalmeTor.Studio.UI
{
    public class RobotMonitorPopup : Popup
    {
        // Formatting utilities
        NumberStyles numberStyle = NumberStyles.Number;
        /// <summary>
        /// Every ToString and TryParse here uses the invariant culture, so text always uses '.' as
        /// the decimal separator whatever the system locale; NumberStyles.Number accepts a sign,
        /// whitespace and thousands separators but no exponent.
        /// </summary>
        CultureInfo cultureInfo = CultureInfo.InvariantCulture;

        // Default colors
        Color safetyColor = Color.white;
        /// <summary>
        /// Live values and body images take dangerColor when a limit is reached and safetyColor
        /// otherwise.
        /// </summary>
        Color dangerColor = Color.red;

        // Current state
        ObjectManager objectManager;
        ControlManager controlManager;
        /// <summary>
        /// Snapshot taken by RefreshPanels only, so any add or remove must be followed by
        /// RefreshPanels before monitorId is trusted again.
        /// </summary>
        XdeControlRobotMonitor[] monitors;
        XdeControlRobotMonitor currentMonitor;
        XdeControlRobotMonitorDisplay currentDisplayer;
        /// <summary>
        /// Index into monitors. In PREPARATION it may equal monitors.Length, the slot shown by
        /// nonePanel; outside PREPARATION it is clamped to Length - 1, which is -1 when there are
        /// no monitors.
        /// </summary>
        int monitorId;
        Text monitorIdTxt;
        Text monitorCountTxt;

        // Display panels
        GameObject nonePanel;
        GameObject validPanel;
        GameObject validPrepaPanel;
        GameObject validSimuPanel;
        GameObject torquesPanel;
        GameObject pressurePanel;

        // Display pages
        public enum Panel
        {
            /// <summary>
            /// panelId cycles through these values; Main shows neither the torques nor the pressure
            /// sub-panel.
            /// </summary>
            Main,
            Pressure,
            Torques
        }

        // Valid panel elements
        InputField monitorName;
        Text rootName;
        Text effectorName;
        Text frameName;
        Text sensorName;
        Toggle manipDisplay;
        Toggle massDisplay;
        Toggle effortDisplay;
        Toggle projectedMassDisplay;
        Toggle kineticEnergyDisplay;
        Toggle toolVelocityDisplay;
        InputField manipScale;
        InputField massScale;
        InputField effortScale;
        InputField projectedMassScale;
        InputField kineticEnergyScale;
        InputField toolVelocityScale;
        InputField effortMax;
        InputField speedMax;
        InputField energyMax;
        // Brain/body panel elements
        List<RawImage> energyImages = new List<RawImage>();
        List<RawImage> forceImages = new List<RawImage>();
        // Monitor body
        Text kineticEnergyValue;
        Text effortValue;
        Text effectiveMassValue;
        Text toolVelocityValue;
        // Torques panel elements
        public GameObject torqueLabelPrefab;
        List<GameObject> torqueLabels = new List<GameObject>();
        // Pressure panel elements
        InputField pressureMax;
        InputField pressureArea;
        Text pressureValue;

        // Body thresholds
        enum BodyParts
        {
            /// <summary>
            /// The order must match the image names and the threshold arrays: entry i uses
            /// Image(i+1) and thresholds[i]; MAX is the count, 12.
            /// </summary>
            SKULL,
            FACE,
            NECK,
            BACK,
            CHEST,
            ABDOMEN,
            PELVIS,
            UPPER_ARMS,
            LOWER_ARMS,
            HANDS,
            THIGHS,
            LOWER_LEGS,
            MAX
        }
        /// <summary>
        /// One threshold per body part in BodyParts order, compared with the monitor's kinetic
        /// energy in RefreshBodyImages.
        /// </summary>
        float[] energyThresholds = new float[] {
            0.23f, 0.11f, 0.84f, 2.5f,  1.6f,  2.4f,  2.6f,  1.5f,  1.3f,  0.49f, 1.9f,  0.52f
        };
        /// <summary>
        /// One threshold per body part in BodyParts order, compared with the magnitude of the
        /// monitor's effective effort.
        /// </summary>
        float[] forceThresholds = new float[] {
            130f,  65f,   150f,  210f,  140f,  110f,  180f,  150f,  160f,  140f,  220f,  130f
        };

        // Data export elements
        GameObject isExportingPanel;
        GameObject isNotExportingPanel;
        InputField exportFile;

        /// <summary>
        /// Index of the Panel value currently shown; starts at Main.
        /// </summary>
        private int panelId = 0;

        /// <summary>
        /// Children found with Find(...).gameObject or Find(...).GetComponent are required, since a
        /// missing one throws here, while Simu, Torques and Pressure are optional and leave their
        /// fields null.
        /// </summary>
        void Awake()
        {
            objectManager = FindObjectOfType<ObjectManager>();
            controlManager = FindObjectOfType<ControlManager>();

            // Get panels
            nonePanel = transform.Find("None").gameObject;
            validPanel = transform.Find("Valid").gameObject;
            validPrepaPanel = validPanel.transform.Find("Prepa").gameObject;
            // The three optional sub-panels are null-checked wherever they are used later.
            validSimuPanel = validPanel.transform.Find("Simu")?.gameObject;
            torquesPanel = validPanel.transform.Find("Torques")?.gameObject;
            pressurePanel = validPanel.transform.Find("Pressure")?.gameObject;

            // Get monitor informations elements
            monitorName = validPanel.transform.Find("MonitorName").gameObject.GetComponentInChildren<InputField>();
            rootName = validPanel.transform.Find("RootName").gameObject.GetComponentInChildren<Text>();
            effectorName = validPanel.transform.Find("EffectorName").gameObject.GetComponentInChildren<Text>();
            frameName = validPanel.transform.Find("FrameName").gameObject.GetComponentInChildren<Text>();
            sensorName = validPanel.transform.Find("SensorName").gameObject.GetComponentInChildren<Text>();

            // Get monitor display elements
            manipDisplay = validPanel.transform.Find("ManipDisplay").GetComponent<Toggle>();
            massDisplay = validPanel.transform.Find("MassDisplay").GetComponent<Toggle>();
            effortDisplay = validPanel.transform.Find("EffortDisplay").GetComponent<Toggle>();
            projectedMassDisplay = validPanel.transform.Find("ProjectedMassDisplay").GetComponent<Toggle>();
            kineticEnergyDisplay = validPanel.transform.Find("KineticEnergyDisplay").GetComponent<Toggle>();
            toolVelocityDisplay = validPanel.transform.Find("ToolVelocityDisplay").GetComponent<Toggle>();

            // Get scale elements
            manipScale = validPanel.transform.Find("ManipScale").GetComponent<InputField>();
            massScale = validPanel.transform.Find("MassScale").GetComponent<InputField>();
            effortScale = validPanel.transform.Find("EffortScale").GetComponent<InputField>();
            projectedMassScale = validPanel.transform.Find("ProjectedMassScale").GetComponent<InputField>();
            kineticEnergyScale = validPanel.transform.Find("KineticEnergyScale").GetComponent<InputField>();
            toolVelocityScale = validPanel.transform.Find("ToolVelocityScale").GetComponent<InputField>();

            // Get max range elements
            effortMax = validPanel.transform.Find("EffortMax").GetComponent<InputField>();
            speedMax = validPanel.transform.Find("ToolVelocityMax").GetComponent<InputField>();
            energyMax = validPanel.transform.Find("KineticEnergyMax").GetComponent<InputField>();
            // The null-conditional skips the whole chain, so these pressure fields are null when
            // there is no Pressure panel; the later pressure code checks pressurePanel or
            // pressureValue first.
            pressureMax = pressurePanel?.transform.Find("PressureMax").GetComponent<InputField>();
            pressureArea = pressurePanel?.transform.Find("PressureArea").GetComponent<InputField>();

            // Get monitor body elements
            kineticEnergyValue = validPanel.transform.Find("KineticEnergyValue").GetComponent<Text>();
            effortValue = validPanel.transform.Find("EffortValue").GetComponent<Text>();
            effectiveMassValue = validPanel.transform.Find("ProjectedMassValue").GetComponent<Text>();
            toolVelocityValue = validPanel.transform.Find("ToolVelocityValue").GetComponent<Text>();
            pressureValue = pressurePanel?.transform.Find("PressureValue").GetComponent<Text>();

            // Get pain map elements
            Transform painMap = validPanel.transform.Find("PainMap");
            for (int i = 0; i < (int)BodyParts.MAX; ++i)
            {
                // For i from 0 to 11 this finds Image1 to Image12, so list index i matches
                // BodyParts i and both threshold arrays.
                energyImages.Add(painMap.transform.Find("EnergyImages/Image" + (i + 1).ToString()).GetComponent<RawImage>());
                forceImages.Add(painMap.transform.Find("ForceImages/Image" + (i + 1).ToString()).GetComponent<RawImage>());
            }

            // Get common elements
            monitorIdTxt = transform.Find("MonitorId").GetComponent<Text>();
            monitorCountTxt = validPanel.transform.Find("MonitorCount").GetComponent<Text>();

            // Get simulation elements
            isExportingPanel = validSimuPanel?.transform.Find("IsExporting")?.gameObject;
            isNotExportingPanel = validSimuPanel?.transform.Find("IsNotExporting")?.gameObject;
            exportFile = validSimuPanel?.transform.Find("FileName").GetComponent<InputField>();
        }

        /// <summary>
        /// Refreshing right after subscribing shows the current state as soon as the popup opens;
        /// OnDisable removes the handler so a hidden popup stops refreshing and re-enabling doesn't
        /// add a second handler.
        /// </summary>
        void OnEnable()
        {
            objectManager.TargetChanged += RefreshPanels;

            RefreshPanels();
        }

        void OnDisable()
        {
            objectManager.TargetChanged -= RefreshPanels;
        }

        /// <summary>
        /// Only live values and images are redrawn each frame; the settings fields change only in
        /// RefreshPanels, so text being typed isn't overwritten every frame.
        /// </summary>
        void Update()
        {
            RefreshMonitorValues();
            RefreshBodyImages();
        }

        /// <summary>
        /// Central refresh called on enable, on target change and after most callbacks; it also
        /// rebuilds the torque labels each time.
        /// </summary>
        void RefreshPanels()
        {
            // Retrieve monitors
            monitors = objectManager.sceneObjects.GetComponentsInChildren<XdeControlRobotMonitor>();
            // The clamp below only lowers monitorId, after monitors were removed or the mode left
            // PREPARATION: with 3 monitors, id 3 (the None slot) stays 3 in PREPARATION but
            // becomes 2 in other modes, and with no monitors outside PREPARATION it becomes -1.
            int monitorCount = monitors.Length;

            // Update monitor Id
            if (ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.PREPARATION)
                monitorId = Mathf.Min(monitorId, monitorCount);
            else
                monitorId = Mathf.Min(monitorId, monitorCount - 1);
            // Shown one-based: id 2 reads "3", the None slot with 3 monitors reads "4", and id -1
            // reads "0".
            monitorIdTxt.text = (monitorId + 1).ToString();
            monitorCountTxt.text = monitorCount.ToString();

            // Get monitor
            if (monitorId >= 0 && monitorId < monitors.Length)
                currentMonitor = monitors[monitorId];
            else
                currentMonitor = null;

            // Get displayer
            currentDisplayer = (currentMonitor) ? currentMonitor.GetComponent<XdeControlRobotMonitorDisplay>() : null;

            // Refresh panels
            nonePanel.SetActive(monitorId == monitors.Length);
            // nonePanel and validPanel never show together; at id -1 neither is active.
            validPanel.SetActive(monitorId >= 0 && monitorId < monitors.Length);
            validPrepaPanel.SetActive(ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.PREPARATION);
            if (validSimuPanel != null)
            {
                validSimuPanel.SetActive(ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.SIMULATION);
                // Shows either the IsExporting or the IsNotExporting panel, and the file field
                // shows only the bare name: "logs/run1.csv" becomes "run1".
                var isExporting = controlManager.IsRobotMonitorExporting(currentMonitor);
                isExportingPanel.SetActive(isExporting);
                isNotExportingPanel.SetActive(!isExporting);
                exportFile.text = Path.GetFileNameWithoutExtension(controlManager.GetRobotMonitorExportFile(currentMonitor));
            }
            // panelId picks at most one of the two sub-panels; Main hides both.
            if (torquesPanel != null)
                torquesPanel.SetActive((panelId == (int)Panel.Torques));
            if (pressurePanel != null)
                pressurePanel.SetActive((panelId == (int)Panel.Pressure));

            // Update fields from monitor
            if (currentMonitor)
            {
                // "NA" marks an unset link; Unity's bool test on an Object also treats a destroyed
                // object as unset.
                rootName.text = (currentMonitor.model.rootBody) ? currentMonitor.model.rootBody.name : "NA";
                effectorName.text = (currentMonitor.body) ? currentMonitor.body.name : "NA";
                frameName.text = (currentMonitor.toolFrame) ? currentMonitor.toolFrame.name : "NA";
                sensorName.text = (currentMonitor.sensorFrame) ? currentMonitor.sensorFrame.name : "NA";
                effortMax.text = currentMonitor.maxEffort.ToString(cultureInfo);
                // Max speed is shown multiplied by 1000, matching the live tool velocity;
                // OnSetVelocityMax divides by 1000 again, so a stored 0.25 shows as 250.
                speedMax.text = (currentMonitor.maxSpeed * 1000f).ToString(cultureInfo);
                energyMax.text = currentMonitor.maxEnergy.ToString(cultureInfo);
                if (pressurePanel != null)
                {
                    pressureMax.text = currentMonitor.maxPressure.ToString(cultureInfo);
                    pressureArea.text = currentMonitor.contactArea.ToString(cultureInfo);
                }
            }

            // Update fields from displayer
            if (currentDisplayer)
            {
                // Setting Toggle.isOn raises the toggle's value-changed event when the value
                // differs, so any handler bound to it may run during this copy.
                manipDisplay.isOn = currentDisplayer.manipDisplay;
                massDisplay.isOn = currentDisplayer.massDisplay;
                effortDisplay.isOn = currentDisplayer.effortDisplay;
                projectedMassDisplay.isOn = currentDisplayer.projectedMassDisplay;
                kineticEnergyDisplay.isOn = currentDisplayer.kineticEnergyDisplay;
                toolVelocityDisplay.isOn = currentDisplayer.toolFrameVelocityDisplay;
                manipScale.text = currentDisplayer.manipScale.ToString(cultureInfo);
                massScale.text = currentDisplayer.massScale.ToString(cultureInfo);
                effortScale.text = currentDisplayer.effortScale.ToString(cultureInfo);
                projectedMassScale.text = currentDisplayer.projectedMassScale.ToString(cultureInfo);
                kineticEnergyScale.text = currentDisplayer.kineticEnergyScale.ToString(cultureInfo);
                toolVelocityScale.text = currentDisplayer.toolFrameVelocityScale.ToString(cultureInfo);
            }

            // Regenerate sub-panel
            RefreshMonitorName();
            RefreshTorquesPanel();
        }

        void RefreshMonitorName()
        {
            // Cleared when no monitor is selected, e.g. on the None slot.
            monitorName.text = (currentMonitor != null) ? currentMonitor.name : "";
        }

        /// <summary>
        /// Each value is cut to three decimals by Mathf.Floor(x * 1000) / 1000: 1.23456 becomes
        /// 1234.56, then 1234, then 1.234; a negative value rounds down, so -1.23456 becomes
        /// -1.235.
        /// </summary>
        void RefreshMonitorValues()
        {
            // Check monitor value
            if (currentMonitor == null)
                return;

            // Update monitor values
            kineticEnergyValue.text = (Mathf.Floor((float)currentMonitor.kineticEnergy * 1000f) / 1000f).ToString(cultureInfo);
            effortValue.text = (Mathf.Floor(currentMonitor.effectiveEffort.magnitude * 1000f) / 1000f).ToString(cultureInfo);
            effectiveMassValue.text = (Mathf.Floor((float)currentMonitor.effectiveMass * 1000f) / 1000f).ToString(cultureInfo);
            // The velocity is scaled by 1000 and floored with no division back, like speedMax:
            // 0.4567 shows as 456.
            toolVelocityValue.text = Mathf.Floor(currentMonitor.toolFrameVelocity.linearVelocity.magnitude * 1000).ToString(cultureInfo);
            if (pressureValue != null)
                pressureValue.text = (Mathf.Floor(currentMonitor.effectivePressure * 1000f) / 1000f).ToString(cultureInfo);

            // Update colors
            kineticEnergyValue.color = (currentMonitor.isEnergyDangerous) ? dangerColor : safetyColor;
            effortValue.color = (currentMonitor.isEffortDangerous) ? dangerColor : safetyColor;
            toolVelocityValue.color = (currentMonitor.isSpeedDangerous) ? dangerColor : safetyColor;
            if (pressureValue != null)
                pressureValue.color = (currentMonitor.isPressureDangerous) ? dangerColor : safetyColor;
        }

        /// <summary>
        /// Destroys and recreates one label per monitored body on every refresh, stacking them down
        /// the torques panel; the torque field is editable only in PREPARATION.
        /// </summary>
        void RefreshTorquesPanel()
        {
            // Check monitor value
            if (currentMonitor == null)
                return;

            // Check if prefab has been set
            if (torqueLabelPrefab == null)
            {
                Debug.LogWarning("Missing torque label prefab in RobotMonitorPopup");
                return;
            }

            // Get bodies
            List<XdeRigidBody> bodies = controlManager.GetRobotMonitorBodies(currentMonitor);
            // The torques list is read in parallel with bodies, so it needs an entry for each body
            // at the same index.
            List<double> torques = controlManager.GetRobotMonitorMaxTorques(currentMonitor);
            int bodyCount = bodies.Count;

            // Delete current labels
            foreach (GameObject torqueLabel in torqueLabels)
                DestroyImmediate(torqueLabel);
            // The list still holds references to the destroyed objects until it is cleared.
            torqueLabels.Clear();

            // Create new labels
            for (int i = 0; i < bodyCount; i++)
            {
                GameObject torqueLabel = Instantiate(torqueLabelPrefab);
                torqueLabel.transform.SetParent(torquesPanel.transform, false);
                // Rows sit 35 units apart from y = -15: row 0 at -15, row 2 at -85.
                torqueLabel.transform.localPosition = new Vector3(-50, -(15 + i * 35), 0);
                torqueLabel.transform.name = bodies[i].name;
                torqueLabel.GetComponentInChildren<InputField>().interactable = ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.PREPARATION;
                // Passing this lets the label send edits and tilt requests back to
                // OnSetTorqueValue and OnTiltBody.
                torqueLabel.GetComponent<RobotMonitorTorqueLabel>().Init(this, bodies[i], torques[i]);
                torqueLabels.Add(torqueLabel);
            }
        }

        /// <summary>
        /// For each body part the energy image turns red when kinetic energy is at least its energy
        /// threshold, and the force image when the effort magnitude is at least its force
        /// threshold. With energy 0.5 only SKULL (0.23), FACE (0.11) and HANDS (0.49) turn red;
        /// NECK (0.84) and LOWER_LEGS (0.52) stay white. These thresholds are separate from the
        /// monitor's own max values.
        /// </summary>
        void RefreshBodyImages()
        {
            // Check monitor value
            if (currentMonitor == null)
                return;

            // Change colors depending on biomechanical values depending on thresholds
            for (int i = 0; i < (int)BodyParts.MAX; ++i)
            {
                // Brain/body colors
                if (currentMonitor.kineticEnergy >= energyThresholds[i])
                    energyImages[i].color = dangerColor;
                else
                    energyImages[i].color = safetyColor;

                // Pain map colors
                if (currentMonitor.effectiveEffort.magnitude >= forceThresholds[i])
                    forceImages[i].color = dangerColor;
                else
                    forceImages[i].color = safetyColor;
            }
        }

        // Callbacks
        public void OnNextMonitor()
        {
            // Increase monitor id while id is valid
            if ((ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.PREPARATION && monitorId < monitors.Length) ||
                (ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.SIMULATION && monitorId < monitors.Length - 1) ||
                (ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.REPORTING && monitorId < monitors.Length - 1))
            {
                // The bound is Length in PREPARATION, so the None slot after the last monitor can
                // be reached, and Length - 1 in SIMULATION and REPORTING; in any other mode the id
                // never advances. monitors must have been set by an earlier RefreshPanels.
                monitorId++;

                // Refresh panels
                RefreshPanels();
            }
        }

        public void OnPreviousMonitor()
        {
            // Stops at 0; at -1, with no monitors, nothing happens.
            if (monitorId > 0)
            {
                monitorId--;

                // Refresh panels
                RefreshPanels();
            }
        }

        /// <summary>
        /// OnSetRoot, OnSetEffector, OnSetFrame and OnSetSensor all assign the object manager's
        /// current target to one link of the monitor, then refresh so the new name shows.
        /// </summary>
        public void OnSetRoot()
        {
            // Check monitor
            if (currentMonitor == null)
                return;

            controlManager.SetRobotMonitorRoot(currentMonitor, objectManager.CurrentTarget);
            RefreshPanels();
        }

        public void OnSetEffector()
        {
            // Check monitor
            if (currentMonitor == null)
                return;

            controlManager.SetRobotMonitorEffector(currentMonitor, objectManager.CurrentTarget);
            RefreshPanels();
        }

        public void OnSetFrame()
        {
            // Check monitor
            if (currentMonitor == null)
                return;

            controlManager.SetRobotMonitorFrame(currentMonitor, objectManager.CurrentTarget);
            RefreshPanels();
        }

        public void OnSetSensor()
        {
            // Check monitor
            if (currentMonitor == null)
                return;

            controlManager.SetRobotMonitorSensor(currentMonitor, objectManager.CurrentTarget);

            RefreshPanels();
        }

        public void OnTiltRoot()
        {
            // Check monitor
            if (currentMonitor == null)
                return;

            // Unset links pass null through the null-conditionals; what TiltTarget does with null
            // is decided in ObjectManager.
            objectManager.TiltTarget(currentMonitor.model?.rootBody?.transform);
        }

        public void OnTiltEffector()
        {
            // Check monitor
            if (currentMonitor == null)
                return;

            objectManager.TiltTarget(currentMonitor.body?.transform);
        }

        public void OnTiltFrame()
        {
            // Check monitor
            if (currentMonitor == null)
                return;

            objectManager.TiltTarget(currentMonitor.toolFrame);
        }

        public void OnTiltSensor()
        {
            // Check monitor
            if (currentMonitor == null)
                return;

            objectManager.TiltTarget(currentMonitor.sensorFrame);
        }

        /// <summary>
        /// Called from the torque labels with their own body, so no monitor check is done here.
        /// </summary>
        public void OnTiltBody(XdeRigidBody body)
        {
            objectManager.TiltTarget(body?.transform);
        }

        public void OnAddMonitor()
        {
            // The monitor is created under sceneObjects, where RefreshPanels searches, so the
            // refresh adds it to the list; monitorId itself is not changed.
            controlManager.AddRobotMonitor(objectManager.sceneObjects.transform);
            RefreshPanels();
        }

        public void OnRemoveMonitor()
        {
            // Check monitor
            if (currentMonitor == null)
                return;

            controlManager.RemoveRobotMonitor(currentMonitor);
            // The refresh clamps the id: removing the last of three monitors at id 2 leaves id 2
            // as the None slot in PREPARATION but moves it to 1 in other modes.
            RefreshPanels();
        }

        public void OnDisplayManip()
        {
            if (currentDisplayer == null)
                return;

            // Each display toggle copies its state into the displayer, then pushes the displayer's
            // parameters through the control manager.
            currentDisplayer.manipDisplay = manipDisplay.isOn;
            controlManager.UpdateDisplayerParams(currentDisplayer);
        }

        public void OnDisplayMass()
        {
            if (currentDisplayer == null)
                return;

            currentDisplayer.massDisplay = massDisplay.isOn;
            controlManager.UpdateDisplayerParams(currentDisplayer);
        }

        public void OnDisplayEffort()
        {
            if (currentDisplayer == null)
                return;

            currentDisplayer.effortDisplay = effortDisplay.isOn;
            controlManager.UpdateDisplayerParams(currentDisplayer);
        }

        public void OnDisplayProjectedMass()
        {
            if (currentDisplayer == null)
                return;

            currentDisplayer.projectedMassDisplay = projectedMassDisplay.isOn;
            controlManager.UpdateDisplayerParams(currentDisplayer);
        }

        public void OnDisplayKineticEnergy()
        {
            if (currentDisplayer == null)
                return;

            currentDisplayer.kineticEnergyDisplay = kineticEnergyDisplay.isOn;
            controlManager.UpdateDisplayerParams(currentDisplayer);
        }
        public void OnDisplayToolVelocity()
        {
            if (currentDisplayer == null)
                return;

            currentDisplayer.toolFrameVelocityDisplay = toolVelocityDisplay.isOn;
            controlManager.UpdateDisplayerParams(currentDisplayer);
        }

        public void OnSetDisplayManipScale()
        {
            if (currentDisplayer == null)
                return;

            // TryParse writes straight into the displayer field; text that fails to parse stores
            // 0, and that 0 is pushed too.
            float.TryParse(manipScale.text, numberStyle, cultureInfo, out currentDisplayer.manipScale);
            controlManager.UpdateDisplayerParams(currentDisplayer);
        }

        public void OnSetDisplayMassScale()
        {
            if (currentDisplayer == null)
                return;

            float.TryParse(massScale.text, numberStyle, cultureInfo, out currentDisplayer.massScale);
            controlManager.UpdateDisplayerParams(currentDisplayer);
        }

        public void OnSetDisplayEffortScale()
        {
            if (currentDisplayer == null)
                return;

            float.TryParse(effortScale.text, numberStyle, cultureInfo, out currentDisplayer.effortScale);
            controlManager.UpdateDisplayerParams(currentDisplayer);
        }

        public void OnSetEffortMax()
        {
            if (currentMonitor == null)
                return;

            // Monitor limits follow the same pattern as the display scales but are pushed with
            // UpdateMonitorParams.
            float.TryParse(effortMax.text, numberStyle, cultureInfo, out currentMonitor.maxEffort);
            controlManager.UpdateMonitorParams(currentMonitor);
        }

        public void OnSetPressureMax()
        {
            if (currentMonitor == null)
                return;

            float.TryParse(pressureMax.text, numberStyle, cultureInfo, out currentMonitor.maxPressure);
            controlManager.UpdateMonitorParams(currentMonitor);
        }

        public void OnSetPressureArea()
        {
            if (currentMonitor == null)
                return;

            // The contact area is edited next to the max pressure and pushed the same way.
            float.TryParse(pressureArea.text, numberStyle, cultureInfo, out currentMonitor.contactArea);
            controlManager.UpdateMonitorParams(currentMonitor);
        }

        public void OnSetDisplayProjectedMassScale()
        {
            if (currentDisplayer == null)
                return;

            float.TryParse(projectedMassScale.text, numberStyle, cultureInfo, out currentDisplayer.projectedMassScale);
            controlManager.UpdateDisplayerParams(currentDisplayer);
        }

        public void OnSetDisplayKineticEnergyScale()
        {
            if (currentDisplayer == null)
                return;

            float.TryParse(kineticEnergyScale.text, numberStyle, cultureInfo, out currentDisplayer.kineticEnergyScale);
            controlManager.UpdateDisplayerParams(currentDisplayer);
        }

        public void OnSetEnergyMax()
        {
            if (currentMonitor == null)
                return;

            float.TryParse(energyMax.text, numberStyle, cultureInfo, out currentMonitor.maxEnergy);
            controlManager.UpdateMonitorParams(currentMonitor);
        }

        public void OnSetDisplayToolVelocityScale()
        {
            if (currentDisplayer == null)
                return;

            float.TryParse(toolVelocityScale.text, numberStyle, cultureInfo, out currentDisplayer.toolFrameVelocityScale);
            controlManager.UpdateDisplayerParams(currentDisplayer);
        }

        public void OnSetVelocityMax()
        {
            if (currentMonitor == null)
                return;

            float value;
            // Unlike the other handlers this parses into a local, so bad text leaves maxSpeed as
            // it was; the division undoes the display scaling, so "250" stores 0.25. The
            // parameters are pushed either way.
            if (float.TryParse(speedMax.text, numberStyle, cultureInfo, out value))
                currentMonitor.maxSpeed = value / 1000;
            controlManager.UpdateMonitorParams(currentMonitor);
        }

        public void OnSetMonitorName()
        {
            if (currentMonitor == null)
                return;

            // Only the object's name changes; nothing is sent to the control manager and no
            // refresh follows.
            currentMonitor.name = monitorName.text;
        }

        public void OnSetTorqueValue(XdeRigidBody body, float value)
        {
            // Uses whichever monitor is current when the label's field is edited.
            controlManager.SetRobotMonitorMaxTorque(currentMonitor, body, value);
        }

        public async void OnStartExport()
        {
            // Export can't start until a file is chosen with OnBrowseExportFile.
            if (string.IsNullOrEmpty(controlManager.GetRobotMonitorExportFile(currentMonitor)))
                return;

            await controlManager.StartRobotMonitorExportAsync(currentMonitor);
            // Refreshing after the await switches the panel to IsExporting.
            RefreshPanels();
        }

        public async void OnStopExport()
        {
            // No file check is made before stopping; the refresh then shows IsNotExporting.
            await controlManager.StopRobotMonitorExportAsync(currentMonitor);
            RefreshPanels();
        }

        public async void OnWriteLine()
        {
            if (string.IsNullOrEmpty(controlManager.GetRobotMonitorExportFile(currentMonitor)))
                return;

            // Each call adds one line to the export file, then refreshes.
            await controlManager.AddRobotMonitorExportLineAsync(currentMonitor);
            RefreshPanels();
        }

        public void OnBrowseExportFile()
        {
            // A Windows Forms open dialog with CheckFileExists off, so a new file name can be
            // typed; it starts in the application data path when no file is set, otherwise in the
            // current file's folder.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.AutoUpgradeEnabled = false;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.CheckFileExists = false;
            var exportFileName = controlManager.GetRobotMonitorExportFile(currentMonitor);
            if (exportFileName.Length == 0)
                openFileDialog.InitialDirectory = UnityEngine.Application.dataPath;
            else
                openFileDialog.InitialDirectory = Path.GetDirectoryName(exportFileName);
            openFileDialog.Filter = "CSV files (*.csv)|*.csv";

            // On cancel the export file is kept, but the panels still refresh.
            if (openFileDialog.ShowDialog() == DialogResult.OK)
                controlManager.SetRobotMonitorExportFile(currentMonitor, openFileDialog.FileName);

            RefreshPanels();
        }

        public void OnShowTorques()
        {
            // Cycles through the three Panel values: 0 Main, 1 Pressure, 2 Torques, then (2 + 1) %
            // 3 gives Main again.
            panelId = (panelId + 1) % System.Enum.GetValues(typeof(Panel)).Length;
            RefreshPanels();
        }
    }
}
