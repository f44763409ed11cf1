/*
 * Shows a progress dialog with no OK or Cancel button. Init sets the texts and an optional icon,
 * passes the file count, maximum and step to the ProgressBarManager, and starts a repeating
 * animation that scrolls the bar fill's texture. The animation mirrors a value from 0 to 1 over
 * one unit of time into the material's _UVOffset, and OnDestroy stops it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace GARTATRO.RuntimeEditor
{
	public class ProgressDialog : DialogContent
	{
		#region CONST
		/// <summary>
		/// Default increment step passed to the progress bar manager when the caller gives none.
		/// </summary>
		private const float TEMPO = 1;
		#endregion

		#region COMPONENTS
		[SerializeField]
		private TextMeshProUGUI m_actionText;

		[SerializeField]
		private TextMeshProUGUI m_waitingMessage;

		[SerializeField]
		private Image m_actionIcon;

		[SerializeField]
		private Image m_progressBarFill;

		[SerializeField]
		private ProgressBarManager m_progressBarManager;

		[SerializeField]
		private Shader m_uiOffsetShader;

		private UIAnimation m_offsetAnimation;
		#endregion

		#region PROPERTIES
		public ProgressBarManager ProgressBarManager { get => m_progressBarManager; }
		#endregion

		#region UNITY_METHODS
		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (m_offsetAnimation != null)
			{
				m_offsetAnimation.Stop();
			}
		}
		#endregion

		#region PUBLIC_METHODS
		/// <summary>
		/// A null icon keeps whatever sprite the icon Image already shows.
		/// </summary>
		public void Init(string p_actionText, string p_waitingMessage, int p_fileCount, float p_max, float p_incrementStep = TEMPO, Sprite p_icon = null)
		{
			m_actionText.text = p_actionText;
			m_waitingMessage.text = p_waitingMessage;

			if (p_icon != null)
			{
				m_actionIcon.sprite = p_icon;
			}

			m_progressBarManager.Init(p_fileCount, p_max, p_incrementStep);
			CreateAnimation();
		}

		private void CreateAnimation()
		{
			// The fill gets its own material instance, so setting _UVOffset changes only this
			// image.
			m_progressBarFill.material = new Material(m_uiOffsetShader);
			m_offsetAnimation = new UIAnimation(UIAnimation.PlayMode.Backward, UIAnimation.RepeatMode.Mirror);
			m_offsetAnimation.AddTrack(p_parameters => CreateOffsetAnimation(p_parameters));
			m_offsetAnimation.Run();
		}

		private Battlehub.Utils.FloatAnimationInfo CreateOffsetAnimation(UIAnimation.Parameters p_parameters)
		{
			return new Battlehub.Utils.FloatAnimationInfo(
				0.0f,
				1.0f,
				1,
				Battlehub.Utils.AnimationInfo<object, float>.EaseLinear,
				p_parameters.animation.CreateCallback<float>(TickOffset, p_parameters.track),
				m_progressBarFill);
		}

		/// <summary>
		/// Static because the target image comes from the animation info. Negating the value shifts
		/// the texture toward negative U as the value rises, and the mirror repeat brings it back.
		/// </summary>
		private static void TickOffset(object p_target, float p_value, float p_time, bool p_completed)
		{
			(p_target as Image).material.SetVector("_UVOffset", new Vector4(-p_value, 0, 0, 0));
		}

		public void SetActionText(string p_actionText)
		{
			m_actionText.text = p_actionText;
		}

		public void SetWaitingMessage(string p_waitingMessage)
		{
			m_waitingMessage.text = p_waitingMessage;
		}
		#endregion

		#region PRIVATE_METHODS
		protected override void InitDialog()
		{
			m_parent.IsOkVisible = false;
			m_parent.IsCancelVisible = false;
		}

		/// <summary>
		/// Public wrapper so callers outside the class can close the dialog.
		/// </summary>
		public void CloseDialog()
		{
			Close();
		}
		#endregion
	}
}
