/*
 * Drives the model importers on Unity's frame loop from a test. Each test instance gets its own
 * temporary folder: the constructor creates it and steps the loop once, and Dispose deletes it
 * with its contents. Frames steps the loop until a condition holds or twenty seconds pass, which
 * is how tests wait for results that arrive on later frames. The tests cover the CAD importer's
 * licence refusal, building GameObjects through the reader path, the reader factory's choice by
 * name and header, the reader's refusals, FBX import, and merging submeshes by material.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GARTATRO.CadEx;
using GARTATRO.CadEx.Data;
using GARTATRO.CadEx.Exception;
using GARTATRO.CadEx.Tests;
using GARTATRO.CadExchanger.Importer;
using GARTATRO.CadExchanger.Reader;
using GARTATRO.CadExchanger.Visitor;
using GARTATRO.Tools;
using UnityEngine;
using Xunit;

namespace Tests.Gartatro
{
    /// <summary>
    /// CAD import and FBX import on the frame loop, whose main thread context takes the importers'
    /// background work back to the main thread as Unity's player does. The CAD Exchanger licence is refused, so CAD
    /// files are read behind it, through src/GARTATRO/CadEx/Tests' TestImporter and the reader classes.
    /// </summary>
    public class ImportTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps repeated or parallel runs from sharing files.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "gartatro-import-" + Guid.NewGuid());

        public ImportTests()
        {
            Directory.CreateDirectory(m_dir);
            PlayerLoop.Step();
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        private static string Data(string p_name)
        {
            // Test data is read from the Gartatro/Data folder beside the test assembly, not from
            // the temporary folder.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Gartatro", "Data", p_name);
        }

        /// <summary>
        /// Steps the loop, sleeping a millisecond between steps, until p_done is true or 20 seconds
        /// have passed. A last p_done call decides the result, so a condition met on the final step
        /// still counts. A timeout returns false, which the caller's Assert.True turns into a
        /// failure.
        /// </summary>
        private static bool Frames(Func<bool> p_done)
        {
            var watch = Stopwatch.StartNew();
            while (!p_done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                PlayerLoop.Step();
                System.Threading.Thread.Sleep(1);
            }
            return p_done();
        }

        [Fact]
        public void CadImportStopsAtTheLicenceRefusal()
        {
            // The importer is typed with the runtime creator and initializer, but with the licence
            // refused it never builds anything.
            var importer = new CadexModelImporter<RuntimeCreator, RuntimeInitializer>();
            bool raised = false;
            importer.ImportSucceed += p_result => raised = true;
            importer.ImportFailed += p_response => raised = true;
            Assert.Contains("*.stl", importer.SupportedFormats);

            // Console.Error is redirected to capture the importer's error lines. It is restored in
            // finally so a throwing import cannot leave later tests writing into this log.
            var log = new StringWriter();
            var error = Console.Error;
            Console.SetError(log);
            try
            {
                // The first call is refused because ImportData.None asks for nothing. The second
                // passes that check and stops at the licence.
                importer.Import(Data("tetra.stl"), ImportData.None);
                importer.Import(Data("tetra.stl"), ImportData.Feature);
                // Ten frames give any deferred callback a chance to run before the test asserts
                // that neither event fired.
                for (int i = 0; i < 10; i++) PlayerLoop.Step();
            }
            finally
            {
                Console.SetError(error);
            }

            // Only lines starting with "Error" are kept, trimmed and compared in order. Other
            // console output is ignored, but both refusals must appear once each, in this order.
            Assert.Equal(new[] { "Error: ImportData is None, import canceled", "Error: Failed to activate CAD Exchanger license." },
                log.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(p_line => p_line.Trim()).Where(p_line => p_line.StartsWith("Error")).ToArray());
            Assert.False(raised);
            Assert.False(importer.IsImporting);
            // No GameObject named after the file may exist after the refusals.
            Assert.Null(GameObject.Find("tetra"));
        }

        [Fact]
        public void ReaderPathTurnsAnStlIntoGameObjectsWithMeshes()
        {
            var importer = new TestImporter<RuntimeCreator>();
            float progress = 0f;
            // The callback receives percent values, so a finished import must leave 100.
            importer.TrackProgress(p_value => progress = p_value);

            importer.Import(Data("tetra.stl"));

            // Import returns at once; the wait ends when IsImporting clears or Frames times out.
            Assert.True(Frames(() => !importer.IsImporting));
            // The root is named with the file's extension, while the part under it is named
            // without it.
            var root = GameObject.Find("tetra.stl");
            Assert.NotNull(root);
            // The part's only triangle set is moved up to the part.
            var filter = root.GetComponentsInChildren<MeshFilter>().Single();
            Assert.Equal("tetra", filter.name);
            Assert.Same(root.transform, filter.transform.parent);
            Assert.Equal(0, filter.transform.childCount);
            // A tetrahedron has 4 faces, and 4 triangles × 3 indices give 12 entries. 12 vertices
            // means no vertex is shared between faces.
            Assert.Equal(12, filter.sharedMesh.triangles.Length);
            Assert.Equal(12, filter.sharedMesh.vertexCount);
            Assert.NotNull(filter.GetComponent<MeshRenderer>().sharedMaterial);
            Assert.Equal(100f, progress);
            UnityEngine.Object.DestroyImmediate(root);
        }

        [Fact]
        public void ReaderPathCountsTheModelAndKeepsItsProperties()
        {
            // Read needs a progress status; the same status object is later handed to the creator.
            var reader = new FileReader { ProgressStatus = new cadex.Base_ProgressStatus() };
            Assert.True(reader.Read(Data("tetra.stl"), out var response));
            Assert.Equal(string.Empty, response.Message);

            // ModelCounter and PolyValidator are visitors walked over the read model through
            // Accept. The counter writes its entries into the Report given here.
            var counter = new ModelCounter { Report = new Report() };
            reader.Model.Accept(counter);
            Assert.Equal(1, counter.Parts);
            Assert.Equal(1, counter.Stats.Polygonal);
            Assert.Equal(4, counter.Stats.Triangles);
            Assert.StartsWith("-Part \"tetra\" has 1 representations", counter.Report.Entries[0]);
            var validator = new PolyValidator();
            reader.Model.Accept(validator);
            Assert.True(validator.Result());

            // With ReadProperties set, the creator keeps string properties per part, keyed by the
            // part GameObject's instance ID.
            var creator = new RuntimeCreator { Model = reader.Model, ProgressStatus = reader.ProgressStatus, ImportData = ImportData.Feature, ReadProperties = true };
            GameObject model = null;
            creator.CreationSucceed += p_result => model = p_result.model;
            // Creation ends on a later frame through CreationSucceed, hence the wait on model.
            creator.Create("tetra", new cadex.Unity_ObjectFactoryParameters(), new cadex.ModelAlgo_BRepMesherParameters());
            Assert.True(Frames(() => model != null));
            var part = model.transform.Find("tetra").gameObject;
            Assert.Equal("4", creator.Properties[part.GetInstanceID()]["Triangles"]);
            Assert.Equal("tetra.stl", creator.Properties[part.GetInstanceID()]["Source"]);
            UnityEngine.Object.DestroyImmediate(model);
        }

        [Fact]
        public void ReaderFactoryPicksTheReaderByNameAndHeader()
        {
            // A .cdx name is bypassed: no reader is opened and the out value is null.
            Assert.Equal(ReaderFlag.READER_BYPASSED, ReaderFactory.OpenReader(out var reader, out _, "model.cdx"));
            Assert.Null(reader);
            // The extension match ignores case, so .STL still gives the STL reader.
            Assert.Equal(ReaderFlag.READER_READY, ReaderFactory.OpenReader(out reader, out _, "model.STL"));
            Assert.IsType<cadex.STL_Reader>(reader);
            // A numbered suffix, as in .prt.3, still selects the Creo reader.
            ReaderFactory.OpenReader(out reader, out _, "bracket.prt.3");
            Assert.IsType<cadex.Creo_Reader>(reader);
            // A plain .prt needs the file's content: a "#Creo Parametric" line in it picks the
            // Creo reader.
            string creo = Path.Combine(m_dir, "bracket.prt");
            File.WriteAllText(creo, "header\n#Creo Parametric 7\n");
            ReaderFactory.OpenReader(out reader, out _, creo);
            Assert.IsType<cadex.Creo_Reader>(reader);
        }

        [Fact]
        public void ReaderFactoryOpensAPlainPartAndAssemblyWithTheirTableReaders()
        {
            // Without that header line, the .prt goes to NX_Reader and the .asm to SLDE_Reader.
            string part = Path.Combine(m_dir, "bracket.prt"), assembly = Path.Combine(m_dir, "frame.asm");
            File.WriteAllText(part, "header\nNX part\n");
            File.WriteAllText(assembly, "header\nSolid Edge assembly\n");
            Assert.Equal(ReaderFlag.READER_READY, ReaderFactory.OpenReader(out var reader, out _, part));
            Assert.IsType<cadex.NX_Reader>(reader);
            Assert.Equal(ReaderFlag.READER_READY, ReaderFactory.OpenReader(out reader, out _, assembly));
            Assert.IsType<cadex.SLDE_Reader>(reader);
        }

        [Fact]
        public void ReaderRefusesWhatItCannotRead()
        {
            string step = Path.Combine(m_dir, "part.step");
            // The file holds only a STEP header, so the STEP reader is chosen but cannot read it.
            File.WriteAllText(step, "ISO-10303-21;\n");
            var reader = new FileReader { ProgressStatus = new cadex.Base_ProgressStatus() };
            Assert.False(reader.Read(step, out var response));
            // The message names the chosen reader's type and the path.
            Assert.Equal("Reader (cadex.STEP_Reader) can't read file " + step, response.Message);
            Assert.True(reader.Model.IsEmpty());

            // A .cdx path gets no reader, and this refusal has its own message.
            Assert.False(reader.Read(Path.Combine(m_dir, "model.cdx"), out response));
            Assert.StartsWith("Model can't read file", response.Message);

            // A status cancelled before Read makes even a valid file fail and leaves the model
            // empty.
            var status = new cadex.Base_ProgressStatus();
            status.Cancel();
            reader.ProgressStatus = status;
            Assert.False(reader.Read(Data("tetra.stl"), out response));
            Assert.True(reader.Model.IsEmpty());
        }

        [Fact]
        public void FbxImportBuildsTheHierarchyWithMeshesAndTransforms()
        {
            // The Standard shader is given for the materials the import creates.
            var importer = new FbxModelImporter { ModelShader = Shader.Find("Standard") };
            ImportResult? result = null;
            ExceptionResponse failure = null;
            importer.ImportSucceed += p_result => result = p_result;
            importer.ImportFailed += p_response => failure = p_response;

            importer.Import(Data("pyramid.fbx"));

            // Either event ends the wait; the failure must then be absent.
            Assert.True(Frames(() => result != null || failure != null));
            Assert.Null(failure);
            Assert.False(importer.IsImporting);
            var root = result.Value.model;
            // The single root with several children takes the file's name; children come in name order.
            Assert.Equal("pyramid", root.name);
            Assert.Equal(new[] { "Marker", "Pyramid" }, Enumerable.Range(0, root.transform.childCount).Select(i => root.transform.GetChild(i).name).ToArray());
            var pyramid = root.transform.Find("Pyramid");
            Assert.Equal(new Vector3(2f, 0f, 0f), pyramid.localPosition);
            // The angle is compared to 3 decimals because it comes back from a rotation with float
            // rounding.
            Assert.Equal(90f, pyramid.localEulerAngles.y, 3);
            Assert.Equal(new Vector3(1f, 2f, 1f), pyramid.localScale);
            var mesh = pyramid.GetComponent<MeshFilter>().sharedMesh;
            // Five vertices: four base corners plus the apex at index 4.
            Assert.Equal(5, mesh.vertexCount);
            Assert.Equal(new Vector3(0.5f, 1f, 0.5f), mesh.vertices[4]);
            // Two triangles close the base and four sides meet at vertex 4, so 6 triangles × 3 =
            // 18 indices.
            Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 0, 1, 4, 1, 2, 4, 2, 3, 4, 3, 0, 4 }, mesh.triangles);
            Assert.Equal(5, mesh.normals.Length);
            // Mesh bounds are in the mesh's own space, not scaled by the transform's (1, 2, 1).
            Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), mesh.bounds.center);
            Assert.Equal(Color.red, pyramid.GetComponent<MeshRenderer>().sharedMaterial.color);
            // The Marker node carries no geometry, so it gets no MeshFilter.
            Assert.Null(root.transform.Find("Marker").GetComponent<MeshFilter>());
            UnityEngine.Object.DestroyImmediate(root);
        }

        [Fact]
        public void FbxImportRefusesOtherFiles()
        {
            var importer = new FbxModelImporter();
            ExceptionResponse failure = null;
            importer.ImportFailed += p_response => failure = p_response;
            // A non-FBX file is refused by an exception thrown from Import itself, before any
            // event, with the exception type name at the start of its message.
            Assert.StartsWith("FileFormatException", Assert.ThrowsAny<System.Exception>(() => importer.Import(Data("tetra.stl"))).Message);

            string missing = Path.Combine(m_dir, "missing.fbx");
            Assert.StartsWith("File not found", Assert.ThrowsAny<System.Exception>(() => new FbxModelImporter().Import(missing)).Message);

            string binary = Path.Combine(m_dir, "binary.fbx");
            // A binary FBX header alone passes the call's checks. The failure comes later through
            // ImportFailed, with the message "FAILED".
            File.WriteAllBytes(binary, System.Text.Encoding.ASCII.GetBytes("Kaydara FBX Binary  \0\x1a\0"));
            importer.Import(binary);
            Assert.True(Frames(() => failure != null));
            Assert.Equal("FAILED", failure.Message);
            Assert.False(importer.IsImporting);
        }

        [Fact]
        public void MergeByMaterialJoinsTheSubmeshesOfOneMaterial()
        {
            // Three submeshes over six vertices; the materials a, b, a make submeshes 0 and 2
            // share one.
            var mesh = new Mesh { vertices = new Vector3[6] };
            mesh.subMeshCount = 3;
            mesh.SetTriangles(new[] { 0, 1, 2 }, 0);
            mesh.SetTriangles(new[] { 1, 2, 3 }, 1);
            mesh.SetTriangles(new[] { 3, 4, 5 }, 2);
            Material a = new Material((Shader)null), b = new Material((Shader)null);
            var go = new GameObject("merged");
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterials = new[] { a, b, a };

            // Expected result: submesh 2's triangles 3,4,5 join submesh 0's 0,1,2, submesh 1 keeps
            // 1,2,3, and the duplicate material drops out.
            go.MergeByMaterial();

            Assert.Equal(2, mesh.subMeshCount);
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, mesh.GetTriangles(0));
            Assert.Equal(new[] { 1, 2, 3 }, mesh.GetTriangles(1));
            Assert.Equal(new[] { a, b }, go.GetComponent<MeshRenderer>().sharedMaterials);
            UnityEngine.Object.DestroyImmediate(go);
        }
    }
}
