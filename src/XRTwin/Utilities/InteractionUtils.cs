/*
 * Adds MeshColliders to scene geometry, either from MeshFilters directly or from the ScenePart
 * objects of SceneEntities, through one shared check.
 */
using System.Collections.Generic;
using UnityEngine;
using XRTwin.Data;

namespace XRTwin.Utilities
{
    public class InteractionUtils
    {
        public static void CreateMeshCollider(MeshFilter[] p_meshes)
        {
            foreach (MeshFilter t_meshFilter in p_meshes)
            {
                AddMeshCollider(t_meshFilter);
            }
        }

        public static void CreateMeshCollider(IEnumerable<SceneEntity> p_entities)
        {
            foreach (SceneEntity sceneEntity in p_entities)
            {
                // Unity's object truth test skips entities with no ScenePart or a destroyed one,
                // and parts without a MeshFilter.
                if (sceneEntity.ScenePart)
                {
                    MeshFilter t_meshFilter = sceneEntity.ScenePart.GetComponent<MeshFilter>();
                    if (t_meshFilter)
                    {
                        AddMeshCollider(t_meshFilter);
                    }
                }
            }
        }

        private static void AddMeshCollider(MeshFilter p_meshFilter)
        {
            // Objects that already have a MeshCollider are skipped, so calling this again adds no
            // duplicates; only the first submesh's topology must be triangles.
            if (p_meshFilter != null
                && p_meshFilter.GetComponent<MeshCollider>() == null
                && p_meshFilter.sharedMesh.GetTopology(0) == MeshTopology.Triangles)
            {
                // Empty meshes are only reported, never given a collider.
                if (p_meshFilter.sharedMesh.vertexCount == 0)
                {
                    Debug.LogWarning("Mesh " + p_meshFilter.sharedMesh.name + " has no vertice. Consider removing its MeshFilter or MeshRenderer.");
                    return;
                }
                p_meshFilter.gameObject.AddComponent<MeshCollider>();
            }
        }
    }
}
