using System;
using System.Linq;
using GARTATRO.RuntimeEditor;
using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// Opens the application's warning dialog (the "warning" window): the window's header, an icon,
    /// a title and a message, with accept and cancel labels (an empty label hides its button).
    /// WarningDialogClosed fires once, when the dialog last opened closes; its handlers are then
    /// dropped, so a caller subscribes again with each dialog it opens.
    /// </summary>
    public class WarningManager
    {
        private readonly XRApplication m_application;

        public event Action WarningDialogClosed;

        public WarningManager(XRApplication p_application)
        {
            m_application = p_application;
        }

        public WarningDialog OpenWarningDialog(Sprite p_icon, string p_header, string p_title, string p_message, string p_okText = "OK", string p_cancelText = "")
        {
            WarningDialog l_content = CreateWarningDialog(m_application, p_icon, p_header, p_title, p_message, p_okText, p_cancelText);
            if (l_content != null)
            {
                l_content.Closed += OnClosed;
            }
            return l_content;
        }

        /// <summary>
        /// Null when the window holds no warning content.
        /// </summary>
        public static WarningDialog CreateWarningDialog(XRApplication p_application, Sprite p_icon, string p_header, string p_title, string p_message, string p_okText = "OK", string p_cancelText = "")
        {
            Dialog l_dialog = p_application.WindowManager.CreateDialogWindow("warning");
            l_dialog.HeaderText = p_header;
            WarningDialog l_content = l_dialog.GetDialogContent<WarningDialog>().FirstOrDefault();
            l_content?.Init(p_icon, p_okText, p_cancelText, p_title, p_message);
            return l_content;
        }

        private void OnClosed(DialogContent p_content)
        {
            p_content.Closed -= OnClosed;
            Action l_handlers = WarningDialogClosed;
            WarningDialogClosed = null;
            l_handlers?.Invoke();
        }
    }
}
