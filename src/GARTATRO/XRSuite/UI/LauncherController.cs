/*
 * Builds a launcher's tab pages and license-gated action buttons from inspector lists. Start adds
 * one tab per configured page. InitializeButtons is called separately with the license state: it
 * spawns a button per action through ActionView, themes it with the desktop application's
 * appearance, and records it with its license requirement. SetInteractableButtonFromLicence
 * applies the same rule to a recorded button, so callers can update it later.
 */
using GARTATRO.RuntimeEditor;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace GARTATRO.XRSuite.UI
{
    public class LauncherController : MonoBehaviour
    {
        [SerializeField]
        DesktopApplication m_desktopApplication;

        [Header("Panels buttons")]
        [SerializeField]
        protected TabView m_view = default;
        [SerializeField]
        protected List<LauncherPage> m_pages;

        [Header("Actions buttons")]
        [SerializeField]
        protected ActionView m_actionView;
        [SerializeField]
        protected List<LauncherAction> m_actions;

        protected List<XRButtonLicense> m_buttonsLicense;
        public List<XRButtonLicense> ButtonLicenses { get => m_buttonsLicense; }

        protected List<TabViewPage> m_tabViewPages;
        public List<TabViewPage> TabViewPages { get => m_tabViewPages; }

        void Start()
        {
            m_tabViewPages = new List<TabViewPage>();

            // Both lists are created here, so ButtonLicenses and TabViewPages are null until Start
            // runs, and InitializeButtons must run after Start because it adds to
            // m_buttonsLicense.
            m_buttonsLicense = new List<XRButtonLicense>();

            foreach (LauncherPage page in m_pages)
            {
                TabViewPage p = m_view.AddPage(page.name, page.icon, page.prefab);
                p.TabButton.isOn = page.defaultPage;

                m_tabViewPages.Add(p);
            }
        }

        public void InitializeButtons(bool p_isLicenseActivated)
        {
            foreach (LauncherAction action in m_actions)
            {
                // Enabled when the license is active or the action needs none: active gives true;
                // inactive and not required gives false == false, which is true; inactive and
                // required gives false.
                bool interactable = p_isLicenseActivated == action.requireLicense || p_isLicenseActivated;

                XRButton button = m_actionView.AddButton(action.name, action.icon);
                button.onClick.AddListener(action.action.Invoke);
                button.SetInteractable(interactable);

                // 5/ L'appearance doit alors être actualisé sur l'objet
                var ui = button.GetComponent<UIControl>();
                // Registers the button's UIControl with the shared appearance, then refreshes it
                // so the theme is applied to this button.
                ui.RegisterAppearance(m_desktopApplication.UIAppearance);
                m_desktopApplication.UIAppearance.RefreshTheme(ui);
                
                // Kept so SetInteractableButtonFromLicence can recompute this button's state
                // later.
                m_buttonsLicense.Add(new XRButtonLicense(button, action.requireLicense));
            }

        }

        public void SetInteractableButtonFromLicence(XRButtonLicense p_button, bool p_isLicenseActivated)
        {
            bool interactable = p_isLicenseActivated == p_button.requireLicense || p_isLicenseActivated;
            p_button.button.SetInteractable(interactable);
        }

        public struct XRButtonLicense
        {
            public XRButton button;
            public bool requireLicense;

            public XRButtonLicense(XRButton p_button, bool p_requireLicence)
            {
                button = p_button;
                requireLicense = p_requireLicence;
            }
        }

        [System.Serializable]
        protected struct LauncherAction
        {
            public string name;
            public Sprite icon;
            public UnityEvent action;
            public bool requireLicense;
        }

        [System.Serializable]
        protected struct LauncherPage
        {
            public string name;
            public Sprite icon;
            public TabViewPage prefab;
            public bool defaultPage;
        }
    }
}
