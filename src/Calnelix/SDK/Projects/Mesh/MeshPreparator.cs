/*
 * Runs mesh operations (decimation, subdivision, cleanup, OBJ conversion) on mesh files. Each
 * operation checks the optional cancellation token, then opens a MeshLabExecutor, runs its filter
 * or filters, and disposes the executor afterwards. ConvertToObj picks a route from the file
 * extension. OBJ files are copied, and STL files go through Convert. CAD files are first turned
 * into an STL by the static CadConverter, then converted like any other STL. The CadConverter must
 * therefore be assigned before a CAD file is converted.
 */
using Calnelix.SDK.Projects.External.MeshLab;
using Calnelix.SDK.Projects.External.MeshLab.Core;
using Calnelix.SDK.Projects.External.MeshLab.Filters;
using Calnelix.SDK.Projects.Importers;
using Calnelix.SDK.Projects.Tools;
using System;
using System.Collections.Generic;
using System.IO;

namespace Calnelix.SDK.Projects.Mesh
{
    public class MeshPreparator
    {
        /// <summary>
        /// Shared by all callers through the static CadConverter property; the singleton does not
        /// hold it.
        /// </summary>
        private static ICadConverter _cadConverter;
        private static MeshPreparator singleton;

        public static ICadConverter CadConverter
        {
            get
            {
                // Reading the property before anything has been assigned throws. For that reason
                // the CAD branch of ConvertToObj fails until a converter is set.
                if (_cadConverter == null) throw new NullReferenceException("ICadConverter is null. Please set an instance of ICadConverter.");
                return _cadConverter;
            }
            set
            {
                _cadConverter = value;
            }
        }

        private MeshPreparator()
        {
        }

        /// <summary>
        /// Created lazily on first access. Every operation in this class is static, so calling them
        /// never needs this instance.
        /// </summary>
        public static MeshPreparator Singleton
        {
            get
            {
                if (singleton == null)
                    singleton = new MeshPreparator();
                return singleton;
            }
        }

        public static void Simplify(string iFilePath, int iTriangleCount, string iOutputFilePath = null, CancelationOperation cancel = null)
        {
            // Cancellation is checked before the executor is created, so an already cancelled
            // operation starts no MeshLab work.
            cancel?.CheckCancelation();

            using (var executor = new MeshLabExecutor(cancel))
            {
                executor.Execute(iFilePath, new QuadricEdgeCollapseDecimationFilter { FacesCount = iTriangleCount }, iOutputFilePath);
            }
        }

        public static void Subdivise(string iFilePath, string iOutputFilePath = null, CancelationOperation cancel = null)
        {
            cancel?.CheckCancelation();

            using (var executor = new MeshLabExecutor(cancel))
            {
                executor.Execute(iFilePath, new SubdivisionSurfacesMidpointFilter(), iOutputFilePath);
            }
        }

        public static void CleanUp(string iFilePath, string iOutputFilePath = null, CancelationOperation cancel = null)
        {
            cancel?.CheckCancelation();

            using (var executor = new MeshLabExecutor(cancel))
            {
                // All five filters go to a single Execute call in the order listed, so the input
                // file is read once and the cleaned mesh is written once.
                var filters = new List<IMeshLabFilter>
                {
                    new RemoveDuplicateFaces(),
                    new RemoveDuplicatedVertex(),
                    new RemoveFacesFromNonManifoldEdges(),
                    new RemoveUnreferencedVertex(),
                    new RemoveZeroAreaFaces()
                };

                executor.Execute(iFilePath, filters, iOutputFilePath);
            }
        }

        public static void Convert(String iInputFilePath, String iOutputFilePath, CancelationOperation cancel = null)
        {
            cancel?.CheckCancelation();
            // remove zero area faces to produce a clean OBJ file

            using (var executor = new MeshLabExecutor(cancel))
            {
                executor.Execute(iInputFilePath, new RemoveZeroAreaFaces(), iOutputFilePath);
            }
        }

        public static void ConvertToObj(String iInputFilePath, String iOutputFolder)
        {
            var filename = Path.GetFileName(iInputFilePath);
            // The extension is lowercased, so the switch matches regardless of case; ".CATPart",
            // for example, becomes ".catpart". Extensions that match no case fall through the
            // switch and produce no output.
            var extension = Path.GetExtension(iInputFilePath).ToLower();

            var sourceFolder = Directory.GetParent(iInputFilePath).FullName;

            var outputObjName = Path.ChangeExtension(filename, ".obj");
            var outputObjPath = Path.Combine(iOutputFolder, outputObjName);

            switch (extension)
            {
                // file is already converted
                case ".obj":
                    File.Copy(iInputFilePath, outputObjPath, true);
                    return;

                // file ypes already supported by stl
                case ".stl":
                    // Convert only removes zero-area faces; the output path ends in ".obj", and no
                    // cancellation token is passed on.
                    Convert(iInputFilePath, outputObjPath);
                    return;

                // files converted to stl before conversion
                case ".catproduct":
                case ".catpart":
                case ".jt":
                    // For "part.CATPart" and output folder "out", the intermediate file is
                    // "out/part.stl". The recursive call takes the ".stl" case and writes
                    // "out/part.obj".
                    var outputStlName = Path.ChangeExtension(filename, ".stl");
                    var outputStlPath = Path.Combine(iOutputFolder, outputStlName);

                    CadConverter.ConvertSurfacicToStl(outputStlPath, new ImportOptions(iInputFilePath));
                    ConvertToObj(outputStlPath, iOutputFolder);
                    // Removes the intermediate STL, so only the OBJ remains in the output folder.
                    File.Delete(outputStlPath);
                    break;
            }
        }
    }
}
