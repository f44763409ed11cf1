/*
 * A filter item that exposes its label and close button to its panel and reports its width through
 * SizeChanged whenever its rect changes. Turning on autoSizeTextContainer in Start lets the
 * label's container resize to fit its text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace XRTwin.UI.Hierarchy
{
    public class FilterCloud : UIBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_label = null;
        [SerializeField] private Button m_close = null;

        public event Action<FilterCloud> SizeChanged;

        public string Label { get => m_label.text; set => m_label.text = value; }
        public Button CloseButton => m_close;
        public float Size { get; private set; }

        protected override void Start()
        {
            m_label.autoSizeTextContainer = true;
        }

        protected override void OnRectTransformDimensionsChange()
        {
            RectTransform rt = transform as RectTransform;
            // sizeDelta.x equals the width only when the horizontal anchors do not stretch.
            Size = rt.sizeDelta.x;

            OnSizeChanged();
        }

        private void OnSizeChanged()
        {
            SizeChanged?.Invoke(this);
        }
    }
}
