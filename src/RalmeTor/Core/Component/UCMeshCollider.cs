/*
 * Links an XdeMeshCollider to a Collider client component in both directions. RegisterBehaviour
 * finds the nearest XdeRigidBody or XdeMeshCollider parent and registers with the manager only
 * when one exists. Configure and ConfigureInNoPlayMode then attach the collider to that parent
 * with a pose relative to it and copy the mesh clean-up flags. UploadMesh sends the Unity mesh,
 * scaled by lossyScale, to the server as a trimesh. ConfigureBehaviour, LoadSurfaceMesh and
 * BuildMesh go the other way and rebuild a renderable Unity mesh from a server mesh_batch.
 * SearchParent fills parentType, parentBody and parentCollider, which Create, Configure and
 * CreateInNoPlayModeAsync then read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde.client;
using xde.client.core;
using xde;
using xde.unity.math;
using xde_types;

namespace RalmeTor.Core.Component
{
    public class UCMeshCollider : UnityComponent<xde.client.core.Collider, XdeMeshCollider>, IMeshComponent, IUnityEditorComponent
    {
        /// <summary>
        /// Returns 0 when there is no behaviour or no mesh.
        /// </summary>
        public int VertexCount
        {
            get
            {
                return m_behaviour != null && m_behaviour.mesh != null ? m_behaviour.mesh.vertexCount : 0;
            }
        }

        /// <summary>
        /// Must run before Create and Configure, because it fills the parent fields they use.
        /// Without a manager the parent is still searched, but nothing is registered and no error
        /// is logged.
        /// </summary>
        public void RegisterBehaviour(XdeMeshCollider collider)
        {
            m_behaviour = collider;
            parentType = SearchParent(out parentBody, out parentCollider, m_behaviour.transform);

            if (m_manager != null)
            {
                if (parentType != ParentType.NONE)
                    m_manager.RegisterComponent(this);
                else
                    Debug.LogError("XdeMeshCollider <" + m_behaviour.name + "> must have either have another collider or a rigidbody above it in the hierarchy. Skipping it", m_behaviour);
            }
        }

        /// <summary>
        /// Only a rigid-body parent is flagged as having composite colliders. A collider whose
        /// parent is another collider sets no flag here.
        /// </summary>
        public override void Create()
        {
            base.Create();
            if (parentBody != null)
            {
                parentBody.Body.hasComposite = true;
            }
        }

        /// <summary>
        /// Makes sure a MeshFilter and MeshRenderer exist, then gives them a new empty Mesh and a
        /// Diffuse material. The mesh stays empty until BuildMesh fills it.
        /// </summary>
        public override void ConfigureBehaviour(XdeBehaviour behaviour, IClientComponent component, Dictionary <IClientComponent, XdeSuperBehaviour.SubReference> map )
        {
            GameObject gameObject = behaviour.gameObject;
            MeshFilter filter = gameObject.GetComponent<MeshFilter>();
            if (filter == null)
                filter = gameObject.AddComponent<MeshFilter>();
            MeshRenderer renderer = gameObject.GetComponent<MeshRenderer>();
            if (renderer == null)
                renderer = gameObject.AddComponent<MeshRenderer>();

            Mesh mesh = new Mesh();
            filter.mesh = mesh;
            Material diff = new Material( Shader.Find("Diffuse"));
            renderer.material = diff;
            (behaviour as XdeMeshCollider).mesh = mesh;
        }

        /// <summary>
        /// Asks the server for the collider's surface mesh at resolution meshRes, then rebuilds the
        /// Unity mesh from it.
        /// </summary>
        public async Task LoadSurfaceMesh(XdeBehaviour behaviour, IClientComponent component, int meshRes)
        {
            mesh_batch batch = await (component as xde.client.core.Collider).call_getSurfaceMeshAsync(meshRes);
            BuildMesh(behaviour, ref batch);
        }

        /// <summary>
        /// Writes into filter.sharedMesh, which is the mesh set up by ConfigureBehaviour, so that
        /// call must come first. Each server triangle is flattened into three indices at 3i, 3i+1
        /// and 3i+2: two triangles become six ints. Edges in the batch are ignored.
        /// </summary>
        public void BuildMesh(XdeBehaviour behaviour, ref mesh_batch batch)
        {
            GameObject gameObject = behaviour.gameObject;
            MeshFilter filter = gameObject.GetComponent<MeshFilter>();

            Mesh mesh = filter.sharedMesh;
            Vector3[] vertices = new Vector3[batch.vertices.Count];
            for (int i = 0; i < batch.vertices.Count; i++)
                vertices[i] = batch.vertices[i];

            int[] triangles = new int[batch.triangles.Count * 3];
            for (int i = 0; i < batch.triangles.Count; i++)
            {
                triangles[3 * i] = (int) batch.triangles[i].i;
                triangles[3 * i + 1] = (int)batch.triangles[i].j;
                triangles[3 * i + 2] = (int)batch.triangles[i].k;
            }
            mesh.name = behaviour.name;
            // Clearing first removes the old triangles, so the new vertex array is not checked
            // against indices from the previous mesh.
            mesh.Clear();
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
        }



        /// <summary>
        /// Throws when submeshes mix topologies. Only submesh 0's topology then decides what is
        /// sent: triangle topology sends triangles, line topology sends edges, and any other
        /// topology sends vertices only. Triangles come from mesh.triangles, which spans all
        /// submeshes, while edges come from submesh 0 only.
        /// </summary>
        public async Task UploadMesh(XdeClient client)
        {
            if (m_behaviour.mesh != null)
            {
                MeshTopology top = m_behaviour.mesh.GetTopology(0);
                for (int i = 1; i < m_behaviour.mesh.subMeshCount; i++)
                {
                    if (m_behaviour.mesh.GetTopology(i) != top)
                        throw new Exception("Mesh of " + m_behaviour.name + " have inconsistent topologies. Please make sure all the submesh have the same topology");
                }
            }

            // Scale is baked into the vertices. The collider's pose is sent separately through
            // p_position_to_parent in Configure.
            Vector3 scale = m_behaviour.transform.lossyScale;
            int n_vertices = m_behaviour.mesh != null ? m_behaviour.mesh.vertexCount : 0;

            bool is_triangles_topology = false;
            bool is_edges_topolgy = false;
            if (m_behaviour.mesh != null)
            {
                if (m_behaviour.mesh.GetTopology(0) == MeshTopology.Triangles)
                    is_triangles_topology = true;
                else if (m_behaviour.mesh.GetTopology(0) == MeshTopology.Lines)
                    is_edges_topolgy = true;
            }

            int[] triangles = is_triangles_topology ? m_behaviour.mesh.triangles : null;
            // 36 triangle indices give 12 triangles, and 8 line indices give 4 edges.
            int n_triangles = is_triangles_topology ? (triangles.Length / 3) : 0;

            int[] edges = is_edges_topolgy ? m_behaviour.mesh.GetIndices(0) : null;
            int n_edges = is_edges_topolgy ? (edges.Length / 2) : 0;

            // The name uses the instance ID, so each collider gets its own trimesh name.
            // CREATE_TRIMESHAsync sizes the trimesh from the three counts and returns the id that
            // UPDATE_TRIMESHAsync then fills.
            m_icc.p_trimesh_id = 0L;
            m_icc.p_name = "composite_" + m_behaviour.GetInstanceID();
            m_icc.p_trimesh_id = await client.CREATE_TRIMESHAsync(m_icc.p_name, n_vertices, n_triangles, n_edges);

            mesh_batch batch = new mesh_batch();

            // vertices
            batch.vertices = new XSMList<Vector3d>();
            // With no mesh, every list stays empty and the trimesh is created with zero counts.
            batch.vertices.Capacity = n_vertices;
            if (m_behaviour.mesh != null)
            {
                Vector3[] vertices = m_behaviour.mesh.vertices;
                for (int i = 0; i < n_vertices; i++)
                {
                    batch.vertices.Add(Vector3.Scale(scale, vertices[i]));
                }
            }

            // edges
            batch.edges = new XSMList<fixed_vector2i>();
            batch.edges.Capacity = n_edges;
            if (m_behaviour.mesh != null && m_behaviour.mesh.GetTopology(0) == MeshTopology.Lines)
            {
                for (int i = 0; i < n_edges; i++)
                {
                    fixed_vector2i e = new fixed_vector2i();
                    e.i = (uint)edges[2 * i];
                    e.j = (uint)edges[2 * i + 1];
                    batch.edges.Add(e);
                }
            }

            // triangles
            batch.triangles = new XSMList<fixed_vector3i>();
            batch.triangles.Capacity = n_triangles;
            if (m_behaviour.mesh != null && n_triangles > 0)
            {
                for (int i = 0; i < n_triangles; i++)
                {
                    fixed_vector3i e = new fixed_vector3i();
                    e.i = (uint)triangles[3 * i + 0];
                    e.j = (uint)triangles[3 * i + 1];
                    e.k = (uint)triangles[3 * i + 2];
                    batch.triangles.Add(e);
                }
            }

            // Sends the whole mesh in a single update.
            await client.UPDATE_TRIMESHAsync(m_icc.p_trimesh_id, 0, 0, batch);
        }

        /// <summary>
        /// What SearchParent found above the collider; NONE means the collider cannot be attached.
        /// </summary>
        public enum ParentType : int
        {
            NONE = 0,
            BODY = 1,
            COLLIDER = 2
        }

        /// <summary>
        /// First checks the behaviour's own GameObject for a rigid body. It then walks up from t,
        /// one ancestor at a time. On each ancestor a rigid body is preferred over a collider, and
        /// the first match ends the search. Example: collider C under collider L under body R gives
        /// COLLIDER with pcollider = L.
        /// </summary>
        public ParentType SearchParent(out XdeRigidBody pbody, out XdeMeshCollider pcollider, Transform t)
        {
            pbody = null;
            pcollider = null;

            XdeRigidBody body = m_behaviour.GetComponent<XdeRigidBody>();
            XdeMeshCollider collider = null;
            if (body != null)
            {
                pbody = body;
                return ParentType.BODY;
            }
            while (t.parent != null)
            {
                t = t.parent;
                body = t.GetComponent<XdeRigidBody>();
                if (body != null)
                {
                    pbody = body;
                    return ParentType.BODY;
                }
                collider = t.GetComponent<XdeMeshCollider>();
                if (collider != null)
                {
                    pcollider = collider;
                    return ParentType.COLLIDER;
                }
            }
            return ParentType.NONE;
        }

        /// <summary>
        /// Set by SearchParent and used by Create, Configure and CreateInNoPlayModeAsync.
        /// </summary>
        ParentType parentType;
        XdeRigidBody parentBody;
        XdeMeshCollider parentCollider;

        /// <summary>
        /// The collider pose is stored relative to its parent as inverse(parent world) * own world.
        /// With ParentType.NONE, no parent link or pose is set, but the collider is still
        /// registered and the clean-up flags are still copied.
        /// </summary>
        public override void Configure()
        {
            if (parentType == ParentType.BODY)
            {
                m_icc.rigid_body = parentBody.Component;
                m_icc.parent_collider = null;
                Displacementd disp = Displacementd.FromTransformWorld(parentBody.transform).inverse * Displacementd.FromTransformWorld(m_behaviour.transform);
                m_icc.p_position_to_parent = disp;
            }
            else if (parentType == ParentType.COLLIDER)
            {
                m_icc.parent_collider = parentCollider.Component;
                m_icc.rigid_body = null;
                Displacementd disp = Displacementd.FromTransformWorld(parentCollider.transform).inverse * Displacementd.FromTransformWorld(m_behaviour.transform);
                m_icc.p_position_to_parent = disp;
            }
            m_manager.RegisterCollider(m_icc, m_behaviour);

            m_icc.p_dilation = m_behaviour.dilation;
            m_icc.p_remove_duplicated_vertices = m_behaviour.removeDuplicatedVertices;
            m_icc.p_remove_duplicated_triangles = m_behaviour.removeDuplicatedTriangles;
            m_icc.p_remove_flat_triangles = m_behaviour.removeFlatTriangles;
            m_icc.p_remove_zero_length_edges = m_behaviour.removeZeroLengthEdges;
            m_icc.p_remove_isolated_vertices = m_behaviour.removeIsolatedVertices;
            m_icc.p_watertight_optimization = m_behaviour.watertightOptimization;
        }

        /// <summary>
        /// Uses the parentBody found earlier, flags it through its resolve component, and uploads
        /// the mesh so the trimesh id exists before ConfigureInNoPlayMode.
        /// </summary>
        public async Task CreateInNoPlayModeAsync(XdeClient client)
        {
            m_icc = client.CreateComponent(xde.client.core.Collider.Type) as xde.client.core.Collider;
            if (parentBody != null)
            {
                parentBody.ComponentForResolve.hasComposite = true;
            }
            await UploadMesh(client);
        }

        /// <summary>
        /// Runs SearchParent again, so the parent matches the current hierarchy. Parents are
        /// resolved with GetClientComponentForResolve rather than Component, and registering with
        /// the manager is skipped when there is no manager.
        /// </summary>
        public void ConfigureInNoPlayMode()
        {
            parentType = SearchParent(out parentBody, out parentCollider, m_behaviour.transform);
            if (parentType == ParentType.BODY)
            {
                m_icc.rigid_body = (parentBody.GetClientComponentForResolve() as RigidBody);
                m_icc.parent_collider = null;
                Displacementd disp = Displacementd.FromTransformWorld(parentBody.transform).inverse * Displacementd.FromTransformWorld(m_behaviour.transform);
                m_icc.p_position_to_parent = disp;
            }
            else if (parentType == ParentType.COLLIDER)
            {
                m_icc.parent_collider = (parentCollider.GetClientComponentForResolve() as xde.client.core.Collider);
                m_icc.rigid_body = null;
                Displacementd disp = Displacementd.FromTransformWorld(parentCollider.transform).inverse * Displacementd.FromTransformWorld(m_behaviour.transform);
                m_icc.p_position_to_parent = disp;
            }
            if (m_manager != null)
                m_manager.RegisterCollider(m_icc, m_behaviour);

            m_icc.p_dilation = m_behaviour.dilation;
            m_icc.p_remove_duplicated_vertices = m_behaviour.removeDuplicatedVertices;
            m_icc.p_remove_duplicated_triangles = m_behaviour.removeDuplicatedTriangles;
            m_icc.p_remove_flat_triangles = m_behaviour.removeFlatTriangles;
            m_icc.p_remove_zero_length_edges = m_behaviour.removeZeroLengthEdges;
            m_icc.p_remove_isolated_vertices = m_behaviour.removeIsolatedVertices;
            m_icc.p_watertight_optimization = m_behaviour.watertightOptimization;
        }


    }
}
