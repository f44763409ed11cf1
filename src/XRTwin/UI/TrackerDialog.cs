/*
 * Shows and edits the tracker on the object manager's current target. It keeps no copy of tracker
 * data except the manip index m_manipId: every redraw reads the current target, secondary target
 * and selection mode from ObjectManager, and tracker values from TrackerManager's static getters.
 * Handlers parse the text fields with one shared style and culture and pass the values to
 * TrackerManager setters for CurrentTarget. Picking a manip body takes two steps: switch
 * ObjectManager to SECONDARY selection, then confirm, which writes SecondaryTarget as the body and
 * switches back to MAIN. OnEnable subscribes through the managers that Awake found, so it depends
 * on Awake having run first, as Unity does.
 */
using GARTATRO.RuntimeEditor;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Studio;
using xde.unity.math;
using xde_types;


namespace XRTwin.UI
{
    /// <summary>
    /// Dialog that attaches a tracking device to the selected target and edits its manips: linked
    /// body plus position and rotation offset, one manip shown at a time by m_manipId.
    /// </summary>
    public class TrackerDialog : DialogContent
    {
        /// <summary>
        /// Maps the int argument of the UI switch events onto named modes; MAIN takes the implicit
        /// value 0.
        /// </summary>
        private enum TrackerSelectionMode
        {
            MAIN,
            /// <summary>
            /// Value 6 matches the int passed from the UI event; only 0 and 6 trigger any action
            /// below.
            /// </summary>
            TRACKER_BODY = 6
        }

        /// <summary>
        /// Found once in Awake by searching the scene; every handler and refresh goes through these
        /// two managers.
        /// </summary>
        private ObjectManager m_objectManager;
        private TrackerManager m_trackerManager;

        /// <summary>
        /// Used by every TryParse in the event handlers, so all fields accept the same number
        /// format.
        /// </summary>
        private NumberStyles m_numberStyle;
        private CultureInfo m_cultureInfo;
#pragma warning disable 0649

        /// <summary>
        /// Several panels come in pairs (None/Valid, TitleValid/TitleNew, Idle/Choose) that the
        /// refresh methods set as opposites, so one of each pair shows.
        /// </summary>
        [SerializeField] private GameObject m_targetPanel;
        [SerializeField] private GameObject m_trackerPanel;
        [SerializeField] private GameObject m_trackerNonePanel;
        [SerializeField] private GameObject m_trackerValidPanel;
        [SerializeField] private GameObject m_manipTitlePanel;
        [SerializeField] private GameObject m_manipTitleValidPanel;
        [SerializeField] private GameObject m_manipTitleNewPanel;
        [SerializeField] private GameObject m_manipPanel;
        [SerializeField] private GameObject m_manipNonePanel;
        [SerializeField] private GameObject m_manipValidPanel;
        [SerializeField] private GameObject m_manipIdlePanel;
        [SerializeField] private GameObject m_manipChoosePanel;

        [SerializeField] private Text m_targetName;
        [SerializeField] private Text m_targetInfo;

        /// <summary>
        /// Changes typed here reach TrackerManager only through the OnSet handlers; any refresh
        /// overwrites text that was not sent.
        /// </summary>
        [SerializeField] private InputField m_trackerPlayerId;
        [SerializeField] private Dropdown m_trackerType;
        [SerializeField] private InputField m_trackerSensorId;

        /// <summary>
        /// The id is shown one-based and the count raw: with 2 manips and id 2 the texts read 3 and
        /// 2, which marks the new-manip slot.
        /// </summary>
        [SerializeField] private Text m_manipIdTxt;
        [SerializeField] private Text m_manipCountTxt;

