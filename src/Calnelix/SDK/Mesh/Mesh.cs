using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Calnelix.SDK.Maths;
using System.IO;
using System.Threading;
using System.Globalization;

namespace Calnelix.SDK.Mesh
{
	/// <summary>
	/// Implements a Mesh class, provides all related functions to manipulate them (notably read/write after/from file)
	/// </summary>
	public class Mesh : IDisposable
	{
		private string name;
		private string guid;
		/// <summary>
		/// Vertices Indexes
		/// </summary>
		public Int3[] triangles;
		/// <summary>
		/// Vertices Coordinates
		/// </summary>
		public Float3[] vertices;
		/// <summary>
		/// Normals at Vertices
		/// </summary>
		public Float3[] normalsAtVertices;
		/// <summary>
		/// Texture Coordinates
		/// </summary>
		public Float2[] textureCoordinates;
		/// <summary>
		/// Normal at Triangles
		/// </summary>
		public Float3[] normalsAtTriangles;
		private Float3[] boundingBox;
		private Dictionary<int, List<int>> connexComponents;
		private Dictionary<int, Float3[]> connexComponentsBoundingBoxes;
		private List<int>[] verticesBalls;

		/// <summary>
		/// Triangle neighbors index (or -1 if it is a boundary triangle)
		/// </summary>
		public Int3[] trianglesNeighbors;

		/// <summary>
		/// Boundary edges (list of Int2, each containing two vertices indexes)
		/// </summary>
		public List<Int2> boundaryEdges;

		/// <summary>
		/// Sharp edges (list of Int2, each containing two vertices indexes)
		/// </summary>

		public List<Int2> sharpEdges;
		/// <summary>
		/// For each vertex, a list of incident sharp and boundary edges (a negative index corresponds to a boundary edge)
		/// </summary>
		public List<int>[] vertex2Edges;

		/// <summary>
		/// Temporary array for storing flags on triangles
		/// </summary>
		private bool[] flagTri;
		private int[] tabVer;
		/// <summary>
		/// Mesh name
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		/// <summary>
		/// Number of triangles
		/// </summary>
		public int NumberOfTriangles 
		{
			get { return triangles.Count(); }
		}
		/// <summary>
		/// Number of vertices
		/// </summary>
		public int NumberOfVertices
		{
			get { return vertices.Count(); }
		}
		/// <summary>
		/// Globally Unique ID
		/// </summary>
		public string Guid
		{
			get { return guid; }
			set { guid = value; }
		}

		/// <summary>
		/// Global bounding box
		/// </summary>
		public Float3[] BoundingBox
		{
			get { return boundingBox; }
		}

		/// <summary>
		/// Gets the triangle array
		/// </summary>
		/// <value>triangle array</value>
		public Int3[] Triangles
		{
			get { return triangles; }
			set { triangles =  value; }
		}

		/// <summary>
		/// Gets the vertex array
		/// </summary>
		/// <value>vertex array</value>
		public Float3[] Vertices
		{
			get { return vertices; }
			set { vertices = value; }
		}

		/// <summary>
		/// Gets the normal at each vertex array
		/// </summary>
		/// <value>normal array</value>
		public Float3[] NormalsAtVertices
		{
			get { return normalsAtVertices; }
		}

		/// <summary>
		/// Gets the textures coordinates array
		/// </summary>
		/// <value>textures coordinates array</value>
		public Float2[] TextureCoordinates
		{
			get { return textureCoordinates; }
			set { textureCoordinates = value; }
		}

		/// <summary>
		/// Reset all variables
		/// </summary>
		public void Reset()
		{
			name = "";

			if (vertices != null)
			{
				Array.Clear(vertices, 0, vertices.Length);
			}
			vertices = null;

			if (triangles != null)
			{
				Array.Clear(triangles, 0, triangles.Length);
			}
			triangles = null;

			if (textureCoordinates != null)
			{
				Array.Clear(textureCoordinates, 0, textureCoordinates.Length);
			}
			textureCoordinates = null;

			if (normalsAtVertices != null)
			{
				Array.Clear(normalsAtVertices, 0, normalsAtVertices.Length);
			}
			normalsAtVertices = null;

			if (normalsAtTriangles != null)
			{
				Array.Clear(normalsAtTriangles, 0, normalsAtTriangles.Length);
			}
			normalsAtTriangles = null;

			if (trianglesNeighbors != null)
			{
				Array.Clear(trianglesNeighbors, 0, trianglesNeighbors.Length);
			}
			trianglesNeighbors = null;

			if (vertex2Edges !=null)
			{
				Array.Clear(vertex2Edges, 0, vertex2Edges.Length);
			}
			vertex2Edges = null;

			if (verticesBalls != null)
			{
				Array.Clear(verticesBalls, 0, verticesBalls.Length);
			}
			verticesBalls = null;


			boundaryEdges = null;
			connexComponents = null;
			sharpEdges = null;
			connexComponentsBoundingBoxes = null;
			boundingBox = null;

			if (flagTri != null)
			{
				Array.Clear(flagTri, 0, flagTri.Length);
			}
			flagTri = null;

			if (tabVer != null)
			{
				Array.Clear(tabVer, 0, tabVer.Length);
			}
			tabVer = null;
		}
		/// <summary>
		/// Splits the generality of meshes(triangles without any specific connectivity constraint) into several submeshes
		/// In the worst case, entails a vertex destruction leading to $$4 \times n_{triangles}$$ vertices in the end (very unlikely)
		/// </summary>
		/// <returns>The splitted meshes</returns>
		/// <param name="newTriIndexToOldTriIndex">New tri index to old tri index.</param>
		public List<Mesh> SplitFast(out List<List<int>> newTriIndexToOldTriIndex, int maxNumberOfVertices = 65535)
		{
			// quick return
			if (this.vertices.Count() < maxNumberOfVertices)
			{
				var res = new List<Mesh>();
				res.Add(this);
				newTriIndexToOldTriIndex = new List<List<int>>();
				var asVec = new List<int>();
				for (int i = 0; i < this.triangles.Length; ++i)
				{
					asVec.Add(i);
				}

				newTriIndexToOldTriIndex.Add(asVec);
				return res;
			}

			if (tabVer == null)
			{
				tabVer = new int[this.vertices.Count()];
			}
			else
			{
				Array.Resize(ref tabVer, this.vertices.Count());
			}




			var result = new List<Mesh>();
			newTriIndexToOldTriIndex = new List<List<int>>();



			Mesh subMesh = new Mesh();
			var m_p = new List<Float3>();
			var m_t = new List<Int3>();
			var m_nAtVertices = new List<Float3>();
			var tmpCorrespondance = new List<int>();


			// -1: vertex is not set. Set it at first occurring in triangles and add up to the submesh count
			for (int i = 0; i < tabVer.Length; ++i)
			{
				tabVer[i] = -1;
			}


			int count = 0; // To count vertices added


			for (int i = 0; i < this.triangles.Count(); ++i)  // for each triangle
			{
				// Create a new mesh
				if (count + 5 > maxNumberOfVertices)   // ie there will not be room for a triangle. Worst case would be that the 3 vertices are not shared with any of the old ones, ie counter += 3. We  add 5 but is arbitrary and possibly stupid
				{
					subMesh.vertices = m_p.ToArray();
					subMesh.triangles = m_t.ToArray();
					subMesh.normalsAtVertices = this.normalsAtVertices != null ? m_nAtVertices.ToArray() : null;
					result.Add(subMesh);
					newTriIndexToOldTriIndex.Add(tmpCorrespondance);
					// "everything is new !"
					subMesh = new Mesh();
					m_p.Clear();
					m_t.Clear();
					m_nAtVertices.Clear();
					tmpCorrespondance = new List<int>();
					// Local indices restart for every submesh, so every vertex has to count as
					// unseen again. A vertex shared across the cut is copied into both submeshes.
					for (int j = 0; j < tabVer.Length; ++j)
					{
						tabVer[j] = -1;
					}
					count = 0;
				}
				Int3 t = new Int3();
				for (int j = 0; j < 3; ++j)
				{
					int ind = this.triangles[i].Idx[j];
					// The first time a vertex appears in this submesh it gets the next local
					// index. Its normal is copied only when normalsAtVertices is set.
					if (tabVer[ind] == -1) // This vertex was never set
					{
						m_p.Add(this.vertices[ind]);
						if (this.normalsAtVertices != null)
						{
							m_nAtVertices.Add(this.normalsAtVertices[ind]);
						}
						tabVer[ind] = count;
						++count;
					}
					t.Idx[j] = tabVer[ind];
				}
				m_t.Add(t);
				// Entry k of tmpCorrespondance is the original index of triangle k in the current
				// submesh.
				tmpCorrespondance.Add(i);
			}
			// deal with remaining ones (notably the last one)
			subMesh.vertices = m_p.ToArray();
			subMesh.triangles = m_t.ToArray();
			subMesh.normalsAtVertices = this.normalsAtVertices != null ? m_nAtVertices.ToArray() : null;
			result.Add(subMesh);
			newTriIndexToOldTriIndex.Add(tmpCorrespondance);

			return result;

		}



