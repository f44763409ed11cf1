/*
 * Shows the application version in a dialog with its OK and Cancel buttons hidden, and wires two
 * buttons to open caller-supplied paths with the system's URL handler.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GARTATRO.RuntimeEditor
{
	public class AboutDialog : DialogContent
	{
		#region COMPONENTS
		[SerializeField]
		private Button m_releaseNoteButton;

		[SerializeField]
		private Button m_documentationButton;

		[SerializeField]
		private TextMeshProUGUI m_versionText;
		#endregion

		#region PUBLIC_METHODS
		public void Init(string p_releaseNotePath, string p_documentationPath)
		{
			// Each call adds another listener, so calling Init twice makes one click open the path
			// twice.
			m_releaseNoteButton.onClick.AddListener(() => { Application.OpenURL(p_releaseNotePath); });
			m_documentationButton.onClick.AddListener(() => { Application.OpenURL(p_documentationPath); });
		}
		#endregion

		#region PRIVATE_METHODS
		protected override void InitDialog()
		{
			m_parent.IsOkVisible = false;
			m_parent.IsOkVisible = false;
			m_parent.IsCancelVisible = false;

			m_versionText.text = Application.version;
		}
		#endregion
	}
}
