/*
 * A keyframe item holding a frame, a row and a float value, with shape and material stored in the
 * inherited parameters. A Track keys its items by frame. Frame changes should therefore go through
 * the Track's move methods, which re-key the item; a direct change leaves the map key stale.
 */
using System;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    [Serializable]
    public class LSKey : TrackItem
    {
        //====================================
        // Private Members
        //====================================
        private uint    m_frame;
        
        private int     m_row;

        private float   m_value;

        public override uint Frame
        {
            get { return m_frame; }
            set { m_frame = value; }
        }

        public int Row
        {
            get { return m_row; }
            set
            {
                if (m_row != value)
                {
                    m_row = value;
                }
            }
        }

        public float Value
        {
            get { return m_value; }
            set
            {
                if (m_value != value)
                {
                    m_value = value;
                }
            }
        }

        //====================================
        public LSKey() : base()
        {
            // Each key gets a fresh identifier and starts selected, active, visible and unlocked.
            // Both other constructors run this first.
            m_itemId = CreateIdentifier();

            m_selected.Value = true;
            m_active.Value   = true;
            m_visible.Value  = true;
            m_locked.Value   = false;
        }

        public LSKey(int p_row, uint p_frame, float p_value, Mesh p_shape, Material p_material) : this()
        {
            // Row and Value only assign when the value differs, so the setters behave like plain
            // assignment here.
            m_material.Value = p_material;
            m_shape.Value    = p_shape;
            Row             = p_row;
            Frame           = p_frame;
            Value           = p_value;
        }

        /// <summary>
        /// Same as the constructor above, except that p_id overwrites the identifier the
        /// parameterless constructor generated.
        /// </summary>
        public LSKey(string p_id, int p_row, uint p_frame, float p_value, Mesh p_shape, Material p_material) : this()
        {
            m_itemId         = p_id;
            m_material.Value = p_material;
            m_shape.Value    = p_shape;
            Row              = p_row;
            Frame            = p_frame;
            Value            = p_value;
        }
    }
}