		/// <summary>
		/// Splits the generality end efficiently of meshes(triangles without any specific connectivity constraint) into several submeshes
		/// Neighbour triangles are assigned to the same mesh (to maintain better mesh connectivity)
		/// </summary>
		/// <returns>The splitted meshes</returns>
		public List<Mesh> SplitTopological(int maxNumberOfVertices = 65535)
		{
			// quick return
			if (this.vertices.Count() < maxNumberOfVertices)
			{
				var res=new List<Mesh>();
				res.Add(this);
				return res;
			}


			// Compute tri tri_neighbours
			if (!this.ComputeTrianglesNeighbours())
			{
				return null;
			}

			if (flagTri == null)
			{
				flagTri = new bool[this.triangles.Count()];
			}
			else
			{
				Array.Resize(ref flagTri, this.triangles.Length);
			}

			if (tabVer == null)
			{
				tabVer = new int[this.vertices.Count()];
			}
			else
			{
				Array.Resize(ref tabVer, this.vertices.Count());
			}

			Array.Clear(flagTri, 0, flagTri.Length);

			// Now do a wave algorithms from the 0th triangle

			
			var result = new List<Mesh>();

			var tri = new Stack<int>();
			tri.Push(0);

			while (tri.Count() > 0) // Done until all the triangles have been visited
			{
				// set this a vector to -1, ie vertex not visited
				for (int i = 0; i < tabVer.Length; ++i)
				{
					tabVer[i] = -1;
				}

				// Initializes the new mesh
				Mesh subMesh = new Mesh();
				result.Add(subMesh);

				var m_p = new List<Float3>();
				var m_t = new List<Int3>();
				var m_nAtVertices = new List<Float3>();
				int count = 0; // To count vertices added

				// At least 3 free slots are kept, because the next triangle may bring in 3
				// vertices that have not been seen yet.
				while (count < maxNumberOfVertices - 3 && tri.Count() > 0)
				{
					// Pop a triangle
					var t = tri.Pop();
					// Neighbours are pushed onto a stack, so triangles are taken depth-first. A
					// triangle can be pushed more than once before it is flagged.
					flagTri[t] = true;

					// Push its neighbor triangles if not already visited
					for (int i = 0; i < 3; ++i)
					{
						int nt = this.trianglesNeighbors[t].Idx[i];
						if (nt >= 0 && !flagTri[nt])
						{
							tri.Push(nt);
						}

					}



					// Add new vertices if they are not set in the new subMesh
					Int3 tm = new Int3();
					for (int i = 0; i < 3; ++i)
					{
						int vt_ref = triangles[t].Idx[i];
						if (tabVer[vt_ref] < 0)   // ie vertex is not set
						{
							tabVer[vt_ref] = count;
							m_p.Add(this.vertices[vt_ref]);
							if (this.normalsAtVertices != null)
								m_nAtVertices.Add(this.normalsAtVertices[vt_ref]);
						
							tm.Idx[i] = count;

							count++;

						}
						else { // vertex already visited. Set the right index
							tm.Idx[i] = tabVer[vt_ref];
						}
					}
					m_t.Add(tm);


					// If the stack is empty, ensure that it is by restarting the wave at a non visited triangle
					if (tri.Count() == 0)
					{
						for (int i = 0; i < triangles.Count(); ++i)
						{
							if (!flagTri[i])
							{
								tri.Push(i);
								break;   //As we know that is the "first"  found one
							}
						}
					}
					else
					// This manoeuver prevents from having more than maxVer vertices in the submesh
					{
						// Only the most recently pushed neighbour is kept. This keeps the walk to
						// a single front, so every loop adds at most one triangle.
						var t2 = tri.Pop();
						// truncate the wave
						tri.Clear();
						tri.Push(t2);

					}
					

				

				}
				subMesh.vertices = m_p.ToArray();
				subMesh.triangles = m_t.ToArray();
				subMesh.normalsAtVertices = this.normalsAtVertices != null ? m_nAtVertices.ToArray() : null;

				// When the stack has run dry, the next submesh starts again from the
				// lowest-indexed triangle that has not been visited. The outer loop ends once no
				// such triangle is left.
				if (tri.Count() == 0)
				{
					for (int i = 0; i < triangles.Count(); ++i)
					{
						if (!flagTri[i])
						{
							tri.Push(i);
							break;
						}
					}
				}
				else
				{
					var t2 = tri.Pop();
					tri.Clear();
					tri.Push(t2);
				}

			}


			Console.WriteLine(string.Format("Split mesh  {0} vertices, {1} triangles into {2} meshes (to ensure less that {3} vertices per mesh)", this.vertices.Count(), this.triangles.Count(), result.Count(), maxNumberOfVertices));
			foreach(Mesh m in result)
			{
				Console.WriteLine(string.Format("\t{0} vertices, {1} triangles", m.vertices.Count(), m.triangles.Count()));
			}
			return result;

		}


