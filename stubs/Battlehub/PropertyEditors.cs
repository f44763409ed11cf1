// Stand-in for Battlehub's runtime editor, namespace Battlehub.RTEditor: the inspector's property editors. An editor
// is bound to a member (field or property) of one or more targets; it reads the member, writes a new value to every
// target and calls the caller's callbacks. The input widgets are plain state; no drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Battlehub.Utils;
using TMPro;
using UnityEngine;

namespace Battlehub.RTEditor
{
    public delegate void PropertyEditorCallback();

    /// <summary>A field of the inspector bound to a member of its targets.</summary>
    public abstract class PropertyEditor : MonoBehaviour
    {
        protected object[] m_targets = new object[0];
        protected object[] m_accessors = new object[0];
        protected MemberInfo m_memberInfo;
        protected PropertyEditorCallback m_beforeChange, m_valueChanged, m_endEdit, m_lateValueApplied, m_selectionChanged;
        protected Action<object, object> m_eraseTargetCallback;
        protected bool m_setLimitsFromTargetObject;

        public string Label { get; protected set; }
        public bool EnableUndo { get; protected set; }
        public bool WrapUndo { get; protected set; }
        public bool IsInteractable { get; protected set; } = true;
        public Color StateColor { get; protected set; } = Color.white;
        public MemberInfo MemberInfo => m_memberInfo;
        public Type MemberInfoType => m_memberInfo is PropertyInfo p ? p.PropertyType : (m_memberInfo as FieldInfo)?.FieldType;
        public object Target => m_targets.FirstOrDefault();
        public object[] Targets => m_targets;
        public object[] Accessors => m_accessors;

        public void Init(object target, MemberInfo memberInfo, string label = null, bool enableUndo = true, PropertyEditorCallback beforeChange = null,
            PropertyEditorCallback valueChanged = null, PropertyEditorCallback onEndEdit = null, PropertyEditorCallback onLateValueApplied = null,
            string name = null, bool setLimitsFromTargetObject = false)
        {
            Init(target, target, memberInfo, null, label ?? name, beforeChange, valueChanged, onEndEdit, enableUndo, onLateValueApplied, setLimitsFromTargetObject: setLimitsFromTargetObject);
        }

        public void Init(object target, object accessor, MemberInfo memberInfo, Action<object, object> eraseTargetCallback = null, string label = null,
            PropertyEditorCallback beforeChange = null, PropertyEditorCallback valueChanged = null, PropertyEditorCallback onEndEdit = null, bool enableUndo = true,
            PropertyEditorCallback onLateValueApplied = null, PropertyEditorCallback selectionChanged = null, bool wrapUndo = false, string name = null,
            bool setLimitsFromTargetObject = false)
        {
            m_targets = ToArray(target);
            m_accessors = ToArray(accessor);
            m_memberInfo = memberInfo;
            m_eraseTargetCallback = eraseTargetCallback;
            Label = label ?? name ?? memberInfo?.Name;
            m_beforeChange = beforeChange;
            m_valueChanged = valueChanged;
            m_endEdit = onEndEdit;
            m_lateValueApplied = onLateValueApplied;
            m_selectionChanged = selectionChanged;
            EnableUndo = enableUndo;
            WrapUndo = wrapUndo;
            m_setLimitsFromTargetObject = setLimitsFromTargetObject;
            Reload();
        }

        /// <summary>The lambda forms: the member is named by an expression on the targets' type.</summary>
        public void Init<TTarget, TMember>(TTarget[] targets, Expression<Func<TTarget, TMember>> member, string label = null, bool enableUndo = true,
            PropertyEditorCallback onEndEdit = null, PropertyEditorCallback onLateValueApplied = null)
        {
            Init(targets, targets, Strong.MemberInfo(member), null, label, null, null, onEndEdit, enableUndo, onLateValueApplied);
        }

        public void Init<TTarget, TMember>(TTarget[] targets, TTarget[] accessors, Expression<Func<TTarget, TMember>> member, string label = null,
            PropertyEditorCallback onEndEdit = null, PropertyEditorCallback onLateValueApplied = null)
        {
            Init(targets, accessors, Strong.MemberInfo(member), null, label, null, null, onEndEdit, true, onLateValueApplied);
        }

        static object[] ToArray(object target)
        {
            if (target == null) return new object[0];
            if (target is IEnumerable e && !(target is string)) return e.Cast<object>().ToArray();
            return new[] { target };
        }

        /// <summary>Reads the member of one accessor.</summary>
        protected object ReadMember(object accessor)
        {
            if (accessor == null) return null;
            return m_memberInfo is PropertyInfo p ? p.GetValue(accessor, null) : (m_memberInfo as FieldInfo)?.GetValue(accessor);
        }

