/*
 * Walks the assembly tree under the root of the scene's first view to build id-path lookups, find
 * a leaf from a root-first id path and accumulate its global transform, optionally taking
 * animation tracks' T0 in place of node transforms. ApplyTransformation uses that transform to
 * bake a leaf's object models from MeshesRepository into one mesh with Y and Z swapped.
 * MergeMeshes concatenates meshes and reindexes their triangles. The writers export a
 * MeshIndexedTriangles as OBJ or ASCII STL text under en-US number formatting. The path walks
 * share one recursion shape: each level checks the head of the path, then hands the tail to
 * whichever child matches.
 */
using Calnelix.Serialization.Core;
using Calnelix.Serialization.Tools;
using Calnelix.SDK.Maths;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Globalization;

namespace Calnelix.Serialization.Core
{
    /// <summary>
    /// Calnelix scene extensions
    /// </summary>
    public static class SceneExtensions
    {
        /// <summary>
        /// Maps every node id and every object id in the first view's tree to the ids from the root
        /// down to the owning node, root first; an object shares its node's list instance. Example:
        /// root R with child A holding object O gives R→[R], A→[R,A], O→[R,A]. An id seen twice
        /// anywhere in the tree makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public static Dictionary<Guid,List<Guid>> GetGuidToGuidPathDictionnary(this Scene scene)
        {
            var result = new Dictionary<Guid, List<Guid>>();
            var ids = new List<Guid>();
            // Only Views[0] is walked; nodes of other views never appear in the result.
            GetGuidToGuidPathDictionnaryRecursive(scene.Views[0].Root,ids,ref result);
            return result;
        }

        private static void GetGuidToGuidPathDictionnaryRecursive(Node node, List<Guid> nodeGuidPath,ref Dictionary<Guid,List<Guid>> nodeGuidToGuidPath)
        {
            // Each node gets a fresh copy so sibling branches never see each other's ids;
            // appending to the parent's list would mix branches.
            var newPath = new List<Guid>();
            newPath.AddRange(nodeGuidPath);
            newPath.Add(node.Id);
            nodeGuidToGuidPath.Add(node.Id, newPath);
            if (node.ObjectIds != null)
                foreach (var objId in node.ObjectIds)
                    nodeGuidToGuidPath.Add(objId, newPath);

            if (node.Childs != null)
            {
                foreach (var child in node.Childs)
                {
                    GetGuidToGuidPathDictionnaryRecursive(child, newPath, ref nodeGuidToGuidPath);
                }
            }
        }

        /// <summary>
        /// Like GetGuidToGuidPathDictionnary, but only object ids become keys, so the R/A/O example
        /// yields just O→[R,A]. Duplicate object ids make Add throw.
        /// </summary>
        public static Dictionary<Guid, List<Guid>> GetGuidToLeafGuidPathDictionnary(this Scene scene)
        {
            var result = new Dictionary<Guid, List<Guid>>();
            var ids = new List<Guid>();
            GetGuidToLeafGuidPathDictionnaryRecursive(scene.Views[0].Root, ids, ref result);
            return result;
        }

        private static void GetGuidToLeafGuidPathDictionnaryRecursive(Node node, List<Guid> nodeGuidPath, ref Dictionary<Guid, List<Guid>> nodeGuidToGuidPath)
        {
            var newPath = new List<Guid>();
            newPath.AddRange(nodeGuidPath);
            newPath.Add(node.Id);

            if (node.ObjectIds != null)
                foreach (var objId in node.ObjectIds)
                    nodeGuidToGuidPath.Add(objId, newPath);

            if(node.Childs != null)
                foreach (var child in node.Childs)
                    GetGuidToLeafGuidPathDictionnaryRecursive(child, newPath, ref nodeGuidToGuidPath);
        }

        /// <summary>
        /// Finds the node a root-first id path ends on, which must be a leaf. The recursion throws
        /// when the path leaves the tree or ends on a node with children, but its boolean result is
        /// discarded. A path whose first id differs from the root's, or an empty path, therefore
        /// leaves foundNode null and still returns true.
        /// </summary>
        public static bool GetNodeFromGuidPath(this Scene scene, List<Guid> nodePath, out Node foundNode)
        {
            foundNode = null;
            GetNodeFromGuidPathRecursive(scene.Views[0].Root, nodePath, ref foundNode);
            return true;
        }

