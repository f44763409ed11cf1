/*
 * Immediate-mode layout controls built on GUILayout: int and float text fields, a horizontal range
 * slider, a color picker sampled from a gradient texture, and an enum drop-down. State that must
 * survive between events lives in statics: per-control text buffers, the id of the slider being
 * dragged, and the open drop-down's id and button rect. Control ids come from call order, so the
 * same controls must be drawn in the same order on every event. Background-color changes are
 * bracketed by GUI push and pop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GARTATRO.Tools
{
	public static class Layout
	{
		#region Members

		private static readonly GUIStyle                          COLOR_STYLE;
		private static readonly Texture2D                         GRADIENT_TEXTURE;
		private static readonly GUIStyle                          GRADIENT_STYLE;
		/// <summary>
		/// Text currently shown in each numeric field, keyed by control id, so partial input such
		/// as "-" or "1." survives events where it does not parse; entries are never removed.
		/// </summary>
		private static readonly Dictionary<int, string>			  CONTROL_VALUES;
		/// <summary>
		/// Control id of the slider being dragged, or -1 when none.
		/// </summary>
		private static int                                        s_currentControlId;
		/// <summary>
		/// Only one drop-down is open at a time; -1 means none, and the rect is that drop-down's
		/// button.
		/// </summary>
		private static int                                        s_currentlyOpenedDropDown = -1;
		private static Rect                                       s_currentlyOpenedDropDownRect = Rect.zero;

		#endregion

		#region Constructor

		static Layout()
		{
			COLOR_STYLE         = new GUIStyle() { normal = new GUIStyleState() { background = Texture2D.whiteTexture } };
			// Resources.Load returns null when the asset is absent, and ColorField reads its
			// pixels, so the texture must be readable.
			GRADIENT_TEXTURE = Resources.Load<Texture2D>("Hsv_full");	
			GRADIENT_STYLE      = new GUIStyle() { normal = new GUIStyleState() { background = GRADIENT_TEXTURE } };
			CONTROL_VALUES      = new Dictionary<int, string>();
			s_currentControlId  = -1;
		}

		#endregion

		#region Public Methods

		public static int IntField(int p_value, params GUILayoutOption[] p_options)
		{
			return IntField(p_value, UnityEngine.GUI.skin.textField, p_options);
		}

		public static int IntField(int p_value, GUIStyle p_style, params GUILayoutOption[] p_options)
		{
			Rect rect = GUILayoutUtility.GetRect(GUIContent.none, p_style, p_options);
			int id = GUIUtility.GetControlID(FocusType.Keyboard, rect);
			// Without a valid id the value is returned unchanged and no field is drawn.
			if (id < 0) return p_value;
			if (!CONTROL_VALUES.ContainsKey(id)) CONTROL_VALUES.Add(id, p_value.ToString());
			int result;
			// Stored text that parses but differs from the incoming value means the value changed
			// elsewhere, so the text is resynced; e.g. buffer "5" with value 7 becomes "7".
			// Unparseable text is kept so typing can continue.
			if (int.TryParse(CONTROL_VALUES[id], out result)) if (result != p_value) CONTROL_VALUES[id] = p_value.ToString();
			string str = UnityEngine.GUI.TextField(rect, CONTROL_VALUES[id], p_style);
			CONTROL_VALUES[id] = str;
			// Until the text parses, the caller's value is returned unchanged.
			if (int.TryParse(str, out result))
			{
				CONTROL_VALUES[id] = str;
				return result;
			}
			return p_value;
		}

		public static float FloatField(float p_value, params GUILayoutOption[] p_options)
		{
			return FloatField(p_value, UnityEngine.GUI.skin.textField, p_options);
		}
		
		public static float FloatField(float p_value, GUIStyle p_style, params GUILayoutOption[] p_options)
		{
			// Invariant culture keeps "." as the decimal separator for both formatting and
			// parsing, whatever the system locale.
			string strValue = p_value.ToString(CultureInfo.InvariantCulture);
			Rect rect = GUILayoutUtility.GetRect(GUIContent.none, p_style, p_options);
			int id = GUIUtility.GetControlID(FocusType.Keyboard, rect);
			if (id < 0) return p_value;
			if (!CONTROL_VALUES.ContainsKey(id)) CONTROL_VALUES.Add(id, strValue);
			float result;
			// The approximate comparison stops float rounding from overwriting text the user
			// typed.
			if (float.TryParse(CONTROL_VALUES[id], NumberStyles.Float, CultureInfo.InvariantCulture, out result)) if (!Mathf.Approximately(result, p_value)) CONTROL_VALUES[id] = strValue;
			string str = UnityEngine.GUI.TextField(rect, CONTROL_VALUES[id], p_style);
			CONTROL_VALUES[id] = str;
			if (float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
			{
				CONTROL_VALUES[id] = str;
				return result;
			}
			return p_value;
		}

		public static float FloatRangeField(float p_value, float p_min, float p_max, float p_step, params GUILayoutOption[] p_options)
		{
			GUI.PushBackgroundColor(Color.black);

			GUILayout.Box(string.Empty, COLOR_STYLE, p_options);
            
			Rect lastRect = GUILayoutUtility.GetLastRect();
			int id = GUIUtility.GetControlID(FocusType.Passive);

			// Insetting by 2 pixels leaves a black border from the outer box around the gray
			// track.
			lastRect.x += 2;
			lastRect.y += 2;
			lastRect.width -= 4;
			lastRect.height -= 4;

			UnityEngine.GUI.backgroundColor = Color.gray;

			UnityEngine.GUI.Box(lastRect, string.Empty, COLOR_STYLE);
		               
			Vector2 mousePosition = Event.current.mousePosition;

			// A press inside starts the drag, but a release anywhere ends it, so dragging beyond
			// the track keeps updating the value, clamped to its ends.
			if (lastRect.Contains(mousePosition))
			{
				if (Event.current.type == EventType.MouseDown && Event.current.button == 0)
				{
					s_currentControlId = id;
				}
			}

			if (Event.current.type == EventType.MouseUp && Event.current.button == 0 && s_currentControlId == id)
			{
				s_currentControlId = -1;
			}

			if (s_currentControlId == id && Event.current.isMouse)
			{
				// Example: range 0–10, step 2, track 100 px wide, mouse 37 px in: 0.37 × 10 = 3.7,
				// 3.7 / 2 rounds to 2, giving 4, then plus min gives 4. Stepping is relative to
				// min.
				p_value = Mathf.Clamp01((mousePosition.x - lastRect.x) / lastRect.width) * (p_max - p_min);

				if (p_step > 0)
				{
					int intValue = Mathf.RoundToInt(p_value / p_step);
					p_value = p_step * intValue;
				}

				p_value += p_min;

				// Consuming the event stops other controls from reacting to the same mouse input.
				Event.current.Use();
			}
			
			// The white fill covers the fraction of the track matching the value; 4 in 0–10 fills
			// 40%.
			lastRect.width = (lastRect.width * (p_value - p_min)) / (p_max - p_min);

			UnityEngine.GUI.backgroundColor = Color.white;

			UnityEngine.GUI.Box(lastRect, string.Empty, COLOR_STYLE);

			GUI.PopBackgroundColor();

			return p_value;
		}

		public static Color ColorField(Color p_color, params GUILayoutOption[] p_options)
		{
			GUI.PushBackgroundColor(Color.black);

			// Height is forced to 125: a 20 px preview strip in the current color, then a 100 px
			// gradient below it.
			GUILayout.Box(string.Empty, COLOR_STYLE, p_options.Concat(new []{ GUILayout.Height(125) }).ToArray());
			Rect mainRect = GUILayoutUtility.GetLastRect();
			int id = GUIUtility.GetControlID(FocusType.Passive);
			
			mainRect.x += 2;
			mainRect.y += 2;
			mainRect.width -= 4;
			mainRect.height -= 4;
			
			UnityEngine.GUI.backgroundColor = p_color;

			Rect subRect = mainRect;
			subRect.height = 20;
			UnityEngine.GUI.Box(subRect, string.Empty, COLOR_STYLE);
			
			subRect = mainRect;
			subRect.height = 100;
			subRect.y += 20;

			UnityEngine.GUI.backgroundColor = Color.white;

			UnityEngine.GUI.Box(subRect, string.Empty, GRADIENT_STYLE);

			Vector2 mousePosition = Event.current.mousePosition;

			// Unlike the slider there is no captured drag, so picking stops once the mouse leaves
			// the gradient.
			if (subRect.Contains(mousePosition) && (Event.current.type == EventType.MouseDown || Event.current.type == EventType.MouseDrag))
			{
				float x = Mathf.Clamp01((mousePosition.x - subRect.x) / subRect.width);
				float y = Mathf.Clamp01((mousePosition.y - subRect.y) / subRect.height);
				
				// GUI y grows downward while texture rows count from the bottom, so y is flipped;
				// scaling by size minus one keeps the far edge a valid pixel index.
				p_color = GRADIENT_TEXTURE.GetPixel((int) ((GRADIENT_TEXTURE.width - 1) * x), (int) ((GRADIENT_TEXTURE.height - 1) * (1 - y)));

				Event.current.Use();
			}

			GUI.PopBackgroundColor();

			return p_color;
		}

		public static T DropDown<T>(T p_value) where T : Enum
		{
			// The Enum constraint still admits System.Enum itself, which this check rejects.
			if(!typeof(T).IsEnum) throw new ArgumentException("T must be an enumerated type");
			int id = GUIUtility.GetControlID(FocusType.Passive);
			string[] names = Enum.GetNames(typeof(T));
	
			if (GUILayout.Button(p_value.ToString()))
			{
				// Clicking an open drop-down's button closes it; clicking another opens that one
				// instead.
				if (s_currentlyOpenedDropDown != id)
				{
					s_currentlyOpenedDropDown = id;
					// The button rect is stored when the press arrives, outside the layout event.
					if (Event.current.type != EventType.Layout) s_currentlyOpenedDropDownRect = GUILayoutUtility.GetLastRect();
				}
				else
				{
					s_currentlyOpenedDropDown = -1;
				}
			}

			if (s_currentlyOpenedDropDown == id)
			{
				GUILayout.BeginArea(new Rect(s_currentlyOpenedDropDownRect.x, s_currentlyOpenedDropDownRect.y - 300, 500, 300));
				GUILayout.BeginScrollView(default(Vector2));
				GUILayout.EndScrollView();
				GUILayout.EndArea();
			}

			return p_value;
		}

		#endregion
	}
}
