/*
 * Inspector panel for a selected target point. On activation it reads the first handler of the
 * current selection and shows one of two groups: trajectory, with linear and angular speed, or
 * discrete action, with snap and weld settings. It then binds distance and main axis. Choosing a
 * main axis reruns InitProperties, which maps the two plane angles and their symmetry flags onto
 * the x, y and z editors and hides the axis outside the plane. A list of buttons names every
 * scenario action tied to the first target and focuses it on click; the list is rebuilt on
 * activation and whenever the scenario controller reports an added action.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GARTATRO.RuntimeEditor;
using System.Collections;
using Battlehub.RTEditor;
using Battlehub.Utils;
using Battlehub.RTCommon;
using UnityEngine.Events;
using XRTwin.Data;
using XRTwin.UI.Inspector;

namespace XRTwin
{
    /// <summary>
    ///  It is the class that manages the visibility of target component.
    /// </summary> 
    public class TargetComponent : InspectorEditor

    {
        [SerializeField] private XRApplication m_application;
        [SerializeField] private GameObject m_targetOf;
        [SerializeField] private Transform m_holder;
        [SerializeField] GameObject m_trajectoryHolder;

        // Action
        [SerializeField] GARTATRO.RuntimeEditor.FloatEditor m_linearSpeed;
        [SerializeField] GARTATRO.RuntimeEditor.FloatEditor m_angularSpeed;
        [SerializeField] GARTATRO.RuntimeEditor.FloatEditor m_distance;
        [SerializeField] Battlehub.RTEditor.EnumEditor m_orientation;
        [SerializeField] GameObject m_xAnglegb;
        [SerializeField] GARTATRO.RuntimeEditor.FloatEditor m_xAngle;
        [SerializeField] GARTATRO.RuntimeEditor.BoolEditor m_xSymmetry;
        [SerializeField] GameObject m_yAnglegb;
        [SerializeField] GARTATRO.RuntimeEditor.FloatEditor m_yAngle;
        [SerializeField] GARTATRO.RuntimeEditor.BoolEditor m_ySymmetry;
        [SerializeField] GameObject m_zAnglegb;
        [SerializeField] GARTATRO.RuntimeEditor.FloatEditor m_zAngle;
        [SerializeField] GARTATRO.RuntimeEditor.BoolEditor m_zSymmetry;

        // Discrete Action
        [SerializeField] GameObject m_actionHolder;
        [SerializeField] GARTATRO.RuntimeEditor.BoolEditor m_snapToTarget;
        [SerializeField] GARTATRO.RuntimeEditor.ObjectEditor m_weldTo;

        [SerializeField] GARTATRO.RuntimeEditor.ComponentBehaviour m_componentBehaviour;

        SceneObjectController m_scene;
        SceneEntity[] m_targets;
        /// <summary>
        /// Handler of the first selected target; every editor below is bound to this one object
        /// only.
        /// </summary>
        TargetPointHandler m_targetPointHandlers;
        /// <summary>
        /// Set only in OnActivation when entities are given; Start and OnDestroy subscribe through
        /// it, so an activation with entities must come first.
        /// </summary>
        XRTwin.Physics.UI.ScenarioController m_scenarioController;

        protected override void OnActivation(IEnumerable<SceneEntity> p_entities, int p_index = 0)
        {
            m_targets = p_entities.ToArray();
            if (m_targets.Length > 0)
            {
                m_scenarioController = IOC.Resolve<Physics.UI.ScenarioController>();

                // Handlers come from the application's selection, not from p_entities, and Cast
                // throws if any selected entity is not a TargetEntity.
                TargetPointHandler[] l_targetPointHandlers = m_application.DataModel.Selection.Entities.Cast<TargetEntity>().ToArray().Select(p_targetPointHandlers => p_targetPointHandlers.TargetPointHandler).ToArray();
                // Only the first handler is kept; FirstOrDefault gives null for an empty
                // selection, which skips all binding below.
                m_targetPointHandlers = l_targetPointHandlers.FirstOrDefault();

                if (m_targetPointHandlers != null)
                {
                    // IsRobotAction chooses between the two groups; distance and main axis are
                    // bound in both cases.
                    if (m_targetPointHandlers.IsRobotAction) // Target
                    {
                        // Action
                        m_trajectoryHolder.SetActive(true);
                        m_linearSpeed.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, float>(p_x => p_x.LinearSpeed), setLimitsFromTargetObject: true);
                        m_angularSpeed.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, float>(p_x => p_x.AngularSpeed), setLimitsFromTargetObject: true);

                        // Discrete Action
                        m_actionHolder.SetActive(false);
                    }
                    else // Discrete Action
                    {
                        // Action
                        m_trajectoryHolder.SetActive(false);

                        // Discrete Action
                        m_actionHolder.SetActive(true);

                        m_snapToTarget.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, bool>(p_x => p_x.SnapToTarget), name: string.Empty, setLimitsFromTargetObject: true);
                        m_weldTo.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, Transform>(p_x => p_x.WeldTo), name: string.Empty, setLimitsFromTargetObject: true);
                    }

                    // Action
                    m_distance.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, float>(x => x.Distance), setLimitsFromTargetObject: true);
                    // The selectionChanged callback makes every change of main axis rebind the
                    // angle editors, and the change is recorded for undo.
                    m_orientation.Init(m_targetPointHandlers, m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, TargetPointHandler.Orientation>(x => x.MainAxis), name: string.Empty, selectionChanged: InitProperties, wrapUndo: true);
                    // Called once directly so the angle editors match the axis already stored on
                    // the handler.
                    InitProperties();
                }
            }
            // This runs even when no entities are given, and InitTargetofButtons then only
            // clears the list.
            m_componentBehaviour.SetMode(true);
            InitTargetofButtons();
        }

        private void Start()
        {
            // Every added action rebuilds the button list so it stays in step with the scenario.
            m_scenarioController.ActionAdded += UpdateUi;
            m_scene = IOC.Resolve<SceneObjectController>();
        }
        private void OnDestroy()
        {
            m_scenarioController.ActionAdded -= UpdateUi;
        }

        private void UpdateUi()
        {
            InitTargetofButtons();
        }

        private void InitTargetofButtons()
        {
            // Destroy is deferred to the end of the frame, so removing children inside this loop
            // does not disturb the iteration; the old buttons stay visible until then.
            foreach (Transform l_target in m_holder.transform)
            {
                 Destroy(l_target.gameObject);
            }
            // Only the first target is listed, and the ContainsKey check avoids a missing-key
            // exception for targets that have no actions.
            if (m_targets.Length > 0 && m_scenarioController.TargetBasedActions.ContainsKey(m_targets[0]))
            {
                foreach (var l_sceneEntity in m_scenarioController.TargetBasedActions[m_targets[0]])
                {
                    var l_buttonClone = Instantiate(m_targetOf, m_holder);
                    l_buttonClone.GetComponentInChildren<TextMeshProUGUI>().text = l_sceneEntity.Name;
                    // The foreach variable is fresh on each pass, so each button focuses its own
                    // entity.
                    l_buttonClone.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        m_scene.Focus(l_sceneEntity, true);
                    });
                }
            }
        }

        /// <summary>
        /// Maps the two plane angles onto axis editors by main axis: XY puts Angle2 on x and Angle1
        /// on y, XZ puts Angle1 on x and Angle2 on z, YZ puts Angle2 on y and Angle1 on z, and each
        /// symmetry flag follows its angle.
        /// </summary>
        private void InitProperties()
        {
            if(m_targetPointHandlers.MainAxis == TargetPointHandler.Orientation.XY) // XY
            {
                m_xAngle.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, float>(x => x.Angle2), setLimitsFromTargetObject: true);
                m_yAngle.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, float>(x => x.Angle1), setLimitsFromTargetObject: true);
                m_xSymmetry.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, bool>(x => x.Angle2Symmetry), name: string.Empty, setLimitsFromTargetObject: true);
                m_ySymmetry.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, bool>(x => x.Angle1Symmetry), name: string.Empty, setLimitsFromTargetObject: true);

                // The axis outside the plane is hidden, and its editor is not rebound, so it keeps
                // its last binding. For example, switching from XY to XZ rebinds x from Angle2 to
                // Angle1, binds z, and hides y.
                m_xAnglegb.gameObject.SetActive(true);
                m_yAnglegb.gameObject.SetActive(true);
                m_zAnglegb.gameObject.SetActive(false);
            }

            else if(m_targetPointHandlers.MainAxis == TargetPointHandler.Orientation.XZ) // XZ
            {
                m_xAngle.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, float>(x => x.Angle1), setLimitsFromTargetObject: true);
                m_zAngle.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, float>(x => x.Angle2), setLimitsFromTargetObject: true);
                m_xSymmetry.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, bool>(x => x.Angle1Symmetry), name: string.Empty, setLimitsFromTargetObject: true);
                m_zSymmetry.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, bool>(x => x.Angle2Symmetry), name: string.Empty, setLimitsFromTargetObject: true);

                m_xAnglegb.gameObject.SetActive(true);
                m_yAnglegb.gameObject.SetActive(false);
                m_zAnglegb.gameObject.SetActive(true);
            }
            else // YZ
            {
                // Every axis value other than XY and XZ lands here and is treated as YZ.
                m_yAngle.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, float>(x => x.Angle2), setLimitsFromTargetObject: true);
                m_zAngle.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, float>(x => x.Angle1), setLimitsFromTargetObject: true);
                m_ySymmetry.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, bool>(x => x.Angle2Symmetry), name: string.Empty, setLimitsFromTargetObject: true);
                m_zSymmetry.Init(m_targetPointHandlers, Strong.MemberInfo<TargetPointHandler, bool>(x => x.Angle1Symmetry), name: string.Empty, setLimitsFromTargetObject: true);

                m_xAnglegb.gameObject.SetActive(false);
                m_yAnglegb.gameObject.SetActive(true);
                m_zAnglegb.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Deactivation and restriction both switch the shared component behaviour to its dark,
        /// inactive look; lifting the restriction restores the active mode.
        /// </summary>
        protected override void OnDeactivation()
        {
            m_componentBehaviour.SetMode(false, Theme.Dark);
        }

        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            if (p_isRestricted)
            {
                m_componentBehaviour.SetMode(false, Theme.Dark);
            }
            else
            {
                m_componentBehaviour.SetMode(true);
            }
        }
    }
}
