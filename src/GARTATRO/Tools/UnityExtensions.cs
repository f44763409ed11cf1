/*
 * Small Unity helpers: recenter a camera on a screen rectangle, replace an event's listeners with
 * a single action, run an action on every MonoBehaviour of a given type, and free unused assets on
 * iOS only.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using System;

namespace GARTATRO.Tools
{
    public static class UnityExtensions
    {
        /// <summary>
        /// Moves the camera by the world offset between the screen center and rect's center at
        /// depth dist, so whatever was under rect's center ends up under the screen center. dist
        /// matters for perspective cameras.
        /// </summary>
        public static void Center(this Camera self, Rect rect, float dist)
        {
            Vector3 oldCenter = self.ScreenToWorldPoint(self.pixelRect.center.ToV3(dist));
            Vector3 newCenter = self.ScreenToWorldPoint(rect.center.ToV3(dist));
            self.transform.position += newCenter - oldCenter;
        }

        public static void SetListener(this UnityEvent self, UnityAction action)
        {
            // RemoveAllListeners removes only listeners added from code, so listeners set in the
            // Inspector still fire.
            self.RemoveAllListeners();
            self.AddListener(action);
        }

        public static void SetListener<T>(this UnityEvent<T> self, UnityAction<T> action)
        {
            self.RemoveAllListeners();
            self.AddListener(action);
        }

        public static void ExecuteOnAll<T> (bool enabledOnly, Action<T> action)
        {
            // FindObjectsOfTypeAll also returns inactive objects and loaded assets such as
            // prefabs, not only scene instances.
            var scriptOnScene = Resources.FindObjectsOfTypeAll<MonoBehaviour>();
            // With enabledOnly false, every script found is passed to the action; OfType lets T be
            // an interface.
            scriptOnScene.Where(t => !enabledOnly || t.enabled).OfType<T>().ToList().ForEach(action);
        }

        public static void UnloadUnusedAssets()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
                Resources.UnloadUnusedAssets();
        }

    }
}
