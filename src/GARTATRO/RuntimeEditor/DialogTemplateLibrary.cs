using System.Collections.Generic;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
	/// <summary>
	/// Library referencing all diallogs
	/// </summary>
    [CreateAssetMenu(fileName = "DialogTemplateLibrary", menuName = "LS/Dialog Template Library")]
    public class DialogTemplateLibrary : ScriptableObject
	{
		/// <summary>
		/// List of all Dialog (templates) declared in available editor
		/// </summary>
		[SerializeField, Header("The first dialog is the default dialog.")]
		LibraryItem<Dialog>[] m_dialogTemplate = default;

		/// <summary>
		/// Window collection
		/// </summary>
		public LibraryItem<Dialog>[] DialogTemplates
		{
			// The first entry is used as the default by GetDefaultDialogTemplate.
			get => m_dialogTemplate;
		}

		/// <summary>
		/// Search into the ressources a dialog with the given name
		/// </summary>
		public Dialog GetDialogTemplate(string p_name)
        {
			// Search by name; returns null when nothing matches, and DialogManager then falls back
			// to the default.
			return m_dialogTemplate.GetItem(p_name);
		}

		/// <summary>
		/// Specificially return the simple dialog template
		/// </summary>
		public Dialog GetDefaultDialogTemplate()
        {
			// An empty library gives null, and a later Instantiate throws.
			if (m_dialogTemplate.Length > 0)
				return m_dialogTemplate[0].Item;
			return null;
        }
    }
}
