/*
 * A TMP_Dropdown whose click-catching blocker is moved under m_blockerParent instead of staying at
 * the root canvas. Its LayoutElement ignores layout, so a layout group on that parent does not
 * position it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace GARTATRO.XRSuite.UI {
    public class XRDropdownLocalBlocker : TMP_Dropdown {
        [SerializeField]
        private Transform m_blockerParent;
        protected override GameObject CreateBlocker(Canvas p_rootCanvas) {
            GameObject l_blocker = base.CreateBlocker(p_rootCanvas);
            LayoutElement l_layoutElement = l_blocker.AddComponent<LayoutElement>();
            l_layoutElement.ignoreLayout = true;
            RectTransform l_blockerTransform = l_blocker.GetComponent<RectTransform>();
            l_blockerTransform.SetParent(m_blockerParent, false);
            return l_blocker;
        }
    }
}
