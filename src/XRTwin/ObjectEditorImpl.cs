/*
 * Connects the object editor's drag-and-drop to scene entities, installing GetObjectType and Load
 * as the editor's handlers on enable. GetObjectType accepts a dragged SceneEntity only if its
 * entity type fits the allowed flags and, when exclusion is on, it is not in the current
 * selection. It then reports the member's type if the entity's scene object carries that
 * component, otherwise GameObject. Load turns the dropped entity into that component or the
 * GameObject itself.
 */
using GARTATRO.RuntimeEditor;
using System;
using System.Linq;
using UnityEngine;
using XRTwin.Data;

namespace XRTwin
{
    public class ObjectEditorImpl : MonoBehaviour
    {
        [SerializeField]
        XRApplication m_xrApplication;
        [SerializeField]
        private EntityType m_entityType;

        [SerializeField]
        private bool m_excludeCurrent;
        [SerializeField]
        ObjectEditor m_objectEditor;

        private void OnEnable()
        {
            // The handlers are reassigned on every enable, replacing whatever the editor held
            // before.
            m_objectEditor.LoadObject = new ObjectEditor.LoadObjectHandler(Load);
            m_objectEditor.GetObjectType = new ObjectEditor.GetObjectTypeHandler(GetObjectType);
        }

        Type ToType(GameObject p_go, Type p_memberInfoType)
        {
            Type l_type;
            // Falls back to GameObject when the member type is not a Component and also when the
            // object lacks that component. For example, a Rigidbody member on an object without
            // one yields GameObject.
            if (typeof(Component).IsAssignableFrom(p_memberInfoType) && p_go.GetComponent(p_memberInfoType) != null)
            {
                l_type = p_memberInfoType;
            }
            else
            {
                l_type = typeof(GameObject);
            }
            return l_type;
        }

        public Type GetObjectType(object p_dragObject, Type p_memberInfoType)
        {
            // Stays null unless the dragged object is an accepted SceneEntity.
            Type l_type = null;
            if (m_excludeCurrent)
            {
                // HasFlag is true when every bit of the entity's type is set in the allowed mask,
                // so an entity type of zero always passes.
                if (p_dragObject is SceneEntity l_sceneEntity && m_xrApplication.DataModel.Selection.Entities.All(p_data => p_data != l_sceneEntity) && m_entityType.HasFlag(l_sceneEntity.EntityType))
                {
                    GameObject l_go = l_sceneEntity.ScenePart;
                    l_type = ToType(l_go, p_memberInfoType);
                }
            }
            else
            {
                if (p_dragObject is SceneEntity l_sceneEntity && m_entityType.HasFlag(l_sceneEntity.EntityType))
                {
                    GameObject l_go = l_sceneEntity.ScenePart;
                    l_type = ToType(l_go, p_memberInfoType);
                }
            }
            return l_type;
        }

        public UnityEngine.Object Load(object p_dragObject, Type p_memberInfoType)
        {
            if (p_dragObject is RigidBodyEntity l_rbEntity)
            {
                return GetGameObjectOrComponent(l_rbEntity.ScenePart, p_memberInfoType);
            }

            if (p_dragObject is SceneEntity l_entity)
            {
                return GetGameObjectOrComponent(l_entity.ScenePart, p_memberInfoType);
            }
            return null;
        }

        private UnityEngine.Object GetGameObjectOrComponent(GameObject p_go, Type p_memberInfoType)
        {
            if (p_memberInfoType == typeof(GameObject))
            {
                return p_go;
            }
            else
            {
                // Unlike ToType, a missing component here still returns the GameObject rather than
                // failing.
                UnityEngine.Component l_component = p_go.GetComponent(p_memberInfoType);
                if (l_component != null) { return l_component; }
                return p_go;
            }
        }
    }
}
