/*
 * Drives a Unity license panel. Init must run first: it stores the color theme and gathers every
 * LicenseViewer under this object, and SetLicense then hands license data and that theme to each
 * viewer. Mode, status and message changes go through serialized configurator components. Button
 * handlers forward clicks to Action properties that outside code assigns, so a click does nothing
 * while its action is unset.
 */
using LicenseManager.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using static LicenseManager.Core.LicenseBase;

namespace LicenseManager.View
{
	public class LicenseController : MonoBehaviour
	{
		#region Fields
		[Header("Info")]
		[SerializeField] protected TMP_Text m_title;
		[SerializeField] protected TMP_Text m_message;

		[Header("Configuration")]
		[SerializeField] private StatusConfigurator m_viewConfigurator;
		[SerializeField] private StatusConfigurator m_messageConfigurator;
		[SerializeField] private ModeConfigurator m_modeConfigurator;

		private ColorTheme m_colorTheme;
		private List<LicenseViewer> m_viewers;
		#endregion

		#region Properties
		/// <summary>
		/// The setter is public and the getter private, so outside code can wire the handler but
		/// only this class can invoke it.
		/// </summary>
		public Action DesactivateFloatingLicense { private get; set; }

		public Action<string> DesactivateNodelockOffline { private get; set; }

		public Action DesactivateNodelockOnline { private get; set; }

		public Action ForceVerification { private get; set; }

		public string Title { get => m_title.text; set => m_title.text = value; }
		#endregion

		#region Methods
		public virtual void Init(ColorTheme p_colorTheme)
		{
			// A null theme is rejected here, since SetLicense later passes this theme to every
			// viewer.
			m_colorTheme = p_colorTheme != null ? p_colorTheme : throw new ArgumentNullException("[" + GetType().Name + "] Start, m_colorTheme is null");

			var viewers = GetComponentsInChildren<LicenseViewer>();
			// The null check keeps m_viewers non-null after Init, so SetLicense can loop even when
			// no viewers were found.
			m_viewers = viewers == null ? new List<LicenseViewer>() : viewers.ToList();
		}

		internal void SetLicense(LicenseDefinition p_license, TokenLibrary p_tokens)
		{
			// If Init has not run yet, m_viewers is still null and this loop throws.
			foreach (var viewer in m_viewers)
			{
				viewer.UpdateLicenseInfo(p_license, p_tokens);
				viewer.Init(m_colorTheme);
			}
		}

		public void Display(bool p_value)
		{
			gameObject.SetActive(p_value);
		}

		public void DisplayMachine()
		{
			m_modeConfigurator.ApplyState(ModeConfigurator.Mode.NODELOCK);
			// Forces an immediate layout rebuild of all canvases, so the mode change shows up in
			// the layout without waiting for the next frame.
			Canvas.ForceUpdateCanvases();
		}

		public void DisplayFloating()
		{
			m_modeConfigurator.ApplyState(ModeConfigurator.Mode.SERVER);
			Canvas.ForceUpdateCanvases();
		}

		public void SetStatus(StatusConfigurator.State p_state)
		{
			m_viewConfigurator.ApplyState(p_state);
			Canvas.ForceUpdateCanvases();
		}

		public void SetMessage(string p_message, StatusConfigurator.State p_state)
		{
			m_message.text = p_message;
			m_messageConfigurator.ApplyState(p_state);
		}

		public virtual void OnClickForceVerification()
		{
			ForceVerification?.Invoke();
		}

		public virtual void OnClickDesactivateFloatingLicense()
		{
			DesactivateFloatingLicense?.Invoke();
		}

		public virtual void OnClickDesactivateNodelockOnline()
		{
			DesactivateNodelockOnline?.Invoke();
		}

		public void OnClickDesactivateNodelockOffline()
		{
			// Asks the user for a save location, suggesting DeactivationRequest.xml, and passes
			// whatever path BrowserUtility returns to the offline deactivation handler.
			string path = BrowserUtility.GetSavingPath("Save deactivation request file", string.Empty, "DeactivationRequest.xml", "XML file", "xml");
			DesactivateNodelockOffline?.Invoke(path);
		}
		#endregion
	}
}
