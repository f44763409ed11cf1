/*
 * Wraps Physics.Raycast and Physics.RaycastAll, passing the mask and trigger mode set by
 * SetRaycastEngine. Each RaycastHit is converted into a UniversalRaycastHit that also records the
 * ray's origin and direction.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>Casts rays against Unity's colliders, within a layer mask.</summary>
    public class UnityRaycastEngine : IRaycastEngine
    {
        /// <summary>
        /// Starts as Unity's default raycast layers until SetRaycastEngine replaces it.
        /// </summary>
        private int m_layerMask = Physics.DefaultRaycastLayers;
        /// <summary>
        /// UseGlobal defers to Physics.queriesHitTriggers to decide whether trigger colliders are
        /// hit.
        /// </summary>
        private QueryTriggerInteraction m_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal;

        public bool IsActive { get; private set; } = true;

        /// <summary>
        /// Only stores the flag that IsActive reports.
        /// </summary>
        public void SetActive(bool p_active)
        {
            IsActive = p_active;
        }

        public void SetRaycastEngine(int p_layerMask, QueryTriggerInteraction p_queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            m_layerMask = p_layerMask;
            m_queryTriggerInteraction = p_queryTriggerInteraction;
        }

        public bool Raycast(Vector3 p_origin, Vector3 p_direction, out UniversalRaycastHit p_hit, float p_maxDistance = Mathf.Infinity)
        {
            bool l_hit = Physics.Raycast(p_origin, p_direction, out RaycastHit l_hitInfo, p_maxDistance, m_layerMask, m_queryTriggerInteraction);
            // On a miss the hit still carries the origin and direction, and its other fields keep
            // their defaults: null transform and collider, zero distance, null
            // barycentricCoordinate.
            p_hit = l_hit ? ToHit(p_origin, p_direction, l_hitInfo) : new UniversalRaycastHit { origin = p_origin, direction = p_direction };
            return l_hit;
        }

        public List<UniversalRaycastHit> RaycastAll(Vector3 p_origin, Vector3 p_direction, float p_maxDistance = Mathf.Infinity)
        {
            // Each hit along the ray is converted, in the order Physics.RaycastAll returns them; a
            // ray with no hit gives an empty list.
            return Physics.RaycastAll(p_origin, p_direction, p_maxDistance, m_layerMask, m_queryTriggerInteraction).Select(p_hit => ToHit(p_origin, p_direction, p_hit)).ToList();
        }

        private static UniversalRaycastHit ToHit(Vector3 p_origin, Vector3 p_direction, RaycastHit p_hit)
        {
            return new UniversalRaycastHit
            {
                origin = p_origin, direction = p_direction, transform = p_hit.transform, collider = p_hit.collider, point = p_hit.point,
                normal = p_hit.normal, distance = p_hit.distance, triangleIndex = p_hit.triangleIndex, barycentricCoordinate = p_hit.barycentricCoordinate
            };
        }
    }
}