		public static Float3[] ColorsTab = new Float3[] { new Float3(1,0,0),new Float3(0,1,0),new Float3(0,0,1),
			new Float3(0.5f, 0.5f, 0), new Float3(0.5f, 0, 0.5f), new Float3(0, 0.5f, 0.5f)}; 

		public bool WriteEdgeletsAsOBJ(string edgeletsFileName, string outFileName)
		{
			// This forces '.' as the decimal separator until the call returns.
			var previousCulture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
			try
			{

			// Now write all edgelets as OBJ, so that we can insert em into Blender to check results
			using (FileStream file = File.Open(outFileName, FileMode.Create))
			{
				using (StreamWriter writer = new StreamWriter(file))
				{
					writer.WriteLine("#Edgelet OBJ generated by Calnelix.SDK.Mesh from  edgelet file {edgeletsFileName}");

					// Write edgelets

					using (FileStream file_ver = File.Open(edgeletsFileName, FileMode.Open))
					{
						using (StreamReader reader = new StreamReader(file_ver))
						{
							// number of vertices
							int nVer = 0;
							// The first line gives how many edgelet lines follow. A count that
							// cannot be parsed aborts the call with false.
							if (Int32.TryParse(reader.ReadLine(), out nVer) == false)
							{
								return false;
							}

							for (int i = 0; i < nVer; ++i)
							{
								var line = reader.ReadLine();
								var sub = line.Split(' ');
								writer.WriteLine("v " + sub[0] + " " + sub[1] + " " + sub[2] +" "+ (float.Parse(sub[0]) + float.Parse(sub[3])) + " " + (float.Parse(sub[1]) + float.Parse(sub[4])) + " " + (float.Parse(sub[2]) + float.Parse(sub[5]))) ;
							}
						reader.Close();
						}

					file_ver.Close();
					}

				writer.Close();
				}
			
			file.Close();
			}

			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = previousCulture;
			}
			return true;

		}



		/// <summary>
		/// <calls a set(vertices, triangles)  method with matching parameters
		/// The sets ignores (for the moment) the normal vertices array and the associated texture coordinates
		/// </summary>
		public void Set(Float3[] ver, Int3[] tri) 
		{
			// Reset comes first, so that no cache built for a previous mesh survives the new
			// arrays.
			this.Reset();
			this.vertices = ver;
			this.triangles = tri;

		}

