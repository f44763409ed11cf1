/*
 * Wraps a colour picker in a dialog that reports each picked colour live through ColorChanged.
 * Rejecting re-sends the colour given to Init so listeners can revert. Without validation, OK and
 * Cancel are hidden and the parent's cancel accepts instead of rejecting.
 */
using System;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    public class SelectColorDialog : DialogContent, IColorDialog
    {
        public event Action<Color> ColorChanged;

        [SerializeField]
        private global::ColorPicker m_colorPicker = default;
        [SerializeField]
        private GameObject m_alpha = default;
        [SerializeField]
        private bool m_useValidation = default;
        public bool UseValidation => m_useValidation;
        private Color PreviousColor { get; set; }

        /// <summary>
        /// Stores the starting colour; InitDialog reads it, so it reaches the picker only if Init
        /// runs first.
        /// </summary>
        public void Init(Color p_selectedColor, bool p_useAlpha)
        {
            this.PreviousColor = p_selectedColor;
            m_alpha.SetActive(p_useAlpha);
        }

        protected override void InitDialog()
        {
            m_parent.IsOkVisible = this.UseValidation;
            m_parent.IsCancelVisible = this.UseValidation;
            m_parent.OkText = "Apply";
            if(!this.UseValidation)
            {
                // Swapping Reject for Accept keeps the current colour instead of rolling it back
                // through OnRejected.
                m_parent.Cancel -= Reject;
                m_parent.Cancel += Accept;
            }
            m_colorPicker.CurrentColor = this.PreviousColor;
            m_colorPicker.onValueChanged.AddListener(UpdateColor);
        }

        protected override void OnRejected()
        {
            this.OnColorChanged(this.PreviousColor);
            base.OnRejected();
        }


        private void UpdateColor(Color p_color)
        {
            this.OnColorChanged(p_color);
        }

        public void Clear()
        {
            this.Close();
        }

        protected virtual void OnColorChanged(Color p_value)
        {
            this.ColorChanged?.Invoke(p_value);
        }
    }
}
