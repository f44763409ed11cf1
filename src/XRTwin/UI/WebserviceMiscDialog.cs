using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using GARTATRO.RuntimeEditor;
using TMPro;
using XRTwin.UI.Inspector;

namespace XRTwin.UI
{
    /// <summary>
    /// Dialog class for choosing MISC NETWORK for the webservice.
    /// </summary>
    public class WebserviceMiscDialog : MonoBehaviour
    {
        /// <summary>
        /// The current choice.
        /// </summary>
        private WebserviceController.NetworkMisc m_currentChoice;

        /// <summary>
        /// The webserviceMisc library.
        /// </summary>
        [SerializeField] private WebserviceMiscLibrary m_webserviceMiscLibrary;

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
        private Dictionary<int, WebserviceController.NetworkMisc> m_choices;

        /// <summary>
        /// Raised when OK button is clicked.
        /// </summary>
        public event Action<WebserviceController.NetworkMisc> OkButtonClicked;

        /// <summary>
        /// Raised when a mouse double clicked.
        /// </summary>
        public event Action<WebserviceController.NetworkMisc> DoubleClicked;

        /// <summary>
        /// Raised when a selection has changed.
        /// </summary>
        public event Action<WebserviceController.NetworkMisc> SelectionChanged;

        /// <summary>
        /// Raised when initialization is finished.
        /// </summary>
        public event Action FinishedInitDialog;

        /// <summary>
        /// Gets the current choice.
        /// </summary>
        public WebserviceController.NetworkMisc CurrentChoice
        {
            get { return m_currentChoice; }
        }

        /// <summary>
        /// Awakes this instance.
        /// </summary>
        void Awake() {
            // Keys are the item positions in the library, and InitDialog and OnSelectionChanged
            // rely on them matching the LibraryDialog item IDs.
            m_choices = new Dictionary<int, WebserviceController.NetworkMisc>();

            for (int i = 0; i < m_webserviceMiscLibrary.WebserviceMiscs.Count(); i++)
            {
                m_choices.Add(i, m_webserviceMiscLibrary.WebserviceMiscs.ElementAt(i).m_webserviceMisc);
            }
            m_warningMessage.text = "";
            // DUPLICATE is the choice reported if OK or a double click comes before any selection
            // change.
            m_currentChoice = WebserviceController.NetworkMisc.DUPLICATE;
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
        /// Selects the item matching the given misc type.
        /// </summary>
        /// <param name="p_miscType">The misc type.</param>
        public void InitDialog(WebserviceController.NetworkMisc p_miscType)
        {
            // Finds the position of the first entry with this type; if it is absent nothing is
            // selected and the current choice stays as it is.
            int index = Array.IndexOf(m_choices.Values.ToArray(), p_miscType);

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
            // Hiding OK only hides the button; unlike the publisher and subscriber dialogs,
            // Accepted still raises OkButtonClicked here.
            GetComponentInParent<Dialog>().IsOkVisible = p_active;
            m_warningMessage.text = p_errorMsg;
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
            OnOkButtonClicked(m_currentChoice);
        }

        /// <summary>
        /// Raises the double clicked events.
        /// </summary>
        private void OnDoubleClicked()
        {
            OnDoubleClicked(m_currentChoice);
        }

        #endregion INTERFACES

        #region METHODS
        /// <summary>
        /// Raises the ok button clicked event.
        /// </summary>
        /// <param name="p_webservicePublisher">The misc type.</param>
        private void OnOkButtonClicked(WebserviceController.NetworkMisc p_webservicePublisher)
        {
            if (OkButtonClicked != null)
            {
                OkButtonClicked(p_webservicePublisher);
            }
        }

        /// <summary>
        /// Raises the double clicked event.
        /// </summary>
        /// <param name="p_webservicePublisher">The misc type.</param>
        private void OnDoubleClicked(WebserviceController.NetworkMisc p_webservicePublisher)
        {
            if (DoubleClicked != null)
            {
                DoubleClicked(p_webservicePublisher);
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
