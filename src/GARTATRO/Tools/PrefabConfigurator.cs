/*
 * Base for switching a prefab's visible parts, graphic colors and selectable interactivity by enum
 * state. Serialized key/object lists are turned into lookup dictionaries after each
 * deserialization, together with the states supplied by the subclass. ApplyState records the state
 * and resets everything to hidden, white and non-interactable. It then enables only what that
 * state names. Since the dictionaries are filled only on deserialization, ApplyState beforehand
 * finds no state and just resets.
 */
using System.Collections.Generic;
using System.Linq;
using GARTATRO.Tools.Data;
using UnityEngine;
using UnityEngine.UI;

namespace GARTATRO.Tools
{
	public abstract class PrefabConfigurator<TEnum> : IConfigurator<TEnum>, ISerializationCallbackReceiver where TEnum : struct, System.IComparable, System.IFormattable, System.IConvertible
	{
		#region Serialized Members

		[SerializeField]
		private TEnum                                   m_currentState;
		[SerializeField]
		private List<KeyGameObjectPair>                 m_parts;
		[SerializeField]
		private List<KeyGraphicPair>                    m_graphics;
		[SerializeField]
		private List<KeySelectablePair>                 m_selectables;

		#endregion

		#region Members

		/// <summary>
		/// Lookups rebuilt from the serialized lists; a key repeated in a list makes Dictionary.Add
		/// throw during deserialization.
		/// </summary>
		private readonly Dictionary<string, GameObject>		        m_partsCache;
		private readonly Dictionary<string, Graphic>		        m_graphicsCache;
		private readonly Dictionary<string, Selectable>		        m_selectablesCache;
		private readonly Dictionary<TEnum, IConfigurationState<TEnum>> m_states;

		#endregion

		#region Interface

		/// <summary>
		/// Read once per deserialization to build the state lookup; each state's enum value must be
		/// unique.
		/// </summary>
		public abstract IEnumerable<IConfigurationState<TEnum>> States { get; }

	    /// <value>Current state</value>
	    public TEnum CurrentState
		{
			get {  return m_currentState; }
		}

		#endregion

		#region Don't Care

		/// <summary>
		/// The dictionaries are created here so they exist before the deserialization callback
		/// fills them.
		/// </summary>
		protected PrefabConfigurator()
		{
			m_partsCache = new Dictionary<string, GameObject>();
			m_graphicsCache = new Dictionary<string, Graphic>();
			m_selectablesCache = new Dictionary<string, Selectable>();

			m_states = new Dictionary<TEnum, IConfigurationState<TEnum>>();
		}

		#endregion

		#region Callbacks Implementations

		/// Unity callback											<summary>

		/// serialize															</summary>

		public void OnBeforeSerialize()
		{ }

		/// Unity callback											<summary>

		/// deserialize															</summary>
		public void OnAfterDeserialize()
		{
			// Clearing first matters because deserialization can run many times on the same
			// instance.
			m_partsCache.Clear();
			m_graphicsCache.Clear ();
			m_selectablesCache.Clear();
			m_states.Clear();
			foreach (KeyGameObjectPair part in m_parts)
			{
				m_partsCache.Add(part.key, part.value);
			}
			foreach (KeyGraphicPair graphic in m_graphics)
			{
				m_graphicsCache.Add(graphic.key, graphic.value);
			}
			foreach (KeySelectablePair selectable in m_selectables)
			{
				m_selectablesCache.Add(selectable.key, selectable.value);
			}
			foreach (IConfigurationState<TEnum> conf in States)
			{
				m_states.Add(conf.State, conf);
			}
		}

        #endregion

		#region IConfigurator implementation

	    /// <summary>
	    /// Applies a state's configuration
	    /// </summary>
	    /// <param name="p_value">State to apply config for.</param>
	    public void ApplyState(TEnum p_value)
		{
			// The state is recorded even when it has no configuration, which leaves everything in
			// the reset condition.
			m_currentState = p_value;
			Reset();
			if (!m_states.ContainsKey(m_currentState)) return;
			IConfigurationState<TEnum> cstate = m_states[m_currentState];
			// These queries are lazy and run in the loops below; keys absent from the caches
			// become null and are filtered out.
			var parts = cstate.Visible.Select(p_key => m_partsCache.ContainsKey(p_key) ? m_partsCache[p_key] : null).Where(p_gameobject => p_gameobject != null);
			// Unknown graphic keys yield a pair with a null key, which the filter removes, so
			// magenta is never applied.
			var colors = cstate.Color.Select(p_pair => m_graphicsCache.ContainsKey(p_pair.key) ? new GraphicColorPair{ key = m_graphicsCache[p_pair.key], value = p_pair.value } : new GraphicColorPair{ key = null, value = Color.magenta }).Where(p_graphic => p_graphic.key != null);
			var buttons = cstate.Interactable.Select(p_key => m_selectablesCache.ContainsKey(p_key) ? m_selectablesCache[p_key] : null).Where(p_selectable => p_selectable != null);
			foreach (GameObject gameobj in parts)
			{
				gameobj.SetActive(true);
			}
			foreach (GraphicColorPair pair in colors)
			{
				pair.key.color = pair.value;
			}
			foreach (Selectable selectable in buttons)
			{
				selectable.interactable = true;
			}
		}

        /// <summary>
        /// Resets the current configuration: hides all parts, sets all graphics to white and disables all selectables
        /// </summary>
		/// <seealso cref="ApplyState"/>
		public void Reset()
		{
			// Reset walks the serialized lists directly, covering every entry rather than only the
			// cached ones.
			foreach (KeyGameObjectPair gameobj in m_parts)
			{
				gameobj.value.SetActive(false);
			}
			foreach (KeyGraphicPair graphic in m_graphics)
			{
				graphic.value.color = Color.white;
			}
			foreach (KeySelectablePair selectable in m_selectables)
			{
				selectable.value.interactable = false;
			}
		}

		#endregion
	}
}
