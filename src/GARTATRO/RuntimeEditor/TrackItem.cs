/*
 * Base for items placed on a track: each carries an id string, nine Parameter-wrapped properties,
 * a frame position that subclasses implement, and the Track it belongs to. The constructor creates
 * every parameter, so none is null, and leaves the item attached to no track.
 */
using System;
using UnityEngine;

namespace GARTATRO.RuntimeEditor{

    public abstract class TrackItem{
        public string m_itemId;

        /// <summary>
        /// Being readonly, these fields always keep the same Parameter objects; only each one's
        /// Value and ReadOnly can change.
        /// </summary>
        public readonly Parameter<bool> m_locked;
        public readonly Parameter<Material> m_material;
        public readonly Parameter<Mesh> m_shape;
        public readonly Parameter<Color> m_color;
        public readonly Parameter<bool> m_selected;
        public readonly Parameter<bool> m_active;
        public readonly Parameter<bool> m_visible;
        public readonly Parameter<string> m_label;
        public readonly Parameter<string> m_description;

        public abstract uint Frame { get; set; }

        public Track Track { get; set; }

        protected TrackItem(){
            m_locked = new Parameter<bool>();
            m_material = new Parameter<Material>();
            m_shape = new Parameter<Mesh>();
            m_color = new Parameter<Color>();
            m_selected = new Parameter<bool>();
            m_active = new Parameter<bool>();
            m_visible = new Parameter<bool>();
            m_label = new Parameter<string>();
            m_description = new Parameter<string>();

            Track = null;
        }

        /// <summary>
        /// Returns a new random GUID string for subclasses, for example to fill m_itemId, which the
        /// base constructor leaves null.
        /// </summary>
        protected static string CreateIdentifier(){
            return Guid.NewGuid().ToString();
        }
    }
}
