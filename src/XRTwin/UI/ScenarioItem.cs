/*
 * Drives one row of a scenario list: it shows an index, an editable action name, an icon and an
 * optional warning, and exposes its editors and buttons so the owning code can attach callbacks.
 * Init picks the sub-panels that fit the action type. Enable switches the row's editors, control
 * and background colour between normal and disabled together. The context menu service is resolved
 * in Start, and the button listener added through ContextMenu reads it when clicked.
 */
using System;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using UnityEngine.UI;
using XRTwin.Data;

namespace XRTwin.UI
{
    public class ScenarioItem : MonoBehaviour
    {
        [SerializeField] private UITheme m_theme;
        [SerializeField] private UIControl m_controlUi;

        [SerializeField] private Image m_backgroundImg;
        [SerializeField] protected UIStateColor m_backgroundColors;

        [SerializeField] private TMPro.TextMeshProUGUI m_index;

        [SerializeField] private Toggle m_toggle;
        [SerializeField] private Image m_image;
        [SerializeField] private Image m_warning;

        [SerializeField] private StringEditor m_actionName;
        [SerializeField] private Button m_contextMenu;

        [Header("Wait action ")]
        [SerializeField] private GameObject m_waitAction;
        [SerializeField] private FloatEditor m_inputDuration;
        
        [Header("Placing action ")]
        [SerializeField] private GameObject  m_placingAction;
        [SerializeField] private Button m_highlightTarget;
        [SerializeField] private Button m_highlightObject;
        [SerializeField] private Button m_settings;
        
        private IContextMenu m_menu;

        public string Index { set => m_index.text = value; }

        public StringEditor ActionName => m_actionName;

        public Sprite SetImage { set => m_image.sprite = value; }

        public Sprite SetWarning
        {
            set
            {
                m_warning.sprite = value;
                // A null sprite makes the icon transparent instead of drawing a blank white image,
                // so assigning null hides the warning.
                m_warning.color = value == null ? Color.clear : Color.white;
            }
        }

        public MenuItem[] ContextMenu
        {
            set
            {
                // Each assignment adds another listener and keeps the earlier ones, so Open is
                // called once per assignment made; each listener opens the array captured when it
                // was added.
                m_contextMenu.onClick.AddListener(() =>
                {
                    m_menu.Open(value);
                });
            }
        }

        public FloatEditor InputDuration => m_inputDuration;
        public Button HighlightTarget => m_highlightTarget;

        public Button HighlightObject => m_highlightObject;
        public Button Settings => m_settings;

        public Toggle Toggle => m_toggle;

        void Start()
        {
            // m_menu stays null until this runs, so a click on the context menu button depends on
            // Start having run first.
            m_menu = Battlehub.RTCommon.IOC.Resolve<IContextMenu>();
        }
        public void Init(ActionType p_type)
        {
            // WAIT shows only the duration panel and hides settings. PLACING and ROBOTMOVE show
            // the placing panel and settings. MEDIA and AUDIO show settings with neither panel.
            // Any other type leaves the active states unchanged.
            switch (p_type)
            {
                case ActionType.WAIT:
                    m_waitAction.SetActive(true);
                    m_placingAction.SetActive(false);
                    
                    m_settings.gameObject.SetActive(false);

                    break;   
                case ActionType.PLACING:
                case ActionType.ROBOTMOVE:
                    m_waitAction.SetActive(false);
                    m_placingAction.SetActive(true);
                    
                    m_settings.gameObject.SetActive(true);
                    break;
                
                case ActionType.MEDIA:
                case ActionType.AUDIO:
                    m_settings.gameObject.SetActive(true);
                    m_waitAction.SetActive(false);
                    m_placingAction.SetActive(false);
                    break;
            }
            
        }

        public void Enable(bool p_value)
        {
            State state;
            if (p_value)
            {
                state = State.Normal;
                m_controlUi.SetState(true);
            }
            else
            {
                state = State.Disabled;
                m_controlUi.SetState(false);
            }
            

            // Each editor is both enabled or disabled as a component and given its state, so its
            // behaviour and its look change together. The placing buttons and the toggle are not
            // changed here.
            m_actionName.enabled = p_value;
            m_actionName.SetState(p_value);
            
            m_inputDuration.enabled = p_value;
            m_inputDuration.SetState(p_value);
            
            m_backgroundImg.color = m_backgroundColors.GetColor(state);
            
        }
        
    }

}
