/*
 * Serializable record of one client peer's id, role, address, location, realm, transport,
 * activation and launch options, marked obsolete; it holds only defaults and no logic.
 */
using System;
using UnityEngine;

namespace XdeNetwork
{
	/// <summary>
	/// Used with RobotController, etc.
	/// </summary>
	[System.Serializable]
    [System.Obsolete]
	public class SlaveDescription
	{
		public string id = "client";
		public string role = "client";
		public string address = "127.0.0.1";

		public string location = "LAN";
        
        public string serverRealm="xsm";
        public bool useWebSocket = true;

		public bool active = true;

		public string appname = "";
		public string extraParams = "";
	}
}
