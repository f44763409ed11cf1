/*
 * Lets a Unity component inside a dialog find its parent Dialog at Start, subscribe to its Ok and
 * Cancel events, and raise them again as Accepted and Rejected. Created fires at the end of Start
 * and Closed on destroy. Awake caches the child UIControls. Subclasses can override NeedValidation
 * and call ValidateContent to mark the content valid.
 */
using Battlehub.RTCommon;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    public class DialogContent : MonoBehaviour
    {
        public event System.Action<DialogContent> Created;
        public event System.Action<DialogContent> Closed;
        public event System.Action<DialogContent> Rejected;
        public event System.Action<DialogContent> Accepted;
        internal event System.Action<DialogContent> ContentValidated;

        protected Dialog m_parent;
        protected bool m_modal;
        protected UIControl[] m_controls;

        private bool m_isValid = false;
        /// <summary>
        /// True when no validation is needed; otherwise only after ValidateContent has run, and
        /// this class never sets the flag back to false.
        /// </summary>
        internal bool IsValid => !NeedValidation || m_isValid;

        protected virtual bool NeedValidation => false;
        public bool IsModal { get => m_modal; set => m_modal = value; }
        public IEnumerable<UIControl> Controls { get => m_controls; }

        protected void Awake()
        {
            // Skips the lookup if InitUIControls was already called before Awake.
            if (m_controls == null)
            {
                InitUIControls();
            }
        }

        protected virtual void Start()
        {
            // If SetDialog ran before Start, the parent lookup is skipped; InitDialog runs only
            // with a parent, but OnCreated fires in both cases.
            if (m_parent == null)
                GetDialogInParent();

            if (m_parent != null)
                InitDialog();

            OnCreated();
        }

        protected virtual void OnDestroy()
        {
            OnClosed();
        }

        public void InitUIControls()
        {
            // Passing true also collects controls on inactive children.
            m_controls = GetComponentsInChildren<UIControl>(true);
        }

        public void GetDialogInParent()
        {
            Dialog dialog = GetComponentInParent<Dialog>();
            SetDialog(dialog);
        }

        /// <summary>
        /// A null dialog is ignored and any earlier parent stays. Each call with a dialog adds the
        /// handlers again, so calling it twice with the same dialog raises Accepted twice per Ok.
        /// </summary>
        public void SetDialog(Dialog p_dialog)
        {
            if (p_dialog != null)
            {
                m_parent = p_dialog;
                m_parent.Ok += Accept;
                m_parent.Cancel += Reject;
            }
        }

        protected virtual void Close()
        {
            // Needs m_parent to be set by SetDialog first.
            m_parent.Close(null, true, true);
        }

        protected virtual void InitDialog()
        {

        }

        protected void Reject(Dialog p_sender, DialogCancelArgs p_args)
        {
            // Cancel is cleared on the args before Rejected is raised; Accept leaves its args
            // unchanged.
            p_args.Cancel = false;
            OnRejected();
        }

        protected void Accept(Dialog p_sender, DialogCancelArgs p_args)
        {
            OnAccepted();
        }

        protected virtual void OnCreated()
        {
            Created?.Invoke(this);
        }

        protected virtual void OnClosed()
        {
            Closed?.Invoke(this);
        }

        protected virtual void OnRejected()
        {
            Rejected?.Invoke(this);
        }

        protected virtual void OnAccepted()
        {
            Accepted?.Invoke(this);
        }

        protected void ValidateContent()
        {
            // The flag is set before the event, so handlers already see IsValid as true.
            m_isValid = true;
            ContentValidated?.Invoke(this);
        }
    }
}
