using System;
using System.Collections.Generic;
using System.Linq;
using GARTATRO.RuntimeEditor;
using TMPro;
using UnityEngine;
using XRTwin.UI.Inspector;

namespace XRTwin.UI
{
    /// <summary>
    /// Dialog class for choosing subscriber for the webservice.
    /// </summary>
    public class WebserviceSubscriberDialog : MonoBehaviour
    {
        /// <summary>
        /// The current choice.
        /// </summary>
        private WebserviceController.NetworkSubscriber m_currentChoice;

        /// <summary>
        /// The webserviceSubscriber library.
        /// </summary>
        [SerializeField] private WebserviceSubscriberLibrary m_webserviceSubscriberLibrary;

        /// <summary>
        /// The library dialog.
        /// </summary>
        [SerializeField] private LibraryDialog m_libraryDialog;

        /// <summary>
        /// The warning message.
        /// </summary>
        [SerializeField] private TMP_Text m_warningMessage;

        /// <summary>
        /// The dictionary of choices.
        /// </summary>
        private Dictionary<int, WebserviceController.NetworkSubscriber> m_choices;

        /// <summary>
        /// Is this current subscriber can be created.
        /// </summary>
        private bool m_canBeCreated;

        /// <summary>
        /// Raised when OK button is clicked.
        /// </summary>
        public event Action<WebserviceController.NetworkSubscriber> OkButtonClicked;

        /// <summary>
        /// Raised when a mouse double clicked.
        /// </summary>
        public event Action<WebserviceController.NetworkSubscriber> DoubleClicked;

        /// <summary>
        /// Raised when a selection has changed.
        /// </summary>
        public event Action<WebserviceController.NetworkSubscriber> SelectionChanged;

        /// <summary>
        /// Raised when initialization is finished.
        /// </summary>
        public event Action FinishedInitDialog;

        /// <summary>
        /// Gets the current choice.
        /// </summary>
        public WebserviceController.NetworkSubscriber CurrentChoice
        {
            get { return m_currentChoice; }
        }

        /// <summary>
        /// Awakes this instance.
        /// </summary>
        void Awake() {
            // Keys are the item positions in the library, and InitDialog and OnSelectionChanged
            // rely on them matching the LibraryDialog item IDs.
            m_choices = new Dictionary<int, WebserviceController.NetworkSubscriber>();

            for (int i = 0; i < m_webserviceSubscriberLibrary.WebserviceSubscribers.Count(); i++)
            {
                m_choices.Add(i, m_webserviceSubscriberLibrary.WebserviceSubscribers.ElementAt(i).m_webserviceSubscriber);
            }
            m_warningMessage.text = "";
            // CONTROLLER is the choice reported if OK comes before any selection change.
            m_currentChoice = WebserviceController.NetworkSubscriber.CONTROLLER;
            m_libraryDialog.FinishedInitDialog += OnFinishedInitDialog;
            m_libraryDialog.SelectionChanged += OnSelectionChanged;
            m_libraryDialog.Accepted += OnOkButtonClicked;
            m_libraryDialog.DoubleClicked += OnDoubleClicked;
        }

        /// <summary>
        /// Called for destroying instance at the end of the frame.
        /// </summary>
        void OnDestroy()
        {
            m_libraryDialog.FinishedInitDialog -= OnFinishedInitDialog;
            m_libraryDialog.SelectionChanged -= OnSelectionChanged;
            m_libraryDialog.Accepted -= OnOkButtonClicked;
            m_libraryDialog.DoubleClicked -= OnDoubleClicked;
        }

        /// <summary>
        /// Selects the item matching the given subscriber type.
        /// </summary>
        /// <param name="p_subType">The subscriber type.</param>
        public void InitDialog(WebserviceController.NetworkSubscriber p_subType)
        {
            // Finds the position of the first entry with this type; if it is absent nothing is
            // selected and the current choice stays as it is.
            int index = Array.IndexOf(m_choices.Values.ToArray(), p_subType);

            if (index >=0)
            {
                m_libraryDialog.SetSelectedItemID(index);
            }
        }

        /// <summary>
        /// Refreshes the state of the dialog.
        /// </summary>
        public void RefreshState(bool p_active, string p_errorMsg)
        {
            GetComponentInParent<Dialog>().IsOkVisible = p_active;
            m_warningMessage.text = p_errorMsg;
            // m_canBeCreated starts false, so OK and double click raise nothing until RefreshState
            // has been called with true.
            m_canBeCreated = p_active;
        }

        #region INTERFACES
        /// <summary>
        /// Raises the selection changed event.
        /// </summary>
        /// <param name="p_index">The p index.</param>
        private void OnSelectionChanged(int p_index)
        {
            // The index comes from LibraryDialog; an index outside the library range throws
            // KeyNotFoundException.
            m_currentChoice = m_choices[p_index];
            SelectionChanged?.Invoke(m_currentChoice);
        }

        /// <summary>
        /// Raises the ok button clicked event.
        /// </summary>
        /// <param name="p_obj">The p object.</param>
        private void OnOkButtonClicked(DialogContent p_obj)
        {
            // Acceptance is dropped silently while the choice cannot be created, so no event is
            // raised.
            if (m_canBeCreated)
            {
                OnOkButtonClicked(m_currentChoice);
            }
        }

        /// <summary>
        /// Raises the double clicked events.
        /// </summary>
        private void OnDoubleClicked()
        {
            // Double clicks are blocked under the same condition as OK.
            if (m_canBeCreated)
            {
                OnDoubleClicked(m_currentChoice);
            }
        }

        #endregion INTERFACES

        #region METHODS
        /// <summary>
        /// Raises the ok button clicked event.
        /// </summary>
        /// <param name="p_subscriber">The subscriber.</param>
        private void OnOkButtonClicked(WebserviceController.NetworkSubscriber p_subscriber)
        {
            if (OkButtonClicked != null)
            {
                OkButtonClicked(p_subscriber);
            }
        }

        /// <summary>
        /// Raises the double clicked event.
        /// </summary>
        /// <param name="p_subscriber">The subscriber.</param>
        private void OnDoubleClicked(WebserviceController.NetworkSubscriber p_subscriber)
        {
            if (DoubleClicked != null)
            {
                DoubleClicked(p_subscriber);
            }
        }

        /// <summary>
        /// Raises the dialog initialized event.
        /// </summary>
        private void OnFinishedInitDialog()
        {
            if (FinishedInitDialog != null)
            {
                FinishedInitDialog();
            }
        }
        #endregion METHODS
    }
}
