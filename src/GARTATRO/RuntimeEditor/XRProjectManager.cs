/*
 * Adds XR paths to a desktop project manager. Screenshot previews live in a configured folder
 * inside the project. A project counts as valid only when its scene file exists, named after the
 * project with the configured extension.
 */
using System.IO;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
	public abstract class XRProjectManager : DesktopProjectManager
	{
		#region COMPONENTS
		[SerializeField]
		protected string m_sceneExtension;

		[SerializeField]
		protected string m_replayExtension;

		[SerializeField]
		protected string m_screenshotsFolder;
		#endregion

		#region PROPERTIES
		public string SceneExtension { get => m_sceneExtension; }
		public string ReplayExtension { get => m_replayExtension; }
		public string ScreenshotsFolder { get => m_screenshotsFolder; }
		public abstract string CurrentProjectID { get; set; }
		public string LastOpenedProject { get; set; }
		#endregion

		#region PUBLIC_METHODS
		public string GetPreviewPath(string p_project, string p_image)
		{
			return Path.GetFullPath(Path.Combine(GetProjectPath(p_project), Path.Combine(m_screenshotsFolder, p_image)));
		}

		public string GetScenePath(string p_project)
		{
			// Example: project "Demo" with extension "scene" resolves to Demo.scene inside the
			// project folder, so the extension is stored without its dot.
			return Path.GetFullPath(Path.Combine(GetProjectPath(p_project), p_project + "." + m_sceneExtension));
		}
		#endregion

		#region PROTECTED_METHODS
		protected override bool ValidateProject(string p_project)
		{
			return File.Exists(GetScenePath(p_project));
		}
		#endregion //PROTECTED_METHODS
	}
}
