/*
 * Holds four application preferences as a value type with field-by-field equality, so two copies
 * are equal only when root folder, import flag, console flag and navigation all match.
 */
using System;

namespace XRTwin.Settings
{
	public struct ApplicationSettings : IEquatable<ApplicationSettings>
	{
		/// <summary>
		/// Each read builds a fresh instance, so callers can change the result without affecting
		/// later reads; the root folder is an "XRTwin" subfolder of the user's Documents folder.
		/// </summary>
		public static ApplicationSettings Default
		{
			get
			{
				return new ApplicationSettings()
				{
					m_rootProjectFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "XRTwin"),
					m_computeShapeOnImport = false,
					m_showPhysicsConsole = false,
					m_navigation = NavigationSoftware.UNITY
				};
			}
		}
		public const string ROOT_PROJECT_KEY = "ProjectsRootDirectory";
		public const string COMPUTE_ON_IMPORT_KEY = "ComputeOnImport";
		public const string SHOW_CONSOLE_KEY = "ShowConsole";
		public const string NAVIGATION_KEY = "Navigation";

		private string m_rootProjectFolder;
		public string RootProjectFolder
		{
			get => m_rootProjectFolder;
			set => m_rootProjectFolder = value;
		}

		private bool m_computeShapeOnImport;
		public bool ComputeShapeOnImport
		{
			get => m_computeShapeOnImport;
			set => m_computeShapeOnImport = value;
		}

		private bool m_showPhysicsConsole;
		public bool ShowPhysicsConsole
		{
			get => m_showPhysicsConsole;
			set => m_showPhysicsConsole = value;
		}

		private NavigationSoftware m_navigation;
		public NavigationSoftware Navigation
		{
			get => m_navigation;
			set => m_navigation = value;
		}

		public bool Equals(ApplicationSettings p_other)
		{
			// String equality here is ordinal and case-sensitive, so folders differing only in
			// letter case compare unequal; two null folders compare equal.
			return m_rootProjectFolder == p_other.m_rootProjectFolder && m_computeShapeOnImport == p_other.m_computeShapeOnImport && m_showPhysicsConsole == p_other.m_showPhysicsConsole && m_navigation == p_other.m_navigation; 
		}

		public override bool Equals(object p_obj)
		{
			// A null argument or a boxed value of another type fails this test and yields false.
			if (p_obj is ApplicationSettings)
			{
				ApplicationSettings settings = (ApplicationSettings)p_obj;
				return Equals(settings);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Navigation is left out, so settings differing only there share a hash code, which
			// still agrees with Equals.
			return HashCode.Combine(m_rootProjectFolder, m_computeShapeOnImport, m_showPhysicsConsole);
		}

		public static bool operator==(ApplicationSettings p_left, ApplicationSettings p_right)
		{
			return p_left.Equals(p_right);
		}

		public static bool operator!=(ApplicationSettings p_left, ApplicationSettings p_right)
		{
			return !(p_left == p_right);
		}
	}
}
