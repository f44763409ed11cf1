using System;
using System.Collections.Generic;
using System.Linq;
using Battlehub.UIControls;
using Battlehub.UIControls.DockPanels;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.RuntimeEditor
{
	/// <summary>
	/// Manage all dialogs in the scene.
	/// Dialogs cna be instantiate with a Dialog Template FROM a Dialog Library (to use them, you need to assign LibraryItem in the prefab).
	/// You can open a dialog escencially in two ways : a simple dialog, a dialog with a custom content.
	/// </summary>
	public class DialogManager : MonoBehaviour
	{
		// --- FIELDS ---
		[SerializeField] Region m_dialogRegionPrefab = null;

		/// <summary>
		/// Modal regions are added here, and the two extra nodes created in Start are placed next
		/// to this panel's Modal node, so it must be assigned before Start runs.
		/// </summary>
		[SerializeField] DockPanel m_dockPanels = null;
		[SerializeField] DialogTemplateLibrary m_dialogTemplates = null;   // Components of all possible dialogs
		[SerializeField] Color m_backgroundColor = default;

		/// <summary>
		/// Node behind the modal node for the backgrounds
		/// </summary>
		Transform m_modalInBackground = null;

		/// <summary>
		/// Node where all regions are instantiated before being validated and moved to the dock panels modal 
		/// </summary>
		Transform m_modalInstanciating = null;

		/// <summary>
		/// Background material to show that the modal is active (cover DockPanel.Modal)
		/// </summary>
		Image m_modalBackground = null;

		/// <summary>
		/// Kept in opening order: the last entry is the top dialog, and ReactivatePrevious and
		/// RefreshBackground both walk from the end.
		/// </summary>
		List<KeyValuePair<Dialog, DialogInfo>> m_dialogs = null;

		/// <summary>
		/// Called when a dialog is destroyed
		/// </summary>
		public event DialogAction DialogDestroyed;

		/// <summary>
		/// Called when a dialog is opened
		/// </summary>
		public event DialogAction DialogOpened;

		/// <summary>
		/// Check if at lease one dialog is opened
		/// </summary>
		public bool IsDialogOpened
		{
			// Throws before Start has run, because the list is only created there.
			get => m_dialogs.Count > 0;
		}

		// --- METHODS ---
		void Start()
		{
			// Init
			m_dialogs = new List<KeyValuePair<Dialog, DialogInfo>>();

			// Init dialog holder
			InstantiateInstantiatingNode();
			// The behind node must exist before the background is created, because the background
			// Image is parented to it.
			InstantiateBehindBackground();
			InstantiateBackground(m_modalInBackground);
			// Starts hidden; RefreshBackground turns it on only while some visible dialog has
			// EnableModalBackground set.
			m_modalBackground.gameObject.SetActive(false);
		}

		/// <summary>
		/// Close last dialog opened
		/// </summary>
		public void CloseDialog()
		{
			// Closing with these arguments goes through the Closed event into OnDestroyed, which
			// removes the entry and reactivates the dialog below.
			if (IsDialogOpened)
				m_dialogs.Select(x => x.Key).LastOrDefault().Close(false, true);
		}

		/// <summary>
		/// Close all dialog opened
		/// </summary>
        public void CloseAllDialogs()
        {
			if (IsDialogOpened)
            {
				foreach (Dialog dialog in m_dialogs.Select(x => x.Key))
                {
					// Unsubscribed first so OnDestroyed does not change m_dialogs while this loop
					// is enumerating it.
					dialog.Closed -= OnDestroyed;
				    dialog.Close(false, true);

				// Call delete event
				if (DialogDestroyed != null)
					DialogDestroyed(dialog);
				}

				// Cleared by hand since OnDestroyed no longer runs for these dialogs;
				// RefreshBackground is not called, so any regions already moved under the behind
				// node stay there.
				m_dialogs.Clear();
				m_modalBackground.gameObject.SetActive(false);
            }
        }

		#region Show Template
		/// <summary>
		/// Show a dialog and instantiate a new content from the given prefab.
		/// </summary>
		/// <returns> Return the new dialog</returns>
		public Dialog ShowDialog(string p_dialogTemplate, Sprite p_icon, string p_header, Transform p_content, DialogAction<DialogCancelArgs> p_okAction = null,
			string p_okText = "OK", DialogAction<DialogCancelArgs> p_cancelAction = null, string p_cancelText = "Cancel", 
			float p_minWidth = 420, float p_minHeight = 200, float p_preferredWidth = 700, float p_preferredHeight = 400, bool p_canResize = true, bool p_closeOtherModal = true, bool p_enableModalBehaviour = true)
		{
			// The inner ShowDialog returns null when the template name is null, empty or not
			// found, and the next line then throws.
			Dialog dialog = ShowDialog(p_dialogTemplate, p_icon, p_header, p_okAction, p_okText, p_cancelAction, p_cancelText, p_minWidth, p_minHeight, p_preferredWidth, p_preferredHeight, p_canResize, p_closeOtherModal, p_enableModalBehaviour);

			// Make new content child
			dialog.Content = p_content;

			// Instantiate a new region for the dilog
			m_dockPanels.AddModalRegion(
				dialog.HeaderRoot,
				dialog.transform,
				p_minWidth, p_minHeight,
				new Rect(0, 0, p_preferredWidth, p_preferredHeight),
				true,
				p_canResize, 50);

			// Refresh modal active
			RefreshBackground();

			return dialog;
		}
		#endregion

		#region Show Message
		/// <summary>
		/// Show a dialog with a pre-formated content. Use Dialog.Content to change it!
		/// </summary>
		/// <returns> Return the new dialog</returns>
		public Dialog ShowDialog(string p_dialogTemplate, Sprite p_icon, string p_header, string p_content, DialogAction<DialogCancelArgs> p_okAction = null, string p_okText = "OK",
			DialogAction<DialogCancelArgs> p_cancelAction = null, string p_cancelText = "Cancel", 
			float p_minWidth = 350, float p_minHeight = 115, float p_preferredWidth = 350, float p_preferredHeight = 100, bool p_canResize = false, bool p_closeOtherModal = true, bool p_enableModalBehaviour = true)
		{
			// This overload keeps the template's own content and only places the dialog in a modal
			// region.
			Dialog dialog = ShowDialog(p_dialogTemplate, p_icon, p_header, p_okAction, p_okText, p_cancelAction, p_cancelText, p_minWidth, p_minHeight, p_preferredWidth, p_preferredHeight, p_canResize, p_closeOtherModal, p_enableModalBehaviour);
			
			// Instantiate a new region for the dilog
			m_dockPanels.AddModalRegion(
				dialog.HeaderRoot,
				dialog.transform,
				p_minWidth, p_minHeight,
				new Rect(0, 0, p_preferredWidth, p_preferredHeight),
				true,
				p_canResize, 50);

			// Refresh modal active
			RefreshBackground();

			return dialog;
		}

		/// <summary>
		/// Actual function to show a dialog
		/// </summary>
		/// <returns> Return the new dialog</returns>
		Dialog ShowDialog(string p_dialogTemplate, Sprite p_icon, string p_header, DialogAction<DialogCancelArgs> p_okAction = null, string p_okText = "OK",
			DialogAction<DialogCancelArgs> p_cancelAction = null, string p_cancelText = "Cancel",
			float p_minWidth = 350, float p_minHeight = 115, float p_preferredWidth = 350, float p_preferredHeight = 100, bool p_canResize = false, bool p_closeOtherModal = true, bool p_enableModalBehaviour = true)
		{

			// Deactivate previous dialogs behaviours
			if (p_closeOtherModal && m_dialogs.Count > 0)
			{
				// Only the top dialog is hidden here, while the DialogInfo path hides every open
				// dialog.
				Dialog lastDialog = m_dialogs.Select(x => x.Key).LastOrDefault();
				lastDialog.Hide();
			}

			// Get dialog prefab in template
			Dialog dialogToInstantiate = GetDialogTemplate(p_dialogTemplate);

			// Instanciate dialog (do NOT move it now)
			Dialog dialog = Instantiate(dialogToInstantiate);
			// The header is only used to name the GameObject, so duplicate headers give duplicate
			// names.
			dialog.name = "Dialog " + p_header;

            dialog.Icon = p_icon;
			dialog.HeaderText = p_header;

			dialog.OkAction = p_okAction;
			dialog.OkText = p_okText;

			// The cancel button shows only when a cancel action is given; without one,
			// p_cancelText is ignored.
			if (p_cancelAction != null)
			{
				dialog.CancelAction = p_cancelAction;
				dialog.CancelText = p_cancelText;

				dialog.IsCancelVisible = true;
			}
			else
				dialog.IsCancelVisible = false;

			// Save info
			DialogInfo info = new DialogInfo(p_dialogTemplate, p_minWidth, p_minHeight, p_preferredWidth, p_preferredHeight, p_canResize, p_closeOtherModal, p_enableModalBehaviour, false);
            
			// Registered right away, with the last DialogInfo argument false, while the DialogInfo
			// path registers only after validation.
			m_dialogs.Add(new KeyValuePair<Dialog, DialogInfo>(dialog, info));

			// Listen destruction
			dialog.Closed += OnDestroyed;

			return dialog;
		}
		#endregion

		#region Shared
		/// <summary>
		/// Instantiate region for dilog
		/// </summary>
		/// <param name="p_content"> content used when instantiating dialog </param>
		/// <param name="p_dialogInfo"> information on the dialog</param>
		/// <returns></returns>
		public Dialog ShowDialog(Transform p_content, DialogInfo p_dialogInfo)
		{
			// Deactivate previous dialogs
			if (p_dialogInfo.CloseOtherModal && m_dialogs.Count > 0)
			{
				// Hides every open dialog, not just the top one, so ReactivatePrevious has to show
				// them again on close.
				DeactivatePrevious();
			}
			
			// Ensure that modal is enabled, so we can call dialog.LoadLayout
			m_dockPanels.Modal.gameObject.SetActive(true);
			
			// Instanciate region in instantiate node (to avoir IsActive exception)
			RectTransform instanciatingNode = m_modalInstanciating.GetComponent<RectTransform>();
			// Returns before anything is created, so no region is left behind.
			if (instanciatingNode == null)
				return null;

			// The region is built under the inactive WIP node so the layout is not live yet.
			// Dynamic dialogs are never user-resizable because their size follows the content.
			Region region = m_dockPanels.AddRegion(
				instanciatingNode,
				p_dialogInfo.MinWidth, p_dialogInfo.MinHeight,
				new Rect(0, 0, p_dialogInfo.PreferredWidth, p_dialogInfo.PreferredHeight),
				true,
				!p_dialogInfo.IsDynamic && p_dialogInfo.CanUserResize, 50, m_dialogRegionPrefab);

			// An unknown template name falls back to the first library entry; with an empty
			// library this stays null and Instantiate throws.
			Dialog dialogToInstantiate = m_dialogTemplates.GetDialogTemplate(p_dialogInfo.Template);


			// Get dialog prefab in template
			//  try to found specific prefab for the given name
			if (dialogToInstantiate == null)
				dialogToInstantiate = m_dialogTemplates.GetDefaultDialogTemplate();

            Dialog dialogToReturn = Instantiate(dialogToInstantiate, region.Content);

			// Children - content
			region.AddContent(dialogToReturn.transform, dialogToReturn.HeaderRoot);

			// Drag zones and the raycast background are moved to the region and put first, so they
			// draw behind the dialog.
			foreach (Transform dragZone in dialogToReturn.DragZones)
			{
				dragZone.SetParent(region.Content.transform, false);
				dragZone.SetAsFirstSibling();
			}
			if (dialogToReturn.RaycastableBackground != null)
			{
				dialogToReturn.RaycastableBackground.transform.SetParent(region.Content.transform, false);
				dialogToReturn.RaycastableBackground.transform.SetAsFirstSibling();
                // Catches drag events on the background so they do not reach the panels
                // underneath.
                dialogToReturn.RaycastableBackground.gameObject.AddComponent<EatDragEvent>();
			}

			// Call content observer
			dialogToReturn.Content = p_content;

			// Activate dialog (that automatically activate the region) to track layout size
			ActivateDialog(dialogToReturn, p_dialogInfo);

			// delay info cos DiaogToInstantiate.IsValid turn true in async function
			if (dialogToReturn.IsValid)
				ValidateInstantiation(region, dialogToReturn, p_dialogInfo);
            else
            {
                // The handler is never removed; if DialogValidated fires more than once, the
                // dialog is added to m_dialogs more than once.
                dialogToReturn.DialogValidated += p_sender =>
                {
                    ValidateInstantiation(region, dialogToReturn, p_dialogInfo);
                };
            }

            // Listen destruction
            dialogToReturn.Closed += OnDestroyed;

			// The dialog may not be in m_dialogs yet, so IsDialogOpened and CloseDialog can miss
			// it until it is validated.
			return dialogToReturn;
        }

		/// <summary>
		/// Configure dialog and move it to dock panel. the window is no longer considered WIP
		/// </summary>
		void ValidateInstantiation(Region p_region, Dialog p_dialog, DialogInfo p_dialogInfo)
		{
			// Move dialog
			p_region.transform.SetParent(m_dockPanels.Modal.transform, false);
		
			// Add ResizeHandle for dynamic dialogs
			if (p_dialogInfo.IsDynamic)
			{
				// The emitter on the dialog and the tracker on the region let the region follow
				// the content size.
				ContentSizeEmitter sizeEmitter = p_dialog.gameObject.AddComponent<ContentSizeEmitter>();

				ContentSizeTracker tracker = p_region.gameObject.AddComponent<ContentSizeTracker>();
				tracker.SizeEmitter = sizeEmitter;

				// Forces a layout pass so the region gets the right size now rather than on a
				// later frame.
				UIUtils.RefreshContentFitter(p_dialog.transform as RectTransform);
			}

			// Save info
			m_dialogs.Add(new KeyValuePair<Dialog, DialogInfo>(p_dialog, p_dialogInfo));

			// Refresh modal active
			RefreshBackground();

			// Call event
			DialogOpened?.Invoke(p_dialog);
		}

		/// <summary>
		/// Turns on nested regions and then the content so their layout observers run before
		/// validation. p_dialogInfo is not used.
		/// </summary>
		void ActivateDialog(Dialog p_dialog, DialogInfo p_dialogInfo)
		{
			// Activate dialog to trigger content observer
			Region[] regions = p_dialog.Content.GetComponentsInChildren<Region>();
			foreach (Region region in regions)
			{
				region.gameObject.SetActive(true);
			}

			p_dialog.Content.gameObject.SetActive(true);
		}

		/// <summary>
		/// The name is lowercased and compared exactly, so library item names must be lowercase to
		/// match.
		/// </summary>
		Dialog GetDialogTemplate(string p_dialogTemplate)
		{
			// Fail
			if (string.IsNullOrEmpty(p_dialogTemplate))
					return null;

			// Clean
			p_dialogTemplate = p_dialogTemplate.ToLower();

			// Search for a dialog
			foreach (LibraryItem<Dialog> item in m_dialogTemplates.DialogTemplates)
			{
				if (item.Name.Equals(p_dialogTemplate))
				{
					return item.Item;
				}
			}

			// Fail
			return null;
		}

		/// <summary>
		/// Handles every Closed event and is unsubscribed first, so a later close of the same
		/// dialog is ignored.
		/// </summary>
		void OnDestroyed(Dialog p_sender, bool? p_result)
		{
			p_sender.Closed -= OnDestroyed;

			if (p_sender == null)
				return;

			// Dialogs not in the list, such as unvalidated ones, are skipped and leave the
			// background unchanged.
			if (!m_dialogs.Select(x => x.Key).Contains(p_sender))
				return;

			Remove(p_sender);
			ReactivatePrevious();
			// Runs after ReactivatePrevious because hidden dialogs are not active in the hierarchy
			// and cannot be chosen as the top modal.
			RefreshBackground(); // after reactivate since invisible containers don’t reduce rectangle mask and so on
		}
		#endregion

		#region Utility
		/// <summary>
		/// Remove dialog from m_dialogs
		/// </summary>
		void Remove(Dialog p_dialog)
		{
			if (p_dialog == null)
				return;

			// Remove OldValue
			KeyValuePair<Dialog, DialogInfo> value = m_dialogs.First(x => x.Key == p_dialog);
			// Removes one entry; First throws if the dialog is missing, which OnDestroyed checks
			// for beforehand.
			m_dialogs.Remove(value);

			// Call delete event
			if (DialogDestroyed != null)
				DialogDestroyed(p_dialog);

			// Destroy object
			p_dialog.Close();
		}

		/// <summary>
		/// Deactivate all dialogs
		/// </summary>
		void DeactivatePrevious()
		{
			// Get old value behaviour
			List<Dialog> dialogs = m_dialogs.Select(x => x.Key).ToList();

			// Update all dialog behaviour
			for (int i = m_dialogs.Count - 1; i >= 0; i--)
			{
				// Deactivate dialog behaviour
				dialogs[i].Hide();
			}
		}

		/// <summary>
		/// Reactivate last dialog behaviour
		/// </summary>
		void ReactivatePrevious()
		{
			//destroyed dialog is already removed from m_dialogs by Remove() (OnDestroyed(), called from DeactivatePrevious() the fist time)
			if (m_dialogs.Count <= 0)
				return;

			// Get old value behaviour
			List<Dialog> dialogs = m_dialogs.Select(x => x.Key).ToList();
			// Walks down from the top and shows dialogs until one that closed the others, so a
			// stack of non-closing dialogs all come back.
			List<DialogInfo> infos = m_dialogs.Select(x => x.Value).ToList();

			// Update all dialog behaviour
			for (int i = m_dialogs.Count - 1; i >= 0; i--)
			{
				// Activate dialog behaviour
				dialogs[i].Show();

				// If we want to stay inside the current dialog in the background, stop
				if (infos[i].CloseOtherModal)
					return;
			}
		}

		/// <summary>
		/// Update the background mask
		/// </summary>
        void RefreshBackground()
		{
			// Last throws when no active dialog wants a background, and the catch is the path for
			// no modal at all.
			try
			{

				// Only active dialogs count, so hidden ones below are never picked as the top
				// modal.
				KeyValuePair<Dialog, DialogInfo> lastModal = m_dialogs.Last(x => x.Value.EnableModalBackground && x.Key.gameObject.activeInHierarchy);
				// This is the region's index inside its current parent, either the Modal node or
				// the behind node.
				int lastModalRegionIndex = lastModal.Key.ParentRegion.transform.GetSiblingIndex();
				// If the top region already sits in the behind node, the regions after it go back
				// to Modal; the Background Image is the behind node's last child and is never
				// moved.
				if (lastModal.Key.ParentRegion.transform.parent == m_modalInBackground)
				{
					// exemple DockPanels_Terminal, m_modalInBackground = 2, siblings = 4
					if (m_modalInBackground.childCount > 1)
						//move the modal background from m_modalInBackground to m_dockPanels.Modal, under
						ReparentChildren(m_modalInBackground, m_dockPanels.Modal.transform, lastModalRegionIndex, m_modalInBackground.childCount - 2, 0);
				}
				else
				{
					// exemple DockPanels_Terminal, modal = 3, siblings = 6
					//move the modal background from m_dockPanels.Modal to m_modalInBackground
					if (lastModalRegionIndex > 0)
						ReparentChildren(m_dockPanels.Modal.transform, m_modalInBackground, 0, lastModalRegionIndex-1, m_modalInBackground.childCount-1);
				}
				// Enable graphics for the Modal Bg until the last but one region/dialog before the last one will get inactive (by ReactivatePrevious())
				m_modalBackground.gameObject.SetActive(true);

			}
			//no active modal anymore
			catch (Exception)
			{
				//move the modal background back under m_dockPanels.Modal
				if (m_modalInBackground.childCount > 1)
					ReparentChildren(m_modalInBackground, m_dockPanels.Modal.transform, 0, m_modalInBackground.childCount - 2, 0);

				// Disable Cover until the last but dialog will get active (by ReactivatePrevious())
				m_modalBackground.gameObject.SetActive(false);
			}
		}

		// exemple ReparentChildren(p_source, p_target, 0, 1, 0);
		//	p_source =m_dockPanels.Modal.transform -> contains 3 game object (2 childs)
		//	p_target =m_modalInBackground.transform -> no childs

		/// <summary>
		/// Move children from parent to another parent
		/// </summary>
		/// <param name="p_source"> parent of children that will be copied</param>
		/// <param name="p_target"> parent where children will be moved</param>
		/// <param name="p_start"> Start index of children</param>
		/// <param name="p_end"> End index of children included</param>
		/// <param name="p_insert"> Where to insert children in the target</param>
		void ReparentChildren(Transform p_source, Transform p_target, int p_start, int p_end, int p_insert)
		{
			// Every check logs and returns without moving anything, so bad indexes leave the
			// hierarchy as it was.
			if (p_source == null || p_target == null)
			{
				Debug.LogError("Source or p_target parent is null");
				return;
			}

			// p_end is inclusive, so start 0 and end 1 move two children.
			if (p_start < 0 || p_end >= p_source.childCount || p_start > p_end)
			{
				Debug.LogError("Invalid p_start or p_end index");
				return;
			}

			if (p_insert < 0 || p_insert > p_target.childCount)
			{
				Debug.LogError("Invalid p_insert index: " + p_insert);
				return;
			}

			// Children are collected first because reparenting changes the source's indexes during
			// a loop.
			List<Transform> children = new List<Transform>();
			for (int i = p_start; i <= p_end; i++)
			{
				children.Add(p_source.GetChild(i));
			}

			for (int i = 0; i < children.Count; i++)
			{
				Transform child = children[i];
				// The world position is kept here, unlike the other SetParent calls in this class.
				child.SetParent(p_target);
				// Keeps the source order: start 0 and insert 2 place them at 2, 3 and so on.
				child.SetSiblingIndex(p_insert+i);
			}
		}
		#endregion

		#region Background
		/// <summary>
		/// Create an empty gameobject behind Modal node
		/// </summary>
		GameObject InstantiateBehindBackground()
		{
			// Get Sibling index
			int index = m_dockPanels.Modal.transform.GetSiblingIndex();

			// A full-size node one index before Modal, so anything moved here is drawn under the
			// modal panel.
			GameObject model = new GameObject("Modal_In_Background", typeof(RectTransform));

			model.transform.SetParent(m_dockPanels.Modal.transform.parent, false);
			model.transform.SetSiblingIndex(index);
			TagetFitParent(model);

			// Get new origin
			m_modalInBackground = model.transform;

			return model;
		}

		/// <summary>
		/// Create a gameobject to store the fake region during instanciation
		/// </summary>
		GameObject InstantiateInstantiatingNode()
		{
			// parent has worldPositionStay == true, so the child won’t be at far away 
			GameObject model = new GameObject("Modal_WIP_Instanciation", typeof(RectTransform));

			// Created inactive so regions built under it stay inactive until ValidateInstantiation
			// moves them.
			model.transform.SetParent(m_dockPanels.Modal.parent, true);
			TagetFitParent(model);
			model.SetActive(false);

			// Get new origin
			m_modalInstanciating = model.transform;

			return model;
		}

		/// <summary>
		/// Create a color background in the p_parent
		/// </summary>
		GameObject InstantiateBackground(Transform p_parent)
		{
			// Instantiate background
			GameObject model = new GameObject("Background", typeof(Image));

			// The Image covers the whole behind node and is its only child at first, so later
			// regions are inserted before it.
			model.transform.SetParent(p_parent, false);
			TagetFitParent(model);

			m_modalBackground = model.GetComponent<Image>();
			m_modalBackground.color = m_backgroundColor;

			return model;
		}

		/// <summary>
		/// Set rect transform of p_object to cover parent
		/// </summary>
		void TagetFitParent(GameObject p_object)
		{
			// Only works on objects that have a RectTransform; all three creators here add one.
			RectTransform rectTransform = p_object.GetComponent<RectTransform>();

			rectTransform.localPosition = Vector3.zero;
			rectTransform.localScale = Vector3.one;
			rectTransform.anchorMin = Vector2.zero;
			rectTransform.anchorMax = Vector2.one;
			rectTransform.offsetMin = Vector2.zero;
			rectTransform.offsetMax = Vector2.zero;
		}
		#endregion
	}
}
