/*
 * Shows each enabled filter as a FilterCloud item, fitting the items into the available width in
 * enum value order and hiding the rest behind a "+N" count. The width is recomputed when this
 * panel's rect changes. The count is refreshed whenever an item is enabled, disabled or reports a
 * new size. Closing an item only raises FilterDisabled, and the item is hidden when DisableFilter
 * is called back.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XRTwin.Data;

namespace XRTwin.UI.Hierarchy
{
    public class CloudPanel : FilterPanel<FilterCloud>
    {
        [SerializeField] private TextMeshProUGUI m_cloudCount = null;

        private float Size { get; set; }

        protected override void OnRectTransformDimensionsChange()
        {
            var rt = transform as RectTransform;
            var btl = rt.parent as RectTransform;

            // Available width is the parent's sizeDelta.x plus this rect's own sizeDelta.x, which
            // is negative when the rect is stretched inside its parent, minus a 12-unit margin.
            Size = btl.sizeDelta.x + rt.sizeDelta.x - 12f;
            RefreshCount();
        }

        protected override void EnableItem(FilterCloud p_cloud)
        {
            p_cloud.gameObject.SetActive(true);
            RefreshCount();
        }

        protected override void DisableItem(FilterCloud p_cloud)
        {
            p_cloud.gameObject.SetActive(false);
            RefreshCount();
        }

        protected override void InitializeItem(FilterCloud p_cloud, EntityFilter p_filter, EntityFilterSprite p_sprite)
        {
            p_cloud.Label = p_sprite.label;
            // The close button does not hide the item itself. It reports the filter as disabled so
            // listeners can turn it off.
            p_cloud.CloseButton.onClick.AddListener(() => { OnFilterDisabled(p_filter); });
            p_cloud.SizeChanged += (p_object) => RefreshCount();
            // Items start hidden, matching the disabled flag FilterPanel records for them.
            p_cloud.gameObject.SetActive(false);
        }

        private void RefreshCount()
        {
            float size = 0f;
            bool overflow = false;
            int count = 0;

            foreach (EntityFilter filter in Enum.GetValues(typeof(EntityFilter)))
            {
                var item = m_items[filter];
                if (!item.enabled) continue;

                if (overflow)
                {
                    item.visual.gameObject.SetActive(false);
                    ++count;
                }
                else
                {
                    size += item.visual.Size + 5f;
                    // Each item counts its width plus 5 units of spacing. Once the total reaches
                    // the available width, this item and every later enabled item are hidden and
                    // counted. E.g. width 100 and items 40, 40, 30 give totals 45, 90 and 125, so
                    // the third is hidden and "+1" is shown.
                    overflow = Size <= size;

                    if (overflow)
                    {
                        item.visual.gameObject.SetActive(false);
                        ++count;
                    }
                    else
                    {
                        item.visual.gameObject.SetActive(true);
                    }
                }
            }

            // The label is empty when every enabled item fits.
            m_cloudCount.text = count == 0 ? string.Empty : $"+{count}";
        }
    }
}
