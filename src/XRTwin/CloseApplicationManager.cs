using System;
using GARTATRO.RuntimeEditor;
using UnityEngine;
using UnityEngine.UI;

namespace XRTwin
{
    /// <summary>
    /// Content of the close dialog (XRNativeWindowController): save and exit, close without saving, or
    /// cancel (the dialog's own cancel).
    /// </summary>
    public class CloseApplicationManager : DialogContent
    {
        [SerializeField] private Button m_saveAndExitButton;
        [SerializeField] private Button m_closeWithoutSavingButton;

        public event Action SaveAndExit;
        public event Action CloseWithoutSaving;

        protected override void Start()
        {
            base.Start();
            m_saveAndExitButton?.onClick.AddListener(() => SaveAndExit?.Invoke());
            m_closeWithoutSavingButton?.onClick.AddListener(() => CloseWithoutSaving?.Invoke());
        }
    }
}
