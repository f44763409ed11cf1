/*
 * Two serializable data holders describe windows: WindowDescriptor keeps an icon, header, content
 * prefab, a window limit and a creation count, and CustomWindowDescriptor attaches one to a type
 * name.
 */
using System;
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using Battlehub.Utils; 
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    [Serializable]
    public class WindowDescriptor
    {
        public Sprite m_icon;
        public string m_header;
        public GameObject m_contentPrefab;
        public int m_maxWindows = 1;
        [ReadOnly]
        public int m_created = 0;
    }

    [Serializable]
    public class CustomWindowDescriptor
    {
        public string m_typeName;
        public bool m_isDialog;
        public WindowDescriptor m_descriptor;
    }
}
