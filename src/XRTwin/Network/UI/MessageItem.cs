/*
 * Chat bubble view. Assigning Item fills in the author, time and text, then resizes the bubble to
 * fit the text height and switches layout padding, title alignment, sprite and colour between the
 * sent and received styles. Awake records the prefab's base heights and side padding, and every
 * later resize builds on those values.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace XRTwin.Network.UI
{
    public class MessageItem : UIBehaviour
    {
        [Header("Configuration")]
        [SerializeField]
        private Color m_receiveColor = default;
        [SerializeField]
        private Sprite m_receiveSprite = default;
        [SerializeField]
        private Color m_sendColor = default;
        [SerializeField]
        private Sprite m_sendSprite = default;
        /// <summary>
        /// Read from the layout in Awake: the left padding if it is non-zero, otherwise the right
        /// one. UpdateVisual then moves this amount to one side or the other.
        /// </summary>
        private int m_sidePadding = 0;

        [Header("References")]
        [SerializeField]
        private LayoutGroup m_layout = default;
        [SerializeField]
        private LayoutGroup m_titleLayout = default;
        [SerializeField]
        private TextMeshProUGUI m_authorText = default;
        [SerializeField]
        private TextMeshProUGUI m_dateText = default;
        [SerializeField]
        private TextMeshProUGUI m_contentText = default;
        [SerializeField]
        private Image m_contentBackground = default;

        //Internal
        private bool m_isSelf = false;
        private float m_initialMessageHeight = 0;
        private float m_initialContentHeight = 0;
        private Message m_data = default;

        public object Item
        {
            get => m_data;
            set
            {
                // Values that are not a MessageHolder are ignored, and the item keeps its previous
                // content.
                MessageHolder l_holder = value as MessageHolder;
                if (l_holder == null)
                    return;
                m_data = l_holder.Message;

                // A null or empty owner name is shown as "UnknownUser".
                m_authorText.text = string.IsNullOrEmpty(m_data.ownerName) ? "UnknownUser" : m_data.ownerName;
                m_dateText.text = m_data.time.ToShortTimeString();
                m_contentText.text = m_data.content;

                m_isSelf = l_holder.IsSelf;

                UpdateVisual();
            }
        }

        protected override void Awake()
        {
            base.Awake();

            m_initialMessageHeight = m_layout.GetComponent<RectTransform>().rect.height;
            m_initialContentHeight = m_contentBackground.rectTransform.rect.height;
            m_sidePadding = m_layout.padding.left != 0 ? m_layout.padding.left : m_layout.padding.right;
            m_isSelf = false;
        }

        private void UpdateVisual()
        {
            // The layout is rebuilt first so the text has its final width, and ForceMeshUpdate
            // regenerates the text so textBounds measures the new content rather than the old.
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)m_layout.transform);
            m_contentText.ForceMeshUpdate();
            // The text height is rounded up and added to both base heights; with a base content
            // height of 40 and text 35.2 high, the offset is 36 and the bubble is 76 high.
            float l_bubbleHeightOffset = Mathf.Ceil(m_contentText.textBounds.size.y);
            float l_bubbleHeight = l_bubbleHeightOffset + m_initialContentHeight;
            m_contentBackground.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, l_bubbleHeight);
            m_layout.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_initialMessageHeight + l_bubbleHeightOffset);

            // A message from the local user gets its padding on the left, which pushes the bubble
            // to the right; a received message gets it on the right.
            m_layout.padding.left = m_isSelf ? m_sidePadding : 0;
            m_layout.padding.right = m_isSelf ? 0 : m_sidePadding;

            m_titleLayout.childAlignment = m_isSelf ? TextAnchor.LowerRight : TextAnchor.LowerLeft;

            m_contentBackground.sprite = m_isSelf ? m_sendSprite : m_receiveSprite;
            m_contentBackground.color = m_isSelf ? m_sendColor : m_receiveColor;
        }
    }
}
