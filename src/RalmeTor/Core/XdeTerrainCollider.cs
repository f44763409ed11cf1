/*
 * Builds collision meshes for a rectangular part of a Unity Terrain when the object wakes. The
 * area is cut into a grid of chunks, and each TerrainChunk keeps the coarsest power-of-two height
 * grid whose bilinear interpolation stays within maxError of the finest samples. Once all chunks
 * are built, WeldChunks bends each finer chunk's border onto its coarser neighbors' edges.
 * GenerateMeshes then packs blocks of chunks into meshSubdivisions² meshes, each on a child object
 * with an XdeMeshCollider and, optionally, a renderer.
 */
using System.Collections.Generic;
using UnityEngine;
using xde;

namespace RalmeTor.Core
{
  /// <summary>
  /// Awake runs before scripts with the default order of 0, so the collider children exist before
  /// their Awake.
  /// </summary>
  [DefaultExecutionOrder(-10)]
  public class XdeTerrainCollider : MonoBehaviour
  {
    [Tooltip("Terrain used for collider")]
    public Terrain terrain;
    [Tooltip("Part of the terrain to physicalise")]
    public Rect colliderBounds = new Rect(0f, 0f, 1f, 1f);
    [Tooltip("Subdivision of collider into several meshes"), Range(1, 1000)]
    public int meshSubdivisions = 1;
    [Tooltip("Resolution of grid for each collider mesh"), Range(1, 1000)]
    public int meshResolution = 10;

    [Tooltip("Maximal subdivision level of a grid chunk"), Range(0, 20)]
    public int maxDepth = 5;
    [Tooltip("Maximum error allowed when lowering chunk detail level (meters)")]
    public float maxError = 1f;

    [Tooltip("Dilation value to apply to generated Mesh Collider")]
    public double dilation;
    [Tooltip("Create a mesh renderer to visualize generated mesh")]
    public bool createRenderer;
    [Tooltip("Material to apply to renderer if used")]
    public Material material;
    /// <summary>
    /// Chunks per side over the whole area; meshResolution 10 and meshSubdivisions 2 give 18, or
    /// 324 chunks.
    /// </summary>
    public int GridResolution { get { return (meshResolution - 1) * meshSubdivisions; } }
    private List<TerrainChunk> chunks;
    /// <summary>
    /// One grid cell: X and Z are its indices, and points holds its square height grid stored
    /// x-fastest as i + GridSize*j.
    /// </summary>
    public class TerrainChunk
    {
      public int X;
      public int Z;

      private Vector3 minBound;
      private Vector3 maxBound;

      /// <summary>
      /// depth is the level kept after simplification; a larger value means more points.
      /// </summary>
      public int depth;
      public int maxDepth;
      public int startResolution;
      public int GridSize { get { return DepthResolution(depth); } }

      public Vector3[] points;
      /// <summary>
      /// heavyPoints holds the finest samples only from CheckResolution until the end of
      /// GeneratePoints.
      /// </summary>
      public Vector3[] heavyPoints;

      public Terrain terrain;
      private float maxError;
      public TerrainChunk(Terrain terr, int x, int z, Vector3 mnBound, Vector3 mxBound, int res, int mxdepth, float mxError)
      {
        terrain = terr;
        this.X = x;
        this.Z = z;
        this.maxDepth = mxdepth;
        this.depth = 0;
        this.startResolution = res;
        this.minBound = mnBound;
        this.maxBound = mxBound;
        this.maxError = mxError;
      }

      /// <summary>
      /// With startResolution 2 this is 2^d+1, so level 0 keeps just the four corners.
      /// </summary>
      int DepthResolution(int d)
      {
        return (((startResolution - 1) << d)) + 1;
      }

