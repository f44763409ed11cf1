/*
 * Loads an OBJ text file into one existing mesh of an ObjectModel. The target mesh's lists are
 * emptied, then v, vn, vt and f records are parsed into vertices, normals, UV pairs and 0-based
 * triangle indices, with en-US culture in force during the parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Calnelix.Serialization.Core
{
  public static class ObjectModelExtensions
  {
    public static bool LoadAndAddOBJMesh(this ObjectModel obj, int idx, string fileName)
    {
      // With 2 meshes, an idx of 2 or more throws IOException.
      if (idx >= obj.Meshes.Count)
        throw new IOException($"Invalid mesh number {idx}. This object model has only {obj.Meshes.Count} meshes");

      // The mesh at idx must be a MeshIndexedTriangles; as gives null for a Primitive.
      var destMesh = obj.Meshes[idx] as MeshIndexedTriangles;

      // Lists are emptied, so the file's data replaces the mesh data instead of adding to it. Null
      // lists are created on first use below.
      if (destMesh.Vertices != null)
        destMesh.Vertices.Clear();

      if (destMesh.Normals != null)
        destMesh.Normals.Clear();

      if (destMesh.TriangleIdexes != null)
        destMesh.TriangleIdexes.Clear();

      if (destMesh.UV != null)
        destMesh.UV.Clear();

      using (FileStream fs = File.Open(fileName, FileMode.Open, FileAccess.Read))
      {
        // float.Parse follows the current culture, so en-US is forced to read '1.5' with a dot.
        // The finally block restores the previous culture.
        var previousCulture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        try
        {
        // Now load the mesh from obj file
        Console.WriteLine("Loading mesh file " + fileName);
        using (StreamReader sr = new StreamReader(fs))
        {
          // read all lines
          while (!sr.EndOfStream)
          {
            var line = sr.ReadLine();
            line = line.TrimStart();
            if ((line.Length < 1) || (line[0] == '#')) // ignore comments
              continue;
            var splittedLine = line.Split(' ');

            // Records other than v, vn, vt and f fall through the switch and are ignored.
            switch (splittedLine[0])
            {
              // Exactly 'v x y z' is accepted; a fourth coordinate gives 5 tokens and throws.
              case "v":
                if (splittedLine.Length != 4)
                  throw new IOException("Invalid line in OBJ file " + fileName + ": " + line);
                Vertex v = new Vertex(float.Parse(splittedLine[1]), float.Parse(splittedLine[2]), float.Parse(splittedLine[3]));
                if (destMesh.Vertices == null)
                  destMesh.Vertices = new List<Vertex>();
                destMesh.Vertices.Add(v);
                break;
              case "vn":
                if (splittedLine.Length != 4)
                  throw new IOException("Invalid line in OBJ file " + fileName + ": " + line);
                Normal n = new Normal(float.Parse(splittedLine[1]), float.Parse(splittedLine[2]), float.Parse(splittedLine[3]));
                if (destMesh.Normals == null)
                  destMesh.Normals = new List<Normal>();
                destMesh.Normals.Add(n);
                break;
              // 'vt 0.5 1' appends 0.5 then 1 to UV.
              case "vt":
                if (splittedLine.Length != 3)
                  throw new IOException("Invalid line in OBJ file " + fileName + ": " + line);
                if (destMesh.UV == null)
                  destMesh.UV = new List<float>();
                destMesh.UV.Add(float.Parse(splittedLine[1]));
                destMesh.UV.Add(float.Parse(splittedLine[2]));
                break;
              // Only triangles pass: 'f a b c' gives 4 tokens, and quads throw.
              case "f":
                if (splittedLine.Length != 4)
                  throw new IOException("Invalid line in OBJ file " + fileName + ": " + line);
                if (destMesh.TriangleIdexes == null)
                  destMesh.TriangleIdexes = new List<int>();
                for (int i = 1; i < 4; i++)
                {
                  // 'f 1/4/2 ...' keeps vertex 1, stored 0-based as 0; texture and normal indices are dropped.
                  var idxFromObj = splittedLine[i].Split('/');
                  destMesh.TriangleIdexes.Add(Int32.Parse(idxFromObj[0]) - 1);
                }
                break;
            }
          }
          sr.Close();
        }
        }
        finally
        {
          Thread.CurrentThread.CurrentCulture = previousCulture;
        }
        fs.Close();
      }
      // Failures surface as exceptions, so the result is true whenever the method returns.
      return true;
    }
  }
}
