// Stand-in for Battlehub's runtime editor, namespace Battlehub.Utils: value animations (from, to, duration,
// easing) run by whoever steps them, the read-only inspector attribute, strong member names, the cursor set on
// behalf of an owner.
using System;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;

namespace Battlehub.Utils
{
    /// <summary>
    /// Holds value animations that move only when a caller passes elapsed seconds to Step, which
    /// adds deltaTime/Duration to T (or jumps to 1 when Duration is zero or less), clamps it, and
    /// hands the eased, interpolated value to the callback. Alongside them are a cursor setter that
    /// only its last owner can reset, and helpers that read a MemberInfo from a lambda after
    /// unwrapping a conversion.
    /// </summary>
    public delegate void AnimationCallback<TObj, TValue>(TObj target, TValue value, float t, bool completed);

    public interface IAnimationInfo
    {
        float Duration { get; }
        float T { get; set; }
        bool InProgress { get; }
        void Abort();
        void Step(float deltaTime);
    }

    /// <summary>An animation of a value from From to To over Duration seconds; Step moves it on.</summary>
    public abstract class AnimationInfo<TObj, TValue> : IAnimationInfo
    {
        public static float EaseLinear(float t) { return t; }
        public static float EaseInQuad(float t) { return t * t; }
        public static float EaseOutQuad(float t) { return t * (2 - t); }
        public static float EaseInOutQuad(float t) { return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t; }

        readonly Func<float, float> m_easing;
        readonly AnimationCallback<TObj, TValue> m_callback;
        float m_t;

        public TObj Target { get; private set; }
        public TValue From { get; private set; }
        public TValue To { get; private set; }
        public float Duration { get; private set; }
        public bool InProgress => m_t < 1;
        public float T
        {
            get => m_t;
            set
            {
                m_t = Mathf.Clamp01(value);
                m_callback?.Invoke(Target, Lerp(From, To, m_easing(m_t)), m_t, m_t >= 1);
            }
        }

        protected AnimationInfo(TValue from, TValue to, float duration, Func<float, float> easingFunction, AnimationCallback<TObj, TValue> callback, TObj target)
        {
            From = from; To = to; Duration = duration; m_easing = easingFunction ?? EaseLinear; m_callback = callback; Target = target;
        }

        protected abstract TValue Lerp(TValue from, TValue to, float t);
        public void Abort() { m_t = 1; }
        public void Step(float deltaTime) { if (InProgress) T = Duration <= 0 ? 1 : m_t + deltaTime / Duration; }
    }

    public class FloatAnimationInfo : AnimationInfo<object, float>
    {
        public FloatAnimationInfo(float from, float to, float duration, Func<float, float> easingFunction, AnimationCallback<object, float> callback, object target = null)
            : base(from, to, duration, easingFunction, callback, target) { }
        protected override float Lerp(float from, float to, float t) { return from + (to - from) * t; }
    }

    public class Vector3AnimationInfo : AnimationInfo<object, Vector3>
    {
        public Vector3AnimationInfo(Vector3 from, Vector3 to, float duration, Func<float, float> easingFunction, AnimationCallback<object, Vector3> callback, object target = null)
            : base(from, to, duration, easingFunction, callback, target) { }
        protected override Vector3 Lerp(Vector3 from, Vector3 to, float t) { return Vector3.Lerp(from, to, t); }
    }

    public class Vector2AnimationInfo : AnimationInfo<object, Vector2>
    {
        public Vector2AnimationInfo(Vector2 from, Vector2 to, float duration, Func<float, float> easingFunction, AnimationCallback<object, Vector2> callback, object target = null)
            : base(from, to, duration, easingFunction, callback, target) { }
        protected override Vector2 Lerp(Vector2 from, Vector2 to, float t) { return Vector2.Lerp(from, to, t); }
    }

    /// <summary>The cursor, set on behalf of an owner: only the owner that set it last resets it.</summary>
    public class CursorHelper
    {
        object m_owner;

        public void SetCursor(object owner, Texture2D texture) { SetCursor(owner, texture, Vector2.zero, CursorMode.Auto); }

        public void SetCursor(object owner, Texture2D texture, Vector2 hotspot, CursorMode mode = CursorMode.Auto)
        {
            m_owner = owner;
            Cursor.SetCursor(texture, hotspot, mode);
        }

        public void ResetCursor(object owner)
        {
            if (m_owner != owner) return;
            m_owner = null;
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }

    /// <summary>Shows a serialized field as read-only in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : PropertyAttribute { }

    /// <summary>Member infos from lambdas, without strings.</summary>
    public static class Strong
    {
        public static MemberInfo MemberInfo<T, TValue>(Expression<Func<T, TValue>> expression)
        {
            Expression body = expression.Body is UnaryExpression u ? u.Operand : expression.Body;
            return ((MemberExpression)body).Member;
        }
        public static PropertyInfo PropertyInfo<T, TValue>(Expression<Func<T, TValue>> expression)
        {
            return (PropertyInfo)MemberInfo(expression);
        }
        public static MethodInfo MethodInfo<T>(Expression<Action<T>> expression)
        {
            return ((MethodCallExpression)expression.Body).Method;
        }
    }

    /// <summary>The cursors the editor knows, such as the one of a drag that can't be dropped here.</summary>
    public enum KnownCursor { Default, InvalidDrag }
}
