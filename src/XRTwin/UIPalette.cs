using UnityEngine;
using XRTwin.Network;

namespace XRTwin
{
    /// <summary>
    /// A list of colours, e.g. the colours given to the users of a network session.
    /// </summary>
    [CreateAssetMenu(fileName = "UIPalette", menuName = "XRTwin/UI Palette")]
    public class UIPalette : ScriptableObject
    {
        [SerializeField] private ColorInfo[] m_colors = new ColorInfo[0];

        public ColorInfo[] Colors => m_colors;
    }
}
