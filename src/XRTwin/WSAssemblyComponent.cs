/*
 * Drives an inspector panel that edits assembly settings on the network subscriber handlers of one
 * or more selected scene entities. OnActivation resolves the webservice controller, takes one
 * handler per entity, binds the pointer, scale, offset, tolerance and target editors to them, and
 * subscribes to the first handler's target-change event, which OnDeactivation removes. The target
 * text and dropdown mirror only the first handler, while the clear and remove buttons act on every
 * handler. Start wires the buttons and resolves the scene controller, so target focusing and
 * button actions depend on it having run.
 */
using Battlehub.RTCommon;
using static Battlehub.Utils.Strong;
using GARTATRO.RuntimeEditor;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XRTwin.Data;
using XRTwin.UI.Inspector;
namespace XRTwin
{
    /// <summary>
    /// Inspector for the webservice assembly component, allows for modification of component parameters.
    /// </summary>
    public class WSAssemblyComponent : InspectorEditor
    {
        [SerializeField]
        private XRApplication m_application;
        [SerializeField]
        private Button m_openContextMenu;
        [SerializeField]
        private Button m_removeComponent;
        [SerializeField]
        private ComponentBehaviour m_componentBehaviour;

        [Header("Assembly")]
        [SerializeField]
        private GameObject m_assembly;
        [SerializeField]
        private StringEditor m_assemblyPointer;
        [SerializeField]
        private FloatEditor m_assemblyScale;
        [SerializeField]
        private FloatEditor m_assemblyOffset;
        [SerializeField]
        private FloatEditor m_assemblyTolerance;
        [SerializeField]
        private ObjectEditor m_assemblyTarget;
        [SerializeField]
        private TMP_Text m_assemblyTargetList;
        [SerializeField]
        private Button m_assemblyClearTargetsBtn;
        [SerializeField]
        private Button m_assemblyRemoveTargetBtn;
        [SerializeField]
        private TMP_Dropdown m_assemblyTargetDropdown;

        private int m_index;
        private SceneObjectController m_scene;
        private SceneEntity[] m_entities;
        /// <summary>
        /// Set together with m_entities in OnActivation, holding the subscriber handler of each
        /// entity in the same order.
        /// </summary>
        private NetworkSubscriberHandler[] m_subHandler;
        private WebserviceController m_webserviceController;

