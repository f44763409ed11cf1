/*
 * Describes one timeline item by its start time, length, mesh, material and label, and prepares it
 * for drawing. ProcessDrawable takes a position, rotation and scale from the renderer, adjusts
 * them for an end marker, and returns the item with its transform matrix.
 */
namespace GARTATRO.RuntimeEditor
{
    using UnityEngine;

    public class TimelineActivity : ITimelineDrawable
    {
        /// <summary>
        /// Factor applied to the quad's scale to set the texture tiling, so the texture repeats in
        /// step with the drawn size.
        /// </summary>
        const float TIMELINE_VOID_TEXTURE_TILING_MULTIPLIER = 3;
        public float OriginTime 
        { 
            get; 
            set; 
        }

        public float Duration
        {
            get;
            set;
        }

        public Mesh Graphics
        {
            get;
            set;
        }

        public Material Material
        {
            get;
            set;
        }

        public string Label
        {
            get;
            set;
        }

        public TimelineActivity(float p_originTime, float p_timeLength, Mesh p_objectMesh, Material p_objectColor, string p_label = "", bool p_isTimelineEnd = false)
        {
            OriginTime = p_originTime;
            Duration = p_timeLength;
            Graphics = p_objectMesh;
            Material = p_objectColor;
            Label = p_label;
            m_IsTimelineEnd = p_isTimelineEnd;
        }

        /// <summary>
        /// When true, the item is drawn as an end marker: 0.7 high and raised by 0.1.
        /// </summary>
        public bool m_IsTimelineEnd;

        public ITimelineDrawable ProcessDrawable(Vector3 p_origin, Quaternion p_orientation, Vector3 p_scale, out Matrix4x4 p_matrix4X4)
        {
            if(m_IsTimelineEnd)
            {                    
                p_scale.y = 0.7f;
                p_origin.y += 0.1f;
            }

            // Tiles the material's first texture property by the scale times 3. This changes the
            // Material object itself, not a copy made for this draw.
            if (Material) { 
                string[] _TextureNames = Material.GetTexturePropertyNames();

                if (_TextureNames.Length > 0) { 
                    Material.SetTextureScale(_TextureNames[0], p_scale * TIMELINE_VOID_TEXTURE_TILING_MULTIPLIER);
                }
            }
            p_matrix4X4 = Matrix4x4.TRS(p_origin, p_orientation, p_scale);

            // Returns itself, so the caller draws this item's own Graphics and Material with the
            // matrix.
            return this;
        }
    }
}
