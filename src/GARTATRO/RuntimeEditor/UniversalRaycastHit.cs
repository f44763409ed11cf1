using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>A hit of any raycast engine: a collider's or a point cloud's.</summary>
    public struct UniversalRaycastHit
    {
        public Vector3 origin;
        public Vector3 direction;
        public Transform transform;
        public Collider collider;
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public int triangleIndex;
        public Vector3? barycentricCoordinate;
    }
}
