/*
 * An interval item bounded by two LSKey objects. Its Frame is its start key's frame, so a Track
 * stores and moves an interval under that key's frame. The full constructor copies shape,
 * material, the material's colour and the label into the inherited parameters. It also gives each
 * interval a new Guid.
 */
using System;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    [Serializable]
    public class LSInterval : TrackItem
    {
        //====================================
        // Private Members
        //====================================
        private          LSKey keyStart ;

        private          LSKey keyEnd   ;

        private          Guid  m_id     ;

        /// <summary>
        /// Reading or setting the frame goes straight to KeyStart, so a move shifts the start key
        /// itself. KeyStart must be set first, which the parameterless constructor does not do.
        /// </summary>
        public override uint Frame
        {
            get { return this.keyStart.Frame; }
            set { this.keyStart.Frame = value; }
        }
        
        public LSKey KeyStart
        {
            get { return keyStart;  }
            set
            {
                if  (keyStart != value)
                {
                    keyStart = value;
                }
            }
        }

        public LSKey KeyEnd
        {
            get { return keyEnd; }
            set
            {
                if (keyEnd != value)
                {
                    keyEnd = value;
                }
            }
        }

        public Guid ID
        {
            get { return m_id; }
            set
            {
                if (m_id != value)
                {
                    m_id = value;
                }
            }
        }

        //====================================
        public LSInterval() : base()
        {
            m_itemId            = CreateIdentifier();

            m_selected.Value    = true;
            m_active.Value      = true;
            m_visible.Value     = true;
            m_locked.Value      = false;
        }

        /// <summary>
        /// p_material must not be null, because its colour is read to seed m_color.
        /// </summary>
        public LSInterval(LSKey p_keyStart, LSKey p_keyEnd, string p_label, Mesh p_shape, Material p_material) : this()
        {
            m_shape.Value       =  p_shape;
            m_material.Value    =  p_material;
            m_color.Value       =  p_material.color;
            m_label.Value       =  p_label;

            KeyStart = p_keyStart;
            KeyEnd   = p_keyEnd;
            ID       = System.Guid.NewGuid();
        }
    }
}