		/// <summary>
		/// Collapses the too close vertices.
		/// </summary>
		/// <returns><c>true</c>, if too close vertices was collapsed, <c>false</c> otherwise.</returns>
		public bool CollapseTooCloseVertices(double eps = 1e-6)
		{

			// Diagonal of the bounding box is used.
			// if it failed, quick return
			if (!this.ComputeBoundingBox(true))
			{
				return false;
			}
			var diagLen = ComputeBoundingBoxDiagonalLength(this.boundingBox);
			var dist = diagLen * eps;
			var dist2 = dist * dist;

			// Neew to sort with respect to X
			// Do not sort vertices though, instead, use the A array of index to retrieve where they should actually be in vertices
			int[] A = new int[this.vertices.Length + 1];  // A[i] gives the original index of the i_th sorted vertices

			// keeps track of what has been done
			if (tabVer == null)
			{
				tabVer = new int[this.vertices.Length + 1];
			}
			else
			{
				Array.Resize(ref tabVer, this.vertices.Length + 1);
			}

			Array.Clear(tabVer, 0, tabVer.Length);

			// -1: to collapse , 0 not yet set. stands for index of the collapsed vertex+1 otherwise
			for (int i = 0; i < this.vertices.Length; ++i)
			{
				A[i] = i;
				
			}

			int nNewVertices = 0;  // index of the newVertices+1
			int count = 0; // number of union
			Double dMoy = 0; // average distance at union
			bool isOneVerticeCollapsed = false;

			var allVertices = new Float3[vertices.Length];
			System.Array.Copy(this.vertices, allVertices, allVertices.Length);
			using (var ex = new XComparer())
			{
				System.Array.Sort(allVertices, A, ex);
			}

			// store index of sorted vertices original one (avoid having to sort normals)
			int[] sortedIdx = new int[allVertices.Length];
			for (int i = 0; i < allVertices.Length; ++i)
			{
				sortedIdx[A[i]] = i;
			}


			for (int i = 0; i < allVertices.Length; ++i)
			{
                // A[i] maps the sorted position back to the original vertex index, and tabVer is
                // always indexed by original index. Its encoding is: 0 means not yet visited, a
                // positive value k means the vertex is kept as new vertex k-1, and a negative
                // value -k means the vertex is merged into the kept vertex with new index k-1.
                int i1 = A[i];   // original index
                if (tabVer[i1] == 0)
                {
                    nNewVertices = nNewVertices + 1;
                    tabVer[i1] = nNewVertices;


					// Do 2 times at i and i-1, while  dist(vi,vi1)<dist
					Float3 vi = allVertices[i];

					for (int j = i + 1; j < allVertices.Length; j++)
					{
						int j1 = A[j];
						if (tabVer[j1] == 0)
						{
							// Compute vj-vi
							Float3 v = allVertices[j] - vi;
							// The vertices are sorted by X. Once the X gap alone is larger than
							// dist, no later vertex can lie within dist, so the scan stops.
							if (v.X > dist)
							{
								break;
							}


							var d2 = v.NormSqr();
							// Squared lengths are compared so that no square root is needed.
							// Example: a diagonal of 10 with eps 1e-6 gives dist 1e-5 and dist2
							// 1e-10.
							if (d2 < dist2)
							{
								var d = Math.Sqrt(d2);
								dMoy = dMoy + d;
								count = count + 1;

								isOneVerticeCollapsed = true;
								tabVer[j1] = -tabVer[i1];
							}

						}
					}

					// This is the same scan going backwards. Vertices before i were either
					// assigned earlier or lie more than dist away in X.
					for (int j = i - 1; j >= 0; j--)
					{
						int j1 = A[j];
						if (tabVer[j1] == 0)
						{
							Float3 v1 = allVertices[j];
							Float3 v = vi - v1;
							if (v.X > dist)
							{
								break;
							}

							var d2 = v.NormSqr();
							if (d2 < dist2)
							{
								var d = Math.Sqrt(d2);
								dMoy = dMoy + d;
								count = count + 1;

								isOneVerticeCollapsed = true;
								tabVer[j1] = -tabVer[i1];
							}

						}
					}
				}
            }

			// If nothing was merged, the mesh is left untouched and the call still counts as a
			// success.
			if (!isOneVerticeCollapsed)
			{
				return true;
			}

			// Something to simplify
			dMoy = dMoy / count;

			Mesh newMesh = new Mesh();
			newMesh.vertices = new Float3[nNewVertices];
			newMesh.triangles = new Int3[triangles.Length];

			if (this.normalsAtVertices != null)
			{
				newMesh.normalsAtVertices = new Float3[nNewVertices];
			}
			if (this.normalsAtTriangles != null)
			{
				newMesh.normalsAtTriangles = new Float3[triangles.Length];
			}

			// Build newMesh.normalsAtVertices/vertices
			nNewVertices = 0;
			// Here i is an original index, and sortedIdx[i] is its position in allVertices. So
			// allVertices[sortedIdx[i]] is simply vertex i. The kept vertices go to slot
			// tabVer[i]-1, which keeps them in the order they were first met in the X sort.
			for (int i = 0; i < allVertices.Length; ++i)
			{
				if (tabVer[i] >= 0)
				{
					Float3 ver = allVertices[sortedIdx[i]];
					// A kept or unvisited vertex with a zero code would have no target slot, so
					// the merge is abandoned.
					if (tabVer[i] == 0)
					{
						newMesh = null;
						return false;
					}

					int nv1 = tabVer[i] - 1;
					newMesh.vertices[nv1] = new Float3(ver);
					if (this.normalsAtVertices != null)
					{
						newMesh.normalsAtVertices[nv1] = new Float3(this.normalsAtVertices[i]);
					}
					nNewVertices = nNewVertices + 1;
				}
			}

			// transform triangles; remove them if a triangle becomes a segment
			int nNewTriangles = 0;
			int nRejected = 0;
			Int3 tr2 = new Int3();
			for (int i = 0; i < triangles.Length; ++i)
			{
				var vi = this.triangles[i];
				for (int j = 0; j < 3; ++j)
				{
					var j1 = vi.Idx[j];
					// Abs(code)-1 is the new index for both kept vertices (+k) and merged vertices
					// (-k). Example: a vertex merged into new vertex 3 carries -4, which maps to
					// 3.
					tr2.Idx[j] = System.Math.Abs(this.tabVer[j1]) - 1;

				}

				// A triangle whose corners merged into fewer than three distinct vertices has
				// become a segment or a point, so it is dropped along with its normal.
				if (tr2.HasIdenticalIndices())
				{
					nRejected = nRejected + 1;
					continue;
				}

				// Keep the triangle and normal record
				newMesh.triangles[nNewTriangles] = new Int3(tr2);
				if (this.normalsAtTriangles != null)
				{
					newMesh.normalsAtTriangles[nNewTriangles] = new Float3(this.normalsAtTriangles[i]);
				}
				nNewTriangles = nNewTriangles + 1;

			}
            // Removes the last words from the tri list
            System.Array.Resize(ref newMesh.triangles, nNewTriangles);
			if (newMesh.normalsAtTriangles != null)
			{
				System.Array.Resize(ref newMesh.normalsAtTriangles, nNewTriangles);
			}



			// Reset discards every cached structure (neighbours, balls, edges, components),
			// because those were built on the old indices.
			this.Reset();

			// Update triangles and vertices and normalsAtVertices, normalsAtTriangles...
			this.vertices = newMesh.vertices;
			this.triangles = newMesh.triangles;
			this.normalsAtVertices = newMesh.normalsAtVertices;
			this.normalsAtTriangles = newMesh.normalsAtTriangles;

			A = null;
			sortedIdx = null;

            return true;
        }


		/// <summary>
		/// Computes the normal at a given triangle
		/// </summary>
		/// <param name="ver">the 3 vertex array defining the triangle</param>
		/// <param name="nor">An output normalized normal vector</param>
		public static bool ComputeNormal(Float3[] ver, out Float3 nor)
		{

			var a = ver[1] - ver[0];
			var b = ver[2] - ver[0];
			nor = Float3.CrossProduct(a, b);
			nor.Normalize();

			return true;

		}

		/// <summary>
		/// Computes the normals at triangles.
		/// </summary>
		/// <returns><c>true</c>, if normals at triangles was computed, <c>false</c> otherwise.</returns>
		public bool ComputeNormalsAtTriangles(bool force = false)
		{
			Float3[] vert = new Float3[3];
			// The cached normals are reused unless force is set. After vertices or triangles
			// change, pass force so that they are recomputed.
			if (this.normalsAtTriangles != null && !force)
			{
				return true;
			}

			if (this.normalsAtTriangles != null)
			{
				System.Array.Resize(ref this.normalsAtTriangles, this.triangles.Length);
				System.Array.Clear(this.normalsAtTriangles, 0, this.triangles.Length);
			}
			else
			{
				this.normalsAtTriangles = new Float3[triangles.Length];
			}

			var nTriangles = triangles.Length;
			for (int i = 0; i < nTriangles; ++i)
			{
				// get the triangle 
				for (int j = 0; j < 3; ++j)
				{
					var ind = triangles[i].Idx[j];
					vert[j] = vertices[ind];
				}

				ComputeNormal(vert, out normalsAtTriangles[i]);
			}
			return true;

		}

