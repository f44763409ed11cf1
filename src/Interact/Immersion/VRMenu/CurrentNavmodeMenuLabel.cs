using UnityEngine;
using UnityEngine.UI;
using Interact.Immersion.Navigation;

namespace Interact.Immersion.VRMenu
{

    public class CurrentNavmodeMenuLabel : MonoBehaviour
    {
        [SerializeField]
        Text m_text;
        [SerializeField]
        private NavigationController m_navigationController;
        // Start is called before the first frame update
        void Start()
        {
            // Always overwrites the serialized reference; stays null when no PlayerInfo parent
            // exists, and then clicking the button throws.
            if (m_navigationController)
            {
                m_navigationController.OnNavigationChanged -= UpdateText;
            }
            m_navigationController = GetComponentInParent<PlayerInfo>()?.GetComponentInChildren<NavigationController>();
            if (m_navigationController)
            {
                m_navigationController.OnNavigationChanged += UpdateText;
            }
            GetComponent<Button>().onClick.AddListener(() => m_navigationController.CycleNavigation());
            UpdateText();
        }

        /// <summary>
        /// OnEnable runs before Start, so the first enable finds no controller and subscribes to
        /// nothing; Start subscribes and calls UpdateText for that reason.
        /// </summary>
        void OnEnable()
        {
            if (m_navigationController)
            {
                m_navigationController.OnNavigationChanged += UpdateText;
            }
            UpdateText();
        }

        void OnDisable()
        {
            if (m_navigationController)
            {
                m_navigationController.OnNavigationChanged -= UpdateText;
            }
        }

        void UpdateText()
        {
            if (m_navigationController != null)
            {
                m_text.text = "NAVIGATION MODE: " + m_navigationController.ActiveNavigationStrategy.ToUpper();
            }
        }
    }
}
