/*
 * Collects raycast engines and casts rays through those active at call time, with hits sorted by
 * distance; Raycast takes the nearest of one hit per engine, and RaycastAll merges every engine's
 * hits.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    /// <summary>Casts the application's rays into the scene through every active engine; the nearest hit wins.</summary>
    public class RaycastController
    {
        private readonly List<IRaycastEngine> m_engines = new List<IRaycastEngine>();

        public IEnumerable<IRaycastEngine> Engines => m_engines;

        public void AddEngine(IRaycastEngine p_engine)
        {
            m_engines.Add(p_engine);
        }

        public bool Raycast(Ray p_ray, out UniversalRaycastHit p_hit, float p_maxDistance = Mathf.Infinity)
        {
            // Each engine reports at most one hit; misses become null and are dropped before
            // sorting, so hits at 5 and 2 give the one at 2.
            UniversalRaycastHit[] l_hits = m_engines.Where(p_engine => p_engine.IsActive)
                .Select(p_engine => p_engine.Raycast(p_ray.origin, p_ray.direction, out UniversalRaycastHit l_hit, p_maxDistance) ? (UniversalRaycastHit?)l_hit : null)
                .Where(p_h => p_h.HasValue).Select(p_h => p_h.Value).OrderBy(p_h => p_h.distance).ToArray();
            // On a miss, the hit still carries the ray's origin and direction.
            p_hit = l_hits.Length > 0 ? l_hits[0] : new UniversalRaycastHit { origin = p_ray.origin, direction = p_ray.direction };
            return l_hits.Length > 0;
        }

        public UniversalRaycastHit[] RaycastAll(Ray p_ray, float p_maxDistance = Mathf.Infinity)
        {
            return m_engines.Where(p_engine => p_engine.IsActive).SelectMany(p_engine => p_engine.RaycastAll(p_ray.origin, p_ray.direction, p_maxDistance))
                .OrderBy(p_h => p_h.distance).ToArray();
        }
    }
}
