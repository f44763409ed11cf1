/*
 * Extends the UI toggle with a double-click event and, when m_useInternal is set, swaps the
 * background's sprite and color and the icon's sprite and color by state. Each pointer handler
 * picks the hover, click or normal set from the Enabled fields when the toggle is on and from the
 * Disabled fields when it is off. So Enabled and Disabled here mean on and off, not interactable.
 * UpdateUI reapplies the normal set after every value change and lays the not-interactable look on
 * top. A click with a count of two raises DoubleClicked instead of toggling.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Debug = UnityEngine.Debug;

namespace GARTATRO.XRSuite.UI
{
	public class XRToggle : Toggle
	{
		#region EVENTS
		/// <summary>
		/// Raised in place of the base click handling, so a double-click does not change IsOn.
		/// </summary>
		public event Action DoubleClicked;
		#endregion

		#region COMPONENTS
		/// <summary>
		/// Master switch: when false, none of the handlers below change any visuals.
		/// </summary>
		[SerializeField]
		private bool m_useInternal;

		/// <summary>
		/// When false, Label reads as empty and writes to it are ignored.
		/// </summary>
		[SerializeField]
		private bool m_useLabel;

		[SerializeField]
		private TextMeshProUGUI m_label;

		[SerializeField]
		private Image m_background;

		/// <summary>
		/// Every icon sprite and color below is applied to this Image.
		/// </summary>
		[SerializeField]
		private Image m_iconLeft;

		[SerializeField]
		private bool m_useImages;

		[SerializeField]
		private bool m_useColor;

		/// <summary>
		/// Applied only by UpdateUI, after the on/off look, so it overrides the background while
		/// not interactable; the icon is left as it is.
		/// </summary>
		[Header("Not interactable State")]
		[SerializeField]
		private Sprite m_notInteractableSprite;

		[SerializeField]
		private Color m_notInteractableColor;

		[Header("Enabled State")]

		[SerializeField]
		private Sprite m_normalBackgroundEnabled;

		[SerializeField]
		private Sprite m_hoverBackgroundEnabled;

		[SerializeField]
		private Sprite m_clickBackgroundEnabled;


		[SerializeField]
		private Color m_normalBackgroundColorEnabled;

		[SerializeField]
		private Color m_hoverBackgroundColorEnabled;

		[SerializeField]
		private Color m_clickBackgroundColorEnabled;


		[Header("Disabled State")]

		[SerializeField]
		private Sprite m_normalBackgroundDisabled;

		[SerializeField]
		private Sprite m_hoverBackgroundDisabled;

		[SerializeField]
		private Sprite m_clickBackgroundDisabled;

		[SerializeField]
		private Color m_normalBackgroundColorDisabled;

		[SerializeField]
		private Color m_hoverBackgroundColorDisabled;

		[SerializeField]
		private Color m_clickBackgroundColorDisabled;

		[SerializeField]
		private bool m_useIcon;



		[Header("Icon State")]
		[SerializeField]
		private Sprite m_iconRightEnabled;

		[SerializeField]
		private Color m_normalColorRightIconEnabled;

		[SerializeField]
		private Color m_hoverColorRightIconEnabled;

		[SerializeField]
		private Color m_clickRightIconEnabled;



		[SerializeField]
		private Sprite m_iconRightDisabled;

		[SerializeField]
		private Color m_normalColorRightIconDisabled;

		[SerializeField]
		private Color m_hoverColorRightIconDisabled;

		[SerializeField]
		private Color m_clickRightIconDisabled;
		#endregion

		#region PROPERTIES
		public string Label
		{
			get { return m_useLabel ? m_label.text : string.Empty; }
			set
			{
				if (m_useLabel)
				{
					m_label.text = value;
					// Rebuilding the layout at once resizes the toggle to fit the new text in the
					// same frame.
					LayoutRebuilder.ForceRebuildLayoutImmediate(m_rectTransform);
				}
			}
		}

		/// <summary>
		/// Setting through IsOn calls UpdateUI directly, so the look refreshes even when the value
		/// is unchanged and onValueChanged does not fire.
		/// </summary>
		public bool IsOn
		{
			get => base.isOn;
			set
			{
				base.isOn = value;
				UpdateUI();
			}
		}
		#endregion

		#region PRIVATE_MEMBERS
		private RectTransform m_rectTransform;
		#endregion

		#region UNITY_METHODS
		protected override void Awake()
		{
			base.Awake();

			m_rectTransform = GetComponent<RectTransform>();

			// Every value change, from a click or from code, reapplies the normal look for the new
			// state.
			this.onValueChanged.AddListener((p_value) => UpdateUI());
		}

		/// <summary>
		/// Updates the visuals without raising onValueChanged, so selection listeners are not
		/// called.
		/// </summary>
		public void SetOnWithoutNotify(bool p_value)
		{
			base.SetIsOnWithoutNotify(p_value);
			UpdateUI();
		}
		#endregion

		#region PUBLIC_METHODS

		public override void OnPointerEnter(PointerEventData p_eventData)
		{
			base.OnPointerEnter(p_eventData);
			// interactable is checked so hovering does not overwrite the not-interactable look set
			// by UpdateUI.
			if (m_useInternal && interactable)
			{
				if (IsOn)
				{
					if (m_useImages) m_background.sprite = m_hoverBackgroundEnabled;
					if (m_useColor) m_background.color = m_hoverBackgroundColorEnabled;
					if (m_useIcon)
					{
						m_iconLeft.sprite = m_iconRightEnabled;
						m_iconLeft.color = m_hoverColorRightIconEnabled;
					}
				}
				else
				{
					if (m_useImages) m_background.sprite = m_hoverBackgroundDisabled;
					if (m_useColor) m_background.color = m_hoverBackgroundColorDisabled;
					if (m_useIcon)
					{
						m_iconLeft.sprite = m_iconRightDisabled;
						m_iconLeft.color = m_hoverColorRightIconDisabled;
					}
				}
			}
		}

		/// <summary>
		/// Restores the normal set for the current state, which may differ from the state on entry
		/// if a click toggled it in between.
		/// </summary>
		public override void OnPointerExit(PointerEventData p_eventData)
		{
			base.OnPointerExit(p_eventData);
			if (m_useInternal && interactable)
			{
				if (IsOn)
				{
					if (m_useImages) m_background.sprite = m_normalBackgroundEnabled;
					if (m_useColor) m_background.color = m_normalBackgroundColorEnabled;
					if (m_useIcon)
					{
						m_iconLeft.sprite = m_iconRightEnabled;
						m_iconLeft.color = m_normalColorRightIconEnabled;
					}
				}
				else
				{
					if (m_useImages) m_background.sprite = m_normalBackgroundDisabled;
					if (m_useColor) m_background.color = m_normalBackgroundColorDisabled;
					if (m_useIcon)
					{
						m_iconLeft.sprite = m_iconRightDisabled;
						m_iconLeft.color = m_normalColorRightIconDisabled;
					}
				}
			}
		}

		/// <summary>
		/// Shows the pressed set for the state before the click toggles it.
		/// </summary>
		public override void OnPointerDown(PointerEventData p_eventData)
		{
			base.OnPointerDown(p_eventData);
			if (m_useInternal && interactable)
			{
				if (IsOn)
				{
					if (m_useImages) m_background.sprite = m_clickBackgroundEnabled;
					if (m_useColor) m_background.color = m_clickBackgroundColorEnabled;
					if (m_useIcon)
					{
						m_iconLeft.sprite = m_iconRightEnabled;
						m_iconLeft.color = m_clickRightIconEnabled;
					}
				}
				else
				{
					if (m_useImages) m_background.sprite = m_clickBackgroundDisabled;
					if (m_useColor) m_background.color = m_clickBackgroundColorDisabled;
					if (m_useIcon)
					{
						m_iconLeft.sprite = m_iconRightDisabled;
						m_iconLeft.color = m_clickRightIconDisabled;
					}
				}
			}
		}

		public override void OnPointerClick(PointerEventData p_eventData)
		{
			// Example: the first click of a double-click arrives with count 1 and toggles; the
			// second arrives with count 2 and only raises DoubleClicked, so the toggle keeps the
			// state from the first click. A third quick click, with count 3, toggles again.
			if (p_eventData.clickCount == 2) OnDoubleClicked();
			else
			{
				// The base handler flips isOn, so the branch below sees the new state after the
				// onValueChanged listener has already applied the same look.
				base.OnPointerClick(p_eventData);
				if (m_useInternal && interactable)
				{
					if (IsOn)
					{
						if (m_useImages) m_background.sprite = m_normalBackgroundEnabled;
						if (m_useColor) m_background.color = m_normalBackgroundColorEnabled;
						if (m_useIcon)
						{
							m_iconLeft.sprite = m_iconRightEnabled;
							m_iconLeft.color = m_normalColorRightIconEnabled;
						}
					}
					else
					{
						if (m_useImages) m_background.sprite = m_normalBackgroundDisabled;
						if (m_useColor) m_background.color = m_normalBackgroundColorDisabled;
						if (m_useIcon)
						{
							m_iconLeft.sprite = m_iconRightDisabled;
							m_iconLeft.color = m_normalColorRightIconDisabled;
						}
					}
				}
			}

		}

		/// <summary>
		/// Order matters: the normal on/off set is applied first, then the not-interactable sprite
		/// and color replace only the background.
		/// </summary>
		private void UpdateUI()
		{
			if (m_useInternal)
			{
				if (IsOn)
				{
					if (m_useImages) m_background.sprite = m_normalBackgroundEnabled;
					if (m_useColor) m_background.color = m_normalBackgroundColorEnabled;
					if (m_useIcon)
					{
						m_iconLeft.sprite = m_iconRightEnabled;
						m_iconLeft.color = m_normalColorRightIconEnabled;
					}
				}

				else
				{
					if (m_useImages) m_background.sprite = m_normalBackgroundDisabled;
					if (m_useColor) m_background.color = m_normalBackgroundColorDisabled;
					if (m_useIcon)
					{
						m_iconLeft.sprite = m_iconRightDisabled;
						m_iconLeft.color = m_normalColorRightIconDisabled;
					}
				}
				if (!interactable)
				{
					if (m_useImages) m_background.sprite = m_notInteractableSprite;
					if (m_useColor) m_background.color = m_notInteractableColor;
				}
			}
		}
		#endregion

		#region PRIVATE_METHODS

		private void OnDoubleClicked()
		{
			DoubleClicked?.Invoke();
		}
		#endregion
	}
}
