/*
 * Shows a background progress bar with a title and subtitle whose visibility follows the queued
 * work. Start registers it with the application, AddMax raises the target and shows the UI, and
 * IncrementProgress advances the bar. When the bar manager raises ProgressEnded, Reset zeroes the
 * bar and hides everything again.
 */
using TMPro;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
	public class BackgroundProgress : MonoBehaviour
	{
		[SerializeField]
		private DesktopApplication m_application; //Kinda ugly but it's the quickest way
		[SerializeField]
		private TMP_Text m_title;
		[SerializeField]
		private TMP_Text m_subtitle;
		[SerializeField]
		private GameObject m_progressBar;
		[SerializeField]
		private ProgressBarManager m_progressBarManager;

		/// <summary>
		/// Write-only; the text is kept across Reset and reappears with the next AddMax.
		/// </summary>
		public string Title
		{
			set => m_title.text = value;
		}

		public string Subtitle
		{
			set => m_subtitle.text = value;
		}

		 void Start()
		{
			m_application.SetBackgroundProgress(this);
			m_progressBarManager.Init(0, 0f, 1f);
			m_progressBarManager.ProgressEnded += Reset;
			ShowBackgroundProgress(false);
		}

		public void IncrementProgress()
		{
			m_progressBarManager.IncrementProgress();
		}

		public void AddMax(float p_addMax)
		{
			m_progressBarManager.AddMax(p_addMax);
			ShowBackgroundProgress(true);
		}

		private void Reset()
		{
			m_progressBarManager.ResetFileLoaded();
			m_progressBarManager.SetMax(0);
			m_progressBarManager.SetProgress(0);
			ShowBackgroundProgress(false);
		}

		private void ShowBackgroundProgress(bool p_show)
		{
			m_progressBar.SetActive(p_show);
			m_title.gameObject.SetActive(p_show);
			m_subtitle.gameObject.SetActive(p_show);
		}
	}
}
