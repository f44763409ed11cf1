/*
 * Label billboard for a networked user. It shows a name in a TextMeshPro field, picks a host or
 * client icon, swaps icon tint names for highlighting, and extends the base class's distance
 * culling to every child CanvasRenderer. Update rescales the label from the base class's
 * m_distance each frame.
 */
using Interact;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    public class NetworkLabelBillboard : LabelBillboard
    {
        [SerializeField] private TMP_Text m_tmpLabelField;
        
        [SerializeField] private Image m_userType;
        [SerializeField] private Sprite m_hostType;
        [SerializeField] private Sprite m_clientType;

        [SerializeField] private GARTATRO.RuntimeEditor.UITint m_iconBgUiTint;
        [SerializeField] private GARTATRO.RuntimeEditor.UITint m_iconUiTint;

        [SerializeField] private string m_normalIconBgColor;
        [SerializeField] private string m_normalIconColor;
        [SerializeField] private string m_highligthIconBgColor;
        [SerializeField] private string m_highligthIconColor;

        public override string Text
        {
            get
            {
                return m_tmpLabelField.text;
            }
            set
            {
                // Null or empty values are ignored, so the label keeps its previous text.
                if (string.IsNullOrEmpty(value))
                    return;

                m_tmpLabelField.text = value;
            }
        }

        public bool IsHost
        {
            set {

                // This property is write-only: true shows the host sprite and false shows the
                // client sprite.
                m_userType.sprite = value ? m_hostType : m_clientType;
            }
        }

        protected CanvasRenderer[] m_canvasRenderers;

        //---------------------------------------------------------------------------------------
        protected override void Awake()
        {
            // The renderers are captured once, before the base Awake runs; CanvasRenderers added
            // under this object later are not culled.
            m_canvasRenderers = GetComponentsInChildren<CanvasRenderer>();

            base.Awake();
        }

        //---------------------------------------------------------------------------------------
        protected override void Update()
        {
            base.Update();

            // This runs after base.Update, so sizing uses the m_distance value the base update
            // leaves.
            ApplySize(m_distance);
        }

        //---------------------------------------------------------------------------------------
        public void HighLight(bool p_value)
        {
            // The tints are switched by color name, not by Color value.
            m_iconUiTint.Name = p_value? m_highligthIconColor : m_normalIconColor;
            m_iconBgUiTint  .Name = p_value? m_highligthIconBgColor : m_normalIconBgColor;
        }

        /// <summary>
        ///Toggle visibility based on distance from camera
        /// </summary>
        //---------------------------------------------------------------------------------------
        protected override void ApplyCulling(float p_distance)
        {
            base.ApplyCulling(p_distance);

            foreach (CanvasRenderer renderer in m_canvasRenderers)
            {
                // m_isCulled is read after base.ApplyCulling, so every renderer follows the base
                // class's decision for this distance.
                renderer.cull = m_isCulled;
            }
        }
    }
}
