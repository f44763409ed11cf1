using UnityEngine;
using Zenject;

using xde;
using xde.unity;
using xde_client = xde.client;

namespace RalmeTor.Core
{
	/// <summary>
	/// An empty menu path keeps this abstract base out of the Add Component menu.
	/// </summary>
	[AddComponentMenu("")]
	public abstract class XdeGripperController : XdeBehaviour {

		/// <summary>
		/// Gets the gripper controller component.
		/// </summary>
		/// <value>The gripper controller component.</value>
		public abstract xde_client.core.GripperController Component { get; }

		/// <summary>
		/// Gets or sets the gripper value to match when gripper is completly opened.
		/// </summary>
		/// <value>The opened value.</value>
		public abstract double OpenedGripperValue { get; set;}

		/// <summary>
		/// Gets or sets the gripper value to match when gripper is completly closed.
		/// </summary>
		/// <value>The closed value.</value>
		public abstract double ClosedGripperValue { get; set;}
	}
}
