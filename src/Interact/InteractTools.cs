/*
 * Static helpers for asset, undo, dialog, progress-bar, label and spline-callback calls; here
 * every method except UndoableAddComponent returns without effect.
 */
using System;
using UnityEngine;

namespace Interact
{
    public static class InteractTools
    {
        public static void SaveAsset(UnityEngine.Object p_object) {}
        
        public static void RegisterCreatedObjectUndo(UnityEngine.Object p_object, string p_name) {}

        public static void RegisterObjectUndo(UnityEngine.Object p_object, string p_name) {}

        /// <summary>
        /// Adds the component straight through GameObject.AddComponent and returns it, with no undo
        /// record made here.
        /// </summary>
        public static Component UndoableAddComponent(GameObject p_gameObject, Type p_type) => p_gameObject.AddComponent(p_type);

        public static void ClearProgressBar() {}

        public static void DisplayDialog(string p_title, string p_msg, string p_ok) {}
        
        public static void RegisterToSplineModification(Action<UnityEngine.Splines.Spline> p_actionToRegister) {}

        public static void UnregisterToSplineModification(Action<UnityEngine.Splines.Spline> p_actionToUnregister) {}

        public static void DisplayProgressBar(float p_value) {}

        public static void Label(Vector3 p_position, string p_text, GUIStyle p_style = null) {}

        /// <summary>
        /// Always returns false, whatever folder and name are passed.
        /// </summary>
        public static bool DeleteAsset(string p_subfolder, string p_assetName) { return false; }
    }
}
