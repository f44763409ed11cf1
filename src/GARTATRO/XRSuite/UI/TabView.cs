/*
 * Builds a tabbed view. Each added page gets a toggle tab in m_tabLayout, joined to m_toggleGroup,
 * and a page instance in m_pageLayout whose visibility follows the tab's on state. Pages are keyed
 * by name and exposed through Pages.
 */
using Battlehub.RTEditor;
using GARTATRO.RuntimeEditor;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace GARTATRO.XRSuite.UI {
    public class TabView : MonoBehaviour{
        [Header("Tab configuration")]
        [SerializeField]
        protected ToggleGroup m_toggleGroup;
        [SerializeField]
        protected TwoColorsToggle m_tabPrefab;
        [SerializeField]
        protected Transform m_tabLayout;
        [Header("Page configuration")]
        [SerializeField]
        protected Transform m_pageLayout;
        private Dictionary<string, TabViewPage> m_pages;
        public IDictionary<string, TabViewPage> Pages => m_pages;

        /// <summary>
        /// AddPage relies on this dictionary, so it must not be called before Start.
        /// </summary>
        private void Start() {
            m_pages = new Dictionary<string, TabViewPage>();
        }

        public TabViewPage AddPage(string p_name, Sprite p_icon, TabViewPage p_pagePrefab) {
            // A repeated name returns the existing page, and p_icon and p_pagePrefab are then
            // ignored.
            if (m_pages.ContainsKey(p_name)) {
                return m_pages[p_name];
            }
            TabViewPage l_page;
            TwoColorsToggle l_tab = Instantiate(m_tabPrefab, m_tabLayout);
            l_tab.SetLeftIcon(p_icon);
            l_tab.SetText(p_name);
            l_tab.group = m_toggleGroup;
            l_page = Instantiate(p_pagePrefab, m_pageLayout);
            // Pages start hidden until their tab turns on. When the group switches to another tab,
            // this one turns off, which calls HidePage.
            l_page.gameObject.SetActive(false);
            l_page.TabButton = l_tab;
            l_tab.onValueChanged.AddListener(delegate (bool p_value) {
                if (p_value) {
                    l_page.ShowPage();
                }
                else {
                    l_page.HidePage();
                }
            });
            m_pages.Add(p_name, l_page);
            return l_page;
        }
    }
}
