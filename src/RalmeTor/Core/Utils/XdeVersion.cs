/*
 * Reads version numbers from assembly files under Assemblies.Path and checks them against required
 * versions, logging errors when a check fails. CompareOperation pairs a comparison on Version with
 * the symbol shown in messages, and the five static instances wrap Version.CompareTo. Get and
 * GetRaw read the SDK dll's file version through GetGenericFileVersionInfo and fall back to "0.0"
 * when the file is missing. RequireXde checks that file version, while the RequireAssembly
 * overloads check the assembly's own metadata version.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;

namespace RalmeTor.Core.Utils
{
	public class XdeVersion
	{
		public delegate bool CompareDelegate (Version x, Version y);

		public struct CompareOperation {
			public CompareDelegate del;
			public string name;

			public CompareOperation(CompareDelegate op, string n) {
				del = op;
				name = n;
			}
		}

		public static CompareOperation Less = new CompareOperation ( (Version x, Version y) => x.CompareTo(y) < 0, "<");
		public static CompareOperation LessOrEqual = new CompareOperation ( (Version x, Version y) => x.CompareTo(y) <= 0, "<=");
		public static CompareOperation Equal = new CompareOperation ( (Version x, Version y) => x.CompareTo(y) == 0, "==");
		public static CompareOperation Greater = new CompareOperation ( (Version x, Version y) => x.CompareTo(y) > 0, ">");
		public static CompareOperation GreaterOrEqual = new CompareOperation ( (Version x, Version y) => x.CompareTo(y) >= 0, ">=");

		public static Version Get()
		{
			// Only the part before the first '-' is parsed, e.g. a raw "2.3.1-beta" gives 2.3.1,
			// and the "0.0" fallback gives 0.0.
			return new Version(GetRaw().Split('-')[0]);
		}

		public static string GetRaw()
		{
            try
            {
                // A missing file is logged inside GetGenericFileVersionInfo and rethrown, so the
                // caller both logs an error and returns "0.0".
                return GetGenericFileVersionInfo("xsm_sdk_cs.dll").FileVersion;
            }
            catch (FileNotFoundException e)
            {
                return "0.0";
            }
		}

		public static string GetCopyright()
		{
            try
            {
                return GetGenericFileVersionInfo("xsm_sdk_cs.dll").LegalCopyright;
            }
            catch (FileNotFoundException e)
            {
                return "";
            }
		}

		public static void RequireXde(CompareOperation op, string refVersion)
		{
			RequireXde(op, new Version(refVersion));
		}

		public static void RequireXde(CompareOperation op, Version refVersion)
		{
			Version ver = Get();
			
			// The current version is the first argument, e.g. GreaterOrEqual with reference 2.0
			// and current 1.5 fails and logs "XDE required: >=2.0 (current:1.5)".
			if (! op.del(ver, refVersion))
			{
				UnityEngine.Debug.LogError("XDE required: " + op.name + refVersion + " (current:" + ver + ")");
			}
		}

		public static Version GetAssemblyVersion(string assemblyName)
		{
			return new Version(GetAssemblyVersionAsString(assemblyName));
		}
		public static string GetAssemblyVersionAsString(string assemblyName)
		{
            try
            {
                return GetGenericFileVersionInfo(assemblyName).FileVersion.Split('-')[0];
            }
            catch (FileNotFoundException e)
            {
                UnityEngine.Debug.LogError("Assembly " + assemblyName + " was not found");
                return "0.0";
            }
		}

		public static void RequireAssembly(string assemblyName)
		{
			string path = Assemblies.Path + assemblyName;
			try
			{
				// Only a missing file is caught here; any other exception from reading the
				// assembly name reaches the caller.
				AssemblyName.GetAssemblyName(path);
			}
			catch (FileNotFoundException e)
			{
				UnityEngine.Debug.LogError("Assembly " + path + " was not found");
			}
		}

		public static bool RequireAssembly(string assemblyName, CompareOperation op, Version refVersion)
		{
			string path = Assemblies.Path + assemblyName;
			try
			{
				Version loadedVersion = AssemblyName.GetAssemblyName(path).Version;

				if(! op.del(loadedVersion, refVersion))
				{
					UnityEngine.Debug.LogError("Required: " + assemblyName + op.name + refVersion + " (found:" + loadedVersion +")" );
					return false;
				}
				return true;

			}
			catch(FileNotFoundException e)
			{
				UnityEngine.Debug.LogError("Assembly " + path + " was not found");
			}

			return false;
		}

		public static void RequireAssembly(string assemblyName, CompareOperation op, string refVersion)
		{
			RequireAssembly(assemblyName, op, new Version(refVersion));
		}

        /**
         param assemblyName Name of the assembly, with extension
         */
        private static FileVersionInfo GetGenericFileVersionInfo(string assemblyName)
        {
            // Rooted paths are used as given; a relative name is appended directly to
            // Assemblies.Path.
            string path = Path.IsPathRooted(assemblyName) ? assemblyName : Assemblies.Path + assemblyName;
            try
            {
                return FileVersionInfo.GetVersionInfo(path);
            }
            catch (FileNotFoundException e)
            {
                UnityEngine.Debug.LogError("Assembly " + path + " was not found, impossible to know the xde version");
                // Rethrowing lets each caller choose its own fallback value after the error is
                // logged.
                throw e;
            }
        }
    }
}
