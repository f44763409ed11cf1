/*
 * A page driven by its TabView tab; ShowPage and HidePage toggle this GameObject and may be
 * overridden to do more.
 */
using GARTATRO.RuntimeEditor;
using UnityEngine;
using UnityEngine.UI;
namespace GARTATRO.XRSuite.UI {
    public class TabViewPage : MonoBehaviour{
        public TwoColorsToggle TabButton { get; set; }

        public virtual void ShowPage() {
            gameObject.SetActive(true);
        }
        public virtual void HidePage() {
            gameObject.SetActive(false);
        }
    }
}