		/// <summary>
		/// Computes the vertices balls (ie ordered list of incident triangles for each vertex)
		/// </summary>
		public bool ComputeVerticesBalls(bool force = false)
		{

			if (verticesBalls != null && !force)
			{
				return true;
			}
			verticesBalls = new List<int>[vertices.Length];

			for (int i = 0; i < vertices.Length; ++i)
			{
				verticesBalls[i] = new List<int>();

			}

			// Triangle indices are appended in increasing order, so each ball lists its incident
			// triangles in ascending index.
			for (int i = 0; i < triangles.Length; ++i)
			{
				var tri = triangles[i];
				for (int j = 0; j < 3; ++j)
				{
					int idx = tri.Idx[j];
					verticesBalls[idx].Add(i);

				}

			}

			return true;
		}
		/// <summary>
		/// Compute for each triangle the list of 3 neighbour triangles. -1 value means the triangle is a boundary
		/// </summary>
		public bool ComputeTrianglesNeighbours(bool force = false)
		{

			// The cached links are reused unless force is set. The balls are taken from the cache
			// as they are.
			if (trianglesNeighbors != null && !force)
			{
				return true;
			}

			if (!this.ComputeVerticesBalls())
			{
				return false;
			}
			if (trianglesNeighbors != null)
			{
				System.Array.Resize(ref trianglesNeighbors, this.triangles.Length);
				System.Array.Clear(trianglesNeighbors, 0, this.triangles.Length);
			}
			else
			{
				trianglesNeighbors = new Int3[this.triangles.Length];

			}

			for (int i = 0; i < triangles.Length; ++i)
			{
				trianglesNeighbors[i] = new Int3();
			}

			for (int i = 0; i < this.triangles.Length; ++i) // for each triangle
			{
				Int3 tt = this.triangles[i];
				for (int j = 0; j < 3; ++j) // for each edge
				{
					// Each slot starts at -1 (boundary) in a fresh Int3. A slot that is already
					// set was filled from the other triangle of the same edge.
					if (this.trianglesNeighbors[i].Idx[j] != -1)
					{
						continue;
					}
					Int2 edge01 = tt.GetLocalEdge(j);
					// Any triangle that shares the edge must contain its first vertex, so only
					// that vertex's ball is searched.
					foreach (int ballTri in this.verticesBalls[edge01.Idx[0]])   // belonging to same tri1-tri0 edge
					{
						if (ballTri == i)
						{
							continue;
						}
						int edgeIndex = -1;
						if (this.triangles[ballTri].HasEdge(edge01, out edgeIndex))
						// We found the neighbour of this triangle. We have to set also the one of the other
						{
							trianglesNeighbors[i].Idx[j] = ballTri;
							// If the other side already has a neighbour on that edge, it is not
							// overwritten. This happens when more than two triangles share one
							// edge.
							if (trianglesNeighbors[ballTri].Idx[edgeIndex] != -1)
							{
								break;
							}
							trianglesNeighbors[ballTri].Idx[edgeIndex] = i;
							// neighbor found, no need to continue the search
							break;

						}

					}
				}

			}

			return true;
		}



		/// <summary>
		/// Extracts and set the member variable boundaryEdges
		/// </summary>
		public bool ComputeBoundaryEdges(bool force = false)
		{

			if (boundaryEdges != null && !force)
			{
				return true;
			}
			if (!this.ComputeTrianglesNeighbours())
			{
				return false;
			}

			if (boundaryEdges != null)
			{
				boundaryEdges.Clear();
			}
			else
			{
				this.boundaryEdges = new List<Int2>();
			}


			for (int i = 0; i < this.triangles.Length; ++i)
			{
				Int3 tn = this.trianglesNeighbors[i]; // triangle Neighbour of i_th triangle
				for (int j = 0; j < 3; ++j)
				{
					if (tn.Idx[j] == -1)
					{
						this.boundaryEdges.Add(this.triangles[i].GetLocalEdge(j));
					}

				}

			}

			return true;

		}

		/// <summary>
		/// Updates a bbox ([0] min  [1] max) given one point
		/// </summary>
		private void ExtendBox(Float3[] box, Float3 crd)
		{
			for (int i = 0; i < 3; i++)
			{
				// box[0] holds the minimum and box[1] the maximum on each axis.
				box[0].Crd[i] = Math.Min(crd.Crd[i], box[0].Crd[i]);
				box[1].Crd[i] = Math.Max(crd.Crd[i], box[1].Crd[i]);
			}
		}


