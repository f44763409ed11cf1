/*
 * Wraps the immediate-mode GUI enabled flag, tint color and background color in save-and-restore
 * stacks. Each push saves the current global value and sets the new one. The matching pop restores
 * the most recent saved value, so pushes and pops must be paired and nested in order within the
 * same drawing code. Layout brackets its controls with the background-color pair.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;

namespace GARTATRO.Tools
{
	public static class GUI
	{
		#region Members

		/// <summary>
		/// One stack per setting; they are independent, so popping the color never touches the
		/// enabled or background stacks.
		/// </summary>
		private static readonly List<bool>       ENABLED_STATES;
		private static readonly List<Color>      COLORS;
		private static readonly List<Color>      BACKGROUND_COLORS;

		#endregion

		#region Constructor

		static GUI()
		{
			ENABLED_STATES = new List<bool>();
			COLORS = new List<Color>();
			BACKGROUND_COLORS = new List<Color>();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Pushes the new enable state into a stack
		/// </summary>
		/// <param name="p_state">New enabled state.</param>
		public static void PushEnabled(bool p_state)
		{
			ENABLED_STATES.Add(UnityEngine.GUI.enabled);
			UnityEngine.GUI.enabled = p_state;
		}

		public static void PopEnabled()
		{
			// A pop with nothing saved does nothing and leaves the current global value in place.
			if(ENABLED_STATES.Count > 0)
			{
				UnityEngine.GUI.enabled = ENABLED_STATES.Last();
				ENABLED_STATES.RemoveAt(ENABLED_STATES.Count - 1);
			}
		}

		/// <summary>
		/// Pushes the new color into a stack
		/// </summary>
		/// <param name="p_value">Value.</param>
		public static void PushColor(Color p_value)
		{
			COLORS.Add(UnityEngine.GUI.color);
			UnityEngine.GUI.color = p_value;
		}

		public static void PopColor()
		{
			if(COLORS.Count > 0)
			{
				UnityEngine.GUI.color = COLORS.Last();
				COLORS.RemoveAt(COLORS.Count - 1);
			}
		}

		public static void PushBackgroundColor(Color p_value)
		{
			BACKGROUND_COLORS.Add(UnityEngine.GUI.backgroundColor);
			UnityEngine.GUI.backgroundColor = p_value;
		}

		public static void PopBackgroundColor()
		{
			if(BACKGROUND_COLORS.Count > 0)
			{
				UnityEngine.GUI.backgroundColor = BACKGROUND_COLORS.Last();
				BACKGROUND_COLORS.RemoveAt(BACKGROUND_COLORS.Count - 1);
			}
		}
		#endregion
	}
}
