/*
 * Lists navigation software choices and a serializable entry pairing one with a name, icon and
 * controls object.
 */
using System;
using UnityEngine;

namespace XRTwin.Settings
{
    public enum NavigationSoftware
    {
        UNITY,
        CATIA,
        INVENTOR,
        REVIT,
        SOLIDWORKS,
        SKETCHUP
    }

    /// <summary>
    /// Serializable so Unity can store and edit these fields.
    /// </summary>
    [Serializable]
    public struct NavigationDatas
    {
        [SerializeField] public string Name;
        [SerializeField] public NavigationSoftware NavigationSoftware;
        [SerializeField] public Sprite Icon;
        [SerializeField] public GameObject ControlsDetails;
    }
}
