/*
 * Builds a grid of toggles from a library's descriptors, one for each entry marked for display,
 * and reports selection, OK, Cancel and double-click to subscribers through events. InitDialog,
 * called through the DialogContent base, sets up the parent's buttons. InitItemGrid then lays out
 * the grid, instantiates and configures each item, raises ItemCreated for each one and
 * FinishedInitDialog at the end. Items are keyed by their index in the full library, not their
 * position in the grid, so hidden entries leave gaps in the keys. OK, Cancel and double-click each
 * raise their event before closing the dialog.
 */
using GARTATRO.XRSuite.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

namespace GARTATRO.RuntimeEditor
{
	public class LibraryDialog : DialogContent
	{
		#region ENUMERATORS
		private enum LibraryType
		{
			DEFAULT,
			ENVIRONMENT
		}
		#endregion

		#region EVENTS
		/// <summary>
		/// Raised once for each shown entry, with its library index, after the item is configured
		/// and added to m_items.
		/// </summary>
		public event Action<int, LibraryItem> ItemCreated;

		public event Action FinishedInitDialog;

		public event Action<int> SelectionChanged;

		public event Action OkButtonClicked;

		public event Action CancelButtonClicked;

		public event Action DoubleClicked;
		#endregion

		#region COMPONENTS
		[SerializeField]
		private LibraryItem m_libraryItemPrefab;

		[SerializeField]
		private GameObject m_libraryItemsGrid;

		[SerializeField]
		private ToggleGroup m_toggleGroup;

		[SerializeField]
		private GameObject m_fade;

		[SerializeField]
		private LibraryType m_libraryType;

		[SerializeField]
		private Library m_library;

		[SerializeField]
		private GridLayoutGroup m_gridLayoutGroup;

		[Tooltip("Item count to Disable the Fade")]
		[SerializeField]
		private bool m_activeFade;

		[SerializeField]
		private int m_columnCount;

		[SerializeField]
		private Vector2 m_cellSize;

		[SerializeField]
		private Vector2 m_spacing;

		[SerializeField]
		private string m_okText;

		[SerializeField]
		private string m_cancelText;
		#endregion

		#region PRIVATE_MEMBERS
		/// <summary>
		/// Library index of the current selection. It starts at the first shown entry, or at 0 when
		/// no entry is shown, because FirstOrDefault then yields a default tuple.
		/// </summary>
		private int m_selectedItemIndex;

		/// <summary>
		/// Index of the first hidden entry, used as the "nothing selected" value; it is -1 when
		/// every entry is shown.
		/// </summary>
		private int m_hiddenItemIndex;

		/// <summary>
		/// Toggles keyed by library index; only shown entries have keys, so SetInteractable throws
		/// for any other index.
		/// </summary>
		private Dictionary<int, Toggle> m_items;

		private float m_width = 734;

		/// <summary>
		/// Overwritten in InitItemGrid from the library type and entry count.
		/// </summary>
		private float m_height = 640;
		#endregion

		#region PROPERTIES
		public int SelectedItemIndex { get => m_selectedItemIndex; }

		/// <summary>
		/// Looks up by library index, so it returns the hidden entry's descriptor while the
		/// selection holds m_hiddenItemIndex after a toggle was turned off.
		/// </summary>
		public LibraryDescriptor SelectedItemDescriptor { get => m_library.LibraryItem.ElementAt(m_selectedItemIndex); }

		/// <summary>
		/// Counts only the shown entries, not the whole library.
		/// </summary>
		public int ItemCount { get => m_items.Count; }

		protected Library Library { get => m_library; }
		#endregion

		#region PUBLIC_METHODS
		public void SetInteractable(int p_index, bool p_value)
		{
			m_items[p_index].interactable = p_value;
		}

		/// <summary>
		/// Example: with no hidden entry, SetSelectedItemID(-1) turns every toggle off, but the
		/// listeners report nothing, so m_selectedItemIndex keeps its old value. Ids that are
		/// neither hidden nor present are ignored.
		/// </summary>
		public void SetSelectedItemID(int p_id)
		{
			if (p_id == m_hiddenItemIndex)
			{
				foreach (Toggle item in m_items.Values)
				{
					item.isOn = false;
				}
			}

			else if (m_items.TryGetValue(p_id, out Toggle selectedItem))
			{
				selectedItem.isOn = true;
				m_selectedItemIndex = p_id;
			}
		}
		#endregion

		#region PRIVATE_METHODS
		/// <summary>
		/// Called from each toggle's listener; stores the id and raises SelectionChanged on every
		/// call.
		/// </summary>
		private void SetSelectedItem(int p_id)
		{
			m_selectedItemIndex = p_id;
			OnSelectionChanged(p_id);
		}

		protected override void InitDialog()
		{

			// Buttons are only ever made visible here, so an empty text leaves the parent's
			// current visibility and caption unchanged.
			if (!string.IsNullOrEmpty(m_okText))
			{
				m_parent.IsOkVisible = true;
				m_parent.OkText = m_okText;
			}
			if (!string.IsNullOrEmpty(m_cancelText))
			{
				m_parent.IsCancelVisible = true;
				m_parent.CancelText = m_cancelText;
			}
			
			// Assigned whatever the button visibility, so any click routes through the handlers
			// that raise events and close.
			m_parent.OkAction = OnOkButtonClicked;
			m_parent.CancelAction = OnCancelButtonClicked;

			// Must exist before InitItemGrid adds items to it.
			m_items = new Dictionary<int, Toggle>();
			InitItemGrid();
			SetSize();
		}

