using System.Collections.Generic;
using UnityEngine;

namespace XRTwin.Network
{
    /// <summary>
    /// On the copies of a networked avatar that the other users see, removes the parts that only
    /// its owner uses (its cameras, audio listener, device and input nodes).
    /// </summary>
    public class NetworkCuller : MonoBehaviour
    {
        [SerializeField] private List<GameObject> m_ownerOnlyObjects = new List<GameObject>();
        [SerializeField] private List<Component> m_ownerOnlyComponents = new List<Component>();

        public void Cull()
        {
            foreach (Component l_component in m_ownerOnlyComponents)
            {
                if (l_component != null) Destroy(l_component);
            }
            foreach (GameObject l_object in m_ownerOnlyObjects)
            {
                if (l_object != null) Destroy(l_object);
            }
        }
    }
}
