// Stand-in for the Quick Outline Unity asset: the outline component as the settings it holds (rendering is not
// rebuilt, so nothing is drawn).
using UnityEngine;

namespace QuickOutline
{
    [DisallowMultipleComponent]
    public class Outline : MonoBehaviour
    {
        public enum Mode { OutlineAll, OutlineVisible, OutlineHidden, OutlineAndSilhouette, SilhouetteOnly }

        public Mode OutlineMode { get; set; }
        public Color OutlineColor { get; set; } = Color.white;
        public float OutlineWidth { get; set; } = 2f;
    }
}