		/// <summary>
		/// Computes the connex components of the mesh
		/// </summary>
		public bool ComputeConnexComponents()
		{
			if (!this.ComputeTrianglesNeighbours())
			{
				return false;
			}
			if (flagTri == null)
			{
				flagTri = new bool[this.triangles.Count()];
			}
			else
			{
				Array.Resize(ref flagTri, this.triangles.Length);
			}

			if (this.connexComponents != null)
			{
				this.connexComponents.Clear();
			}
			else
			{
				this.connexComponents = new Dictionary<int, List<int>>();
			}

			if (this.connexComponentsBoundingBoxes != null)
			{
				this.connexComponentsBoundingBoxes.Clear();
			}
			else
			{
				this.connexComponentsBoundingBoxes = new Dictionary<int, Float3[]>();
			}

			Array.Clear(flagTri, 0, flagTri.Length);
			int currTri = 0;
			int connexComponent = 0;
			// do a wave propagation
			var tri = new Stack<int>();

			tri.Push(currTri);

			while (tri.Count() > 0)
			{
				this.connexComponents.Add(connexComponent, new List<int>());
				// The box starts inverted (min = MaxValue, max = MinValue), so the first ExtendBox
				// call sets it to that point.
				this.connexComponentsBoundingBoxes.Add(connexComponent, new [] { new Float3(float.MaxValue, float.MaxValue, float.MaxValue), new Float3(float.MinValue, float.MinValue, float.MinValue) });

				while (tri.Count() > 0)
				{
					// A triangle can sit on the stack several times, so it is only processed on
					// its first pop.
					int curr = tri.Pop();
					if (!flagTri[curr])
					{
						flagTri[curr] = true;

						// Visit all its neighbours
						for (int i = 0; i < 3; i++)
						{
							var neigh = trianglesNeighbors[curr].Idx[i];
							if (neigh >= 0 && !flagTri[neigh])
							{
								tri.Push(neigh);
							}
						}
						// can't go any further : still fill the bbox

						this.connexComponents[connexComponent].Add(curr);
						for (int i = 0; i < 3; ++i)
						{
							var vi = triangles[curr].Idx[i];
							this.ExtendBox(this.connexComponentsBoundingBoxes[connexComponent], this.vertices[vi]);

						}
					}

				}
				connexComponent++;
				// The next component is seeded from the lowest unvisited triangle. When none is
				// left, the stack stays empty and the outer loop ends.
				for (int i = 0; i < this.triangles.Length; ++i)
				{
					if (!this.flagTri[i])
					{
						tri.Push(i);
						break;
					}
				}
			}
			return true;

		}
		/// <summary>
		/// Computes the bounding box.
		/// </summary>
		/// <returns><c>true</c>, if bounding box was computed, <c>false</c> otherwise.</returns>
		private bool ComputeBoundingBox(bool force = false)
		{
            if (this.boundingBox != null && !force)
            {
                return true;
            }



            if (this.boundingBox == null || force)
			{
				// This inverted box is built when none exists yet or when force is set, so the
				// box is recomputed from the vertices alone.
				this.boundingBox = new Float3[] { new Float3(float.MaxValue, float.MaxValue, float.MaxValue), new Float3(float.MinValue, float.MinValue, float.MinValue) };
			}

			for (int i = 0; i < this.vertices.Length; ++i)
			{
				this.ExtendBox(this.boundingBox, this.vertices[i]);
			}



			return true;
		}
		/// <summary>
		/// Marks the sharp edges, ie that verify acos(|n1^n2|)>C, with n1, n2 normals at triangles, C the threshold
		/// if set, boundary edges are computed and stored into a variable internal to the mesh
		/// </summary>
		/// <returns><c>true</c>, if sharp edges and boundary edges was computed, <c>false</c> otherwise.</returns>
		/// <param name="dihedralAngleThreshold">Thresholding on the dihedral angle with which to extract sharp edges (in radians)</param>
		/// <param name="extractBoundaryEdges">If set to <c>true</c> extract boundary edges.</param>
		public bool ComputeSharpEdgesAndBoundaryEdges(float dihedralAngleThreshold, bool extractBoundaryEdges)
		{

			if (!this.ComputeNormalsAtTriangles())
			{
				return false;
			}

			// Neighbour links are needed to tell boundary edges (-1) from shared edges.
			if (this.trianglesNeighbors == null && !this.ComputeTrianglesNeighbours())
			{
				return false;
			}

			// empty vector of sharpEdges
			if (extractBoundaryEdges)
			{
				if (this.boundaryEdges != null)
				{
					boundaryEdges.Clear();
				}
				else
				{
					this.boundaryEdges = new List<Int2>();
				}
			}
			else
			{
				if (this.boundaryEdges != null)
				{
					boundaryEdges.Clear();
				}

				this.boundaryEdges = null;
			}

			if (this.sharpEdges != null)
			{
				this.sharpEdges.Clear();
			}
			else
			{
				this.sharpEdges = new List<Int2>();
			}

			if (flagTri == null)
			{
				flagTri = new bool[this.triangles.Count()];
			}
			else
			{
				Array.Resize(ref flagTri, this.triangles.Length);
			}

			// Initialize does not reset a bool array. The flags written below are not read in this
			// method.
			flagTri.Initialize();

			for (int i = 0; i < this.triangles.Length; ++i)
			{
				var tri = this.triangles[i];
				this.flagTri[i] = true;  // visited
				for (int j = 0; j < 3; ++j)
				{
					// Both triangles visit an interior edge, so each sharp edge is added twice
					// here, once from each side.
					var nei = this.trianglesNeighbors[i].Idx[j];    // could contain negative value -1: means boundary
					if (nei == -1)
					{
						if (extractBoundaryEdges)
						{
							this.boundaryEdges.Add(tri.GetLocalEdge(j));
						}
					}
					else
					{

						Float3 n0 = normalsAtTriangles[i];
						Float3 n1 = normalsAtTriangles[nei];
						// The normals are unit vectors, so acos of their dot product is the angle
						// between the faces in radians. Example: a threshold of 0.5236 marks edges
						// above 30 degrees.
						float a = (float)Math.Acos(Float3.ScalarProduct(n0, n1));
						if (a > dihedralAngleThreshold)
						{
							this.sharpEdges.Add(tri.GetLocalEdge(j));
						}



					}

				}

			}
			return true;
		}
		/// <summary>
		/// Computes the edgelets for each connex component.
		/// </summary>
		/// <returns><c>true</c>, if edgelets for each connex component was computed, <c>false</c> otherwise.</returns>
		/// <param name="dihedralAngleThreshold">Dihedral angle threshold in degrees</param>
		/// <param name="extractBoundaryEdges">Whether boundary edges should be extracted</param>
		public bool ComputeEdgeletsForEachConnexComponent(double dihedralAngleThreshold, bool extractBoundaryEdges)
		{
			// Components are computed only once. An earlier RemoveSmallConnexComponents or
			// KeepOnlyBiggestConnexComponent therefore still restricts which triangles are
			// scanned.
			if (connexComponents == null && !ComputeConnexComponents())
			{
				return false;
			}
            if (connexComponents.Count == 0)
            {
                return false;
            }

			if (!this.ComputeNormalsAtTriangles())
			{
				return false;
			}

			// The threshold arrives in degrees and is converted to radians. Example: 30 gives
			// about 0.5236.
			var dihedralAngle = dihedralAngleThreshold * Math.PI / 180;


			// Just to be sure
			if (boundaryEdges != null)
			{
				boundaryEdges.Clear();
			}
			else
			{
				this.boundaryEdges = new List<Int2>();
			}

			if (this.sharpEdges != null)
			{
				this.sharpEdges.Clear();
			}
			else
			{
				this.sharpEdges = new List<Int2>();
			}
			if (flagTri == null)
			{
				flagTri = new bool[this.triangles.Count()];
			}
			else
			{
				Array.Resize(ref flagTri, this.triangles.Length);
			}

			Array.Clear(flagTri, 0, flagTri.Length);

			Int2 localEdge;
			int adjacentTri;
			Float3 n0, n1;
			if (this.vertex2Edges != null )
			{
				foreach (List<int> list in vertex2Edges)
				{
					if (list != null)
					{
						list.Clear();
					}
				}
				// The lists are cleared and then resized. Entries for vertices without an edge
				// stay null.
				Array.Resize(ref vertex2Edges, vertices.Length);
            }
			else
			{
				vertex2Edges = new List<int>[vertices.Length];
			}

			foreach (KeyValuePair<int, List<int>> kvp in connexComponents)
			{
				var cConnex = kvp.Key;

				foreach (var tri in kvp.Value)
				{
					this.flagTri[tri] = true;  // visited
					for (int j = 0; j < 3; ++j)
					{
						adjacentTri = this.trianglesNeighbors[tri].Idx[j];    // could contain negative value -1: means boundary
						if (adjacentTri == -1)
						{
							if (extractBoundaryEdges)
							{
								var currTri = this.triangles[tri];
								localEdge = currTri.GetLocalEdge(j);
								this.boundaryEdges.Add(localEdge);
								// update vertex2Edges
								for (int k = 0; k < 2; k++)
								{
									if (vertex2Edges[localEdge.Idx[k]] == null)
									{
										vertex2Edges[localEdge.Idx[k]] = new List<int>();
									}
									// Boundary edges are stored as minus one minus their position
									// in boundaryEdges, and sharp edges as the plain position in
									// sharpEdges.
									vertex2Edges[localEdge.Idx[k]].Add(-boundaryEdges.Count);
								}
							}
						}
						else if (!this.flagTri[adjacentTri])  // to avoid considering  edges multiple times
						{

							n0 = normalsAtTriangles[tri];
							n1 = normalsAtTriangles[adjacentTri];
							var upr = (float)Math.Acos(Float3.ScalarProduct(n0, n1));
							var currTri = this.triangles[tri];

							if (upr > dihedralAngle)
							{
								localEdge = currTri.GetLocalEdge(j);
								this.sharpEdges.Add(localEdge);

								// update vertex2Edges
								for (int k = 0; k < 2; k++)
								{
									if (vertex2Edges[localEdge.Idx[k]] == null)
									{
										vertex2Edges[localEdge.Idx[k]] = new List<int>();
									}
									vertex2Edges[localEdge.Idx[k]].Add(sharpEdges.Count() - 1);
								}
							}
						}



					}
				}
			}

			// remove boundary edges from sharpEdges (because it's more costly to do before)
			sharpEdges = sharpEdges.Except(boundaryEdges).ToList();


			return true;
		}
		

