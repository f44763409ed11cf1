using UnityEngine;

namespace XRTwin.Data
{
    /// <summary>
    /// Placement of an entity as the inspector edits it: in the parent's frame, or in the world's
    /// when <see cref="IsGlobal"/> is set. Rotation is in Euler angles.
    /// </summary>
    public interface ITransformHandler
    {
        Transform Transform { get; }
        bool IsGlobal { get; set; }
        Vector3 Position { get; set; }
        Vector3 Rotation { get; set; }
        Vector3 Scale { get; set; }

        Bounds GetBounds(SceneEntity p_entity);
        void Refresh();
    }
}
