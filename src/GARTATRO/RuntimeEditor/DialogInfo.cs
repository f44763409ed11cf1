/*
 * Holds read-only dialog settings: a template string, content text, minimum and preferred sizes,
 * and flags for user resizing, closing other modals, a modal background and dynamic behaviour.
 * Either Unity's serializer or the constructor fills the private fields, and getter-only
 * properties expose them.
 */
namespace GARTATRO.RuntimeEditor
{
    [System.Serializable]
    public class DialogInfo
    {
        [UnityEngine.SerializeField] string m_template = default;
        public string Template => m_template;

        /// <summary>
        /// The constructor never sets this field, so it stays null unless Unity serialization
        /// supplies it.
        /// </summary>
        [UnityEngine.SerializeField] string m_content = default;
        public string Content => m_content;

        [UnityEngine.SerializeField] float m_minWidth = 250f;
        public float MinWidth => m_minWidth;

        [UnityEngine.SerializeField] float m_preferredWidth = 700f;
        public float PreferredWidth => m_preferredWidth;


        [UnityEngine.SerializeField] float m_minHeight = 250f;
        public float MinHeight => m_minHeight;

        [UnityEngine.SerializeField] float m_preferredHeight = 400f;
        public float PreferredHeight => m_preferredHeight;

        [UnityEngine.SerializeField] bool m_canUserResize = default;
        public bool CanUserResize => m_canUserResize; 

        [UnityEngine.SerializeField] bool m_closeOtherModal = default;
        public bool CloseOtherModal => m_closeOtherModal;

        [UnityEngine.SerializeField] bool m_enableModalBackground = false;
        public bool EnableModalBackground => m_enableModalBackground;

        [UnityEngine.SerializeField] bool m_isDynamic = false;
        public bool IsDynamic => m_isDynamic;


        /// <summary>
        /// Sizes are passed as minimum width, minimum height, preferred width, then preferred
        /// height, which differs from the field order. p_enableModalBehaviour sets
        /// EnableModalBackground. All values are stored as given, with no check of minimum against
        /// preferred.
        /// </summary>
        public DialogInfo(string p_dialogTemplate,
            float p_minWidth, float p_minHeight,
            float p_preferredWidth, float p_preferredHeight,
            bool p_canResize, bool p_closeOtherModal, bool p_enableModalBehaviour, bool p_isDynamic = false)
        {
            m_template = p_dialogTemplate;
            m_minWidth = p_minWidth;
            m_minHeight = p_minHeight;
            m_preferredHeight = p_preferredHeight;
            m_preferredWidth = p_preferredWidth;
            m_canUserResize = p_canResize;
            m_closeOtherModal = p_closeOtherModal;
            m_enableModalBackground = p_enableModalBehaviour;
            m_isDynamic = p_isDynamic;
        }
    }
}
