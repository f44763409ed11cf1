using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// A list of named colours, e.g. the colours given to the users of a network session.
    /// </summary>
    [CreateAssetMenu(fileName = "UIPalette", menuName = "XRTwin/UI Palette")]
    public class UIPalette : ScriptableObject
    {
        [SerializeField] private Network.ColorInfo[] m_colors = new Network.ColorInfo[0];

        public Network.ColorInfo[] Colors => m_colors;
    }
}