		/// <summary>
		/// Computes the length corresponding to the diagonal of a bounding box
		/// </summary>
		/// <returns>a positive length</returns>
		/// <param name="bbox">Bbox.</param>
		private float ComputeBoundingBoxDiagonalLength(Float3[] bbox)
		{
			return (float)Math.Sqrt((bbox[1] - bbox[0]).Norm());
		}

		/// <summary>
		/// Removes any connected component whose bounding box diagonal is smaller than a threshold
		/// </summary>
		/// <returns><c>true</c>, if small connex components was removed, <c>false</c> otherwise.</returns>
		/// <param name="smallConnectedComponentsFilteringThreshold">Small connected components filtering threshold.</param>
		public bool RemoveSmallConnexComponents(float smallConnectedComponentsFilteringThreshold)
		{
			if (!this.ComputeBoundingBox() )
			{
				return false;
			}

			// Normalize the threshold with respect to the diagonal of the Mesh bbox
			var thres = this.ComputeBoundingBoxDiagonalLength(this.boundingBox) * smallConnectedComponentsFilteringThreshold;
			int count = 0;
			foreach (var kvp in this.connexComponentsBoundingBoxes)
			{
				var bbox = kvp.Value;
				var diagLen = this.ComputeBoundingBoxDiagonalLength(bbox);
				if (diagLen < thres)
				{
					// Only the component list is pruned. The entries in the component bounding-box
					// map are kept.
					this.connexComponents.Remove(kvp.Key);
					++count;
				}
			}


			return true;
		}
		/// <summary>
		/// Keeps only the biggest of the connected components of the mesh (in terms of bouding box diagonal), removes the others
		/// </summary>
		/// <returns><c>true</c>, if only biggest connex component was kept, <c>false</c> otherwise.</returns>
		public bool KeepOnlyBiggestConnexComponent()
		{
			if (!this.ComputeBoundingBox() )
			{
				return false;
			}

			// The component with the largest box diagonal is kept. On a tie, the first one found
			// wins.
			float diagMax = float.MinValue;
			int connexMax = -1;
			foreach (var kvp in this.connexComponentsBoundingBoxes)
			{
				var bbox = kvp.Value;
				var diagLen = this.ComputeBoundingBoxDiagonalLength(bbox);
				if (diagLen > diagMax)
				{
					connexMax = kvp.Key;
					diagMax = diagLen;
				}

			}

			foreach (var kvp in this.connexComponentsBoundingBoxes)
			{
				if (kvp.Key != connexMax)
				{
					this.connexComponents.Remove(kvp.Key);
				}
			}



			return true;
		}
		/// <summary>
		/// Computes the edgelets of the mesh
		/// </summary>
		/// <param name="dihedralAngleThreshold">Dihedral angle threshold in degrees</param>
		/// <param name="extractBoundaryEdges">If set to true, extract boundary edges.</param>
		/// <param name="smallConnectedComponentsFilteringThreshold">Small connected components filtering threshold.</param>
		public bool ComputeEdgelets(float dihedralAngleThreshold, bool extractBoundaryEdges, float smallConnectedComponentsFilteringThreshold)
		{
			// The order matters: components must exist before small ones are filtered, and the
			// edges are then taken only from the components that remain.
			if (!this.ComputeConnexComponents())
			{
				return false;
			}

			if (!this.RemoveSmallConnexComponents(smallConnectedComponentsFilteringThreshold))
			{
				return false;
			}
            
			if (!this.ComputeEdgeletsForEachConnexComponent(dihedralAngleThreshold, extractBoundaryEdges))
			{
				return false;
			}


			return true;

		}


		/// <summary>
		/// Writes the connected components : MTL file and one OBJ file (each with a couple of common colors for each connected component)
		/// </summary>
		/// <param name="fileName">File name.</param>
		public bool WriteConnexComponents(string fileName)
		{
			var previousCulture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
			try
			{
			string containingDirectory = Path.GetDirectoryName(fileName);
			string internalName = Path.GetFileNameWithoutExtension(fileName);
			// Write the colours and the faces next to each other so that the OBJ file can find its
			// materials. This culture is set until the call returns, so that floats print
			// with a '.' decimal separator.
			string outFileName = Path.Combine(containingDirectory, internalName);

			// First, define colors in a mtl file
			using (FileStream file = File.Open(outFileName + ".mtl", FileMode.Create))
			{
				using (StreamWriter writer = new StreamWriter(file))
				{
					writer.WriteLine("#MTL file generated by Calnelix.SDK.Mesh. Connex components writing");
					foreach (var co in this.connexComponents)
					{
						var ci = co.Key;
						// Colours repeat every six components. For example, component 7 takes
						// ColorsTab[1], which is green.
						var col = ColorsTab[ci % ColorsTab.Length];
						writer.WriteLine(string.Format("newmtl connex_component{0}", ci));
						writer.WriteLine(string.Format("Kd {0} {1} {2}", col.X, col.Y, col.Z));
					}
					writer.Close();
				}
				
				file.Close();
			}


			// Now write all edgelets as OBJ, so that we can insert em into Blender to check results
			using (FileStream file = File.Open(outFileName + ".obj", FileMode.Create))
			{
				using (StreamWriter writer = new StreamWriter(file))
				{
					writer.WriteLine("#OBJ generated by Calnelix.SDK.Mesh. Connex components writing");
					writer.WriteLine("o TrackingModel");
					writer.WriteLine("mtllib " + outFileName + ".mtl");

					// Write vertices
					for (int i = 0; i < vertices.Length; ++i)
					{
						writer.WriteLine(string.Format("v {0} {1} {2}", this.vertices[i].Crd[0], this.vertices[i].Crd[1], this.vertices[i].Crd[2]));
					}
					foreach (var co in this.connexComponents)
					{
						var ci = co.Key;
						List<int> cl = co.Value;

						writer.WriteLine(string.Format("g connex_component{0}", ci));
						writer.WriteLine(string.Format("usemtl connex_component{0}", ci));

						foreach (var tri in cl)
						{
							Int3 tr = this.triangles[tri];
							// OBJ vertex indices start at 1, so every zero-based index is shifted
							// by one.
							writer.WriteLine(string.Format("f {0} {1} {2}", tr.Idx[0] + 1, tr.Idx[1] + 1, tr.Idx[2] + 1));
						}
					}

					writer.Close();
				}
				
				file.Close();
			}

			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = previousCulture;
			}
			return true;
		}

