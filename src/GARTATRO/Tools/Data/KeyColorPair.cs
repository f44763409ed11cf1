/*
 * Serializable key and value pairs, so lists of them can be edited in the Unity inspector: a
 * string key, or a UI Graphic, mapped to a color, game object, graphic or selectable, used as
 * simple lookup tables.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.Tools.Data 
{
    [Serializable]
    public struct GraphicColorPair
    {
        public Graphic key;
        public Color value;
    }

    [Serializable]
    public struct KeyColorPair
    {
        public string key;
        public Color value;
    }

    [Serializable]
    public struct KeyGameObjectPair
    {
        public string key;
        public GameObject value;
    }

    [Serializable]
    public struct KeyGraphicPair
    {
        public string key;
        public Graphic value;
    }

    [Serializable]
    public struct KeySelectablePair
    {
        public string key;
        public Selectable value;
    }
}