		private void InitItemGrid()
		{
			m_gridLayoutGroup.constraintCount = m_columnCount;
			m_gridLayoutGroup.cellSize = m_cellSize;
			m_gridLayoutGroup.spacing = m_spacing;

			// With no hidden entry, -1 stands for "nothing selected".
			m_hiddenItemIndex = m_library.LibraryItem.Select((p_library, p_index) => (p_library.m_showInDialog, p_index)).
				Where((p_library) => !p_library.m_showInDialog).Select((p_library) => p_library.p_index).DefaultIfEmpty(-1).First();

			// ConfigureButton turns on the toggle matching this value, so it must be set before
			// the loop. Example: visibility flags [false, true, true] give a hidden index of 0 and
			// a selected index of 1.
			m_selectedItemIndex = m_library.LibraryItem.Select((p_library, p_index) => (p_library.m_showInDialog, p_index)).
				Where((p_library) => p_library.m_showInDialog).FirstOrDefault().p_index;

			// f_index is the library index and is used as both key and event id, so flags [false,
			// true, true] give items with keys 1 and 2.
			for (int f_index = 0; f_index < m_library.LibraryItem.Count(); f_index++)
			{
				LibraryDescriptor f_item = m_library.LibraryItem.ElementAt(f_index);

				if (f_item.m_showInDialog)
				{
					LibraryItem f_libraryItem = Instantiate(m_libraryItemPrefab, m_libraryItemsGrid.transform);
					ConfigureButton(f_libraryItem, f_item, m_toggleGroup, f_index, this);
					m_items.Add(f_index, f_libraryItem.Toggle);

					OnItemCreated(f_index, f_libraryItem);
				}
			}

			// Height depends on the type and on the full entry count, hidden entries included.
			// DEFAULT gives 640 above four entries and 410 otherwise; ENVIRONMENT gives 410 and
			// 272.
			if (m_libraryType == LibraryType.DEFAULT && m_library.LibraryItem.Count() > 4)
			{
				m_height = 640;
			}

			else if (m_libraryType == LibraryType.DEFAULT && !(m_library.LibraryItem.Count() > 4))
			{
				m_height = 410;
			}

			else if (m_libraryType == LibraryType.ENVIRONMENT && m_library.LibraryItem.Count() > 4)
			{
				m_height = 410;
			}
			else if (m_libraryType == LibraryType.ENVIRONMENT && !(m_library.LibraryItem.Count() > 4))
			{
				m_height = 272;
			}

			// The fade follows the serialized flag, whatever the item count.
			m_fade.SetActive(m_activeFade);
			// Raised after every item is created, so subscribers see m_items and ItemCount
			// complete.
			OnFinishedInitDialog();
		}

		/// <summary>
		/// The toggle is turned on before its group and listener are attached, so the initial
		/// selection raises no SelectionChanged.
		/// </summary>
		private void ConfigureButton(LibraryItem p_libraryItem, LibraryDescriptor p_item, ToggleGroup p_toggleGroup, int p_index, LibraryDialog p_libraryDialog)
		{
			Toggle f_libraryToggle = p_libraryItem.Toggle;

			if(p_index == m_selectedItemIndex) f_libraryToggle.isOn = true;
			p_libraryItem.Image.sprite = p_item.m_image;
			p_libraryItem.Label.text = p_item.m_label;
			f_libraryToggle.group = p_toggleGroup;

			f_libraryToggle.onValueChanged.AddListener((p_value) => {
				// Turning a toggle off reports the hidden index, so listeners receive "none" as a
				// distinct id; with every entry shown there is no such id and nothing is reported.
				if (p_value || m_hiddenItemIndex >= 0) p_libraryDialog.SetSelectedItem(p_value ? p_index : m_hiddenItemIndex);
			});

			// Each item's double-click closes the dialog through OnDoubleClicked.
			p_libraryItem.DoubleClicked += OnDoubleClicked;
		}

		private void SetSize()
		{

		}

		private void OnSelectionChanged(int p_id)
		{
			SelectionChanged?.Invoke(p_id);
		}

		private void OnItemCreated(int p_index, LibraryItem p_libraryItem)
		{
			ItemCreated?.Invoke(p_index, p_libraryItem);
		}

		private void OnOkButtonClicked(Dialog p_sender, DialogCancelArgs p_args)
		{
			// Subscribers run before Close, so they can still read SelectedItemIndex and
			// SelectedItemDescriptor.
			OkButtonClicked?.Invoke();
			Close();
		}

		private void OnCancelButtonClicked(Dialog p_sender, DialogCancelArgs p_args)
		{
			CancelButtonClicked?.Invoke();
			Close();
		}

		private void OnDoubleClicked()
		{
			DoubleClicked?.Invoke();
			Close();
		}

		private void OnFinishedInitDialog()
		{
			FinishedInitDialog?.Invoke();
		}
		#endregion
	}
}
