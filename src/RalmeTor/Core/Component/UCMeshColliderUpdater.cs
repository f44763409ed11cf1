/*
 * Replaces the geometry of an existing mesh collider through a ColliderUpdater client component.
 * Each public method takes a Unity Mesh or MeshFilter and builds a mesh_batch with CreateBatch,
 * which bakes scale and an optional displacement into the vertices. The batch is then sent either
 * by an awaited call_set_meshAsync or by write_mesh, and the new mesh is stored on the target
 * collider behaviour. When meshCollider is missing, each path logs an error and sends nothing.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde;
using xde.unity.math;
using xde_types;

namespace RalmeTor.Core.Component
{
    public class UCMeshColliderUpdater : UnityComponent<xde.client.core.ColliderUpdater, XdeMeshColliderUpdater>
    {
        /// <summary>
        /// Even when meshCollider is missing, the client collider is set (to null) after the error
        /// is logged. asyncMode is copied to p_async.
        /// </summary>
        public override void Configure()
        {
            if (m_behaviour.meshCollider == null)
            {
                Debug.LogError("[" + m_behaviour.name + "]: no mesh collider", m_behaviour);
            }
            m_icc.collider = m_behaviour.meshCollider != null ? m_behaviour.meshCollider.Component : null; 
            m_icc.p_async = m_behaviour.asyncMode;
        }

        /// <summary>
        /// Vertices are expressed in the frame of the nearest XdeRigidBody at or above the target
        /// collider: inverse(body world) * filter world, after scaling by the filter's lossyScale.
        /// This requires such a body to exist. A null filter sends an empty batch and clears the
        /// stored mesh.
        /// </summary>
        public async Task SetTransformedMeshAsync(MeshFilter mf)
        {
            if (m_behaviour.meshCollider != null)
            {
                if (mf != null)
                {
                    await SetMeshAsync(mf.sharedMesh, Displacement.FromTransformWorld(m_behaviour.meshCollider.GetComponentInParent<XdeRigidBody>().transform).inverse * Displacement.FromTransformWorld(mf.transform), mf.transform.lossyScale);
                    m_behaviour.meshCollider.mesh = mf.sharedMesh;
                }
                else
                {
                    await SetMeshAsync(null, Displacement.identity, UnityEngine.Vector3.one);
                    m_behaviour.meshCollider.mesh = null;
                }
            }
            else
            {
                Debug.LogError("[" + m_behaviour.name + "]: no mesh collider", m_behaviour);
            }
        }

        
        /// <summary>
        /// The mesh is taken as already in the collider's local frame. Only the collider's
        /// lossyScale is applied, the same scaling UCMeshCollider.UploadMesh uses.
        /// </summary>
        public async Task SetMeshAsync( Mesh m)
        {
            if (m_behaviour.meshCollider != null)
            {
                Vector3 scale = m_behaviour.meshCollider.transform.lossyScale;
                await SetMeshAsync( m, Displacement.identity, scale);
                m_behaviour.meshCollider.mesh = m;
            }
            else
            {
                Debug.LogError("[" + m_behaviour.name + "]: no mesh collider", m_behaviour);
            }
        }

        /// <summary>
        /// Checks meshCollider again, because this overload is where the batch is actually sent.
        /// </summary>
        async Task SetMeshAsync(Mesh m, Displacement disp, Vector3 scale)
        {
            if (m_behaviour.meshCollider == null)
            {
                Debug.LogError("[" + m_behaviour.name + "]: no mesh collider", m_behaviour);
                return;
            }
            mesh_batch batch = CreateBatch(m, disp, scale);
            await m_icc.call_set_meshAsync(batch);
        }

        /// <summary>
        /// Same frames as SetTransformedMeshAsync, but the batch goes through write_mesh with false
        /// as the second argument, and nothing is awaited.
        /// </summary>
        public void WriteTransformedMesh(MeshFilter mf)
        {
            if (m_behaviour.meshCollider != null)
            {
                if (mf != null)
                {
                    WriteMesh(mf.sharedMesh, Displacement.FromTransformWorld(m_behaviour.meshCollider.GetComponentInParent<XdeRigidBody>().transform).inverse * Displacement.FromTransformWorld(mf.transform), mf.transform.lossyScale);
                    m_behaviour.meshCollider.mesh = mf.sharedMesh;
                }
                else
                {
                    WriteMesh(null, Displacement.identity, UnityEngine.Vector3.one);
                    m_behaviour.meshCollider.mesh = null;
                }
            }
            else
            {
                Debug.LogError("[" + m_behaviour.name + "]: no mesh collider", m_behaviour);
            }
        }

        /// <summary>
        /// Non-async counterpart of SetMeshAsync(Mesh), using the same local-frame assumption and
        /// collider scale.
        /// </summary>
        public void WriteMesh(Mesh m)
        {
            if (m_behaviour.meshCollider != null)
            {
                Vector3 scale = m_behaviour.meshCollider.transform.lossyScale;
                WriteMesh(m, Displacement.identity, scale);
                m_behaviour.meshCollider.mesh = m;
            }
            else
            {
                Debug.LogError("[" + m_behaviour.name + "]: no mesh collider", m_behaviour);
            }
        }

        void WriteMesh(Mesh m, Displacement disp, Vector3 scale)
        {
            if (m_behaviour.meshCollider == null)
            {
                Debug.LogError("[" + m_behaviour.name + "]: no mesh collider", m_behaviour);
                return;
            }
            mesh_batch batch = CreateBatch(m, disp, scale);
            m_icc.write_mesh(batch, false);
        }

        /// <summary>
        /// Each vertex is scaled component-wise and then moved by disp: vertex (1,0,0) with scale
        /// (2,1,1) and identity disp becomes (2,0,0). Triangles are added only when submesh 0 has
        /// triangle topology, and they cover every submesh through m.triangles. The edge list is
        /// always empty, and a null mesh gives three empty lists.
        /// </summary>
        mesh_batch CreateBatch(Mesh m, Displacement disp, Vector3 scale)
        {
            mesh_batch batch = new mesh_batch();

            int n_vertices = m != null ? m.vertexCount : 0;
            batch.vertices = new XSMList<Vector3d>() { Capacity = n_vertices };
            if (n_vertices != 0)
            {
                Vector3[] vertices = m.vertices;
                for (int j = 0; j < n_vertices; j++)
                {
                    batch.vertices.Add(disp * Vector3.Scale(scale, vertices[j]));
                }
            }

            batch.edges = new XSMList<fixed_vector2i>();
            batch.triangles = new XSMList<fixed_vector3i>();

            if (m != null && m.GetTopology(0) == MeshTopology.Triangles)
            {
                int n_triangles = (m.triangles.Length / 3);
                batch.triangles.Capacity = n_triangles;
                if (n_triangles > 0)
                {
                    int[] triangles = m.triangles;
                    for (int j = 0; j < n_triangles; j++)
                    {
                        fixed_vector3i t = new fixed_vector3i();
                        t.i = (uint)triangles[3 * j + 0];
                        t.j = (uint)triangles[3 * j + 1];
                        t.k = (uint)triangles[3 * j + 2];
                        batch.triangles.Add(t);
                    }
                }
            }
            return batch;
        }
    }
}
