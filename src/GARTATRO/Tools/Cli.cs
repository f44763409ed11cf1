using System;
using System.Linq;

namespace GARTATRO.Tools
{
	/// <summary>
	/// Command line interface tools
	/// </summary>
	public static class Cli
	{
		#region Public Methods

		/// <summary>
		/// Returns the command line arg following the passed name
		/// </summary>
		/// <param name="p_name">Name to search within the command line</param>
		public static string GetArg(string p_name)
		{
			return GetArg(Environment.GetCommandLineArgs(), p_name);
		}

		/// <summary>
		/// Returns if passed name parameter was found within the command line
		/// </summary>
		/// <param name="p_name">Name to search within the command line</param>
		public static bool HasArg(string p_name)
		{
			return HasArg(Environment.GetCommandLineArgs(), p_name);
		}

		/// <summary>
		/// Returns the command line arg following the passed name
		/// </summary>
		/// <param name="p_argList">List of command line arguments</param>
		/// <param name="p_name">Name to search within the command line</param>
		public static string GetArg(string[] p_argList, string p_name)
		{
			foreach (int i in Enumerable.Range(0, p_argList.Length))
			{
				// A name at the end of the list has no following value, and the search then moves
				// on to later matches or returns null.
				if (IsParam(p_argList[i], p_name) && p_argList.Length > i + 1) return p_argList[i + 1];
			}
			return null;
		}

		/// <summary>
		/// Returns if passed name parameter was found within the passed argument list
		/// </summary>
		/// <param name="p_argList">List of command line arguments</param>
		/// <param name="p_name">Name to search within the command line</param>
		public static bool HasArg(string[] p_argList, string p_name)
		{
			foreach (int i in Enumerable.Range(0, p_argList.Length))
			{
				if (IsParam(p_argList[i], p_name)) return true;
			}
			return false;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Matches the bare name or the name with a double-dash prefix, case-sensitively.
		/// </summary>
		private static bool IsParam(string p_argVal, string p_name)
		{
			return p_argVal == p_name || p_argVal == "--" + p_name;
		}

		#endregion
	}
}
