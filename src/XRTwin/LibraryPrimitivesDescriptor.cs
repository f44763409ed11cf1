/*
 * An editor-creatable asset, added through the asset menu, that lists the primitive types chosen
 * in the Inspector. PrimitiveType exposes that serialized list as a read-only enumerable.
 */
using System.Collections.Generic;
using UnityEngine;

using XRTwin.Data;

namespace XRTwin
{
    // Library describing the available primitive types.
    [CreateAssetMenu(fileName = "Library", menuName = "LS/Primitives Item", order = 1)]
    public class LibraryPrimitivesDescriptor : GARTATRO.XRSuite.UI.Library
    {
         /// <summary>
         /// Filled in the Inspector; each entry wraps a single ModelManager.PrimitiveType value.
         /// </summary>
         [SerializeField] List<PrimitivesItem> m_primitiveType;

        public IEnumerable<PrimitivesItem> PrimitiveType
        {
            get { return m_primitiveType; }
        }

        #region Serializable classes

        [System.Serializable]
        public struct PrimitivesItem
        {
            public ModelManager.PrimitiveType m_primitiveType;
        }

        #endregion
    }
}
