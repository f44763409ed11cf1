using System;
using System.Collections.Generic;
using UnityEngine;

namespace GARTATRO.XRSuite.UI
{
    /// <summary>An entry of a library: its image and label, and whether the library dialog shows it.</summary>
    [Serializable]
    public class LibraryDescriptor
    {
        public bool m_showInDialog = true;
        public Sprite m_image;
        public string m_label;
    }

    /// <summary>A list of entries that a library dialog lets the user pick from.</summary>
    public class Library : ScriptableObject
    {
        [SerializeField] private List<LibraryDescriptor> m_libraryItems = new List<LibraryDescriptor>();

        public IEnumerable<LibraryDescriptor> LibraryItem => m_libraryItems;
    }
}