        /// <summary>
        /// Resolves the leaf at the end of nodePath and the product of local transforms from the
        /// root down to it. With isAnimated, every track of the first view that targets an id on
        /// the path and is a TrackQuaternionPositionScale or TrackCatiaTransform is gathered so the
        /// recursion can use its T0 instead of the node's transformation. Returns true whenever no
        /// exception is thrown.
        /// </summary>
        public static bool GetGlobalTransformation(this Scene scene, List<Guid> nodePath, out Node foundNode, out TransformationQuaternionScale globalTrf, bool isAnimated = false, float time = 0)
        {
            globalTrf = new TransformationQuaternionScale();
            foundNode = null;
            Dictionary<Guid, TrackBase> nodeToPositionTrack = null;
            if (isAnimated)
            {
                nodeToPositionTrack = new Dictionary<Guid, TrackBase>();
                if (scene.Views[0].Tracks != null)
                {
                    foreach (var id in nodePath)
                    {
                        foreach (var track in scene.Views[0].Tracks)
                        {

                            if (track.TargetId != id)
                                continue;
                            if (!(track is TrackQuaternionPositionScale) && !(track is TrackCatiaTransform))
                                continue;
                            // A second qualifying track on the same id makes Dictionary.Add throw
                            // ArgumentException.
                            nodeToPositionTrack.Add(id, track);
                        }
                    }
                }
            }

            GetGlobalTransformationRecursive(scene.Views[0].Root, nodePath, ref foundNode, ref globalTrf, time, nodeToPositionTrack);
            return true;
        }

        /// <summary>
        /// Same walk as GetGlobalTransformation on the given view, without track lookup, so only
        /// node transformations are compounded.
        /// </summary>
        public static bool GetGlobalTransformationFromView(this View view, List<Guid> nodePath, out Node foundNode, out TransformationQuaternionScale globalTrf)
        {
            globalTrf = new TransformationQuaternionScale();
            foundNode = null;
            GetGlobalTransformationRecursive(view.Root, nodePath, ref foundNode, ref globalTrf);
            return true;
        }




        /// <summary>
        /// Bakes every object model referenced by a leaf node into one new mesh. Vertices go
        /// through globalTrf.Apply and normals through ApplyDual, then Y and Z are swapped.
        /// Swapping two axes mirrors the geometry, so the second and third index of each triangle
        /// are exchanged to keep the winding consistent. Throws if the node has no object ids or an
        /// id is missing from MeshesRepository; meshesGuids is the node's own ObjectIds list.
        /// </summary>
        public static MeshIndexedTriangles ApplyTransformation(this Scene scene, Node node, TransformationQuaternionScale globalTrf, out List<Guid> meshesGuids)
        {
            if (node.ObjectIds.Count == 0)
                throw new Exception("Node is not a leaf node i.e does not contain any mesh.\n");
            var outputMesh = new MeshIndexedTriangles();
            outputMesh.Vertices = new List<Vertex>();
            outputMesh.TriangleIdexes = new List<int>();
            outputMesh.Normals = new List<Normal>();

            meshesGuids = node.ObjectIds;
            foreach (var id in node.ObjectIds)
            {
                ObjectModel model = null;
                // Get mesh
                if (scene.MeshesRepository.TryGetValue(id, out model) == false)
                    throw new Exception("Cannot find object model in object models repository.\n");
                // The offset starts at the number of vertices already output for earlier
                // objects.
                int verticesOffset = outputMesh.Vertices.Count;

                // Each mesh is cast to MeshIndexedTriangles; a mesh of another type makes
                // meshTriangles null and the vertex loop throws NullReferenceException.
                foreach (var mesh in model.Meshes)
                {
                    var meshTriangles = (mesh as MeshIndexedTriangles);
                    foreach (var vertex in meshTriangles.Vertices)
                    {
                        // Apply maps the model-space point into the root frame; the result is
                        // converted back to a vertex before the axis swap.
                        var v = globalTrf.Apply(new Position(vertex.X, vertex.Y, vertex.Z)).ToVertex();
                        outputMesh.Vertices.Add(new Vertex(v.X, v.Z, v.Y));
                    }
                    foreach (var normal in meshTriangles.Normals)
                    {
                        var n = globalTrf.ApplyDual(new Position(normal.X, normal.Y, normal.Z));
                        outputMesh.Normals.Add(new Normal(n.X, n.Z, n.Y)); 
                    }

                    int[] triangle = new int[3];
                    // Integer division drops any incomplete trailing triple. Example: with
                    // verticesOffset 4, the triangle (0,1,2) is emitted as (4,6,5).
                    for (int i = 0; i < meshTriangles.TriangleIdexes.Count / 3; i++)
                    {
                        triangle[0] = meshTriangles.TriangleIdexes[3 * i];
                        triangle[1] = meshTriangles.TriangleIdexes[3 * i + 1];
                        triangle[2] = meshTriangles.TriangleIdexes[3 * i + 2];
                        outputMesh.TriangleIdexes.Add(triangle[0] + verticesOffset);
                        outputMesh.TriangleIdexes.Add(triangle[2] + verticesOffset);
                        outputMesh.TriangleIdexes.Add(triangle[1] + verticesOffset);
                    }
                    // Moves past this mesh's vertices so the next mesh of the same model indexes
                    // after them.
                    verticesOffset += meshTriangles.Vertices.Count;
                }
            }
            return outputMesh;
        }

