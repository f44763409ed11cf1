// Stand-in for the Unity engine: LayerMask and the layer names: Unity's built-in layers, and the project's own
// layers, which take the user slots (8 on) in the order the code first names them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        static readonly List<string> s_Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            if (!s_Names.Contains(layerName) && s_Names.Count < 32) s_Names.Add(layerName);
            return s_Names.IndexOf(layerName);
        }
    }
}
