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
		/// The checker exposes no options, so the option accessors return an empty set, always
		/// false and ignore writes.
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
		/// Stores the caller's lists so the found issues and touched objects are appended to them
		/// rather than to private copies.
		/// </summary>
		public void CheckScene(bool dryrun, List<Issue> issues, List<GameObject> modifiedGameObjects ) 
		{
			this.issues = issues;
			this.modifiedGameObjects = modifiedGameObjects;
			CheckZMQDeprecatedElements(dryrun);
		}
		
		/// <summary>
		/// Without caller lists, results go to the lists held by this instance, which keep growing
		/// across calls.
		/// </summary>
		public void CheckScene(bool dryrun)
		{
			CheckZMQDeprecatedElements(dryrun);
		}
		
		/// <summary>
		/// Each deprecated component is reported; unless this is a dry run, its settings are copied
		/// into the replacement and the old component is destroyed at once.
		/// </summary>
		private void CheckZMQDeprecatedElements(bool dryrun)
		{
			var objects = GameObject.FindObjectsOfType<XdeStereo.XdeOpenGlWindow>();
			for (int i = 0; objects != null && i < objects.Length; i++)
			{
				var obj = objects[i];
				string line = string.Format("'{0}' {1} is now deprecated. Please replace it with XdeStereo.XdeZMQOpenGlWindow", obj.gameObject.name, obj.GetType());
				issues.Add(new Issue(line,obj.gameObject,Issue.LEVEL.WARNING,"The component XdeStereo.XdeOpenGlWindow will be replaced by a XdeStereo.XdeZMQOpenGlWindow"));
				if(!dryrun)
				{
					modifiedGameObjects.Add(obj.gameObject);
					// Reuses a replacement already on the object so a second run does not add a
					// duplicate component.
					XdeZMQOpenGlWindow xdeOpenGlWindow = obj.GetComponent<XdeZMQOpenGlWindow>();
					if(xdeOpenGlWindow==null)
					{
						xdeOpenGlWindow = objects[i].gameObject.AddComponent<XdeZMQOpenGlWindow>();
					}
					// The copy must happen before the destroy, since the old component is the
					// source of the settings.
					xdeOpenGlWindow.CopyFrom(obj);
					GameObject.DestroyImmediate(obj);
				}
			}

			var objects2 = GameObject.FindObjectsOfType<XdeStereo.XdeHoloScene>();
			for (int i = 0; objects2 != null && i < objects2.Length; i++)
			{
				var obj = objects2[i];
				string line = string.Format("'{0}' {1} is now deprecated. Please replace it with XdeStereo.XdeZMQHoloScene", obj.gameObject.name, obj.GetType());
				issues.Add(new Issue(line,obj.gameObject,Issue.LEVEL.WARNING,"The component XdeStereo.XdeHoloScene will be replaced by a XdeStereo.XdeZMQHoloScene"));
				if(!dryrun)
				{
					modifiedGameObjects.Add(obj.gameObject);
					var xdeZMQHoloScene = obj.GetComponent<XdeZMQHoloScene>();
					if(xdeZMQHoloScene==null)
					{
						xdeZMQHoloScene = objects2[i].gameObject.AddComponent<XdeZMQHoloScene>();
					}
					xdeZMQHoloScene.CopyFrom(obj);
					GameObject.DestroyImmediate(obj);
				}
			}
			
			// Frame locks follow the same report, copy and destroy pattern as the two loops above.
			var objects3 = GameObject.FindObjectsOfType<XdeNetwork.XdeFrameLock>();
			for (int i = 0; objects3 != null && i < objects3.Length; i++)
			{
				var obj = objects3[i];
				string line = string.Format("'{0}' {1} is now deprecated. Please replace it with XdeNetwork.XdeZMQFrameLock", obj.gameObject.name, obj.GetType());
				issues.Add(new Issue(line,obj.gameObject,Issue.LEVEL.WARNING,"The component XdeNetwork.XdeFrameLock will be replaced by a XdeNetwork.XdeZMQFrameLock"));
				if(!dryrun)
				{
					modifiedGameObjects.Add(obj.gameObject);
					var xdeFrameLock = obj.GetComponent<XdeNetwork.XdeZMQFrameLock>();
					if(xdeFrameLock==null)
					{
						xdeFrameLock = objects3[i].gameObject.AddComponent<XdeNetwork.XdeZMQFrameLock>();
					}
					xdeFrameLock.CopyFrom(obj);
					GameObject.DestroyImmediate(obj);
				}
			}
			
		}
		
		private List<Issue> issues=new List<Issue>();
		private List<GameObject> modifiedGameObjects=new List<GameObject>();
	}
}
