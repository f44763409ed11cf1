/*
 * Fills a dialog with a main text, a description and an Optimize button beside Cancel.
 */
using GARTATRO.RuntimeEditor;
using TMPro;
using UnityEngine;
namespace XRTwin
{
	public class OptimizeDialog : DialogContent
	{
		[SerializeField]
		private TextMeshProUGUI m_mainText;
		[SerializeField]
		private TextMeshProUGUI m_description;
		#region Private variable
		private bool m_isOkDisabled = false;
		#endregion
		/// <summary>
		/// The flag is read only here, so DisableOkButton hides the button only if it is called
		/// before initialisation.
		/// </summary>
		protected override void InitDialog()
		{
			m_parent.IsOkVisible = !m_isOkDisabled;
			m_parent.OkText = "Optimize";
			m_parent.IsCancelVisible = true;
		}

		#region Public methods
		public void DisableOkButton() => m_isOkDisabled = true;
		public void SetMainText(string p_text) => m_mainText.text = p_text;
		public void SetDescription(string p_description) => m_description.text = p_description;
		#endregion
	}
}
