/*
 * Holds the parts of one library grid cell (label, title, toggle, image, animator) for the dialog
 * to fill. It tracks whether the pointer is over the cell and forwards its toggle's double-click
 * as its own DoubleClicked event.
 */
using System;
using UnityEngine;
using TMPro;
using GARTATRO.XRSuite.UI;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace GARTATRO.RuntimeEditor
{
	public class LibraryItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		#region EVENTS
		public event Action DoubleClicked;
		#endregion

		#region COMPONENTS
		[SerializeField]
		private TextMeshProUGUI m_label;

		[SerializeField]
		private TextMeshProUGUI m_title;

		[SerializeField]
		private XRToggle m_toggle;

		[SerializeField]
		private Image m_image;

		[SerializeField]
		private Animator m_animator;
		#endregion

		#region PROPERTIES
		public TextMeshProUGUI Label { get => m_label; set => m_label = value; }

		public TextMeshProUGUI Title { get => m_title; set => m_title = value; }

		public XRToggle Toggle { get => m_toggle; set => m_toggle = value; }

		public Image Image { get => m_image; set => m_image = value; }

		public Animator Animator { get => m_animator; set => m_animator = value; }
		#endregion

		#region PRIVATE_MEMBERS
		private float m_prevClickTime;

		private int m_clickCounter;

		private bool m_isHovered;
		#endregion

		#region UNITY_METHODS
		/// <summary>
		/// Subscribing in Start and unsubscribing in OnDestroy pairs the handler with the item's
		/// lifetime; a double-click before Start is not forwarded.
		/// </summary>
		private void Start()
		{
			m_toggle.DoubleClicked += OnDoubleClicked;
		}

		private void OnDestroy()
		{
			m_toggle.DoubleClicked -= OnDoubleClicked;
		}
		#endregion

		#region PUBLIC_METHODS
		/// <summary>
		/// Only sets the hover flag; the method is virtual, so subclasses can extend it.
		/// </summary>
		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			m_isHovered = true;
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
			m_isHovered = false;
		}
		#endregion

		#region PROTECTED_METHODS
		protected virtual void OnDoubleClicked()
		{
			DoubleClicked?.Invoke();
		}
		#endregion
	}
}
