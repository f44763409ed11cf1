/*
 * Defines a field attribute that holds optional lower and upper numeric limits and a tooltip. One
 * constructor sets a single limit and the other sets both.
 */
using System;
using UnityEngine;

namespace RalmeTor.Core
{
	/// <summary>
	/// Define bounds for an entity of the scene.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class BoundsAttribute : PropertyAttribute
	{
		public double min;
		public bool useMin;

		public double max;
		public bool useMax;

		public string tooltip = "";

		/// <summary>
		/// With one value, only one side is used. For example, (5) gives min 5, useMin true and
		/// useMax false, with max set to 1e9. (5, false) gives max 5, useMax true and min -1e9.
		/// </summary>
		public BoundsAttribute(double value, bool isMin = true, string tooltip="")
		{
			this.useMin = isMin;
			this.useMax = !isMin;
			this.min = isMin ? value : -1e9;
			this.max = !isMin ? value : 1e9;
			this.tooltip = tooltip;
		}

		public BoundsAttribute(double min, double max, string tooltip= "")
		{
			this.useMin = this.useMax = true;
			this.min = min;
			this.max = max;
			this.tooltip = tooltip;
		}
	}
}
