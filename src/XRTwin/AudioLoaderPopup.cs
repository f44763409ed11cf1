/*
 * Shows a popup listing the file names passed to OnFileNotFound, one per line. Starting a new
 * scene load closes the popup and clears the list. When other popups open or close, this one
 * follows them only while the list has text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Studio;
using RalmeTor.Studio.UI;

namespace XRTwin
{
    public class AudioLoaderPopup : MonoBehaviour
    {

        private SceneLoader m_sceneLoader;

        [SerializeField] Text m_loadingMessage;

        [SerializeField] GameObject m_popup;

        [SerializeField] Popup m_popups;

        bool IsOpen
        {
            get
            {
                // The popup counts as open when its GameObject is active.
                return m_popup.activeSelf;
            }
        }

        void Awake()
        {
            m_sceneLoader = FindObjectOfType<SceneLoader>();

            // Subscriptions are made in OnEnable and removed in OnDisable.
            SetStatePopup(false);
        }

        void OnEnable()
        {
            m_sceneLoader.LoadingStarted += LoadingStarted;
            m_popups.PopupOpened += PopupOpened;
        }


        public void OnDisable()
        {
            m_sceneLoader.LoadingStarted -= LoadingStarted;
            m_popups.PopupOpened -= PopupOpened;
        }

        void PopupOpened(bool p_open)
        {
            // An empty message keeps this popup closed even when other popups open.
            if (!string.IsNullOrWhiteSpace(m_loadingMessage.text))
                SetStatePopup(p_open);
        }

        void LoadingStarted()
        {
            if (IsOpen)
                SetStatePopup(false);
            m_loadingMessage.text = string.Empty;
        }

        void OnFileNotFound(string p_fileName)
        {
            if (!IsOpen)
                SetStatePopup(true);
            // The Contains check stops a name from being listed twice in one load.
            if(!m_loadingMessage.text.Contains(p_fileName))
                m_loadingMessage.text += p_fileName + Environment.NewLine;
        }

        public void SetStatePopup(bool p_open)
        {
            m_popup.gameObject.SetActive(p_open);
        }

    }
}
