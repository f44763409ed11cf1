/*
 * Adapts an OctopclRaycastScene to IRaycastEngine. RaycastAll sends each query to the scene with
 * the scene's instance ID and converts every returned hit into a UniversalRaycastHit. Raycast
 * reuses it and keeps the nearest hit. IsActive only reflects SetActive and is not checked by
 * either raycast method.
 */
using GARTATRO.RuntimeEditor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using xde.unity;
using cysario.unity;

namespace XRTwin
{
    public class OctopclRaycastEngine : IRaycastEngine
    {
        public bool IsActive => m_isActive;
        private bool m_isActive = false;
        private int m_uid;
        private OctopclRaycastScene m_octopclRaycastScene;

        public OctopclRaycastEngine(OctopclRaycastScene p_octopclRaycastScene)
        {
            m_isActive = false;
            m_octopclRaycastScene = p_octopclRaycastScene;
            // The ID is read once here and passed with every query to the scene.
            m_uid = m_octopclRaycastScene.GetInstanceID();
        }

        public void SetActive(bool p_active)
        {
            m_isActive = p_active;
        }

        public bool Raycast(Vector3 p_origin, Vector3 p_direction, out UniversalRaycastHit p_hit, float p_maxDistance = Mathf.Infinity)
        {
            p_hit = new UniversalRaycastHit();
            p_hit.origin = p_origin;
            p_hit.direction = p_direction;

            List<UniversalRaycastHit> l_hits = RaycastAll(p_origin, p_direction, p_maxDistance);
            if (l_hits.Count == 0)
                return false;

            // The hit with the smallest distance is returned. OrderBy is stable, so on equal
            // distances the scene's first hit wins. On a miss, p_hit keeps only origin and
            // direction.
            p_hit = l_hits.OrderBy(l_hit => l_hit.distance).First();
            return true;
        }

        public List<UniversalRaycastHit> RaycastAll(Vector3 p_origin, Vector3 p_direction, float p_maxDistance = Mathf.Infinity)
        {
            return m_octopclRaycastScene.Raycast(m_uid, p_origin, p_direction, p_maxDistance).Select(l_hitInfo =>
            {
                UniversalRaycastHit l_hit = new UniversalRaycastHit();
                l_hit.origin = p_origin;
                l_hit.direction = p_direction;
                l_hit.transform = l_hitInfo.transform;
                l_hit.point = l_hitInfo.point;
                l_hit.normal = l_hitInfo.normal;
                l_hit.distance = l_hitInfo.distance;
                // These fields are not taken from the scene's hit; they are set to -1 and null
                // instead.
                l_hit.triangleIndex = -1;
                // The collider is looked up on the hit transform and is null when that object has
                // no Collider.
                l_hit.collider = l_hitInfo.transform.GetComponent<Collider>();
                l_hit.barycentricCoordinate = null;
                return l_hit;
            }).ToList();
        }
    }
}