        /// <summary>
        /// Consumes one path entry per level. It returns false when the node's id is not
        /// nodePath[0]; otherwise it compounds the node's local transform, or a matched track's T0,
        /// onto globalTrf. It then either stops at the last entry or tries each child with the
        /// remaining path. A mismatching child returns before touching globalTrf, so only nodes on
        /// the path contribute. Example: path [R,A,B] yields R∘A∘B. A path that leaves the tree, or
        /// where no child matches, throws.
        /// </summary>
        private static bool GetGlobalTransformationRecursive(Node node, List<Guid> nodePath, ref Node foundNode, ref TransformationQuaternionScale globalTrf, float time = 0, Dictionary<Guid, TrackBase> nodeToPositionTrack = null)
        {
            // Break point End of recusion
            if (nodePath.Count == 0)
                return true;

            // Check if node Guid is valid
            if (node.Id != nodePath[0])
                return false;

            // Update global if trafo
            var localTrf = node.Transformation as TransformationQuaternionScale;

            // Update trafo if needed
            TrackBase trfBase;
            // A track found for this node replaces its transformation outright rather than being
            // combined with it.
            if (nodeToPositionTrack != null)
            {
                if (nodeToPositionTrack.TryGetValue(nodePath[0], out trfBase))
                {
                    if (trfBase is TrackQuaternionPositionScale)
                    {
                        localTrf = (trfBase as TrackQuaternionPositionScale).T0;
                    }
                    else if (trfBase is TrackCatiaTransform)
                    {
                        localTrf = (trfBase as TrackCatiaTransform).T0;
                    }
                }
            }

            // Composing on the right keeps root-first order, so after the last node globalTrf maps
            // leaf-local coordinates into the root frame.
            globalTrf = globalTrf.CompoundRight(localTrf);

            // Final case reaching current node
            if (nodePath.Count == 1)
            {
                {
                    // Sanity check 2: if current node has childs
                    if (node.Childs?.Count > 0)
                        throw new Exception("Node is not a leaf of the assembly tree");
                    // Reached only when every id on the path matched in order and the last node
                    // has no children.
                    foundNode = node;
                    return true;
                }
            }

            // Sanity check 1: If current node has no child and
            // node path is de facto not empty 
            if (node.Childs.Count == 0 && nodePath.Count > 1)
            {
                throw new Exception("Node path does not exist");
            }

            // The first child whose subtree matches ends the search; each sibling is tried with
            // the same tail of the path.
            bool result = false;
            foreach (var child in node.Childs)
            {
                var newPath = nodePath.GetRange(1, nodePath.Count - 1);
                result = result || GetGlobalTransformationRecursive(child, newPath, ref foundNode, ref globalTrf, time, nodeToPositionTrack);
                if (result)
                    break;
            }
            // No child carries the next id on the path.
            if (!result)
                throw new Exception("Cannot find ...");
            return true;
        }

        /// <summary>
        /// Same walk as GetGlobalTransformationRecursive without touching transforms.
        /// </summary>
        private static bool GetNodeFromGuidPathRecursive(Node node, List<Guid> nodePath, ref Node foundNode)
        {
            // Break point End of recusion
            if (nodePath.Count == 0)
            {
                return true;
            }

            // Check if node Guid is valid
            if (node.Id != nodePath[0])
                return false;

            // Final case reaching current node
            if (nodePath.Count == 1)
            {
                {
                    // Sanity check 2: if current node has childs
                    if (node.Childs?.Count > 0)
                        throw new Exception("Node is not a leaf of the assembly tree");
                    foundNode = node;
                    return true;
                }
            }

            // Sanity check 1: If current node has no child and
            // node path is de facto not empty 
            if (node.Childs.Count == 0 && nodePath.Count > 1)
            {
                throw new Exception("Node path does not exist");
            }

            bool result = false;
            foreach (var child in node.Childs)
            {
                var newPath = nodePath.GetRange(1, nodePath.Count - 1);
                result = result || GetNodeFromGuidPathRecursive(child, newPath, ref foundNode);
                if(result)
                    break;
            }
            if (!result)
                throw new Exception("Cannot find ...");
            return true;
        }