      /// <summary>
      /// Keeps every stride-th fine sample: maxDepth 5 and finalDepth 3 give depth 2, gridSize 5
      /// and stride 8, so fine indices 0, 8, 16, 24 and 32 of 33 on each axis. This must run for
      /// all chunks before welding, which reads neighbors' depth and points.
      /// </summary>
      public void
      GeneratePoints()
      {
        int finalDepth = CheckResolution();
        depth = maxDepth - finalDepth;
        int gridSize = GridSize;
        int stride = 1 << finalDepth;
        int depthRes = DepthResolution(maxDepth);

        points = new Vector3[gridSize * gridSize];
        for (int i = 0; i < gridSize; i++)
        {
          for (int j = 0; j < gridSize; j++)
          {
            points[i + gridSize * j] = heavyPoints[stride * (i + depthRes * j)];
          }
        }
        // The fine samples are released once the reduced grid is built.
        heavyPoints = null;
      }
      /// <summary>
      /// Returns how many times the finest grid can be halved. Level n uses cells 2^(n+1) fine
      /// samples wide. It interpolates each cell's four corners bilinearly and compares the result
      /// with every other sample in the cell. The first sample off by more than maxError stops the
      /// search at n. A flat terrain passes every level and returns maxDepth, leaving only the
      /// corners.
      /// </summary>
      int CheckResolution()
      {
        int depthRes = DepthResolution(maxDepth);
        heavyPoints = new Vector3[depthRes * depthRes];
        int res = depthRes;
        int limit = res - 1;
        float step_x = (maxBound.x - minBound.x) / limit;
        float step_z = (maxBound.z - minBound.z) / limit;

        for (int i = 0; i < res; i++)
        {
          for (int j = 0; j < res; j++)
          {
            // Both bound ends are sampled, so a chunk's border samples lie on its neighbor's
            // border; y is the terrain height there.
            var posV = new Vector3(minBound.x + i * step_x, 0, minBound.z + j * step_z);
            posV.y = terrain.SampleHeight(posV);
            heavyPoints[i + res * j] = posV;
          }
        }
        int depthchecked = 0;
        for (; depthchecked < maxDepth; depthchecked++)
        {
          int terrainDepth = maxDepth - depthchecked - 1;
          // With maxDepth 5 and n 0, stride is 2 and currDepthRes is 16 cells per side.
          int stride = 2 << depthchecked;
          int currDepthRes = DepthResolution(terrainDepth) - 1;
          float t = 1.0f / stride;
          for (int i = 0; i < currDepthRes; i++)
          {
            for (int j = 0; j < currDepthRes; j++)
            {
              var minH = stride * i + depthRes * stride * j;
              float aa = heavyPoints[minH].y;
              float ab = heavyPoints[minH + stride].y;
              float ba = heavyPoints[minH + depthRes * stride].y;
              float bb = heavyPoints[minH + depthRes * stride + stride].y;
              for (int di = 0; di <= stride; di++)
              {
                for (int dj = 0; dj <= stride; dj++)
                {
                  if ((di != 0 && di != stride) || (dj != 0 && dj != stride)) // don't check interpolation for known values aa, ab, ba, bb
                  {
                    float interpolation = Mathf.Lerp(Mathf.Lerp(aa, ab, di * t), Mathf.Lerp(ba, bb, di * t), dj * t);
                    // res equals depthRes here, so this indexes the same rows as the corners.
                    float height = heavyPoints[minH + di + res * dj].y;
                    if (Mathf.Abs(interpolation - height) > maxError)
                    {
                      return depthchecked;
                    }
                  }
                }
              }
            }
          }
        }
        // Reached only when every level passed, so the value equals maxDepth.
        return depthchecked;

      }
    }
    /// <summary>
    /// Chunks are stored x-fastest, matching GetChunk's i + j*GridResolution, and all are generated
    /// before WeldChunks because welding compares neighbors' depths.
    /// </summary>
    void GenerateChunks(Vector3 b0, Vector3 b1)
    {
      int grdResolution = GridResolution;
      float stepX = (b1.x - b0.x) / grdResolution;
      float stepZ = (b1.z - b0.z) / grdResolution;
      chunks = new List<TerrainChunk>(grdResolution * grdResolution);
      for (int j = 0; j < grdResolution; j++)
      {
        for (int i = 0; i < grdResolution; i++)
        {
          Vector3 mn = new Vector3(b0.x + i * stepX, 0.0f, b0.z + j * stepZ);
          Vector3 mx = mn + new Vector3(stepX, 0.0f, stepZ);
          // startResolution 2 gives each chunk 2^d+1 points per side at level d.
          var chunk = new TerrainChunk(terrain, i, j, mn, mx, 2, maxDepth, maxError);
          chunks.Add(chunk);
        }
      }
      for (int index = 0; index < chunks.Count; index++)
      {
        var chunk = chunks[index];
        chunk.GeneratePoints();
      }

      WeldChunks();
    }

