/*
 * One selectable toggle in an environment list, tagged with an environment identifier. When its
 * toggle turns on, it raises EnvironmentSelected with that identifier; turning it off raises
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin.UI
{
    public class EnvironmentItem : MonoBehaviour
    {
        [SerializeField] private Toggle m_toggle;
        [SerializeField] private Image m_image;
        public ushort Environment { get; set; }

        public event System.Action<ushort> EnvironmentSelected;

        public Toggle Toggle => m_toggle;
        public Image Image => m_image;


        // Start is called before the first frame update
        void Start()
        {
            // Environment is read when the toggle fires, not when the listener is added, so it can
            // be assigned after Start.
            m_toggle.onValueChanged.AddListener((bool p_isActive) =>
            {
                if (p_isActive)
                {
                    OnEnvironmentSelected(Environment);
                }
            });
        }

        void OnEnvironmentSelected(ushort p_identifier)
        {
            EnvironmentSelected?.Invoke(p_identifier);
        }
    }
}
