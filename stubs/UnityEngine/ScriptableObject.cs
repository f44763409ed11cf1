// Stand-in for the Unity engine: ScriptableObject, a data object; CreateInstance sends Awake and OnEnable.
using System;
using System.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.SendCreationMessages();
            return so;
        }
        public static ScriptableObject CreateInstance(string className)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .FirstOrDefault(t => (t.Name == className || t.FullName == className) && typeof(ScriptableObject).IsAssignableFrom(t));
            if (type == null) { Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name."); return null; }
            return CreateInstance(type);
        }

        internal void SendCreationMessages()
        {
            PlayerLoop.Send(this, "Awake");
            PlayerLoop.Send(this, "OnEnable");
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            PlayerLoop.Send(this, "OnDisable");
            PlayerLoop.Send(this, "OnDestroy");
            MarkDestroyed();
        }
    }
}
