/*
 * Keeps one OptimizedCombinedMeshTriangleConverter per scene entity id, each built from the
 * OptimizedCombinedMesh component on that entity's scene part. CreateConverter builds a converter
 * and registers it under the entity id. The indexer and HasConverter then look it up by that same
 * id, and the indexer returns null for an id that was never registered.
 */
using System.Collections.Generic;
using UnityEngine;
using XRTwin.Data;
using xde.unity.combinedmesh;

namespace XRTwin
{
    public class CombinedTriangleConverterService
    {
        private Dictionary<int, OptimizedCombinedMeshTriangleConverter> m_converters;

        public OptimizedCombinedMeshTriangleConverter this[int p_idx]
        {
            get
            {
                if (!m_converters.ContainsKey(p_idx)) { return null; }

                return m_converters[p_idx];
            }
        }

        public CombinedTriangleConverterService()
        {
            m_converters = new Dictionary<int, OptimizedCombinedMeshTriangleConverter>();
        }

        public bool HasConverter(int p_entityID) { return m_converters.ContainsKey(p_entityID); }

        public OptimizedCombinedMeshTriangleConverter CreateConverter(SceneEntity p_entity)
        {
            int id = p_entity.Id;
            GameObject scenePart = p_entity.ScenePart;
            // A missing scene part or a missing combined mesh component returns null and leaves
            // the dictionary unchanged.
            if (scenePart == null) { return null; }

            OptimizedCombinedMesh combinedMesh = scenePart.GetComponent<OptimizedCombinedMesh>();
            if (combinedMesh == null) { return null; }

            OptimizedCombinedMeshTriangleConverter converter = new OptimizedCombinedMeshTriangleConverter(combinedMesh);
            // Dictionary.Add throws when the id is already registered, so check HasConverter
            // before creating a converter for the same entity again.
            m_converters.Add(id, converter);
            return converter;
        }
    }
}