        /// <summary>
        /// Replaces mergedMesh's three lists with the concatenation of listOfMeshesToMerge,
        /// shifting each mesh's triangle indexes by the vertex count of the meshes before it.
        /// Example: with meshes of 4 and 3 vertices, index 0 of the second becomes 4. The Vertex
        /// objects are shared with the source meshes, not cloned. Always returns true.
        /// </summary>
        public static bool MergeMeshes(this MeshIndexedTriangles mergedMesh, List<MeshIndexedTriangles> listOfMeshesToMerge)
        {
            int verticesOffset = 0;

            mergedMesh.Vertices = new List<Vertex>();
            mergedMesh.Normals = new List<Normal>();
            mergedMesh.TriangleIdexes = new List<int>();
            foreach (var mesh in listOfMeshesToMerge)
            {
                mergedMesh.Vertices.AddRange(mesh.Vertices);
                mergedMesh.Normals.AddRange(mesh.Normals);
                mergedMesh.TriangleIdexes.AddRange(mesh.TriangleIdexes.Select(i => i + verticesOffset).ToList());

                verticesOffset += mesh.Vertices.Count;
            }
            return true;
        }

        /// <summary>
        /// Writes a MeshIndexedTriangles as Wavefront OBJ text: v lines, vn lines, then f lines of
        /// vertex//normal pairs. Each pair reuses the vertex index for the normal, so normals are
        /// expected one per vertex in the same order. Disposing the StreamWriter also closes the
        /// underlying stream.
        /// </summary>
        public static bool WriteOBJ(this MeshBase meshBase, FileStream stream)
        {
            var mesh = (meshBase as MeshIndexedTriangles);
            // Sets the thread culture to en-US so numbers are written with '.' decimals; the
            // caller's culture is restored afterward.
            var previousCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {

            // Generate obj file
            using (var writer = new StreamWriter(stream))
            {

                int[] triangle = new int[3];
                writer.Write("# From CALNELIX\n");

                foreach (var vertex in mesh.Vertices)
                    writer.Write(string.Format("v {0} {1} {2}\n", vertex.X, vertex.Y, vertex.Z));
                writer.Write("\n");

                foreach (var normal in mesh.Normals)
                    writer.Write(string.Format("vn {0} {1} {2}\n", normal.X, normal.Y, normal.Z));
                writer.Write("\n");

                for (int numTriangle = 0; numTriangle < mesh.TriangleIdexes.Count / 3; numTriangle++)
                {
                    // OBJ indexes are 1-based, hence +1. Example: stored triangle (0,1,2) is
                    // written as f 1//1 2//2 3//3.
                    triangle[0] = mesh.TriangleIdexes[3 * numTriangle] + 1;
                    triangle[1] = mesh.TriangleIdexes[3 * numTriangle + 1] + 1;
                    triangle[2] = mesh.TriangleIdexes[3 * numTriangle + 2] + 1;
                    // A triangle with any two equal indexes is degenerate and is not written.
                    if (triangle[0] != triangle[1] && triangle[1] != triangle[2] && triangle[0] != triangle[2])
                        writer.Write(string.Format("f {0}//{1} {2}//{3} {4}//{5}\n", triangle[0], triangle[0], triangle[1], triangle[1], triangle[2], triangle[2]));
                }
                writer.Write("\n");
                writer.Close();
            }
            stream.Close();

            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = previousCulture;
            }
            return true;
        }

