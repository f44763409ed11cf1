/*
 * Migrates a scene from three older stereo and network components to their ZMQ counterparts, and
 * reports a warning Issue for every XdeOpenGlWindow, XdeHoloScene and XdeFrameLock it finds.
 * Unless the run is a dry run, each such object is also converted. Its GameObject is recorded as
 * modified and a matching ZMQ component is added or reused. That component is filled from the old
 * one with CopyFrom, and the old one is then destroyed. The three passes follow the same pattern
 * and differ only in the types involved. All of them write to issue and modified-object lists held
 * in fields that CheckScene sets.
 */
using System.Collections.Generic;
using UnityEngine;

using RalmeTor.Core;
using XdeNetwork;
using XdeStereo;

namespace RalmeTor.Zmq
{
	/// <summary>
	/// This script can be called at any time to inspect and replace deprecated stereo and network components in any scene of any application.
	/// This is useful during the migration process.
	/// </summary>
	public class ZMQChecker : ISceneChecker
	{
		/// <summary>
		/// No options are offered: an empty map is returned, GetOption always reports false and
		/// SetOption ignores its input.
		/// </summary>
		public Dictionary<int, string> GetOptions() 
		{
			Dictionary<int, string> options = new Dictionary<int, string>();
			return options;
		}

		public bool GetOption (int index)
		{
			return false;
		}

		public void SetOption (int index, bool value)
		{
		}
		
		public string ModuleName{
			get{
				return "zmq";
			}
		}
		
		/// <summary>
		/// Stores the caller's lists in fields before scanning, so issues and touched objects land
		/// in the caller's collections; the one-argument overload reuses whichever lists were
		/// stored last, or the class's own empty lists if none were.
		/// </summary>
		public void CheckScene(bool dryrun, List<Issue> issues, List<GameObject> modifiedGameObjects ) 
		{
			this.issues = issues;
			this.modifiedGameObjects = modifiedGameObjects;
			CheckZMQDeprecatedElements(dryrun);
		}
		
		public void CheckScene(bool dryrun)
		{
			CheckZMQDeprecatedElements(dryrun);
		}
		
		private void CheckZMQDeprecatedElements(bool dryrun)
		{
			// Unity's FindObjectsOfType skips inactive objects, so components on disabled
			// GameObjects are neither reported nor replaced.
			var openGlWindows = GameObject.FindObjectsOfType<XdeStereo.XdeOpenGlWindow>();
			for (int i = 0; openGlWindows != null && i < openGlWindows.Length; i++)
			{
				var oldWindow = openGlWindows[i];
				string line = string.Format("'{0}' {1} is now deprecated. Please replace it with XdeStereo.XdeZMQOpenGlWindow", oldWindow.gameObject.name, oldWindow.GetType());
				issues.Add(new Issue(line,oldWindow.gameObject,Issue.LEVEL.WARNING,"The component XdeStereo.XdeOpenGlWindow will be replaced by a XdeStereo.XdeZMQOpenGlWindow"));
				if(!dryrun)
				{
					modifiedGameObjects.Add(oldWindow.gameObject);
					// An existing replacement is reused instead of adding a second one, so a rerun
					// or a half-migrated object still ends with a single new component whose
					// settings come from CopyFrom.
					XdeZMQOpenGlWindow xdeOpenGlWindow = oldWindow.GetComponent<XdeZMQOpenGlWindow>();
					if(xdeOpenGlWindow==null)
					{
						xdeOpenGlWindow = openGlWindows[i].gameObject.AddComponent<XdeZMQOpenGlWindow>();
					}
					xdeOpenGlWindow.CopyFrom(oldWindow);
					// DestroyImmediate removes the old component at once, which also works in edit
					// mode where Destroy is not allowed; it runs after CopyFrom so the source is
					// still readable.
					GameObject.DestroyImmediate(oldWindow);
				}
			}

			var holoScenes = GameObject.FindObjectsOfType<XdeStereo.XdeHoloScene>();
			for (int i = 0; holoScenes != null && i < holoScenes.Length; i++)
			{
				var oldHoloScene = holoScenes[i];
				string line = string.Format("'{0}' {1} is now deprecated. Please replace it with XdeStereo.XdeZMQHoloScene", oldHoloScene.gameObject.name, oldHoloScene.GetType());
				issues.Add(new Issue(line,oldHoloScene.gameObject,Issue.LEVEL.WARNING,"The component XdeStereo.XdeHoloScene will be replaced by a XdeStereo.XdeZMQHoloScene"));
				if(!dryrun)
				{
					modifiedGameObjects.Add(oldHoloScene.gameObject);
					var xdeZMQHoloScene = oldHoloScene.GetComponent<XdeZMQHoloScene>();
					if(xdeZMQHoloScene==null)
					{
						xdeZMQHoloScene = holoScenes[i].gameObject.AddComponent<XdeZMQHoloScene>();
					}
					xdeZMQHoloScene.CopyFrom(oldHoloScene);
					GameObject.DestroyImmediate(oldHoloScene);
				}
			}
			
			var frameLocks = GameObject.FindObjectsOfType<XdeNetwork.XdeFrameLock>();
			for (int i = 0; frameLocks != null && i < frameLocks.Length; i++)
			{
				var oldFrameLock = frameLocks[i];
				string line = string.Format("'{0}' {1} is now deprecated. Please replace it with XdeNetwork.XdeZMQFrameLock", oldFrameLock.gameObject.name, oldFrameLock.GetType());
				issues.Add(new Issue(line,oldFrameLock.gameObject,Issue.LEVEL.WARNING,"The component XdeNetwork.XdeFrameLock will be replaced by a XdeNetwork.XdeZMQFrameLock"));
				if(!dryrun)
				{
					modifiedGameObjects.Add(oldFrameLock.gameObject);
					var xdeFrameLock = oldFrameLock.GetComponent<XdeNetwork.XdeZMQFrameLock>();
					if(xdeFrameLock==null)
					{
						xdeFrameLock = frameLocks[i].gameObject.AddComponent<XdeNetwork.XdeZMQFrameLock>();
					}
					xdeFrameLock.CopyFrom(oldFrameLock);
					GameObject.DestroyImmediate(oldFrameLock);
				}
			}
			
		}
		
		private List<Issue> issues=new List<Issue>();
		private List<GameObject> modifiedGameObjects=new List<GameObject>();
	}
}