        [SerializeField] private Text m_bodyName;
        /// <summary>
        /// Position X, Y, Z and rotation in Euler degrees; RefreshManipPanel writes all six and
        /// OnSetTrackerManipOffset reads them back together.
        /// </summary>
        [SerializeField] private InputField m_offsetX;
        [SerializeField] private InputField m_offsetY;
        [SerializeField] private InputField m_offsetZ;
        [SerializeField] private InputField m_offsetRx;
        [SerializeField] private InputField m_offsetRy;
        [SerializeField] private InputField m_offsetRz;

        // member variables
        private int m_manipId;

        #region -- Mono Behaviour Methods --
        /// <summary>
        /// Unity runs Awake before OnEnable, so both managers are set before the first event
        /// subscription.
        /// </summary>
        private void Awake()
        {
            m_objectManager = GameObject.FindObjectOfType<ObjectManager>();
            m_trackerManager = GameObject.FindObjectOfType<TrackerManager>();

            // Invariant culture with leading/trailing signs and thousands separators, so "1,000.5"
            // parses and a comma is never taken as the decimal point.
            m_numberStyle = NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowThousands;
            m_cultureInfo = CultureInfo.InvariantCulture;

            // Id 0 is the first manip, or the new slot when the tracker has none. It is not reset
            // when the target changes; RefreshManipPanel only clamps it.
            m_manipId = 0;
        }

        private void OnEnable()
        {
            // Subscribed in OnEnable and removed in OnDisable so a hidden dialog does not react to
            // manager events.
            m_objectManager.TargetChanged += RefreshPanels;
            m_trackerManager.TrackerChanged += RefreshPanels;
            m_objectManager.SelectionModeChanged += RefreshSelectionMode;

            // Events fired while the dialog was hidden were missed, so it redraws once on every
            // enable.
            RefreshPanels();
        }

        private void OnDisable()
        {
            m_objectManager.TargetChanged -= RefreshPanels;
            m_trackerManager.TrackerChanged -= RefreshPanels;
            m_objectManager.SelectionModeChanged -= RefreshSelectionMode;
        }
        #endregion
        #region -- Protected Methods --
        /// <summary>
        /// Only the OK button shows, relabelled Close; the handlers below send each change to
        /// TrackerManager as it is made.
        /// </summary>
        protected override void InitDialog()
        {
            m_parent.OkText = "Close";
            m_parent.IsOkVisible = true;
            m_parent.IsCancelVisible = false;
        }
        #endregion
        #region -- Private Methods --
        // event reactions
        private void RefreshSelectionMode()
        {
            // A mode change gets the same full redraw as target and tracker changes; the mode is
            // read back from ObjectManager there.
            RefreshPanels();
        }

        private void RefreshPanels()
        {
            // Reads all three values fresh from ObjectManager, so a redraw never uses values from
            // an earlier event.
            RefreshPanels(m_objectManager.CurrentTarget, m_objectManager.SecondaryTarget, m_objectManager.SelectMode);
        }

        private void RefreshPanels(Transform p_target, Transform p_secondaryTarget, ObjectManager.SelectionMode p_selectionMode)
        {
            // The three steps are independent of each other; only the manip step reads or clamps
            // m_manipId.
            RefreshTargetPanel(p_target, p_selectionMode);
            RefreshTrackerPanel(p_target, p_selectionMode);
            RefreshManipPanel(p_target, p_secondaryTarget, p_selectionMode);
        }

        private void RefreshTargetPanel(Transform p_target, ObjectManager.SelectionMode p_selectionMode)
        {
            // While choosing a secondary body the target panel stays visible but its texts are not
            // refreshed.
            if (p_selectionMode != ObjectManager.SelectionMode.MAIN)
            {
                m_targetPanel.SetActive(true);
                return;
            }
            m_targetPanel.SetActive(p_target != null);
            m_targetName.text = p_target == null ? "" : p_target.name;
            // A physicalized part cannot carry a tracker; the tracker panel below is hidden for
            // it.
            m_targetInfo.text = p_target != null && KinematicsManager.IsPartPhysicalized(p_target) ? "Target must be NONE to enable tracker functionalities" : "";
        }

