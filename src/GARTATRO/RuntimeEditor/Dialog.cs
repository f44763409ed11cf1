using System.Collections.Generic;
using System.Linq;
using Battlehub.UIControls.DockPanels;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    public delegate void DialogAction(Dialog p_sender);
    public delegate void DialogAction<T>(Dialog p_sender, T p_args);

    /// <summary>
    /// A modal window: a header, a content and OK/Cancel buttons. Closing it with a result runs the
    /// Ok or Cancel event and action first; a handler that sets Cancel keeps it open.
    /// </summary>
    public class Dialog : MonoBehaviour
    {
        [SerializeField] private Transform m_headerRoot;
        [SerializeField] private Transform m_contentParent;
        [SerializeField] private Transform[] m_dragZones = new Transform[0];
        [SerializeField] private Graphic m_raycastableBackground;
        [SerializeField] private Button m_closeButton;

        private Transform m_content;
        private bool m_isClosing;

        public event DialogAction<DialogCancelArgs> Ok;
        public event DialogAction<DialogCancelArgs> Cancel;
        public event System.Action<Dialog, bool?> Closed;
        public event DialogAction DialogValidated;

        public DialogAction<DialogCancelArgs> OkAction { get; set; }
        public DialogAction<DialogCancelArgs> CancelAction { get; set; }

        public Sprite Icon { get; set; }
        public string HeaderText { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
        public bool IsOkVisible { get; set; } = true;
        public bool IsCancelVisible { get; set; } = true;
        public bool IsOkInteractable { get; set; } = true;
        public bool IsCloseButtonInteractable { get; set; } = true;

        public Transform HeaderRoot => m_headerRoot;
        public Transform[] DragZones => m_dragZones;
        public Graphic RaycastableBackground => m_raycastableBackground;
        public Region ParentRegion => GetComponentInParent<Region>();

        /// <summary>True once every content that needs validation has validated itself.</summary>
        public bool IsValid => Contents.All(p_content => p_content.IsValid);

        /// <summary>
        /// The content is placed in the dialog; the dialog is validated when the last of its contents
        /// is. A content with its own confirm, cancel or close button closes the dialog with its
        /// result: confirm as OK, cancel and close as Cancel.
        /// </summary>
        public Transform Content
        {
            get => m_content;
            set
            {
                m_content = value;
                if (m_content == null)
                {
                    return;
                }
                m_content.SetParent(m_contentParent != null ? m_contentParent : transform, false);
                foreach (DialogContent content in Contents)
                {
                    content.SetDialog(this);
                    content.ContentValidated += OnContentValidated;
                    (content as IDialogConfirmable)?.AttachConfirmationAction(() => Close(true));
                    (content as IDialogCancelable)?.AttachCancelAction(() => Close(false));
                    (content as IDialogCloseable)?.AttachCloseAction(() => Close(false));
                }
            }
        }

        private IEnumerable<DialogContent> Contents => m_content != null ? m_content.GetComponentsInChildren<DialogContent>(true) : new DialogContent[0];

        /// <summary>The dialog's close button closes it with no result, while it is interactable.</summary>
        private void Awake()
        {
            if (m_closeButton != null)
            {
                m_closeButton.onClick.AddListener(() => { if (IsCloseButtonInteractable) Close(); });
            }
        }

        public IEnumerable<T> GetDialogContent<T>()
        {
            return m_content != null ? m_content.GetComponentsInChildren<T>(true) : new T[0];
        }

        private void OnContentValidated(DialogContent p_content)
        {
            p_content.ContentValidated -= OnContentValidated;
            if (IsValid)
            {
                DialogValidated?.Invoke(this);
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Closes the dialog: true runs the Ok event and action, false the Cancel ones, null neither.
        /// A close asked for while closing is part of it.
        /// </summary>
        public void Close(bool? p_result = null, bool p_raiseEvents = true, bool p_invokeActions = true)
        {
            if (m_isClosing)
            {
                return;
            }
            m_isClosing = true;

            if (p_invokeActions && p_result.HasValue)
            {
                DialogCancelArgs args = new DialogCancelArgs();
                if (p_result.Value)
                {
                    if (p_raiseEvents) Ok?.Invoke(this, args);
                    OkAction?.Invoke(this, args);
                }
                else
                {
                    if (p_raiseEvents) Cancel?.Invoke(this, args);
                    CancelAction?.Invoke(this, args);
                }

                if (args.Cancel)
                {
                    m_isClosing = false;
                    return;
                }
            }

            if (p_raiseEvents)
            {
                Closed?.Invoke(this, p_result);
            }

            Region region = ParentRegion;
            Destroy(region != null && region.transform.parent != null && region.GetComponentInParent<DockPanel>() != null ? region.gameObject : gameObject);
        }
    }
}
