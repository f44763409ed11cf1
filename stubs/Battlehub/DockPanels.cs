// Stand-in for Battlehub's runtime editor, namespace Battlehub.UIControls.DockPanels: the dock panel, its regions
// (header, content and children panels under a RectTransform), resizers and the layout tree. No drawing.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Battlehub.UIControls.DockPanels
{
    /// <summary>A node of a layout: a split of two children with a ratio, or a leaf holding one content.</summary>
    public class LayoutInfo
    {
        public bool IsVertical;
        public LayoutInfo Child0;
        public LayoutInfo Child1;
        public float Ratio;
        public Transform Content;
        public string Header;
        public Sprite Icon;
        public bool CanDrag = true;
        public bool CanClose = true;
        public bool CanMaximize = true;
        public bool IsHeaderVisible = true;
        public bool IsOn = true;
        public LayoutInfo[] TabGroup;

        public LayoutInfo(bool isVertical, LayoutInfo child0, LayoutInfo child1, float ratio = 0.5f)
        {
            IsVertical = isVertical;
            Child0 = child0;
            Child1 = child1;
            Ratio = ratio;
        }
        public LayoutInfo(Transform content, string header = null, Sprite icon = null, bool canDrag = true, bool canClose = true)
        {
            Content = content;
            Header = header;
            Icon = icon;
            CanDrag = canDrag;
            CanClose = canClose;
        }
        public LayoutInfo(params LayoutInfo[] tabGroup) { TabGroup = tabGroup; }
    }

    /// <summary>A rectangle of the dock panel: a header, a content panel and, when split, two child regions.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Region : MonoBehaviour
    {
        [SerializeField] Image m_headerImage;
        [SerializeField] Transform m_content;
        [SerializeField] Transform m_contentPanel;
        [SerializeField] Transform m_childrenPanel;
        public float MinWidth;
        public float MinHeight;
        public bool CanResize = true;

        public Image HeaderImage => m_headerImage != null ? m_headerImage : (m_headerImage = Part("Header", true).gameObject.AddComponent<Image>());
        public Transform Content => m_content != null ? m_content : (m_content = Part("Content", false));
        public Transform ContentPanel => m_contentPanel != null ? m_contentPanel : (m_contentPanel = Part("ContentPanel", false));
        public Transform ChildrenPanel => m_childrenPanel != null ? m_childrenPanel : (m_childrenPanel = Part("ChildrenPanel", false));
        public bool HasChildren => ChildrenPanel.childCount > 0;
        public DockPanel Root => GetComponentInParent<DockPanel>();

        Transform Part(string name, bool bare)
        {
            Transform t = transform.Find(name);
            if (t != null) return t;
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(transform, false);
            ((RectTransform)go.transform).Stretch();
            return go.transform;
        }
    }

    /// <summary>A resize handle on an edge or corner of a region.</summary>
    public class Resizer : MonoBehaviour { }

    /// <summary>The docking root: the region tree and the modal layer above it.</summary>
    public class DockPanel : MonoBehaviour
    {
        [SerializeField] Region m_regionPrefab;
        [SerializeField] Region m_rootRegion;
        [SerializeField] RectTransform m_modal;
        public int RegionId;

        public Region RegionPrefab
        {
            get
            {
                if (m_regionPrefab == null)
                {
                    // An active template kept under an inactive holder, as a prefab stays out of the scene.
                    var holder = new GameObject("RegionPrefab");
                    holder.SetActive(false);
                    var go = new GameObject("Region", typeof(RectTransform));
                    go.transform.SetParent(holder.transform, false);
                    m_regionPrefab = go.AddComponent<Region>();
                }
                return m_regionPrefab;
            }
            set => m_regionPrefab = value;
        }
        public Region RootRegion
        {
            get
            {
                if (m_rootRegion == null) m_rootRegion = Create(RegionPrefab, transform, "Root");
                return m_rootRegion;
            }
        }
        public RectTransform Modal
        {
            get
            {
                if (m_modal == null)
                {
                    var go = new GameObject("Modal", typeof(RectTransform));
                    go.transform.SetParent(transform, false);
                    m_modal = (RectTransform)go.transform;
                    m_modal.Stretch();
                }
                return m_modal;
            }
        }

        public event Action<Region> RegionCreated;

        static Region Create(Region prefab, Transform parent, string name)
        {
            Region region = Instantiate(prefab, parent);
            region.name = name;
            region.gameObject.SetActive(true);
            return region;
        }

        /// <summary>Puts a content in a new region of the modal layer, sized and centred like a dialog.</summary>
        public Region AddModalRegion(Transform headerContent, Transform content, float minWidth, float minHeight, Rect rect, bool center = true, bool canResize = true, float margin = 50)
        {
            Region region = Create(RegionPrefab, Modal, "Region " + RegionId++);
            region.MinWidth = minWidth;
            region.MinHeight = minHeight;
            region.CanResize = canResize;
            var rt = (RectTransform)region.transform;
            rect.width = Mathf.Max(Mathf.Min(rect.width, Modal.rect.width - margin * 2), minWidth);
            rect.height = Mathf.Max(Mathf.Min(rect.height, Modal.rect.height - margin * 2), minHeight);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.width);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.height);
            if (headerContent != null) headerContent.SetParent(region.HeaderImage.transform, false);
            content.SetParent(region.ContentPanel, false);
            RegionCreated?.Invoke(region);
            return region;
        }

        /// <summary>Replaces the region tree under the root by the given layout.</summary>
        public void SetLayout(LayoutInfo layout) { SetLayout(RootRegion, layout); }

        /// <summary>Replaces the region tree under the region by the given layout.</summary>
        public void SetLayout(Region root, LayoutInfo layout)
        {
            foreach (Transform child in root.ChildrenPanel) Destroy(child.gameObject);
            foreach (Transform child in root.ContentPanel) if (layout == null || child != layout.Content) child.SetParent(null, false);
            if (layout != null) Build(root, layout);
        }

        /// <summary>
        /// Ratio, IsVertical, Header, Icon and the drag and close flags are never applied here: the
        /// stub only creates and nests regions, and puts each tab's content into the same content
        /// panel. The Battlehub dock panel instead sizes the two child regions by the ratio along
        /// the split direction and shows headers and tabs.
        /// </summary>
        void Build(Region region, LayoutInfo layout)
        {
            if (layout.Child0 != null || layout.Child1 != null)
            {
                foreach (LayoutInfo child in new[] { layout.Child0, layout.Child1 })
                {
                    if (child == null) continue;
                    Region r = Create(RegionPrefab, region.ChildrenPanel, "Region " + RegionId++);
                    Build(r, child);
                }
            }
            else if (layout.TabGroup != null)
            {
                foreach (LayoutInfo tab in layout.TabGroup) Build(region, tab);
            }
            else if (layout.Content != null)
            {
                layout.Content.SetParent(region.ContentPanel, false);
                layout.Content.gameObject.SetActive(layout.IsOn);
            }
            RegionCreated?.Invoke(region);
        }
    }
}