    /// <summary>
    /// Returns null outside the grid, so border chunks have no neighbor on that side.
    /// </summary>
    TerrainChunk GetChunk(int i, int j)
    {
      int grdResolution = GridResolution;
      if (i < 0 || j < 0 || j >= grdResolution || i >= grdResolution)
      {
        return null;
      }
      int index = i + j * grdResolution;
      return chunks[index];
    }
    void WeldChunks()
    {
      int grdResolution = GridResolution;
      for (int j = 0; j < grdResolution; j++)
      {
        for (int i = 0; i < grdResolution; i++)
        {
          // Arguments are passed as (j, i); both loops span the full grid, so every chunk is
          // welded once.
          WeldChunk(j, i);
        }
      }
    }

    /// <summary>
    /// Only the finer chunk of a pair changes. Its edge points between two coarse vertices are set
    /// on the line joining them, so the edge follows the coarse neighbor. For example, a depth 3
    /// chunk (9 points) beside a depth 1 neighbor (3 points) has depthStride 4. On each coarse
    /// segment, rows 1 to 3 get t of 0.25, 0.5 and 0.75, and multiples of 4 stay as sampled.
    /// </summary>
    void WeldChunk(int I, int J)
    {
      TerrainChunk chunk = GetChunk(I, J);
      int gridSize = chunk.GridSize;

      // Neighbor at larger x: its first column drives this chunk's last column.
      TerrainChunk neighborChunk = GetChunk(I + 1, J);
      if (neighborChunk != null && neighborChunk.depth< chunk.depth)
      {
        int depthDiff = chunk.depth - neighborChunk.depth;
        int depthStride = 1 << depthDiff;
        int rGridSize = neighborChunk.GridSize;
        int gridSizeMax = gridSize - 1;
        float tDepthStep = 1.0f / depthStride;
        for (int i = 0; i < rGridSize - 1; ++i)
        {
          float rh0 = neighborChunk.points[rGridSize * i].y;
          float rh1 = neighborChunk.points[rGridSize * (i + 1)].y;
          for (int j = 1; j < depthStride; ++j)
          {
            int index = i * depthStride + j;
            float t = tDepthStep * j;
            chunk.points[gridSizeMax + gridSize * index].y = rh0 * (1 - t) + rh1 * t;
          }
        }
      }
      // Neighbor at smaller x: its last column drives this chunk's first column.
      TerrainChunk leftNeighborChunk = GetChunk(I - 1, J);
      if (leftNeighborChunk !=null && leftNeighborChunk.depth< chunk.depth)
      {
        int depthDiff = chunk.depth - leftNeighborChunk.depth;
        int depthStride = 1 << depthDiff;
        int lGridSize = leftNeighborChunk.GridSize;
        int lZeroIdx = 0;
        float tDepthStep = 1.0f / depthStride;
        for (int i = 0; i < lGridSize - 1; i++)
        {
          int lMaxIndex = lGridSize - 1;
          float lh0 = leftNeighborChunk.points[lMaxIndex + lGridSize * i].y;
          float lh1 = leftNeighborChunk.points[lMaxIndex + lGridSize * (i + 1)].y;
          for (int j = 1; j < depthStride; ++j)
          {
            int index = i * depthStride + j;
            float t = tDepthStep * j;
            chunk.points[lZeroIdx + gridSize * index].y = lh0* (1 - t) + lh1 * t;
          }
        }
      }

      // Neighbor at larger z: its first row drives this chunk's last row.
      TerrainChunk upNeighborChunk = GetChunk(I, J + 1);
      if (upNeighborChunk != null && upNeighborChunk.depth < chunk.depth)
      {
        int depthDiff = chunk.depth - upNeighborChunk.depth;
        int depthStride = 1 << depthDiff;
        int uGridSize = upNeighborChunk.GridSize;
        int depthMax = gridSize - 1;
        float tDepthStep = 1.0f / depthStride;
        for (int i = 0; i < uGridSize - 1; ++i)
        {
          int uZeroIdx = 0;
          float uh0 = upNeighborChunk.points[i + uGridSize * uZeroIdx].y;
          float uh1 = upNeighborChunk.points[i + 1 + uGridSize * uZeroIdx].y;
          for (int j = 1; j < depthStride; ++j)
          {
            int index = i * depthStride + j;
            float t = tDepthStep * j;
            chunk.points[index + gridSize *depthMax].y = uh0 * (1 - t) + uh1 * t;
          }
        }
      }
      // Neighbor at smaller z: its last row drives this chunk's first row.
      TerrainChunk downNeighborChunk = GetChunk(I, J - 1);
      if (downNeighborChunk!= null && downNeighborChunk.depth < chunk.depth)
      {
        int depthDiff = chunk.depth - downNeighborChunk.depth;
        int depthStride = 1 << depthDiff;
        int dGridSizeMax = downNeighborChunk.GridSize - 1;
        int dZero = 0;
        float tDepthStep = 1.0f / depthStride;
        for (int i = 0; i < dGridSizeMax; ++i)
        {
          int maxIndex = downNeighborChunk.GridSize - 1;
          var lh0 = downNeighborChunk.points[i + downNeighborChunk.GridSize * maxIndex].y;
          var lh1 = downNeighborChunk.points[i + 1 + downNeighborChunk.GridSize * maxIndex].y;
          for (int j = 1; j < depthStride; ++j)
          {
            int index = i * depthStride + j;
            float t = tDepthStep * j;
            chunk.points[index + gridSize * dZero].y = lh0 * (1 - t) + lh1 * t;
          }
        }
      }
    }

