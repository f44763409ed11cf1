/*
 * Drives an inspector panel that edits collider settings on the network publisher handlers of one
 * or more selected scene entities. OnActivation resolves the webservice controller, takes one
 * publisher handler per entity, binds the mode, display, pointer and target editors to them, and
 * subscribes to the first handler's ColliderTargets2Changed event until OnDeactivation. The target
 * text and dropdown mirror only the first handler, while the clear and remove buttons act on every
 * handler. Start wires those buttons and resolves the scene controller used when focusing a
 * clicked target.
 */
using Battlehub.RTCommon;
using static Battlehub.Utils.Strong;
using Battlehub.RTEditor;
using GARTATRO.RuntimeEditor;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XRTwin.Data;
using XRTwin.UI.Inspector;
namespace XRTwin
{
    /// <summary>
    /// Inspector for the webservice collider component, allows for modification of component parameters.
    /// </summary>
    public class WSColliderComponent : InspectorEditor
    {
        [SerializeField]
        private XRApplication m_application;
        [SerializeField]
        private Button m_openContextMenu;
        [SerializeField]
        private Button m_removeComponent;
        [SerializeField]
        private ComponentBehaviour m_componentBehaviour;

        [Header("Collider")]
        [SerializeField]
        private GameObject m_collider;
        [SerializeField]
        private StringEditor m_colliderPointer;
        [SerializeField]
        private EnumEditor m_colliderMode;
        [SerializeField]
        private BoolEditor m_colliderDisplay;
        [Header("Targets")]
        [SerializeField]
        private ObjectEditor m_colliderTargets;
        [SerializeField]
        private TMP_Text m_colliderTargetsList;
        [SerializeField]
        private Button m_colliderClearTargetsBtn;
        [SerializeField]
        private Button m_colliderRemoveTargetsBtn;
        [SerializeField]
        private TMP_Dropdown m_colliderTargetsDropdown;

        private SceneObjectController m_scene;
        private SceneEntity[] m_entities;
        /// <summary>
        /// Parallel to m_entities: one publisher handler per entity, in the same order.
        /// </summary>
        private NetworkPublisherHandler[] m_pubHandler;
        private WebserviceController m_webserviceController;

        protected override void OnActivation(System.Collections.Generic.IEnumerable<SceneEntity> p_entities, int p_index = 0)
        {
            // Exact type comparison, so a subclass would not be found; with no match the field is
            // null.
            m_webserviceController = (WebserviceController)m_application.CommandHandlers
                .FirstOrDefault(p_p => p_p.GetType() == typeof(WebserviceController));

            // With an empty selection nothing is bound, and fields from an earlier activation
            // remain.
            SceneEntity[] entities = p_entities as SceneEntity[] ?? p_entities.ToArray();
            if (entities.Length > 0)
            {
                m_entities = entities.ToArray();
                m_pubHandler = m_entities.Select(p_sceneEntity => p_sceneEntity.NetworkPublisherHandler).ToArray();
                // Unlike the other editors, the mode editor is given the handler array twice
                // before its member reference.
                m_colliderMode.Init(m_pubHandler, m_pubHandler, MemberInfo((NetworkPublisherHandler p_pubHandler) => p_pubHandler.ColliderMode));
                m_colliderDisplay.Init(m_pubHandler, MemberInfo((NetworkPublisherHandler p_pubHandler) => p_pubHandler.ColliderDisplay));
                m_colliderPointer.Init(m_pubHandler, MemberInfo((NetworkPublisherHandler p_pubHandler) => p_pubHandler.ColliderPointer));
                m_colliderTargets.Init(m_pubHandler, MemberInfo((NetworkPublisherHandler p_pubHandler) => p_pubHandler.ColliderTarget2), null, FocusOnClick);
                // Observing only the first handler matches what the UI shows; the direct call
                // fills the list and dropdown immediately.
                m_pubHandler.First().ColliderTargets2Changed += ColliderTargetsChanged;
                ColliderTargetsChanged();
            }
            ComponentOption op = new(m_application, Feature.WS_COLLIDER, m_openContextMenu);
            m_componentBehaviour.SetMode(true);
        }

        protected override void OnDeactivation()
        {
            m_componentBehaviour.SetMode(false, Theme.Primary);
            // Null only while no activation has supplied entities.
            if (m_pubHandler != null)
            {
                m_pubHandler.First().ColliderTargets2Changed -= ColliderTargetsChanged;
            }
        }

        private void Start()
        {
            // Added once per instance, so each button acts on whatever the latest activation
            // stored.
            m_removeComponent.onClick.AddListener(RemoveComponent);
            m_colliderClearTargetsBtn.onClick.AddListener(ClearColliderTargets);
            m_colliderRemoveTargetsBtn.onClick.AddListener(RemoveColliderTargets);
            m_scene = IOC.Resolve<SceneObjectController>();
        }

        private void OnDestroy()
        {
            m_removeComponent.onClick.RemoveAllListeners();
            m_colliderClearTargetsBtn.onClick.RemoveAllListeners();
            m_colliderRemoveTargetsBtn.onClick.RemoveAllListeners();
        }

        private void RemoveComponent()
        {
            // Removes the collider component from all entities of the latest non-empty activation
            // together.
            m_webserviceController.RemoveWSCollider(m_entities);
        }

        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            // Restricted state reuses the inactive mode from OnDeactivation; subscriptions are
            // left as they are.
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
            // Non-Transform values are ignored; the entity comes from the transform's game object
            // and is focused via the controller from Start.
            if (p_object is Transform mob)
            {
                SceneEntity entity = m_application.DataModel.GetEntityFromObject(mob.gameObject);
                m_scene.Focus(entity, true);
            }
        }

        private void ClearColliderTargets()
        {
            // Clears every selected handler, not only the first one whose targets are shown.
            foreach (NetworkPublisherHandler pubHandler in m_pubHandler)
            {
                pubHandler.ColliderClearTargets2();
            }
        }

        private void RemoveColliderTargets()
        {
            // The dropdown index comes from the first handler's list; the target it names is
            // looked up in each handler's own list and removed where present.
            System.Collections.Generic.List<string> shownTargets = m_pubHandler.First().ColliderTargets2;
            // Example: an empty first list has Count 0, so the default value 0 returns here.
            if (m_colliderTargetsDropdown.value >= shownTargets.Count)
            {
                return;
            }
            string target = shownTargets[m_colliderTargetsDropdown.value];
            foreach (NetworkPublisherHandler pubHandler in m_pubHandler)
            {
                // Example: first handler lists X, Y and value 0 picks X; a handler holding Y, X
                // removes index 1, one without X is skipped. Only the first copy of a duplicate
                // goes per click.
                int targetIndex = pubHandler.ColliderTargets2.IndexOf(target);
                if (targetIndex >= 0)
                {
                    pubHandler.ColliderRemoveTarget2(targetIndex);
                }
            }
        }

        private void ColliderTargetsChanged()
        {
            m_colliderTargetsList.text = m_pubHandler.First().ColliderTarget2List;
            System.Collections.Generic.List<string> colliderTargets = m_pubHandler.First().ColliderTargets2;

            // Kept in list order so the dropdown value indexes the first handler's
            // ColliderTargets2 directly, as RemoveColliderTargets expects.
            System.Collections.Generic.List<TMP_Dropdown.OptionData> targetsList = new();
            foreach (string i in colliderTargets)
            {
                targetsList.Add(new TMP_Dropdown.OptionData(i));
            }
            m_colliderTargetsDropdown.options = targetsList;
        }
    }

}
