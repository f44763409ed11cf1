/*
 * Binds a UI panel to the robot monitors found under the scene objects root. It lists them and
 * tracks one selected by index. It mirrors that monitor's settings into input fields and toggles,
 * and it writes user edits back through the control manager. Each frame it refreshes the live
 * values: kinetic energy, effort, effective mass and tool speed. It colours them, and two sets of
 * body-part images, red or white against danger flags and per-part thresholds. The panel rebuilds
 * when the object manager's target changes and after selection, binding, add and remove actions.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Control;
using RalmeTor.Studio;

namespace XRTwin {

	public class RobotMonitor : MonoBehaviour {

		/// <summary>
		/// Parsing and formatting both use the invariant culture, so the decimal separator is '.'
		/// whatever the system locale. NumberStyles.Number also accepts surrounding spaces, a sign
		/// and ',' group separators.
		/// </summary>
		private NumberStyles m_numberStyle = NumberStyles.Number;
		private CultureInfo m_cultureInfo = CultureInfo.InvariantCulture;

		private ObjectManager m_objectManager;
		private ControlManager m_controlManager;

		private XdeControlRobotMonitor[] monitors;
		private XdeControlRobotMonitor currentMonitor;
		private XdeControlRobotMonitorDisplay currentDisplayer;
		/// <summary>
		/// Index into monitors. Outside preparation it stays at most count - 1. Preparation also
		/// allows count itself, a slot past the last monitor that shows the none panel.
		/// </summary>
		private int monitorId;

		[SerializeField] private Text m_monitorIdTxt;
		[SerializeField] private Text m_monitorCountTxt;

		[SerializeField] private GameObject m_nonePanel;
		[SerializeField] private GameObject m_validPanel;
		[SerializeField] private GameObject m_validPrepaPanel;
		[SerializeField] private InputField m_monitorName;

		[SerializeField] private Text m_rootName;
		[SerializeField] private Text m_effectorName;
		[SerializeField] private Text m_frameName;
		[SerializeField] private Text m_sensorName;
		[SerializeField] private Toggle m_manipDisplay;
		[SerializeField] private Toggle m_massDisplay;
		[SerializeField] private Toggle m_effortDisplay;
		[SerializeField] private Toggle m_projectedMassDisplay;
		[SerializeField] private Toggle m_kineticEnergyDisplay;
		[SerializeField] private Toggle m_toolVelocityDisplay;
		[SerializeField] private InputField m_manipScale;
		[SerializeField] private InputField m_massScale;
		[SerializeField] private InputField m_effortScale;
		[SerializeField] private InputField m_projectedMassScale;
		[SerializeField] private InputField m_kineticEnergyScale;
		[SerializeField] private InputField m_toolVelocityScale;
		[SerializeField] private InputField m_effortMax;
		[SerializeField] private InputField m_speedMax;
		[SerializeField] private InputField m_energyMax;

		[SerializeField] private Text m_kineticEnergyValue;
		[SerializeField] private Text m_effortValue;
		[SerializeField] private Text m_effectiveMassValue;
		[SerializeField] private Text m_toolVelocityValue;

		[SerializeField] private Transform m_painmapPanel;
		/// <summary>
		/// Indexed by BodyParts, so each list needs at least twelve images, one per part in enum
		/// order.
		/// </summary>
		[SerializeField] private List<RawImage> m_energyImages;
		[SerializeField] private List<RawImage> m_forceImages;
		private Color m_safetyColor = Color.white;
		private Color m_dangerColor = Color.red;

		/// <summary>
		/// MAX equals the number of parts (12) and bounds the loop over both threshold arrays.
		/// </summary>
		private enum BodyParts {
			SKULL, FACE, NECK, BACK, CHEST, ABDOMEN, PELVIS, UPPER_ARMS, LOWER_ARMS, HANDS, THIGHS, LOWER_LEGS, MAX
		}

		/// <summary>
		/// Entry i belongs to BodyParts value i; both arrays hold twelve values in the enum's
		/// order.
		/// </summary>
		private float[] m_energyThresholds = {
			0.23f, 0.11f, 0.84f, 2.5f, 1.6f, 2.4f, 2.6f, 1.5f, 1.3f, 0.49f, 1.9f, 0.52f
		};

		private float[] m_forceThresholds = {
			130f, 65f, 150f, 210f, 140f, 110f, 180f, 150f, 160f, 140f, 220f, 130f
		};

		/// <summary>
		/// Looked up once. OnEnable relies on Unity calling Awake first, because it subscribes
		/// through m_objectManager straight away.
		/// </summary>
		void Awake() {
			m_objectManager = GameObject.FindObjectOfType<ObjectManager>();
			m_controlManager = GameObject.FindObjectOfType<ControlManager>();
		}

		void OnEnable() {
			m_objectManager.TargetChanged += RefreshPanels;
			// Refreshes at once so the panel reflects the current scene instead of waiting for the
			// next target change.
			RefreshPanels();
		}

		void OnDisable() {
			m_objectManager.TargetChanged -= RefreshPanels;
		}

		void Update() {
			RefreshMonitorValues();
			RefreshBodyImages();
		}

		private void RefreshPanels() {
			// Re-reads the monitor list on every call, so additions and removals appear as soon as
			// the panel refreshes.
			monitors = m_objectManager.sceneObjects.GetComponentsInChildren<XdeControlRobotMonitor>();
			int count = monitors.Length;
			// Clamping example: with 3 monitors and monitorId 5, preparation gives 3 (the none
			// slot) and other modes give 2. With no monitors outside preparation the index becomes
			// -1, so neither the none panel nor the valid panel is shown.
			if (ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.PREPARATION) {
				monitorId = Mathf.Min(monitorId, count);
			}
			else {
				monitorId = Mathf.Min(monitorId, count - 1);
			}
			// Shown 1-based, so the none slot in preparation displays as count + 1, e.g. 4 beside
			// a count of 3.
			m_monitorIdTxt.text = (monitorId + 1).ToString();
			m_monitorCountTxt.text = count.ToString();
			if (monitorId >= 0 && monitorId < monitors.Length) {
				currentMonitor = monitors[monitorId];
			}
			else {
				currentMonitor = null;
			}
			// Unity's bool conversion treats a destroyed monitor as missing, so the displayer is
			// null too.
			currentDisplayer = currentMonitor ? currentMonitor.GetComponent<XdeControlRobotMonitorDisplay>() : null;
			m_nonePanel.SetActive(monitorId == monitors.Length);
			m_validPanel.SetActive(monitorId >= 0 && monitorId < monitors.Length);
			m_validPrepaPanel.SetActive(ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.PREPARATION);
			if (currentMonitor) {
				// Each binding that is unset shows NA instead of a name.
				m_rootName.text = currentMonitor.model.rootBody ? currentMonitor.model.rootBody.name : "NA";
				m_effectorName.text = currentMonitor.body ? currentMonitor.body.name : "NA";
				m_frameName.text = currentMonitor.toolFrame ? currentMonitor.toolFrame.name : "NA";
				m_sensorName.text = currentMonitor.sensorFrame ? currentMonitor.sensorFrame.name : "NA";
				m_effortMax.text = currentMonitor.maxEffort.ToString(m_cultureInfo);
				// maxSpeed is shown multiplied by 1000, and OnSetVelocityMax divides by 1000 on
				// the way back, so 0.25 displays as 250.
				m_speedMax.text = (currentMonitor.maxSpeed * 1000).ToString(m_cultureInfo);
				m_energyMax.text = currentMonitor.maxEnergy.ToString(m_cultureInfo);
			}
			// Skipped when there is no displayer, which leaves the toggles and scale fields
			// holding the previous values.
			if (currentDisplayer) {
				m_manipDisplay.isOn = currentDisplayer.manipDisplay;
				m_massDisplay.isOn = currentDisplayer.massDisplay;
				m_effortDisplay.isOn = currentDisplayer.effortDisplay;
				m_projectedMassDisplay.isOn = currentDisplayer.projectedMassDisplay;
				m_kineticEnergyDisplay.isOn = currentDisplayer.kineticEnergyDisplay;
				m_toolVelocityDisplay.isOn = currentDisplayer.toolFrameVelocityDisplay;
				m_manipScale.text = currentDisplayer.manipScale.ToString(m_cultureInfo);
				m_massScale.text = currentDisplayer.massScale.ToString(m_cultureInfo);
				m_effortScale.text = currentDisplayer.effortScale.ToString(m_cultureInfo);
				m_projectedMassScale.text = currentDisplayer.projectedMassScale.ToString(m_cultureInfo);
				m_kineticEnergyScale.text = currentDisplayer.kineticEnergyScale.ToString(m_cultureInfo);
				m_toolVelocityScale.text = currentDisplayer.toolFrameVelocityScale.ToString(m_cultureInfo);
			}
			RefreshMonitorName();
		}

		private void RefreshMonitorName() {
			m_monitorName.text = currentMonitor != null ? currentMonitor.name : "";
		}

		private void RefreshMonitorValues() {
			if(currentMonitor == null) {
				return;
			}
			// Values are truncated, not rounded, to three decimals: 1.23456 becomes 1.234.
			m_kineticEnergyValue.text = (Mathf.Floor((float)currentMonitor.kineticEnergy * 1000) / 1000).ToString(m_cultureInfo);
			m_effortValue.text = (Mathf.Floor(currentMonitor.effectiveEffort.magnitude * 1000) / 1000).ToString(m_cultureInfo);
			m_effectiveMassValue.text = (Mathf.Floor((float)currentMonitor.effectiveMass * 1000) / 1000).ToString(m_cultureInfo);
			// Tool speed is shown scaled by 1000 and truncated to an integer, matching the
			// max-speed field: a magnitude of 0.12345 shows 123.
			m_toolVelocityValue.text = Mathf.Floor(currentMonitor.toolFrameVelocity.linearVelocity.magnitude * 1000).ToString(m_cultureInfo);
			// These colours come from the monitor's own danger flags, while the body images below
			// compare against the fixed per-part thresholds.
			m_kineticEnergyValue.color = currentMonitor.isEnergyDangerous ? m_dangerColor : m_safetyColor;
			m_effortValue.color = currentMonitor.isEffortDangerous ? m_dangerColor : m_safetyColor;
			m_toolVelocityValue.color = currentMonitor.isSpeedDangerous ? m_dangerColor : m_safetyColor;
		}

		private void RefreshBodyImages() {
			if(currentMonitor == null) {
				return;
			}
			// Example: kinetic energy 0.5 turns the skull (0.23) and face (0.11) images red while
			// the back (2.5) stays white. Force images follow the same rule against the effort
			// magnitude. Reaching a threshold exactly counts as danger.
			for (int i = 0; i < (int)BodyParts.MAX; i++) {
				if(currentMonitor.kineticEnergy >= m_energyThresholds[i]) {
					m_energyImages[i].color = m_dangerColor;
				}
				else {
					m_energyImages[i].color = m_safetyColor;
				}
				if (currentMonitor.effectiveEffort.magnitude >= m_forceThresholds[i]) {
					m_forceImages[i].color = m_dangerColor;
				}
				else {
					m_forceImages[i].color = m_safetyColor;
				}
			}
		}

		public void OnNextMonitor() {
			// Preparation may advance up to the none slot at index Length, while simulation and
			// reporting stop at the last monitor. In any other mode the button does nothing.
			bool valid1 = ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.PREPARATION && (monitorId < monitors.Length);
			bool valid2 = ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.SIMULATION && (monitorId < monitors.Length - 1);
			bool valid3 = ApplicationManager.CurrentMode == ApplicationManager.ApplicationMode.REPORTING && (monitorId < monitors.Length - 1);
			if (valid1 || valid2 || valid3) {
				monitorId++;
				RefreshPanels();
			}
		}

		public void OnPreviousMonitor() {
			// Cannot go below 0, so the first monitor is the lowest index reachable this way.
			if (monitorId > 0) {
				monitorId--;
				RefreshPanels();
			}
		}

		public void OnSetRoot() {
			if (!currentMonitor) {
				return;
			}
			// Binds the object manager's current target as the monitor's root, then rebuilds the
			// panel so the name fields show the new binding. The other Set handlers follow the
			// same pattern.
			m_controlManager.SetRobotMonitorRoot(currentMonitor, m_objectManager.CurrentTarget);
			RefreshPanels();
		}

		public void OnSetEffector() {
			if (!currentMonitor) {
				return;
			}
			m_controlManager.SetRobotMonitorEffector(currentMonitor, m_objectManager.CurrentTarget);
			RefreshPanels();
		}

		public void OnSetFrame() {
			if (!currentMonitor) {
				return;
			}
			m_controlManager.SetRobotMonitorFrame(currentMonitor, m_objectManager.CurrentTarget);
			RefreshPanels();
		}

		public void OnSetSensor() {
			if (!currentMonitor) {
				return;
			}
			m_controlManager.SetRobotMonitorSensor(currentMonitor, m_objectManager.CurrentTarget);
			RefreshPanels();
		}

		public void OnTiltRoot() {
			if (!currentMonitor) {
				return;
			}
			// The null-conditional chain passes null to TiltTarget when the model or root body is
			// missing.
			m_objectManager.TiltTarget(currentMonitor.model?.rootBody?.transform);

		}

		public void OnTiltEffector() {
			if (!currentMonitor) {
				return;
			}
			m_objectManager.TiltTarget(currentMonitor.body?.transform);
		}

		public void OnTiltFrame() {
			if (!currentMonitor) {
				return;
			}
			m_objectManager.TiltTarget(currentMonitor.toolFrame);
		}

		public void OnTiltSensor() {
			if (!currentMonitor) {
				return;
			}
			m_objectManager.TiltTarget(currentMonitor.sensorFrame);
		}

		public void OnAddMonitor() {
			// Passes the scene objects root, the same transform RefreshPanels searches for
			// monitors.
			m_controlManager.AddRobotMonitor(m_objectManager.sceneObjects.transform);
			RefreshPanels();
		}

		public void OnRemoveMonitor() {
			if (!currentMonitor) {
				return;
			}
			// The following refresh re-reads the list and re-clamps monitorId. For example, if the
			// removal shows up at once, removing the last of 3 monitors at index 2 in simulation
			// moves the selection to index 1.
			m_controlManager.RemoveRobotMonitor(currentMonitor);
			RefreshPanels();
		}

		public void OnDisplayManip() {
			if (!currentDisplayer) {
				return;
			}
			// Each toggle handler copies its toggle into the displayer field and pushes the whole
			// displayer through UpdateDisplayerParams.
			currentDisplayer.manipDisplay = m_manipDisplay.isOn;
			m_controlManager.UpdateDisplayerParams(currentDisplayer);
		}

		public void OnDisplayMass() {
			if (!currentDisplayer) {
				return;
			}
			currentDisplayer.massDisplay = m_massDisplay.isOn;
			m_controlManager.UpdateDisplayerParams(currentDisplayer);
		}

		public void OnDisplayEffort() {
			if (!currentDisplayer) {
				return;
			}
			currentDisplayer.effortDisplay = m_effortDisplay.isOn;
			m_controlManager.UpdateDisplayerParams(currentDisplayer);
		}

		public void OnDisplayProjectedMass() {
			if (!currentDisplayer) {
				return;
			}
			currentDisplayer.projectedMassDisplay = m_projectedMassDisplay.isOn;
			m_controlManager.UpdateDisplayerParams(currentDisplayer);
		}

		public void OnDisplayKineticEnergy() {
			if (!currentDisplayer) {
				return;
			}
			currentDisplayer.kineticEnergyDisplay = m_kineticEnergyDisplay.isOn;
			m_controlManager.UpdateDisplayerParams(currentDisplayer);
		}

		public void OnDisplayToolVelocity() {
			if (!currentDisplayer) {
				return;
			}
			currentDisplayer.toolFrameVelocityDisplay = m_toolVelocityDisplay.isOn;
			m_controlManager.UpdateDisplayerParams(currentDisplayer);
		}

		public void OnSetDisplayManipScale() {
			if (!currentDisplayer) {
				return;
			}
			// float.TryParse writes 0 into the field when the text does not parse, so invalid
			// input sets the scale to 0, and that value is pushed on.
			float.TryParse(m_manipScale.text, m_numberStyle, m_cultureInfo, out currentDisplayer.manipScale);
			m_controlManager.UpdateDisplayerParams(currentDisplayer);
		}

		public void OnSetDisplayMassScale() {
			if (!currentDisplayer) {
				return;
			}
			float.TryParse(m_massScale.text, m_numberStyle, m_cultureInfo, out currentDisplayer.massScale);
			m_controlManager.UpdateDisplayerParams(currentDisplayer);
		}

		public void OnSetDisplayEffortScale() {
			if (!currentDisplayer) {
				return;
			}
			float.TryParse(m_effortScale.text, m_numberStyle, m_cultureInfo, out currentDisplayer.effortScale);
			m_controlManager.UpdateDisplayerParams(currentDisplayer);
		}

		public void OnSetEffortMax() {
			if (!currentMonitor) {
				return;
			}
			// As with the scales, unparsable text sets maxEffort to 0 before UpdateMonitorParams
			// runs.
			float.TryParse(m_effortMax.text, m_numberStyle, m_cultureInfo, out currentMonitor.maxEffort);
			m_controlManager.UpdateMonitorParams(currentMonitor);
		}

		public void OnSetDisplayProjectedMassScale() {
			if (!currentDisplayer) {
				return;
			}
			float.TryParse(m_projectedMassScale.text, m_numberStyle, m_cultureInfo, out currentDisplayer.projectedMassScale);
			m_controlManager.UpdateDisplayerParams(currentDisplayer);
		}

		public void OnSetDisplayKineticEnergyScale() {
			if (!currentDisplayer) {
				return;
			}
			float.TryParse(m_kineticEnergyScale.text, m_numberStyle, m_cultureInfo, out currentDisplayer.kineticEnergyScale);
			m_controlManager.UpdateDisplayerParams(currentDisplayer);
		}

		public void OnSetEnergyMax() {
			if (!currentMonitor) {
				return;
			}
			float.TryParse(m_energyMax.text, m_numberStyle, m_cultureInfo, out currentMonitor.maxEnergy);
			m_controlManager.UpdateMonitorParams(currentMonitor);
		}

		public void OnSetDisplayToolVelocityScale() {
			if (!currentDisplayer) {
				return;
			}
			float.TryParse(m_toolVelocityScale.text, m_numberStyle, m_cultureInfo, out currentDisplayer.toolFrameVelocityScale);
			m_controlManager.UpdateDisplayerParams(currentDisplayer);
		}

		public void OnSetVelocityMax() {
			if (!currentMonitor) {
				return;
			}
			float speed = 0;
			// Unlike the other setters, this one parses into a local, so invalid text keeps the
			// previous maxSpeed; the parameters are sent either way.
			if (float.TryParse(m_speedMax.text, m_numberStyle, m_cultureInfo, out speed)) {
				currentMonitor.maxSpeed = speed / 1000;
			}
			m_controlManager.UpdateMonitorParams(currentMonitor);
		}

		public void OnSetMonitorName() {
			if (!currentMonitor) {
				return;
			}
			// Only the GameObject name changes; no parameters are sent and the panel is not
			// refreshed.
			currentMonitor.name = m_monitorName.text;
		}
	}
}
