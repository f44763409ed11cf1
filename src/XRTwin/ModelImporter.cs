/*
 * Imports CAD and mesh files into Unity GameObjects with one of two importers: a CadEx-based main
 * importer, or an FBX importer. The FBX importer is used when UseAlternativeLoader is on and the
 * file's extension is among its supported formats. Both importers are configured the same way at
 * construction and report to the same handlers. ImportModel needs FileFullName set first; it picks
 * the importer, copies ModelExchangeSettings onto it and starts the import. Importer callbacks are
 * posted to the synchronization context captured at construction, where the result gets colliders
 * and transparent shaders and ImportEnded or ImportFailed is raised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using UnityEngine;
using EventArgs = System.EventArgs;
using AsyncOperation = System.ComponentModel.AsyncOperation;
using GARTATRO.CadEx;
using GARTATRO.CadEx.Data;
using GARTATRO.CadEx.Exception;
using GARTATRO.CadExchanger.Reader;
using GARTATRO.CadExchanger.Importer;
using XRTwin.Utilities;

namespace XRTwin
{
    /// <summary>
    /// Class to import cad models from .stp, .stl or .fbx files and convert them to unity game object (GameObject).
    /// </summary>
    public class ModelImporter
    {
        public event Action ImportCadStarted;
        public event Action<bool, string, string, ImportResult> ImportEnded;
        public event Action<bool, string, string, ImportResult> ImportFailed;
        public event Action<float> ProgressUpdated;
        public string FileFullName

        {
            get => m_fileInfo.FullName;
            set
            {
                m_fileInfo = new FileInfo(value);
                // Recomputed each time a file is set, using a substring match on lowercase text.
                // For 'Part.FBX' the extension is '.fbx', and any supported-format entry whose
                // lowercase form contains '.fbx' allows the FBX importer.
                m_canUseAlternativeImporter =
                    m_alternativeCadImporter.SupportedFormats.Any(x => x.ToLower().Contains(FileExtention));
            }
        }
        /// <summary>
        /// Includes the leading dot and is lowercased; it throws if FileFullName was never set,
        /// because m_fileInfo is still null.
        /// </summary>
        public string FileExtention => m_fileInfo.Extension.ToLower();
        public bool CanUseAlternativeImporter => m_canUseAlternativeImporter;
        /// <summary>
        /// Both timings use Time.realtimeSinceStartup, so CadEndImportTiming minus
        /// CadImportBeginTime is the import time in seconds, including the wait for the posted
        /// callback.
        /// </summary>
        public float CadImportBeginTime { get; private set; }
        public float CadEndImportTiming { get; private set; }
        /// <summary>
        /// Taken from the importer that ran, once its import succeeds.
        /// </summary>
        public Dictionary<int, PropertiesData> Properties { get; private set; }
        public ModelExchangeSettings ModelExchangeSettings { get; set; }
        private ExceptionResponse ExceptionHolder { get; set; }
        private Transform Container { get; }
        public string[] Filter { get; }
        public string[] SupportedFormats { get; }

        private readonly CadexModelImporter<RuntimeCreator, RuntimeInitializer> m_mainCadImporter;
        private readonly FbxModelImporter m_alternativeCadImporter;
        /// <summary>
        /// Set by ImportModel and cleared after the success or failure callback, so it is only
        /// non-null while an import is running.
        /// </summary>
        private IModelImporter m_currentImporter;
        private readonly MeshQuality[] m_qualities;

        private bool m_importSuccessFlag;
        private FileInfo m_fileInfo;
        private bool m_canUseAlternativeImporter;
        private readonly AsyncOperation m_operation;
        private ImportResult m_cadImportResult;
        private Shader m_standardShader;
        private Shader m_transparentShader;

        public ModelImporter(GameObject p_parent, Shader p_standardShader, Shader p_transparentShader)
        {
            Container = p_parent.transform;
            m_standardShader = p_standardShader;
            m_transparentShader = p_transparentShader;
            // Starts with an empty message so that ImportEnded has something to pass when no
            // failure was ever recorded.
            ExceptionHolder = new ExceptionResponse(string.Empty);
            // Captures the constructing thread's SynchronizationContext; every event of this class
            // is raised there.
            m_operation = AsyncOperationManager.CreateOperation(null);
            m_mainCadImporter = new CadexModelImporter<RuntimeCreator, RuntimeInitializer>();
            m_alternativeCadImporter = new FbxModelImporter();
            InitModelImporter(m_mainCadImporter);
            InitModelImporter(m_alternativeCadImporter);
            // UseAlternativeLoader starts as true, so supported files go to the FBX importer
            // unless a caller turns it off. Quality is not set here and stays 0, which
            // ApplySettings maps to MeshQuality.Poor.
            ModelExchangeSettings = BuildExchangeSettingsFrom(m_mainCadImporter);
            // The order matters: indexes into this array are the Quality values and the positions
            // used by GetMeshQualityList and GetMeshQuality.
            m_qualities = new[] { MeshQuality.Poor, MeshQuality.Normal, MeshQuality.High };
            Filter = new[]
            {
                "CAD files (CATIA, DWG, PTC Creo, Siemens NX, Solid Edge, Solidworks, 3DXML, IAM, IPT)| *.cgr;*.CATPart;*.CATProduct;*.dwg;*.prt;*.asm;*.prt.*;*.asm.*;*.par;*.psm;*.sldprt;*.sldasm;*.3dxml;*.iam;*.ipt;",
                "Mesh files (3D PDF, 3DS, 3MF, Collada, DXF, FBX, GlTF, IFC, IGES, JT, OBJ, PLY, PRC, Rhino, STEP, STL, U3D, USD, VRML, X3D)|*.pdf;*.3ds;*.3mf;*.3dm;*.sat;*.sab;*.brep;*.xml;*.cdx;*.dae;*.dxf;*.fbx;*.glb;*.glTF;*.ifc;*.igs;*.iges;*.jt;*.obj;*.x_t;*.x_b;*.xmt_txt;*.xmp_bin;*.xmp_txt;*.xmp_bin;*.stp;*.step;*.stl;*.wrl;*.x3d;*.u3d;*.rvt;*.prc;*.ply;"
            };
            SupportedFormats = ReaderFactory.GetSupportedFormats();
        }

        /// <summary>
        /// Start cad import operation.
        /// </summary>
        public void ImportModel()
        {
            m_importSuccessFlag = false;
            // The started event is posted rather than raised directly, so its handlers run on the
            // captured context.
            m_operation.Post(state => { ImportCadStarted?.Invoke(); }, EventArgs.Empty);
            CadImportBeginTime = Time.realtimeSinceStartup;
            ImportData importMode = ImportData.Mesh;
            // DWG files also request PMI data on top of the mesh.
            if (FileExtention.EndsWith(".dwg"))
            {
                importMode = ImportData.MeshAndPMI;
            }

            IModelImporter importer = m_mainCadImporter;
            if (ModelExchangeSettings.UseAlternativeLoader && m_canUseAlternativeImporter)
            {
                importer = m_alternativeCadImporter;
                Debug.Log("use alternatif importer");
            }

            // Kept so that CancelImport and the success handler reach the importer that actually
            // runs.
            m_currentImporter = importer;
            // Settings are applied right before each import, so changes to ModelExchangeSettings
            // take effect on the next call.
            ApplySettings(importer);
            importer.Import(FileFullName, importMode);
        }

        /// <summary>
        /// Cancel cad import operation.
        /// </summary>
        public void CancelImport()
        {
            // Only valid during an import; before the first import, or after a result came back,
            // m_currentImporter is null.
            m_currentImporter.CancelImport();
        }

        public string[] GetMeshQualityList()
        {
            return m_qualities.Select(p_quality =>
            {
                string temp = p_quality.ToString();
                // Keeps the first character and lowercases the rest, so a name such as 'HIGH' or
                // 'High' becomes 'High'; the list order matches m_qualities.
                return temp[0] + temp.Substring(1).ToLower();
            }).ToArray();
        }

        public int GetMeshQuality()
        {
            // Reads the main importer only, and returns -1 if its quality is not one of the three
            // listed.
            return Array.IndexOf(m_qualities, m_mainCadImporter.MeshQuality);
        }

        ModelExchangeSettings BuildExchangeSettingsFrom(IModelImporter p_importer)
        {
            return new ModelExchangeSettings()
            {
                UseAlternativeLoader = true,
                ScaleFactor = p_importer.ScaleFactor,
                IsZUp = p_importer.IsZup,
                MergeVertices = p_importer.MergeVertices,
                MergeTriangleSets = p_importer.MergeTriangleSets,
                UsePolyRepresentation = p_importer.UsePolyRepresentation,
                ReadProperties = p_importer.ReadProperties
            };
        }

        /// <summary>
        /// Both importers get the same defaults and the same success and failure handlers, so
        /// results are handled alike whichever importer ran.
        /// </summary>
        void InitModelImporter(IModelImporter p_importer)
        {
            p_importer.IsZup = true;
            p_importer.MeshQuality = MeshQuality.Normal;
            p_importer.MergeTriangleSets = true;
            p_importer.UsePolyRepresentation = false;
            p_importer.CreateLODs = false;
            p_importer.ReadProperties = true;
            p_importer.SubprocessMode = false;
            p_importer.ModelShader = m_standardShader;
            // Percent is scaled to the range 0 to 1, so 30 becomes 0.3.
            p_importer.TrackProgress((float p_progress) => { OnProgressUpdated(p_progress / 100f); });
            p_importer.ImportSucceed += OnImportSucced;
            p_importer.ImportFailed += OnImportFail;
        }

        void ApplySettings(IModelImporter p_importer)
        {
            p_importer.ScaleFactor = ModelExchangeSettings.ScaleFactor;
            p_importer.IsZup = ModelExchangeSettings.IsZUp;
            p_importer.MergeVertices = ModelExchangeSettings.MergeVertices;
            p_importer.MergeTriangleSets = ModelExchangeSettings.MergeTriangleSets;
            p_importer.UsePolyRepresentation = ModelExchangeSettings.UsePolyRepresentation;
            p_importer.ReadProperties = ModelExchangeSettings.ReadProperties;
            // Quality must be 0, 1 or 2; any other value makes the array access throw.
            p_importer.MeshQuality = m_qualities[ModelExchangeSettings.Quality];
        }

        void OnImportSucced(ImportResult p_result)
        {
            // Runs on the captured context. It stores the result and properties, post-processes
            // the model and queues ImportEnded in its own later post, then releases the current
            // importer. Properties is read before m_currentImporter is cleared.
            m_operation.Post(state =>
            {
                m_importSuccessFlag = true;
                m_cadImportResult = p_result;
                Properties = m_currentImporter.Properties;
                CadEndImportTiming = Time.realtimeSinceStartup;
                PostLoadModel();
                NotifyImportEnded();
                m_currentImporter = null;
            }, EventArgs.Empty);
        }

        void OnImportFail(ExceptionResponse p_response)
        {
            m_operation.Post(state =>
            {
                // The failure response is kept so that NotifyImportFailed can pass on its message
                // and additional infos.
                m_importSuccessFlag = false;
                ExceptionHolder = p_response;
                NotifyImportFailed();
                m_currentImporter = null;
            }, EventArgs.Empty);
        }

        void NotifyImportEnded()
        {
            m_operation.Post(
                state =>
                {
                    ImportEnded?.Invoke(m_importSuccessFlag, ExceptionHolder.Message, ExceptionHolder.AdditionalInfos,
                        m_cadImportResult);
                },
                EventArgs.Empty);
        }

        void NotifyImportFailed()
        {
            m_operation.Post(
                state =>
                {
                    ImportFailed?.Invoke(m_importSuccessFlag, ExceptionHolder.Message, ExceptionHolder.AdditionalInfos,
                        m_cadImportResult);
                },
                EventArgs.Empty);
        }

        void OnProgressUpdated(float p_value)
        {
            m_operation.Post(state => { ProgressUpdated?.Invoke(p_value); }, EventArgs.Empty);
        }

        void PostLoadModel()
        {
            // Only results that include mesh data get colliders and shader changes.
            if (m_cadImportResult.HasData(ImportData.Mesh))
            {
                // Adds mesh colliders for every MeshFilter under the imported model.
                InteractionUtils.CreateMeshCollider(m_cadImportResult.model.GetComponentsInChildren<MeshFilter>());

                foreach (var meshRenderer in m_cadImportResult.model.GetComponentsInChildren<MeshRenderer>())
                {
                    foreach (var material in meshRenderer.sharedMaterials)
                    {
                        // Materials with alpha below 1 get the transparent shader, so alpha 0.5
                        // switches and 1.0 keeps the standard one. These are shared materials, so
                        // the change applies to every renderer that uses them.
                        if (material.color.a < 1)
                        {
                            material.shader = m_transparentShader;
                        }
                    }
                }
            }
        }
    }
}
