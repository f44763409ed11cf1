using System.Collections.Generic;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>Something a ray can hit: Unity's colliders, a point cloud …</summary>
    public interface IRaycastEngine
    {
        bool IsActive { get; }
        void SetActive(bool p_active);
        bool Raycast(Vector3 p_origin, Vector3 p_direction, out UniversalRaycastHit p_hit, float p_maxDistance = Mathf.Infinity);
        List<UniversalRaycastHit> RaycastAll(Vector3 p_origin, Vector3 p_direction, float p_maxDistance = Mathf.Infinity);
    }
}
