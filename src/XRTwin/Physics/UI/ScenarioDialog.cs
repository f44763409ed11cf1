/*
 * Shows the scenario as one row per step, taken serie by serie from
 * ScenarioManager.GetScenarioSeries, and rebuilds every row after each add, duplicate or delete.
 * The dialog never edits the scenario itself: ActionAdded, ActionDeleted and ActionDisabled hand
 * each change to a listener, and Refresh runs right after, so a new row only shows if the listener
 * has already applied the change. Steps made in the placing, media and animate dialogs arrive
 * through StepCreated handlers that are subscribed when those dialogs open. Scenario and
 * ScenarioController should be set before OnCreated runs, because the first Refresh reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Battlehub.Utils;
using GARTATRO.RuntimeEditor;
using RalmeTor.Assembly;
using RalmeTor.Studio;
using UnityEngine;
using XRTwin.Data;
using ScenarioItemView = XRTwin.UI.ScenarioItem;

namespace XRTwin.Physics.UI
{
    /// <summary>
    /// The scenario builder: lists the steps of each serie of the scenario, one row each, and adds to
    /// the chosen serie the wait steps it creates and the steps that the placing, media and animate
    /// dialogs create. A row renames, times, disables, duplicates or deletes its step.
    /// </summary>
    public class ScenarioDialog : DialogContent
    {
        [SerializeField] private ScenarioItemView m_itemPrefab;
        [SerializeField] private Transform m_itemsRoot;
        /// <summary>
        /// Looked up by action type for each row's icon and warning image; if it is unset, rows get
        /// neither.
        /// </summary>
        [SerializeField] private ScenarioItem m_actionIcons;
        /// <summary>
        /// Duration given to each new wait step.
        /// </summary>
        [SerializeField] private float m_defaultTempo = 1f;

        public ScenarioController ScenarioController { get; set; }
        public XdeAsbScenario Scenario { get; set; }
        public XRApplication Application { get; set; }

        /// <summary>The serie new steps go to; an index past the last serie starts a new one.</summary>
        public int SerieIndex { get; set; }

        /// <summary>A step to put in the scenario: the step, its serie index, and whether it goes first.</summary>
        public event Action<XdeAsbStep, int, bool> ActionAdded;
        public event Action<XdeAsbStep> ActionDeleted;
        public event Action<bool, XdeAsbStep> ActionDisabled;

        protected override void OnCreated()
        {
            base.OnCreated();
            Refresh();
        }

        /// <summary>
        /// A wait step needs no dialog, so it is created and added at once.
        /// </summary>
        public void AddWaitAction() => AddStep(ScenarioController.CreateTempoAction(m_defaultTempo), SerieIndex);
        /// <summary>
        /// The lambda reads SerieIndex when the dialog raises StepCreated, not when the dialog
        /// opens, so a serie added in between receives the step.
        /// </summary>
        public void AddPlacingAction() => ScenarioController.OpenPlacingDialog().StepCreated += p_step => AddStep(p_step, SerieIndex);
        public void AddMediaAction() => ScenarioController.OpenMediaActionDialog(ActionType.MEDIA).StepCreated += p_step => AddStep(p_step, SerieIndex);
        public void AddAudioAction() => ScenarioController.OpenMediaActionDialog(ActionType.AUDIO).StepCreated += p_step => AddStep(p_step, SerieIndex);
        public void AddRobotMoveAction() => ScenarioController.OpenRobotMoveAction().StepCreated += p_step => AddStep(p_step, SerieIndex);

        /// <summary>The next steps start a new serie, run alongside the others.</summary>
        public void AddSerie() => SerieIndex = ScenarioManager.GetScenarioSeries(Scenario).Count;

        /// <summary>
        /// A null step, such as a failed duplicate, adds nothing and skips the rebuild.
        /// </summary>
        private void AddStep(XdeAsbStep p_step, int p_serieIndex)
        {
            if (p_step == null)
            {
                return;
            }
            // The false asks for the step to go after the serie's existing steps rather than
            // first.
            ActionAdded?.Invoke(p_step, p_serieIndex, false);
            Refresh();
        }

        private void DeleteStep(XdeAsbStep p_step)
        {
            ActionDeleted?.Invoke(p_step);
            Refresh();
        }

        public void Refresh()
        {
            if (m_itemsRoot == null || m_itemPrefab == null)
            {
                return;
            }
            // The children are copied into a list before the loop. Destroy only takes effect at
            // the end of the frame, so the old rows stay for that frame next to the new ones.
            foreach (Transform l_child in m_itemsRoot.Cast<Transform>().ToList())
            {
                Destroy(l_child.gameObject);
            }
            List<List<XdeAsbStep>> l_series = ScenarioManager.GetScenarioSeries(Scenario);
            for (int s = 0; s < l_series.Count; s++)
            {
                for (int i = 0; i < l_series[s].Count; i++)
                {
                    // Labels are one-based, serie first: the second step of the first serie is
                    // "1.2".
                    CreateItem(l_series[s][i], s, $"{s + 1}.{i + 1}");
                }
            }
        }

        private void CreateItem(XdeAsbStep p_step, int p_serieIndex, string p_index)
        {
            ScenarioItemView l_item = Instantiate(m_itemPrefab, m_itemsRoot);
            ActionType l_type = GetActionType(p_step);
            l_item.Init(l_type);
            l_item.Index = p_index;
            ScenarioDataItem l_icons = m_actionIcons != null ? m_actionIcons.FetchImage(l_type) : null;
            // Placing and move steps without a target are flagged.
            bool l_noTarget = (l_type == ActionType.PLACING || l_type == ActionType.ROBOTMOVE) && ScenarioController.GetStepKeypoints(p_step).Count == 0;
            l_item.SetImage = l_icons?.icon;
            l_item.SetWarning = l_noTarget ? l_icons?.warning : null;
            // The name field is bound to the step's GameObject name, so the row edits that name.
            l_item.ActionName.Init(p_step.gameObject, Strong.MemberInfo<GameObject, string>(p_go => p_go.name));
            if (p_step is XdeAsbTempo l_tempo)
            {
                // Only wait steps get a duration field bound to their tempo; other rows leave it
                // uninitialised.
                l_item.InputDuration.Init(l_tempo, Strong.MemberInfo<XdeAsbTempo, float>(p_tempo => p_tempo.tempo));
            }
            // Setting the toggle without notifying keeps the row's initial state from raising
            // ActionDisabled.
            l_item.Toggle.SetIsOnWithoutNotify(p_step.enabled);
            l_item.Enable(p_step.enabled);
            l_item.Toggle.onValueChanged.AddListener(p_isOn =>
            {
                // The new toggle state and the step are passed on, and the row updates in place
                // without a rebuild.
                ActionDisabled?.Invoke(p_isOn, p_step);
                l_item.Enable(p_isOn);
            });
            l_item.Settings.onClick.AddListener(() => OpenSettings(p_step));
            l_item.ContextMenu = new[]
            {
                (MenuItem)MenuCreator.CreateContextMenuItem("Duplicate", () => AddStep(ScenarioController.DuplicateAction(p_step), p_serieIndex)),
                (MenuItem)MenuCreator.CreateContextMenuItem("Delete", () => DeleteStep(p_step)),
            };
        }

        /// <summary>Placing and move steps reopen their dialog, which can delete them.</summary>
        private void OpenSettings(XdeAsbStep p_step)
        {
            if (p_step is XdeAsbPlacing l_placing)
            {
                var l_dialog = ScenarioController.OpenPlacingDialog();
                // With Step set, the dialog's OnAccepted returns early, so reopening an existing
                // step creates no new one.
                l_dialog.Step = l_placing;
                // += adds this handler to any delegate already held in DeleteStep, so the list is
                // rebuilt when the dialog deletes the step.
                l_dialog.DeleteStep += p_deleted => Refresh();
            }
            else if (p_step is XdeAsbRobotMove l_move)
            {
                var l_dialog = ScenarioController.OpenRobotMoveAction();
                l_dialog.Step = l_move;
                l_dialog.DeleteStep += p_deleted => Refresh();
            }
        }

        private static ActionType GetActionType(XdeAsbStep p_step)
        {
            // Types are tested in order; any step that matches none, AsbAudio included, falls back
            // to MEDIA.
            switch (p_step)
            {
                case XdeAsbTempo _: return ActionType.WAIT;
                case XdeAsbPlacing _: return ActionType.PLACING;
                case XdeAsbRobotMove _: return ActionType.ROBOTMOVE;
                case AsbAudio _: return ActionType.AUDIO;
                default: return ActionType.MEDIA;
            }
        }
    }
}
