/*
 * Scans the open scene for haptic setup problems, records each as an Issue, and can correct one of
 * them in place. CheckScene runs four checks in a fixed order: the relaxation factor check, the
 * master chain loop check, the device connection test through the native virtuoseAPI library, and
 * the callback check handed to CoreChecker. The three public flags gate the first three checks,
 * while the callback check runs every time. Results go into lists that the four-argument
 * CheckScene swaps in, so the caller owns and reads them afterwards. When dryrun is false, the
 * relaxation fix is applied and its GameObject is recorded.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Haptic
{
	public class HapticChecker : ISceneChecker
	{
		[SerializeField]
		public bool checkMasterUnicity = true;
		[SerializeField]
		public bool checkUC            = true;
		[SerializeField]
		public bool checkVirtuoseConnection = true;

		private List<Issue>    issues = new List<Issue>();
		private List<GameObject> modifiedGameObjects = new List<GameObject>();

		/// <summary>
		/// These values are the integer indices that GetOptions exposes and that GetOption and
		/// SetOption switch on. CHECK_UC is 0, CHECK_MASTER_UNICITY is 1 and
		/// CHECK_VIRTUOSE_CONNECTION is 2, so the enum order, not the field order, fixes each
		/// index.
		/// </summary>
		private enum Options : int
		{
			CHECK_UC = 0,
			CHECK_MASTER_UNICITY,
			CHECK_VIRTUOSE_CONNECTION
		}

		/// <summary>
		/// Builds index-to-name pairs from the enum, giving {0:"CHECK_UC",
		/// 1:"CHECK_MASTER_UNICITY", 2:"CHECK_VIRTUOSE_CONNECTION"}.
		/// </summary>
		public Dictionary<int, string> GetOptions()
		{
			var options = new Dictionary<int, string>();
			foreach (var val in Enum.GetValues(typeof(Options)))
			{
				options.Add((int)val, val.ToString());
			}

			return options;
		}
		
		public bool GetOption(int index)
		{
			switch (index)
			{
			case (int)Options.CHECK_UC:
				return checkUC;
			case (int)Options.CHECK_MASTER_UNICITY:
				return checkMasterUnicity;
			case (int)Options.CHECK_VIRTUOSE_CONNECTION:
				return checkVirtuoseConnection;
			}

			// An unknown index reads as false, and SetOption ignores an unknown index without any
			// error.
			return false;
		}

		public void SetOption(int index, bool value)
		{
			switch (index)
			{
			case (int)Options.CHECK_UC:
				checkUC = value;
				break;
			case (int)Options.CHECK_MASTER_UNICITY:
				checkMasterUnicity = value;
				break;
			case (int)Options.CHECK_VIRTUOSE_CONNECTION:
				checkVirtuoseConnection = value;
				break;
			}
		}

		public string ModuleName
		{
			get { return "haptic"; }
		}

		/// <summary>
		/// VirtOpen returns a native context pointer, and IntPtr.Zero means the open failed.
		/// </summary>
		[DllImport("virtuoseAPI", EntryPoint="virtOpen")]
		private static extern IntPtr VirtOpen([MarshalAs(UnmanagedType.LPStr), In] string address);
		[DllImport("virtuoseAPI", EntryPoint="virtClose")]
		private static extern int VirtClose(IntPtr ctx);


		public void CheckScene(bool dryrun, List<Issue> issues, List<GameObject> modifiedGameObjects)
		{
			// Swaps in the caller's lists so the results land there. Later calls to the
			// one-argument overload keep appending to those same lists.
			this.issues = issues;
			this.modifiedGameObjects = modifiedGameObjects;
			CheckScene(dryrun);
		}

		public void CheckScene(bool dryrun)
		{
			CheckUC(dryrun);
			XdeVirtuose[] virtuoses = null;
			// The scene lookup runs only when a check needs it, and both checks return early when
			// the array is null.
			if (checkVirtuoseConnection || checkMasterUnicity)
			{
				virtuoses = GameObject.FindObjectsOfType<XdeVirtuose>();
			}
			CheckVirtuoseMasterOrder(virtuoses, dryrun);
			CheckVirtuosesConnection(virtuoses);
			CheckMethodCaller();
		}

		private void CheckUC(bool dryrun = true)
		{
			if (!checkUC) {
				return;
			}
			XdeScene xdeScene = GameObject.FindObjectOfType<XdeScene>();
			// No warning is raised when there is no XdeScene, when the factor is already 0, or
			// when the engine is CDDIF.
			if (xdeScene == null || xdeScene.ucRelaxationFactor == 0 || xdeScene.engine == xde_types.core.collision_solver.CDDIF)
			{
				return;
			}

			XdeHapticManipulator[] xdeManipulators = GameObject.FindObjectsOfType<XdeHapticManipulator>();
			bool hasActiveMaster = false;
			// hasActiveMaster becomes true at the first manipulator enabled in the hierarchy. With
			// no manipulators it stays false.
			foreach (var xdeMan in xdeManipulators)
			{
				hasActiveMaster = XdeBehaviour.EnabledInHierarchy(xdeMan);
				if (hasActiveMaster)
				{
					break;
				}
			}

			if (hasActiveMaster)
			{
				string msg = ("'" + xdeScene.gameObject.name + "' Uc Relaxation Factor > 0");
				issues.Add(new Issue(msg, xdeScene.gameObject, Issue.LEVEL.WARNING, "Set Uc Relaxation Factor to 0"));
				// A dry run only reports the issue. Otherwise the GameObject is recorded first and
				// then the factor is set to 0.
				if (!dryrun)
				{
					modifiedGameObjects.Add(xdeScene.gameObject);
					xdeScene.ucRelaxationFactor = 0;
				}
			}
		}

		private void CheckVirtuoseMasterOrder(XdeVirtuose[] virtuoses, bool dryrun = true)
		{
			if (!checkMasterUnicity || virtuoses == null)
			{
				return;
			}
			int nbVirtuose = virtuoses.Length;
			if (nbVirtuose <= 1)
			{
				return;
			}

			// From each virtuose, the loop follows master links while the master is enabled, for
			// at most nbVirtuose steps. Reaching j == nbVirtuose means the chain went round a
			// cycle. For example, with A.master=B, B.master=A and n=2, starting from A gives B
			// (j=1), then A (j=2), and the loop stops because j == n. Only the first loop found is
			// reported before returning.
			for (int i = 0; i < nbVirtuose; i++)
			{
				XdeVirtuose cur = virtuoses[i];
				int j = 0;
				for (; XdeBehaviour.EnabledInHierarchy(cur.master) && j < nbVirtuose; cur = cur.master, j++)
				{ }
				if (j == nbVirtuose)
				{
					cur = virtuoses[i];
					string msg = "'" + cur.name + "' Loop in the dependency order of the virtuoses (starts with " + cur.name + ")";
					issues.Add(new Issue(msg, cur.gameObject, Issue.LEVEL.ERROR, null));
					return;
				}
			}
		}

		private void CheckMethodCaller()
		{
			// Pairs every callback's caller with the matcher that owns it, skipping matchers whose
			// callbacks are null. Each pair is then validated by CoreChecker into the shared
			// issues list.
			var callerAndBehaviour = new List<KeyValuePair<Core.UI.MethodCaller, MonoBehaviour>>();
			foreach (XdeVirtuoseMatcher matcher in GameObject.FindObjectsOfType<XdeVirtuoseMatcher>())
			{
				if (matcher.callbacks != null)
				{
					foreach (var xdecallback in matcher.callbacks)
					{
						callerAndBehaviour.Add(new KeyValuePair<Core.UI.MethodCaller, MonoBehaviour>(xdecallback.caller, matcher));
					}
				}
			}
			foreach(var kvp in callerAndBehaviour)
			{
				CoreChecker.CheckMethodCaller(kvp.Key, kvp.Value, issues);				
			}
		}

		private void CheckVirtuosesConnection(XdeVirtuose[] virtuoses)
		{
			if (!checkVirtuoseConnection || virtuoses == null || virtuoses.Length == 0)
			{
				return;
			}

			// On Android, or when the DLL check fails, each virtuose gets a warning instead of a
			// test, and no native call is made.
			if (Application.platform == RuntimePlatform.Android || !RalmeTor.Core.Utils.Plugins.CheckDll("virtuoseAPI"))
			{
				foreach (var virty in virtuoses)
				{
					string msg = "The library VirtuoseAPI.dll was not found, skipping the connection test for the virtuose "+ virty.address;
					issues.Add(new Issue(msg, virty.gameObject, Issue.LEVEL.WARNING, null));
				}
				return;
			}

			foreach (var xdeVirtuose in virtuoses)
			{
				if (!TestVirtuoseConnection(xdeVirtuose.address))
				{
					string msg = ("'" + xdeVirtuose.name + "' Unable to connect to virtuose " + xdeVirtuose.address);
					issues.Add(new Issue(msg, xdeVirtuose.gameObject, Issue.LEVEL.ERROR, null));
				}
			}
		}

		/// <summary>
		/// A null or empty address fails without a native call. A successful open is closed at
		/// once, because only whether the open returned non-zero matters.
		/// </summary>
		private bool TestVirtuoseConnection(string address)
		{
			if (String.IsNullOrEmpty(address))
			{
				return false;
			}

			var virtCtx = VirtOpen(address);
			if (virtCtx != IntPtr.Zero)
			{
				VirtClose(virtCtx);
				return true;
			}
			return false;
		}
	}
}