        /// <summary>Writes the member of one accessor, converting a number to the member's type.</summary>
        protected void WriteMember(object accessor, object value)
        {
            if (accessor == null || m_memberInfo == null) return;
            Type type = MemberInfoType;
            if (value != null && !type.IsInstanceOfType(value) && value is IConvertible && typeof(IConvertible).IsAssignableFrom(type) && !type.IsEnum)
                value = Convert.ChangeType(value, type);
            if (m_memberInfo is PropertyInfo p) p.SetValue(accessor, value, null);
            else ((FieldInfo)m_memberInfo).SetValue(accessor, value);
        }

        /// <summary>True when the targets' values of the member differ.</summary>
        public bool HasMixedValues()
        {
            return m_accessors.Select(ReadMember).Distinct().Skip(1).Any();
        }

        public virtual void SetState(bool isInteractable) { IsInteractable = isInteractable; }
        public virtual void SetState(bool isInteractable, Color color) { IsInteractable = isInteractable; StateColor = color; }

        /// <summary>Shows the targets' current value again.</summary>
        public abstract void Reload();

        public void EndEdit(bool raiseCallback = true)
        {
            if (raiseCallback) m_endEdit?.Invoke();
        }
    }

    /// <summary>An editor of a member of type T.</summary>
    public abstract class PropertyEditor<T> : PropertyEditor
    {
        protected static T ToT(object value)
        {
            if (value == null) return default(T);
            if (value is T t) return t;
            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>The value of one target (index), or of the first one (index below zero).</summary>
        public T GetValue(int index = -1)
        {
            if (m_accessors.Length == 0) return default(T);
            return ToT(ReadMember(m_accessors[index < 0 ? 0 : index]));
        }

        /// <summary>Writes the value to one target (index), or to all of them (index below zero).</summary>
        public virtual void SetValue(T value, int index = -1)
        {
            m_beforeChange?.Invoke();
            if (index < 0) foreach (object accessor in m_accessors) WriteMember(accessor, value);
            else WriteMember(m_accessors[index], value);
            m_valueChanged?.Invoke();
            SetInputField(value);
            m_lateValueApplied?.Invoke();
        }

        public override void Reload() { SetInputField(GetValue()); }

        /// <summary>Shows a value in the editor's input.</summary>
        protected virtual void SetInputField(T value) { }
    }

    /// <summary>The options of a drop-down editor: labels and their values.</summary>
    public class RangeOptions
    {
        public class Option
        {
            public string Text { get; set; }
            public object Value { get; set; }
            public Option(string text, object value) { Text = text; Value = value; }
        }
    }

    /// <summary>An editor that picks its value among Options with a drop-down.</summary>
    public class OptionsEditor<T> : PropertyEditor<T>
    {
        [SerializeField] protected TMP_Dropdown m_input;
        [SerializeField] protected TMP_Text m_mixedValuesIndicator;
        RangeOptions.Option[] m_options = new RangeOptions.Option[0];

        /// <summary>The choices, which the drop-down lists once they are given.</summary>
        public RangeOptions.Option[] Options
        {
            get { return m_options; }
            set
            {
                m_options = value;
                if (m_input == null) return;
                m_input.ClearOptions();
                m_input.AddOptions(m_options.Select(o => o.Text).ToList());
            }
        }

        protected virtual void Awake() { if (m_input != null) m_input.onValueChanged.AddListener(OnValueChanged); }

        protected override void SetInputField(T value)
        {
            if (m_input == null) return;
            m_input.ClearOptions();
            m_input.AddOptions(Options.Select(o => o.Text).ToList());
            int index = Array.FindIndex(Options, o => Equals(o.Value, value));
            if (index >= 0) m_input.SetValueWithoutNotify(index);
        }

        protected T ToValue(int index) { return ToT(Options[index].Value); }

        protected virtual void OnValueChanged(int index)
        {
            SetValue(ToValue(index));
            EndEdit(true);
        }
    }

    /// <summary>Picks an enum member; a pick is told to the selection's callback.</summary>
    public class EnumEditor : PropertyEditor<Enum>
    {
        [SerializeField] protected TMP_Dropdown m_input;
        protected override void SetInputField(Enum value)
        {
            if (m_input == null || value == null) return;
            string[] names = Enum.GetNames(value.GetType());
            m_input.ClearOptions();
            m_input.AddOptions(names.ToList());
            m_input.SetValueWithoutNotify(Array.IndexOf(names, value.ToString()));
        }
        protected virtual void Awake()
        {
            if (m_input != null) m_input.onValueChanged.AddListener(i =>
            {
                SetValue((Enum)Enum.Parse(MemberInfoType, m_input.options[i].text));
                m_selectionChanged?.Invoke();
                EndEdit(true);
            });
        }
    }

    /// <summary>Edits an integer; a typed number is written on end edit.</summary>
    public class IntEditor : PropertyEditor<int>
    {
        [SerializeField] protected TMP_InputField m_input;
        protected virtual void Awake()
        {
            if (m_input != null) m_input.onEndEdit.AddListener(text =>
            {
                if (!int.TryParse(text, out int value)) { Reload(); return; }
                SetValue(value);
                EndEdit(true);
            });
        }
        protected override void SetInputField(int value) { if (m_input != null) m_input.SetTextWithoutNotify(value.ToString()); }
    }
}