        /// <summary>
        /// Writes the same OBJ layout as WriteOBJ, formatting through StreamWriter.Write's format
        /// overloads, and flushes before closing.
        /// </summary>
        public static bool WritOBJ(this MeshBase meshBase, FileStream stream)
        {
            var mesh = (meshBase as MeshIndexedTriangles);
            var previousCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // en-US makes float formatting use '.' decimals; the caller's culture is restored in
            // the finally block even if writing throws.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {

            // Generate obj file
            using (StreamWriter writer = new StreamWriter(stream))
            {

                int[] triangle = new int[3];
                writer.Write("# From CALNELIX\n");

                foreach (var vertex in mesh.Vertices)
                    writer.Write("v {0} {1} {2}\n", vertex.X, vertex.Y, vertex.Z);
                writer.Write("\n");

                foreach (var normal in mesh.Normals)
                    writer.Write("vn {0} {1} {2}\n", normal.X, normal.Y, normal.Z);
                writer.Write("\n");

                for (int numTriangle = 0; numTriangle < mesh.TriangleIdexes.Count / 3; numTriangle++)
                {
                    triangle[0] = mesh.TriangleIdexes[3 * numTriangle] + 1;
                    triangle[1] = mesh.TriangleIdexes[3 * numTriangle + 1] + 1;
                    triangle[2] = mesh.TriangleIdexes[3 * numTriangle + 2] + 1;
                    if (triangle[0] != triangle[1] && triangle[1] != triangle[2] && triangle[0] != triangle[2])
                        writer.Write("f {0}//{1} {2}//{3} {4}//{5}\n", triangle[0], triangle[0], triangle[1], triangle[1], triangle[2], triangle[2]);
                }
                writer.Write("\n");
                writer.Flush();
                writer.Close();
            }
            stream.Close();

            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = previousCulture;
            }
            return true;
        }

        /// <summary>
        /// Writes ASCII STL with one facet per index triple. Each facet normal is computed from its
        /// three vertices by Vector3D.ComputeTriangleNormal, not taken from mesh.Normals. Vertices
        /// are repeated per facet, and degenerate triangles are written as they are.
        /// </summary>
        public static bool WriteSTL(this MeshBase meshBase, FileStream stream)
        {
            var mesh = (meshBase as MeshIndexedTriangles);
            var previousCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The float ToString calls below use the current culture, so switching to en-US here
            // yields '.' decimals.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
            // Generate stl file
            using (var writer = new StreamWriter(stream))
            {
                var vertices = new Calnelix.SDK.Maths.Vector3D[3];
                writer.Write("solid CALNELIX\n");

                for (int numTriangle = 0; numTriangle < mesh.TriangleIdexes.Count / 3; numTriangle++)
                {
                    vertices[0] = mesh.Vertices[mesh.TriangleIdexes[3 * numTriangle]].ToVector3D();
                    vertices[1] = mesh.Vertices[mesh.TriangleIdexes[3 * numTriangle + 1]].ToVector3D();
                    vertices[2] = mesh.Vertices[mesh.TriangleIdexes[3 * numTriangle + 2]].ToVector3D();
                    Calnelix.SDK.Maths.Vector3D normal;
                    Calnelix.SDK.Maths.Vector3D.ComputeTriangleNormal(vertices, out normal);
                    writer.WriteLine(string.Format("  facet normal {0} {1} {2}", normal.X.ToString(), normal.Y.ToString(), normal.Z.ToString()));
                    writer.WriteLine("    outer loop");

                    for (int index = 0; index < 3; index++)
                    {
                        writer.WriteLine(string.Format("      vertex {0} {1} {2}", vertices[index].X.ToString(), vertices[index].Y.ToString(), vertices[index].Z.ToString()));
                    }
                    writer.WriteLine("    endloop");
                    writer.WriteLine("  endfacet");
                }
                writer.WriteLine(string.Format("endsolid CALNELIX"));
                writer.Flush();
                writer.Close();
            }
            stream.Close();

            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = previousCulture;
            }
            return true;
        }

        /// <summary>
        /// Returns the axis-aligned box as [minimum corner, maximum corner], each axis taken
        /// separately, so a corner need not be a mesh vertex. LINQ Min and Max throw
        /// InvalidOperationException on an empty vertex list.
        /// </summary>
        public static Vertex[] GetBounds(this MeshIndexedTriangles triangles)
        {
            var bounds = new Vertex[2] { new Vertex(), new Vertex() };
            var vertices = triangles.Vertices;
            var xList = vertices.Select(v => v.X).ToList();
            bounds[0].X = xList.Min();
            bounds[1].X = xList.Max();
            var yList = vertices.Select(v => v.Y).ToList();
            bounds[0].Y = yList.Min();
            bounds[1].Y = yList.Max();
            var zList = vertices.Select(v => v.Z).ToList();
            bounds[0].Z = zList.Min();
            bounds[1].Z = zList.Max();
            return bounds;
        }

    }
}
