using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Interface made for render into the timeline.
    /// These objects should have a parent in the engine
    /// </summary>
    public interface ITimelineDrawable
    {
        #region Properties

        /// <summary>
        /// For animation show, the start time of the drawable
        /// </summary>
        float OriginTime { get; set; }

        /// <summary>
        /// For animation show, define the duration of the drawable
        /// </summary>
        float Duration { get; set; }

        /// <summary>
        /// The mesh created for displaying into the timeline
        /// </summary>
        Mesh Graphics { get; set; }
        
        /// <summary>
        /// The material displayed in the timeline
        /// </summary>
        Material Material { get; set; }
        #endregion

        #region Function
        /// <summary>
        ///  Function dispatching for render the timeline drawable
        /// </summary>
        /// <param name="p_origin">The position of the object</param>
        /// <param name="p_orientation">The rotation of the object</param>
        /// <param name="p_scale">The scale of the object</param>
        /// <param name="p_matrix4X4">Model matrix stolen to the drawable 0. Could add padding with this matrix latter </param>
        /// <returns>The drawable for chaining</returns>
        ITimelineDrawable ProcessDrawable(
            Vector3 p_origin,
            Quaternion p_orientation,
            Vector3 p_scale,
            out Matrix4x4 p_matrix4X4
        );
        #endregion
    }
}
