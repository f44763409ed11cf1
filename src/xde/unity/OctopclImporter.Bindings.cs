/*
 * Loads a point cloud file into one of three representations chosen by pointCloudType: an
 * in-memory cloud (OctopclPointCloud), an octree (OctopclTree), or an octree database served by
 * OctopclTreeServer. LoadFile creates a native importer handle and pushes the inspector settings
 * into it. It then attaches or reuses the matching component, imports the file into that
 * component's Manager, and marks the normal field available when the data has normals. For
 * OctreeDB in non-blocking mode, the conversion goes to an OctopclImporterJob driven by the
 * ImportOctreeDB coroutine, which reports back through progressStage, progressValue and
 * onFinishedCb. Awake runs a licence check.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System;
using System.Collections;
using System.IO;
using cysario.unity;
using cysario.unity.octopcl.bindings;

namespace xde.unity
{
	public class OctopclImporter : MonoBehaviour
	{
        [SerializeField]
        public string filePath = "";
        [SerializeField]
        [HideInInspector]
        public string dBFilePath = "";
        [SerializeField]
        public bool invertYZ = true;
        [SerializeField]
        public bool computeNormals = true;
        [SerializeField]
        [HideInInspector]
        public int normalNN = 25;
        [SerializeField]
        [HideInInspector]
        public float bilateralRadius = 0.4f;
        [SerializeField]
        [HideInInspector]
        public float bilateralSigmaColor = 0.6f;
        [SerializeField]
        [HideInInspector]
        public int bilateralNN = 10;
        [SerializeField]
        [HideInInspector]
        public bool nonBlocking = true;

        /// <summary>
        /// Native importer handle, where IntPtr.Zero means none. It is created per LoadFile call
        /// and released before that call returns, or on disable or destroy.
        /// </summary>
        private IntPtr importer;

        [SerializeField]
        public PointCloudType pointCloudType;

        [SerializeField]
        public bool bilateralFilter;

        [SerializeField]
        public bool computeDistances;

        /// <summary>
        /// Written only by the non-blocking OctreeDB path: the job's progress callbacks overwrite
        /// it, then ImportOctreeDB sets "importing" and finally "finished".
        /// </summary>
        [HideInInspector]
        public string progressStage = "";

        [HideInInspector]
        public float progressValue = 0.0f;

        /// <summary>
        /// Handed to the OctopclImporterJob in the non-blocking OctreeDB path and invoked from the
        /// job's OnFinished; the other paths never call it.
        /// </summary>
        public Action onFinishedCb;


		/// <summary>
		/// Releases any earlier handle before creating a new one, so repeated LoadFile calls never
		/// hold two. A pointCloudType outside the three cases leaves importer at IntPtr.Zero.
		/// </summary>
		private void createImporter()
		{
			if (validImporter())
				destroyImporter();

			switch (pointCloudType)
			{
				case PointCloudType.InMemory: importer = Importer.Create(); break;
				case PointCloudType.Octree: importer = Importer.CreateOctree(); break;
				case PointCloudType.OctreeDB: importer = Importer.CreateOctreeDB(); break;
			}
		}

		/// <summary>
		/// Resetting to IntPtr.Zero after Delete lets LoadFile, OnDisable and OnDestroy call this
		/// one after another without deleting the same native handle twice.
		/// </summary>
		private void destroyImporter()
		{
			if (validImporter())
				Importer.Delete(importer);

			importer = IntPtr.Zero;
		}

		private bool validImporter()
		{
			return (importer != IntPtr.Zero);
		}

        private void checkLicence()
        {
            if (!Licence.check_licence())
            {
                // The native error text is read from an unmanaged ANSI string pointer.
                string error_msg = Marshal.PtrToStringAnsi(Licence.error_msg);
                Debug.LogError("Octopcl : Error creating manager : '" + error_msg + "'");
                // Deactivating the GameObject is the only result of a failed check; LoadFile does
                // not check the licence again.
                gameObject.SetActive(false);
            }
            else
            {
                Debug.Log("Licence check successful");
            }
        }

        /// <summary>
        /// Returns false, touching no component, for an empty path or an extension the native
        /// importer rejects. Otherwise it returns true, including the non-blocking OctreeDB case
        /// where the import has only been started, or outside play mode not started at all.
        /// </summary>
        public bool LoadFile()
        {
            if (filePath == "")
                return false;

            if (!Importer.IsValidExtension(filePath))
            {
                Debug.LogError("octopcl bad file extension");
                return false;
            }

            createImporter();

            // All four options are set on the handle before any import call so that the native
            // import uses them.
            Importer.InvertYZ(importer, invertYZ);
            Importer.ComputeNormals(importer, computeNormals, normalNN);
            Importer.BilateralFilter(importer, bilateralFilter, bilateralRadius, bilateralSigmaColor, bilateralNN);
            Importer.ComputeDistances(importer, computeDistances);

            switch (pointCloudType)
            {
                case PointCloudType.InMemory:
                    {
                        OctopclPointCloud pointCloud = gameObject.GetComponent<OctopclPointCloud>();
                        if (pointCloud == null)
                        {
                            pointCloud = gameObject.AddComponent<OctopclPointCloud>();
                        }

                        // Only the file name, not the full path, is stored on the component.
                        pointCloud.fileName = System.IO.Path.GetFileName(filePath);
                        // Initialize runs before pointCloud.Manager is passed to ImportFilePath;
                        // the normals check and ImportPointCloud run after the native import has
                        // filled that manager.
                        pointCloud.Initialize();
                        // Requires a component derived from OctopclAbstractAppearance on this
                        // GameObject; the same holds for OctopclFields when normals are found.
                        gameObject.GetComponent<OctopclAbstractAppearance>().UpdateMaterial();

                        Importer.ImportFilePath(importer, pointCloud.Manager, filePath);

                        if (PointCloud.has_normals(pointCloud.Manager))
                        {
                            gameObject.GetComponent<OctopclFields>().SetFieldAvailable(Field.Normal, true);
                        }

                        pointCloud.ImportPointCloud();
                        break;
                    }
                case PointCloudType.Octree:
                    {
                        OctopclTree tree = gameObject.GetComponent<OctopclTree>();
                        if (tree == null)
                        {
                            tree = gameObject.AddComponent<OctopclTree>();
                        }

                        tree.fileName = System.IO.Path.GetFileName(filePath);
                        tree.Initialize();
                        gameObject.GetComponent<OctopclAbstractAppearance>().UpdateMaterial();

                        Importer.ImportFilePath(importer, tree.Manager, filePath);

                        if (cysario.unity.octopcl.bindings.Octree.has_normal_field(tree.Manager))
                        {
                            gameObject.GetComponent<OctopclFields>().SetFieldAvailable(Field.Normal, true);
                        }

                        tree.ImportOctree();
                        break;
                    }
                case PointCloudType.OctreeDB:
                    {
                        // Blocking path: the native importer converts filePath into the database
                        // at dBFilePath in this call, and the tree server is then pointed at
                        // dBFilePath rather than at the source file.
                        if (!nonBlocking)
                        {

                            OctopclTreeServer treeServer = gameObject.GetComponent<OctopclTreeServer>();
                            if (treeServer == null)
                            {
                                treeServer = gameObject.AddComponent<OctopclTreeServer>();
                            }

                            treeServer.fileName = System.IO.Path.GetFileName(filePath);
                            gameObject.GetComponent<OctopclAbstractAppearance>().UpdateMaterial();

                            Importer.CreateDBFilePath(importer, filePath, dBFilePath);
                            treeServer.filePath = dBFilePath;
                            treeServer.Initialize();

                            treeServer.LoadFile();

                            if (cysario.unity.octopcl.bindings.OctreeServer.has_normal_field(treeServer.Manager))
                            {
                                gameObject.GetComponent<OctopclFields>().SetFieldAvailable(Field.Normal, true);
                            }
                        }
                        else
                        {
                            // Coroutines only run while playing, so in edit mode the non-blocking
                            // OctreeDB path imports nothing, yet LoadFile still returns true.
                            if (Application.isPlaying)
                            {
                                StartCoroutine(ImportOctreeDB());
                            }
                        }
                        break;
                    }
            }

            // The coroutine path never reads this handle because the job creates its own, so it is
            // released here on every branch.
            destroyImporter();

            return true;
        }

        /// <summary>
        /// Removes a tree server left from an earlier load, together with its fields and appearance
        /// components, then runs the conversion as a job holding a copy of the current settings.
        /// When the job finishes, it attaches a fresh OctopclTreeServer on dBFilePath, loads it and
        /// flags normals if present. Meanwhile progressStage and progressValue go from the job's
        /// reports to "importing"/0 and finally "finished"/1.
        /// </summary>
        protected IEnumerator ImportOctreeDB()
        {
            OctopclTreeServer treeServer = gameObject.GetComponent<OctopclTreeServer>();
            if (treeServer != null)
            {
                // The three components are removed only when a tree server exists;
                // DestroyImmediate removes them before the job starts rather than at the end of
                // the frame.
                DestroyImmediate(treeServer);
                DestroyImmediate(gameObject.GetComponent<OctopclFields>());
                DestroyImmediate(gameObject.GetComponent<OctopclAppearance>());
            }

            // Settings are copied into the job here, so later changes to the inspector fields do
            // not affect this import.
            OctopclImporterJob job = new OctopclImporterJob();
            job.type = PointCloudType.OctreeDB;
            job.filePath = filePath;
            job.dBFilePath = dBFilePath;

            job.invertYZ = invertYZ;
            job.computeNormals = computeNormals;
            job.normalNN = normalNN;
            job.bilateralFilter = bilateralFilter;
            job.bilateralRadius = bilateralRadius;
            job.bilateralSigmaColor = bilateralSigmaColor;
            job.bilateralNN = bilateralNN;
            job.computeDistances = computeDistances;

            // These lambdas forward the job's stage and value reports into progressStage and
            // progressValue.
            job.progressStageCb = (string name) => { progressStage = name; };
            job.progressValueCb = (float val) => { progressValue = val; };
            job.onFinishedCb = onFinishedCb;

            job.Start();

            if (Application.isPlaying)
            {
                // Waits for the job's WaitFor coroutine to complete; the server setup below runs
                // only afterwards.
                yield return StartCoroutine(job.WaitFor());
            }

            progressStage = "importing";
            progressValue = 0.0f;
            treeServer = gameObject.GetComponent<OctopclTreeServer>();
            if (treeServer == null)
            {
                treeServer = gameObject.AddComponent<OctopclTreeServer>();

            }
            treeServer.fileName = System.IO.Path.GetFileName(filePath);
            treeServer.filePath = dBFilePath;
            gameObject.GetComponent<OctopclAbstractAppearance>().UpdateMaterial();
            treeServer.Initialize();
            treeServer.LoadFile();

            if (cysario.unity.octopcl.bindings.OctreeServer.has_normal_field(treeServer.Manager))
            {
                gameObject.GetComponent<OctopclFields>().SetFieldAvailable(Field.Normal, true);
            }

            progressStage = "finished";
            progressValue = 1.0f;
        }


        void OnDestroy()
        {
            destroyImporter();
        }

        void Awake()
        {
            // The licence check runs once, when the component awakes.
            checkLicence();
        }

        void OnDisable()
        {
            destroyImporter();
        }
    }
}
