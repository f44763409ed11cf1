using TMPro;
using UnityEngine;

namespace XRTwin.UI.Inspector
{
    /// <summary>
    /// The read-only notice the inspector shows for entities merged into a combined mesh: the
    /// generic text, or for a single entity the name of the node it is merged into.
    /// </summary>
    public class CombinedComponent : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_text;

        public void SetTextSingleNodeName(string p_parentName)
        {
            if (m_text != null)
                m_text.text = $"This object is merged into \"{p_parentName}\" and can't be edited.";
        }
    }
}
