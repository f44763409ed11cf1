/*
 * Merges the meshes under a GameObject into one Mesh holding positions and normals, and keeps a
 * serialized tree of Node records and SubMesh ranges that records which slice of the merged vertex
 * and index buffers came from which object. Create runs _Create, which builds the tree, lays the
 * source meshes end to end and runs CombineMeshDataJob to move every vertex into the source root's
 * local space. It then merges neighbouring submeshes that share a material. Expand reverses part
 * of this: CloneBranch copies each child branch of the root, and ExpandMeshDataJob copies that
 * branch's slice into a new mesh on a new child object. Combine and _Combine merge existing
 * CombinedMesh objects and plain mesh filters into a larger one. NodeExtras and ComputeNodeExtras
 * derive depth, vertex range and bounds for each node from the tree and the mesh, and cache the
 * result.
 */
namespace xde.unity.combinedmesh
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Rendering;
    using UnityEngine.Assertions;
    using Unity.Collections;
    using Unity.Collections.LowLevel.Unsafe;
    using Unity.Jobs;
    using Unity.Burst;
    using Unity.Mathematics;
    using System;

    /// <summary>
    /// Component that owns the merged mesh and its description. Each Node's id is its position in
    /// _nodes and each SubMesh's id is its position in _subMeshes, because every method here looks
    /// nodes and submeshes up by id through list indexing.
    /// </summary>
    public class CombinedMesh : MonoBehaviour
    {
        /// <summary>
        /// Index into _nodes of the tree root. It is -1 until a builder sets it; _Create, _Combine
        /// and Expand set it to 0 because they add the root first.
        /// </summary>
        [SerializeField, HideInInspector] protected int _rootId = -1;
        /// <summary>
        /// Tree nodes stored parent before child. _Create, _Combine and CloneBranch assign ids as
        /// nodes are appended, so a parent is already in the list when a child registers itself in
        /// the parent's childrenIds.
        /// </summary>
        [SerializeField, HideInInspector] protected List<Node> _nodes;
        /// <summary>
        /// Slices of the merged buffers. In _Create, entry m covers the whole m-th source mesh,
        /// with vertexStart and indexStart equal to the running totals of the earlier meshes.
        /// </summary>
        [SerializeField, HideInInspector] protected List<SubMesh> _subMeshes;

        /// <summary>
        /// Merged mesh. SubMeshBounds and ComputeNodeExtras read vertex positions from it, and
        /// Expand uses it as the source it splits.
        /// </summary>
        [SerializeField, HideInInspector] public Mesh mesh;

        /// <summary>
        /// Cache filled by ComputeNodeExtras and returned by NodeExtras. It is protected and has no
        /// SerializeField, so Unity does not save it, and it is null again after a reload until
        /// recomputed.
        /// </summary>
        protected NodeExtra[] _extras;

        /// <summary>
        /// True only for a one-node tree with no children. Expand returns an empty list for such a
        /// component, and ExpandAll stops descending there.
        /// </summary>
        protected bool isLeaf() { return (_nodes.Count == 1 && _nodes[0].childrenIds.Count == 0); }

        public int RootId { get => _rootId; set => _rootId = value; }
        public List<Node> Nodes { get => _nodes; set => _nodes = value; }
        public List<SubMesh> SubMeshes { get => _subMeshes; set => _subMeshes = value; }

        [System.Serializable]
        public struct SubMesh
        {
            public int id;
            public int vertexStart;
            public int indexStart;
            public int vertexCount;
            public int indexCount;

            /// <summary>
            /// Uses baseVertex 0 because the stored indices already include the vertex offset.
            /// CombineMeshDataJob adds each mesh's first vertex to every index it writes.
            /// </summary>
            public static implicit operator SubMeshDescriptor(SubMesh sub) => new SubMeshDescriptor
            {
                topology = MeshTopology.Triangles,
                indexStart = sub.indexStart,
                indexCount = sub.indexCount,
                baseVertex = 0,
                firstVertex = sub.vertexStart,
                vertexCount = sub.vertexCount,
            };

            /// <summary>
            /// A descriptor has no id, so the converted value keeps the default id 0 and the caller
            /// must set it.
            /// </summary>
            public static implicit operator SubMesh(SubMeshDescriptor sub) => new SubMesh
            {
                indexStart = sub.indexStart,
                indexCount = sub.indexCount,
                vertexStart = sub.firstVertex,
                vertexCount = sub.vertexCount,
            };
        }

        [System.Serializable]
        public class Node
        {
            public int id;
            /// <summary>
            /// -1 marks the root. Builders and readers test for it before touching a parent's
            /// childrenIds.
            /// </summary>
            public int parentId;
            public List<int> childrenIds;
            public string name;
            /// <summary>
            /// The code that builds nodes stores zero or one id here. CloneBranch, Expand and
            /// _Combine read only the first entry, while NodeMeshes and ComputeNodeExtras iterate
            /// over all of them.
            /// </summary>
            public List<int> subMeshIds;
            /// <summary>
            /// Inside Node, the name Transform resolves to the nested struct below, a translation,
            /// rotation and scale triple, not to UnityEngine.Transform.
            /// </summary>
            public Transform transform;
            public int uid = -1;

            /// <summary>
            /// Stored as translation, rotation and scale, never as the raw matrix. The setter
            /// decomposes the matrix and the getter rebuilds it with Matrix4x4.TRS, so a matrix
            /// that is not a plain TRS (for example one with shear) comes back changed.
            /// </summary>
            public Matrix4x4 localMatrix
            {
                get
                {
                    return transform.matrix;
                }
                set
                {
                    transform = new Transform(value);
                }
            }

            [System.Serializable]
            public struct Transform
            {
                public Vector3 translation;
                public Quaternion rotation;
                public Vector3 scale;

                /// <summary>
                /// Zero translation, no rotation and unit scale; its matrix is the identity.
                /// </summary>
                public static Transform Identity
                {
                    get
                    {
                        return new Transform()
                        {
                            translation = Vector3.zero,
                            rotation = Quaternion.identity,
                            scale = Vector3.one
                        };
                    }
                }

                public Matrix4x4 matrix
                {
                    get
                    {
                        // Rebuilds the matrix in Unity's scale, then rotate, then translate order.
                        return Matrix4x4.TRS(translation, rotation, scale);
                    }
                }

                /// <summary>
                /// Translation is the fourth column; the implicit Vector4 to Vector3 conversion
                /// drops w. Rotation and lossyScale are whatever Unity extracts from the matrix.
                /// </summary>
                public Transform(Matrix4x4 matrix)
                {
                    translation = matrix.GetColumn(3);
                    rotation = matrix.rotation;
                    scale = matrix.lossyScale;
                }

                /// <summary>
                /// Copies the local values, so the result is relative to the object's parent and
                /// not to the world.
                /// </summary>
                public Transform(UnityEngine.Transform transform)
                {
                    translation = transform.localPosition;
                    rotation = transform.localRotation;
                    scale = transform.localScale;
                }
            }
        }

        /// <summary>
        /// Returns the cached array, computing it on first use. The cache is not refreshed when
        /// _nodes or mesh change later, so after such changes call ComputeNodeExtras directly.
        /// </summary>
        public NodeExtra[] NodeExtras()
        {
            if (_extras == null)
                return ComputeNodeExtras();
            return _extras;
        }
        /// <summary>
        /// Nodes with no children, in list order. This includes childless nodes that carry no
        /// submesh.
        /// </summary>
        public List<Node> Leaves()
        {
            List<Node> nodes = new List<Node>();

            foreach (Node node in Nodes)
            {
                if (node.childrenIds.Count == 0)
                {
                    nodes.Add(node);
                }
            }

            return nodes;
        }

        /// <summary>
        /// Returns the nodes that own at least one submesh. submeshCount adds up the submesh ids of
        /// every node, and nodes without submeshes add nothing.
        /// </summary>
        public virtual List<Node> NodeMeshes(out int submeshCount)
        {
            List<Node> nodes = new List<Node>();
            submeshCount = 0;
            foreach (Node node in Nodes)
            {
                if (node.subMeshIds.Count > 0)
                {
                    nodes.Add(node);
                }
                submeshCount += node.subMeshIds.Count;
            }
            return nodes;
        }

        /// <summary>
        /// Bounds of one submesh, read from the merged mesh's current vertex positions. The
        /// read-only mesh data is released by the using block, and the temporary vertex copy is
        /// disposed before that.
        /// </summary>
        public Bounds SubMeshBounds(int subMeshId)
        {
            Bounds bounds;
            SubMesh submesh = _subMeshes[subMeshId];
            using (Mesh.MeshDataArray meshDataArray = Mesh.AcquireReadOnlyMeshData(mesh))
            {
                Mesh.MeshData meshData = meshDataArray[0];
                // Sized to the whole mesh because GetVertices fills the full vertex stream; only
                // the submesh's range is then examined.
                NativeArray<Vector3> vertices = new NativeArray<Vector3>(mesh.vertexCount, Allocator.TempJob);
                meshData.GetVertices(vertices);
                bounds = ComputeBounds(vertices, submesh.vertexStart, submesh.vertexCount);
                vertices.Dispose();
            }
            return bounds;
        }

        /// <summary>
        /// Two passes. The first walks the tree from the root to set each node's depth. The second
        /// visits nodes children first to set vertex ranges and bounds from the bottom up. The
        /// result is stored in _extras as well as returned.
        /// </summary>
        public virtual NodeExtra[] ComputeNodeExtras()
        {
            _extras = new NodeExtra[_nodes.Count];

            //Compute extra quantities
            {
                // The root gets depth 0 here; nodes not reachable from _rootId keep the zeroed
                // defaults of the new array.
                Node root = _nodes[_rootId];
                _extras[root.id].id = root.id;
                _extras[root.id].depth = 0;
                Stack<Node> stack = new Stack<Node>();
                stack.Push(root);
                while (stack.Count > 0)
                {
                    Node node = stack.Pop();
                    foreach (int childId in node.childrenIds)
                    {
                        Node child = _nodes[childId];
                        _extras[childId].id = child.id;
                        // A parent is popped before its children are pushed, so its depth is
                        // already set. For example, the root is 0, its child 1 and a grandchild 2.
                        _extras[childId].depth = _extras[node.id].depth + 1;
                        stack.Push(child);
                    }
                }
            }

            //Compute vertex range and bounds
            {
                // Marks nodes whose range and bounds are final. A parent is only finished once
                // every child is marked.
                bool[] done = Enumerable.Repeat<bool>(false, _extras.Length).ToArray();

                // Acquired without a using block; it is disposed together with the vertex copy at
                // the end of this pass.
                Mesh.MeshDataArray meshDataArray = Mesh.AcquireReadOnlyMeshData(mesh);
                Mesh.MeshData meshData = meshDataArray[0];
                NativeArray<Vector3> vertices = new NativeArray<Vector3>(mesh.vertexCount, Allocator.TempJob);
                meshData.GetVertices(vertices);

                int done_count = 0;
                Stack<int> stack = new Stack<int>();
                stack.Push(_rootId);
                while (stack.Count > 0)
                {
                    int nodeId = stack.Pop();
                    Node node = _nodes[nodeId];

                    // Leaf nodes read their range straight from their own submeshes.
                    if (node.childrenIds.Count == 0)
                    {
                        if (node.subMeshIds.Count > 0)
                        {
                            // Starting at int.MaxValue lets the first Min pick the first submesh's
                            // start. The range runs from the smallest start for the summed count,
                            // so it matches the real vertices only when the node's submeshes sit
                            // back to back.
                            int vertexStart = int.MaxValue;
                            int vertexCount = 0;
                            foreach (int subMeshId in node.subMeshIds)
                            {
                                SubMesh submesh = _subMeshes[subMeshId];
                                vertexStart = Mathf.Min(vertexStart, submesh.vertexStart);
                                vertexCount += submesh.vertexCount;
                            }

                            _extras[nodeId].vertexStart = vertexStart;
                            _extras[nodeId].vertexCount = vertexCount;
                            _extras[nodeId].bounds = ComputeBounds(vertices, vertexStart, vertexCount);
                        }
                        // A childless node without submeshes is still marked done, keeping
                        // vertexStart 0, vertexCount 0 and default bounds from the zeroed array.
                        done[nodeId] = true;
                    }
                    else
                    {
                        bool childrenDone = true;
                        foreach (int childId in node.childrenIds)
                        {
                            childrenDone &= done[childId];
                        }
                        // Every child is done, so this node can be finished; vertexEnd is an
                        // inclusive last index. For example, a submesh starting at 10 with 5
                        // vertices gives an end of 14.
                        if (childrenDone)
                        {
                            _extras[nodeId].vertexStart = int.MaxValue;
                            int vertexEnd = 0;
                            if (node.subMeshIds.Count > 0)
                            {
                                foreach (int subMeshId in node.subMeshIds)
                                {
                                    SubMesh submesh = _subMeshes[subMeshId];
                                    _extras[nodeId].vertexStart = Mathf.Min(_extras[nodeId].vertexStart, submesh.vertexStart);
                                    vertexEnd = Mathf.Max(vertexEnd, submesh.vertexStart + submesh.vertexCount - 1);
                                }
                            }
                            foreach (int childId in node.childrenIds)
                            {
                                _extras[nodeId].vertexStart = System.Math.Min(_extras[nodeId].vertexStart, _extras[childId].vertexStart);
                                vertexEnd = System.Math.Max(_extras[nodeId].vertexStart + _extras[nodeId].vertexCount - 1,
                                                            _extras[childId].vertexStart + _extras[childId].vertexCount - 1);
                            }
                            // Converts the inclusive end back into a count. For example, start 10
                            // and end 14 give 5.
                            _extras[nodeId].vertexCount = vertexEnd - _extras[nodeId].vertexStart + 1;


                            // The node's bounds are the union of its children's bounds, starting
                            // from the first child and growing to enclose the rest.
                            _extras[nodeId].bounds = _extras[node.childrenIds[0]].bounds;
                            for (int i = 1; i < node.childrenIds.Count; i++)
                            {
                                _extras[nodeId].bounds.Encapsulate(_extras[node.childrenIds[i]].bounds);
                            }
                            done[nodeId] = true;
                            done_count++;
                        }
                        else
                        {
                            // Pushing the node back under its children makes it pop again after
                            // them. This gives a post-order walk without recursion; a child that
                            // is itself unfinished re-pushes in the same way.
                            stack.Push(nodeId);
                            foreach (int childId in node.childrenIds)
                            {
                                stack.Push(childId);
                            }
                        }
                    }
                }

                vertices.Dispose();
                meshDataArray.Dispose();
            }

            return _extras;
        }

        /// <summary>
        /// Starts a zero-size box at the first vertex and grows it with the rest. vertexStart must
        /// be a valid index even when vertexCount is 0, because that first vertex is always read.
        /// </summary>
        protected Bounds ComputeBounds(NativeArray<Vector3> vertices, int vertexStart, int vertexCount)
        {
            Bounds bounds = new Bounds();
            bounds.center = vertices[vertexStart];
            bounds.extents = new Vector3(0.0f, 0.0f, 0.0f);
            for (int v = 1; v < vertexCount; v++)
            {
                bounds.Encapsulate(vertices[vertexStart + v]);
            }
            return bounds;
        }

        /// <summary>
        /// Builds the merged object with _Create and returns it as is when the mesh has fewer than
        /// 32768 submeshes. Otherwise it expands level by level: each pass expands the objects
        /// still at or over the limit and keeps only the new pieces that remain at or over it. It
        /// stops when no such piece is left. The same top object is returned.
        /// </summary>
        public static GameObject Create(GameObject go)
        {
            var combined = _Create(go);
            if(combined == null)
            {
                return null;
            }

            if(combined.GetComponent<CombinedMesh>().mesh.subMeshCount < 32768)
            {
                return combined;
            }

            List<GameObject> goes = new List<GameObject>();
            goes.Add(combined);

            while (goes.Count > 0)
            {
                List<GameObject> expanded = new List<GameObject>();

                foreach (GameObject goo in goes)
                {
                    // Expand returns the new child objects, plus the object itself first when its
                    // root kept its own submesh.
                    List<GameObject> expands = goo.GetComponent<CombinedMesh>().Expand();
                    foreach (GameObject gooo in expands)
                    {
                        if (gooo.GetComponent<CombinedMesh>().mesh.subMeshCount >= 32768)
                        {
                            expanded.Add(gooo);
                        }
                    }
                }

                goes = expanded;
            }

            return combined;
        }

        /// <summary>
        /// Builds the merged object for go. It filters the mesh filters, builds the node tree,
        /// creates one SubMesh per filter, runs CombineMeshDataJob, then writes one output submesh
        /// per run of equal materials. go itself is left in place.
        /// </summary>
        private static GameObject _Create(GameObject go)
        {
            MeshFilter[] meshFilters = go.GetComponentsInChildren<MeshFilter>();
            //  Return nothing since array is empty
            if (meshFilters.Length == 0)
            {
                // GetComponentsInChildren includes go itself, so null means neither go nor any
                // descendant has a MeshFilter.
                return null;
            }

            //  Dirty hack: remove all leaves with vertexCount = 0
            List<MeshFilter> _meshFilters = new List<MeshFilter>(meshFilters.Length);
            for (int i = 0; i < meshFilters.Length; i++)
            {
                // Meshes with no vertices are dropped here, so they get no SubMesh, no material
                // entries and no mesh id in goMap.
                if (meshFilters[i].sharedMesh.vertexCount > 0)
                {
                    _meshFilters.Add(meshFilters[i]);
                }
            }
            meshFilters = _meshFilters.ToArray();

            // Create result GameObject and CombinedMesh component
            GameObject ret = new GameObject(go.name, typeof(MeshFilter), typeof(MeshRenderer), typeof(CombinedMesh));
            CombinedMesh combine = ret.GetComponent<CombinedMesh>();

            // The new object takes go's parent and local transform, so it sits exactly where go
            // is.
            if (go.transform.parent)
                ret.transform.parent = go.transform.parent;
            ret.transform.localPosition = go.transform.localPosition;
            ret.transform.localRotation = go.transform.localRotation;
            ret.transform.localScale = go.transform.localScale;

            // Setup hierarchy of combined meshes
            combine._nodes = new List<Node>();
            combine._rootId = 0;
            {
                Node root = new Node();
                root.parentId = -1;
                if (go.transform.parent)
                    root.localMatrix = go.transform.parent.localToWorldMatrix.inverse * go.transform.localToWorldMatrix;
                else
                    root.localMatrix = Matrix4x4.identity;
                root.childrenIds = new List<int>();

                //Map gltf nodes to mesh filters
                Dictionary<int, int> goMap = new Dictionary<int, int>(meshFilters.Length);
                for (int i = 0; i < meshFilters.Length; i++)
                {
                    goMap[meshFilters[i].gameObject.GetInstanceID()] = i;
                }

                //Build hierarchy
                Stack<Tuple<Node, GameObject>> stack = new Stack<Tuple<Node, GameObject>>();
                stack.Push(new Tuple<Node, GameObject>(root, go));
                while (stack.Count > 0)
                {
                    Tuple<Node, GameObject> tuple = stack.Pop();
                    Node node = tuple.Item1;
                    GameObject g = tuple.Item2;

                    // The id equals the list position the node will take. A node that is skipped
                    // with continue is never added, so the next popped node reuses the same id.
                    node.id = combine._nodes.Count;
                    node.name = g.name;

                    //Mesh leaf node
                    if (goMap.TryGetValue(g.GetInstanceID(), out int subMeshId))
                    {
                        node.subMeshIds = new List<int> { subMeshId };
                    }
                    else
                    {
                        node.subMeshIds = new List<int>();
                    }

                    //Does it have mesh filters in its children ?
                    MeshFilter[] meshFiltersInChildren = g.GetComponentsInChildren<MeshFilter>();
                    if (meshFiltersInChildren.Length == 0)
                    {
                        continue;
                    }
                    // A subtree whose filters were all dropped as empty, or which has none, is
                    // skipped entirely, together with its children.
                    bool hasMeshFiltersInChildren = false;
                    foreach (MeshFilter mF in meshFiltersInChildren)
                    {
                        int mesh_id = -1;
                        if (goMap.TryGetValue(mF.gameObject.GetInstanceID(), out mesh_id))
                        {
                            hasMeshFiltersInChildren = true;
                            break;
                        }
                    }
                    if (!hasMeshFiltersInChildren)
                    {
                        continue;
                    }

                    //Skip empty parents with no submeshes
                    if (g.transform.childCount == 0 && node.subMeshIds.Count == 0)
                    {
                        continue;
                    }
                    // The parent is already in _nodes, because a node is appended before its
                    // children are pushed.
                    if (node.parentId != -1) combine._nodes[node.parentId].childrenIds.Add(node.id);
                    combine._nodes.Add(node);

                    node.childrenIds = new List<int>(g.transform.childCount);
                    // Children are pushed last to first so the first child pops first, which keeps
                    // node ids in hierarchy order.
                    for (int i = g.transform.childCount - 1; i >= 0; --i)
                    {
                        GameObject c = g.transform.GetChild(i).gameObject;
                        Node n = new Node();
                        n.parentId = node.id;
                        // The child's transform relative to g, computed from world matrices, which
                        // for a direct child equals its local transform.
                        n.localMatrix = g.transform.localToWorldMatrix.inverse * c.transform.localToWorldMatrix;
                        stack.Push(new Tuple<Node, GameObject>(n, c));
                    }
                }
            }


            // Setup SubMeshes
            List<Mesh> meshes = new List<Mesh>(meshFilters.Length);
            combine._subMeshes = new List<SubMesh>(meshFilters.Length);
            List<MeshMaterial> meshMaterials = new List<MeshMaterial>();

            //Mesh vertex/index buffer sizes
            int vertexStart = 0;
            int indexStart = 0;

            for (int m = 0; m < meshFilters.Length; m++)
            {
                MeshFilter meshFilter = meshFilters[m];
                GameObject g = meshFilter.gameObject;
                Mesh mesh = meshFilter.sharedMesh;
                meshes.Add(mesh);

                //Construct submesh descriptor
                SubMesh sub;
                // Same value as the goMap entry for this filter, so node.subMeshIds and _subMeshes
                // agree.
                sub.id = m;
                sub.vertexStart = vertexStart;
                sub.indexStart = indexStart;
                sub.vertexCount = mesh.vertexCount;
                sub.indexCount = 0;

                // One SubMesh covers every source submesh of the mesh. For example, source
                // submeshes of 36 and 12 indices give an indexCount of 48.
                for (int i = 0; i < mesh.subMeshCount; i++)
                {
                    sub.indexCount += (int)mesh.GetIndexCount(i);
                }


                // One material per source submesh slot; an object without a MeshRenderer gets an
                // empty array and adds no material group.
                Material[] materials = GetMaterials(g);

                //Register materials boundaries
                //
                // Group contiguous meshes + submeshes with the same material while we iterate on all submeshes
                // When we change material, a new group of [meshes+submeshes] begins
                // meshMaterials records the last (inclusive) group of contiguous meshes + submeshes with the same material

                for (int j = 0; j < materials.Length; j++)
                {
                    // Materials are compared by instance id, so two distinct Material objects with
                    // identical settings still start separate groups.
                    if (meshMaterials.Any() && meshMaterials.Last().material.GetInstanceID() == materials[j].GetInstanceID())
                    {
                        MeshMaterial matBounds = meshMaterials.Last();
                        meshMaterials[meshMaterials.Count - 1] = new MeshMaterial
                        {
                            material = matBounds.material,
                            meshBegin = matBounds.meshBegin,
                            meshEnd = m,
                            subMeshBegin = matBounds.subMeshBegin,
                            subMeshEnd = j,
                        };
                    }
                    else
                    {
                        meshMaterials.Add(new MeshMaterial
                        {
                            material = materials[j],
                            meshBegin = m,
                            meshEnd = m,
                            subMeshBegin = j,
                            subMeshEnd = j,
                        });
                    }
                }

                //Shift vertex/triangle buffers
                vertexStart += sub.vertexCount;
                indexStart += sub.indexCount;

                combine._subMeshes.Add(sub);
            }

            //Setup combine meshes job
            CombineMeshDataJob combineMeshMeta = new CombineMeshDataJob();
            // Sizes the per-mesh input arrays. Their uninitialized contents are all written in the
            // loop below before the job runs.
            combineMeshMeta.CreateInputArrays(combine._subMeshes.Count);
            for (int i = 0; i < combine._subMeshes.Count; i++)
            {
                SubMesh submesh = combine._subMeshes[i];
                combineMeshMeta.vertexStart[i] = submesh.vertexStart;
                combineMeshMeta.indexStart[i] = submesh.indexStart;
                // Maps each filter's local space into go's local space, matching the new object,
                // which copies go's local transform.
                combineMeshMeta.xform[i] = go.transform.localToWorldMatrix.inverse * meshFilters[i].gameObject.transform.localToWorldMatrix;
                // Positive and negative infinity make the first vertex's min and max replace the
                // starting values in the job.
                combineMeshMeta.bounds[i] = new float3x2(new float3(float.PositiveInfinity), new float3(float.NegativeInfinity));
            }
            // Read-only data for every source mesh; entry i belongs to meshFilters[i], which is
            // the same order as the submeshes.
            combineMeshMeta.meshData = Mesh.AcquireReadOnlyMeshData(meshes);
            Mesh.MeshDataArray writeMeshDataArray = Mesh.AllocateWritableMeshData(1);
            combineMeshMeta.outputMesh = writeMeshDataArray[0];
            // 32-bit indices, because shifted indices in a large merged mesh can exceed the 16-bit
            // range.
            combineMeshMeta.outputMesh.SetIndexBufferParams(indexStart, IndexFormat.UInt32);
            // Only positions (stream 0) and normals (stream 1) are written to the merged mesh; the
            // job fills each stream as a separate Vector3 array.
            combineMeshMeta.outputMesh.SetVertexBufferParams(
                vertexStart,
                new[]
                {
                    new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, stream: 0),
                    new VertexAttributeDescriptor(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3, stream:1),
                });

            //Schedule job
            int innerLoopCount = 4;
            // One Execute per source mesh, in batches of 4. Complete blocks so that the bounds and
            // output buffers can be read below.
            JobHandle jobHandle = combineMeshMeta.Schedule(combine._subMeshes.Count, innerLoopCount);
            jobHandle.Complete();

            //Create and configure combined mesh
            Mesh combinedMesh = new Mesh();
            combinedMesh.name = go.name;

            //Mesh bounds
            float3x2 meshBounds = new float3x2(new float3(float.PositiveInfinity), new float3(float.NegativeInfinity));
            for (int i = 0; i < combine._subMeshes.Count; i++)
            {
                float3x2 subBounds = combineMeshMeta.bounds[i];
                meshBounds.c0 = math.min(meshBounds.c0, subBounds.c0);
                meshBounds.c1 = math.max(meshBounds.c1, subBounds.c1);
            }

            //Recompute submeshes boundaries
            combineMeshMeta.outputMesh.subMeshCount = meshMaterials.Count;
            int firstVertex = 0;
            int firstIndex = 0;
            int vertexCount = 0;
            int indexCount = 0;

            // Walks each group from (meshBegin, subMeshBegin) to (meshEnd, subMeshEnd) through the
            // source submeshes, adding up their index and vertex counts.
            for (int i = 0; i < meshMaterials.Count; ++i)
            {
                MeshMaterial mb = meshMaterials[i];

                float3x2 bounds;

                int meshId = mb.meshBegin;
                int subMeshId = mb.subMeshBegin;
                SubMeshDescriptor subMeshDesc = combineMeshMeta.meshData[meshId].GetSubMesh(subMeshId);
                indexCount += subMeshDesc.indexCount;
                vertexCount += subMeshDesc.vertexCount;
                bounds = combineMeshMeta.bounds[meshId];

                // Steps to the next source submesh and wraps to the next mesh when needed. For
                // example, a group from (0,1) to (1,0) in a two-submesh mesh 0 wraps to (1,0),
                // merges mesh 1's bounds into the group and ends.
                while (meshId != mb.meshEnd || subMeshId != mb.subMeshEnd)
                {
                    subMeshId += 1;
                    if (subMeshId == combineMeshMeta.meshData[meshId].subMeshCount)
                    {
                        meshId += 1;
                        // Stops the walk if the wrap passes the last mesh.
                        if (meshId == meshes.Count)
                            break;

                        subMeshId = 0;

                        float3x2 subBounds = combineMeshMeta.bounds[meshId];
                        bounds.c0 = math.min(bounds.c0, subBounds.c0);
                        bounds.c1 = math.max(bounds.c1, subBounds.c1);
                    }

                    subMeshDesc = combineMeshMeta.meshData[meshId].GetSubMesh(subMeshId);
                    indexCount += subMeshDesc.indexCount;
                    vertexCount += subMeshDesc.vertexCount;
                }

                // Groups are laid out one after another, so each starts where the previous group's
                // indices and vertices ended.
                SubMeshDescriptor consSubMeshDesc = new SubMeshDescriptor(firstIndex, indexCount, MeshTopology.Triangles);
                consSubMeshDesc.firstVertex = firstVertex;
                consSubMeshDesc.vertexCount = vertexCount;
                // Bounds takes a center and a size, so the min and max corners become their
                // midpoint and their difference.
                consSubMeshDesc.bounds = new Bounds((float3)((bounds.c0 + bounds.c1) * 0.5f), (float3)(bounds.c1 - bounds.c0));

                // Recalculation and validation are skipped because bounds are set explicitly and
                // the indices were written by the job.
                combineMeshMeta.outputMesh.SetSubMesh(i, consSubMeshDesc, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds);

                firstIndex += indexCount;
                firstVertex += vertexCount;
                vertexCount = 0;
                indexCount = 0;
            }

            //End job : finalize combined mesh and configure subMeshes
            Mesh.ApplyAndDisposeWritableMeshData(writeMeshDataArray, new[] { combinedMesh }, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds);
            // Set after applying, since the apply flags tell Unity not to recompute bounds.
            combinedMesh.bounds = new Bounds((float3)((meshBounds.c0 + meshBounds.c1) * 0.5f), (float3)(meshBounds.c1 - meshBounds.c0));

            // meshData and bounds are released here; vertexStart, indexStart and xform carry
            // DeallocateOnJobCompletion and are freed when the job finishes.
            combineMeshMeta.meshData.Dispose();
            combineMeshMeta.bounds.Dispose();

            combine.mesh = combinedMesh;


            //Configure result GameObject
            MeshFilter ret_mf = ret.GetComponent<MeshFilter>();
            MeshRenderer ret_mr = ret.GetComponent<MeshRenderer>();

            ret_mf.sharedMesh = combinedMesh;

            
            Material[] mats = new Material[meshMaterials.Count];
            for (int i = 0; i < meshMaterials.Count; ++i)
            {
                mats[i] = meshMaterials[i].material;
                // These are the same Material objects the source renderers use, so the flag is set
                // on them as well.
                mats[i].hideFlags = HideFlags.DontSaveInEditor;
            }
            ret_mr.sharedMaterials = mats;

            return ret;
        }

        /// <summary>
        /// The renderer's first shared material, or null when the object has no MeshRenderer.
        /// </summary>
        private static Material GetMaterial(GameObject go)
        {
            MeshRenderer meshRenderer = go.GetComponent<MeshRenderer>();
            if (!meshRenderer)
            {
                return null;
            }
            return meshRenderer.sharedMaterial;
        }

        /// <summary>
        /// Returns an empty array, not null, when there is no MeshRenderer, so callers can loop
        /// over the result without a check.
        /// </summary>
        private static Material[] GetMaterials(GameObject go)
        {
            MeshRenderer meshRenderer = go.GetComponent<MeshRenderer>();
            if (!meshRenderer)
            {
                return new Material[0];
            }
            return meshRenderer.sharedMaterials;
        }

        /// <summary>
        /// Quantities derived per node by ComputeNodeExtras: depth from the root, a vertex range in
        /// the merged mesh and a bounding box.
        /// </summary>
        public struct NodeExtra
        {
            public int id;
            public int depth;
            public int vertexStart;
            public int vertexCount;
            public Bounds bounds;
        }

        /// <summary>
        /// Burst job in which Execute(i) copies source mesh i into the merged buffers at its own
        /// vertex and index offsets. Different meshes write disjoint ranges of the shared output,
        /// so the parallel calls do not overlap.
        /// </summary>
        [BurstCompile]
        private struct CombineMeshDataJob : IJobParallelFor
        {
            [ReadOnly] public Mesh.MeshDataArray meshData;
            public Mesh.MeshData outputMesh;

            [DeallocateOnJobCompletion, ReadOnly] public NativeArray<int> vertexStart;
            [DeallocateOnJobCompletion, ReadOnly] public NativeArray<int> indexStart;
            [DeallocateOnJobCompletion, ReadOnly] public NativeArray<float4x4> xform;
            /// <summary>
            /// Per-mesh min and max corners. The caller seeds them with infinities, and the job
            /// widens them with every transformed vertex.
            /// </summary>
            public NativeArray<float3x2> bounds;

            //Pseudo-private
            [NativeDisableContainerSafetyRestriction] private NativeArray<float3> tempVertices;
            [NativeDisableContainerSafetyRestriction] private NativeArray<float3> tempNormals;

            public void CreateInputArrays(int meshCount)
            {
                // Uninitialized for speed; the caller writes every slot before scheduling.
                vertexStart = new NativeArray<int>(meshCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                indexStart = new NativeArray<int>(meshCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                xform = new NativeArray<float4x4>(meshCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                bounds = new NativeArray<float3x2>(meshCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            }

            public void Execute(int index)
            {
                Mesh.MeshData data = meshData[index];

                int vertexCount = data.vertexCount;
                float4x4 matrix = xform[index];
                // Normals use the inverse transpose so that they stay perpendicular to surfaces
                // under non-uniform scale.
                float4x4 normalMatrix = math.transpose(math.inverse(matrix));
                int firstVertex = vertexStart[index];

                // Reallocates only when the buffer is missing or shorter than this mesh, disposing
                // the old buffer first.
                if (!tempVertices.IsCreated || tempVertices.Length < vertexCount)
                {

                    if (tempVertices.IsCreated)
                    {
                        tempVertices.Dispose();
                    }
                    tempVertices = new NativeArray<float3>(vertexCount, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                }

                if (!tempNormals.IsCreated || tempNormals.Length < vertexCount)
                {

                    if (tempNormals.IsCreated)
                    {
                        tempNormals.Dispose();
                    }
                    tempNormals = new NativeArray<float3>(vertexCount, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                }

                // float3 and Vector3 share the same three-float layout, so the scratch arrays can
                // be filled through a reinterpreted view.
                data.GetVertices(tempVertices.Reinterpret<Vector3>());
                data.GetNormals(tempNormals.Reinterpret<Vector3>());

                // The merged streams; this mesh's vertices go at firstVertex onward.
                NativeArray<Vector3> vertexBuffer = outputMesh.GetVertexData<Vector3>();
                NativeArray<Vector3> normalBuffer = outputMesh.GetVertexData<Vector3>(1);

                float3x2 bound = bounds[index];
                for (int i = 0; i < vertexCount; ++i)
                {
                    float3 v = tempVertices[i];
                    v = math.mul(matrix, new float4(v, 1)).xyz;
                    vertexBuffer[i + firstVertex] = v;

                    float3 n = tempNormals[i];
                    // Normals use the inverse transpose, and a w of 0 drops the translation.
                    // The result is renormalized because a non-unit scale changes its length.
                    n = math.normalize(math.mul(normalMatrix, new float4(n, 0)).xyz);
                    normalBuffer[i + firstVertex] = n;

                    bound.c0 = math.min(bound.c0, v);
                    bound.c1 = math.max(bound.c1, v);
                }
                bounds[index] = bound;

                int firstIndex = indexStart[index];
                int indexCount = 0;
                // Adds up all source submeshes and copies that many indices from the start of the
                // source index buffer.
                for (int i = 0; i < data.subMeshCount; ++i)
                {
                    indexCount += data.GetSubMesh(i).indexCount;
                }

                NativeArray<uint> combinedIndexBuffer = outputMesh.GetIndexData<uint>();
                // Handles both 16-bit and 32-bit source indices. Each index is shifted into the
                // merged vertex range; for example, with firstVertex 100, a source index of 5
                // becomes 105.
                if (data.indexFormat == IndexFormat.UInt16)
                {
                    NativeArray<ushort> indexBuffer = data.GetIndexData<ushort>();
                    for (int i = 0; i < indexCount; ++i)
                    {
                        combinedIndexBuffer[i + firstIndex] = (uint)(firstVertex + indexBuffer[i]);
                    }
                }
                else
                {
                    NativeArray<uint> indexBuffer = data.GetIndexData<uint>();
                    for (int i = 0; i < indexCount; ++i)
                    {
                        combinedIndexBuffer[i + firstIndex] = (uint)(firstVertex + indexBuffer[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Splits this object by the root's direct children. A root submesh stays on this
        /// GameObject in a new one-node CombinedMesh, and each child branch becomes a new child
        /// object with its own mesh and CombinedMesh. The old MeshFilter, MeshRenderer and this
        /// component are destroyed.
        /// </summary>
        public virtual List<GameObject> Expand()
        {
            //Only leafs contain actual meshes so we return an empty List to prevent the tree from growing
            if (isLeaf())
            {
                return new List<GameObject>();
            }

            Node root = _nodes[_rootId];

            // This component itself; it is destroyed at the end, once the replacement components
            // exist.
            CombinedMesh combinedMesh = gameObject.GetComponent<CombinedMesh>();

            MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
            // The renderer settings are read before the renderer is destroyed, so they can be
            // copied onto every piece.
            Material[] materials = meshRenderer.sharedMaterials;
            UnityEngine.Rendering.ShadowCastingMode shadowCastingMode = meshRenderer.shadowCastingMode;
            bool receiveShadows = meshRenderer.receiveShadows;

            // Removed so that the pieces can install their own filter and renderer; this object
            // gets them back further down if it keeps the root submesh.
            DestroyImmediate(gameObject.GetComponent<MeshFilter>());
            DestroyImmediate(gameObject.GetComponent<MeshRenderer>());

            // One output for the root's own submesh, if there is one, plus one per child branch;
            // all per-output arrays and lists use this count.
            int goCount = (root.subMeshIds.Count > 0 ? 1 : 0) + root.childrenIds.Count;
            List<CombinedMesh> combines = new List<CombinedMesh>(goCount);
            List<GameObject> goes = new List<GameObject>(goCount);
            ExpandMeshDataJob expandMeshMeta = new ExpandMeshDataJob();
            expandMeshMeta.CreateOutputArrays(goCount);

            // The root's first submesh moves to a fresh component on this same object with ids
            // reset to 0. It keeps the identity transform because its vertices are already in this
            // object's space.
            if (root.subMeshIds.Count > 0)
            {
                SubMesh rooSubMesh = _subMeshes[root.subMeshIds[0]];
                CombinedMesh myCombineMesh = gameObject.AddComponent<CombinedMesh>();
                myCombineMesh._rootId = 0;
                myCombineMesh._nodes = new List<Node>(1);
                Node myRoot = new Node();
                myRoot.id = 0;
                myRoot.parentId = -1;
                myRoot.childrenIds = new List<int>();
                myRoot.name = root.name;
                myRoot.localMatrix = root.localMatrix;
                myRoot.subMeshIds = new List<int> { 0 };
                myCombineMesh._nodes.Add(myRoot);
                myCombineMesh._subMeshes = new List<SubMesh>(1);
                SubMesh myRootSubMesh = new SubMesh();
                myRootSubMesh.id = 0;
                myRootSubMesh.indexStart = 0;
                myRootSubMesh.indexCount = rooSubMesh.indexCount;
                myRootSubMesh.vertexStart = 0;
                myRootSubMesh.vertexCount = rooSubMesh.vertexCount;
                myCombineMesh._subMeshes.Add(myRootSubMesh);

                int m = combines.Count;
                expandMeshMeta.vertexStart[m] = rooSubMesh.vertexStart;
                expandMeshMeta.vertexCount[m] = rooSubMesh.vertexCount;
                expandMeshMeta.indexStart[m] = rooSubMesh.indexStart;
                expandMeshMeta.indexCount[m] = rooSubMesh.indexCount;
                expandMeshMeta.xform[m] = Matrix4x4.identity;
                expandMeshMeta.bounds[m] = new float3x2(new float3(float.PositiveInfinity), new float3(float.NegativeInfinity));

                combines.Add(myCombineMesh);
                goes.Add(gameObject);
            }

            for (int i = 0; i < root.childrenIds.Count; i++)
            {
                // CloneBranch returns the branch's nodes renumbered from 0 and the interval of
                // submesh ids it covers.
                var tuple = CloneBranch(root.childrenIds[i]);
                GameObject go = new GameObject(tuple.Item1[0].name, typeof(MeshFilter), typeof(MeshRenderer), typeof(CombinedMesh));
                go.transform.parent = gameObject.transform;
                // The new object is placed by the branch root's local matrix under this object,
                // decomposed as in Node.Transform.
                go.transform.localPosition = tuple.Item1[0].localMatrix.GetColumn(3);
                go.transform.localRotation = tuple.Item1[0].localMatrix.rotation;
                go.transform.localScale = tuple.Item1[0].localMatrix.lossyScale;
                CombinedMesh combine = go.GetComponent<CombinedMesh>();

                combine._rootId = 0;
                combine._nodes = tuple.Item1;

                Interval interval = tuple.Item2;

                // An interval start of -1 means the branch has no submeshes, so its slice is empty
                // and starts at 0.
                int indexStart = interval.start != -1 ? _subMeshes[interval.start].indexStart : 0;
                int indexCount = 0;
                int vertexStart = interval.start != -1 ? _subMeshes[interval.start].vertexStart : 0;
                int vertexCount = 0;
                // The branch's slice starts at its lowest submesh and spans the summed counts of
                // interval.count consecutive submeshes.
                for (int j = 0; j < interval.count; j++)
                {
                    indexCount += _subMeshes[interval.start + j].indexCount;
                    vertexCount += _subMeshes[interval.start + j].vertexCount;
                }

                combine._subMeshes = new List<SubMesh>(interval.count);
                for (int j = 0; j < interval.count; ++j)
                {
                    SubMesh submesh = _subMeshes[interval.start + j];
                    SubMesh outSubMesh;
                    outSubMesh.id = combine._subMeshes.Count; //Reset id
                    // Offsets are rebased to the slice start. For example, a submesh at index 120
                    // in a slice starting at 96 moves to 24.
                    outSubMesh.indexStart = submesh.indexStart - indexStart;
                    outSubMesh.indexCount = submesh.indexCount;
                    outSubMesh.vertexStart = submesh.vertexStart - vertexStart;
                    outSubMesh.vertexCount = submesh.vertexCount;
                    combine._subMeshes.Add(outSubMesh);
                }

                int c = combines.Count;
                expandMeshMeta.vertexStart[c] = vertexStart;
                expandMeshMeta.vertexCount[c] = vertexCount;
                expandMeshMeta.indexStart[c] = indexStart;
                expandMeshMeta.indexCount[c] = indexCount;
                // Vertices are in this object's space; the inverse of the branch's local matrix
                // brings them into the new child object's space, matching the transform set above.
                expandMeshMeta.xform[c] = tuple.Item1[0].localMatrix.inverse;
                expandMeshMeta.bounds[c] = new float3x2(new float3(float.PositiveInfinity), new float3(float.NegativeInfinity));

                combines.Add(combine);
                goes.Add(go);
            }

            //Setup expansion job
            expandMeshMeta.meshData = Mesh.AcquireReadOnlyMeshData(mesh);
            // One writable mesh per output, each sized from the slice counts just computed.
            expandMeshMeta.outputMeshes = Mesh.AllocateWritableMeshData(goCount);
            for (int i = 0; i < goCount; ++i)
            {
                expandMeshMeta.outputMeshes[i].SetIndexBufferParams(expandMeshMeta.indexCount[i], IndexFormat.UInt32);
                expandMeshMeta.outputMeshes[i].SetVertexBufferParams(
                    expandMeshMeta.vertexCount[i],
                    new[]
                    {
                    new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, stream: 0),
                    new VertexAttributeDescriptor(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3, stream:1),
                    });
            }

            //Schedule job
            int innerLoopCount = 1;
            // One Execute per output mesh; Complete blocks before the results are read.
            JobHandle expandJobHandle = expandMeshMeta.Schedule(goCount, innerLoopCount);
            expandJobHandle.Complete();

            //End job
            List<Mesh> expandedMeshes = new List<Mesh>(goCount);
            List<Bounds> expandedBounds = new List<Bounds>(goCount);
            // The source mesh's submeshes decide which materials each piece receives.
            Mesh.MeshData meshData = expandMeshMeta.meshData[0];
            List<List<Material>> expandedMatInLists = new List<List<Material>>(goCount);
            for (int i = 0; i < goCount; ++i)
            {
                Mesh.MeshData outData = expandMeshMeta.outputMeshes[i];

                Mesh outMesh = new Mesh();
                outMesh.name = combines[i]._nodes[0].name;

                List<Material> subMatIn = new List<Material>();

                int firstVertex = expandMeshMeta.vertexStart[i];
                int firstIndex = expandMeshMeta.indexStart[i];
                int vertexCount = expandMeshMeta.vertexCount[i];
                int indexCount = expandMeshMeta.indexCount[i];

                // The first pass only selects the materials of source submeshes whose index range
                // overlaps the slice, so subMeshCount can be set before any SetSubMesh call. For
                // example, slice 48-95 overlaps a source submesh at 0-59 but not one starting at
                // 96.
                for (int j = 0; j < meshData.subMeshCount; j++)
                {
                    SubMeshDescriptor outSubmesh = meshData.GetSubMesh(j);
                    if (outSubmesh.indexStart >= firstIndex + indexCount || outSubmesh.indexStart + outSubmesh.indexCount <= firstIndex)
                    {
                        continue;
                    }
                    SubMeshDescriptor outSubmeshDesc = new SubMeshDescriptor(firstIndex, indexCount, MeshTopology.Triangles);
                    outSubmeshDesc.firstVertex = math.max(outSubmesh.firstVertex, firstVertex);
                    int vertexEnd = math.min(outSubmesh.firstVertex + outSubmesh.vertexCount, firstVertex + vertexCount);
                    outSubmeshDesc.vertexCount = vertexEnd - outSubmeshDesc.firstVertex;

                    outSubmeshDesc.indexStart = math.max(outSubmesh.indexStart, firstIndex);
                    int indexEnd = math.min(outSubmesh.indexStart + outSubmesh.indexCount, firstIndex + indexCount);
                    outSubmeshDesc.indexCount = indexEnd - outSubmeshDesc.indexStart;

                    // materials comes from this object's renderer, indexed by source submesh.
                    subMatIn.Add(materials[j]);
                }

                outData.subMeshCount = subMatIn.Count;
                int subMeshIndex = 0;

                // The second pass clips each overlapping source submesh to the slice and rebases
                // it. For example, source indices 0-59 against slice 48-95 give indexStart 0 and
                // indexCount 12.
                for (int j = 0; j < meshData.subMeshCount; j++)
                {
                    SubMeshDescriptor outSubmesh = meshData.GetSubMesh(j);
                    if (outSubmesh.indexStart >= firstIndex + indexCount || outSubmesh.indexStart + outSubmesh.indexCount <= firstIndex)
                    {
                        continue;
                    }
                    SubMeshDescriptor outSubmeshDesc = new SubMeshDescriptor(firstIndex, indexCount, MeshTopology.Triangles);
                    outSubmeshDesc.firstVertex = math.max(outSubmesh.firstVertex, firstVertex);
                    int vertexEnd = math.min(outSubmesh.firstVertex + outSubmesh.vertexCount, firstVertex + vertexCount);
                    outSubmeshDesc.vertexCount = vertexEnd - outSubmeshDesc.firstVertex;

                    outSubmeshDesc.indexStart = math.max(outSubmesh.indexStart, firstIndex);
                    int indexEnd = math.min(outSubmesh.indexStart + outSubmesh.indexCount, firstIndex + indexCount);
                    outSubmeshDesc.indexCount = indexEnd - outSubmeshDesc.indexStart;

                    outSubmeshDesc.firstVertex -= firstVertex;
                    outSubmeshDesc.indexStart -= firstIndex;
                    // Each piece submesh gets the bounds of the whole piece, not of its own
                    // clipped range.
                    float3x2 subBounds = expandMeshMeta.bounds[i];
                    outSubmeshDesc.bounds = new Bounds((float3)((subBounds.c0 + subBounds.c1) * 0.5f), (float3)(subBounds.c1 - subBounds.c0));
                    outData.SetSubMesh(subMeshIndex, outSubmeshDesc, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds);
                    subMeshIndex++;
                }

                expandedMatInLists.Add(subMatIn);

                float3x2 outBounds = expandMeshMeta.bounds[i];
                expandedBounds.Add(new Bounds((float3)((outBounds.c0 + outBounds.c1) * 0.5f), (float3)(outBounds.c1 - outBounds.c0)));
                expandedMeshes.Add(outMesh);
                combines[i].mesh = outMesh;
            }

            // Bounds are assigned after applying because the flags tell Unity not to recalculate
            // them.
            Mesh.ApplyAndDisposeWritableMeshData(expandMeshMeta.outputMeshes, expandedMeshes, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds);
            for (int i = 0; i < goCount; i++)
            {
                expandedMeshes[i].bounds = expandedBounds[i];
            }

            // xform is freed by DeallocateOnJobCompletion; the remaining arrays are released here.
            expandMeshMeta.meshData.Dispose();
            expandMeshMeta.bounds.Dispose();
            expandMeshMeta.vertexStart.Dispose();
            expandMeshMeta.vertexCount.Dispose();
            expandMeshMeta.indexStart.Dispose();
            expandMeshMeta.indexCount.Dispose();

            //Configure result GameObject
            for (int i = 0; i < goCount; ++i)
            {
                // Unity's object-to-bool conversion makes this true when the component is absent.
                // That is the case for this object, whose filter and renderer were destroyed
                // above.
                if (goes[i].GetComponent<MeshFilter>() == false)
                {
                    goes[i].AddComponent<MeshFilter>();
                }
                if (goes[i].GetComponent<MeshRenderer>() == false)
                {
                    goes[i].AddComponent<MeshRenderer>();
                }
                MeshFilter mf = goes[i].GetComponent<MeshFilter>();
                MeshRenderer mr = goes[i].GetComponent<MeshRenderer>();

                mf.sharedMesh = combines[i].mesh;

                List<Material> mats = expandedMatInLists[i];
                foreach (Material material in mats)
                {
                    material.hideFlags = HideFlags.DontSaveInEditor;
                }
                mr.sharedMaterials = mats.ToArray();
                // Every piece copies the shadow settings of the renderer that was destroyed.
                mr.shadowCastingMode = shadowCastingMode;
                mr.receiveShadows = receiveShadows;
            }

            if (combinedMesh)
            {
                DestroyImmediate(combinedMesh);
            }

            // The first entry is this GameObject when the root kept its own submesh; the rest are
            // the new child objects.
            return goes;
        }

        /// <summary>
        /// Expands depth-first until every object reached holds a leaf CombinedMesh. Pieces
        /// returned by Expand are pushed and expanded in turn.
        /// </summary>
        public virtual void ExpandAll()
        {
            Stack<GameObject> stack = new Stack<GameObject>();
            stack.Push(gameObject);
            while (stack.Count > 0)
            {
                GameObject g = stack.Pop();
                CombinedMesh combinedMesh = g.GetComponent<CombinedMesh>();
                // Objects returned by Expand carry a CombinedMesh; this check only skips an object
                // that has none.
                if (combinedMesh == null) continue;

                if (!combinedMesh.isLeaf())
                {
                    List<GameObject> children = g.GetComponent<CombinedMesh>().Expand();
                    foreach (GameObject child in children)
                    {
                        stack.Push(child);
                    }
                    continue;
                }
            }
        }

        /// <summary>
        /// Estimates the merged submesh count by counting material changes across all CombinedMesh
        /// renderers in hierarchy order. For example, the sequence A, A, B, A counts 3. Merging is
        /// refused with a warning when the count reaches 32768.
        /// </summary>
        public static GameObject Combine(GameObject go)
        {

            CombinedMesh[] combinedMeshes = go.GetComponentsInChildren<CombinedMesh>();
            // With nothing to merge, go is returned unchanged.
            if (combinedMeshes.Length == 0)
            {
                return go;
            }

            //Count different materials (find better way to do this)
            int newSubMeshCount = 0;
            Material lastMat = null;
            foreach (CombinedMesh combine in combinedMeshes)
            {
                MeshRenderer mr = combine.gameObject.GetComponent<MeshRenderer>();
                if (mr == null) continue;

                foreach (Material material in mr.sharedMaterials)
                {
                    if (lastMat == null)
                    {
                        lastMat = material;
                        ++newSubMeshCount;
                    }
                    else if (material.GetInstanceID() != lastMat.GetInstanceID())
                    {
                        lastMat = material;
                        ++newSubMeshCount;
                    }

                }
            }

            //Prevent combine if subMeshCount >= 2^15
            if(newSubMeshCount >= 32768)
            {
                Debug.LogWarning("ERROR CombinedMesh : subMeshCount limited to 32768");
                return go;
            }

            //IF ALL FINE
            return _Combine(go);
        }

        /// <summary>
        /// Builds one new object from go's hierarchy. It copies the trees and submeshes of
        /// CombinedMesh descendants and, when mergeAll is true, also takes plain mesh filters. It
        /// then runs CombineMeshDataJob over the collected meshes, groups neighbouring submeshes
        /// with the same material, and destroys go.
        /// </summary>
        private static GameObject _Combine(GameObject go, bool mergeAll = true)
        {
            if (go.GetComponentsInChildren<CombinedMesh>().Length == 0)
            {
                return go;
            }

            // Create result GameObject and CombinedMesh component
            GameObject ret = new GameObject(go.name, typeof(MeshFilter), typeof(MeshRenderer), typeof(CombinedMesh));

            if (go.transform.parent)
                ret.transform.parent = go.transform.parent;
            ret.transform.localPosition = go.transform.localPosition;
            ret.transform.localRotation = go.transform.localRotation;
            ret.transform.localScale = go.transform.localScale;

            CombinedMesh combine = ret.GetComponent<CombinedMesh>();
            combine._rootId = 0;
            combine._nodes = new List<Node>();
            combine._subMeshes = new List<SubMesh>();

            // Setup hierarchy of combined meshes + 
            // Flatten hierarchy with mesh filters in leaves
            List<MeshFilter> meshFilters = new List<MeshFilter>();
            {
                Node root = new Node();
                root.parentId = -1;

                Stack<Tuple<Node, GameObject>> stack = new Stack<Tuple<Node, GameObject>>();
                stack.Push(new Tuple<Node, GameObject>(root, go));
                while (stack.Count > 0)
                {
                    Tuple<Node, GameObject> tuple = stack.Pop();
                    Node node = tuple.Item1;
                    GameObject g = tuple.Item2;

                    // As in _Create, the id equals the list position the node would take; objects
                    // that are not added leave the id free for the next one.
                    node.id = combine._nodes.Count;
                    node.name = g.name;
                    node.subMeshIds = new List<int>();

                    CombinedMesh combinedChild = g.GetComponent<CombinedMesh>();
                    // A child CombinedMesh's tree is copied with ids offset by the current node
                    // count. Its root is attached to this node's parent in place of this node. For
                    // example, with 3 nodes already present, child node 2 with parent 0 becomes
                    // node 5 with parent 3.
                    if (combinedChild)
                    {
                        //Compute offset to merge uints
                        int nodeCount = combine._nodes.Count;
                        int subMeshCount = combine._subMeshes.Count;
                        // New data starts where the last SubMesh ends. For example, a last SubMesh
                        // at vertex 100 with 20 vertices gives a vertex offset of 120.
                        int vertexOffset = combine._subMeshes.Count == 0 ? 0 : combine._subMeshes.Last().vertexStart + combine._subMeshes.Last().vertexCount;
                        int indexOffset = combine._subMeshes.Count == 0 ? 0 : combine._subMeshes.Last().indexStart + combine._subMeshes.Last().indexCount;

                        foreach (var n in combinedChild._nodes)
                        {
                            Node newNode = new Node();
                            newNode.name = n.name;
                            newNode.id = n.id + nodeCount;
                            newNode.parentId = (n.parentId == -1 || n.parentId == n.id) ? node.parentId : n.parentId + nodeCount;
                            // The parent must already be in _nodes, which holds when the child's
                            // nodes are listed parent first.
                            if (newNode.parentId != -1) combine._nodes[newNode.parentId].childrenIds.Add(newNode.id);
                            newNode.childrenIds = new List<int>();
                            newNode.localMatrix = n.localMatrix;
                            // Only the first submesh id is carried over, shifted by the number of
                            // submeshes already present.
                            newNode.subMeshIds = n.subMeshIds.Count == 0 ? new List<int>() : new List<int> { n.subMeshIds[0] + subMeshCount };
                            combine._nodes.Add(newNode);
                        }

                        foreach (var m in combinedChild._subMeshes)
                        {
                            SubMesh subMesh;
                            subMesh.id = m.id + subMeshCount;
                            subMesh.vertexStart = m.vertexStart + vertexOffset;
                            subMesh.indexStart = m.indexStart + indexOffset;
                            subMesh.vertexCount = m.vertexCount;
                            subMesh.indexCount = m.indexCount;
                            combine._subMeshes.Add(subMesh);
                        }

                        // The filter joins the job only when the child has a mesh; its SubMesh
                        // entries above are added either way.
                        if (combinedChild.mesh)
                        {
                            meshFilters.Add(g.GetComponent<MeshFilter>());
                        }
                    }
                    else if ((!combinedChild && g.GetComponent<MeshFilter>()) & mergeAll)
                    {
                        Mesh mesh = g.GetComponent<MeshFilter>().sharedMesh;

                        if (mesh)
                        {
                            //Could be done with parameter instead of calculous
                            int nodeCount = combine._nodes.Count;
                            int subMeshCount = combine._subMeshes.Count;
                            int vertexOffset = combine._subMeshes.Count == 0 ? 0 : combine._subMeshes.Last().vertexStart + combine._subMeshes.Last().vertexCount;
                            int indexOffset = combine._subMeshes.Count == 0 ? 0 : combine._subMeshes.Last().indexStart + combine._subMeshes.Last().indexCount;

                            for (int i = 0; i < mesh.subMeshCount; ++i)
                            {
                                SubMeshDescriptor subMeshDescriptor = mesh.GetSubMesh(i);
                                SubMesh subMesh;
                                subMesh.id = i + subMeshCount;
                                subMesh.vertexStart = subMeshDescriptor.firstVertex + vertexOffset;
                                subMesh.indexStart = subMeshDescriptor.indexStart + indexOffset;
                                subMesh.vertexCount = subMeshDescriptor.vertexCount;
                                subMesh.indexCount = subMeshDescriptor.indexCount;
                                combine._subMeshes.Add(subMesh);
                            }
                            meshFilters.Add(g.GetComponent<MeshFilter>());

                            //Register node
                            if (node.parentId != -1) combine._nodes[node.parentId].childrenIds.Add(node.id);
                            node.localMatrix = Matrix4x4.TRS(g.transform.localPosition, g.transform.localRotation, g.transform.localScale);
                            // The node points at the first of the SubMesh entries just added for
                            // this mesh.
                            node.subMeshIds = new List<int> { subMeshCount };
                            node.childrenIds = new List<int>(g.transform.childCount);
                            combine._nodes.Add(node);
                        }
                    }
                    else if (g.transform.childCount > 0)
                    {
                        if (node.parentId != -1) combine._nodes[node.parentId].childrenIds.Add(node.id);
                        node.localMatrix = Matrix4x4.TRS(g.transform.localPosition, g.transform.localRotation, g.transform.localScale);
                        node.childrenIds = new List<int>(g.transform.childCount);
                        combine._nodes.Add(node);
                    }

                    // Children are pushed last to first so they pop in hierarchy order, each one
                    // parented to this node's id.
                    for (int i = g.transform.childCount - 1; i >= 0; --i)
                    {
                        GameObject c = g.transform.GetChild(i).gameObject;
                        Node n = new Node();
                        n.parentId = node.id;

                        stack.Push(new Tuple<Node, GameObject>(n, c));
                    }
                }
            }



            // Setup SubMeshes
            List<Mesh> meshes = new List<Mesh>(meshFilters.Count);

            //Mesh vertex/triangle buffer sizes
            int vertexStart = 0;
            int indexStart = 0;
            // meshes is in meshFilters order, so job index i, meshData[i] and meshFilters[i] all
            // refer to the same object.
            for (int m = 0; m < meshFilters.Count; m++)
            {
                MeshFilter meshFilter = meshFilters[m];
                GameObject g = meshFilter.gameObject;
                Mesh mesh = meshFilter.sharedMesh;
                meshes.Add(mesh);
            }

            //Setup combine meshes job
            CombineMeshDataJob combineMeshMeta = new CombineMeshDataJob();
            combineMeshMeta.CreateInputArrays(meshFilters.Count);

            for (int i = 0; i < meshFilters.Count; i++)
            {
                MeshFilter meshFilter = meshFilters[i];
                GameObject g = meshFilter.gameObject;
                Mesh mesh = meshFilter.sharedMesh;

                combineMeshMeta.vertexStart[i] = vertexStart;
                combineMeshMeta.indexStart[i] = indexStart;
                // Maps each object's local space into go's local space, matching the new object,
                // which copies go's local transform.
                combineMeshMeta.xform[i] = go.transform.localToWorldMatrix.inverse * g.transform.localToWorldMatrix;

                vertexStart += mesh.vertexCount;
                // The index total covers every source submesh, matching how the job counts the
                // indices it copies.
                for (int j = 0; j < mesh.subMeshCount; j++)
                {
                    indexStart += (int)mesh.GetIndexCount(j);
                }

                combineMeshMeta.bounds[i] = new float3x2(new float3(float.PositiveInfinity), new float3(float.NegativeInfinity));
            }

            combineMeshMeta.meshData = Mesh.AcquireReadOnlyMeshData(meshes);
            Mesh.MeshDataArray writeMeshDataArray = Mesh.AllocateWritableMeshData(1);
            combineMeshMeta.outputMesh = writeMeshDataArray[0];
            combineMeshMeta.outputMesh.SetIndexBufferParams(indexStart, IndexFormat.UInt32);
            combineMeshMeta.outputMesh.SetVertexBufferParams(
                vertexStart,
                new[]
                {
                    new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, stream: 0),
                    new VertexAttributeDescriptor(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3, stream:1),
                });

            //Schedule job
            int innerLoopCount = 4;
            JobHandle jobHandle = combineMeshMeta.Schedule(meshFilters.Count, innerLoopCount);
            jobHandle.Complete();

            //Create and configure combined mesh
            Mesh combinedMesh = new Mesh();
            combinedMesh.name = go.name;

            //Mesh bounds
            float3x2 meshBounds = new float3x2(new float3(float.PositiveInfinity), new float3(float.NegativeInfinity));
            for (int i = 0; i < meshFilters.Count; ++i)
            {
                float3x2 subBounds = combineMeshMeta.bounds[i];
                meshBounds.c0 = math.min(meshBounds.c0, subBounds.c0);
                meshBounds.c1 = math.max(meshBounds.c1, subBounds.c1);
            }

            //Configure mesh & update submesh informations
            List<Material> matInLists = new List<Material>();
            List<SubMeshDescriptor> subMeshDescs = new List<SubMeshDescriptor>();

            int firstVertex = 0;
            int firstIndex = 0;
            int vertexCount = 0;
            int indexCount = 0;

            //Group subsequent submeshes with same material for optimisation
            for (int i = 0; i < meshFilters.Count; ++i)
            {
                // Each mesh filter here must have a MeshRenderer with a material for every submesh
                // slot, since materials[j] is read for each j.
                Material[] materials = meshFilters[i].gameObject.GetComponent<MeshRenderer>().sharedMaterials;

                for (int j = 0; j < combineMeshMeta.meshData[i].subMeshCount; j++)
                {
                    SubMeshDescriptor subMeshDesc = combineMeshMeta.meshData[i].GetSubMesh(j);
                    Material mat = materials[j];
                    indexCount = subMeshDesc.indexCount;
                    vertexCount = subMeshDesc.vertexCount;


                    if (matInLists.Any() && matInLists.Last().GetInstanceID() == mat.GetInstanceID())
                    {
                        SubMeshDescriptor last = subMeshDescs.Last();
                        last.indexCount += indexCount;
                        last.vertexCount += vertexCount;
                        float3x2 subBounds = combineMeshMeta.bounds[i];
                        subBounds.c0 = math.min(last.bounds.min, subBounds.c0);
                        subBounds.c1 = math.max(last.bounds.max, subBounds.c1);
                        last.bounds = new Bounds((float3)((subBounds.c0 + subBounds.c1) * 0.5f), (float3)(subBounds.c1 - subBounds.c0));
                        subMeshDescs[subMeshDescs.Count - 1] = last;

                        firstIndex += indexCount;
                        firstVertex += vertexCount;

                        indexCount = last.indexCount;
                        vertexCount = last.vertexCount;
                    }
                    else
                    {
                        SubMeshDescriptor SubMeshDesc = new SubMeshDescriptor(firstIndex, indexCount, MeshTopology.Triangles);
                        SubMeshDesc.firstVertex = firstVertex;
                        SubMeshDesc.vertexCount = vertexCount;
                        // A new descriptor takes the bounds of its whole source mesh.
                        float3x2 subBounds = combineMeshMeta.bounds[i];
                        SubMeshDesc.bounds = new Bounds((float3)((subBounds.c0 + subBounds.c1) * 0.5f), (float3)(subBounds.c1 - subBounds.c0));

                        matInLists.Add(materials[j]);
                        subMeshDescs.Add(SubMeshDesc);

                        firstVertex += vertexCount;
                        firstIndex += indexCount;

                        indexCount = 0;
                        vertexCount = 0;
                    }


                }
            }

            // Must be set before the SetSubMesh calls below.
            combineMeshMeta.outputMesh.subMeshCount = subMeshDescs.Count;

            for (int i = 0; i < subMeshDescs.Count; i++)
            {
                combineMeshMeta.outputMesh.SetSubMesh(i, subMeshDescs[i], MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds);
            }

            //End job : finalize combined mesh and configure subMeshes
            Mesh.ApplyAndDisposeWritableMeshData(writeMeshDataArray, new[] { combinedMesh }, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds);
            combinedMesh.bounds = new Bounds((float3)((meshBounds.c0 + meshBounds.c1) * 0.5f), (float3)(meshBounds.c1 - meshBounds.c0));

            combineMeshMeta.meshData.Dispose();
            combineMeshMeta.bounds.Dispose();

            combine.mesh = combinedMesh;


            //Configure result GameObject
            MeshFilter ret_mf = ret.GetComponent<MeshFilter>();
            MeshRenderer ret_mr = ret.GetComponent<MeshRenderer>();

            ret_mf.sharedMesh = combinedMesh;

            foreach (Material material in matInLists)
            {
                material.hideFlags = HideFlags.DontSaveInEditor;
            }
            ret_mr.sharedMaterials = matInLists.ToArray();

            // The source hierarchy is destroyed; the result keeps go's former parent and local
            // transform.
            DestroyImmediate(go);

            return ret;
        }

        /// <summary>
        /// Collects the transforms to keep, then walks down from go and destroys each object whose
        /// transform id was not collected. Descendants of a destroyed object are not visited.
        /// </summary>
        private static void CombineClean(GameObject go)
        {
            HashSet<int> validIds = new HashSet<int>();

            Transform[] transforms = go.GetComponentsInChildren<Transform>();

            foreach (Transform transform in transforms)
            {

                // Objects holding a CombinedMesh are not added to the keep set.
                if (go.GetComponents(typeof(Component)).Length <= 1 || transform.GetComponent<CombinedMesh>())
                {
                    continue;
                }

                validIds.Add(transform.transform.GetInstanceID());

                Transform parentTransform = transform.transform.parent;
                if (!parentTransform)
                {
                    continue;
                }

                // The ancestors up to go of each kept object are kept too, so the walk below can
                // reach it.
                while (parentTransform && parentTransform.gameObject != go)
                {
                    validIds.Add(parentTransform.transform.GetInstanceID());

                    parentTransform = parentTransform.transform.parent;
                }

                validIds.Add(go.transform.GetInstanceID());
            }

            // Top-down pass: kept objects push their children, and any other object is destroyed
            // together with its whole subtree.
            Stack<GameObject> stack = new Stack<GameObject>();

            stack.Push(go);
            while (stack.Count > 0)
            {
                GameObject g = stack.Pop();

                if(validIds.Contains(g.transform.GetInstanceID()))
                {
                    foreach (Transform childTransform in g.transform)
                    {
                        stack.Push(childTransform.gameObject);
                    }
                }
                else
                {
                    DestroyImmediate(g);
                }
            }

        }

        /// <summary>
        /// An inclusive run of source submeshes, from (meshBegin, subMeshBegin) to (meshEnd,
        /// subMeshEnd), that share one material and become one output submesh.
        /// </summary>
        public struct MeshMaterial
        {
            public Material material;
            public int meshBegin;
            public int meshEnd;
            public int subMeshBegin;
            public int subMeshEnd;
        }

        //Returns a copy of the node branch (keeping local meshes)
        private Tuple<List<Node>, Interval> CloneBranch(int id)
        {
            // The copy is built depth-first like _Create, so new ids start at 0 for the branch
            // root and follow hierarchy order.
            List<Node> outNodes = new List<Node>();
            Node rootNode = _nodes[id];

            // A start of -1 marks a branch that has no submeshes yet.
            Interval interval = new Interval() { id = 0, start = -1, count = 0 };

            Node outRootNode = new Node(); ;
            outRootNode.parentId = -1;

            Stack<Tuple<Node, Node>> stack = new Stack<Tuple<Node, Node>>();
            stack.Push(new Tuple<Node, Node>(rootNode, outRootNode));
            while (stack.Count > 0)
            {
                Tuple<Node, Node> tuple = stack.Pop();
                Node node = tuple.Item1;
                Node outNode = tuple.Item2;

                outNode.id = outNodes.Count;
                outNode.name = node.name;
                outNode.subMeshIds = node.subMeshIds.Count > 0 ? new List<int> { node.subMeshIds[0] } : new List<int>();
                outNode.localMatrix = node.localMatrix;

                if (outNode.parentId != -1) outNodes[outNode.parentId].childrenIds.Add(outNode.id);
                outNodes.Add(outNode);

                if (node.subMeshIds.Count > 0)
                {
                    // start is the smallest submesh id in the branch, and count is the number of
                    // nodes that have one. For example, ids 4, 5 and 6 give start 4 and count 3.
                    interval.start = interval.start == -1 ? node.subMeshIds[0] : Math.Min(interval.start, node.subMeshIds[0]);
                    interval.count += 1;
                }

                outNode.childrenIds = new List<int>(node.childrenIds.Count);
                for (int i = node.childrenIds.Count - 1; i >= 0; --i)
                {
                    Node child = _nodes[node.childrenIds[i]];
                    Node outChild = new Node();
                    outChild.parentId = outNode.id;
                    stack.Push(new Tuple<Node, Node>(child, outChild));
                }
            }

            foreach (Node node in outNodes)
            {
                if (node.subMeshIds.Count > 0)
                {
                    // Rebases the copied ids to the interval, so 4, 5 and 6 become 0, 1 and 2.
                    // This matches the rebased SubMesh list that Expand builds from
                    // interval.start.
                    node.subMeshIds[0] -= interval.start;
                }
            }

            return new Tuple<List<Node>, Interval>(outNodes, interval);
        }

        /// <summary>
        /// Burst job in which Execute(i) copies slice i of the single source mesh into output mesh
        /// i, moving the vertices by xform[i] and rebasing the indices. Each output is separate, so
        /// the parallel calls do not share writes.
        /// </summary>
        [BurstCompile]
        private struct ExpandMeshDataJob : IJobParallelFor
        {
            [ReadOnly] public Mesh.MeshDataArray meshData;
            public Mesh.MeshDataArray outputMeshes;

            /// <summary>
            /// Slice bounds in the source buffers, written by Expand before scheduling. Unlike
            /// xform, they are disposed by Expand after reading.
            /// </summary>
            [ReadOnly] public NativeArray<int> vertexStart;
            [ReadOnly] public NativeArray<int> vertexCount;
            [ReadOnly] public NativeArray<int> indexStart;
            [ReadOnly] public NativeArray<int> indexCount;
            [DeallocateOnJobCompletion, ReadOnly] public NativeArray<float4x4> xform;
            public NativeArray<float3x2> bounds;

            //Pseudo-private
            [NativeDisableContainerSafetyRestriction] private NativeArray<float3> tempVertices;
            [NativeDisableContainerSafetyRestriction] private NativeArray<float3> tempNormals;

            public void CreateOutputArrays(int meshCount)
            {
                vertexStart = new NativeArray<int>(meshCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                vertexCount = new NativeArray<int>(meshCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                indexStart = new NativeArray<int>(meshCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                indexCount = new NativeArray<int>(meshCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                xform = new NativeArray<float4x4>(meshCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                bounds = new NativeArray<float3x2>(meshCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            }

            public void Execute(int index)
            {
                // Every slice reads the same source mesh, entry 0.
                Mesh.MeshData data = meshData[0];

                int c_vertexCount = vertexCount[index];
                int c_firstVertex = vertexStart[index];
                float4x4 matrix = xform[index];
                float4x4 normalMatrix = math.transpose(math.inverse(matrix));

                // Sized to the whole source mesh because GetVertices and GetNormals fill every
                // vertex; only the slice is then read.
                if (!tempVertices.IsCreated || tempVertices.Length < data.vertexCount)
                {

                    if (tempVertices.IsCreated)
                    {
                        tempVertices.Dispose();
                    }
                    tempVertices = new NativeArray<float3>(data.vertexCount, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                }

                if (!tempNormals.IsCreated || tempNormals.Length < data.vertexCount)
                {

                    if (tempNormals.IsCreated)
                    {
                        tempNormals.Dispose();
                    }
                    tempNormals = new NativeArray<float3>(data.vertexCount, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                }

                data.GetVertices(tempVertices.Reinterpret<Vector3>());
                data.GetNormals(tempNormals.Reinterpret<Vector3>());

                NativeArray<Vector3> vertexBuffer = outputMeshes[index].GetVertexData<Vector3>();
                NativeArray<Vector3> normalBuffer = outputMeshes[index].GetVertexData<Vector3>(1);

                float3x2 bound = bounds[index];
                // Reads the slice from the source and writes it from position 0 in the output.
                for (int i = c_firstVertex; i < (c_firstVertex + c_vertexCount); ++i)
                {
                    float3 v = tempVertices[i];
                    v = math.mul(matrix, new float4(v, 1)).xyz;
                    vertexBuffer[i - c_firstVertex] = v;

                    float3 n = tempNormals[i];
                    n = math.normalize(math.mul(normalMatrix, new float4(n, 0)).xyz);
                    normalBuffer[i - c_firstVertex] = n;

                    bound.c0 = math.min(bound.c0, v);
                    bound.c1 = math.max(bound.c1, v);
                }
                bounds[index] = bound;

                int c_firstIndex = indexStart[index];
                int c_indexCount = indexCount[index];

                // The output buffer was allocated as UInt32; reading it as int uses the same
                // 4-byte elements.
                NativeArray<int> indexBuffer = outputMeshes[index].GetIndexData<int>();
                if (data.indexFormat == IndexFormat.UInt16)
                {
                    NativeArray<ushort> combinedIndexBuffer = data.GetIndexData<ushort>();
                    for (int i = c_firstIndex; i < (c_firstIndex + c_indexCount); ++i)
                    {
                        // Indices are shifted back by the slice's first vertex. For example, a
                        // source index of 105 in a slice starting at 100 becomes 5.
                        indexBuffer[i - c_firstIndex] = combinedIndexBuffer[i] - c_firstVertex;
                    }
                }
                else
                {
                    NativeArray<int> combinedIndexBuffer = data.GetIndexData<int>();
                    for (int i = c_firstIndex; i < (c_firstIndex + c_indexCount); ++i)
                    {
                        indexBuffer[i - c_firstIndex] = combinedIndexBuffer[i] - c_firstVertex;
                    }
                }
            }
        }

        /// <summary>
        /// A run of submesh ids returned by CloneBranch: start is the lowest id, or -1 when there
        /// is none, and count is how many ids follow it.
        /// </summary>
        private struct Interval
        {
            public int id;
            public int start;
            public int count;
        }
    }
}
