/*
 * Inspector panel for the part source feature of the selected scene entities. OnActivation stores
 * the activation index, the entities and each entity's PartSourceHandler, then binds the
 * copy-count editor to all of those handlers. RemoveComponent later uses the stored index and
 * entities to drop the feature through the rigid-body manager. Activation, deactivation and
 * restriction changes switch the shared component behaviour between its active look and its dark,
 * inactive look.
 */
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using Battlehub.Utils;
using GARTATRO.RuntimeEditor;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using XRTwin.Data;
using XRTwin.UI.Inspector;

namespace XRTwin
{
    public class PartSourceComponent : InspectorEditor
    {
        SceneObjectController m_scene;
        GARTATRO.RuntimeEditor.MainWindow m_editor;

        [SerializeField] private XRApplication m_application;

        [SerializeField] private UnityEngine.UI.Button m_openContextMenu;
        [SerializeField] private Button m_removeComponent;

        private int m_index;

        [SerializeField] Battlehub.RTEditor.IntEditor m_duplicateNumCopies;

        [SerializeField] GARTATRO.RuntimeEditor.ComponentBehaviour m_componentBehaviour;


        SceneEntity[] m_entities;
        PartSourceHandler[] m_sourceHandler;
        #region contextInspector
        protected override void OnActivation(IEnumerable<SceneEntity> p_entities, int p_index)
        {
            // An input that already is an Entity array is reused as it is; any other sequence is
            // copied once with ToArray.
            Entity[] l_entities = (object)p_entities as Entity[] ?? p_entities.ToArray();
            // With no entities the fields keep the values from the previous activation, so a later
            // removal still acts on those.
            if (l_entities.Length > 0)
            {
                m_index = p_index;
                m_entities = l_entities.Cast<SceneEntity>().ToArray();
                m_sourceHandler = m_entities.Select(p_sceneEntity => p_sceneEntity.PartSourceHandler).ToArray();

                // One editor is bound to the DuplicateNumCopies member of every stored handler at
                // once, with its limits taken from the handlers.
                m_duplicateNumCopies.Init(m_sourceHandler, Strong.MemberInfo<PartSourceHandler, int>(p_sourceHandle => p_sourceHandle.DuplicateNumCopies), name: string.Empty, setLimitsFromTargetObject: true);
            }

            ComponentOption l_componentOption = new ComponentOption(m_application, Data.Feature.PART_SOURCE, m_openContextMenu);
            m_componentBehaviour.SetMode(true);
        }

        #endregion
        #region UIEvents
        private void Start()
        {
            m_removeComponent.onClick.AddListener(RemoveComponent);

            m_scene = IOC.Resolve<SceneObjectController>();
            m_editor = IOC.Resolve<GARTATRO.RuntimeEditor.MainWindow>();

        }
        private void OnDestroy()
        {
            m_removeComponent.onClick.RemoveAllListeners();
        }
        #endregion

        #region Features

        private void RemoveComponent()
        {
            // Uses the index and entities saved by the most recent OnActivation that received at
            // least one entity.
            m_application.DataModel.Managers.RigidBodies.RemoveFeature(m_index, m_entities, Data.Feature.PART_SOURCE);
        }
        #endregion
        protected override void OnDeactivation()
        {
            m_componentBehaviour.SetMode(false, Theme.Dark);
        }

        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            if (p_isRestricted)
            {
                m_componentBehaviour.SetMode(false, Theme.Dark);
            }
            else
            {
                m_componentBehaviour.SetMode(true);
            }
        }
    }
}
