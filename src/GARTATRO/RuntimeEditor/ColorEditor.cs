/*
 * Colour field widget: an image shows the opaque RGB, the x-scale of an alpha bar holds alpha, and
 * the Color property recombines them. The colour can come from SetColor, from a selector dialog
 * built by the Dialog factory, or from an IEyeDropper on the same GameObject. Each of these paths
 * ends in OnColorChanged, which updates the display and raises ColorChanged. During an eye-dropper
 * pick the prior colour is kept so that a cancel can restore it.
 */
using System;
using HSVPicker;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
	public class ColorEditor : MonoBehaviour
	{
		[Header("Color indicator")]
		[SerializeField]
		private UIControl m_control;
		[SerializeField]
		private Image m_mainColor;
		[SerializeField]
		private Button m_openSelector;
		[SerializeField]
		private Toggle m_pickerToggle;

		[Header("Alpha indicator")]
		[SerializeField]
		private GameObject m_alphaLayer;
		[SerializeField]
		private RectTransform m_alphaValue;
		[SerializeField]
		private bool m_useAlpha;

		public delegate Dialog SelectorCreator(out IColorDialog p_content); 

		private Dialog m_dialogSelector;
		private IColorDialog m_colorSelector;

		public event Action<Color> ColorChanged;
		public event Action ColorPickerOpened;
		public IEyeDropper EyeDropper => m_eyeDropper;
		/// <summary>
		/// With alpha editing on, red shown with a bar scale of 0.4 returns (1,0,0,0.4); with it
		/// off, the alpha is always 1.
		/// </summary>
		public Color Color
		{
			get
			{
				var color = m_mainColor.color;
				color.a = m_useAlpha ? m_alphaValue.transform.localScale.x : 1;
				return color;
			}
		}

        public SelectorCreator Dialog { private get; set; }
		public bool CanEditAlpha
		{
			get => m_useAlpha;
			set
			{
				m_useAlpha = value;
				m_alphaLayer.SetActive(m_useAlpha);
			}
		}

		/// <summary>
		/// Moves the CancelAction subscription from the old dialog to the new one, so only the
		/// current dialog's close clears the selector.
		/// </summary>
		private Dialog SelectorDialog
		{
			get => m_dialogSelector;
			set
			{
				if (m_dialogSelector != null)
				{
					m_dialogSelector.CancelAction -= OnDialogSelectorClosed;
				}
				m_dialogSelector = value;
				if (m_dialogSelector != null)
				{
					m_dialogSelector.CancelAction += OnDialogSelectorClosed;
				}
			}
		}

		private IEyeDropper m_eyeDropper;
		private Color m_colorBeforePick;

		private void Awake()
		{
			m_eyeDropper = GetComponent<IEyeDropper>();
		}

		private void OnEnable()
		{
			m_openSelector.onClick.AddListener(OnSelect);
			m_pickerToggle.onValueChanged.AddListener(OnPickerStateChanged);
			if (m_eyeDropper != null)
			{
				m_eyeDropper.ColorChanged += OnColorChanged;
				m_eyeDropper.PickEnded += OnEndPick;
				m_eyeDropper.PickCanceled += OnCancelPick;
			}
		}

		private void OnDisable()
		{
			m_openSelector.onClick.RemoveListener(OnSelect);
			m_pickerToggle.onValueChanged.RemoveListener(OnPickerStateChanged);
			if (m_eyeDropper != null)
			{
				m_eyeDropper.ColorChanged -= OnColorChanged;
				m_eyeDropper.PickEnded -= OnEndPick;
				m_eyeDropper.PickCanceled -= OnCancelPick;
			}
		}

		/// <summary>
		/// Keeps the alpha bar's visibility in step with the serialized flag when it is edited in
		/// the inspector.
		/// </summary>
		private void OnValidate()
		{
			if (m_alphaLayer != null && m_alphaLayer.activeSelf != m_useAlpha)
				CanEditAlpha = m_useAlpha;
		}

		/// <summary>
		/// The bar is rescaled only when alpha is editable, so with it off an incoming alpha is
		/// dropped.
		/// </summary>
		public void SetColorWithoutNotify(Color p_color)
		{
			var color = p_color;
			if (m_useAlpha)
			{
				m_alphaValue.localScale = new Vector3(p_color.a, 1f, 1f);
			}

			color.a = 1f;
			m_mainColor.color = color;
		}

		public void SetColor(Color p_color)
		{
			OnColorChanged(p_color);
		}

		public void Close()
		{
			if (SelectorDialog != null)
			{
				SelectorDialog.Close();
			}
		}

		public void SetInteractable(bool p_value) 
		{
			m_control.SetState(p_value);
		}

		protected virtual void OnColorChanged(Color p_color)
		{
			SetColorWithoutNotify(p_color);
			ColorChanged?.Invoke(p_color);
		}

		protected virtual void OnColorPickerOpened()
		{
			ColorPickerOpened?.Invoke();
		}

		private void OnSelect()
		{
			// Only one selector can be open at a time; OnDialogSelectorClosed clears it so the
			// next click opens a new one.
			if (m_colorSelector != null) return;

			SelectorDialog = Dialog?.Invoke(out m_colorSelector);
			// A factory that is unset or yields no content leaves no selector open.
			if(m_colorSelector == null) return;

			m_colorSelector.Init(Color, m_useAlpha);
			m_colorSelector.ColorChanged += OnColorChanged;
			OnColorPickerOpened();
		}

		private void OnDialogSelectorClosed(Dialog p_sender, DialogCancelArgs p_args)
		{
			m_colorSelector.ColorChanged -= OnColorChanged;
			m_colorSelector = null;
		}

		private void OnPickerStateChanged(bool p_value)
		{
			// Turning the toggle off does not stop picking; OnEndPick and OnCancelPick switch it
			// off once the eye dropper finishes.
			if (p_value)
			{
				// Stores the colour, including its alpha, so that cancelling restores
				// that value.
				m_colorBeforePick = Color;
				m_eyeDropper.StartPicking();
			}
		}

		private void OnEndPick()
		{
			if (m_pickerToggle.isOn)
			{
				m_pickerToggle.isOn = false;
			}
		}

		private void OnCancelPick()
		{
			SetColorWithoutNotify(m_colorBeforePick);
			ColorChanged?.Invoke(m_colorBeforePick);

			if (m_pickerToggle.isOn)
			{
				m_pickerToggle.isOn = false;
			}
		}
	}
}
