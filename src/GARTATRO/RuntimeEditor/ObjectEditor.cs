using Battlehub.RTEditor;
using Battlehub.Utils;
using System;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Edits an object reference of the inspected objects: an object dropped on it is typed by GetObjectType
    /// (null refuses it) and loaded by LoadObject; a click hands the current value to focusOnClick.
    /// </summary>
    public class ObjectEditor : PropertyEditor<UnityEngine.Object>
    {
        public delegate UnityEngine.Object LoadObjectHandler(object p_dragObject, Type p_memberInfoType);
        public delegate Type GetObjectTypeHandler(object p_dragObject, Type p_memberInfoType);

        public LoadObjectHandler LoadObject;
        public GetObjectTypeHandler GetObjectType;
        private Action<object> m_focusOnClick;

        public void Init(object p_target, MemberInfo p_memberInfo, string name = null, Action<object> focusOnClick = null, bool setLimitsFromTargetObject = false)
        {
            m_focusOnClick = focusOnClick;
            Init(p_target, p_target, p_memberInfo, null, name, setLimitsFromTargetObject: setLimitsFromTargetObject);
        }

        public void Init<TTarget, TMember>(TTarget[] p_targets, Expression<Func<TTarget, TMember>> p_member, string name = null, Action<object> focusOnClick = null)
        {
            Init(p_targets, Strong.MemberInfo(p_member), name, focusOnClick);
        }

        /// <summary>Takes a dropped object when its type is accepted; false when it is refused.</summary>
        public bool Drop(object p_dragObject)
        {
            Type l_type = GetObjectType != null ? GetObjectType(p_dragObject, MemberInfoType) : (p_dragObject as UnityEngine.Object)?.GetType();
            if (l_type == null) return false;
            UnityEngine.Object l_object = LoadObject != null ? LoadObject(p_dragObject, l_type) : p_dragObject as UnityEngine.Object;
            if (l_object == null) return false;
            SetValue(l_object);
            EndEdit(true);
            return true;
        }

        public void Click()
        {
            m_focusOnClick?.Invoke(GetValue());
        }

        /// <summary>Clears the reference of every target.</summary>
        public void Remove()
        {
            SetValue(null);
            EndEdit(true);
        }
    }
}
