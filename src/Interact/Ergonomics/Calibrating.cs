/*
 * Implements the active step of the calibration state machine. Entering it shows the T-pose panel,
 * the controller labels and the calibration models, and starts recording which tracker inputs
 * report a nonzero value. Calibrate then throws MissingTrackerException if any tracker reads zero.
 * Otherwise it derives height and mass from eye height, rescales the avatar, calibrates and
 * attaches user 0, and returns a NotCalibrating state. OnExit removes the bindings and spawned
 * objects, restores the default avatar and fires the finish callback. The tracker map is built in
 * OnEnter and cleared in OnExit, so Calibrate needs OnEnter to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Interact.Immersion.Avatar;
using UnityEngine;
using UnityEngine.InputSystem;
using XdeNetwork;

namespace Interact.Ergonomics
{
    public class Calibrating : ACalibrationState
    {
        private GameObject m_avatarMesh;
        private GameObject m_leftControllerLabel;
        private GameObject m_rightControllerLabel;
        private TPoseInstructionsPanel m_tPosePanel;
        /// <summary>
        /// Latest state per tracker action, true when its float value is not approximately zero; it
        /// exists only between OnEnter and OnExit.
        /// </summary>
        private Dictionary<InputAction, bool> m_trackerStateMap;

        public Calibrating(CalibrationStateProps p_props) : base(p_props)
        {
        }

        public override async Task<ICalibrationState> Calibrate()
        {
            // ToList evaluates the lazy query once, so the exception holds a fixed list rather
            // than a live view of the map.
            var missingInputActions = CheckMissingTrackers().ToList();
            if (missingInputActions.Any())
            {
                m_tPosePanel.ShowCalibrationFailed();
                // The count passed is the total number of bound trackers, not the number missing.
                // The manager's state is left unchanged, so the caller receives the exception and
                // OnExit does not run.
                throw new MissingTrackerException(missingInputActions,
                    m_trackerStateMap.Count);
            }

            m_tPosePanel.HideCalibrationFailed();

            // Eye height is measured from the body root. Example: eye at 1.80 and body at 0.10
            // gives 1.70, so height is 1.83 and mass is 22 × 1.83² ≈ 73.7, which is equivalent to
            // a body-mass index of 22.
            float l_eyeHeight = m_props.m_eye.position.y - m_props.m_body.transform.position.y;
            float l_height = l_eyeHeight + 0.13f;
            float l_mass = 22f * l_height * l_height;
            m_props.m_humanManager.users[0].height = l_height;
            m_props.m_humanManager.users[0].mass = l_mass;
            // Pushes the new height and mass for user index 0 before the avatar is rescaled and
            // the user is calibrated.
            await m_props.m_humanManager.UpdateUserAsync(0);

            // The avatar is scaled by eye height over a reference eye height: 1.62 for the woman
            // skin and 1.72 otherwise. For example, eye height 1.70 on the second branch gives a
            // scale of about 0.988.
            if (m_props.m_humanManager.gameObject.GetComponentInChildren<RPMHumanSkinning>().isWoman)
            {
                m_props.m_avatar.transform.localScale = Vector3.one * (l_eyeHeight / 1.62f);
            }
            else
            {
                m_props.m_avatar.transform.localScale = Vector3.one * (l_eyeHeight / 1.72f);
            }

            // Models are hidden before user 0 is calibrated and attached. Returning NotCalibrating
            // makes the manager call this state's OnExit.
            HideModels();
            m_props.m_humanManager.CalibrateUser(0);
            await m_props.m_humanManager.AttachUserAsync(0);

            return new NotCalibrating(m_props);
        }

        /// <summary>
        /// Called by CalibrationManager once this state becomes current.
        /// </summary>
        public override void OnEnter()
        {
            BindTrackingStateAction();
            m_props.m_manikinManager.HidePlayer();
            DisplayTPoseInstructions();
            DisplayLeftAndRightSpritesOnControllers();
            DisplayModels();
        }

        public override void OnExit()
        {
            UnbindTrackingStateAction();
            CloseTPoseInstructions();
            // Broadcasts ShowOnlyRPC with false to every peer through the human manager's
            // XdeIdentity, then leaves only the default avatar active.
            m_props.m_humanManager.GetComponent<XdeIdentity>().CallRPC("ShowOnlyRPC", XdeRPCMode.All, false);
            m_props.m_manikinManager.ShowOnly(m_props.m_manikinManager.DefaultAvatar);
            // Runs on every exit, including the reset path in CalibrationManager, so the finish
            // callback also fires on a reset.
            m_props.m_onCalibrationFinished?.Invoke();
        }

        private void DisplayTPoseInstructions()
        {
            // Loads and instantiates the prefab from Resources on each entry;
            // CloseTPoseInstructions destroys it.
            m_tPosePanel = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/TPoseInstructions") as GameObject)
                .GetComponent<TPoseInstructionsPanel>();
            var l_humanTransform =  m_props.m_humanManager.transform;
            // Places the panel 3 units to the human's right and turns its forward axis to point
            // away from the human along that same line.
            m_tPosePanel.transform.position = l_humanTransform.position + 3f * l_humanTransform.right;
            m_tPosePanel.transform.rotation = Quaternion.LookRotation(m_tPosePanel.transform.position -
                                                                      l_humanTransform.position);
        }

        private void DisplayLeftAndRightSpritesOnControllers()
        {
            m_rightControllerLabel = CreateControllerLabelFromAsset("rightControllerLabel",
                "Prefabs/sprite_R_controller", m_props.m_handRight.gameObject);
            m_leftControllerLabel = CreateControllerLabelFromAsset("leftControllerLabel", "Prefabs/sprite_L_controller",
                m_props.m_handLeft.gameObject);
        }

        /// <summary>
        /// Creates an empty child of the hand holding a sprite, then sets a fixed scale, a 90° tilt
        /// about X and a small offset, all in the hand's local space.
        /// </summary>
        private GameObject CreateControllerLabelFromAsset(string p_goName, string p_spritePath, GameObject p_parentGo)
        {
            var l_label = new GameObject(p_goName);
            l_label.transform.SetParent(p_parentGo.transform, false);
            var l_spriteRenderer = l_label.AddComponent<SpriteRenderer>();
            l_spriteRenderer.sprite = Resources.Load<Sprite>(p_spritePath);
            l_label.transform.localScale = new Vector3(0.0217155f, 0.0217155f, 0.0217155f);
            l_label.transform.localRotation = Quaternion.Euler(90, 0,0);
            l_label.transform.localPosition = new Vector3(-0.0005f, -0.028f, 0.083f);
            return l_label;
        }

        private void DisplayModels()
        {
            foreach (var l_model in m_props.m_models)
            {
                l_model.enabled = true;
            } 
        }

        private void CloseTPoseInstructions()
        {
            UnityEngine.Object.Destroy(m_tPosePanel.gameObject);
            UnityEngine.Object.Destroy(m_leftControllerLabel);
            UnityEngine.Object.Destroy(m_rightControllerLabel);
        }

        private void HideModels()
        {
            foreach (var l_model in m_props.m_models)
            {
                l_model.enabled = false;
            }
        }

        private void BindTrackingStateAction()
        {
            // Each tracker's current value is read right away, so a tracker already active counts
            // as present even if no event fires before Calibrate.
            m_trackerStateMap = new Dictionary<InputAction, bool>();
            foreach(var l_inputAction in m_props.m_trackingStates)
            {
                var l_uniqueAction = l_inputAction.action;
                // Dictionary.Add throws if two references resolve to the same action.
                m_trackerStateMap.Add(l_uniqueAction, !Mathf.Approximately(l_uniqueAction.ReadValue<float>(), 0));
                // Both performed and canceled update the map, so a tracker that stops reporting
                // goes back to false.
                l_uniqueAction.performed += UpdateTrackingState;
                l_uniqueAction.canceled += UpdateTrackingState;
            }
        }

        private void UnbindTrackingStateAction()
        {
            foreach(var l_inputAction in m_props.m_trackingStates)
            {
                var l_uniqueAction = l_inputAction.action;
                l_uniqueAction.performed -= UpdateTrackingState;
                l_uniqueAction.canceled -= UpdateTrackingState;
            }
            
            // The map is rebuilt from scratch on the next OnEnter.
            m_trackerStateMap = null;
        }

        private void UpdateTrackingState(InputAction.CallbackContext p_context)
        {
            var l_trackerState = !Mathf.Approximately(p_context.ReadValue<float>(), 0);
            // Indexer assignment adds or overwrites the entry for the action that raised the
            // event.
            m_trackerStateMap[p_context.action] = l_trackerState;
        }

        private IEnumerable<InputAction> CheckMissingTrackers()
        {
            // Lazy query, evaluated against the map's contents at the moment it is enumerated.
            return (from p_keyValue in m_trackerStateMap where !p_keyValue.Value select p_keyValue.Key);
        }
    }

    /// <summary>
    /// Carries the tracker actions that read zero and the total number bound, and logs its message
    /// to the Unity console when constructed.
    /// </summary>
    public class MissingTrackerException : Exception
    {
        private readonly IEnumerable<InputAction> m_missingTrackers;
        private readonly int m_nbrTrackersExpected;

        public MissingTrackerException(IEnumerable<InputAction> p_missingTrackers, int p_nbrTrackersExpected)
        {
            m_missingTrackers = p_missingTrackers;
            m_nbrTrackersExpected = p_nbrTrackersExpected;
            Debug.LogError(GetErrorMessage());
        }

        public string GetErrorMessage()
        {
            // Each name loses "TrackingState" and gets a space before every capital letter, so an
            // action named LeftHandTrackingState becomes " Left Hand,". Every entry, the last one
            // included, ends with a comma.
            var l_message = " MISSING TRACKERS : " + m_nbrTrackersExpected +
                            " trackers are required\nTrackers not detected :";
            foreach (var l_tracker in m_missingTrackers)
            {
                var l_trackerName = l_tracker.name;
                l_trackerName = System.Text.RegularExpressions.Regex.Replace(l_trackerName, "TrackingState", "");
                l_trackerName = System.Text.RegularExpressions.Regex.Replace(l_trackerName, "([A-Z])", " $1");
                l_message += l_trackerName + ",";
            }

            return l_message;
        }
    }
}
