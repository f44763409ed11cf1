/*
 * Builds a small scene graph in the constructor, a box mesh in a leaf node under a turned and
 * moved root, with one view and one layer, and checks how the Calnelix SDK serializes, transforms,
 * exports and processes it. The tests cover DIF round trips and global transforms, job card mesh
 * export to world-space OBJ and STL and import back into the DIF, binary serialization types, OBJ
 * writing and reading, the mesh engine's vertex merge, edgelets, STL size and splitting, and
 * baking a node's objects into one mesh. Each test runs on its own instance and folder, so changes
 * one test makes to _leaf or _scene do not reach the others.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Calnelix.SDK.Mesh;
using Calnelix.SDK.Mesh.OBJFORMAT;
using Calnelix.SDK.Projects.Configurations.Data;
using Calnelix.SDK.Projects.Configurations.Data.Poses;
using Calnelix.SDK.Projects.Configurations.Data.References;
using Calnelix.SDK.Projects.Importers;
using Calnelix.SDK.Projects.Tools;
using Calnelix.SDK.Projects.Tools.io;
using Calnelix.Serialization;
using Calnelix.Serialization.Core;
using Calnelix.Serialization.Tools;
using Xunit;
using Mesh = Calnelix.SDK.Mesh.Mesh;

namespace Tests.Calnelix
{
    public class SceneTests
    {
        readonly string _dir = Host.NewDir();
        /// <summary>
        /// The model, both nodes and the scene are built in the constructor; a test may change
        /// them, as the baking test adds a second object to the leaf.
        /// </summary>
        readonly ObjectModel _model;
        readonly Node _root;
        readonly Node _leaf;
        readonly Scene _scene;

        /// <summary>
        /// A box mesh in a leaf node 5 units up (Z), under a root turned 90 degrees about Z and moved
        /// 10 units along X.
        /// </summary>
        public SceneTests()
        {
            // Every normal is (0,0,1), one per vertex; TriangleIdexes flattens Host.BoxFaces into
            // one list of 36 indices, 12 triangles of 3.
            var box = new MeshIndexedTriangles
            {
                Vertices = Host.BoxVertices().Select(v => new Vertex(v[0], v[1], v[2])).ToList(),
                Normals = Host.BoxVertices().Select(v => new Normal(0, 0, 1)).ToList(),
                TriangleIdexes = Host.BoxFaces.SelectMany(f => f).ToList()
            };
            var material = new StandardLightenedMaterial { MaterialId = Guid.NewGuid() };
            _model = new ObjectModel { Meshes = new List<MeshBase> { box }, Name = "box", MaterialId = material.MaterialId };
            _leaf = new Node { Name = "leaf", Transformation = new TransformationQuaternionScale { Position = new Position(0, 0, 5) }, ObjectIds = new List<Guid> { _model.Id } };
            _root = new Node
            {
                Name = "root",
                Transformation = new TransformationQuaternionScale { Position = new Position(10, 0, 0), Quaternion = new Quaternion(0, 0, (float)Math.Sqrt(0.5), (float)Math.Sqrt(0.5)) },
                Childs = new List<Node> { _leaf }
            };
            _scene = new Scene();
            // Layer bolts holds the leaf's id; the repositories key the model by its Id and the
            // material by its MaterialId, which the model refers to.
            _scene.Views.Add(new View { Id = Guid.NewGuid(), Root = _root, Layers = { { "bolts", new List<Guid> { _leaf.Id } } } });
            _scene.MeshesRepository.Add(_model.Id, _model);
            _scene.MaterialRepository.Add(material.MaterialId, material);
        }

        [Fact]
        public void DifSceneIsSerializedAndReadBackWithItsGraph()
        {
            var file = Path.Combine(_dir, "scene.dif");
            DifSerializer.Serialize(_scene, file);
            var scene = DifSerializer.Deserialize<Scene>(file);

            var view = scene.Views.Single();
            Assert.Equal(new[] { _leaf.Id }, view.Layers["bolts"]);
            Assert.Equal("leaf", view.Root.Childs.Single().Name);
            Assert.IsType<StandardLightenedMaterial>(scene.MaterialRepository.Values.Single());
            var mesh = (MeshIndexedTriangles)scene.MeshesRepository[_model.Id].Meshes.Single();
            Assert.Equal(36, mesh.TriangleIdexes.Count);

            // The path dictionary maps the model's id to the node ids from the root down to the
            // node that holds it.
            var path = scene.GetGuidToGuidPathDictionnary()[_model.Id];
            Assert.Equal(new[] { _root.Id, _leaf.Id }, path);
            Node node;
            TransformationQuaternionScale global;
            scene.GetGlobalTransformation(path, out node, out global);
            Assert.Equal("leaf", node.Name);
            // Tracing (1,0,0): the leaf adds (0,0,5) to give (1,0,5), the root turns it about Z to
            // (0,1,5), then adds (10,0,0), giving (10,1,5).
            var p = global.Apply(new Position(1, 0, 0));
            Assert.Equal(new[] { 10f, 1f, 5f }, new[] { p.X, p.Y, p.Z }, new Tolerance());
            // A transform composed with its own inverse equals a transform with zero position.
            Assert.True(new TransformationQuaternionScale { Position = new Position(0, 0, 0) }.Equals(global.InverseAndCompoundRight(global)));
            // A path through an id not in the graph throws; Assert.Throws matches the exact type,
            // so it must be a plain Exception.
            Assert.Throws<Exception>(() => scene.GetGlobalTransformation(new List<Guid> { _root.Id, Guid.NewGuid() }, out node, out global));
        }

        [Fact]
        public void JobCardMeshesAreExportedAsWorldSpaceObjAndStl()
        {
            var dif = Path.Combine(_dir, "cover.dif");
            DifSerializer.Serialize(_scene, dif);
            var generator = new JobCardGenerator(ProjectsManager.CreateProject("Dif", Path.Combine(_dir, "Dif")));
            generator.AddJobCard(new List<string> { dif }, Guid.Empty, false, "Engine Cover");
            var output = Directory.CreateDirectory(Path.Combine(_dir, "out")).FullName;

            // The title lookup ignores case, as engine cover finds Engine Cover, while other finds
            // no card and returns false.
            Assert.True(generator.GetJobCardMeshes("engine cover", output));
            var obj = Path.Combine(output, _model.Id + ".obj");
            // The numbers after v on the first vertex line are parsed with the invariant culture,
            // as the OBJ file writes dots.
            var first = File.ReadLines(obj).First(l => l.StartsWith("v ")).Split(' ').Skip(1).Select(s => float.Parse(s, CultureInfo.InvariantCulture));
            // World space with Y and Z swapped: box corner (0,0,0) is at (10,0,5).
            Assert.Equal(new[] { 10f, 5f, 0f }, first, new Tolerance());
            // all.stl holds all 12 triangles of the box, one facet normal line each.
            Assert.Equal(12, File.ReadLines(Path.Combine(output, "all.stl")).Count(l => l.Contains("facet normal")));
            Assert.False(generator.GetJobCardMeshes("other", output));

            Assert.True(generator.SetJobCardMeshes("Engine Cover", output));
            File.WriteAllText(Path.Combine(output, "notaguid.obj"), "");
            // SetJobCardMeshes reads the OBJ file names as object GUIDs, so a file named notaguid
            // makes it throw FormatException.
            Assert.Throws<FormatException>(() => generator.SetJobCardMeshes("Engine Cover", output));
        }

        [Fact]
        public void JobCardMeshesSetFromObjAreSavedInTheDif()
        {
            var dif = Path.Combine(_dir, "cover.dif");
            DifSerializer.Serialize(_scene, dif);
            var generator = new JobCardGenerator(ProjectsManager.CreateProject("Dif", Path.Combine(_dir, "Dif")));
            generator.AddJobCard(new List<string> { dif }, Guid.Empty, false, "Engine Cover");
            var output = Directory.CreateDirectory(Path.Combine(_dir, "out")).FullName;
            Assert.True(generator.GetJobCardMeshes("Engine Cover", output));
            // The edited mesh keeps one of the box's twelve faces.
            var obj = Path.Combine(output, _model.Id + ".obj");
            var lines = File.ReadAllLines(obj);
            // Every non-face line is kept but only the first face line, so one triangle remains.
            File.WriteAllLines(obj, lines.Where(l => !l.StartsWith("f ")).Concat(lines.Where(l => l.StartsWith("f ")).Take(1)));

            Assert.True(generator.SetJobCardMeshes("Engine Cover", output));
            var scene = DifSerializer.Deserialize<Scene>(Path.Combine(generator.GetCADsDirectory(), "cover.dif"));
            // The DIF read back from the CADs directory holds that one triangle, 3 indices.
            Assert.Equal(3, ((MeshIndexedTriangles)scene.MeshesRepository[_model.Id].Meshes.Single()).TriangleIdexes.Count);
        }

        [Fact]
        public void BinaryFilesAreReadWithTheTypesTheyAreWrittenWithOnly()
        {
            var file = Path.Combine(_dir, "group.bin");
            BinarySerializer.Serialize(file, new PoseGroup { Reference = new JobCardReference { ID = "card" }, Poses = new List<PoseXML>() });
            // A PoseGroup written and read as PoseGroup round trips; a Version read as PartXML
            // throws SerializationException through both readers.
            Assert.Equal("card", BinarySerializer.Deserialize<PoseGroup>(file).Reference.ID);
            BinarySerializer.Serialize(file, new Version(1, 2));
            Assert.Throws<SerializationException>(() => BinarySerializer.Deserialize<PartXML>(file));
            Assert.Throws<SerializationException>(() => IOXmlFiles.ReadBinaryFile<PartXML>(file));
        }

        [Fact]
        public void ObjFilesWrittenFromMeshesAreReadBack()
        {
            var mesh = (MeshIndexedTriangles)_model.Meshes[0];
            var file = Path.Combine(_dir, "box.obj");
            using (var stream = File.Create(file))
                mesh.WriteOBJ(stream);
            // The copy starts with one empty mesh at index 0, which LoadAndAddOBJMesh fills; index
            // 1 is past its only mesh, and that call throws IOException.
            var copy = new ObjectModel { Meshes = new List<MeshBase> { new MeshIndexedTriangles() } };
            copy.LoadAndAddOBJMesh(0, file);
            var read = (MeshIndexedTriangles)copy.Meshes[0];
            Assert.Equal(mesh.TriangleIdexes, read.TriangleIdexes);
            // Only the Z coordinates of the vertices are compared.
            Assert.Equal(mesh.Vertices.Select(v => v.Z), read.Vertices.Select(v => v.Z));

            using (var reader = new OBJReader())
            {
                var engine = reader.Read(file);
                Assert.Equal(12, engine.NumberOfTriangles);
                // The reader's mesh has 12 triangles and one normal per vertex, 8.
                Assert.Equal(8, engine.ToMeshIndexedTriangles().Normals.Count);
            }
            Assert.Throws<IOException>(() => copy.LoadAndAddOBJMesh(1, file));
        }

        [Fact]
        public void MeshEngineMergesVerticesFindsEdgeletsAndSplits()
        {
            // The box as an STL-like soup of 36 vertices, merged back into 8.
            var soup = new MeshIndexedTriangles
            {
                Vertices = Host.BoxFaces.SelectMany(f => f).Select(i => Host.BoxVertices()[i]).Select(v => new Vertex(v[0], v[1], v[2])).ToList(),
                TriangleIdexes = Enumerable.Range(0, 36).ToList()
            };
            using (var mesh = new Mesh())
            {
                // Load merges the 36 coincident corners into the box's 8 vertices.
                Assert.True(mesh.Load(new List<MeshIndexedTriangles> { soup }));
                Assert.Equal(8, mesh.NumberOfVertices);
                // With these arguments the box's 12 edges come out sharp, the diagonals inside its
                // faces do not, and the closed box has no boundary edge.
                Assert.True(mesh.ComputeEdgelets(35, true, 0.01f));
                Assert.Equal(12, mesh.sharpEdges.Count);
                Assert.Empty(mesh.boundaryEdges);
                var edgelets = Path.Combine(_dir, "box.txt");
                Assert.True(mesh.WriteEdgeletsFile(edgelets));
                // The edgelets file starts with their count, 12, and the OBJ form has one l line
                // per edge.
                Assert.Equal("12", File.ReadLines(edgelets).First());
                Assert.True(mesh.WriteEdgeletsAsOBJ(Path.Combine(_dir, "edges.obj")));
                Assert.Equal(12, File.ReadLines(Path.Combine(_dir, "edges.obj")).Count(l => l.StartsWith("l ")));

                using (var writer = new StlWriter())
                    writer.Write(mesh, Path.Combine(_dir, "box.stl"), true);
                // A binary STL has an 84-byte header and triangle count, then 50 bytes per
                // triangle: 84 + 12 × 50 = 684 bytes.
                Assert.Equal(84 + 12 * 50, new FileInfo(Path.Combine(_dir, "box.stl")).Length);
            }

            // One open square: four boundary edges and no sharp edge.
            using (var square = new Mesh())
            {
                // The two triangles share the diagonal 0 to 2, which is inside; the four outer
                // edges are boundary edges and the flat square has no sharp edge.
                square.Set(new[] { new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(1, 1, 0), new Float3(0, 1, 0) }, new[] { new Int3(0, 1, 2), new Int3(0, 2, 3) });
                Assert.True(square.ComputeEdgelets(35, true, 0.01f));
                Assert.Equal(4, square.boundaryEdges.Count);
                Assert.Empty(square.sharpEdges);
            }

            using (var reader = new OBJReader())
            {
                var box = reader.Read(Host.WriteBoxObj(Path.Combine(_dir, "split.obj")));
                List<List<int>> origin;
                // Each part from SplitFast with limit 5 has at most 5 vertices; origin lists each
                // part's source triangles, which together give 0 to 11 in that order.
                var parts = box.SplitFast(out origin, 5);
                Assert.True(parts.Count > 1);
                Assert.All(parts, p => Assert.True(p.NumberOfVertices <= 5));
                Assert.Equal(Enumerable.Range(0, 12), origin.SelectMany(o => o));
            }
        }

        [Fact]
        public void ANodeWithTwoObjectsIsBakedWithEachObjectOnItsOwnVertices()
        {
            // The second object shares the first object's mesh, so both add the same 8 vertices.
            var second = new ObjectModel { Meshes = new List<MeshBase> { _model.Meshes[0] }, Name = "box2" };
            _scene.MeshesRepository.Add(second.Id, second);
            _leaf.ObjectIds.Add(second.Id);
            List<Guid> ids;
            var baked = _scene.ApplyTransformation(_leaf, new TransformationQuaternionScale(), out ids);
            // Baking with an identity transform gives each object its own 8 vertices, 16 in all,
            // and the second object's indices, after the first 36, use 8 to 15.
            Assert.Equal(16, baked.Vertices.Count);
            Assert.Equal(Enumerable.Range(8, 8), baked.TriangleIdexes.Skip(36).Distinct().OrderBy(i => i));
        }

        [Fact]
        public void AMeshSetWithoutVertexNormalsIsSplit()
        {
            using (var box = new Mesh())
            {
                // Set gives only positions and faces, with no normals, yet SplitFast still splits
                // them and maps all 12 triangles back.
                box.Set(Host.BoxVertices().Select(v => new Float3(v[0], v[1], v[2])).ToArray(), Host.BoxFaces.Select(f => new Int3(f[0], f[1], f[2])).ToArray());
                List<List<int>> origin;
                var parts = box.SplitFast(out origin, 5);
                Assert.True(parts.Count > 1);
                Assert.Equal(Enumerable.Range(0, 12), origin.SelectMany(o => o));
            }
        }

        /// <summary>
        /// Floats count as equal within 1e-4; GetHashCode returns 0 for every value, so values that
        /// compare equal always share a hash, as IEqualityComparer requires.
        /// </summary>
        class Tolerance : IEqualityComparer<float>
        {
            public bool Equals(float a, float b) { return Math.Abs(a - b) < 1e-4; }
            public int GetHashCode(float a) { return 0; }
        }
    }
}
