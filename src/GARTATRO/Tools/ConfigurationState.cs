/*
 * Serializable description of one enum state: which part keys to show, which graphic keys get
 * which color, and which selectable keys become interactable. PrefabConfigurator indexes these by
 * State and reads the three lists when applying a state.
 */
using System;
using System.Collections.Generic;
using GARTATRO.Tools.Data;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.Tools
{
	[Serializable]
	public class ConfigurationState<TEnum> : IConfigurationState<TEnum> where TEnum : struct, IComparable, IFormattable, IConvertible
	{
		#region Serialized Members

		public TEnum                    state;
		public List<string>             visible;
		public List<KeyColorPair>		color;
		public List<string>             interactable;

		#endregion

		#region Interface

		public TEnum State
		{
			get { return state; }
		}
		public IEnumerable<string> Visible
		{
			get { return visible; }
		}
		public IEnumerable<KeyColorPair> Color
		{
			get { return color; }
		}
		public IEnumerable<string> Interactable
		{
			get { return interactable; }
		}

		#endregion
	}
}