        private void RefreshTrackerPanel(Transform p_target, ObjectManager.SelectionMode p_selectionMode)
        {
            // Outside MAIN the tracker settings hide, so they cannot be changed while a body is
            // being picked.
            if (p_selectionMode != ObjectManager.SelectionMode.MAIN)
            {
                m_trackerPanel.SetActive(false);
                return;
            }
            m_trackerPanel.SetActive(p_target != null && !KinematicsManager.IsPartPhysicalized(p_target));
            // These getters run even when p_target is null; in that case m_trackerPanel is already
            // hidden by the line above.
            m_trackerNonePanel.SetActive(!TrackerManager.IsTrackerValid(p_target));
            m_trackerValidPanel.SetActive(TrackerManager.IsTrackerValid(p_target));
            m_trackerPlayerId.text = TrackerManager.GetTrackerPlayerId(p_target).ToString();
            openvr_device tracker_type = TrackerManager.GetTrackerType(p_target);
            // The dropdown index is the enum's integer value, so its options must follow
            // openvr_device order; OnSetTrackerType casts back the same way.
            m_trackerType.value = (int)tracker_type;
            m_trackerSensorId.gameObject.SetActive(tracker_type == openvr_device.tracker_id);
            // The sensor id is stored zero-based and shown one-based; stored 0 displays as "1".
            // OnSetTrackerSensorId subtracts 1 back.
            m_trackerSensorId.text = (TrackerManager.GetTrackerSensorId(p_target) + 1).ToString();
        }

        private void RefreshManipPanel(Transform p_target, Transform p_secondaryTarget, ObjectManager.SelectionMode p_selectionMode)
        {
            // SECONDARY shows the body picker, MAIN shows the current manip, and any other mode
            // hides the manip UI.
            switch (p_selectionMode)
            {
                case ObjectManager.SelectionMode.SECONDARY:
                    m_manipTitlePanel.SetActive(false);
                    m_manipPanel.SetActive(true);
                    m_manipNonePanel.SetActive(false);
                    m_manipValidPanel.SetActive(true);
                    m_manipIdlePanel.SetActive(false);
                    m_manipChoosePanel.SetActive(true);
                    // Only physicalized parts count as bodies; this method just reports a wrong
                    // pick in the text and does not change the selection.
                    if (p_secondaryTarget == null)
                        m_bodyName.text = "NA";
                    else if (!KinematicsManager.IsPartPhysicalized(p_secondaryTarget))
                        m_bodyName.text = "NOT A CORRECT PART";
                    else
                        m_bodyName.text = p_secondaryTarget.name;

                    break;
                case ObjectManager.SelectionMode.MAIN:
                    // The manip title and manip panels show only once the target has a valid
                    // tracker.
                    m_manipTitlePanel.SetActive(TrackerManager.IsTrackerValid(p_target));
                    int manipCount = TrackerManager.GetTrackerManipCount(p_target);
                    // m_manipId may equal manipCount, which stands for the "new manip" slot;
                    // clamping keeps it from pointing past that after a removal. With 2 manips the
                    // ids 0, 1 and 2 are reachable.
                    m_manipId = Mathf.Min(m_manipId, manipCount);
                    m_manipTitleValidPanel.SetActive(m_manipId < manipCount);
                    m_manipTitleNewPanel.SetActive(m_manipId == manipCount);
                    m_manipIdTxt.text = (m_manipId + 1).ToString();
                    m_manipCountTxt.text = manipCount.ToString();

                    m_manipPanel.SetActive(TrackerManager.IsTrackerValid(p_target));
                    m_manipValidPanel.SetActive(TrackerManager.IsTrackerManipValid(p_target, m_manipId));
                    m_manipNonePanel.SetActive(!TrackerManager.IsTrackerManipValid(p_target, m_manipId));
                    m_manipIdlePanel.SetActive(true);
                    m_manipChoosePanel.SetActive(false);
                    Transform body = TrackerManager.GetTrackerManipBody(p_target, m_manipId);
                    m_bodyName.text = body == null ? "NA" : body.name;
                    Displacement offset = TrackerManager.GetTrackerManipOffset(p_target, m_manipId);
                    // Invariant formatting matches the invariant parsing in
                    // OnSetTrackerManipOffset.
                    m_offsetX.text = offset.position.x.ToString(CultureInfo.InvariantCulture.NumberFormat);
                    m_offsetY.text = offset.position.y.ToString(CultureInfo.InvariantCulture.NumberFormat);
                    m_offsetZ.text = offset.position.z.ToString(CultureInfo.InvariantCulture.NumberFormat);
                    // Euler angles read back from a quaternion are normalized, so an entered -90
                    // may display as 270.
                    m_offsetRx.text = offset.rotation.eulerAngles.x.ToString(CultureInfo.InvariantCulture.NumberFormat);
                    m_offsetRy.text = offset.rotation.eulerAngles.y.ToString(CultureInfo.InvariantCulture.NumberFormat);
                    m_offsetRz.text = offset.rotation.eulerAngles.z.ToString(CultureInfo.InvariantCulture.NumberFormat);
                    break;
                default:
                    m_manipTitlePanel.SetActive(false);
                    m_manipPanel.SetActive(false);
                    break;
            }
        }
        #endregion
        #region -- Event Methods --

