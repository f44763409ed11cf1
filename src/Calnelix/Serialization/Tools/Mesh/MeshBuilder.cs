using Calnelix.Serialization.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calnelix.Serialization.Tools.Mesh
{
    /// <summary>
    /// Deduplicates vertex and normal pairs into parallel lists, and splits indexed triangle meshes
    /// into parts that stay under a vertex limit. Dispose does nothing.
    /// </summary>
    public class MeshBuilder : IDisposable
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public List<Vertex> Vertices { get; private set; }
        public List<Normal> Normals { get; private set; }

        /// <summary>
        /// fst[j] and sec[j] are the two corners of edge j: edge 0 joins corners 1 and 2, edge 1
        /// joins 2 and 0, and edge 2 joins 0 and 1, so edge j lies opposite corner j. HasEdge and
        /// ComputeTrianglesNeighbours both rely on this numbering.
        /// </summary>
        private int[] fst = { 1, 2, 0 };
        private int[] sec = { 2, 0, 1 };

        /// <summary>
        /// Next index to hand out. It always equals the number of entries in _data.
        /// </summary>
        private int lastIndex = 0;
        /// <summary>
        /// Keys are compared through Point's own Equals and GetHashCode.
        /// </summary>
        private Dictionary<Point, int> _data = new Dictionary<Point, int>();

        /// <summary>
        /// A duplicate pair gets back its existing index and a new pair gets the next one, so
        /// indexes run densely from 0 in first-seen order.
        /// </summary>
        private int AddPoint(Point p)
        {
            int idx;
            if (!_data.TryGetValue(p, out idx))
            {
                idx = lastIndex;
                _data.Add(p, idx);
                lastIndex++;
            }
            return idx;
        }

        public int Add(Vertex v, Normal n)
        {
            // The same vertex with a different normal counts as a different point and gets its own
            // index.
            return AddPoint(new Point(v, n));
        }

        public void Build()
        {
            // Sorting by index restores first-seen order, so an index returned by Add addresses
            // Vertices and Normals directly. Points added after this call appear only when Build
            // runs again.
            var points = _data.OrderBy(p => p.Value).Select(p => p.Key).ToList();
            Vertices = points.Select(p => p.Vertex).ToList();
            Normals = points.Select(p => p.Normal).ToList();
        }

        /// <summary>
        /// Result[v] lists the triangles that use vertex v, in increasing order. Triangle t is
        /// TriangleIdexes[3t] to [3t+2], and any indexes past the last full triple are ignored.
        /// Every index must be below the vertex count.
        /// </summary>
        public List<List<int>> ComputeVerticesBalls(MeshIndexedTriangles mesh)
        {
            int nbTriangles = mesh.TriangleIdexes.Count() / 3;
            List<List<int>> TrianglesInVerticesBalls = new List<List<int>>(mesh.Vertices.Count());
            for (int i = 0; i < mesh.Vertices.Count(); i++)
                TrianglesInVerticesBalls.Add(new List<int>());


            int idxInTriIndex = 0;
            int indexVertex;

            for (int i = 0; i < nbTriangles; i++)
            {
                for (int vertexIdx = 0; vertexIdx < 3; vertexIdx++)
                {
                    indexVertex = mesh.TriangleIdexes[idxInTriIndex];
                    TrianglesInVerticesBalls[indexVertex].Add(i);
                    idxInTriIndex++;
                }
            }

            return TrianglesInVerticesBalls;
        }



        /// <summary>
        /// Matches edg against the three edges of tri in either direction. Reports the first match
        /// using the fst/sec edge numbering, or -1 when there is none.
        /// </summary>
        public bool HasEdge(int[] edg, int[] tri, out int idxEdg)
        {
            int[] edgTri = new int[] { -1, -1 };

            for (int i = 0; i < 3; i++)
            {
                edgTri[0] = tri[fst[i]];
                edgTri[1] = tri[sec[i]];
                if ((edgTri[0] == edg[0] && edgTri[1] == edg[1]) || (edgTri[0] == edg[1] && edgTri[1] == edg[0]))
                {
                    idxEdg = i;
                    return true;
                }
            }

            idxEdg = -1;
            return false;
        }

        /// <summary>
        /// Result[i][j] is the triangle across edge j of triangle i, or -1 on a boundary.
        /// Candidates come only from the ball of the edge's first vertex, since any triangle
        /// holding the edge also holds that vertex. When more than two triangles share an edge,
        /// triangle i records the first one found in ball order.
        /// </summary>
        public List<int[]> ComputeTrianglesNeighbours(MeshIndexedTriangles mesh)
        {
            int nbTriangles = mesh.TriangleIdexes.Count() / 3;
            List<List<int>> verticesBalls = ComputeVerticesBalls(mesh);

            //neig[i][j] is the index of the triangle which is neighbour of triangle i by the j-th edge
            //-1 means that there is no neighbour
            List<int[]> TrianglesNeighbours = new List<int[]>(nbTriangles);

            //This will save the three indexes of triangle we're checking
            int[] tri = new int[] { -1, -1, -1 };

            //This will save the two indexes of each edge of triangle we're checking
            int[] edg = new int[] { -1, -1 };

            for (int i = 0; i < nbTriangles; i++)
            {
                TrianglesNeighbours.Add(new int[] { -1, -1, -1 });
            }

            int idxEdg1, idxEdg2, offset;

            // Each link is written for both triangles at once, so edges already filled by an
            // earlier triangle are skipped.
            for (int i = 0; i < nbTriangles; i++)
            {
                // Check every edge of triangle i
                for (int j = 0; j < 3; j++)
                {
                    //If the we did not already found the neighbour of the j-th edge of the i-th triangle
                    // look if j-th edge of triangle i has a neighbour
                    if (TrianglesNeighbours[i][j] == -1)
                    {
                        //Get the triangle i
                        offset = 3 * i;

                        //Get the first vertex of the j-th edge of triangle i
                        edg[0] = mesh.TriangleIdexes[offset + fst[j]];
                        //Get the second vertex of the j-th edge of triangle i
                        edg[1] = mesh.TriangleIdexes[offset + sec[j]];

                        //Iterate on every triangle on the ball of first vertex of the j-th edge
                        foreach (int a in verticesBalls[edg[0]])
                        {
                            //If this neighbour is not i itself
                            if (a != i)
                            {
                                //Get the triangle a
                                offset = 3 * a;

                                //Get all the vertices of the triangle a
                                tri[0] = mesh.TriangleIdexes[offset];
                                tri[1] = mesh.TriangleIdexes[offset + 1];
                                tri[2] = mesh.TriangleIdexes[offset + 2];

                                //If they also have the j-th edge of i
                                if (HasEdge(edg, tri, out idxEdg1))
                                {
                                    //Say that the j-th edge of i has as neighbour the triangle a  
                                    TrianglesNeighbours[i][j] = a;

                                    //If the idxEdg1-th edge of a is already set
                                    if (TrianglesNeighbours[a][idxEdg1] != -1)
                                    {
                                        //Then we can leave the loop
                                        break;
                                    }
                                    else
                                    {
                                        //Else declare that i is the neighbour of the idxEdg1-th edge of a
                                        TrianglesNeighbours[a][idxEdg1] = i;

                                        //We can then leave the inner loop
                                        break;
                                    }
                                }

                            }
                        }
                    }
                }
            }

            return TrianglesNeighbours;
        }

        /// <summary>
        /// Cuts the triangles into runs in their original order, ignoring connectivity. Each part
        /// gets copies of the vertices and normals its triangles use, so a vertex shared across
        /// parts is duplicated. Below the limit, the input mesh itself is returned as the only
        /// element.
        /// </summary>
        public List<MeshBase> SplitFast(MeshIndexedTriangles originalMesh, int maxNumberOfVertices)
        {
            // The test is strictly less, so a mesh with exactly maxNumberOfVertices vertices still
            // goes through the split.
            if(originalMesh.Vertices.Count() < maxNumberOfVertices)
            { 
                List<MeshBase> res = new List<MeshBase>();
                res.Add(originalMesh );
                return res;
            }


            List<MeshBase> mesh = new List<MeshBase>();

            MeshIndexedTriangles mt = new MeshIndexedTriangles();
            mt.Vertices = new List<Vertex>();
            mt.TriangleIdexes = new List<int>();
            mt.Normals = new List<Normal>();

            // exist[v] is the local index of original vertex v in the part being built, or -1 if
            // it has not been copied there yet.
            int[] exist = new int[originalMesh.Vertices.Count()];
            for (int i = 0; i < exist.Length; i++)
                exist[i] = -1;

            int idx;
            //Let's iterate on all the triangles
            for (int i = 0; i < originalMesh.TriangleIdexes.Count() / 3; i++)
            {
                //Check if we might overflow the maximum number of vertices
                //For safety, we don't want to add less than 3 new vertices
                if (mt.Vertices.Count + 5 > maxNumberOfVertices)
                {
                    //Add the current triangle to the output and create a new one to work on
                    mesh.Add(mt);
                    // A new part starts once count + 5 exceeds the limit. A triangle adds at most
                    // 3 vertices, so a part ends with at most maxNumberOfVertices - 2, for example
                    // 64998 for a limit of 65000. exist is cleared so shared vertices are copied
                    // again into the new part.
                    mt = new MeshIndexedTriangles();
                    mt.Vertices = new List<Vertex>();
                    mt.TriangleIdexes = new List<int>();
                    mt.Normals = new List<Normal>();

                    //We reset all the vertices that already exist
                    for (int k = 0; k < exist.Length; k++)
                        exist[k] = -1;
                }


                //The offset is the start of the three indexes of the original mesh
                //For each vertex of the three (main) triangle offseted
                for (int j = 0; j < 3; j++)
                {
                    //The index of the vertex is the j-th on of the original Mesh
                    int IndexVertexFromOrigialMesh = originalMesh.TriangleIdexes[3 * i + j];

                    //If the vertex does not already exist
                    if (exist[IndexVertexFromOrigialMesh] == -1)
                    {
                        //Add the vertex at the end of the current building triangle
                        mt.Vertices.Add(originalMesh.Vertices[IndexVertexFromOrigialMesh]);
                        // Normals is indexed in step with Vertices, so originalMesh.Normals needs
                        // an entry for every referenced vertex.
                        mt.Normals.Add(originalMesh.Normals[IndexVertexFromOrigialMesh]);
                        exist[IndexVertexFromOrigialMesh] = mt.Vertices.Count - 1;
                    }
                    // Indexes are rewritten to the part's local numbering.
                    mt.TriangleIdexes.Add(exist[IndexVertexFromOrigialMesh]);
                }
            }

            //Let's end the spliting and add the last added triangle
            mesh.Add(mt);

            // Logged at Warn level every time a split actually happens.
            _log.Warn(String.Format("Split mesh  {0} vertices, {1} triangles into {2} " +
                "meshes (to ensure less that {3} vertices per mesh)",
                originalMesh.Vertices.Count(),
                originalMesh.TriangleIdexes.Count() / 3,
                mesh.Count,
                maxNumberOfVertices));

            return mesh;
        }

        /// <summary>
        /// Split mesh into subMeshes.
        /// Currently split mesh into submeshes (to ensure that each sub mesh consists of less than UnityMaxNumberOfVertices): 
        /// we take the first triangle not yet added and then iteratively get its neighbours until either all triangles are in the same sub mesh OR the sub mesh is close to UnityMaxNumberOfVertices vertices
        /// </summary>
        /// <param name="mesh"> Mesh to be split</param>
        /// <param name="UnityMaxNumberOfVertices">Max number of Vertices per new mesh </param>
        /// <returns>List of submeshes after splitting</returns>
        public List<MeshBase> Split(MeshIndexedTriangles mesh, int UnityMaxNumberOfVertices)
        {
            // Triangles are walked along shared edges. After each one, the queue is cut back to
            // its first unadded neighbour, so a part grows as a chain of adjacent triangles. A
            // dead end restarts the walk from the lowest-numbered unadded triangle. Each triangle
            // ends up in exactly one part.
            int nbTriangles = mesh.TriangleIdexes.Count() / 3;
            List<MeshBase> outputMesh = new List<MeshBase>();

            //Saves which triangles have been added the the the new ouput meshes
            bool[] hasBeenAdded = new bool[nbTriangles];

            //newVertexIndexes[i] is the index of the i-th vertex of the original mesh
            //in the new mesh/ball which is being build
            int[] newVertexIndexes = new int[mesh.Vertices.Count()];

            //Use a queue to save all the neighbours of a recently added triangle
            Queue<int> myqueue = new Queue<int>();

            //This will point to each neighbours
            int current;

            //This will save the triangle/ball which is being build
            MeshIndexedTriangles back;

            //This will be the indice of each neighbour of the triangle which is being build
            int neighbourOffset;


            //This will save the neighbours of the three edges of each triangle (computed once for all to
            // accelerate)
            List<int[]> verticesNeighbours = this.ComputeTrianglesNeighbours(mesh);


            //Mark all triangles as hasn't been added
            Array.Clear(hasBeenAdded, 0, nbTriangles);

            //Add first triangle
            myqueue.Enqueue(0);

            //While there are still triangles to be added
            while (myqueue.Count() > 0)
            {
                //Mark all vertices as hasn't been added
                for (int i = 0; i < mesh.Vertices.Count(); i++)
                    newVertexIndexes[i] = -1;

                //Brand new ball
                back = new MeshIndexedTriangles() { Vertices = new List<Vertex>(), Normals = new List<Normal>(), TriangleIdexes = new List<int>() };
                // The part is added before it is filled, so each pass of the outer loop yields
                // exactly one part.
                outputMesh.Add(back);

                // count is the vertex total of this part and also its next local index. Filling
                // stops once count reaches UnityMaxNumberOfVertices - 3, and one triangle adds at
                // most 3 vertices, so a part holds at most UnityMaxNumberOfVertices - 1, for
                // example 64999 for a limit of 65000.
                int count = 0;

                //Build new ball
                while (count < UnityMaxNumberOfVertices - 3 && myqueue.Count() > 0)
                {
                    //Next triangle
                    current = myqueue.Dequeue();

                    //Mark this triangle as Added
                    hasBeenAdded[current] = true;

                    //Queue all neighbours
                    for (int k = 0; k < 3; k++)
                    {
                        // -1 marks a boundary edge.
                        neighbourOffset = verticesNeighbours[current][k];
                        //If it's a real neighbour and not already added
                        if (neighbourOffset >= 0 && !hasBeenAdded[neighbourOffset])
                            myqueue.Enqueue(neighbourOffset);
                    }

                    //the start of index 
                    int newIndex;
                    int ti = 3 * current;

                    //For each index of*the current triangle
                    for (int l = 0; l < 3; l++)
                    {
                        //The index of the l-th vertex of the new ball we're building
                        newIndex = mesh.TriangleIdexes[ti + l];

                        //If the index of this vertex has not been set
                        if (newVertexIndexes[newIndex] < 0)
                        {
                            //Set the index of this vertex in new ball to the next available index (ie count)
                            newVertexIndexes[newIndex] = count;

                            //Add the vertex to the new ball
                            Vertex v = new Vertex(mesh.Vertices[newIndex].X, mesh.Vertices[newIndex].Y, mesh.Vertices[newIndex].Z);
                            // Vertices and normals are copied into new instances, so parts share
                            // no objects with the source mesh.
                            back.Vertices.Add(v);

                            //Add the normal to the new ball
                            Normal n = new Normal(mesh.Normals[newIndex].X, mesh.Normals[newIndex].Y, mesh.Normals[newIndex].Z);
                            back.Normals.Add(n);

                            //Add the index for this vertex in the new triangle of the new ball
                            back.TriangleIdexes.Add(count);

                            //We have added a new vertex so we increment count
                            count++;
                        }
                        else
                        {
                            //The vertex already exists
                            // so simply add the saved index
                            back.TriangleIdexes.Add(newVertexIndexes[newIndex]);

                        }
                    }

                    //If we have no more triangles to add
                    //Add one of the triangle which has not been added already
                    if (myqueue.Count() == 0)
                    {
                        // The walk hit a dead end, so it restarts from the lowest-numbered unadded
                        // triangle. If none is left, the queue stays empty and both loops end.
                        for (int i = 0; i < nbTriangles; i++)
                        {
                            if (!hasBeenAdded[i])
                            {
                                myqueue.Enqueue(i);
                                break;
                            }
                        }


                        //If there are still triangles in the queue
                    }
                    else
                    {
                        //Save the next triangle available in variable current
                        current = myqueue.Dequeue();

                        //Clean the queue
                        myqueue.Clear();

                        //Add an already added triangle to the queue
                        myqueue.Enqueue(current);
                    }
                }
                // When the part filled up, the queue already holds one triangle, which carries
                // over to start the next part; this block leaves it unchanged.
                if (myqueue.Count() == 0)
                {
                    for (int i = 0; i < nbTriangles; i++)
                    {
                        if (!hasBeenAdded[i])
                        {
                            myqueue.Enqueue(i);
                            break;
                        }
                    }


                    //If there are still triangles in the queue
                }
                else
                {
                    //Save the next triangle available in variable current
                    current = myqueue.Dequeue();

                    //Clean the queue
                    myqueue.Clear();

                    //Add an already added triangle to the queue
                    myqueue.Enqueue(current);
                }
            }


            _log.Warn(String.Format("Split mesh  {0} vertices, {1} triangles into {2} meshes (to ensure less that {3} vertices per mesh)",
                mesh.Vertices.Count(), nbTriangles, outputMesh.Count(), UnityMaxNumberOfVertices));
            foreach (var m in outputMesh)
            {
                // Every element was created as a MeshIndexedTriangles, so this cast always
                // succeeds.
                MeshIndexedTriangles mi = m as MeshIndexedTriangles;
                _log.Warn(String.Format("\t{0} vertices, {1} triangles", mi.Vertices.Count(), mi.TriangleIdexes.Count() / 3));
            }

            return outputMesh;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Defers to Point's own Equals and GetHashCode. The builder's dictionary is created without
    /// it.
    /// </summary>
    class PointComparer : IEqualityComparer<Point>
    {
        public bool Equals(Point p1, Point p2)
        {
            return p1.Equals(p2);
        }

        public int GetHashCode(Point p)
        {
            return p.GetHashCode();
        }
    }

    /// <summary>
    /// Two points are equal when both their vertex and normal are equal. The hash comes from the
    /// vertex alone, so pairs that share a vertex but differ in normal land in the same bucket and
    /// are told apart by Equals.
    /// </summary>
    class Point : IEquatable<Point>
    {
        private int hashCode;

        public Point(Vertex v, Normal n)
        {
            Vertex = v;
            Normal = n;
            // The hash is taken once here, so the Vertex must not change while this Point is a
            // dictionary key.
            hashCode = Vertex.GetHashCode();
        }

        public Vertex Vertex { get; private set; }
        public Normal Normal { get; private set; }

        public bool Equals(Point other)
        {
            return this.Vertex.Equals( other.Vertex) && this.Normal.Equals(other.Normal);
        }

        public override int GetHashCode()
        {
            return hashCode;
        }
    }

    class Triangle : List<int>
    {

    }

}