    /// <summary>
    /// Maps colliderBounds onto the terrain's world rectangle: a terrain spanning x 0 to 1000 with
    /// xMin 0.25 and xMax 0.75 gives 250 to 750. Height is zeroed because chunks sample y
    /// themselves.
    /// </summary>
    void GenerateMeshes()
    {
      Bounds TerrainBounds = terrain.terrainData.bounds;
      var terrainPosition = terrain.GetPosition();
      Vector3 b0 = TerrainBounds.min + terrainPosition;
      Vector3 b1 = TerrainBounds.max + terrainPosition;
      b0.y = b1.y = 0;
      float x0 = Mathf.Lerp(b0.x, b1.x, colliderBounds.xMin);
      float x1 = Mathf.Lerp(b0.x, b1.x, colliderBounds.xMax);
      float z0 = Mathf.Lerp(b0.z, b1.z, colliderBounds.yMin);
      float z1 = Mathf.Lerp(b0.z, b1.z, colliderBounds.yMax);
      var minBounds = new Vector3(x0, 0, z0);
      var maxBounds = new Vector3(x1, 0, z1);
      GenerateChunks(minBounds, maxBounds);
      for (int i = 0; i < meshSubdivisions; i++)
      {
        for (int j = 0; j < meshSubdivisions; j++)
        {
          // Only a preallocation hint; the lists grow if the chunks need more.
          int vertsCapacity = (meshResolution * meshResolution) << (maxDepth / 2);
          List<Vector3> verts = new List<Vector3>{};
          verts.Capacity = vertsCapacity;
          List<int> indices = new List<int>(vertsCapacity * 6);
          int offset = 0;
          {
            int grdResolution = meshResolution - 1;
            for (int t = 0; t < grdResolution; t++)
            {
              for (int k = 0; k < grdResolution; k++)
              {
                // Mesh (j, i) takes the block starting at x chunk j*grdResolution and z chunk
                // i*grdResolution; with meshResolution 10, x chunks 9 to 17 go to mesh j=1.
                int chunkInV = j * grdResolution + k;
                int chunkInU = i * grdResolution + t;
                var subchunk = GetChunk(chunkInV, chunkInU);
                if(subchunk!=null)
                {
                  //Add grid vertices
                  verts.AddRange(subchunk.points);
                  //Add indices
                  int gridSize = subchunk.GridSize;
                  // Whole chunk grids are appended, so border vertices are duplicated between
                  // chunks rather than shared.
                  int gridSizeMax = gridSize - 1;
                  for (int u = 0; u < gridSizeMax; u++)
                  {
                    for (int v = 0; v < gridSizeMax; v++)
                    {
                      // offset is this chunk's first vertex in verts; cell (u, v) becomes two
                      // triangles over minindex, minindex+1, max and max+1, where max is one step
                      // further in z.
                      int minindex = u + v * gridSize + offset;
                      int max = minindex + gridSize;
                      indices.Add(minindex);
                      indices.Add(max + 1);
                      indices.Add(minindex + 1);
                      indices.Add(minindex);
                      indices.Add(max);
                      indices.Add(max + 1);
                    }
                  }
                  // grid offset
                  offset += gridSize * gridSize;
                } 
              }
            }
          }

          Mesh mesh = new Mesh();
          mesh.name = terrain.name + $"_xdecollider{j}_{i}";
          // 32-bit indices allow more than 65535 vertices per mesh.
          mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
          mesh.vertices = verts.ToArray();
          mesh.triangles = indices.ToArray();;
          mesh.RecalculateBounds();
          mesh.RecalculateNormals();;
          GameObject go = new GameObject($"terrainCollider{j}_{i}");
          go.transform.SetParent(this.gameObject.transform, false);
          var filter = go.AddComponent<MeshFilter>();
          filter.sharedMesh = mesh;

          // The filter and the collider share one mesh instance, and the collider takes this
          // component's dilation.
          var collider = go.AddComponent<XdeMeshCollider>();
          collider.dilation = dilation;
          collider.mesh = mesh;
          if(createRenderer)
          {
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.material= material;
          }
        }
      }
    }