        /// <summary>
        /// Initializes properties with data from the subscriber handler of the target object.
        /// </summary>
        /// <param name="p_entities">Entities whose subscriber handlers are edited.</param>
        /// <param name="p_index">Index of the assembly component.</param>
        protected override void OnActivation(System.Collections.Generic.IEnumerable<SceneEntity> p_entities, int p_index = 0)
        {
            // The match is on the exact runtime type, so a subclass is not found, and when nothing
            // matches FirstOrDefault yields null.
            m_webserviceController = (WebserviceController)m_application.CommandHandlers
                .FirstOrDefault(p_p => p_p.GetType() == typeof(WebserviceController));

            // Reuses the sequence when it is already an array, so it is not enumerated twice; an
            // empty selection skips all binding and leaves fields from any earlier activation in
            // place.
            SceneEntity[] entities = p_entities as SceneEntity[] ?? p_entities.ToArray();
            if (entities.Length > 0)
            {
                m_index = p_index;
                m_entities = entities.ToArray();
                m_subHandler = m_entities.Select(p_sceneEntity => p_sceneEntity.NetworkSubscriberHandler).ToArray();
                // Each editor gets the whole handler array plus a member reference built from the
                // lambda that names the property it edits.
                m_assemblyPointer.Init(m_subHandler, MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.AssemblyPointer));
                m_assemblyScale.Init(m_subHandler, MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.AssemblyScale));
                m_assemblyOffset.Init(m_subHandler, MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.AssemblyOffset));
                m_assemblyTolerance.Init(m_subHandler, MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.AssemblyTolerance));
                // FocusOnClick is passed in as a callback and acts only on Transform values.
                m_assemblyTarget.Init(m_subHandler, MemberInfo((NetworkSubscriberHandler p_subHandler) => p_subHandler.AssemblyTarget), null, FocusOnClick);
                // Only the first handler's event is observed, matching the UI, which shows that
                // handler's targets; the direct call fills the list and dropdown now instead of
                // waiting for a change.
                m_subHandler.First().AssemblyTargetsChanged += AssemblyTargetsChanged;
                AssemblyTargetsChanged();
            }

            ComponentOption op = new(m_application, Feature.WS_ASSEMBLY, m_openContextMenu);
            m_componentBehaviour.SetMode(true);
        }

        protected override void OnDeactivation()
        {
            m_componentBehaviour.SetMode(false, Theme.Primary);
            // m_subHandler stays null until an activation has at least one entity, so that case
            // skips the unsubscribe.
            if (m_subHandler != null)
            {
                m_subHandler.First().AssemblyTargetsChanged -= AssemblyTargetsChanged;
            }
        }

        private void Start()
        {
            // Listeners are added once per instance, not per activation, so each button acts on
            // whatever the latest activation stored.
            m_removeComponent.onClick.AddListener(RemoveComponent);
            m_assemblyClearTargetsBtn.onClick.AddListener(ClearAssemblyTargets);
            m_assemblyRemoveTargetBtn.onClick.AddListener(RemoveAssemblyTarget);
            m_scene = IOC.Resolve<SceneObjectController>();
        }

        private void OnDestroy()
        {
            m_removeComponent.onClick.RemoveAllListeners();
            m_assemblyClearTargetsBtn.onClick.RemoveAllListeners();
            m_assemblyRemoveTargetBtn.onClick.RemoveAllListeners();
        }

        private void RemoveComponent()
        {
            // Passes every entity of the latest non-empty activation, removing the assembly
            // component from all of them at once.
            m_webserviceController.RemoveWSAssembly(m_entities);
        }

        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            // Restriction reuses the inactive mode from OnDeactivation; the target subscription is
            // unaffected either way.
            if (p_isRestricted)
            {
                m_componentBehaviour.SetMode(false, Theme.Primary);
            }
            else
            {
                m_componentBehaviour.SetMode(true);
            }
        }

        private void FocusOnClick(object p_object)
        {
            // The entity is looked up from the transform's game object and focused through the
            // controller resolved in Start.
            if (p_object is Transform mob)
            {
                SceneEntity entity = m_application.DataModel.GetEntityFromObject(mob.gameObject);
                m_scene.Focus(entity, true);
            }
        }

        /// <summary>
        /// Clears the assembly targets in the subscriber handler.
        /// </summary>
        private void ClearAssemblyTargets()
        {
            foreach (NetworkSubscriberHandler subHandler in m_subHandler)
            {
                subHandler.AssemblyClearTargets();
            }
        }

        /// <summary>
        /// Removes the target, selected in the dropdown, from the assembly targets in the subscriber handler.
        /// </summary>
        private void RemoveAssemblyTarget()
        {
            // The dropdown index comes from the first handler's list; the target it names is
            // looked up in each handler's own list and removed where present.
            System.Collections.Generic.List<string> shownTargets = m_subHandler.First().AssemblyTargets;
            // Guards an index past the end, such as value 0 when the first handler has no targets.
            if (m_assemblyTargetDropdown.value >= shownTargets.Count)
            {
                return;
            }
            string target = shownTargets[m_assemblyTargetDropdown.value];
            foreach (NetworkSubscriberHandler subHandler in m_subHandler)
            {
                // Example: first handler lists A, B and dropdown value 1 picks B; a handler
                // holding B, C removes index 0, one without B is skipped. IndexOf finds the first
                // match only, so duplicates go one per click.
                int targetIndex = subHandler.AssemblyTargets.IndexOf(target);
                if (targetIndex >= 0)
                {
                    subHandler.AssemblyRemoveTarget(targetIndex);
                }
            }
        }

        /// <summary>
        /// Updates the dropdown and list with the new assembly targets.
        /// </summary>
        private void AssemblyTargetsChanged()
        {
            m_assemblyTargetList.text = m_subHandler.First().AssemblyTargetList;
            System.Collections.Generic.List<string> assemblyTargets = m_subHandler.First().AssemblyTargets;

            // Options keep list order so a dropdown position equals an index into the first
            // handler's AssemblyTargets, which RemoveAssemblyTarget relies on.
            System.Collections.Generic.List<TMP_Dropdown.OptionData> targetsList = new();
            foreach (string i in assemblyTargets)
            {
                targetsList.Add(new TMP_Dropdown.OptionData(i));
            }
            m_assemblyTargetDropdown.options = targetsList;
        }
    }
}
