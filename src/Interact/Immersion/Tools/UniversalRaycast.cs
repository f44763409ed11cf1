/*
 * Runs ray queries against Unity physics colliders and against the point-cloud scene held by
 * InteractPhysicsManager, and turns both kinds of result into one UniversalRaycastHit type.
 * RaycastAll returns every hit from both sources in a single array. Raycast keeps only the nearest
 * hit, comparing the one physics hit with the nearest point-cloud hit. Both query paths switch
 * Physics.queriesHitBackfaces on for the query and put it back afterwards.
 * GetColliderFromTransform fills each hit's collider.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Interact.Simulation;
using cysario.unity;
using UnityEngine.EventSystems;

namespace Interact.Immersion.Tools
{
    /// <summary>
    /// A hit from either Unity physics or the point-cloud raycast. Point-cloud hits carry triangle
    /// index -1 and no barycentric coordinate.
    /// </summary>
    public struct UniversalRaycastHit
    {
        /// <summary>
        /// The query methods store the caller's ray origin and direction in these two fields.
        /// </summary>
        public Vector3 m_origin;
        public Vector3 m_direction;
        
        /// <summary>
        /// A null transform marks the default struct that Raycast returns when nothing is hit.
        /// </summary>
        public Transform m_transform;
        public Collider m_collider;

        public Vector3 m_point;
        public Vector3 m_normal;
        public float m_distance;
        /// <summary>
        /// Stays -1 when there is no mesh triangle. Raycast also turns any negative physics index
        /// into -1.
        /// </summary>
        public int m_triangleIndex;
        /// <summary>
        /// Nullable so that point-cloud hits can record that they have no barycentric coordinate.
        /// </summary>
        public Vector3? m_barycentricCoordinate;
        
        public UniversalRaycastHit(UnityEngine.RaycastHit p_hit)
        {
            m_origin = p_hit.point;
            // The direction runs from the hit point toward the object's pivot, not along a ray,
            // and the origin is set to the hit point.
            m_direction = p_hit.transform ? p_hit.transform.position - p_hit.point : Vector3.zero;
            m_transform = p_hit.transform;
            m_point = p_hit.point;
            m_normal = p_hit.normal;
            m_distance = p_hit.distance;
            m_triangleIndex = p_hit.triangleIndex;
            // The collider is looked up from the transform instead of being copied from the
            // physics hit, so a MeshCollider is preferred when the object has several colliders.
            m_collider = UniversalRaycast.GetColliderFromTransform(p_hit.transform);
            m_barycentricCoordinate = p_hit.barycentricCoordinate;
        }
    }

    public class UniversalRaycast : Object
    {
        /// <summary>
        /// This one static instance exists only to supply an instance ID to the point-cloud
        /// raycast.
        /// </summary>
        static UniversalRaycast m_instance = new UniversalRaycast();
        private static UniversalRaycast Instance => m_instance;

        private static IEnumerable<cysario.unity.RaycastHit> RaycastAgainstAllPcl(Vector3 p_origin, Vector3 p_direction, float p_maxDistance)
        {
            var l_raycastHits = new List<cysario.unity.RaycastHit>();
            // When there is no raycast scene, the list stays empty and callers get only physics
            // hits.
            if (InteractPhysicsManager.Instance.RaycastScene != null)
            {
                cysario.unity.RaycastHit[] l_hitInfos;
                // The instance ID of the single static instance is passed as the caller id.
                l_hitInfos = InteractPhysicsManager.Instance.RaycastScene.Raycast(Instance.GetInstanceID(), p_origin, p_direction, p_maxDistance);

                l_raycastHits.AddRange(l_hitInfos);
            }
            return l_raycastHits;
        }

        /// <summary>
        /// The defaults match Physics.RaycastAll: infinite range, the default layers and the global
        /// trigger setting.
        /// </summary>
        private static IEnumerable<UniversalRaycastHit> RaycastAgainstAll(Vector3 p_origin, Vector3 p_direction, float p_maxDistance = Mathf.Infinity, int p_layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // These results are unsorted: Unity hits come first, then point-cloud hits.
            var l_unityHits = Physics.RaycastAll(p_origin, p_direction, p_maxDistance, p_layerMask, p_queryTriggerInteraction)
                .Select(p_hitInfo => new UniversalRaycastHit
                {
                    m_origin = p_origin,
                    m_direction = p_direction,
                    m_transform = p_hitInfo.transform,
                    m_point = p_hitInfo.point,
                    m_normal = p_hitInfo.normal,
                    m_distance = p_hitInfo.distance,
                    m_triangleIndex = p_hitInfo.triangleIndex,
                    m_collider = GetColliderFromTransform(p_hitInfo.transform),
                    m_barycentricCoordinate = p_hitInfo.barycentricCoordinate,
                });

            // Point-cloud hits built on this path leave m_collider null, unlike the ones Raycast
            // builds.
            var l_pclHits = RaycastAgainstAllPcl(p_origin, p_direction, p_maxDistance)
                .Select(p_hitInfo => new UniversalRaycastHit
                {
                    m_origin = p_origin,
                    m_direction = p_direction,
                    m_transform = p_hitInfo.transform,
                    m_point = p_hitInfo.point,
                    m_normal = p_hitInfo.normal,
                    m_distance = p_hitInfo.distance,
                    m_triangleIndex = -1,
                    m_barycentricCoordinate = null,
                });

            // Copying into the list runs the deferred Select projections here, before RaycastAll
            // restores the backface setting.
            List<UniversalRaycastHit> l_hits = new List<UniversalRaycastHit>();
            l_hits.AddRange(l_unityHits);
            l_hits.AddRange(l_pclHits);

            return l_hits;
        }

        /// <summary>
        /// To get hits nearest first, callers must sort the result by m_distance themselves.
        /// </summary>
        public static UniversalRaycastHit[] RaycastAll(Vector3 p_origin, Vector3 p_direction, float p_maxDistance = Mathf.Infinity, int p_layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Backface hits are forced on for the query, then the global setting is restored. An
            // exception thrown in between would leave it on.
            bool l_savedQueriesHitBackfaces = Physics.queriesHitBackfaces;
            Physics.queriesHitBackfaces = true;

            var l_resultHits =
                RaycastAgainstAll(p_origin, p_direction, p_maxDistance, p_layerMask, p_queryTriggerInteraction);

            Physics.queriesHitBackfaces = l_savedQueriesHitBackfaces;

            // Returns an empty array when neither source hits.
            return l_resultHits.ToArray();
        }

        public static bool Raycast(Vector3 p_origin, Vector3 p_direction, out UniversalRaycastHit p_raycastHit, float p_maxDistance, int p_layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            bool l_savedQueriesHitBackfaces = Physics.queriesHitBackfaces;
            Physics.queriesHitBackfaces = true;

            bool l_hit;
            UnityEngine.RaycastHit l_unitHit;
            // Physics.Raycast reports only the nearest collider hit, so no sorting is needed on
            // the physics side.
            l_hit = Physics.Raycast(p_origin, p_direction, out l_unitHit, p_maxDistance, p_layerMask, p_queryTriggerInteraction);

            // Starts empty so the Length checks below work when InteractPhysicsManager.Instance is
            // missing.
            UniversalRaycastHit[] l_pclHits = { };

            if (InteractPhysicsManager.Instance)
            {
                // Sorting by distance, ascending, makes index 0 the nearest point-cloud hit.
                l_pclHits = RaycastAgainstAllPcl(p_origin, p_direction, p_maxDistance)
                .OrderBy(p_hitInfo => p_hitInfo.distance)
                .Select(p_hitInfo => new UniversalRaycastHit
                {
                    m_origin = p_origin,
                    m_transform = p_hitInfo.transform,
                    m_point = p_hitInfo.point,
                    m_normal = p_hitInfo.normal,
                    m_distance = p_hitInfo.distance,
                    m_triangleIndex = -1,
                    m_barycentricCoordinate = null,
                    m_collider = GetColliderFromTransform(p_hitInfo.transform),
                    m_direction = p_direction,
                }).ToArray();
            }

            // When both sources hit, the nearer one wins. On equal distance, the point-cloud hit
            // is chosen.
            if (l_hit && l_pclHits.Length > 0)
            {
                // Return the closest object
                if (l_unitHit.distance < l_pclHits[0].m_distance)
                {
                    // For example, a physics hit at 1.2 and a nearest point-cloud hit at 1.5 take
                    // this branch.
                    p_raycastHit = new UniversalRaycastHit
                    {
                        m_origin = p_origin,
                        m_transform = l_unitHit.transform,
                        m_point = l_unitHit.point,
                        m_normal = l_unitHit.normal,
                        m_distance = l_unitHit.distance,
                        m_triangleIndex = l_unitHit.triangleIndex >= 0 ? l_unitHit.triangleIndex : -1,
                        m_barycentricCoordinate = l_unitHit.barycentricCoordinate,
                        m_collider = GetColliderFromTransform(l_unitHit.transform),
                        m_direction = p_direction
                    };
                }
                else
                {
                    // For example, a physics hit at 2.0 and a point-cloud hit at 1.5, or both at
                    // 1.5, end up here.
                    p_raycastHit = l_pclHits[0];
                }
            }
            else if (l_hit)
            {
                // Only the physics query hit, so its result is converted the same way as in the
                // branch above.
                p_raycastHit = new UniversalRaycastHit
                {
                    m_origin = p_origin,
                    m_transform = l_unitHit.transform,
                    m_point = l_unitHit.point,
                    m_normal = l_unitHit.normal,
                    m_distance = l_unitHit.distance,
                    m_triangleIndex = l_unitHit.triangleIndex >= 0 ? l_unitHit.triangleIndex : -1,
                    m_barycentricCoordinate = l_unitHit.barycentricCoordinate,
                    m_collider = GetColliderFromTransform(l_unitHit.transform),
                    m_direction = p_direction
                };
            }
            else if (l_pclHits.Length > 0)
            {
                // Only point-cloud hits exist, and the sort makes this the nearest one.
                p_raycastHit = l_pclHits[0];
            }
            else
            {
                // The default struct is returned with a null transform when nothing is hit.
                p_raycastHit = new UniversalRaycastHit();
            }

            // The setting is restored after every branch has filled the out parameter.
            Physics.queriesHitBackfaces = l_savedQueriesHitBackfaces;

            // True when either source hit. On false, the caller receives the default struct.
            return l_hit || l_pclHits.Length > 0;
        }

        public static UniversalRaycastHit[] RaycastAll(Ray p_ray, float p_maxDistance = Mathf.Infinity, int p_layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Only unpacks the ray. Results are the same as calling the vector overload with these
            // values.
            return RaycastAll(p_ray.origin, p_ray.direction, p_maxDistance, p_layerMask, p_queryTriggerInteraction);
        }

        public static bool Raycast(Ray p_ray, out UniversalRaycastHit p_raycastHit, float p_maxDistance = Mathf.Infinity, int p_layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Unlike the vector overload, this one defaults p_maxDistance to infinity.
            return Raycast(p_ray.origin, p_ray.direction, out p_raycastHit, p_maxDistance, p_layerMask, p_queryTriggerInteraction);
        }

        // Returns the correct collider even if the mesh collider was added as a component
        // because the components are not in the same order as they are passed into RaycastHit
        internal static Collider GetColliderFromTransform(Transform p_transform)
        {
            // A null transform or one without any collider returns null.
            // With several colliders and no MeshCollider, it returns null.
            if (!p_transform) return null;
            // Every collider on the object is gathered, whether enabled or not.
            var l_colliders = p_transform.GetComponents<Collider>().ToList();

            if (l_colliders.Count > 1)
            {
                return l_colliders.Find(p_collider => p_collider.GetType() == typeof(MeshCollider));
            }

            // When there is exactly one collider, it is returned whatever its type.
            return l_colliders.Count > 0 ? l_colliders[0] : null;
        }
    }
}
