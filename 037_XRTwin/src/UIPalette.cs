using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// A list of colours, e.g. the colours given to the users of a network session.
    /// </summary>
    [CreateAssetMenu(fileName = "UIPalette", menuName = "XRTwin/UI Palette")]
    public class UIPalette : ScriptableObject
    {
        [SerializeField] private Color[] m_colors = new Color[0];

        public Color[] Colors => m_colors;
    }
}
