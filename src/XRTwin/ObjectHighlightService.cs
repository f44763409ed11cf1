/*
 * Tracks highlighted objects by mapping each one to the layers that every transform under it had.
 * Highlight records those layers before LayerLayout.Select changes them, and Unhighlight writes
 * them back and forgets the object. TiltCoroutine alternates between the two states on a timer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// Highlights objects by moving them and their children to the layout's selection layer;
    /// unhighlighting gives each back the layer it had.
    /// </summary>
    public class ObjectHighlightService
    {
        private readonly LayerLayout m_layerLayout;
        private readonly Dictionary<GameObject, Dictionary<Transform, int>> m_layers = new Dictionary<GameObject, Dictionary<Transform, int>>();

        public ObjectHighlightService(LayerLayout p_layerLayout)
        {
            m_layerLayout = p_layerLayout;
        }

        public bool IsHighlighted(GameObject p_object) => p_object != null && m_layers.ContainsKey(p_object);

        public void Highlight(GameObject p_object)
        {
            // Highlighting an object twice does nothing, so its first recorded layers are never
            // overwritten with the selection layer.
            if (p_object == null || m_layerLayout == null || IsHighlighted(p_object))
                return;

            // The true argument includes inactive children, so their layers are restored as well.
            m_layers[p_object] = p_object.GetComponentsInChildren<Transform>(true).ToDictionary(p_transform => p_transform, p_transform => p_transform.gameObject.layer);
            m_layerLayout.Select(p_object);
        }

        public void Unhighlight(GameObject p_object)
        {
            if (!IsHighlighted(p_object))
                return;

            foreach (KeyValuePair<Transform, int> l_layer in m_layers[p_object])
            {
                // Children destroyed since the highlight compare equal to null and are skipped.
                if (l_layer.Key != null) l_layer.Key.gameObject.layer = l_layer.Value;
            }
            m_layers.Remove(p_object);
        }

        /// <summary>
        /// Switches the highlight p_times, every p_interval seconds, and ends as it began.
        /// </summary>
        public IEnumerator TiltCoroutine(GameObject p_object, int p_times, float p_interval)
        {
            bool l_wasHighlighted = IsHighlighted(p_object);
            for (int i = 0; i < p_times; i++)
            {
                if (IsHighlighted(p_object)) Unhighlight(p_object); else Highlight(p_object);
                yield return new WaitForSeconds(p_interval);
            }
            // Puts back the starting state for any p_times; for example, three switches from
            // unhighlighted end highlighted, and this line unhighlights again.
            if (l_wasHighlighted) Highlight(p_object); else Unhighlight(p_object);
        }
    }
}
