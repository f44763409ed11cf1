/*
 * A library asset holding a serialized list that pairs each PartType with a
 * RuntimeAnimatorController, exposed read-only through the PartType property.
 */
using System.Collections.Generic;
using GARTATRO.XRSuite.UI;
using UnityEngine;
using static RalmeTor.Studio.KinematicsManager;

namespace XRTwin.UI.Inspector
{
    [CreateAssetMenu(fileName = "Library", menuName = "LS/PartType Item", order = 1)]
    public class LibraryPartTypeDescriptor : Library
    {
        [System.Serializable]
        public struct PartTypeItems
        {
            public PartType m_partType;

            public RuntimeAnimatorController m_controller;
        }

        [SerializeField]
        private List<PartTypeItems> m_partType = null;

        public IEnumerable<PartTypeItems> PartType => m_partType;
    }
}
