using System;

namespace Calnelix.SDK.Projects.Tools.Extensions
{
	public static class VersionExtension
	{
		/// <summary>
		/// Utile pour formatter la version de telle sorte à ne pas 
		/// afficher la révision et la version bien.
		/// Cela correspond au numéro de version associé au patch ..
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "Version management")]
		public  static string ToString3(this Version version) 
		{   
			return (version.Major + "."+ version.Minor + "." + version.Build); 
		}
	}
}
