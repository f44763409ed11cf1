/*
 * Base popup behaviour. On Awake the popup moves itself under the object tagged "GUI". While it is
 * alive, Enter or Return fires m_popupEvent and then removes the popup, and Escape removes it
 * without firing. ExportMode switches the layout to a progress-slider view by hiding the message
 * and all three buttons.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using XRTwin;

namespace XRTwin
{
    public class LSPopup : MonoBehaviour
    {
        public UnityEvent m_popupEvent;

        [Header("UI Elements")]
        public GameObject m_popupPanel;
        public Text m_popupTitle;
        public Text m_popupMessage;
        public Button m_applyButton;
        public Button m_cancelButton;
        public Button m_close;
        public Text m_applyText;
        public Text m_cancelText;

        public Slider m_slider;

        private void Awake()
        {
            // Requires an object tagged "GUI" to exist when the popup wakes; FindWithTag otherwise
            // gives null and reading transform fails.
            Transform l_uiParent = GameObject.FindWithTag("GUI").transform;
            // Passing false keeps the popup's local position, rotation and scale relative to the
            // new parent instead of its world placement.
            transform.SetParent(l_uiParent, false);
        }

        public void ExportMode()
        {
            m_popupMessage.gameObject.SetActive(false);
            m_applyButton.gameObject.SetActive(false);
            m_cancelButton.gameObject.SetActive(false);
            m_close.gameObject.SetActive(false);
            m_slider.gameObject.SetActive(true);
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                InvokeEvent();
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Destroy();
            }
        }

        public void InvokeEvent()
        {
            // Listeners run before the popup is destroyed, so they can still read its fields.
            m_popupEvent.Invoke();
            Destroy();
        }

        public void Destroy()
        {
            // DestroyImmediate removes the object at once instead of at the end of the frame, so
            // nothing else in this frame sees the popup.
            DestroyImmediate(gameObject);
        }
    }
}
