/*
 * Extension method that forces a UI subtree's layout groups and content size fitters to recompute
 * at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin.Utilities
{
    public static class UiUtils
    {
        /// <summary>
        /// Refreshes the content fitters on p_transform and its children.
        /// </summary>
        /// <param name="p_transform">The transform to refresh.</param>
        public static void RefreshContentFitter(this RectTransform p_transform)
        {
            // Null transforms and ones whose own GameObject is inactive stop the walk, skipping
            // their whole subtree.
            if (p_transform == null || !p_transform.gameObject.activeSelf)
            {
                return;
            }

            // Children are done first so a parent's fitter measures sizes its children have
            // already settled.
            foreach (RectTransform child in p_transform)
            {
                RefreshContentFitter(child);
            }

            LayoutGroup laGroup = p_transform.GetComponent<LayoutGroup>();
            ContentSizeFitter fitter = p_transform.GetComponent<ContentSizeFitter>();

            if (laGroup != null)
            {
                laGroup.SetLayoutHorizontal();
                laGroup.SetLayoutVertical();
            }
            if (fitter != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(p_transform);
            }
        }
    }
}
