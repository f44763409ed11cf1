/*
 * Finds the XDE install folder and builds paths to its managed assemblies and native plugins. In
 * the Editor these paths are built from Root.Path under the current directory, and in a player
 * build from Application.dataPath. Plugins picks an x86_64 or x86 subfolder depending on which
 * folder exists, and gives platform file extensions. CSVParser splits comma-separated text into
 * rows and parses rows into Displacement or Vector3 values with invariant-culture floats.
 */
using System;

using UnityEngine;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace RalmeTor.Core.Utils
{
    public class Root
	{
		/// <summary>
		/// Cached folder path. It starts as Assets/XDE relative to the project directory and is
		/// replaced by the first search hit.
		/// </summary>
		private static string m_XdeFolder;

		static Root()
		{
			m_XdeFolder = "Assets" + System.IO.Path.DirectorySeparatorChar + "XDE";
		}

		public static string Path
		{
			get
			{
				// The recursive search runs only while the cached folder is missing, and a hit is
				// cached for later calls. When nothing is found it returns "" and caches nothing,
				// so the next call searches again.
				if (!Directory.Exists(m_XdeFolder))
				{
					string[] scripts = Directory.GetDirectories("Assets", "XDE", SearchOption.AllDirectories);
					if (scripts.Length == 0) { return ""; }
					// With several matches it logs an error and still uses the first entry
					// returned.
					if (scripts.Length > 1) Debug.LogError("More than one XDE directory found, please clean up your Asset folder");

					m_XdeFolder = scripts[0];
				}
				return m_XdeFolder;
			}
		}
	}

	public class Assemblies
	{
		public static string Path
		{
			get
			{
				StringBuilder path = new StringBuilder();
				// A player build uses dataPath/Managed/, while the Editor uses bin/assemblies/
				// under the XDE root.
				if (!Application.isEditor)
				{
					path.Append(Application.dataPath);
					path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"
					path.Append("Managed");
					path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"

				}
				else
				{
					string xde_root = Root.Path;
					if (string.IsNullOrEmpty(xde_root)) { return ""; }
					// A relative root such as "Assets/XDE" gets the current directory prefixed:
					// position 1 is 's', not ':', and position 0 is not a separator. A root like
					// "C:..." or one starting with a separator is used as is.
					if (string.IsNullOrEmpty(xde_root) || xde_root.Length <= 2 || !(xde_root[1] == ':' || xde_root[0] == System.IO.Path.DirectorySeparatorChar))
					{
						path.Append(System.IO.Directory.GetCurrentDirectory());
						path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"				
					}
					path.Append(xde_root);
					path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"
					path.Append("bin");
					path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"
					path.Append("assemblies");
					path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"
				}
				return path.ToString();
			}
		}

	}

    public class Plugins {
		public const string buildType32 = "x86";
		public const string buildType64 = "x86_64";
		/// <summary>
		/// Prefers x86_64 when both folders exist. When neither exists it logs a message and still
		/// returns x86_64.
		/// </summary>
		public static string GetBuildType()
		{
            StringBuilder path = new StringBuilder();
            path.Append(System.IO.Directory.GetCurrentDirectory());
            path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"			
            path.Append(Root.Path);
            path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"
            path.Append("bin");
            path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"
            path.Append("Plugins");
            path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"

            string p = path.ToString();

			if (System.IO.Directory.Exists(p+buildType64))
			{
				return buildType64;
			}
            if (System.IO.Directory.Exists(p + buildType32))
            {
                return buildType32;
            }
			Debug.Log("plugins directory does not exists. Assuming a 64bit installation.");
			return buildType64;
		}

		public static string Path
		{
			get
			{
				StringBuilder path = new StringBuilder();
				if (!Application.isEditor)
				{
					path.Append(Application.dataPath);
					path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"
					path.Append("Plugins");
					path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"
					// In a player build the x86_64 subfolder is appended only when it exists;
					// otherwise the path ends at Plugins/.
					if (System.IO.Directory.Exists(path.ToString()+System.IO.Path.DirectorySeparatorChar+buildType64))
					{
						path.Append(buildType64);
						path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"
					}
				}
				else
				{
					path.Append(System.IO.Directory.GetCurrentDirectory());
					path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"			
					path.Append(Root.Path);
					path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"
					path.Append("bin");
					path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"
					path.Append("Plugins");
					path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"
					path.Append(GetBuildType());
					path.Append(System.IO.Path.DirectorySeparatorChar); //trailing "/"
				}
				return path.ToString();
			}
		}


		/// <summary>
		/// Takes a library name without extension and adds LibraryExtension, so "foo" becomes
		/// foo.dll on Windows. It returns true if the file is in an x86_64 subfolder of Path or
		/// directly in Path.
		/// </summary>
		public static bool CheckDll(string dll_name)
		{
			char path_sep = System.IO.Path.DirectorySeparatorChar;
			return System.IO.File.Exists(Path + path_sep + buildType64 + path_sep + dll_name + LibraryExtension)||
			System.IO.File.Exists(Path + path_sep +  dll_name + LibraryExtension); ;
		}

		public static bool IsWindows
		{
			get
			{
				PlatformID platform = System.Environment.OSVersion.Platform;
                bool isUnixLike = (platform == PlatformID.Unix) ||
                  (platform == PlatformID.MacOSX) || ((int)platform == 128);
                // Any platform value not listed here counts as Windows.
                return !isUnixLike;
            }
		}

		public static string LibraryExtension
		{
			get
			{
				// macOS also gets ".so", because IsWindows treats it as Unix-like.
				if (!IsWindows) return ".so";
				return ".dll";
			}
		}

		public static string ExecutableExtension
		{
			get
			{
				if (!IsWindows) return "";
				return ".exe";
			}
		}

	}


    public static class CSVParser
    {

        /// <summary>
        /// Splits on '\n' and then on ',' after trimming each line, so a '\r' from CRLF line ends
        /// is removed. Quoting is not handled, so a comma inside quotes still splits the field. An
        /// empty file gives no rows, a trailing newline adds a last row holding one empty string,
        /// and read errors propagate.
        /// </summary>
        public static void ParseCSV(string filepath, out List<List<string>> result)
        {
            string textData = System.IO.File.ReadAllText(filepath);

            result = new List<List<string>>();
            if (textData == "") return;
            foreach(string line in textData.Split("\n"[0]))
            {
                string[] datas = line.Trim().Split(","[0]);
                List<string> vals = new List<string>();
                for(int i =0; i < datas.Length; i++)
                {
                    vals.Add(datas[i]);
                }
                result.Add(vals);
            }

        }

		public static bool TryFloatParse(string s, out float res)
        {
			// Invariant culture makes "1.5" parse the same way under locales that use a comma as
			// the decimal separator.
			return float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out res);
		}

		/// <summary>
		/// Columns are position x, y, z, then rotation w, x, y, z, and columns past the seventh are
		/// ignored. The &amp;&amp; chain stops at the first failure: the failing component is set
		/// to 0 and later components keep their earlier values.
		/// </summary>
		public static bool TryParse(List<string> data, ref xde.unity.math.Displacement d)
        {
			if (data.Count < 7)
			{
				Debug.LogError("CSV file should contain list of displacements");
				return false;
			}

			int dummy = 1;
		
			bool parse = (dummy != 0)
				&&(TryFloatParse(data[0], out d.position.x))
				&&(TryFloatParse(data[1], out d.position.y))
				&& (TryFloatParse(data[2], out d.position.z))
				&& (TryFloatParse(data[3], out d.rotation.w))
				&& (TryFloatParse(data[4], out d.rotation.x))
				&& (TryFloatParse(data[5], out d.rotation.y))
				&& (TryFloatParse(data[6], out d.rotation.z));
			if (!parse)
			{
				Debug.LogError("Error parsing data :" + data);
			}
			return parse;
		}

		/// <summary>
		/// Columns are x, y, z, and extra columns are ignored. Parsing stops at the first failure,
		/// as in the Displacement overload.
		/// </summary>
		public static bool TryParse(List<string> data, ref Vector3 v)
		{
			if (data.Count < 3)
			{
				Debug.LogError("CSV file should contain list of vector3");
				return false;
			}
			bool parse = (true)
				&& (TryFloatParse(data[0], out v.x))
				&& (TryFloatParse(data[1], out v.y))
				&& (TryFloatParse(data[2], out v.z));
			if (!parse)
			{
				Debug.LogError("Error parsing data :" + data);
			}
			return parse;
		}
	}

}
