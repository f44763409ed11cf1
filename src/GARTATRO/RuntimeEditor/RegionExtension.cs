/*
 * Helpers for the dock panel library. AddRegion instantiates a region under a parent, caps its
 * size to the parent minus a margin on each side without going below the minimums, optionally
 * centres it, and anchors it at the parent's top-left corner. AddContent then moves a content
 * transform and an optional header into a region and stretches them. GetContents gathers the
 * content children of several regions, and ForEachInChildren visits nested regions. RegionSetter
 * walks a region's split tree recursively: the first child of each split loses its left-side
 * resizers and the second its right-side ones.
 */
using Battlehub.UIControls;
using Battlehub.UIControls.DockPanels;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Region extension modifié
    /// </summary>
    public static class RegionExtension
    {
        /// <summary>
        /// Create a simple region in dockPanel background
        /// </summary>
        /// <param name="p_dockPanel"></param>
        /// <param name="p_parent"></param>
        /// <param name="p_minWidth"></param>
        /// <param name="p_minHeight"></param>
        /// <param name="p_rect">Size and position</param>
        /// <param name="p_center">Reposition to the center</param>
        /// <param name="p_canResize"></param>
        /// <param name="p_margin"></param>
        /// <param name="p_regionPrefab"></param>
        /// <returns></returns>
        public static Region AddRegion(this DockPanel p_dockPanel, RectTransform p_parent, float p_minWidth, float p_minHeight, Rect p_rect, bool p_center = false, bool p_canResize = true, float p_margin = 50, Region p_regionPrefab = null)
        {
            // Uses the panel's own prefab unless one is passed in.
            Region prefab = p_regionPrefab == null ? p_dockPanel.RegionPrefab : p_regionPrefab;
            Region region = GameObject.Instantiate(prefab, p_parent);
            // The post-increment names this region with the current id and advances the panel's
            // counter, so the next region gets another number.
            region.name = "Region " + p_dockPanel.RegionId++;

            RectTransform right = (RectTransform)region.transform;
            region.CanResize = p_canResize;

            region.MinWidth = p_minWidth;
            region.MinHeight = p_minHeight;

            // Example: with an 800x600 parent, margin 50, a request of 1000x400 and minimums of
            // 200x200, the width is capped to 700 and the height stays 400.
            if (p_rect.width > p_parent.rect.width - p_margin * 2)
            {
                p_rect.width = p_parent.rect.width - p_margin * 2;
            }

            if (p_rect.height > p_parent.rect.height - p_margin * 2)
            {
                p_rect.height = p_parent.rect.height - p_margin * 2;
            }

            // The minimums override the margin cap. With a 300-wide parent the cap is 200, but a
            // minimum width of 250 raises it back, and the region then overflows the parent.
            p_rect.width = Mathf.Max(p_rect.width, p_minWidth);
            p_rect.height = Mathf.Max(p_rect.height, p_minHeight);

            // Continuing the example, x = (800-700)/2 = 50 and y = -(600-400)/2 = -100. y is
            // negative because, with top-left anchoring, downward offsets are negative. Max(0, …)
            // keeps an oversized region at the corner.
            if (p_center) p_rect.position = new Vector2(Mathf.Max(0, p_parent.rect.width - p_rect.width) / 2, -Mathf.Max(0, p_parent.rect.height - p_rect.height) / 2);

            // With pivot and both anchors at the top-left, SetSizeWithCurrentAnchors sets an
            // absolute size, and anchoredPosition becomes the offset of the region's top-left
            // corner from the parent's.
            right.pivot = new Vector2(0, 1);
            right.anchorMin = new Vector2(0, 1);
            right.anchorMax = new Vector2(0, 1);
            right.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, p_rect.width);
            right.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, p_rect.height);

            right.anchoredPosition = p_rect.position;

            return region;
        }

        /// <summary>
        /// Add content and header to the region
        /// </summary>
        /// <param name="p_region"></param>
        /// <param name="p_content"></param>
        /// <param name="p_header"></param>
        public static void AddContent(this Region p_region, Transform p_content, Transform p_header)
        {
            // The header is optional. The casts below throw InvalidCastException if either
            // transform is not a RectTransform.
            if (p_header != null)
            {
                p_header.SetParent(p_region.HeaderImage.transform, false);
                RectTransform headerRect = (RectTransform)p_header;
                headerRect.Stretch();
            }

            p_content.SetParent(p_region.ContentPanel, false);
            RectTransform contentRect = (RectTransform)p_content;
            contentRect.Stretch();
        }

        /// <summary>
        /// Get the regions contents
        /// </summary>
        /// <param name="p_regions"></param>
        /// <returns></returns>
        public static Transform[] GetContents(this Region[] p_regions)
        {
            List<Transform> contents = new List<Transform>();

            foreach (Region region in p_regions)
            {
                // Only direct children of each ContentPanel are collected, in region order and
                // then sibling order.
                foreach (Transform content in region.ContentPanel)
                {
                    if (content != null)
                        contents.Add(content);
                }
            }

            return contents.ToArray();
        }

        /// <summary>
        /// Get all childs region and apply parameter action
        /// </summary>
        /// <param name="p_region"></param>
        /// <param name="p_action"></param>
        public static void ForEachInChildren(this Region p_region, Action<Region> p_action)
        {
            // Without includeInactive, this returns the region itself and every active nested
            // region.
            Region[] regions = p_region.GetComponentsInChildren<Region>();

            foreach (Region region in regions)
            {
                p_action.Invoke(region);
            }
        }
    }

    /// <summary>
    /// Custom region static configuration
    /// </summary>
    public static class RegionSetter
    {
        /// <summary>
        /// Configure the given region
        /// </summary>
        /// <param name="p_region"></param>
        public static void Configure(Region p_region)
        {
            // Expects the split's two regions at child indexes 0 and 1, and no other children are
            // visited. The recursion stops at regions without children.
            if (p_region.HasChildren)
            {
                Region region = p_region.ChildrenPanel.GetChild(0).GetComponent<Region>();
                RemoveResizer(region, new string[] { "Left", "BottomLeft", "TopLeft" });
                Configure(region);

                region = p_region.ChildrenPanel.GetChild(1).GetComponent<Region>();
                RemoveResizer(region, new string[] { "Right", "BottomRight", "TopRight" });
                Configure(region);
            }
        }

        /// <summary>
        /// Remove resizer on the given region
        /// </summary>
        /// <param name="p_region"></param>
        /// <param name="p_names"></param>
        private static void RemoveResizer(Region p_region, string[] p_names)
        {
            // Matches by exact GameObject name across the whole subtree, so same-named resizers in
            // deeper regions are removed too.
            Resizer[] resizer = p_region.GetComponentsInChildren<Resizer>();
            foreach (var resize in resizer)
            {
                if (Array.Exists(p_names, x => x == resize.name))
                {
                    // Destroy is deferred to the end of the frame. Detaching first takes the
                    // resizer out of the hierarchy at once, so later searches in the same
                    // recursive pass no longer find it.
                    resize.transform.SetParent(null);
                    GameObject.Destroy(resize.gameObject);
                }
            }
        }
    }
}