		/// <summary>
		/// Writes the edget
		/// </summary>
		/// <returns><c>true</c>, if edgelets file was written, <c>false</c> otherwise.</returns>
		/// <param name="fileName">File name.</param>
		public bool WriteEdgeletsFile(string fileName)
		{
			// This forces '.' as the decimal separator until the call returns.
			var previousCulture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
			try
			{
			var a = new Float3[2];
			using (FileStream file = File.Open(fileName, FileMode.Create))
			{
				using (StreamWriter writer = new StreamWriter(file))
				{
					// nb edgelets
					var nTotEdges = this.sharpEdges.Count;
					if (this.boundaryEdges != null)
					{
						nTotEdges += this.boundaryEdges.Count;

					}

					writer.WriteLine(string.Format("{0}", nTotEdges));

					foreach (var x in this.sharpEdges)
					{
						for (int i = 0; i < 2; ++i)
						{
							var i2 = x.Idx[i];
							a[i] = this.vertices[i2];
						}
						var v = a[1] - a[0];
						v.Normalize();
						writer.WriteLine(string.Format("{0} {1} {2} {3} {4} {5}", a[0].X, a[0].Y, a[0].Z, v.X, v.Y, v.Z));
					}

					if (this.boundaryEdges != null)
					{
						foreach (var x in this.boundaryEdges)
						{
							for (int i = 0; i < 2; ++i)
							{
								var i2 = x.Idx[i];
                                a[i] = this.vertices[i2];
							}
                            var v = a[1] - a[0];
                            v.Normalize();
							writer.WriteLine(string.Format("{0} {1} {2} {3} {4} {5}", a[0].X, a[0].Y, a[0].Z, v.X, v.Y, v.Z));
						}

					}









					writer.Close();
				}
				file.Close();
			}



			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = previousCulture;
			}
			return true;


		}



		/// <summary>
		/// Writes all edgelets (sharp and boundary edges) with distinct colors in an obj file.
		/// </summary>
		/// <param name="fileName">File name to write edgelets in.</param>
		public bool WriteEdgeletsAsOBJ(string fileName)
		{
			// This forces '.' as the decimal separator until the call returns.
			var previousCulture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
			try
			{

			// Now write all edgelets as OBJ, so that we can insert em into Blender to check results
			using (FileStream file = File.Open(fileName, FileMode.Create))
			{
				using (StreamWriter writer = new StreamWriter(file))
				{
					writer.WriteLine("#Edglet OBJ generated by Calnelix.SDK.Mesh");

					// Write vertices
					for (int i = 0; i < vertices.Length; ++i)
					{
						writer.WriteLine(string.Format("v {0} {1} {2}", this.vertices[i].Crd[0], this.vertices[i].Crd[1], this.vertices[i].Crd[2]));
					}

					// Write sharp edges
					writer.WriteLine("#Sharp  edges");
					foreach (Int2 edge in this.sharpEdges)
					{
						writer.WriteLine(string.Format("l {0} {1}", edge.Idx[0] + 1, edge.Idx[1] + 1));
					}

					// Write boundary edges
					writer.WriteLine("#Boundary  edges");
					// boundaryEdges is left null when edges were computed without boundary
					// extraction, and then no boundary edge is written.
					if (this.boundaryEdges != null)
					foreach (Int2 edge in this.boundaryEdges)
					{
						writer.WriteLine(string.Format("l {0} {1}", edge.Idx[0] + 1, edge.Idx[1] + 1));
					}

					writer.Close();
				}
				file.Close();
			}
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = previousCulture;
			}
			return true;
		}

		#region IDisposable Implementation
		/// <summary>
		/// Releases the memory of all variables of the object
		/// </summary>
		public void Dispose()
		{
			// Only the references are dropped here, not the cached flag and index buffers.
			vertices = null;
			triangles = null;
			textureCoordinates = null;
			boundingBox = null;
			normalsAtTriangles = null;
			normalsAtVertices = null;
			trianglesNeighbors = null;
			verticesBalls = null;
			sharpEdges = null;
			boundaryEdges = null;
			connexComponents = null;
		}
		#endregion

		/// <summary>
		/// Applies a rigid transformation to a Mesh, with translation,rotation, scaling 
		/// </summary>
		/// <returns><c>true</c>, if transformation was applied, <c>false</c> otherwise.</returns>
		/// <param name="t">Translation as a Vector3D</param>
		/// <param name="q">Rotation as a Quaternion3D</param>
		/// <param name="s">Scaling as a Vector3D</param>
		public bool ApplyTransformation(Vector3D t, Quaternion3D q, Vector3D s)
		{
			foreach (var crd in vertices)
			{
				Vector3D v = new Vector3D(crd.X, crd.Y, crd.Z);

				// The order is scale, then rotation, then translation. The results are written
				// straight into each vertex's coordinates.
				Vector3D w = t + q * v.Scale(s);
				crd.Crd[0] = w.X;
				crd.Crd[1] = w.Y;
				crd.Crd[2] = w.Z;
			}
			return true;
		}

		/// <summary>
		/// Constructor that sets the guid as the default generated one
		/// </summary>
		public Mesh()
		{
			this.guid = System.Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Class that compares 2 Float3 (vector3D) and says if the x coordinate of the first is inferior/equal/sup to the second one
		/// </summary>
		public class XComparer : IComparer, IDisposable
		{
			#region IDisposable Implementation
			public void Dispose()
			{ }
			#endregion

			int IComparer.Compare(Object a, Object b)
			{
				var av = (Float3)a;
				var bv = (Float3)b;
				// Only X is compared, and equal X values count as equal. Vertices that share an X
				// value can therefore end up in any order.
				if (av.X < bv.X)
				{
					return -1;
				}
				else if (av.X == bv.X)
				{
					return 0;
				}
				else { return 1;}

			}

		}
	}
}
