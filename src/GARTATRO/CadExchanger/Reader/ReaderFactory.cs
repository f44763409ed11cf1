/*
 * Maps a CAD file name to a configured reader from the cadex library. OpenReader first decides
 * whether a name belongs to Creo, using a file-name pattern and, for plain .prt or .asm names, a
 * scan of the file header. Otherwise it scans the extension table and calls the matching creator
 * with the PMI flag. Each creator builds its parameters through the shared CreateParameters helper
 * before attaching them to a new reader, and CreateReader applies the same helper to a single
 * multi-format ModelData_ModelReader. GetSupportedFormats derives its file filters from the same
 * table, so an entry there both enables and lists a format.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using cadex;

using SysPath = System.IO.Path;
using System.IO;

using GARTATRO.CadEx;
using GARTATRO.CadEx.Exception;

namespace GARTATRO.CadExchanger.Reader
{
    /// <summary>
    /// READER_BYPASSED comes only from .xml and .cdx extensions, which have no creator in the
    /// table; the reader is then null.
    /// </summary>
    public enum ReaderFlag
    {
        /// <summary>
        /// The reader is not found in CAD file extention
        /// </summary>
        DEFAULT,
        /// <summary>
        /// Reader found
        /// </summary>
        READER_READY,
        /// <summary>
        /// File extension recognized but content wasn’t. User will be asked to chose an appropriate reader manually
        /// </summary>
        READER_BYPASSED
    }

    /// <summary>
    /// Factory to create Cad reader using file extension 
    /// </summary>
    public static class ReaderFactory
    {
        /// <summary>
        /// Extension table scanned by OpenReader and flattened by GetSupportedFormats. Entries are
        /// never looked up by key: string-array keys compare by reference, so OpenReader tests
        /// every key array with Contains. Keys are lowercase with a leading dot to match the
        /// lowered result of Path.GetExtension. The Creo keys ".asm.*" and ".prt.*" can never equal
        /// such an extension, so Creo is reached through the pattern check in OpenReader, while
        /// these keys still yield file-filter patterns. A plain ".prt" resolves to the NX creator
        /// and ".asm" to the SLDE creator.
        /// </summary>
        private static readonly Dictionary<string[], Func<bool, Base_Reader>> m_readers = new Dictionary<string[], Func<bool, Base_Reader>>()
        {
            { new[] { ".par", ".psm", ".asm" }, CreateSLDEReader },
            { new[] { ".ply" }, CreatePLYReader },
            { new[] { ".prc" }, CreatePRCReader },
            { new[] { ".rvt" }, CreateRevitReader },
            { new[] { ".3ds" }, CreateA3DSReader },
            { new[] { ".3mf" }, CreateX3MFReader },
            { new[] { ".sat", ".sab" }, CreateACISReader },
            { new[] { ".brep" }, CreateBRepReader },
            { new[] { ".cgr", ".catpart", ".catproduct" }, CreateCATReader },
            { new[] { ".dae" }, CreateColladaReader },
            { new[] { ".dwg" }, CreateDWGReader },
            { new[] { ".dxf" }, CreateDXFReader },
            { new[] { ".fbx" }, CreateFBXReader },
            { new[] { ".iam", ".ipt" }, CreateINVENTORReader },
            { new[] { ".pdf" }, Create3DPDFRReader },
            { new[] { ".gltf", ".glb" }, CreateGLTFReader },
            { new[] { ".ifc" }, CreateIFCReader },
            { new[] { ".igs", ".iges" }, CreateIGESReader },
            { new[] { ".jt" }, CreateJTReader },
            { new[] { ".prt" }, CreateNXReader },
            { new[] { ".obj" }, CreateOBJReader },
            { new[] { ".x_t", ".x_b", ".xmt_txt", ".xmt_bin", ".xmp_txt", ".xmp_bin" }, CreateParaReader },
            { new[] { ".3dm" }, CreateRhinoReader },
            { new[] { ".stp", ".step" }, CreateSTEPReader },
            { new[] { ".stl" }, CreateSTLReader },
            { new[] { ".sldprt", ".sldasm"}, CreateSLDReader},
            { new[] { ".3dxml" }, Create3DXMLReader },
            { new[] { ".u3d" }, CreateU3DReader },
            { new[] { ".wrl" }, CreateVRMLReader },
            { new[] { ".x3d" }, CreateX3DReader },
            { new[] { ".asm.*", ".prt.*" }, CreateCreoReader }
        };
        /// <summary>
        /// Get array of the supported file extensions.
        /// </summary>
        public static string[] GetSupportedFormats()
        {
            // Each extension becomes a glob such as "*.sat". The Creo keys give "*.asm.*" and
            // "*.prt.*", which cover numbered names like "a.prt.3".
            var l_formats = m_readers.SelectMany(entry => entry.Key)
                .Select(ext => $"*{ext}");
            // The .xml and .cdx patterns have no table entry; OpenReader answers them with
            // READER_BYPASSED instead of a reader.
            l_formats = l_formats.Append("*.xml");
            l_formats = l_formats.Append("*.cdx");
            // Append is lazy, so the table is enumerated only by ToArray here; the order follows
            // the dictionary's enumeration order.
            return l_formats.ToArray();
        }

        /// <summary>
        /// Create appropriate CAD reader instance.
        /// </summary>
        /// <param name="p_reader">The instance of reader.</param>
        /// <param name="p_response">The response, that contains information why reader wasn't found.</param>
        /// <param name="p_cadFileName">Path to the file to be loaded.</param>
        public static ReaderFlag OpenReader(out Base_Reader p_reader, out ExceptionResponse p_response, string p_cadFileName, bool p_importPmi = false)
        {
            // Both out values are assigned before any branch; p_response stays this empty response
            // unless TryParseCreoHeader replaces it.
            p_reader = null;
            // Only the last extension is taken and lowercased: "Part.STEP" gives ".step",
            // "a.prt.12" gives ".12".
            var l_modelExpansion = SysPath.GetExtension(p_cadFileName).ToLower();
            p_response = new ExceptionResponse(string.Empty);
            // Matches names ending in .asm or .prt with an optional numeric suffix, e.g. "a.prt"
            // or "a.prt.12"; such files reach the table lookup only when a plain .prt/.asm header
            // does not mention Creo.
            if (Regex.Match(SysPath.GetFileName(p_cadFileName), @"^.*\.((asm)|(prt))(\.[0-9]+)?$").Success
                //Creio doens't store header in file extention
                //So we must parse file to check this
                && ((l_modelExpansion != ".prt" && l_modelExpansion != ".asm") || TryParseCreoHeader(p_cadFileName, out p_response)))
            {
                // Trace: "a.prt.12" matches the pattern, and its extension ".12" skips the header
                // scan, so it lands here directly; "a.prt" lands here only when TryParseCreoHeader
                // finds "#Creo". The pattern runs on the file name as given and is case-sensitive,
                // so "A.PRT" goes to the table lookup as ".prt" and gets the NX reader.
                p_reader = CreateCreoReader(p_importPmi);
                return ReaderFlag.READER_READY;
            }
            else
            {
                // First entry whose key array contains the extension; when none does,
                // FirstOrDefault yields a default pair whose Value is null.
                var l_readerCreator = m_readers.FirstOrDefault(entry => entry.Key.Contains(l_modelExpansion)).Value;
                if (l_readerCreator != null)
                {
                    // A creator may throw, as the 3DXML one does on a zero native handle;
                    // OpenReader does not catch it.
                    p_reader = l_readerCreator(p_importPmi);
                }
                else
                {
                    // Known container extensions without a reader: the caller has to pick a reader
                    // some other way, as READER_BYPASSED describes.
                    if (l_modelExpansion == ".xml" || l_modelExpansion == ".cdx")
                    {
                        return ReaderFlag.READER_BYPASSED;
                    }
                }
            }
            // Also returned when no reader was made; p_reader is then null. p_response may hold a
            // Creo header parse error.
            return ReaderFlag.READER_READY;
        }

        /// <summary>
        /// Common settings for every reader this class builds: PMI reading follows the flag,
        /// delayed conversion is switched off and drawings are read. The new() constraint lets one
        /// helper create any of the format-specific parameter types. Format creators add their own
        /// settings after this call.
        /// </summary>
        private static T CreateParameters<T>(bool p_importPmi) where T : Base_ReaderParameters, new()
        {
            var l_parameters = new T();
            l_parameters.SetReadPMI(p_importPmi);
            l_parameters.SetDelayedConversion(false);
            l_parameters.SetReadDrawing(true);

            return l_parameters;
        }

        /// <summary>
        /// The creators below share one shape: build common parameters, add any format-specific
        /// setting, then attach them with SetParameters to a fresh reader. Each is stored in the
        /// table as a Func returning Base_Reader.
        /// </summary>
        private static A3DS_Reader CreateA3DSReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<A3DS_ReaderParameters>(p_importPmi);

            var l_reader = new A3DS_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static ACIS_Reader CreateACISReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<ACIS_ReaderParameters>(p_importPmi);

            var l_reader = new ACIS_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static BRep_Reader CreateBRepReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<BRep_ReaderParameters>(p_importPmi);

            var l_reader = new BRep_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static CAT_Reader CreateCATReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<CAT_ReaderParameters>(p_importPmi);
            // Only this creator turns on hidden-object import; the CAT parameters registered in
            // CreateReader do not set it, so the two paths can differ for .catpart and similar
            // files.
            l_parameters.SetImportHiddenObjects(true);

            var l_reader = new CAT_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static Collada_Reader CreateColladaReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<Collada_ReaderParameters>(p_importPmi);

            var l_reader = new Collada_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        /// <summary>
        /// Reached from OpenReader's pattern branch; its table entry mainly gives
        /// GetSupportedFormats the Creo patterns.
        /// </summary>
        private static Creo_Reader CreateCreoReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<Creo_ReaderParameters>(p_importPmi);

            var l_reader = new Creo_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static DWG_Reader CreateDWGReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<DWG_ReaderParameters>(p_importPmi);

            var l_reader = new DWG_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static DXF_Reader CreateDXFReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<DXF_ReaderParameters>(p_importPmi);

            var l_reader = new DXF_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static FBX_Reader CreateFBXReader(bool p_importPmi)
        {
            var l_reader = new FBX_Reader();
            // Same steps as the other creators, with the parameters passed inline.
            l_reader.SetParameters(CreateParameters<FBX_ReaderParameters>(p_importPmi));

            return l_reader;
        }

        private static X3DPDF_Reader Create3DPDFRReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<X3DPDF_ReaderParameters>(p_importPmi);

            var l_reader = new X3DPDF_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static INV_Reader CreateINVENTORReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<INV_ReaderParameters>(p_importPmi);

            var l_reader = new INV_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static GLTF_Reader CreateGLTFReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<GLTF_ReaderParameters>(p_importPmi);

            var l_reader = new GLTF_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static IFC_Reader CreateIFCReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<IFC_ReaderParameters>(p_importPmi);

            var l_reader = new IFC_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static IGES_Reader CreateIGESReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<IGES_ReaderParameters>(p_importPmi);

            var l_reader = new IGES_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static JT_Reader CreateJTReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<JT_ReaderParameters>(p_importPmi);

            var l_reader = new JT_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        /// <summary>
        /// ".prt" reaches this creator when the header scan finds no "#Creo" or the name fails the
        /// case-sensitive pattern.
        /// </summary>
        private static NX_Reader CreateNXReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<NX_ReaderParameters>(p_importPmi);

            var l_reader = new NX_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static OBJ_Reader CreateOBJReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<OBJ_ReaderParameters>(p_importPmi);

            var l_reader = new OBJ_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static Para_Reader CreateParaReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<Para_ReaderParameters>(p_importPmi);

            var l_reader = new Para_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static Rhino_Reader CreateRhinoReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<Rhino_ReaderParameters>(p_importPmi);

            var l_reader = new Rhino_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static SLD_Reader CreateSLDReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<SLD_ReaderParameters>(p_importPmi);

            var l_reader = new SLD_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static DS3DXML_Reader Create3DXMLReader(bool p_importPmi)
        {
            var l_reader = new DS3DXML_Reader();
            // The wrapper's native handle is checked before any parameters are built; a zero
            // handle raises BaseError_ReaderNullPointer tagged "3DXML", which propagates through
            // OpenReader to its caller.
            if (DS3DXML_Reader.getCPtr(l_reader).Handle == IntPtr.Zero)
            {
                throw new BaseError_ReaderNullPointer(new Base_UTF16String("Pointer was null"), "3DXML");
            }

            var l_parameters = CreateParameters<DS3DXML_ReaderParameters>(p_importPmi);

            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static STEP_Reader CreateSTEPReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<STEP_ReaderParameters>(p_importPmi);
            // Exact is set as the preferred B-rep representation; CreateReader applies the same
            // setting to its STEP parameters so both paths agree.
            l_parameters.SetPreferredBRepRepresentationType(STEP_ReaderParameters.BRepRepresentationType.Exact);

            var l_reader = new STEP_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static STL_Reader CreateSTLReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<STL_ReaderParameters>(p_importPmi);

            var l_reader = new STL_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static U3D_Reader CreateU3DReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<U3D_ReaderParameters>(p_importPmi);

            var l_reader = new U3D_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }


        private static VRML_Reader CreateVRMLReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<VRML_ReaderParameters>(p_importPmi);

            var l_reader = new VRML_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static X3D_Reader CreateX3DReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<X3D_ReaderParameters>(p_importPmi);

            var l_reader = new X3D_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static X3MF_Reader CreateX3MFReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<X3MF_ReaderParameters>(p_importPmi);

            var l_reader = new X3MF_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static PLY_Reader CreatePLYReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<PLY_ReaderParameters>(p_importPmi);

            var l_reader = new PLY_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static PRC_Reader CreatePRCReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<PRC_ReaderParameters>(p_importPmi);

            var l_reader = new PRC_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        private static Revit_Reader CreateRevitReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<Revit_ReaderParameters>(p_importPmi);

            var l_reader = new Revit_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        /// <summary>
        /// ".par" and ".psm" always reach this creator; ".asm" reaches it only when OpenReader's
        /// Creo branch was not taken.
        /// </summary>
        private static SLDE_Reader CreateSLDEReader(bool p_importPmi)
        {
            var l_parameters = CreateParameters<SLDE_ReaderParameters>(p_importPmi);

            var l_reader = new SLDE_Reader();
            l_reader.SetParameters(l_parameters);

            return l_reader;
        }

        /// <summary>
        /// Create additional CAD reader instance, to read extra material data.
        /// </summary>
        /// <param name="p_importPmi">Import PMI flag.</param>
        public static ModelData_ModelReader CreateReader(bool p_importPmi = false)
        {
            // Unlike OpenReader, which picks one reader per file, this builds one
            // ModelData_ModelReader and registers a parameter set per format on it. Each set comes
            // from CreateParameters with the same PMI flag.
            var l_reader = new ModelData_ModelReader();
            l_reader.SetReaderParameters(CreateParameters<A3DS_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<X3MF_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<ACIS_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<BRep_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<CAT_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<Collada_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<DWG_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<DXF_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<FBX_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<INV_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<X3DPDF_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<GLTF_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<IFC_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<IGES_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<JT_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<NX_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<OBJ_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<Para_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<Rhino_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<STL_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<SLD_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<DS3DXML_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<U3D_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<VRML_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<X3D_ReaderParameters>(p_importPmi));
            l_reader.SetReaderParameters(CreateParameters<Creo_ReaderParameters>(p_importPmi));
            // STEP needs the extra Exact preference, so its parameters are built and adjusted
            // before registration, matching CreateSTEPReader.
            var l_stepParameters = CreateParameters<STEP_ReaderParameters>(p_importPmi);
            l_stepParameters.SetPreferredBRepRepresentationType(STEP_ReaderParameters.BRepRepresentationType.Exact);
            l_reader.SetReaderParameters(l_stepParameters);

            return l_reader;
        }

        /// <summary>
        /// Reads the file as text and reports whether "#Creo" appears in any of its first 50 lines.
        /// It returns false with an empty response when the marker is absent or the file ends
        /// sooner. If opening or reading throws, it returns false with the message and stack trace,
        /// so the exception does not escape.
        /// </summary>
        private static bool TryParseCreoHeader(string p_cadFilename, out ExceptionResponse p_warningResponse)
        {
            p_warningResponse = new ExceptionResponse(string.Empty);
            try
            {
                // Parse 50 first lines
                using (var lk_reader = File.OpenText(p_cadFilename))
                {
                    // Stops at 50 lines or end of stream, whichever comes first; a binary file is
                    // read as text too, split into lines wherever line breaks happen to fall.
                    for (int i = 0; i < 50 && !lk_reader.EndOfStream; ++i)
                    {
                        var lk_lineRead = lk_reader.ReadLine();
                        if (lk_lineRead.Contains(@"#Creo"))
                        {
                            // Returning inside the using block still disposes the reader.
                            return true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // OpenReader keeps this response in its own out parameter and falls through to the
                // table lookup.
                p_warningResponse = new ExceptionResponse($"Exception occured while parsing Creo header : {exception.Message}");
                p_warningResponse.AddInformation(exception.StackTrace);
                // An error occured while parsing header
                return false;
            }
            return false;
        }
    }
}