        public void OnSwitchSelectionModeAndConfirm(int p_mode)
        {
            // Any mode value other than TRACKER_BODY and MAIN passes both checks and does nothing.
            if ((TrackerSelectionMode)p_mode == TrackerSelectionMode.TRACKER_BODY)
            {
                m_objectManager.SwitchSelectionMode(ObjectManager.SelectionMode.SECONDARY);
                // Entering body selection preselects the body the current manip already uses.
                m_objectManager.SelectTarget(TrackerManager.GetTrackerManipBody(m_objectManager.CurrentTarget, m_manipId));
            }
            if ((TrackerSelectionMode)p_mode == TrackerSelectionMode.MAIN)
            {
                // Confirming stores the chosen secondary target as the manip's body before
                // returning to main selection.
                m_trackerManager.SetTargetTrackerManipBody(m_objectManager.CurrentTarget, m_objectManager.SecondaryTarget, m_manipId);
                m_objectManager.SwitchSelectionMode(ObjectManager.SelectionMode.MAIN);
            }
        }

        public void OnSwitchSelectionModeAndCancel(int p_mode)
        {
            // Cancel returns to MAIN without writing SecondaryTarget, so the manip keeps its
            // previous body; p_mode is not read.
            m_objectManager.SwitchSelectionMode(ObjectManager.SelectionMode.MAIN);
        }

        // on tracker clicked
        public void OnCreateTracker()
        {
            // The new tracker object is created under sceneObjects and becomes the current target;
            // the refresh then draws the panels for it.
            m_objectManager.SelectTarget(m_trackerManager.CreateTracker(m_objectManager.sceneObjects.transform));
            RefreshPanels();
        }

        public void OnAddTracker()
        {
            // Neither this nor OnRemoveTracker refreshes directly; the panels update only through
            // the TargetChanged or TrackerChanged handlers.
            m_trackerManager.AddTrackerToTarget(m_objectManager.CurrentTarget);
        }

        public void OnRemoveTracker()
        {
            m_trackerManager.RemoveTrackerFromTarget(m_objectManager.CurrentTarget);
        }

        public void OnSetTrackerPlayerId()
        {
            // Text that does not parse is dropped silently and stays in the field until the next
            // refresh replaces it.
            if (int.TryParse(m_trackerPlayerId.text, m_numberStyle, m_cultureInfo, out int id))
            {
                m_trackerManager.SetTargetTrackerPlayerId(m_objectManager.CurrentTarget, id);
            }
        }

