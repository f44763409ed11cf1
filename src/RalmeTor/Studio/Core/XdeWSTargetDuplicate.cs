using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Studio
{
    /// <summary>
    /// A part source: while the simulation runs, the part stands numCopies more times beside
    /// itself, each copy with the part's components (its webservice links among them). The copies
    /// are neither saved nor sources themselves, and go when the simulation stops.
    /// </summary>
    public class XdeWSTargetDuplicate : MonoBehaviour
    {
        public int numCopies = 1;

        private readonly List<GameObject> m_duplicates = new List<GameObject>();

        public IReadOnlyList<GameObject> Duplicates => m_duplicates;

        public void CreateDuplicates()
        {
            DeleteDuplicates();
            for (int i = 1; i <= numCopies; i++)
            {
                GameObject l_copy = Instantiate(gameObject, transform.parent);
                l_copy.name = name + "_" + i;
                DestroyImmediate(l_copy.GetComponent<XdeWSTargetDuplicate>());
                l_copy.AddComponent<SerializerCuller>();
                m_duplicates.Add(l_copy);
            }
        }

        public void DeleteDuplicates()
        {
            foreach (GameObject l_copy in m_duplicates)
            {
                if (l_copy != null) DestroyImmediate(l_copy);
            }
            m_duplicates.Clear();
        }

        private void OnDestroy()
        {
            DeleteDuplicates();
        }
    }
}
