using System;
using System.Globalization;
using System.Linq;
using GARTATRO.RuntimeEditor;
using RalmeTor.Assembly;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin.Physics.UI
{
    /// <summary>
    /// Watch media or listen to audio: validating creates a media step that shows the selected image
    /// or video, or plays the selected audio, for the given duration, hidden afterwards if asked.
    /// </summary>
    public class MediaDialog : DialogContent
    {
        [SerializeField] private XRApplication m_application;
        [SerializeField] private InputField m_displayDuration;
        [SerializeField] private Toggle m_hideWhenComplete;

        public ScenarioController ScenarioController { get; set; }

        /// <summary>
        /// Raised with the step the dialog created, for the scenario builder to add it to the scenario.
        /// </summary>
        public event Action<XdeAsbStep> StepCreated;

        protected override void InitDialog()
        {
            m_parent.OkText = "Validate";
        }

        /// <summary>
        /// A duration that does not parse counts as 0; a selection that is no media entity creates no
        /// step.
        /// </summary>
        protected override void OnAccepted()
        {
            base.OnAccepted();
            GameObject target = m_application.DataModel.Selection.Entities.FirstOrDefault()?.ScenePart;
            float.TryParse(m_displayDuration != null ? m_displayDuration.text : "", NumberStyles.Float, CultureInfo.InvariantCulture, out float duration);
            IAsbMedia media = target != null ? ScenarioController.CreateMediaAction(target, duration, m_hideWhenComplete != null && m_hideWhenComplete.isOn) : null;
            if (media == null)
            {
                Debug.LogWarning("[" + GetType().Name + "] Select an image, a video or an audio entity");
                return;
            }
            StepCreated?.Invoke(media as XdeAsbStep);
        }
    }
}
