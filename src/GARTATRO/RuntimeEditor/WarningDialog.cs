/*
 * Presents a message with an optional icon and up to two buttons. Init stores the button texts,
 * and InitDialog later shows each button only when its text is non-empty, so the buttons reflect
 * Init only if it ran first.
 */
using GARTATRO.RuntimeEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
	public class WarningDialog : DialogContent
	{
		#region COMPONENTS
		[SerializeField]
		private TextMeshProUGUI m_mainText;

		[SerializeField]
		private TextMeshProUGUI m_secondText;

		[SerializeField]
		private Image m_actionIcon;
		#endregion

		#region PRIVATE_MEMBERS
		private string m_okText;

		private string m_cancelText;

		#endregion

		#region PUBLIC_METHODS
		public void Init(Sprite p_icon, string p_okText, string p_cancelText, string p_mainText, string p_secondText)
		{
			if (p_icon != null)
			{
				m_actionIcon.sprite = p_icon;
			}

			else m_actionIcon.gameObject.SetActive(false);
			m_mainText.text = p_mainText;
			m_secondText.text = p_secondText;
			m_okText = p_okText;

			m_cancelText = p_cancelText;
		 }
		#endregion

		#region PRIVATE_METHODS

		protected override void InitDialog()
		{
			m_parent.IsCancelVisible = !string.IsNullOrEmpty(m_cancelText);
			m_parent.IsOkVisible = !string.IsNullOrEmpty(m_okText);
			m_parent.OkText = m_okText;
			m_parent.CancelText = m_cancelText;
		}
		#endregion
	}
}
