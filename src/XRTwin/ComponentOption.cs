/*
 * Wires a button to open the context menu for one feature of the selected entity. The button is
 * hooked up only when exactly one entity is selected at construction; otherwise it is made
 * non-interactable.
 */
using GARTATRO.RuntimeEditor;
using System;
using UnityEngine.UI;
using XRTwin.Data;
using System.Linq;
using Battlehub.RTCommon;

namespace XRTwin
{
    public class ComponentOption
    {
        private readonly Feature m_feature;
        private readonly XRApplication m_application;
        private readonly IContextMenu m_menu;

        public ComponentOption(XRApplication p_application, Feature p_feature, Button p_openContextMenu)
        {
            m_menu = IOC.Resolve<IContextMenu>();

            m_application = p_application;
            m_feature = p_feature;

            if (m_application.DataModel.Selection.Entities.Count() == 1)
            {
                p_openContextMenu.onClick.AddListener(Open);
                return;
            }
            p_openContextMenu.interactable = false;
        }

        private void Open()
        {
            // The selection is read again on each click, so the entity used is whichever one is
            // first at that moment.
            SceneEntity l_entity = m_application.DataModel.Selection.Entities.First();
            var l_options = m_application.DataModel.ContextMenuOption(l_entity, m_feature);
            m_menu.Open(l_options.ToArray());
        }
    }
}
