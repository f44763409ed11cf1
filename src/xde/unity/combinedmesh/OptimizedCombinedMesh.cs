/*
 * Merges a GameObject hierarchy into one mesh with one submesh per material, and later splits it
 * apart again, while keeping a node tree that records the hierarchy. Node trees built here have a
 * top node at index 0. Its first child is an empty branch that copies every GameObject, with
 * subMeshIds holding material indices. Its other children are one pruned branch per material, with
 * subMeshIds indexing SubMesh ranges in the merged mesh. CombineAll flattens the scene into lists
 * and ImportCoroutine lays out vertex ranges per material in pre-order, copying them with Burst
 * jobs. CloneBranch, SplitBranch and Uncombine rebuild smaller meshes with Composer; UncombineAll
 * walks every branch in lockstep with Iterator to restore one GameObject per node.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Jobs;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

namespace xde.unity.combinedmesh
{
    using xde.unity.combinedmesh.utilities;
    using math = Unity.Mathematics.math;

    /// <summary>
    /// Node ids must equal their index in _nodes, because every traversal, map and transform array
    /// here indexes the list by id.
    /// </summary>
    public class OptimizedCombinedMesh : CombinedMesh
    {
        /// <summary>
        /// Raised first by the clone/split path, Uncombine and UncombineAll, before anything
        /// changes. CreateCombined replaces the component on a GameObject, so handlers attached to
        /// a replaced instance are not carried over to its successor.
        /// </summary>
        public Action BeforeImmaculate;
        /// <summary>
        /// Raised only by the clone/split path, after the new meshes are built. That path's early
        /// exits (root removal refused, uid not found) stop after BeforeImmaculate without raising
        /// this one.
        /// </summary>
        public Action AfterImmaculate;
        /// <summary>
        /// Receives a ChangeStatus after a clone, a split or a one-level Uncombine has finished;
        /// UncombineAll does not raise it.
        /// </summary>
        public Action<ChangeStatus> OnChange;
        /// <summary>
        /// Raised by Uncombine and UncombineAll just before this component's renderer, filter and
        /// finally the component itself are destroyed.
        /// </summary>
        public Action BeforeClose;

        /// <summary>
        /// Installs a finished node tree, SubMesh table and merged mesh, and drops cached node
        /// extras, so ComputeNodeExtras must run again before extras are read. It does not touch
        /// the MeshFilter or MeshRenderer; callers assign those afterwards.
        /// </summary>
        public void Fill(List<Node> nodes, List<SubMesh> subMeshes, Mesh mesh)
        {
            // GetEmptyBranchNode, GetMaterialBranchNode and ComputeNodeExtras start from _rootId
            // while other code reads _nodes[0] directly, so the top node has to stay at index 0.
            _rootId = 0;
            _nodes = nodes;
            _subMeshes = subMeshes;
            this.mesh = mesh;
            _extras = null;
        }

        /// <summary>
        /// Any existing component is destroyed and replaced, so a reused GameObject gets a fresh
        /// instance with no node data and no event subscribers. MeshFilter and MeshRenderer are
        /// added only when missing; existing ones are kept for the caller to overwrite.
        /// </summary>
        private static OptimizedCombinedMesh CreateCombined(GameObject go)
        {
            OptimizedCombinedMesh comb = go.GetComponent<OptimizedCombinedMesh>();
            if (comb != null)
            {
                GameObject.DestroyImmediate(comb);
            }
            comb = go.AddComponent<OptimizedCombinedMesh>();
            if (go.GetComponent<MeshFilter>() == null)
            {
                go.AddComponent<MeshFilter>();
            }
            if (go.GetComponent<MeshRenderer>() == null)
            {
                go.AddComponent<MeshRenderer>();
            }
            return comb;
        }

        /// <summary>
        /// Runs CombineAllCoroutine to completion in a single call through ExecuteCoroutine.
        /// </summary>
        public static (OptimizedCombinedMesh, Dictionary<int, int>) CombineAll(GameObject root)
        {
            return ExecuteCoroutine(() => CombineAllCoroutine(root));
        }

        /// <summary>
        /// Expands nested combined meshes first so the copy sees plain GameObjects, then flattens
        /// the hierarchy into lists, tears down the scene objects and imports the lists. The
        /// returned dictionary maps each original GameObject instance ID to the node id that
        /// becomes its uid. With new_go given, root is destroyed outright and new_go receives the
        /// result; otherwise root is emptied and reused.
        /// </summary>
        public static IEnumerator<Progress<(OptimizedCombinedMesh, Dictionary<int, int>)>> CombineAllCoroutine(GameObject root, GameObject new_go = null)
        {
            var progress = new Progress<(OptimizedCombinedMesh, Dictionary<int, int>)>();

            IEnumerator<Progress<bool>> uncombine = UncombineHierarchyCoroutine(root);
            while (uncombine.MoveNext())
            {
                // Progress from the nested uncombine is relayed under this step's message.
                yield return progress.Update(uncombine.Current, "CombineAll - Copying hierarchy ...");
            }
            // Runs after the uncombine loop so the GameObjects recreated by UncombineAll are the
            // ones copied, and before any destruction below.
            CopyGameObjectHierarchy(root, out List<Node> nodes, out int rootId, out List<Mesh> meshes, out List<List<int>> meshes_materials, out List<Material> materials);

            var uids = new Dictionary<int, int>();
            // Each uid is rewritten to the node's pre-order id, which is unique in the tree.
            // Iterator and the clone/split branch search match nodes across branches by uid, so
            // they depend on this. Example: a GameObject with instance ID 5120 stored as node 3
            // ends with uid 3 and uids[5120] = 3.
            PreOrderTraversal(nodes, rootId, (input_node) =>
            {
                uids[input_node.uid] = input_node.id;
                input_node.uid = input_node.id;
            });

            if (new_go == null)
            {
                // Children are destroyed from the last index down, so removing one does not shift
                // the indices still to be visited.
                for (int i = root.transform.childCount - 1; i >= 0; i--)
                {
                    GameObject.DestroyImmediate(root.transform.GetChild(i).gameObject);
                }

                if (root.TryGetComponent(out MeshFilter previous_filter))
                {
                    GameObject.DestroyImmediate(previous_filter);
                }
                if (root.TryGetComponent(out MeshRenderer previous_materials))
                {
                    GameObject.DestroyImmediate(previous_materials);
                }
                new_go = root;
            }
            else
            {
                // The lists hold references to the meshes and materials rather than to the
                // GameObjects, and import reads only the lists.
                GameObject.DestroyImmediate(root);
            }

            // new_go must still exist here, whereas root may already have been destroyed.
            IEnumerator<Progress<OptimizedCombinedMesh>> import = ImportCoroutine(nodes, rootId, meshes, meshes_materials, materials, new_go);
            while (import.MoveNext())
            {
                yield return progress.Update(import.Current, "CombineAll - Creating combinedmesh ...");
            }
            // import.Current is the last Progress the import yielded, the one passed to Complete,
            // so its Result is the new component.
            OptimizedCombinedMesh new_comb = import.Current.Result;

            yield return progress.Complete((new_comb, uids));
        }

        /// <summary>
        /// Flattens root and its descendants into Node records in pre-order, so node ids equal list
        /// indexes and every parent precedes its children. A node with a usable mesh and a
        /// MeshRenderer gets a one-element subMeshIds pointing at its entry in out_meshes. The
        /// matching out_submeshes_materials entry gives, per submesh, the material's index in
        /// out_materials, or -1 for a skipped submesh. Materials are de-duplicated by instance ID
        /// but meshes are not, so a mesh shared by two objects appears twice. out_root_id is always
        /// 0.
        /// </summary>
        internal static void CopyGameObjectHierarchy(
            GameObject root,
            out List<Node> out_nodes,
            out int out_root_id,
            out List<Mesh> out_meshes,
            out List<List<int>> out_submeshes_materials,
            out List<Material> out_materials)
        {
            bool gameObjectHasParent(GameObject go)
            {
                return go.transform.parent != null;
            }
            int gameObjectGetParentInstanceID(GameObject go)
            {
                return go.transform.parent.gameObject.GetInstanceID();
            }

            bool b_renderSubMeshes = true;

            if (root == null)
            {
                throw new ArgumentNullException();
            }

            out_nodes = new List<Node>();
            out_meshes = new List<Mesh>();
            out_submeshes_materials = new List<List<int>>();
            out_materials = new List<Material>();
            out_root_id = 0;

            // Maps a material's instance ID to its index in out_materials, so each material is
            // added once.
            Dictionary<int, int> uninstantiated_materials = new Dictionary<int, int>();
            // Maps GameObject instance IDs to node ids. The parent of root is seeded with -1, so
            // the root node gets parentId -1 even when root is not a scene root.
            Dictionary<int, int> uids_map = new Dictionary<int, int>();
            if (gameObjectHasParent(root))
            {
                uids_map[gameObjectGetParentInstanceID(root)] = -1;
            }
            Stack<GameObject> stack = new Stack<GameObject>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                GameObject top = stack.Pop();

                // Children are pushed from last to first so they pop in sibling order; this keeps
                // the walk in pre-order and makes out_nodes.Count the next id.
                for (int i = top.transform.childCount - 1; i >= 0; i--)
                {
                    stack.Push(top.transform.GetChild(i).gameObject);
                }

                // The parent lookup succeeds because a parent is popped and recorded in uids_map
                // before any of its children is popped. Nodes without geometry keep the shared
                // EMPTY_LIST.
                var out_node = new Node
                {
                    id = out_nodes.Count,
                    parentId = gameObjectHasParent(top) ? uids_map[gameObjectGetParentInstanceID(top)] : -1,
                    childrenIds = new List<int>(),

                    transform = new Node.Transform(top.transform),
                    uid = top.GetInstanceID(),
                    name = top.name,
                    subMeshIds = EMPTY_LIST,
                };

                Mesh mesh = null;
                if (top.TryGetComponent(out MeshFilter go_filter))
                {
                    mesh = go_filter.sharedMesh;
                }
                // A mesh without vertex positions counts as no mesh: the node stays in the tree
                // but carries no submeshes.
                if (mesh != null && !mesh.HasVertexAttribute(VertexAttribute.Position))
                {
                    mesh = null;
                }

                Material[] materials = null;
                if (top.TryGetComponent(out MeshRenderer go_renderer))
                {
                    materials = go_renderer.sharedMaterials;
                }

                // Geometry needs both a mesh and a renderer; either one alone contributes nothing.
                if (mesh != null && materials != null)
                {
                    List<int> submeshes_materials = new List<int>(mesh.subMeshCount);

                    // Submeshes and materials pair by index. Extra materials past subMeshCount are
                    // ignored, and submeshes past the material count get -1 from the loop that
                    // follows this one.
                    int attached_materials_count = Math.Min(mesh.subMeshCount, materials.Length);
                    for (int i = 0; i < attached_materials_count; i++)
                    {
                        Material sharedMaterial = materials[i];
                        SubMeshDescriptor subMesh = mesh.GetSubMesh(i);
                        // A submesh is kept only if it has a non-null material, triangle topology
                        // and at least one index. Every other case records -1, so positions in the
                        // list still line up with submesh indices. Example: 3 submeshes, materials
                        // [A, null], A already at index 0 gives [0, -1, -1].
                        if (!(b_renderSubMeshes & sharedMaterial != null & subMesh.topology == MeshTopology.Triangles & subMesh.indexCount > 0))
                        {
                            submeshes_materials.Add(-1);
                        }
                        else
                        {
                            var uid = sharedMaterial.GetInstanceID();
                            if (!uninstantiated_materials.ContainsKey(uid))
                            {
                                uninstantiated_materials[uid] = out_materials.Count;
                                out_materials.Add(sharedMaterial);
                            }
                            submeshes_materials.Add(uninstantiated_materials[uid]);
                        }
                    }

                    for (int i = attached_materials_count; i < mesh.subMeshCount; i++)
                    {
                        submeshes_materials.Add(-1);
                    }

                    // This subMeshIds entry indexes out_meshes and out_submeshes_materials, not a
                    // material or a SubMesh; ImportCoroutine reads only its first element.
                    out_node.subMeshIds = new List<int> { out_meshes.Count };
                    out_meshes.Add(mesh);
                    out_submeshes_materials.Add(submeshes_materials);
                }

                out_nodes.Add(out_node);

                // Recorded after the node is built, so its children, which are popped later, can
                // find their parent id.
                uids_map[top.GetInstanceID()] = out_node.id;
                if (out_node.parentId > -1)
                {
                    // Appending child ids in pop order keeps childrenIds in sibling order.
                    out_nodes[out_node.parentId].childrenIds.Add(out_node.id);
                }
            }
        }

        /// <summary>
        /// Builds a new combined mesh from flattened lists. Node 0 is a top node named after the
        /// input root and node 1 is the empty branch holding a full copy of the input tree. Then
        /// comes one node per material, holding only the input nodes that use that material or have
        /// a descendant that does. Ranges are assigned material by material, and in pre-order
        /// within a material, so each material's geometry is one contiguous run that becomes one
        /// submesh of the merged mesh. The vertex copying runs in ImportMeshDataJob while the
        /// coroutine yields once.
        /// </summary>
        public static IEnumerator<Progress<OptimizedCombinedMesh>> ImportCoroutine(
            List<Node> input_nodes,
            int input_root_id,
            List<Mesh> input_meshes,
            List<List<int>> input_submeshes_materials,
            List<Material> input_materials,
            GameObject new_go = null)
        {
            var progress = new Progress<OptimizedCombinedMesh>();

            if (new_go == null)
            {
                new_go = new GameObject();
            }
            // The GameObject takes the input root's name; materials and the root transform are
            // applied only at the end, once the mesh exists.
            new_go.name = input_nodes[input_root_id].name;
            OptimizedCombinedMesh new_comb = CreateCombined(new_go);


            var new_nodes = new List<Node>();
            var new_submeshes = new List<SubMesh>();
            Mesh new_mesh = new Mesh();
            new_mesh.name = new_comb.name;


            Node input_root_node = input_nodes[input_root_id];

            // Top node, id 0, with no parent.
            var new_top_node = NodeEmpty(input_root_node.name, 0, -1);
            new_nodes.Add(new_top_node);

            yield return progress.Update(0 / (float)input_materials.Count, "Import - Creating hierarchy ...");

            // The empty branch is node 1, the first child of the top node; every lookup of the
            // empty branch relies on it coming before the material nodes.
            var empty_branch_node = NodeEmpty("", new_nodes.Count, 0);
            new_nodes.Add(empty_branch_node);
            new_top_node.childrenIds.Add(empty_branch_node.id);

            // Maps input node ids to new ids in the empty branch. Key -1 stands for the input
            // root's parent, so the input root lands directly under the empty branch node.
            Dictionary<int, int> empty_node_ids_map = new Dictionary<int, int>(input_nodes.Count);
            empty_node_ids_map[-1] = empty_branch_node.id;
            PreOrderTraversal(input_nodes, input_root_id, (input_node) =>
            {
                List<int> subMeshIds = null;
                // subMeshIds becomes the material indices of the node's kept submeshes in submesh
                // order, with -1 entries dropped. A material used by two submeshes appears twice,
                // and later code counts occurrences to pair each entry with its SubMesh. Example:
                // [0, -1, 2, 0] gives [0, 2, 0].
                if (input_node.subMeshIds.Count > 0)
                {
                    var submeshes = input_submeshes_materials[input_node.subMeshIds[0]];
                    subMeshIds = new List<int>(submeshes.Count);
                    for (int i = 0; i < submeshes.Count; i++)
                    {
                        var materialId = submeshes[i];
                        if (materialId > -1)
                        {
                            subMeshIds.Add(materialId);
                        }
                    }
                }

                // The copy keeps the input node's uid and local transform; no geometry is attached
                // in this branch, only material indices.
                var out_node = new Node
                {
                    uid = input_node.uid,
                    id = new_nodes.Count,
                    parentId = empty_node_ids_map[input_node.parentId],
                    childrenIds = new List<int>(),
                    name = input_node.name,
                    transform = input_node.transform,
                    subMeshIds = subMeshIds ?? EMPTY_LIST,
                };
                new_nodes.Add(out_node);
                empty_node_ids_map[input_node.id] = out_node.id;
                if (out_node.parentId != -1)
                {
                    new_nodes[out_node.parentId].childrenIds.Add(out_node.id);
                }
            });

            // Vertices are stored relative to the input root: the inverse of the root's matrix is
            // applied after each node's accumulated transform, and the root's own translation,
            // rotation and scale go onto the GameObject at the end instead.
            float4x4 root_node_inv_matrix = input_root_node.transform.matrix.inverse;
            // Indexed by input node id; computed from the input root, so every input node gets an
            // entry.
            float4x4[] input_node_global_transforms = ComputeGlobalTransform(input_nodes, input_root_id);

            var material_submeshes = new List<SubMeshDescriptor>();

            // Collects one copy request per (node, submesh) pair and later groups the requests by
            // source mesh into job batches.
            var job_scheduler = new ImportMeshDataJobScheduler(input_meshes.Count);
            // Running totals shared by all materials, so material k's ranges start where material
            // k-1's ended.
            int index_count = 0;
            int vertex_count = 0;

            for (int material_id = 0; material_id < input_materials.Count; material_id++)
            {
                yield return progress.Update(
                    (1 + material_id) / (float)input_materials.Count,
                    $"Import - Creating hierarchy {1 + material_id} / {input_materials.Count} ...");

                // Material node k becomes child 1 + k of the top node; GetMaterialBranchNode,
                // Composer and Iterator all depend on this order, with the empty branch at child
                // 0.
                var material_node = NodeEmpty(input_materials[material_id].name, new_nodes.Count, 0);
                new_nodes.Add(material_node);
                new_top_node.childrenIds.Add(material_node.id);
                // A fresh id map for each material; key -1 again places the input root under this
                // material's node.
                Dictionary<int, int> node_ids_map = new Dictionary<int, int>(input_nodes.Count);
                node_ids_map[-1] = material_node.id;

                // Opened at the running totals and closed after the branch is built, when its
                // counts are known.
                var material_submesh_descriptor = new SubMeshDescriptor
                {
                    indexStart = index_count,
                    indexCount = 0,
                    firstVertex = vertex_count,
                    vertexCount = 0,
                };

                // unused[id] is true when neither the node nor any of its descendants has a
                // submesh with this material. Post-order settles every child before its parent
                // reads it.
                bool[] unused = new bool[input_nodes.Count];
                PostOrderTraversal(input_nodes, input_root_id, (input_node) =>
                {
                    var children_unused = true;
                    foreach (var childId in input_node.childrenIds)
                    {
                        children_unused &= unused[childId];
                    }

                    var submeshesMaterials = EMPTY_LIST;
                    if (input_node.subMeshIds.Count > 0)
                    {
                        submeshesMaterials = input_submeshes_materials[input_node.subMeshIds[0]];
                    }
                    // The per-submesh material list may hold -1 entries, which never equal a
                    // material index.
                    var node_strong_unused = !submeshesMaterials.Contains(material_id);

                    unused[input_node.id] = node_strong_unused & children_unused;
                });

                // A node that is kept always has a kept parent, since the parent's children_unused
                // is then false, so node_ids_map already holds the parent when a kept node is
                // reached here.
                PreOrderTraversal(input_nodes, input_root_id, input_node =>
                {
                    if (unused[input_node.id])
                    {
                        return;
                    }

                    var out_node = new Node
                    {
                        uid = input_node.uid,
                        id = new_nodes.Count,
                        parentId = node_ids_map[input_node.parentId],
                        childrenIds = new List<int>(),
                        name = input_node.name,
                        transform = input_node.transform,
                        subMeshIds = EMPTY_LIST,
                    };
                    
                    int meshId = -1;
                    Mesh mesh = null;
                    List<int> submeshesMaterials = EMPTY_LIST;

                    // subMeshIds[0] is the index into input_meshes and input_submeshes_materials
                    // set by CopyGameObjectHierarchy.
                    if (input_node.subMeshIds.Count > 0)
                    {
                        meshId = input_node.subMeshIds[0];
                        mesh = input_meshes[meshId];
                        submeshesMaterials = input_submeshes_materials[meshId];
                    }

                    // A node kept only because a descendant uses this material gets a freshly
                    // allocated, empty subMeshIds and no geometry.
                    if (mesh != null && submeshesMaterials.Count > 0)
                    {
                        out_node.subMeshIds = new List<int>();
                        for (int i = 0; i < submeshesMaterials.Count; i++)
                        {
                            // Each source submesh with this material becomes a SubMesh at the
                            // current running offsets. Example: with index_count 300 and
                            // vertex_count 120, a source submesh of 36 indices and 24 vertices
                            // gets indexStart 300 and vertexStart 120, and the totals advance to
                            // 336 and 144.
                            if (submeshesMaterials[i] == material_id)
                            {
                                SubMeshDescriptor subMesh = mesh.GetSubMesh(i);
                                var new_subMesh = new SubMesh
                                {
                                    id = new_submeshes.Count,
                                    indexStart = index_count,
                                    indexCount = subMesh.indexCount,
                                    vertexStart = vertex_count,
                                    vertexCount = subMesh.vertexCount,
                                };
                                new_submeshes.Add(new_subMesh);
                                out_node.subMeshIds.Add(new_subMesh.id);

                                // The job applies this matrix to positions and its inverse
                                // transpose to normals.
                                job_scheduler.Schedule(
                                    meshId,
                                    subMesh,
                                    new_subMesh,
                                    math.mul(root_node_inv_matrix, input_node_global_transforms[input_node.id]));
                                index_count += new_subMesh.indexCount;
                                vertex_count += new_subMesh.vertexCount;
                            }
                        }
                    }

                    // Nodes are appended in pre-order, so within a material branch node ids and
                    // vertex ranges increase in the same order and each subtree covers one
                    // contiguous range.
                    new_nodes.Add(out_node);
                    node_ids_map[input_node.id] = out_node.id;
                    if (out_node.parentId != -1)
                    {
                        new_nodes[out_node.parentId].childrenIds.Add(out_node.id);
                    }
                });

                // The material's submesh spans everything appended since the material started.
                material_submesh_descriptor.indexCount = index_count - material_submesh_descriptor.indexStart;
                material_submesh_descriptor.vertexCount = vertex_count - material_submesh_descriptor.firstVertex;
                material_submeshes.Add(material_submesh_descriptor);
            }

            // UVs are written for every vertex if any source mesh has a first UV channel; sources
            // without one get zero UVs in ImportMeshDataJob.
            bool has_uvs = input_meshes.Any(mesh => mesh.HasVertexAttribute(VertexAttribute.TexCoord0));

            var new_data_array = CreateMeshData(index_count, vertex_count, has_uvs);
            var new_data = new_data_array[0];

            // Read-only snapshots are taken in input_meshes order, so a meshId passed when
            // scheduling is also the index into this array.
            var input_data_array = UnityEngine.Mesh.AcquireReadOnlyMeshData(input_meshes);

            // The scheduler's recorded requests are copied into the job's native arrays in batch
            // order.
            var job = job_scheduler.CreateJob(input_data_array, new_data);

            // One parallel index per batch, each batch covering up to 16 copies from a single
            // source mesh, with one batch per work item.
            JobHandle job_handle = job.Schedule(job.schedules.Length, 1);

            // Control returns to the caller for one step while the job runs; Complete below blocks
            // until it has finished.
            yield return progress.Update(1, "Import - Combining meshes ...");

            job_handle.Complete();

            // One submesh per material, in material order.
            new_data.subMeshCount = material_submeshes.Count;

            for (int i = 0; i < material_submeshes.Count; i++)
            {
                // Index validation and bounds computation are skipped for each submesh; bounds are
                // recomputed once for the whole mesh after applying.
                new_data.SetSubMesh(i, material_submeshes[i], MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontRecalculateBounds);
            }

            // The read-only snapshots must outlive the job, so they are released only after
            // Complete.
            input_data_array.Dispose();
            Mesh.ApplyAndDisposeWritableMeshData(new_data_array, new_mesh, MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontRecalculateBounds);

            // Releases the job's native arrays and batch list; the mesh data arrays are released
            // separately above.
            job.Dispose();

            new_mesh.RecalculateBounds();


            new_comb.Fill(new_nodes, new_submeshes, new_mesh);
            new_comb.GetComponent<MeshFilter>().sharedMesh = new_comb.mesh;
            // Material i lines up with submesh i because both come from the same material loop.
            new_comb.GetComponent<MeshRenderer>().sharedMaterials = input_materials.ToArray();
            // The root's local TRS goes onto the GameObject because the vertices were stored
            // relative to the root.
            new_comb.gameObject.transform.localPosition = input_root_node.transform.translation;
            new_comb.gameObject.transform.localRotation = input_root_node.transform.rotation;
            new_comb.gameObject.transform.localScale = input_root_node.transform.scale;


            yield return progress.Complete(new_comb);
        }
        #region Composer
        /// <summary>
        /// Rebuilds a combined mesh from chosen nodes of an existing one. Calls must come in this
        /// order: StartBranch(-1), AddEmptyNode for the empty-branch nodes, then for each material
        /// StartBranch(id) followed by AddNode for that branch's nodes, and finally Build once.
        /// Within a branch, parents must be added before children. Geometry is copied from the
        /// current merged mesh by a MeshDataJob whose entries accumulate as nodes are added.
        /// </summary>
        private class Composer
        {
            OptimizedCombinedMesh _current_comb;
            Material[] _current_materials;

            /// <summary>
            /// Old material index to new index, -1 for materials never started; Build uses it to
            /// renumber the empty-branch subMeshIds.
            /// </summary>
            int[] _material_ids_map;
            int _current_branch;

            List<Node> _new_nodes = new List<Node>();
            List<SubMesh> _new_submeshes = new List<SubMesh>();
            List<Material> _new_materials = new List<Material>();
            List<SubMeshDescriptor> _new_material_submeshes = new List<SubMeshDescriptor>();

            /// <summary>
            /// Old node id to new node id; a node whose parent is missing here falls back to the
            /// most recently added node.
            /// </summary>
            Dictionary<int, int> _node_ids_map = new Dictionary<int, int>();

            bool _is_empty_branch = true;

            /// <summary>
            /// Running totals that place each copied SubMesh in the new mesh.
            /// </summary>
            int _index_count;
            int _vertex_count;

            MeshDataJob _job;
            int _job_count;

            /// <summary>
            /// Starts the new tree with a top node named after the current top node. The job's
            /// input lists are allocated here with the TempJob allocator and released by Build, so
            /// Build has to run eventually.
            /// </summary>
            public Composer(OptimizedCombinedMesh current_comb, Material[] current_materials)
            {
                _current_comb = current_comb;
                _current_materials = current_materials;

                int material_count = _current_materials.Length;

                _material_ids_map = new int[material_count];
                for (int i = 0; i < material_count; i++)
                {
                    _material_ids_map[i] = -1;
                }

                _job = new MeshDataJob();
                _job.CreateInputArrays();

                Node current_node = _current_comb._nodes[0];
                _new_nodes.Add(NodeEmpty(current_node.name, 0, -1));
            }
            /// <summary>
            /// Adds a branch node under the top node. With -1 it adds the empty branch; otherwise
            /// it adds a node named after the material, appends the material and opens its submesh
            /// descriptor at the running totals. New material indices follow start order, so
            /// skipped materials leave no gap. Example: starting only materials 0 and 3 gives new
            /// indices 0 and 1, with map entry 3 -&gt; 1.
            /// </summary>
            public void StartBranch(int current_material_id)
            {
                if (current_material_id == -1)
                {
                    var new_node = NodeEmpty("", _new_nodes.Count, 0);
                    _new_nodes.Add(new_node);
                    _new_nodes[0].childrenIds.Add(new_node.id);
                    // Mapping the current branch node matters only when a traversal starts at that
                    // branch node's direct child; deeper starting points use the fallback parent
                    // in AddEmptyNode and AddNode.
                    var original_node_id = _current_comb._nodes[0].childrenIds[0];
                    _node_ids_map[original_node_id] = new_node.id;
                    _is_empty_branch = true;
                    return;
                }

                var new_material_node = NodeEmpty(_current_materials[current_material_id].name, _new_nodes.Count, 0);
                _new_nodes.Add(new_material_node);
                _new_nodes[0].childrenIds.Add(new_material_node.id);
                // The current node of material k is child 1 + k of the current top node.
                var original_node_material_id = _current_comb._nodes[0].childrenIds[1 + current_material_id];
                _node_ids_map[original_node_material_id] = new_material_node.id;
                _material_ids_map[current_material_id] = _new_materials.Count;
                _new_materials.Add(_current_materials[current_material_id]);
                // The descriptor starts empty at the running totals and AddNode grows it.
                _new_material_submeshes.Add(new SubMeshDescriptor
                {
                    indexStart = _index_count,
                    indexCount = 0,
                    firstVertex = _vertex_count,
                    vertexCount = 0,
                });
                _is_empty_branch = false;
            }

            /// <summary>
            /// Copies a node into the empty branch without geometry. If its parent was not added,
            /// the parent becomes the last node in the list, which is the branch node when this is
            /// the first call after StartBranch(-1). subMeshIds is the same list instance as the
            /// current node's and still holds old material indices until Build renumbers them.
            /// </summary>
            public Node AddEmptyNode(Node current_node)
            {
                var new_node = new Node
                {
                    id = _new_nodes.Count,
                    parentId = _node_ids_map.GetValueOrDefault(current_node.parentId, _new_nodes.Count - 1),
                    childrenIds = new List<int>(),

                    uid = current_node.uid,
                    name = current_node.name,
                    transform = current_node.transform,
                    subMeshIds = current_node.subMeshIds,
                };
                if (new_node.parentId != -1)
                {
                    _new_nodes[new_node.parentId].childrenIds.Add(new_node.id);
                }
                _new_nodes.Add(new_node);
                _node_ids_map[current_node.id] = new_node.id;

                return new_node;
            }

            /// <summary>
            /// Copies a node into the currently open material branch. For each of its SubMeshes it
            /// reserves a new range and queues a copy from the current mesh, with job_transform
            /// applied. It extends the last opened material descriptor, so it must follow
            /// StartBranch with a material index; a node without SubMeshes keeps the shared empty
            /// list.
            /// </summary>
            public Node AddNode(Node current_node, Matrix4x4 job_transform)
            {
                var new_node = new Node
                {
                    id = _new_nodes.Count,
                    parentId = _node_ids_map.GetValueOrDefault(current_node.parentId, _new_nodes.Count - 1),
                    childrenIds = new List<int>(),

                    uid = current_node.uid,
                    name = current_node.name,
                    transform = current_node.transform,
                    subMeshIds = EMPTY_LIST,
                };

                // Only material-branch nodes carry SubMesh indices; each one is copied to a new
                // range at the end of the new mesh.
                if (current_node.subMeshIds.Count > 0)
                {
                    new_node.subMeshIds = new List<int>();
                    foreach (var current_submesh_id in current_node.subMeshIds)
                    {
                        var current_submesh = _current_comb._subMeshes[current_submesh_id];
                        var new_submesh = new SubMesh
                        {
                            id = _new_submeshes.Count,
                            indexStart = _index_count,
                            indexCount = current_submesh.indexCount,
                            vertexStart = _vertex_count,
                            vertexCount = current_submesh.vertexCount,
                        };

                        _new_submeshes.Add(new_submesh);
                        new_node.subMeshIds.Add(new_submesh.id);

                        // Mesh index 0 on both sides: the source is the single current merged mesh
                        // and the target the single new one.
                        _job.Add(
                            0,
                            current_submesh,
                            0,
                            new_submesh,
                            (float4x4)job_transform);
                        _job_count++;

                        _index_count += new_submesh.indexCount;
                        _vertex_count += new_submesh.vertexCount;

                        // SubMeshDescriptor is a struct, so the list element is copied, changed
                        // and written back.
                        var desc = _new_material_submeshes[_new_material_submeshes.Count - 1];
                        desc.indexCount += new_submesh.indexCount;
                        desc.vertexCount += new_submesh.vertexCount;
                        _new_material_submeshes[_new_material_submeshes.Count - 1] = desc;
                    }
                }

                _new_nodes.Add(new_node);
                _node_ids_map[current_node.id] = new_node.id;
                if (new_node.parentId != -1)
                {
                    _new_nodes[new_node.parentId].childrenIds.Add(new_node.id);
                }
                return new_node;
            }

            /// <summary>
            /// Allocates the new mesh at the final totals, runs the queued copies, sets one submesh
            /// per started material and installs the result on new_comb. new_comb may be the
            /// current component itself, because the current mesh is read and every copy finishes
            /// before Fill replaces the nodes and mesh.
            /// </summary>
            public void Build(OptimizedCombinedMesh new_comb)
            {
                Mesh new_mesh = new Mesh();
                new_mesh.name = _new_nodes[0].name;
                // The current merged mesh is read whole; each queued entry selects its range from
                // it.
                var input_data_array = UnityEngine.Mesh.AcquireReadOnlyMeshData(_current_comb.mesh);
                var input_data = input_data_array[0];
                _job.inputDataArray = input_data_array;

                // The new mesh gets UVs only when the current mesh has them, and MeshDataJob then
                // copies them.
                bool has_uvs = input_data.HasVertexAttribute(VertexAttribute.TexCoord0);
                var new_data_array = CreateMeshData(_index_count, _vertex_count, has_uvs);
                var new_data = new_data_array[0];
                _job.outputDataArray = new_data_array;

                // Runs after the last AddNode and before Schedule; it also allocates the bounds
                // array that Dispose releases.
                _job.PrepareJob(_job_count);

                // One parallel index per queued SubMesh copy, four indices per work batch.
                JobHandle job_handle = _job.Schedule(_job_count, 4);

                job_handle.Complete();

                // One submesh per started material, in start order, matching _new_materials.
                new_data.subMeshCount = _new_material_submeshes.Count;

                for (int i = 0; i < _new_material_submeshes.Count; i++)
                {
                    new_data.SetSubMesh(i, _new_material_submeshes[i], MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontRecalculateBounds);
                }

                Mesh.ApplyAndDisposeWritableMeshData(new_data_array, new_mesh, MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontRecalculateBounds);
                input_data_array.Dispose();
                _job.Dispose();


                new_mesh.RecalculateBounds();

                var empty_root_node = _new_nodes[0];
                // Start of the copied empty branch: top node, then the empty branch node, then its
                // first child.
                var empty_child_id = _new_nodes[empty_root_node.childrenIds[0]].childrenIds[0];

                // Renumbers material indices from the old material list to the new one, e.g. [3,
                // 0] becomes [1, 0] when materials 0 and 3 were started in that order. ConvertAll
                // makes new lists, so lists shared with the current tree stay as they were.
                PreOrderTraversal(_new_nodes, empty_child_id, (new_node) =>
                {
                    if (new_node.subMeshIds.Count > 0)
                    {
                        new_node.subMeshIds = new_node.subMeshIds.ConvertAll(current_material_id => _material_ids_map[current_material_id]);
                    }
                });

                // Fill replaces the nodes and mesh and clears extras; the renderer and filter are
                // then pointed at the new materials and mesh.
                new_comb.Fill(_new_nodes, _new_submeshes, new_mesh);
                new_comb.GetComponent<MeshRenderer>().sharedMaterials = _new_materials.ToArray();
                new_comb.GetComponent<MeshFilter>().sharedMesh = new_mesh;
            }
        }

        #endregion

        /// <summary>
        /// Walks the empty branch and every material branch in pre-order together, returning one
        /// unique node per Next call. Each material branch is a pruned pre-order copy of the empty
        /// branch, so its nodes appear as a subsequence. The top of a material stack matches the
        /// current empty-branch node exactly when their uids agree. This needs unique uids, as
        /// CombineAll makes them, and a child under every material branch node.
        /// </summary>
        internal class Iterator
        {
            OptimizedCombinedMesh _comb;
            Stack<int>[] _dfs;
            /// <summary>
            /// Reused result array: slot 0 is the empty-branch node and slot 1 + i the matching
            /// node of material i, or null. Every Next call overwrites it, so callers must copy
            /// anything they keep.
            /// </summary>
            Node[] _cache;

            void ResetCache()
            {
                Array.Clear(_cache, 0, _cache.Length);
            }

            public Iterator(OptimizedCombinedMesh comb)
            {
                _comb = comb;

                // The top node's children are the empty branch plus one node per material, hence
                // minus one.
                int material_count = _comb._nodes[0].childrenIds.Count - 1;

                _dfs = new Stack<int>[1 + material_count];

                Node root = _comb._nodes[0];
                Node empty_root = _comb._nodes[root.childrenIds[0]];
                // Each walk starts at the root copy directly under its branch node.
                Node empty_child = _comb._nodes[empty_root.childrenIds[0]];
                _dfs[0] = new Stack<int>();
                _dfs[0].Push(empty_child.id);

                for (int i = 0; i < material_count; i++)
                {
                    Node root_i = _comb._nodes[0];
                    Node root_child_i = _comb._nodes[root_i.childrenIds[1 + i]];
                    Node root_child_child_i = _comb._nodes[root_child_i.childrenIds[0]];
                    _dfs[1 + i] = new Stack<int>();
                    _dfs[1 + i].Push(root_child_child_i.id);
                }

                _cache = new Node[1 + material_count];
            }

            /// <summary>
            /// Returns null once the empty branch is exhausted; material stacks never end the walk.
            /// </summary>
            public Node[] Next()
            {
                if (_dfs[0].Count == 0)
                {
                    return null;
                }

                var material_count = _dfs.Length - 1;
                ResetCache();

                var out_cache = _cache;

                int empty_id = _dfs[0].Pop();
                var empty_node = _comb._nodes[empty_id];
                // Children are pushed in reverse so the empty branch is walked in pre-order, the
                // same order in which each material branch was built.
                for (int i = empty_node.childrenIds.Count - 1; i >= 0; i--)
                {
                    var childId = empty_node.childrenIds[i];
                    _dfs[0].Push(childId);
                }
                out_cache[0] = empty_node;

                for (int i = 0; i < material_count; i++)
                {
                    Stack<int> dfs_i = _dfs[1 + i];

                    if (dfs_i.Count == 0)
                    {
                        continue;
                    }

                    int comb_id = dfs_i.Peek();
                    var comb_node = _comb._nodes[comb_id];

                    // This branch has no node for the current uid, so its stack is left as it is
                    // for a later call.
                    if (comb_node.uid != empty_node.uid)
                    {
                        out_cache[1 + i] = null;
                        continue;
                    }

                    // Matched: this material branch advances in step and its node goes into slot 1
                    // + i.
                    dfs_i.Pop();

                    for (int j = comb_node.childrenIds.Count - 1; j >= 0; j--)
                    {
                        var childId = comb_node.childrenIds[j];
                        dfs_i.Push(childId);
                    }
                    out_cache[1 + i] = comb_node;
                }

                return out_cache;
            }
        }

        #region piped combination
        /// <summary>
        /// Every mesh written here has positions in stream 0 and normals in stream 1 as three
        /// floats, optional two-float UVs in stream 2, and 32-bit indices. MeshDataJob reads its
        /// source with this same layout, and its sources are merged meshes built here.
        /// </summary>
        private static void InitializeMeshData(Mesh.MeshData data, int index_count, int vertex_count, bool has_uvs)
        {
            var vertex_attributes = new List<VertexAttributeDescriptor>(3)
            {
                new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, 0),
                new VertexAttributeDescriptor(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3, 1),
            };
            if (has_uvs)
            {
                vertex_attributes.Add(new VertexAttributeDescriptor(VertexAttribute.TexCoord0, VertexAttributeFormat.Float32, 2, 2));
            }

            data.SetVertexBufferParams(
                vertex_count,
                vertex_attributes.ToArray());

            // 32-bit indices let the merged mesh go past 65,535 vertices.
            data.SetIndexBufferParams(index_count, UnityEngine.Rendering.IndexFormat.UInt32);
        }

        private static Mesh.MeshDataArray CreateMeshData(int index_count, int vertex_count, bool has_uvs)
        {
            var data_array = UnityEngine.Mesh.AllocateWritableMeshData(1);
            InitializeMeshData(data_array[0], index_count, vertex_count, has_uvs);
            return data_array;
        }

        /// <summary>
        /// One writable mesh per (index count, vertex count) pair, all sharing the same layout and
        /// UV choice.
        /// </summary>
        private static Mesh.MeshDataArray CreateMeshData(List<Tuple<int, int>> attribs, bool has_uvs)
        {
            var data_array = UnityEngine.Mesh.AllocateWritableMeshData(attribs.Count);
            for (int i = 0; i < data_array.Length; i++)
            {
                var data = data_array[i];
                var index_count = attribs[i].Item1;
                var vertex_count = attribs[i].Item2;
                InitializeMeshData(data, index_count, vertex_count, has_uvs);
            }
            return data_array;
        }

        /// <summary>
        /// Copies one source submesh range into a target range per index: positions are transformed
        /// by the entry's matrix, normals by its inverse transpose, UVs copied or zeroed, and
        /// indices rebased. Entries are queued with Add on the main thread. PrepareJob must run
        /// after the last Add and before Schedule, because it takes array views of the lists and
        /// allocates _bounds, which Dispose also releases.
        /// </summary>
        [BurstCompile]
        private struct MeshDataJob : IJobParallelFor, IDisposable
        {
#pragma warning disable 0649
            [Unity.Collections.ReadOnly] public Mesh.MeshDataArray inputDataArray;
            /// <summary>
            /// Different indices write disjoint vertex and index ranges of the same output mesh,
            /// which is why the parallel-for write check is turned off.
            /// </summary>
            [NativeDisableParallelForRestriction] public Mesh.MeshDataArray outputDataArray;

            [Unity.Collections.ReadOnly] public NativeList<int> inputMeshIds;
            [Unity.Collections.ReadOnly] public NativeList<SubMeshDescriptor> inputSubmeshes;
            [Unity.Collections.ReadOnly] public NativeList<int> outputMeshIds;
            [Unity.Collections.ReadOnly] public NativeList<SubMeshDescriptor> outputSubmeshes;
            [Unity.Collections.ReadOnly] public NativeList<float4x4> transforms;

            /// <summary>
            /// Array views of the lists above, taken by PrepareJob; Execute reads only these.
            /// </summary>
            [Unity.Collections.ReadOnly] private NativeArray<int> _inputMeshIds;
            [Unity.Collections.ReadOnly] private NativeArray<SubMeshDescriptor> _inputSubmeshes;
            [Unity.Collections.ReadOnly] private NativeArray<int> _outputMeshIds;
            [Unity.Collections.ReadOnly] private NativeArray<SubMeshDescriptor> _ouputSubmeshes;
            [Unity.Collections.ReadOnly] private NativeArray<float4x4> _transforms;
            /// <summary>
            /// Per-entry box of transformed positions, c0 holding the minimum and c1 the maximum.
            /// </summary>
            [Unity.Collections.WriteOnly] private NativeArray<float3x2> _bounds;
#pragma warning restore 0649

            public void CreateInputArrays()
            {
                inputMeshIds = new NativeList<int>(Allocator.TempJob);
                inputSubmeshes = new NativeList<SubMeshDescriptor>(Allocator.TempJob);
                outputMeshIds = new NativeList<int>(Allocator.TempJob);
                outputSubmeshes = new NativeList<SubMeshDescriptor>(Allocator.TempJob);
                transforms = new NativeList<float4x4>(Allocator.TempJob);
            }

            public void Dispose()
            {
                inputMeshIds.Dispose();
                inputSubmeshes.Dispose();
                outputMeshIds.Dispose();
                outputSubmeshes.Dispose();
                transforms.Dispose();
                _bounds.Dispose();
            }

            public void PrepareJob(int jobCount)
            {
                _inputMeshIds = inputMeshIds.AsArray();
                _inputSubmeshes = inputSubmeshes.AsArray();
                _outputMeshIds = outputMeshIds.AsArray();
                _ouputSubmeshes = outputSubmeshes.AsArray();
                _transforms = transforms.AsArray();
                _bounds = new NativeArray<float3x2>(jobCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            }

            /// <summary>
            /// Queues one copy from a source range to a target range; the five lists grow together,
            /// so entry i lines up across all of them.
            /// </summary>
            public void Add(
                int input_mesh_id,
                SubMeshDescriptor input_submesh,
                int output_mesh_id,
                SubMeshDescriptor output_submesh,
                float4x4 transform)
            {
                inputMeshIds.Add(input_mesh_id);
                inputSubmeshes.Add(input_submesh);
                outputMeshIds.Add(output_mesh_id);
                outputSubmeshes.Add(output_submesh);
                transforms.Add(transform);
            }

            /// <summary>
            /// index picks one queued entry; its mesh ids select the source and target mesh data
            /// within the two arrays.
            /// </summary>
            public void Execute(int index)
            {
                Mesh.MeshData input = inputDataArray[_inputMeshIds[index]];
                SubMeshDescriptor input_submesh = _inputSubmeshes[index];

                Mesh.MeshData output = outputDataArray[_outputMeshIds[index]];
                SubMeshDescriptor output_submesh = _ouputSubmeshes[index];

                float4x4 transform = _transforms[index];
                // Normals use the inverse transpose so non-uniform scale keeps them perpendicular
                // to surfaces; w = 0 below drops translation.
                float4x4 normalMatrix = math.transpose(math.inverse(transform));


                NativeArray<float3> inputVertices = input.GetVertexData<float3>();
                NativeArray<float3> inputNormal = input.GetVertexData<float3>(1);
                // Both streams are read as float3, matching the layout from InitializeMeshData.
                NativeArray<float3> input_submesh_vertices = inputVertices.GetSubArray(input_submesh.firstVertex, input_submesh.vertexCount);
                NativeArray<float3> input_submesh_vertex_normals = inputNormal.GetSubArray(input_submesh.firstVertex, input_submesh.vertexCount);

                NativeArray<float3> output_submesh_vertices = output.GetVertexData<float3>()
                    .GetSubArray(output_submesh.firstVertex, output_submesh.vertexCount);
                NativeArray<float3> output_submesh_vertex_normals = output.GetVertexData<float3>(1)
                    .GetSubArray(output_submesh.firstVertex, output_submesh.vertexCount);
                
                // Bounds start inverted (minimum at +infinity, maximum at -infinity) so the first
                // vertex sets both.
                float3x2 bounds = new float3x2(new float3(float.PositiveInfinity), new float3(float.NegativeInfinity));
                for (int i = 0; i < output_submesh.vertexCount; i++)
                {
                    float3 transformed_vertex = input_submesh_vertices[i];
                    transformed_vertex = math.mul(transform, new float4(transformed_vertex, 1)).xyz;
                    output_submesh_vertices[i] = transformed_vertex;

                    float3 transformed_normal = input_submesh_vertex_normals[i];
                    transformed_normal = math.normalize(math.mul(normalMatrix, new float4(transformed_normal, 0)).xyz);
                    output_submesh_vertex_normals[i] = transformed_normal;

                    bounds.c0 = math.min(bounds.c0, transformed_vertex);
                    bounds.c1 = math.max(bounds.c1, transformed_vertex);
                }

                _bounds[index] = bounds;
                
                // Stream 2 exists in the output only when it was allocated with has_uvs.
                if (output.HasVertexAttribute(VertexAttribute.TexCoord0))
                {
                    NativeArray<float2> output_submesh_uvs = output.GetVertexData<float2>(2)
                        .GetSubArray(output_submesh.firstVertex, output_submesh.vertexCount);

                    if (input.HasVertexAttribute(VertexAttribute.TexCoord0))
                    {
                        NativeArray<float2> input_submesh_uvs = input.GetVertexData<float2>(2)
                            .GetSubArray(input_submesh.firstVertex, input_submesh.vertexCount);
                        // Source and target ranges share the same vertex count, so the copy covers
                        // the whole range.
                        output_submesh_uvs.CopyFrom(input_submesh_uvs.GetSubArray(0, output_submesh.vertexCount));
                    }
                    else
                    {
                        float2 zero_uv = new float2(0, 0);
                        for (int i = 0; i < output_submesh.vertexCount; i++)
                        {
                            // that way it's the exact same uv since they are identical
                            // if you copy uvs when possible, and 0 when there's not
                            output_submesh_uvs[i] = zero_uv; 
                        }
                    }
                }

                // Output indices are 32-bit because InitializeMeshData always sets UInt32.
                NativeArray<uint> output_indices = output.GetIndexData<uint>().GetSubArray(output_submesh.indexStart, output_submesh.indexCount);

                // A negative determinant of the upper 3x3 means the transform mirrors geometry,
                // which reverses triangle winding and so the facing. Swapping the second and third
                // index of each triangle restores it.
                bool reverseOrientation = math.determinant((float3x3)transform) < 0;

                // Refer to the documentation for Mesh.indexFormat to see why we do it like this.
                switch (input.indexFormat)
                {
                    case UnityEngine.Rendering.IndexFormat.UInt16:
                        var input_ushort_data = input.GetIndexData<ushort>();
                        var input_submesh_ushort_indices = input_ushort_data.GetSubArray(input_submesh.indexStart, input_submesh.indexCount);
                        if(reverseOrientation)
                        {
                            for (int i = 0; i < output_submesh.indexCount; i+=3)
                            {
                                // Rebasing makes an index relative to the target mesh instead of
                                // the source. Example: source firstVertex 10, target firstVertex
                                // 100, index 12 becomes 12 - 10 + 100 = 102.
                                output_indices[i+0] = (uint)(input_submesh_ushort_indices[i+0] - input_submesh.firstVertex + output_submesh.firstVertex);
                                output_indices[i+1] = (uint)(input_submesh_ushort_indices[i+2] - input_submesh.firstVertex + output_submesh.firstVertex);
                                output_indices[i+2] = (uint)(input_submesh_ushort_indices[i+1] - input_submesh.firstVertex + output_submesh.firstVertex);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < output_submesh.indexCount; i++)
                            {
                                output_indices[i] = (uint)(input_submesh_ushort_indices[i] - input_submesh.firstVertex + output_submesh.firstVertex);
                            }
                        }
                        break;
                    case UnityEngine.Rendering.IndexFormat.UInt32:
                        var input_uint_data = input.GetIndexData<uint>();
                        var input_submesh_uint_indices = input_uint_data.GetSubArray(input_submesh.indexStart, input_submesh.indexCount);
                        if(reverseOrientation)
                        {
                            for (int i = 0; i < output_submesh.indexCount; i+=3)
                            {
                                output_indices[i+0] = (uint)(input_submesh_uint_indices[i+0] - input_submesh.firstVertex + output_submesh.firstVertex);
                                output_indices[i+1] = (uint)(input_submesh_uint_indices[i+2] - input_submesh.firstVertex + output_submesh.firstVertex);
                                output_indices[i+2] = (uint)(input_submesh_uint_indices[i+1] - input_submesh.firstVertex + output_submesh.firstVertex);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < output_submesh.indexCount; i++)
                            {
                                output_indices[i] = (uint)(input_submesh_uint_indices[i] - input_submesh.firstVertex + output_submesh.firstVertex);
                            }
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Records copy requests in the order they are made, then lays them out for
        /// ImportMeshDataJob grouped by source mesh. That grouping lets each parallel index read
        /// its source mesh's vertex data once for a whole batch.
        /// </summary>
        private class ImportMeshDataJobScheduler
        {
            const int MESH_MAX_BATCH_COUNT = 16;

            /// <summary>
            /// For each source mesh, the positions of its requests within the recorded lists.
            /// </summary>
            private List<int>[] _inputMeshSubmeshes;

            private int _scheduleCount;
            public int ScheduleCount => _scheduleCount;

            private List<int> _inputMeshIds = new List<int>();
            private List<SubMeshDescriptor> _inputSubmeshes = new List<SubMeshDescriptor>();
            private List<SubMeshDescriptor> _outputSubmeshes = new List<SubMeshDescriptor>();
            private List<float4x4> _transforms = new List<float4x4>();

            public ImportMeshDataJobScheduler(int input_mesh_count)
            {
                _inputMeshSubmeshes = new List<int>[input_mesh_count];
                for (int i = 0; i < input_mesh_count; i++)
                {
                    _inputMeshSubmeshes[i] = new List<int>();
                }
            }

            public void Schedule(
                int input_mesh_id,
                SubMeshDescriptor input_submesh,
                SubMeshDescriptor output_submesh,
                float4x4 transform)
            {
                _inputMeshIds.Add(input_mesh_id);
                _inputSubmeshes.Add(input_submesh);
                _outputSubmeshes.Add(output_submesh);
                _transforms.Add(transform);
                _inputMeshSubmeshes[input_mesh_id].Add(_scheduleCount);
                _scheduleCount++;
            }

            /// <summary>
            /// Splits each mesh's n requests into ceil(n / 16) batches of near-equal size: every
            /// batch but the last takes ceil(n / batches), and the last takes the rest. Example: n
            /// = 40 gives 14, 14 and 12; n = 17 gives 9 and 8; a mesh with no requests gives no
            /// batch. Requests are written contiguously per batch, and schedules holds (first slot,
            /// count) for each batch.
            /// </summary>
            public ImportMeshDataJob CreateJob(Mesh.MeshDataArray input_mesh_data, Mesh.MeshData output_mesh_data)
            {
                var job = new ImportMeshDataJob();

                job.inputDataArray = input_mesh_data;
                job.outputData = output_mesh_data;
                job.CreateInputArrays(_scheduleCount);

                int schedule_count = 0;
                int schedule_index = 0;
                for (int i = 0; i < _inputMeshSubmeshes.Length; i++)
                {
                    int out_of_batch_count = _inputMeshSubmeshes[i].Count;
                    int schedules_count = Mathf.CeilToInt(out_of_batch_count / (float)MESH_MAX_BATCH_COUNT);
                    int frist_schedule_count = Mathf.CeilToInt(out_of_batch_count / (float)schedules_count);

                    for (int lane_i = 0; lane_i < schedules_count; lane_i++)
                    {
                        int count = lane_i < schedules_count - 1
                            ? frist_schedule_count
                            : out_of_batch_count - frist_schedule_count * lane_i;

                        for (int instance_i = 0; instance_i < count; instance_i++)
                        {
                            int schedule_instance_i = schedule_index + instance_i;
                            // Index back into the recorded lists; it differs from the job slot
                            // because slots are reordered by mesh.
                            int input_index = _inputMeshSubmeshes[i][frist_schedule_count * lane_i + instance_i];

                            job.Add(
                                schedule_instance_i,
                                _inputMeshIds[input_index],
                                _inputSubmeshes[input_index],
                                _outputSubmeshes[input_index],
                                _transforms[input_index]);
                        }

                        job.schedules.Add(new int2(schedule_index, count));
                        schedule_count++;
                        schedule_index += count;
                    }
                }
                // Runs after the last schedules.Add, since the array view is taken of the list as
                // it stands.
                job.PrepareJob();
                return job;
            }
        }

        /// <summary>
        /// One parallel index per batch. Source vertices are read with GetVertices, GetNormals and
        /// GetUVs, which return converted copies whatever the source layout, so this job can take
        /// meshes imported from the scene. The vertex math and the index rebasing match
        /// MeshDataJob.
        /// </summary>
        [BurstCompile]
        private struct ImportMeshDataJob : IJobParallelFor, IDisposable
        {
#pragma warning disable 0649
            [Unity.Collections.ReadOnly] public Mesh.MeshDataArray inputDataArray;
            [Unity.Collections.NativeDisableParallelForRestriction] public Mesh.MeshData outputData;
            [Unity.Collections.ReadOnly] private NativeArray<int> inputMeshIds;
            [Unity.Collections.ReadOnly] private NativeArray<SubMeshDescriptor> inputSubmeshes;
            [Unity.Collections.ReadOnly] private NativeArray<SubMeshDescriptor> outputSubmeshes;
            [Unity.Collections.ReadOnly] private NativeArray<float4x4> transforms;
            /// <summary>
            /// A batch writes slots offset to offset + count - 1, not just its own index, so the
            /// parallel-for restriction is disabled.
            /// </summary>
            [NativeDisableParallelForRestriction] private NativeArray<float3x2> _bounds;

            /// <summary>
            /// Filled by the scheduler as (first slot, count) per batch; _schedules is its array
            /// view from PrepareJob.
            /// </summary>
            [Unity.Collections.ReadOnly] public NativeList<int2> schedules;
            [Unity.Collections.ReadOnly] public NativeArray<int2> _schedules;
#pragma warning restore 0649

            /// <summary>
            /// Arrays are sized to the total number of requests and filled by slot through Add
            /// before PrepareJob.
            /// </summary>
            public void CreateInputArrays(int schedule_count)
            {
                inputMeshIds = new NativeArray<int>(schedule_count, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                inputSubmeshes = new NativeArray<SubMeshDescriptor>(schedule_count, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                outputSubmeshes = new NativeArray<SubMeshDescriptor>(schedule_count, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                transforms = new NativeArray<float4x4>(schedule_count, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                _bounds = new NativeArray<float3x2>(schedule_count, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                schedules = new NativeList<int2>(Allocator.TempJob);
            }

            public void Dispose()
            {
                inputMeshIds.Dispose();
                inputSubmeshes.Dispose();
                outputSubmeshes.Dispose();
                transforms.Dispose();
                _bounds.Dispose();
                schedules.Dispose();
            }

            public void Add(
                int schedule,
                int input_mesh_index,
                SubMeshDescriptor input_submesh,
                SubMeshDescriptor output_submesh,
                float4x4 transform)
            {
                // Written by slot rather than appended, because the scheduler writes entries in
                // batch order.
                inputMeshIds[schedule] = input_mesh_index;
                inputSubmeshes[schedule] = input_submesh;
                outputSubmeshes[schedule] = output_submesh;
                transforms[schedule] = transform;
            }

            public void PrepareJob()
            {
                _schedules = schedules.AsArray();
            }

            public void Execute(int index)
            {
                int offset = _schedules[index].x;
                int count = _schedules[index].y;

                // Every entry in a batch shares one source mesh, so the first entry's mesh id
                // serves the whole batch.
                Mesh.MeshData input = inputDataArray[inputMeshIds[offset]];

                // Whole-mesh temporary copies made once per batch; each entry takes its range as a
                // sub-array.
                var inputVertices = new NativeArray<float3>(input.vertexCount, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                var inputNormals = new NativeArray<float3>(input.vertexCount, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                input.GetVertices(inputVertices.Reinterpret<Vector3>());
                input.GetNormals(inputNormals.Reinterpret<Vector3>());

                bool has_input_uv = input.HasVertexAttribute(VertexAttribute.TexCoord0);
                bool has_output_uv = outputData.HasVertexAttribute(UnityEngine.Rendering.VertexAttribute.TexCoord0);
                // Cleared memory means a source without a UV channel contributes (0, 0) for every
                // vertex when the output has UVs.
                var inputUvs = new NativeArray<float2>(input.vertexCount, Allocator.Temp, NativeArrayOptions.ClearMemory);
                if(has_output_uv && has_input_uv)
                {
                    input.GetUVs(0, inputUvs.Reinterpret<Vector2>());
                }


                for (int i = offset; i < offset + count; i++)
                {
                    SubMeshDescriptor input_submesh = inputSubmeshes[i];
                    SubMeshDescriptor output_submesh = outputSubmeshes[i];

                    float4x4 transform = transforms[i];
                    float4x4 normalMatrix = math.transpose(math.inverse(transform));


                    NativeArray<float3> input_submesh_vertices = inputVertices.GetSubArray(input_submesh.firstVertex, input_submesh.vertexCount);
                    NativeArray<float3> input_submesh_vertex_normals = inputNormals.GetSubArray(input_submesh.firstVertex, input_submesh.vertexCount);

                    NativeArray<float3> output_submesh_vertices = outputData.GetVertexData<float3>().GetSubArray(output_submesh.firstVertex, output_submesh.vertexCount);
                    NativeArray<float3> output_submesh_vertex_normals = outputData.GetVertexData<float3>(1).GetSubArray(output_submesh.firstVertex, output_submesh.vertexCount);

                    float3x2 bounds = new float3x2(new float3(float.PositiveInfinity), new float3(float.NegativeInfinity));
                    for (int j = 0; j < output_submesh.vertexCount; j++)
                    {
                        float3 transformed_vertex = input_submesh_vertices[j];
                        transformed_vertex = math.mul(transform, new float4(transformed_vertex, 1)).xyz;
                        output_submesh_vertices[j] = transformed_vertex;

                        float3 transformed_normal = input_submesh_vertex_normals[j];
                        transformed_normal = math.normalize(math.mul(normalMatrix, new float4(transformed_normal, 0)).xyz);
                        output_submesh_vertex_normals[j] = transformed_normal;

                        bounds.c0 = math.min(bounds.c0, transformed_vertex);
                        bounds.c1 = math.max(bounds.c1, transformed_vertex);
                    }
                    
                    _bounds[i] = bounds;
                    
                    // Copied whenever the output has UVs; the cleared buffer supplies zeros when
                    // the source has none.
                    if (has_output_uv)
                    {
                        NativeArray<float2> output_submesh_uvs = outputData.GetVertexData<float2>(2)
                            .GetSubArray(output_submesh.firstVertex, output_submesh.vertexCount);
                        NativeArray<float2> input_submesh_uvs = inputUvs.GetSubArray(input_submesh.firstVertex, input_submesh.vertexCount);
                        output_submesh_uvs.CopyFrom(input_submesh_uvs.GetSubArray(0, output_submesh.vertexCount));
                    }

                    NativeArray<uint> output_indices = outputData.GetIndexData<uint>().GetSubArray(output_submesh.indexStart, output_submesh.indexCount);

                    // Mirroring check as in MeshDataJob: a negative determinant swaps two indices
                    // per triangle below.
                    bool reverseOrientation = math.determinant((float3x3)transform) < 0;

                    // Refer to the documentation for Mesh.indexFormat to see why we do it like this.
                    switch (input.indexFormat)
                    {
                        case UnityEngine.Rendering.IndexFormat.UInt16:
                            var input_ushort_data = input.GetIndexData<ushort>();
                            var input_submesh_ushort_indices = input_ushort_data.GetSubArray(input_submesh.indexStart, input_submesh.indexCount);
                            if(reverseOrientation)
                            {
                                for (int j = 0; j < output_submesh.indexCount; j+=3)
                                {
                                    output_indices[j+0] = (uint)(input_submesh_ushort_indices[j+0] - input_submesh.firstVertex + output_submesh.firstVertex);
                                    output_indices[j+1] = (uint)(input_submesh_ushort_indices[j+2] - input_submesh.firstVertex + output_submesh.firstVertex);
                                    output_indices[j+2] = (uint)(input_submesh_ushort_indices[j+1] - input_submesh.firstVertex + output_submesh.firstVertex);
                                }
                            }
                            else
                            {
                                for (int j = 0; j < output_submesh.indexCount; j++)
                                {
                                    output_indices[j] = (uint)(input_submesh_ushort_indices[j] - input_submesh.firstVertex + output_submesh.firstVertex);
                                }
                            }
                            break;
                        case UnityEngine.Rendering.IndexFormat.UInt32:
                            var input_uint_data = input.GetIndexData<uint>();
                            var input_submesh_uint_indices = input_uint_data.GetSubArray(input_submesh.indexStart, input_submesh.indexCount);
                            if(reverseOrientation)
                            {
                                for (int j = 0; j < output_submesh.indexCount; j+=3)
                                {
                                    output_indices[j+0] = (uint)(input_submesh_uint_indices[j+0] - input_submesh.firstVertex + output_submesh.firstVertex);
                                    output_indices[j+1] = (uint)(input_submesh_uint_indices[j+2] - input_submesh.firstVertex + output_submesh.firstVertex);
                                    output_indices[j+2] = (uint)(input_submesh_uint_indices[j+1] - input_submesh.firstVertex + output_submesh.firstVertex);
                                }
                            }
                            else
                            {
                                for (int j = 0; j < output_submesh.indexCount; j++)
                                {
                                    output_indices[j] = (uint)(input_submesh_uint_indices[j] - input_submesh.firstVertex + output_submesh.firstVertex);
                                }
                            }
                            break;
                    }
                }
                inputVertices.Dispose();
                inputNormals.Dispose();
                if(has_output_uv && has_input_uv)
                {
                    inputUvs.Dispose();
                }
            }
        }
        #endregion

        #region Uncombination

        /// <summary>
        /// Runs CloneBranchCoroutine synchronously; the returned component sits on a new GameObject
        /// without a parent, and this component keeps its geometry.
        /// </summary>
        public OptimizedCombinedMesh CloneBranch(int uid)
        {
            return ExecuteCoroutine(() => CloneBranchCoroutine(uid));
        }

        /// <summary>
        /// Completes with null when the shared clone/split routine stops early without yielding,
        /// such as when uid is not found.
        /// </summary>
        public IEnumerator<Progress<OptimizedCombinedMesh>> CloneBranchCoroutine(int uid)
        {
            var progress = new Progress<OptimizedCombinedMesh>();

            var coroutine = CloneRemoveBranchCoroutine(uid);
            while (coroutine.MoveNext())
            {
                yield return progress.Update(coroutine.Current, "Cloning branch ...");
            }

            if (coroutine.Current == null || coroutine.Current.Result == null)
            {
                yield return progress.Complete(null);
                yield break;
            }

            yield return progress.Complete(coroutine.Current.Result);
        }

        /// <summary>
        /// Like CloneBranch, but the branch is also removed from this component's tree and mesh.
        /// </summary>
        public OptimizedCombinedMesh SplitBranch(int uid)
        {
            return ExecuteCoroutine(() => SplitBranchCoroutine(uid));
        }

        public IEnumerator<Progress<OptimizedCombinedMesh>> SplitBranchCoroutine(int uid)
        {
            var progress = new Progress<OptimizedCombinedMesh>();

            var coroutine = CloneRemoveBranchCoroutine(uid, remove: true);
            while (coroutine.MoveNext())
            {
                yield return progress.Update(coroutine.Current, "Spliting branch ...");
            }

            if (coroutine.Current == null)
            {
                yield return progress.Complete(null);
                yield break;
            }

            yield return progress.Complete(coroutine.Current.Result);
        }

        /// <summary>
        /// Finds the node with the given uid in the empty branch and in each material branch, and
        /// copies its subtree into a new combined GameObject through Composer. With remove set, a
        /// second Composer rebuilds this component without that subtree. Geometry copied into the
        /// clone is mapped from this object's space into the clone's, so it keeps its world
        /// position. Early stops yield nothing, so the caller sees a null Current.
        /// </summary>
        private IEnumerator<Progress<OptimizedCombinedMesh>> CloneRemoveBranchCoroutine(int uid, bool remove = false)
        {
            var progress = new Progress<OptimizedCombinedMesh>();

            BeforeImmaculate?.Invoke();

            OptimizedCombinedMesh current_comb = this;
            var current_go = current_comb.gameObject;
            var current_materials = GetComponent<MeshRenderer>().sharedMaterials;
            int current_material_count = current_materials.Length;

            // The empty branch node; its first child is the root copy.
            Node current_root_node = current_comb.GetEmptyBranchNode();
            Node current_empty_root_node = current_comb._nodes[current_root_node.childrenIds[0]];

            // Removing the root copy would remove every node, so it is refused; cloning the root
            // is still allowed.
            if (uid == current_empty_root_node.uid && remove)
            {
                Debug.Log("Can't remove root from an OptimizedCombinedMesh", current_comb);
                yield break;
            }

            // cloned part material branch nodes
            Node[] current_uid_nodes = null;
            Matrix4x4 child_transform = Matrix4x4.identity;
            // Slot 0 gets the empty-branch node with this uid, and slots 1 + k are filled below
            // with the same-uid node of material branch k, left null where that branch lacks it.
            PreOrderTraversal(current_comb._nodes, current_empty_root_node.id, (current_node) =>
            {
                if (current_node.uid == uid)
                {
                    current_uid_nodes = new Node[1 + current_material_count];
                    current_uid_nodes[0] = current_node;
                }
            });

            if (current_uid_nodes == null)
            {
                Debug.LogError($"This {nameof(OptimizedCombinedMesh)} does not contain any node with uid {uid}", current_comb);
                yield break;
            }

            for (int material_id = 0; material_id < current_material_count; material_id++)
            {
                // The search in each material branch starts at its root copy.
                var material_node_id = current_comb.GetMaterialBranchNode(material_id).childrenIds[0];
                PreOrderTraversal(current_comb._nodes, material_node_id, (current_node) =>
                {
                    if (current_node.uid == uid)
                    {
                        current_uid_nodes[1 + material_id] = current_node;
                    }
                });
            }

            // Only the starting node is ever pushed, so this loop runs at most once and leaves
            // child_transform as that node's own local matrix, or identity when its parent id is
            // 0.
            var stack = new Stack<Node>();
            stack.Push(current_uid_nodes[0]);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (node.parentId == 0)
                {
                    break;
                }

                // the cloned part should be in the parent FoR
                child_transform = child_transform * node.transform.matrix;
            }

            // Indexed by current node id; set for every node copied into the clone and, when
            // removing, extended to nodes left with nothing.
            bool[] remove_nodes = new bool[current_comb._nodes.Count];

            var new_go = new GameObject(current_uid_nodes[0].name);

            OptimizedCombinedMesh new_comb = CreateCombined(new_go);
            
            // The new GameObject has no parent, so these local values place it in world space.
            new_go.transform.localPosition = child_transform.GetColumn(3);
            new_go.transform.localScale = child_transform.lossyScale;
            new_go.transform.localRotation = child_transform.rotation;


            Composer composer = new Composer(current_comb, current_materials);

            yield return progress.Update(0, "");

            // The subtree's root has no mapped parent, so AddEmptyNode attaches it to the empty
            // branch node that was just started.
            composer.StartBranch(-1);
            PreOrderTraversal(current_comb._nodes, current_uid_nodes[0].id, (current_node) =>
            {
                composer.AddEmptyNode(current_node);
                remove_nodes[current_node.id] = true;
            });
            // Maps points from this object's local space into the clone's, and is computed only
            // after the clone's transform has been set.
            Matrix4x4 mesh_transform = new_comb.transform.worldToLocalMatrix * current_comb.transform.localToWorldMatrix;
            for (int material_id = 0; material_id < current_material_count; material_id++)
            {
                // With remove, the clone phase reports progress from 0 to 0.5.
                float remove_coef = remove ? 2 : 1;
                yield return progress.Update(1.0f * material_id / current_material_count / remove_coef, "");

                // A material whose branch lacks the node contributes nothing to the clone.
                var branch_node = current_uid_nodes[1 + material_id];
                if (branch_node == null)
                {
                    continue;
                }
                composer.StartBranch(material_id);
                PreOrderTraversal(current_comb._nodes, branch_node.id, (current_node) =>
                {
                    composer.AddNode(current_node, mesh_transform);
                    remove_nodes[current_node.id] = true;
                });
            }
            // Builds the clone before this component is touched, so its copies still read the full
            // current mesh.
            composer.Build(new_comb);

            if (remove)
            {
                yield return progress.Update(0.5f, "");

                for (int i = 0; i < current_material_count; i++)
                {
                    var node_root = current_comb.GetMaterialBranchNode(i);

                    // Post-order over material branch i decides which remaining nodes are left
                    // with nothing. A node already marked stays removed and a node with its own
                    // SubMeshes stays. Any other node is removed only if all its children are, so
                    // a leaf without SubMeshes is removed. If every node under the material branch
                    // node goes, that branch node is marked and the material is dropped below.
                    PostOrderTraversal(current_comb._nodes, node_root.id, (node) =>
                    {
                        if (remove_nodes[node.id])
                        {
                            return;
                        }

                        if (node.subMeshIds.Count > 0)
                        {
                            remove_nodes[node.id] = false;
                            return;
                        }
                        bool should_remove_node = true;
                        foreach (var node_child_id in node.childrenIds)
                        {
                            if (!remove_nodes[node_child_id])
                            {
                                should_remove_node = false;
                                break;
                            }
                        }

                        remove_nodes[node.id] = should_remove_node;
                    });
                }

                // A second Composer rebuilds this same component from what is left, starting again
                // from the current top node.
                composer = new Composer(current_comb, current_materials);

                yield return progress.Update(0.5f, "");

                composer.StartBranch(-1);
                // Only the cloned subtree was marked in the empty branch, so every other node
                // there is kept, including ancestors whose geometry all went to the clone.
                PreOrderTraversal(current_comb._nodes, current_empty_root_node.id, (current_node) =>
                {
                    if(remove_nodes[current_node.id])
                    {
                        return;
                    }
                    composer.AddEmptyNode(current_node);
                });
                for (int matId = 0; matId < current_material_count; matId++)
                {
                    yield return progress.Update(0.5f + 1.0f * matId / current_material_count, "");

                    Node node_root = current_comb.GetMaterialBranchNode(matId);
                    if (remove_nodes[node_root.id])
                    {
                        continue;
                    }
                    // Traversal starts at the branch's root copy, whose parent is the branch node
                    // mapped by StartBranch.
                    int root_id = node_root.childrenIds[0];
                    composer.StartBranch(matId);
                    PreOrderTraversal(current_comb._nodes, root_id, (current_node) =>
                    {
                        if (remove_nodes[current_node.id])
                        {
                            return;
                        }
                        // Identity transform: the remaining geometry stays in this object's space.
                        composer.AddNode(current_node, Matrix4x4.identity);
                    });
                }
                composer.Build(current_comb);
            }

            AfterImmaculate?.Invoke();

            // Split lists the new component in created; Clone reports an empty list.
            var changeStatus = remove ?
                new ChangeStatus
                {
                    type = ChangeType.Split,
                    created = new List<OptimizedCombinedMesh>{ new_comb },
                } :
                new ChangeStatus
                {
                    type = ChangeType.Clone,
                    created = new List<OptimizedCombinedMesh>{},
                };
            OnChange?.Invoke(changeStatus);

            yield return progress.Complete(new_comb);
        }


        /// <summary>
        /// Runs UncombineCoroutine synchronously and returns the root copy's uid with one new
        /// combined mesh per direct child of the root copy.
        /// </summary>
        public (int, List<OptimizedCombinedMesh>) Uncombine()
        {
            return ExecuteCoroutine(UncombineCoroutine);
        }

        /// <summary>
        /// Splits this combined mesh one level. The root copy's own geometry, if it has any,
        /// becomes a plain MeshFilter and MeshRenderer on this GameObject. Each direct child of the
        /// root copy becomes a new child GameObject with its own OptimizedCombinedMesh built by
        /// Composer. This component is destroyed at the end.
        /// </summary>
        public IEnumerator<Progress<(int, List<OptimizedCombinedMesh>)>> UncombineCoroutine()
        {
            var progress = new Progress<(int, List<OptimizedCombinedMesh>)>();

            BeforeImmaculate?.Invoke();

            BeforeClose?.Invoke();
            OptimizedCombinedMesh current_comb = this;
            var current_go = current_comb.gameObject;
            var current_materials = current_go.GetComponent<MeshRenderer>().sharedMaterials;
            int current_material_count = current_materials.Length;
            var current_mesh = current_comb.mesh;
            
            // current_mesh still refers to the merged mesh after its filter is destroyed and
            // remains the source of every copy below.
            GameObject.DestroyImmediate(current_comb.GetComponent<MeshFilter>());
            GameObject.DestroyImmediate(current_comb.GetComponent<MeshRenderer>());

            var new_child_gos = new Dictionary<int, GameObject>();
            var new_child_combs = new Dictionary<int, OptimizedCombinedMesh>();

            var current_child_nodes = new Dictionary<int, Node[]>();

            // Slot 0 is the root copy; slot 1 + k is material k's root copy when it has SubMeshes,
            // otherwise null.
            Node[] current_root_nodes = new Node[1 + current_material_count];

            _ = current_comb._nodes[0];
            bool root_non_empty = false; 
            var empty_branch_root = current_comb.GetEmptyBranchNode();
            var current_empty_root_node = current_comb._nodes[empty_branch_root.childrenIds[0]];

            current_root_nodes[0] = current_empty_root_node;

            // At each empty root child, create a new combined mesh.
            // The root is the child, and child is added if the ancestor has the same uid
            foreach (var current_empty_child_id in current_empty_root_node.childrenIds)
            {
                // Keyed by uid; slot 0 is the empty-branch child, and slots 1 + k are filled below
                // from material branch k when it has that child.
                var current_empty_child = current_comb._nodes[current_empty_child_id];
                current_child_nodes[current_empty_child.uid] = new Node[1 + current_material_count];
                current_child_nodes[current_empty_child.uid][0] = current_empty_child;

                // Each child GameObject reproduces the child node's local TRS under this object.
                var new_go = new GameObject(current_empty_child.name ?? "");
                new_go.transform.SetParent(current_comb.transform, false);
                new_go.transform.localPosition = current_empty_child.transform.translation;
                new_go.transform.localRotation = current_empty_child.transform.rotation;
                new_go.transform.localScale = current_empty_child.transform.scale;
                new_child_gos[current_empty_child.uid] = new_go;
            }
            // For each material
            for (int material_id = 0; material_id < current_material_count; material_id++)
            {
                var material_branch_node = current_comb.GetMaterialBranchNode(material_id);
                // The first child of a material branch node is that material's copy of the root.
                var current_material_branch_root = current_comb._nodes[material_branch_node.childrenIds[0]];

                // Register the root of non-empty material branch
                if (current_material_branch_root.subMeshIds.Count > 0)
                {
                    current_root_nodes[1 + material_id] = current_material_branch_root;
                    root_non_empty = true;
                }
                
                // Register each child
                foreach (var current_material_root_child_id in current_material_branch_root.childrenIds)
                {
                    var current_material_child = current_comb._nodes[current_material_root_child_id];
                    // Every material-branch node also exists in the empty branch with the same
                    // uid, so this key was created in the loop above.
                    current_child_nodes[current_material_child.uid][1 + material_id] = current_material_child;
                }
            }

            // Without geometry on the root copy, this GameObject ends with neither filter nor
            // renderer.
            if (root_non_empty)
            {
                yield return progress.Update(0, "Uncombine - Creating root mesh ...");

                var mesh = new Mesh();
                mesh.name = current_comb.name;

                int index_count = 0;
                int vertex_count = 0;
                MeshDataJob job = new MeshDataJob();
                job.CreateInputArrays();
                int job_count = 0;

                // For each empty root child with non-empty subMeshIds, for each material id
                // if the relevant material branch is not empty,
                // add into the current mesh
                var empty_root_submeshIds = current_empty_root_node.subMeshIds;
                // Counts how many SubMeshes of each material have been taken: the k-th occurrence
                // of material m in the root's subMeshIds uses the k-th SubMesh of material m's
                // root copy, the order in which they were created. Example: [0, 1, 0] takes
                // material 0's first SubMesh, material 1's first, then material 0's second.
                var submeshIds_multi = new int[current_material_count];
                foreach (int empty_child_submesh_id in empty_root_submeshIds)
                {
                    var current_material_node = current_root_nodes[1 + empty_child_submesh_id];
                    if (current_material_node == null)
                    {
                        continue;
                    }

                    int material_id = submeshIds_multi[empty_child_submesh_id]++;
                    int current_empty_child_material_submesh_id = current_material_node.subMeshIds[material_id];
                    var current_empty_child_material_submesh = current_comb._subMeshes[current_empty_child_material_submesh_id];

                    var new_subMesh = new SubMeshDescriptor
                    {
                        indexStart = index_count,
                        indexCount = current_empty_child_material_submesh.indexCount,
                        firstVertex = vertex_count,
                        vertexCount = current_empty_child_material_submesh.vertexCount,
                    };

                    // Identity transform, because the root copy's geometry stays in this object's
                    // frame, the frame the merged mesh already uses.
                    job.Add(
                        0,
                        current_empty_child_material_submesh,
                        0,
                        new_subMesh,
                        float4x4.identity);
                    job_count++;

                    index_count += new_subMesh.indexCount;
                    vertex_count += new_subMesh.vertexCount;
                }

                bool has_uvs = current_mesh.HasVertexAttribute(VertexAttribute.TexCoord0);

                var output_array = CreateMeshData(index_count, vertex_count, has_uvs);
                var output = output_array[0];

                job.outputDataArray = output_array;
                job.inputDataArray = UnityEngine.Mesh.AcquireReadOnlyMeshData(current_mesh);

                job.PrepareJob(job_count);
                // One parallel index per copied SubMesh.
                JobHandle job_handle = job.Schedule(job_count, 1);

                job_handle.Complete();

                // One submesh per copied range, paired with materials in the root's subMeshIds
                // order below.
                output.subMeshCount = job.outputSubmeshes.Length;

                for (int i = 0; i < job.outputSubmeshes.Length; i++)
                {
                    output.SetSubMesh(i, job.outputSubmeshes[i], MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontRecalculateBounds);
                }

                Mesh.ApplyAndDisposeWritableMeshData(output_array, mesh, MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontRecalculateBounds);
                mesh.RecalculateBounds();
                job.inputDataArray.Dispose();
                job.Dispose();

                current_go.AddComponent<MeshFilter>().sharedMesh = mesh;
                // The material array follows the root's material indices in the same order as the
                // submeshes.
                current_go.AddComponent<MeshRenderer>().sharedMaterials = current_empty_root_node.subMeshIds.ConvertAll(material_id => current_materials[material_id]).ToArray();
            }

            int child_count = 0;

            // Each child's combined mesh is built from its subtree in the empty branch and in
            // every material branch that contains it; the subtree roots have no mapped parents, so
            // they attach to the branch nodes just started.
            foreach (var child in current_child_nodes.Values)
            {
                yield return progress.Update(1f * child_count / current_child_nodes.Count, $"Uncombine - Creating children {child_count} / {current_child_nodes.Count} ...");

                var child_root_node = child[0];

                var go = new_child_gos[child_root_node.uid];

                // The child GameObjects were created bare, so CreateCombined adds the component,
                // filter and renderer.
                OptimizedCombinedMesh new_comb = CreateCombined(go);
                new_child_combs[child_root_node.uid] = new_comb;

                // Composer pipeline
                Composer composer = new Composer(current_comb, current_materials);

                // Add branch for empty submeshes
                // root with subMeshIds = [] (empty)
                // material root with subMeshIds = element not null
                composer.StartBranch(-1);
                PreOrderTraversal(current_comb._nodes, child_root_node.id, (current_node) =>
                {
                    composer.AddEmptyNode(current_node);
                });

                // for each material
                for (int material_id = 0; material_id < current_material_count; material_id++)
                {
                    var material_root_node = child[1 + material_id];
                    if (material_root_node == null)
                    {
                        continue;
                    }
                    composer.StartBranch(material_id);

                    PreOrderTraversal(current_comb._nodes, material_root_node.id, (current_mesh_node) =>
                    {
                        // Vertices move from this object's local space into the child's, whose
                        // transform was set when it was created.
                        composer.AddNode(current_mesh_node, new_comb.transform.worldToLocalMatrix * current_comb.transform.localToWorldMatrix);
                    });
                }

                composer.Build(new_comb);

                child_count++;
            }


            // Results follow the root copy's child order, not the dictionary's order.
            var out_childs = current_empty_root_node.childrenIds
                .ConvertAll(current_empty_child_id => current_comb._nodes[current_empty_child_id])
                .ConvertAll(empty_child_node => empty_child_node.uid)
                .ConvertAll(child_uid => new_child_combs[child_uid]);

            var changeStatus = new ChangeStatus
            {
                type = ChangeType.Uncombine,
                created = out_childs,
            };
            OnChange?.Invoke(changeStatus);

            // Only the component is destroyed; the GameObject and the children created above
            // remain.
            GameObject.DestroyImmediate(current_comb);

            yield return progress.Complete((current_empty_root_node.uid, out_childs));
        }

        /// <summary>
        /// Runs UncombineAllCoroutine synchronously and returns a map from node uid to the
        /// GameObject created for that node.
        /// </summary>
        public Dictionary<int, GameObject> UncombineAll()
        {
            return ExecuteCoroutine(UncombineAllCoroutine);
        }

        /// <summary>
        /// Expands the whole tree back into GameObjects. The root copy reuses this GameObject, and
        /// every other node gets a new GameObject with its local TRS, parented to its parent node's
        /// object. Each node with geometry gets its own mesh, filled by a single MeshDataJob
        /// writing one output mesh per such node. This component is destroyed at the end.
        /// </summary>
        public IEnumerator<Progress<Dictionary<int, GameObject>>> UncombineAllCoroutine()
        {
            BeforeImmaculate?.Invoke();
            BeforeClose?.Invoke();

            var progress = new Progress<Dictionary<int, GameObject>>();

            // Used only as the denominator for progress.
            var unique_node_count = UniqueNodeCount();

            var uids = new Dictionary<int, GameObject>();

            var current_materials = GetComponent<MeshRenderer>().sharedMaterials;
            int material_count = current_materials.Length;

            GameObject.DestroyImmediate(GetComponent<MeshRenderer>());
            GameObject.DestroyImmediate(GetComponent<MeshFilter>());

            // Iterator returns each unique node once in pre-order, with its matches in the
            // material branches, so a parent's GameObject is in uids before any child needs it.
            var iterator = new Iterator(this);
            var current_nodes = iterator.Next();

            int node_count = 0;

            var empty_branch_root = GetEmptyBranchNode();
            var current_empty_root_node = _nodes[empty_branch_root.childrenIds[0]];
            // Global transforms of the empty branch, accumulated from the root copy down.
            var node_global_transforms = ComputeGlobalTransform(_nodes, current_empty_root_node.id);

            MeshDataJob job = new MeshDataJob();
            job.CreateInputArrays();
            int job_count = 0;

            var new_meshes = new List<Mesh>();
            // For each new mesh: its (index count, vertex count) for allocation and its (first job
            // entry, entry count) for setting submeshes after the job.
            var new_meshes_attribs = new List<Tuple<int, int>>();
            var new_meshes_submeshes = new List<Tuple<int, int>>();
            

            // The root copy's matrix, the transform that was taken out of the vertices at import.
            Matrix4x4 root_node_transform = current_empty_root_node.transform.matrix;

            while (current_nodes != null)
            {
                yield return progress.Update(
                    1f * node_count / unique_node_count,
                    $"UncombineAll - Uncombining node {node_count} / {unique_node_count} ...");

                GameObject go = null;
                var current_node = current_nodes[0];
                if (current_node.id == current_empty_root_node.id)
                {
                    go = this.gameObject;
                }
                else
                {
                    go = new GameObject(current_node.name);
                    var parent_node = _nodes[current_node.parentId];
                    go.transform.parent = uids[parent_node.uid].transform;
                    go.transform.localPosition = current_node.transform.translation;
                    go.transform.localRotation = current_node.transform.rotation;
                    go.transform.localScale = current_node.transform.scale;
                }

                if (current_node.subMeshIds.Count > 0)
                {
                    var index_count = 0;
                    var vertex_count = 0;
                    // Occurrence counters per material: the k-th use of material m takes the k-th
                    // SubMesh of the matching node in material branch m.
                    var submeshIds_count = new int[material_count];
                    new_meshes_submeshes.Add(new Tuple<int, int>(job_count, current_node.subMeshIds.Count));
                    foreach (var mat_current_node_id in current_node.subMeshIds)
                    {
                        // The matching node in material branch m, found by Iterator through the
                        // shared uid.
                        Node current_material_node = current_nodes[1 + mat_current_node_id];

                        var material_id = submeshIds_count[mat_current_node_id]++;
                        var current_empty_child_material_submesh_id = current_material_node.subMeshIds[material_id];
                        var current_empty_child_material_submesh = _subMeshes[current_empty_child_material_submesh_id];

                        // Ranges restart at zero for each new mesh.
                        var new_subMesh = new SubMeshDescriptor
                        {
                            indexStart = index_count,
                            indexCount = current_empty_child_material_submesh.indexCount,
                            firstVertex = vertex_count,
                            vertexCount = current_empty_child_material_submesh.vertexCount,
                        };

                        // Maps merged-mesh space to the node's own space: the root matrix
                        // re-applies the root transform removed at import, then the inverse of the
                        // node's global transform brings points into the node's frame.
                        var transform = math.mul(
                            math.inverse(node_global_transforms[current_node.id]),
                            (float4x4)root_node_transform);
                            
                        // The target mesh index is the position this node's mesh takes in
                        // new_meshes and in the output data array.
                        job.Add(
                            0,
                            current_empty_child_material_submesh,
                            new_meshes.Count,
                            new_subMesh,
                            transform);
                        job_count++;

                        index_count += new_subMesh.indexCount;
                        vertex_count += new_subMesh.vertexCount;
                    }
                    // Sizes the output mesh data with the same index from new_meshes.
                    new_meshes_attribs.Add(new Tuple<int, int>(index_count,vertex_count));
                    var new_mesh = new Mesh();
                    new_mesh.name = current_node.name;

                    go.AddComponent<MeshFilter>().sharedMesh = new_mesh;
                    go.AddComponent<MeshRenderer>().sharedMaterials = current_node.subMeshIds
                        .ConvertAll(material_id => current_materials[material_id]).ToArray();
                    new_meshes.Add(new_mesh);
                }

                uids[current_node.uid] = go;

                node_count++;
                current_nodes = iterator.Next();
            }

            // The merged mesh is still reachable through the mesh field, although its MeshFilter
            // was destroyed.
            job.inputDataArray = UnityEngine.Mesh.AcquireReadOnlyMeshData(mesh);
            bool has_uvs = mesh.HasVertexAttribute(VertexAttribute.TexCoord0);
            // One writable mesh per node with geometry, in new_meshes order.
            job.outputDataArray = CreateMeshData(new_meshes_attribs, has_uvs);

            job.PrepareJob(job_count);

            // One parallel index per copied SubMesh, eight per work batch.
            JobHandle job_handle = job.Schedule(job_count, 8);


            yield return progress.Update(1, "UncombineAll - Uncombining meshes ...");

            job_handle.Complete();
            // Each output mesh's submeshes come from its own run of job entries, recorded before
            // the job.
            for (int i = 0; i < new_meshes_submeshes.Count; i++)
            {
                var output = job.outputDataArray[i];
                var new_meshes_start = new_meshes_submeshes[i].Item1;
                var new_meshes_count = new_meshes_submeshes[i].Item2;
                output.subMeshCount = new_meshes_count;
                for (int j = 0; j < new_meshes_count; j++)
                {
                    var new_submesh = job.outputSubmeshes[new_meshes_start + j];
                    output.SetSubMesh(j, new_submesh, MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontRecalculateBounds);
                }
            }
            // Applies the i-th mesh data to the i-th mesh in new_meshes.
            Mesh.ApplyAndDisposeWritableMeshData(job.outputDataArray, new_meshes, MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontRecalculateBounds);
            foreach (var new_mesh in new_meshes)
            {
                new_mesh.RecalculateBounds();
            }
            job.inputDataArray.Dispose();
            job.Dispose();

            GameObject.DestroyImmediate(this);

            yield return progress.Complete(uids);
        }

        /// <summary>
        /// Runs UncombineHierarchyCoroutine synchronously.
        /// </summary>
        public static void UncombineHierarchy(GameObject root)
        {
            ExecuteCoroutine(() => UncombineHierarchyCoroutine(root));
        }

        /// <summary>
        /// Expands every OptimizedCombinedMesh under root, root included, with UncombineAll.
        /// Progress is completed expansions plus the inner progress converted to float, divided by
        /// the count found at the start.
        /// </summary>
        public static IEnumerator<Progress<bool>> UncombineHierarchyCoroutine(GameObject root)
        {
            var progress = new Progress<bool>();

            var expand_comb_components = root.GetComponentsInChildren<OptimizedCombinedMesh>();
            int total_expands = expand_comb_components.Length;
            int expand_count = 0;

            var stack = new Stack<GameObject>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                GameObject top = stack.Pop();
                // Children are pushed before the current object is expanded, so GameObjects
                // created by its UncombineAll are not visited; those carry no combined mesh
                // component.
                if (top.transform.childCount > 0)
                {
                    for (int i = top.transform.childCount - 1; i >= 0; i--)
                    {
                        stack.Push(top.transform.GetChild(i).gameObject);
                    }
                }

                var top_comb = top.GetComponent<OptimizedCombinedMesh>();
                if (top_comb != null)
                {
                    var uncombineall = top_comb.UncombineAllCoroutine();
                
                    while (uncombineall.MoveNext())
                    {
                        yield return progress.Update(
                            (expand_count + (float)uncombineall.Current) / total_expands,
                            $"Uncombine Hierarchy");
                    }

                    expand_count++;
                }
            }

            yield return progress.Complete(true);
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Shared by many nodes; code assigns a new list before adding ids instead of adding here,
        /// because a change would appear in every node that shares it.
        /// </summary>
        private static readonly List<int> EMPTY_LIST = new List<int>();

        /// <summary>
        /// Returns every node with SubMeshes from the first material branch node to the end of the
        /// list, plus the total SubMesh count. Empty-branch nodes are excluded because their ids
        /// are lower and their subMeshIds hold material indices, not SubMesh indices.
        /// </summary>
        public override List<Node> NodeMeshes(out int submeshCount)
        {
            var output = new List<Node>();
            submeshCount = 0;
            // Only the empty branch under the top node means there are no material branches and so
            // no SubMeshes.
            if (_nodes[0].childrenIds.Count == 1)
            {
                return output;
            }
            for (int branch_root_id = (GetMaterialBranchNode(0)).id; branch_root_id < _nodes.Count; branch_root_id++)
            {
                var node = _nodes[branch_root_id];
                if (node.subMeshIds.Count > 0)
                {
                    output.Add(node);
                }
                submeshCount += node.subMeshIds.Count;
            }
            return output;
        }

        /// <summary>
        /// Fills per-node depth, vertex range and bounds. Leaves take their range from their own
        /// SubMeshes and their bounds from the positions in that range. Inner nodes span their own
        /// SubMeshes and all children, and take the union of their children's bounds. A span from
        /// lowest start to highest end equals the sum of the parts only where they are contiguous,
        /// as pre-order allocation makes them within a material branch.
        /// </summary>
        public override NodeExtra[] ComputeNodeExtras()
        {
            _extras = new CombinedMesh.NodeExtra[_nodes.Count];

            var rootNode = _nodes[_rootId];
            _extras[rootNode.id].id = rootNode.id;
            _extras[rootNode.id].depth = 0;

            // Computation of each node id and depth
            var stack = new Stack<Node>();
            stack.Push(rootNode);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                foreach (var childId in node.childrenIds)
                {
                    var childNode = _nodes[childId];
                    _extras[childId].id = childNode.id;
                    _extras[childId].depth = _extras[node.id].depth + 1;
                    stack.Push(childNode);
                }
            }

            bool[] are_finished = Enumerable.Repeat(false, _extras.Length).ToArray();

            // Positions of the whole merged mesh are read once; each leaf's bounds come from its
            // slice of them.
            var meshes = Mesh.AcquireReadOnlyMeshData(mesh);
            var all_vertices = meshes[0];
            var all_positions = new NativeArray<Vector3>(mesh.vertexCount, Allocator.TempJob, NativeArrayOptions.ClearMemory);
            all_vertices.GetVertices(all_positions);

            // node ids of material branches start at this index and all nodes after
            int material_start_index = _nodes[0].childrenIds.Count == 1
                ? _nodes.Count
                : _nodes[0].childrenIds[1];
            int non_leaf_node_count = 0;

            // Computation of each node sub-mesh data using DFS
            var id_stack = new Stack<int>();
            id_stack.Push(rootNode.id);
            while (id_stack.Count > 0)
            {
                int node_id = id_stack.Pop();
                var node = _nodes[node_id];

                // Ids from 1 up to the first material branch node cover the empty branch node and
                // its copies; their leaves get an empty range and default bounds, since their
                // subMeshIds hold material indices.
                bool in_material_branch = 1 <= node.id && node.id < material_start_index;
                if (node.childrenIds.Count == 0)
                {
                    if (in_material_branch)
                    {
                        _extras[node_id].vertexStart = 0;
                        _extras[node_id].vertexCount = 0;
                        _extras[node_id].bounds = new Bounds();
                    }
                    else if (node.subMeshIds.Count > 0)
                    {
                        // Example: SubMeshes starting at 40 with 12 vertices and at 52 with 8
                        // vertices give start 40 and count 20.
                        int vertexStart = int.MaxValue;
                        int vertexCount = 0;
                        foreach (var submeshId in node.subMeshIds)
                        {
                            var submesh = _subMeshes[submeshId];
                            vertexStart = Mathf.Min(vertexStart, submesh.vertexStart);
                            vertexCount += submesh.vertexCount;
                        }
                        _extras[node_id].vertexStart = vertexStart;
                        _extras[node_id].vertexCount = vertexCount;
                        _extras[node_id].bounds = ComputeBounds(all_positions, vertexStart, vertexCount);
                    }
                    are_finished[node_id] = true;
                    continue;
                }

                // Wait for all children to be finished
                var children_finished = true;
                foreach (var childId in node.childrenIds)
                {
                    children_finished &= are_finished[childId];
                }
                // Push the node in the stack so he can be computed again after the children.
                // Push the children in the stack
                if (!children_finished)
                {
                    // Not ready: the node goes back under its children, so it is popped again
                    // after every child has finished.
                    id_stack.Push(node_id);
                    foreach (var childId in node.childrenIds)
                    {
                        id_stack.Push(childId);
                    }
                    continue;
                }

                // Ancestors treatment
                _extras[node_id].vertexStart = int.MaxValue;
                int vertexLast = 0;
                if(node.subMeshIds.Count > 0)
                {
                    foreach (var submeshId in node.subMeshIds)
                    {
                        var submesh = _subMeshes[submeshId];
                        _extras[node_id].vertexStart = Mathf.Min(_extras[node_id].vertexStart, submesh.vertexStart);
                        vertexLast = Mathf.Max(vertexLast, submesh.vertexStart + submesh.vertexCount - 1);
                    }
                }
                foreach (var childId in node.childrenIds)
                {
                    _extras[node_id].vertexStart = Math.Min(_extras[node_id].vertexStart, _extras[childId].vertexStart);
                    // Example: children spanning 100 to 149 and 150 to 179 give start 100, last
                    // 179 and count 80.
                    vertexLast = Math.Max(
                        vertexLast,
                        _extras[childId].vertexStart + _extras[childId].vertexCount - 1);
                }
                _extras[node_id].vertexCount = vertexLast - _extras[node_id].vertexStart + 1;
                // Bounds come from children only; an inner node's own SubMeshes widen its vertex
                // range but not its bounds.
                _extras[node_id].bounds = _extras[node.childrenIds[0]].bounds;
                for (int i = 1; i < node.childrenIds.Count; i++)
                {
                    _extras[node_id].bounds.Encapsulate(_extras[node.childrenIds[i]].bounds);
                }
                are_finished[node_id] = true;
                non_leaf_node_count++;
            }

            all_positions.Dispose();
            meshes.Dispose();

            return _extras;
        }

        /// <summary>
        /// Structural node with uid -1, identity transform and no geometry.
        /// </summary>
        private static Node NodeEmpty(string name, int id, int parentId)
        {
            return new Node
            {
                id = id,
                uid = -1,
                name = name,
                parentId = parentId,
                childrenIds = new List<int>(),
                transform = Node.Transform.Identity,
                subMeshIds = EMPTY_LIST,
            };
        }

        /// <summary>
        /// The empty branch is the first child of the top node.
        /// </summary>
        internal Node GetEmptyBranchNode()
        {
            var branch_node_id = _nodes[_rootId].childrenIds[0];
            return _nodes[branch_node_id];
        }

        internal Node GetMaterialBranchNode(int matId)
        {
            var branch_node_id = _nodes[_rootId].childrenIds[1 + matId];
            return _nodes[branch_node_id];
        }

        /// <summary>
        /// Counts the copied nodes of the empty branch, which sit from id 2 up to the first
        /// material branch node, leaving out the top node and the empty branch node. Example: first
        /// material branch node at id 7 gives 5.
        /// </summary>
        private int UniqueNodeCount()
        {
            if (_nodes[0].childrenIds.Count != 1)
            {
                return ((GetMaterialBranchNode(0)).id) - 2;
            }
            return _nodes.Count - 2;
        }

        /// <summary>
        /// Pre-order computes each parent's entry before its children's. The root's parent counts
        /// as identity, so the root's result is its own local matrix. Nodes outside the subtree
        /// keep a zero matrix.
        /// </summary>
        internal static float4x4[] ComputeGlobalTransform(List<Node> nodes, int root)
        {
            var transforms = new float4x4[nodes.Count];
            PreOrderTraversal(nodes, root, (node) =>
            {
                var parent_transform = node.id == root ? float4x4.identity : transforms[node.parentId];
                var node_transform = (float4x4)node.localMatrix;
                var global_transform = math.mul(parent_transform, node_transform);
                transforms[node.id] = global_transform;
            });
            return transforms;
        }

        /// <summary>
        /// Drains the iterator without pausing between steps and returns the Result of the last
        /// Progress yielded; an iterator that yields nothing leaves Current at its default.
        /// </summary>
        private static T ExecuteCoroutine<T>(Func<IEnumerator<Progress<T>>> f)
        {
            IEnumerator<Progress<T>> iterator = f();
            do
            {
            }
            while (iterator.MoveNext());

            return iterator.Current.Result;
        }

        /// <summary>
        /// Children are pushed in reverse so they are visited in list order. call runs after the
        /// node's children are pushed, so replacing node fields in call does not change the walk.
        /// </summary>
        internal static void PreOrderTraversal(List<Node> nodes, int root, Action<Node> call)
        {
            var stack = new Stack<int>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var node_id = stack.Pop();
                var node = nodes[node_id];
                for (int i = node.childrenIds.Count - 1; i >= 0; i--)
                {
                    stack.Push(node.childrenIds[i]);
                }
                call(node);
            }
        }

        /// <summary>
        /// Each node is popped twice: first it is re-pushed beneath its children, then call runs
        /// for it. Example: root 0 with children 1 and 2 calls 1, 2, then 0.
        /// </summary>
        internal static void PostOrderTraversal(List<Node> nodes, int root, Action<Node> call)
        {
            bool[] visited = new bool[nodes.Count];
            var stack = new Stack<int>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                var node_id = stack.Pop();
                var node = nodes[node_id];

                if (!visited[node_id])
                {
                    visited[node_id] = true;
                    stack.Push(node_id);
                    for (int i = node.childrenIds.Count - 1; i >= 0; i--)
                    {
                        stack.Push(node.childrenIds[i]);
                    }
                }
                else
                {
                    call(node);
                }
            }
        }

        #endregion

        #region Janky stuff

        /// <summary>
        /// Passed to OnChange: type names the operation and created lists the components it
        /// produced.
        /// </summary>
        public struct ChangeStatus
        {
            public ChangeType type;
            public List<OptimizedCombinedMesh> created;
        }
        public enum ChangeType
        {
            Clone,
            Split,
            Uncombine
        }

        #endregion
    }
}
