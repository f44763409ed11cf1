/*
 * Animates a collapsible panel between three widths: closed, a preview shown while the pointer is
 * over the open button, and a full open width that a click restores. A PanelAnimation, rebuilt
 * after each window-manager layout, drives the resizing and raises CloseEndAnimation when a run
 * ends. The end handlers then settle the state flags, button visibility, resizer and content.
 * Close remembers the current width so a later Open returns to it, while OnInitialized records the
 * starting width as the default.
 */
using Battlehub.RTCommon;
using GARTATRO.RuntimeEditor;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace GARTATRO.XRSuite.UI {
    public class PanelOpening : MonoBehaviour {
        [SerializeField]
        private GameObject m_panelContent;
        [SerializeField]
        private int m_closedWidth;
        [SerializeField]
        private int m_previewWidth;
        [SerializeField]
        private float m_openDuration;
        [SerializeField]
        private float m_openPreviewDuration;
        [SerializeField]
        private SelectableListener m_openButton;
        [SerializeField]
        private Button m_closeButton;
        private PanelAnimation m_panelAnimation;
        private float m_defaultedWidth;
        private float m_defaultedFlexibleWidth;
        private float m_openFlexibleWidth;
        private float m_openWidth;
        private IWindowManager m_windowManager;
        public object DefaultContext { get; set; }
        public event Action<object> PreviewOpened;
        public event Action<object> ContentOpened;
        private bool m_isPreviewOpening;
        private bool m_isPreviewClosing;
        private bool m_isOpening;
        private bool m_isClosing;
        private bool m_isPreviewOpened;
        private bool m_isPreviewClosed;
        private bool m_isClosed;
        private bool m_isOpened;
        private void Awake() {
            m_windowManager = IOC.Resolve<IWindowManager>();
            m_openButton.PointerEntered += OpenPreview;
            m_openButton.PointerExited += CloseOnPointerExited;
            m_openButton.Clicked += Open;
            m_closeButton.onClick.AddListener(Close);
        }
        /// <summary>
        /// OnEnable follows Awake, so m_windowManager is already resolved here; the check only
        /// skips subscribing when it is null.
        /// </summary>
        private void OnEnable() {
            if (m_windowManager != null) {
                m_windowManager.AfterLayout += OnAfterLayout;
            }
        }
        private void OnDisable() {
            if (m_windowManager != null) {
                m_windowManager.AfterLayout -= OnAfterLayout;
            }
        }
        private void OnDestroy() {
            if (m_windowManager != null) {
                m_windowManager.AfterLayout -= OnAfterLayout;
            }
            m_openButton.PointerEntered -= OpenPreview;
            m_openButton.PointerExited -= CloseOnPointerExited;
            m_openButton.Clicked -= Open;
            m_closeButton.onClick.RemoveListener(Close);
            m_panelAnimation.CloseEndAnimation -= OnCloseEndAnimation;
        }
        /// <summary>
        /// Each layout builds a new PanelAnimation over this transform and reinitialises the
        /// widths. Every Open, Close and preview method needs this to have run at least once, since
        /// m_panelAnimation is null until then.
        /// </summary>
        private void OnAfterLayout(IWindowManager p_wm) {
            m_panelAnimation = new PanelAnimation(transform);
            OnInitialized();
        }
        private void Open(PointerEventData p_eventData) {
            Open(DefaultContext);
        }
        public void Open(object p_context, bool p_doesPlayAnimation = true) {
            // Returns only if the animation cannot run and an open is already under way. Otherwise
            // an already opened panel goes straight to raising ContentOpened: for example,
            // Open(ctx) on an opened panel just notifies listeners with ctx.
            if (!m_panelAnimation.CanRun && m_isOpening) return;
            if (!m_isOpened) {
                m_closeButton.gameObject.SetActive(true);
                m_openButton.gameObject.SetActive(false);
                m_isOpening = true;
                m_isOpened = false;
                // All transitions share the single CloseEndAnimation event. Each transition
                // subscribes its own end handler and removes the other three, so only the latest
                // transition's handler runs when the animation finishes.
                m_panelAnimation.CloseEndAnimation += OnOpenEnded;
                m_panelAnimation.CloseEndAnimation -= OnCloseEndAnimation;
                m_panelAnimation.CloseEndAnimation -= OnClosePreviewEndAnimation;
                m_panelAnimation.CloseEndAnimation -= OnOpenPreview;
                // Without an animation, as in OnInitialized, content and resizer are still shown,
                // but m_isOpened stays false until OnOpenEnded runs.
                if (p_doesPlayAnimation) {
                    m_panelAnimation.RunOpenAnimation(m_openWidth, m_openDuration, m_openFlexibleWidth);
                }
                ShowPanelContent();
                m_panelAnimation.EnableResizer();
            }
            ContentOpened?.Invoke(p_context);
        }
        private void OnOpenEnded() {
            m_panelAnimation.CloseEndAnimation -= OnOpenEnded;
            m_isOpening = false;
            m_isOpened = true;
            m_isClosed = false;
            m_isPreviewOpened = false;
            m_isPreviewClosed = false;
            // An open width equal to the closed width means the open ended collapsed: for example,
            // Close captured a minWidth of 40 while m_closedWidth was 40. The buttons then go back
            // to the closed layout, and the widths return to the defaults from OnInitialized for
            // the next Open.
            if (m_openWidth == m_closedWidth) {
                m_closeButton.gameObject.SetActive(false);
                m_openButton.gameObject.SetActive(true);
                m_openWidth = m_defaultedWidth;
                m_openFlexibleWidth = m_defaultedFlexibleWidth;
            }
        }
        public void Close() {
            if (!m_panelAnimation.CanRun) return;
            if (m_isClosing) return;
            if (m_isClosed) return;
            m_isClosing = true;
            m_isClosed = false;
            m_panelAnimation.CloseEndAnimation += OnCloseEndAnimation;
            m_panelAnimation.CloseEndAnimation -= OnOpenEnded;
            m_panelAnimation.CloseEndAnimation -= OnClosePreviewEndAnimation;
            m_panelAnimation.CloseEndAnimation -= OnOpenPreview;
            // Saves the current flexible and minimum widths before collapsing, so the next Open
            // returns to the size the panel had, including any resize.
            m_openFlexibleWidth = m_panelAnimation.LayoutElement.flexibleWidth;
            m_openWidth = m_panelAnimation.LayoutElement.minWidth;
            // Collapses to m_closedWidth with flexible width 0 over the full open duration;
            // content is hidden only in OnCloseEndAnimation.
            m_panelAnimation.RunOpenAnimation(m_closedWidth, m_openDuration, 0);
        }
        private void CloseOnPointerExited(PointerEventData p_eventData) {
            ClosePreview();
        }
        public void ClosePreview() {
            if (!m_panelAnimation.CanRun) return;
            if (m_isPreviewClosing) return;
            if (m_isPreviewClosed) return;
            m_isPreviewClosing = true;
            m_isOpened = false;
            m_isClosed = false;
            m_isPreviewOpened = false;
            // m_isPreviewClosed is set before the animation ends, so repeated pointer exits during
            // the collapse return at the guard above.
            m_isPreviewClosed = true;
            m_panelAnimation.CloseEndAnimation += OnClosePreviewEndAnimation;
            m_panelAnimation.CloseEndAnimation -= OnCloseEndAnimation;
            m_panelAnimation.CloseEndAnimation -= OnOpenEnded;
            m_panelAnimation.CloseEndAnimation -= OnOpenPreview;
            m_panelAnimation.RunOpenAnimation(m_closedWidth, m_openPreviewDuration, 0);
        }
        private void OpenPreview(PointerEventData p_eventData) {
            OpenPreview(DefaultContext);
        }
        public void OpenPreview(object p_context) {
            if (!m_panelAnimation.CanRun) return;
            if (m_isPreviewOpening) return;
            if (m_isPreviewOpened) return;
            // No preview opens while the left, right or middle mouse button is held.
            if (Input.GetMouseButton(0)) return;
            if (Input.GetMouseButton(1)) return;
            if (Input.GetMouseButton(2)) return;
            m_isPreviewOpening = true;
            m_isPreviewOpened = false;
            m_panelAnimation.CloseEndAnimation += OnOpenPreview;
            m_panelAnimation.CloseEndAnimation -= OnClosePreviewEndAnimation;
            m_panelAnimation.CloseEndAnimation -= OnCloseEndAnimation;
            m_panelAnimation.CloseEndAnimation -= OnOpenEnded;
            // Grows to m_previewWidth with flexible width 0. PreviewOpened fires and content is
            // shown at once, without waiting for the animation to end.
            m_panelAnimation.RunOpenAnimation(m_previewWidth, m_openPreviewDuration, 0);
            PreviewOpened?.Invoke(p_context);
            ShowPanelContent();
        }
        private void OnOpenPreview() {
            m_panelAnimation.CloseEndAnimation -= OnOpenPreview;
            m_isPreviewOpening = false;
            m_isOpened = false;
            m_isClosed = false;
            m_isPreviewOpened = true;
            m_isPreviewClosed = false;
        }
        /// <summary>
        /// Captures the layout element's initial minimum and flexible widths as defaults and as the
        /// first open size, then opens without animation and with a null context.
        /// </summary>
        private void OnInitialized() {
            m_defaultedFlexibleWidth = m_panelAnimation.LayoutElement.flexibleWidth;
            m_defaultedWidth = m_panelAnimation.LayoutElement.minWidth;
            m_openFlexibleWidth = m_defaultedFlexibleWidth;
            m_openWidth = m_defaultedWidth;
            Open(null, false);
        }
        private void OnClosePreviewEndAnimation() {
            m_isPreviewClosing = false;
            m_isPreviewClosed = true;
            m_panelAnimation.CloseEndAnimation -= OnClosePreviewEndAnimation;
            m_openButton.gameObject.SetActive(true);
            m_closeButton.gameObject.SetActive(false);
            m_panelAnimation.DisableResizer();
            HidePanelContent();
        }
        private void OnCloseEndAnimation() {
            m_isClosing = false;
            m_isOpened = false;
            m_isClosed = true;
            m_isPreviewOpened = false;
            m_isPreviewClosed = false;
            m_panelAnimation.CloseEndAnimation -= OnCloseEndAnimation;
            m_openButton.gameObject.SetActive(true);
            m_closeButton.gameObject.SetActive(false);
            m_panelAnimation.DisableResizer();
            HidePanelContent();
        }
        /// <summary>
        /// Both helpers call SetActive only when the state differs.
        /// </summary>
        private void HidePanelContent() {
            if (m_panelContent.activeSelf) m_panelContent.SetActive(false);
        }
        private void ShowPanelContent() {
            if (!m_panelContent.activeSelf) m_panelContent.SetActive(true);
        }
    }
}
