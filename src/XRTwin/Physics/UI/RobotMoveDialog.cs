using System;
using System.Linq;
using GARTATRO.RuntimeEditor;
using RalmeTor.Assembly;
using UnityEngine;

namespace XRTwin.Physics.UI
{
    /// <summary>
    /// Animate object: validating couples the selected object to a robot move step, with a target at
    /// the object's pose that the user then moves to where the object must go. A step being edited
    /// can be deleted from here.
    /// </summary>
    public class RobotMoveDialog : DialogContent
    {
        [SerializeField] private XRApplication m_application;

        public ScenarioController ScenarioController { get; set; }
        public Action<XdeAsbStep> DeleteStep { get; set; }
        public XdeAsbRobotMove Step { get; set; }

        /// <summary>
        /// Raised with the step the dialog created, for the scenario builder to add it to the scenario.
        /// </summary>
        public event Action<XdeAsbStep> StepCreated;

        protected override void InitDialog()
        {
            m_parent.OkText = "Validate";
        }

        protected override void OnAccepted()
        {
            base.OnAccepted();
            if (Step != null)
            {
                return;
            }
            GameObject part = m_application.DataModel.Selection.Entities.FirstOrDefault()?.ScenePart;
            if (part == null)
            {
                Debug.LogWarning("[" + GetType().Name + "] Select the object to animate");
                return;
            }
            Step = ScenarioController.CreateRobotMoveAction(part.transform);
            ScenarioController.CreateRobotMoveTarget(Step, Step.robotCoupling.transform);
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
