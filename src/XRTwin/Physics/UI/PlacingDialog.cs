using System;
using System.Linq;
using GARTATRO.RuntimeEditor;
using RalmeTor.Assembly;
using UnityEngine;

namespace XRTwin.Physics.UI
{
    /// <summary>
    /// Placing settings: validating creates a placing step for the selected part, with a target at
    /// the part's pose that the user then moves to where the part must go. A step being edited can be
    /// deleted from here.
    /// </summary>
    public class PlacingDialog : DialogContent
    {
        [SerializeField] private XRApplication m_application;

        public ScenarioController ScenarioController { get; set; }
        public Action<XdeAsbStep> DeleteStep { get; set; }
        public XdeAsbPlacing Step { get; set; }

        /// <summary>
        /// Raised with the step the dialog created, for the scenario builder to add it to the scenario.
        /// </summary>
        public event Action<XdeAsbStep> StepCreated;

        protected override void InitDialog()
        {
            m_parent.OkText = "Validate";
        }

        /// <summary>
        /// Only a physicalized part can be placed; for any other part no step is created.
        /// </summary>
        protected override void OnAccepted()
        {
            base.OnAccepted();
            if (Step != null)
            {
                return;
            }
            GameObject part = m_application.DataModel.Selection.Entities.FirstOrDefault()?.ScenePart;
            Step = part != null ? ScenarioController.CreatePlacingAction(part.transform) : null;
            if (Step == null)
            {
                Debug.LogWarning("[" + GetType().Name + "] Select a physicalized part to place");
                return;
            }
            ScenarioController.CreatePlacingTarget(Step, part.transform);
            StepCreated?.Invoke(Step);
        }

        public void OnDeleteStep()
        {
            if (Step != null)
            {
                DeleteStep?.Invoke(Step);
            }
            Close();
        }
    }
}