    /// <summary>
    /// Draws the collider area's outline in yellow, 10 units above the sampled terrain, as four
    /// polylines along its edges.
    /// </summary>
    void OnDrawGizmosSelected()
    {
      if (terrain == null)
      {
        return;
      }
      float terrainY = 10;

      Bounds TerrainBounds = terrain.terrainData.bounds;
      var terrainPosition = terrain.GetPosition();
      Vector3 b0 = TerrainBounds.min + terrainPosition;
      Vector3 b1 = TerrainBounds.max + terrainPosition;
      float x0 = Mathf.Lerp(b0.x, b1.x, colliderBounds.xMin);
      float x1 = Mathf.Lerp(b0.x, b1.x, colliderBounds.xMax);
      float z0 = Mathf.Lerp(b0.z, b1.z, colliderBounds.yMin);
      float z1 = Mathf.Lerp(b0.z, b1.z, colliderBounds.yMax);

      // GridResolution 9 and maxDepth 5 give 9<<1 = 18 points per edge; a result of zero or less
      // falls back to 10.
      int realResolution = GridResolution << (maxDepth / 4);
      if (realResolution <= 0)
      {
        realResolution = 10;
      }
      float step = 1.0f / (realResolution - 1);
      Gizmos.color = Color.yellow;
      Vector3 p = new Vector3(x0, 0, z0);
      p.y = terrain.SampleHeight(p) + terrainY;
      for (int i = 0; i < realResolution - 1; i++)
      {
        Vector3 cell = new Vector3(Mathf.Lerp(x0, x1, (i + 1) * step), 0, z0);
        cell.y = terrain.SampleHeight(cell) + terrainY;
        Gizmos.DrawLine(p, cell);
        p = cell;
      }
      Vector3 p2 = new Vector3(x0, 0, z0);
      p2.y = terrain.SampleHeight(p2) + terrainY;
      for (int i = 0; i < realResolution - 1; i++)
      {
        Vector3 cell = new Vector3(x0, 0, Mathf.Lerp(z0, z1, (i + 1) * step));
        cell.y = terrain.SampleHeight(cell) + terrainY;
        Gizmos.DrawLine(p2, cell);
        p2 = cell;
      }
      Vector3 p3 = new Vector3(x0, 0, z1);
      p3.y = terrain.SampleHeight(p3) + terrainY;
      for (int i = 0; i < realResolution - 1; i++)
      {
        Vector3 cell = new Vector3(Mathf.Lerp(x0, x1, (i + 1) * step), 0, z1);
        cell.y = terrain.SampleHeight(cell) + terrainY;
        Gizmos.DrawLine(p3, cell);
        p3 = cell;
      }

      Vector3 p4 = new Vector3(x1, 0, z0);
      p4.y = terrain.SampleHeight(p4) + terrainY;
      for (int i = 0; i < realResolution - 1; i++)
      {
        Vector3 cell = new Vector3(x1, 0, Mathf.Lerp(z0, z1, (i + 1) * step));
        cell.y = terrain.SampleHeight(cell) + terrainY;
        Gizmos.DrawLine(p4, cell);
        p4 = cell;
      }

    }

    // Use this for initialization
    void Awake()
    {
      // Each Awake creates new children and meshes; nothing here removes earlier ones.
      GenerateMeshes();
    }
  }
}
