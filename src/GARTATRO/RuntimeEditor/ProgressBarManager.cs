using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Gestion de la progress bar menu de l'aide
    /// </summary>
    [Serializable]
    public class ProgressBarManager
    {
        /// <summary>
        /// Enumeration du type de la barre Progressive
        /// </summary>
        private enum TypeProgressBar
        {
            CONTINUE_PROGRESS,
            INCREMENTAL_PROGRESS,
        }

        private TypeProgressBar m_typeProgressBar;
        [SerializeField]
        private TextMeshProUGUI m_progressText = null;

        [SerializeField]
        private TextMeshProUGUI m_progressMaxText = null;

        [SerializeField]
        private GameObject m_textContainer = null;

        [SerializeField]
        private Image m_progressBarMask = null;

        [SerializeField]
        private Image m_progressBarBorder = null;
        [SerializeField, Range(0, 1)]
        private float m_percentOfUnfield;
        private float m_progress = 0;
        private float m_max = 0;
        /// <summary>
        /// Nombre de fichier à charger dans le même process
        /// </summary>
        private int m_filesCount = 0;
        /// <summary>
        /// Nombre de fichier déjà chargés
        /// </summary>
        private int m_filesLoadedCount = 0;

        /// <summary>
        /// Valeur du progress au changement de fichier à charger
        /// </summary>
        public event Action<float> ProgressValue;
        /// <summary>
        /// Fin du progress
        /// </summary>
        public event Action ProgressEnded;

        /// <summary>
        /// Valeur d'incrémentation
        /// </summary>
        public float IncrementStep { get; set; }

        /// <summary>
        /// Initialiser la barre de progression
        /// </summary>
        /// <param name="p_filesCount">Le nombre de Fichier à charger</param>
        /// <param name="p_max">Totalité du chargement</param>
        /// <param name="p_incrementStep">Incrémentation</param>
        public void Init(int p_filesCount, float p_max, float p_incrementStep = 1)
        {
            // One file or fewer uses the continuous mode, where the file counter is hidden and the
            // count is forced to 1.
            m_typeProgressBar = p_filesCount > 1 ? TypeProgressBar.INCREMENTAL_PROGRESS : TypeProgressBar.CONTINUE_PROGRESS;
            m_filesLoadedCount = 0;

            m_max = p_max;
            IncrementStep = p_incrementStep;

            if (m_typeProgressBar == TypeProgressBar.CONTINUE_PROGRESS)
            {
                m_filesCount = 1;
                if (m_textContainer != null) m_textContainer.SetActive(false);
            }
            else
            {
                m_filesCount = p_filesCount;
            }

            // The counter always starts at file "1" out of m_filesCount.
            SetMessage("1");
            SetProgressMaxText(m_filesCount.ToString());

            Reset();
        }

        /// <summary>
        /// Reset par le retour à 0 de la barre de progression (Utiliser pour le chargement des layout aussi)
        /// </summary>
        public void Reset()
        {
            m_progress = 0;
            // The mask is set to the full border width, which shows an empty bar. The mask covers
            // the part that is not yet filled.
            m_progressBarMask.rectTransform.sizeDelta = new Vector2(m_progressBarBorder.rectTransform.rect.width, m_progressBarMask.rectTransform.rect.height);
        }

        /// <summary>
        /// Reset du pourcentage
        /// </summary>
        public void ResetFileLoaded()
        {
            m_filesLoadedCount = 0;
        }

        /// <summary>
        /// Mettre à jour le texte du progress
        /// </summary>
        /// <param name="p_value"></param>
        public void SetMessage(string p_value)
        {
            if (m_progressText != null) m_progressText.text = p_value;
        }

        /// <summary>
        /// Mettre à jour le texte de progress max
        /// </summary>
        /// <param name="p_value"></param>
        private void SetProgressMaxText(string p_value)
        {
            if (m_progressMaxText != null) m_progressMaxText.text = p_value;
        }

        /// <summary>
        /// Avancement de la barre de progression
        /// </summary>
        /// <param name="p_value"></param>
        public void SetProgress(float p_value)
        {
            m_progress = p_value;
            UpdateBar();
        }

        /// <summary>
        /// Nouvelle valeur de Max
        /// </summary>
        /// <param name="p_newMax"></param>
        public void SetMax(float p_newMax)
        {
            m_max = p_newMax;

            // Zero is checked here, but UpdateBar checks it again, so every update path is
            // protected from dividing by zero.
            if (m_max != 0)
            {
                UpdateBar();
            }
        }

        /// <summary>
        /// Incrémentation de la valeur max
        /// </summary>
        /// <param name="p_addMax"></param>
        public void AddMax(float p_addMax)
        {
            m_max += p_addMax;
            UpdateBar();
        }

        /// <summary>
        /// Méthode d'incrementation par valeur assigné
        /// </summary>
        /// <param name="p_increment"></param>
        public void IncrementProgress(float p_increment)
        {
            m_progress += p_increment;
            UpdateBar();
        }

        /// <summary>
        /// Méthode d'incrementation
        /// </summary>
        public void IncrementProgress()
        {
            m_progress += IncrementStep;
            UpdateBar();
        }

        private void UpdateBar()
        {
            // With no maximum there is no ratio to compute; no width change and no events happen.
            if (m_max == 0) return;

            float width = m_progressBarBorder.rectTransform.rect.width;

            // Example: a 200-wide border, progress 50 of 100 and m_percentOfUnfield 0.2 give a
            // mask of 200 - 200*0.5*0.8 = 120. Even at completion, 20% of the bar stays covered.
            float maskWidth = width - (width * (m_progress / m_max) * (1 - m_percentOfUnfield));

            m_progressBarMask.rectTransform.sizeDelta = new Vector2(maskWidth, m_progressBarMask.rectTransform.rect.height);

            OnProgressValue(m_progress);

            // ProgressEnded fires on every update at or past the maximum, not just once.
            if (m_progress >= m_max)
            {
                OnProgressEnded();
            }
        }

        private void OnProgressValue(float p_value)
        {
            if (ProgressValue != null) ProgressValue.Invoke(p_value);
        }

        private void OnProgressEnded()
        {
            if (ProgressEnded != null) ProgressEnded.Invoke();
        }
    }
}