        public void OnSetTrackerType()
        {
            // The refresh shows or hides the sensor id field to match the new type.
            m_trackerManager.SetTargetTrackerType(m_objectManager.CurrentTarget, (openvr_device)m_trackerType.value);
            RefreshPanels();
        }

        public void OnSetTrackerSensorId()
        {
            // Entering 3 stores 2, and entering 0 stores -1.
            if (int.TryParse(m_trackerSensorId.text, m_numberStyle, m_cultureInfo, out int value))
            {
                m_trackerManager.SetTargetTrackerSensorId(m_objectManager.CurrentTarget, value - 1);
            }
        }

        public void OnSetTrackerManipOffset()
        {
            // The offset is only written when all six fields parse; one bad field discards the
            // whole edit.
            if (float.TryParse(m_offsetX.text, m_numberStyle, m_cultureInfo, out float x) && float.TryParse(m_offsetY.text, m_numberStyle, m_cultureInfo, out float y) && float.TryParse(m_offsetZ.text, m_numberStyle, m_cultureInfo, out float z)
                && float.TryParse(m_offsetRx.text, m_numberStyle, m_cultureInfo, out float rx) && float.TryParse(m_offsetRy.text, m_numberStyle, m_cultureInfo, out float ry) && float.TryParse(m_offsetRz.text, m_numberStyle, m_cultureInfo, out float rz))
            {
                Displacement offset = Displacement.identity;
                offset.position = new Vector3(x, y, z);
                // Rotation is entered as Euler angles in degrees and applied in Unity's Z, X, Y
                // order.
                offset.rotation = Quaternion.Euler(rx, ry, rz);
                // No refresh follows, so the fields keep the typed text, such as -90 rather than
                // 270, until something else triggers a redraw.
                m_trackerManager.SetTargetTrackerManipOffset(m_objectManager.CurrentTarget, m_manipId, offset);
            }
        }

        public void OnComputeTrackerManipOffset()
        {
            // TrackerManager computes the offset; the refresh then writes the result into the six
            // offset fields.
            m_trackerManager.ComputeTargetTrackerManipOffset(m_objectManager.CurrentTarget, m_manipId);
            RefreshPanels();
        }

        public void OnTiltManipBody()
        {
            // Highlights the current manip's body in the secondary-target colour; a manip with no
            // body, or a destroyed one, does nothing.
            Transform body = TrackerManager.GetTrackerManipBody(m_objectManager.CurrentTarget, m_manipId);
            if (body)
            {
                m_objectManager.TiltTarget(body.transform, m_objectManager.SecondaryTargetColor);
            }
        }

        public void OnScrollManipIdUp()
        {
            // Allows stepping up to manipCount itself, the empty slot used for adding a new manip.
            if (m_manipId + 1 <= TrackerManager.GetTrackerManipCount(m_objectManager.CurrentTarget))
            {
                m_manipId++;
                m_manipIdTxt.text = (m_manipId + 1).ToString();
                RefreshPanels();
            }
        }

        public void OnScrollManipIdDown()
        {
            // Stops at 0; the upper limit is handled by the check in OnScrollManipIdUp and the
            // clamp in RefreshManipPanel.
            if (m_manipId > 0)
            {
                m_manipId--;
                m_manipIdTxt.text = (m_manipId + 1).ToString();
                RefreshPanels();
            }
        }

        public void OnAddManip()
        {
            // Adding a manip means assigning a null body at the current id, normally the "new"
            // slot.
            m_trackerManager.SetTargetTrackerManipBody(m_objectManager.CurrentTarget, null, m_manipId);
            RefreshPanels();
        }

        public void OnRemoveManip()
        {
            // m_manipId is left as it was and the refresh clamps it: with 2 manips, removing id 1
            // leaves id 1 equal to the new count, so the new slot shows.
            m_trackerManager.RemoveTargetTrackerManip(m_objectManager.CurrentTarget, m_manipId);
            RefreshPanels();
        }
        #endregion
    }
}
