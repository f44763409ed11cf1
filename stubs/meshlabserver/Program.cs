// Stand-in for meshlabserver, MeshLab's command-line tool, which the Calnelix SDK runs to convert,
// clean and decimate tracking models:
//   meshlabserver -i <input mesh> -o <output mesh> -s <script.mlx> [-om vn fn]
// It reads the input mesh (OBJ, or ASCII or binary STL), applies in order the filters of the .mlx
// script that the SDK writes, and writes the output mesh in the format of its extension (OBJ, with
// vertex normals when -om asks for vn, or ASCII STL). Filters done for real: Remove Duplicate
// Faces, Remove Duplicated Vertex, Remove Faces from Non Manifold Edges, Remove Unreferenced Vertex,
// Remove Zero Area Faces, Subdivision Surfaces: Midpoint (every edge is split), and Quadric Edge
// Collapse Decimation done as a plain vertex-clustering decimation to at most TargetFaceNum faces.
// Any other filter, or a file it can't read, ends it with exit code 1.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

static class Program
{
    static List<double[]> V = new List<double[]>();
    static List<int[]> F = new List<int[]>();

    static int Main(string[] args)
    {
        try
        {
            string input = Arg(args, "-i"), output = Arg(args, "-o"), script = Arg(args, "-s");
            bool normals = Array.IndexOf(args, "vn") > Array.IndexOf(args, "-om") && Array.IndexOf(args, "-om") >= 0;
            Read(input);
            Console.WriteLine("Loaded {0}: {1} vertices, {2} faces", input, V.Count, F.Count);
            if (script != null)
            {
                foreach (var filter in XDocument.Load(script).Root.Elements("filter"))
                {
                    var name = (string)filter.Attribute("name");
                    var p = filter.Elements("Param").ToDictionary(e => (string)e.Attribute("name"), e => (string)e.Attribute("value"));
                    Apply(name, p);
                    Console.WriteLine("Applied filter {0}: {1} vertices, {2} faces", name, V.Count, F.Count);
                }
            }
            Write(output, normals);
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }

    static string Arg(string[] args, string key)
    {
        int i = Array.IndexOf(args, key);
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
    }

    static double D(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }

    static void Read(string file)
    {
        var bytes = File.ReadAllBytes(file);
        var ext = Path.GetExtension(file).ToLowerInvariant();
        if (ext == ".obj")
        {
            foreach (var line in Encoding.UTF8.GetString(bytes).Split('\n'))
            {
                var t = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length >= 4 && t[0] == "v")
                    V.Add(new[] { D(t[1]), D(t[2]), D(t[3]) });
                else if (t.Length >= 4 && t[0] == "f")
                {
                    var c = t.Skip(1).Select(x => int.Parse(x.Split('/')[0])).Select(i => i > 0 ? i - 1 : V.Count + i).ToList();
                    for (int k = 2; k < c.Count; k++)
                        F.Add(new[] { c[0], c[k - 1], c[k] });
                }
            }
        }
        else if (ext == ".stl")
        {
            if (bytes.Length >= 84 && 84 + 50L * BitConverter.ToUInt32(bytes, 80) == bytes.Length)
            {
                for (int t = 0; t < BitConverter.ToUInt32(bytes, 80); t++)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        int o = 96 + t * 50 + k * 12;
                        V.Add(new double[] { BitConverter.ToSingle(bytes, o), BitConverter.ToSingle(bytes, o + 4), BitConverter.ToSingle(bytes, o + 8) });
                    }
                    F.Add(new[] { V.Count - 3, V.Count - 2, V.Count - 1 });
                }
            }
            else
            {
                foreach (var line in Encoding.ASCII.GetString(bytes).Split('\n'))
                {
                    var t = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (t.Length == 4 && t[0] == "vertex")
                    {
                        V.Add(new[] { D(t[1]), D(t[2]), D(t[3]) });
                        if (V.Count % 3 == 0)
                            F.Add(new[] { V.Count - 3, V.Count - 2, V.Count - 1 });
                    }
                }
            }
        }
        else
            throw new IOException("Unknown format " + ext);
    }

    static void Apply(string name, Dictionary<string, string> p)
    {
        switch (name)
        {
            case "Remove Duplicated Vertex":
                Cluster(0);
                break;
            case "Remove Duplicate Faces":
                var seen = new HashSet<string>();
                F = F.Where(f => seen.Add(string.Join(",", f.OrderBy(i => i)))).ToList();
                break;
            case "Remove Zero Area Faces":
                F = F.Where(f => Area(f) > 0).ToList();
                break;
            case "Remove Faces from Non Manifold Edges":
                // Each edge keeps the first two faces that use it.
                var uses = new Dictionary<long, int>();
                F = F.Where(f => Edges(f).All(e => !uses.ContainsKey(e) || uses[e] < 2) && Edges(f).All(e => { uses[e] = uses.ContainsKey(e) ? uses[e] + 1 : 1; return true; })).ToList();
                break;
            case "Remove Unreferenced Vertex":
                var used = F.SelectMany(f => f).Distinct().OrderBy(i => i).ToList();
                var map = new Dictionary<int, int>();
                foreach (var i in used)
                    map[i] = map.Count;
                V = used.Select(i => V[i]).ToList();
                F = F.Select(f => f.Select(i => map[i]).ToArray()).ToList();
                break;
            case "Quadric Edge Collapse Decimation":
                // Only TargetFaceNum is read; the filter's other parameters, such as the quality
                // threshold and boundary preservation that MeshLab honours, are ignored here.
                Decimate(int.Parse(p["TargetFaceNum"]));
                break;
            case "Subdivision Surfaces: Midpoint":
                for (int it = 0; it < int.Parse(p["Iterations"]); it++)
                    Subdivide();
                break;
            default:
                throw new NotSupportedException("Filter not supported: " + name);
        }
    }

    static IEnumerable<long> Edges(int[] f)
    {
        for (int k = 0; k < 3; k++)
            yield return (long)Math.Min(f[k], f[(k + 1) % 3]) << 32 | (uint)Math.Max(f[k], f[(k + 1) % 3]);
    }

    static double[] Sub(double[] a, double[] b) { return new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] }; }

    static double[] Cross(double[] a, double[] b) { return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] }; }

    static double Area(int[] f)
    {
        var c = Cross(Sub(V[f[1]], V[f[0]]), Sub(V[f[2]], V[f[0]]));
        return Math.Sqrt(c[0] * c[0] + c[1] * c[1] + c[2] * c[2]) / 2;
    }

    /// <summary>
    /// Merges the vertices that fall in the same cell of a grid of the given size (0: identical
    /// vertices) into their mean, and drops the faces that become degenerate.
    /// </summary>
    static void Cluster(double cell)
    {
        var index = new Dictionary<string, int>();
        var sums = new List<double[]>();
        var remap = new int[V.Count];
        for (int i = 0; i < V.Count; i++)
        {
            var key = cell > 0 ? string.Join(",", V[i].Select(x => Math.Floor(x / cell))) : string.Join(",", V[i].Select(x => x.ToString("R", CultureInfo.InvariantCulture)));
            int j;
            if (!index.TryGetValue(key, out j))
            {
                index[key] = j = sums.Count;
                sums.Add(new double[4]);
            }
            for (int k = 0; k < 3; k++)
                sums[j][k] += V[i][k];
            sums[j][3]++;
            remap[i] = j;
        }
        V = sums.Select(s => new[] { s[0] / s[3], s[1] / s[3], s[2] / s[3] }).ToList();
        F = F.Select(f => f.Select(i => remap[i]).ToArray()).Where(f => f[0] != f[1] && f[1] != f[2] && f[0] != f[2]).ToList();
    }

    /// <summary>
    /// Finds by bisection the smallest grid cell whose clustering leaves at most target faces.
    /// </summary>
    static void Decimate(int target)
    {
        if (F.Count <= target)
            return;
        List<double[]> v0 = V;
        List<int[]> f0 = F;
        var min = Enumerable.Range(0, 3).Select(k => v0.Min(v => v[k])).ToArray();
        var max = Enumerable.Range(0, 3).Select(k => v0.Max(v => v[k])).ToArray();
        double lo = 0, hi = Math.Sqrt(Enumerable.Range(0, 3).Sum(k => (max[k] - min[k]) * (max[k] - min[k]))) + 1e-9;
        for (int step = 0; step < 40; step++)
        {
            double mid = (lo + hi) / 2;
            V = v0;
            F = f0;
            Cluster(mid);
            if (F.Count > target) lo = mid; else hi = mid;
        }
        V = v0;
        F = f0;
        Cluster(hi);
    }

    static void Subdivide()
    {
        var mids = new Dictionary<long, int>();
        Func<int, int, int> mid = (a, b) =>
        {
            long key = (long)Math.Min(a, b) << 32 | (uint)Math.Max(a, b);
            int m;
            if (!mids.TryGetValue(key, out m))
            {
                mids[key] = m = V.Count;
                V.Add(new[] { (V[a][0] + V[b][0]) / 2, (V[a][1] + V[b][1]) / 2, (V[a][2] + V[b][2]) / 2 });
            }
            return m;
        };
        F = F.SelectMany(f =>
        {
            int ab = mid(f[0], f[1]), bc = mid(f[1], f[2]), ca = mid(f[2], f[0]);
            return new[] { new[] { f[0], ab, ca }, new[] { ab, f[1], bc }, new[] { ca, bc, f[2] }, new[] { ab, bc, ca } };
        }).ToList();
    }

    static double[] Normal(int[] f)
    {
        var c = Cross(Sub(V[f[1]], V[f[0]]), Sub(V[f[2]], V[f[0]]));
        var l = Math.Sqrt(c[0] * c[0] + c[1] * c[1] + c[2] * c[2]);
        return l > 0 ? new[] { c[0] / l, c[1] / l, c[2] / l } : new double[3];
    }

    static string S(double x) { return x.ToString("R", CultureInfo.InvariantCulture); }

    static void Write(string file, bool normals)
    {
        var text = new StringBuilder();
        var ext = Path.GetExtension(file).ToLowerInvariant();
        if (ext == ".obj")
        {
            text.AppendLine("# meshlabserver stand-in");
            foreach (var v in V)
                text.AppendLine("v " + S(v[0]) + " " + S(v[1]) + " " + S(v[2]));
            if (normals)
            {
                var n = V.Select(_ => new double[3]).ToList();
                foreach (var f in F)
                    foreach (var i in f)
                        for (int k = 0; k < 3; k++)
                            n[i][k] += Normal(f)[k];
                foreach (var v in n)
                {
                    var l = Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
                    text.AppendLine("vn " + S(l > 0 ? v[0] / l : 0) + " " + S(l > 0 ? v[1] / l : 0) + " " + S(l > 0 ? v[2] / l : 0));
                }
            }
            foreach (var f in F)
                text.AppendLine(normals ? string.Format("f {0}//{0} {1}//{1} {2}//{2}", f[0] + 1, f[1] + 1, f[2] + 1) : string.Format("f {0} {1} {2}", f[0] + 1, f[1] + 1, f[2] + 1));
        }
        else if (ext == ".stl")
        {
            text.AppendLine("solid meshlab");
            foreach (var f in F)
            {
                var n = Normal(f);
                text.AppendLine("  facet normal " + S(n[0]) + " " + S(n[1]) + " " + S(n[2]));
                text.AppendLine("    outer loop");
                foreach (var i in f)
                    text.AppendLine("      vertex " + S(V[i][0]) + " " + S(V[i][1]) + " " + S(V[i][2]));
                text.AppendLine("    endloop");
                text.AppendLine("  endfacet");
            }
            text.AppendLine("endsolid meshlab");
        }
        else
            throw new IOException("Unknown format " + ext);
        File.WriteAllText(file, text.ToString());
    }
}
