/*
 * Imports point clouds into the scene. A file that is not a .db goes to an external encoder
 * process, which writes a .db under Application.dataPath/3DPointClouds. A worker thread reads the
 * encoder's output to update state and Progress. Update, on the main thread, notices when that
 * thread ends, checks the result, and loads the database into a new GameObject with tree server,
 * collider and appearance components. A .db file skips the encoder and loads at once. The
 * component also reloads databases for a saved scene by searching several folders, points tree
 * servers at a camera, and rebuilds mesh colliders when KinematicsManager reports a target
 * physicalized.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using cysario.unity;
using System.IO;
using System.Collections;
using System;
using RalmeTor.Core;
using System.Text;
using Debug = UnityEngine.Debug;


namespace RalmeTor.Studio
{
    public class PclLoader : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned before any import, because ImportPclDatabase parents each new
        /// point-cloud object under its transform; Awake only logs a warning when it is missing.
        /// </summary>
        public GameObject sceneObjects;

        public string PclPath{ get; private set; }
        public string ProgressInfo { get; private set; }
        /// <summary>
        /// Runs from 0 to 1. Encoder output can bring it up to 0.66, loading then adds 0.1 three
        /// times, and it is finally set to 1.
        /// </summary>
        public float Progress { get; private set; }

        public delegate void ImportPclStartedHandler();
        /// <summary>
        /// Fired once per ImportPointCloud call, before any cancel or end event, even when the call
        /// is cancelled immediately afterwards.
        /// </summary>
        public event ImportPclStartedHandler ImportPclStarted;

        public delegate void ImportPclEndedHandler();
        public event ImportPclEndedHandler ImportPclEnded;

        public delegate void ImportPclCanceledHandler(string message);
        /// <summary>
        /// Carries a readable reason. Every failure path and CancelImport fire it, and each one
        /// does so only after state is already back to IDLE.
        /// </summary>
        public event ImportPclCanceledHandler ImportPclCanceled;

        /// <summary>
        /// Set only when a database is being created; Update uses both fields to detect the end of
        /// the encoder run, and CancelImport uses them to stop it.
        /// </summary>
        private Thread importingThread;
        private Process encoderProcess;
        /// <summary>
        /// Output path of the database being created; it is reset to empty once the import finishes
        /// or fails.
        /// </summary>
        private string pclDbPath;
        private Camera viewCamera;

        private enum STATE
        {
            IDLE,
            PREPARING_CREATION,
            PROCESSING_FILE, 
            CREATING_DATABASE,
            IMPORTING_DATABASE,
        }

        /// <summary>
        /// Written by the main thread and by the worker thread in ThreadProc; Update polls it every
        /// frame to decide whether an encoder run is in progress.
        /// </summary>
        private STATE state = STATE.IDLE;
        public bool IsImporting { get => state != STATE.IDLE; }

        private string octopclServerPath;
        /// <summary>
        /// Tries four install locations in order and caches the first one that exists. When none
        /// exists it logs an error and returns null, and the next read searches again.
        /// </summary>
        private string OctopclServerPath
        {
            get
            {
                if (string.IsNullOrEmpty(octopclServerPath))
                {
                    // configuration in INTERACT? For this project only
                    if (File.Exists(Application.dataPath + "/INTERACT/00_CORE/CYSARIO/bin/Plugins/x86_64/octopclenc.exe"))
                    {
                        octopclServerPath = Application.dataPath + "/INTERACT/00_CORE/CYSARIO/bin/Plugins/x86_64/octopclenc.exe";
                    } // Use this to clean the path
                    else if (File.Exists(Application.dataPath + "/Plugins/octopclenc.exe"))
                    {
                        octopclServerPath = Application.dataPath + "/Plugins/octopclenc.exe";
                    } // This one for builds
                    else if (File.Exists(Application.dataPath + "/Plugins/x86_64/octopclenc.exe"))
                    {
                        octopclServerPath = Application.dataPath + "/Plugins/x86_64/octopclenc.exe";
                    } // this one for the unity editor configuration
                    else if (File.Exists(Application.dataPath + "/CYSARIO/bin/Plugins/x86_64/octopclenc.exe"))
                    {
                        octopclServerPath = Application.dataPath + "/CYSARIO/bin/Plugins/x86_64/octopclenc.exe";
                    }
                    else
                    {
                        Debug.LogError("Could not find octopclenc.exe");
                    }

                }
                return octopclServerPath;
            }
        }

        private void Awake()
        {
            if (sceneObjects == null)
            {
                Debug.LogWarning("Scene Objects is not defined in PclLoader");
            }

            // The handler is attached to a static event, so OnDestroy has to remove it; otherwise
            // the event would keep calling into a destroyed component.
            KinematicsManager.TargetPhysicalized += PhysicalizeOctopclTreeServerInChildren;


        }

        private void OnDestroy()
        {
            KinematicsManager.TargetPhysicalized -= PhysicalizeOctopclTreeServerInChildren;
        }

        /// <summary>
        /// Runs on the worker thread and returns when the encoder has closed its output and exited, which Update
        /// reads as the end of database creation.
        /// </summary>
        private void ThreadProc(Process pclToDBProcess, string importedDB)
        {
            string line = "";
            int progressValue = 0;

            // ReadLine returns null only when the encoder closes its output, which ends the loop.
            // Keywords are tested in order, so a line that contains both "import" and "build" sets
            // PROCESSING_FILE.
            while ((line = pclToDBProcess.StandardOutput.ReadLine()) != null)
            {
                if (pclToDBProcess == null) break;

                if (line.Contains("import"))
                {
                    state = STATE.PROCESSING_FILE;
                    ProgressInfo = "Processing file";
                }
                else if (line.Contains("filtering"))
                {
                    state = STATE.PROCESSING_FILE;
                    ProgressInfo = "Filtering data";
                }
                else if (line.Contains("build"))
                {
                    state = STATE.CREATING_DATABASE;
                    ProgressInfo = "Creating database";
                }

                // Only the first number followed by % is used. For example, "build 45%" sets
                // CREATING_DATABASE and Progress to 0.45 × 0.66 ≈ 0.297.
                Match match = Regex.Match(line, @"(\d+)%");

                if (match.Success)
                {
                    progressValue = int.Parse(match.Groups[1].Value);
                    // asuming little loading times when supplying with a .db, we attribute up to 66% of the progress bar to creating the DB
                    Progress = ((float)progressValue / 100.0f) * 0.66f;
                }
            }

            // Waiting here lets Update read ExitCode as soon as it sees the thread has ended.
            pclToDBProcess.WaitForExit();
            ProgressInfo = "";
        }

        /// <summary>
        /// A path ending in .db is loaded immediately on the calling thread; any other file starts
        /// the encoder, and Update then polls the worker thread. licenceArgs is appended directly
        /// after "-v" with no separator, so a non-empty value must begin with a space.
        /// </summary>
        public void ImportPointCloud(string path, string licenceArgs = "", Camera cam = null)
        {
            Process pclToDBProcess;

            PclPath = path;
            // Stored for the tree server that is created when the import finishes; a null cam
            // falls back to the main camera.
            viewCamera = cam != null ? cam : Camera.main;

            ProgressInfo = "Importing";
            Progress = 0;
            state = STATE.PREPARING_CREATION;

            // To avoid overwritting something in the unix time in seconds will be added
            string secondsString = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(); // 64-bit
            // For example, "C:/in/scan.las" becomes "scan_" followed by the current Unix seconds
            // and ".db". Repeated imports of one file therefore get different names unless they
            // start within the same second.
            string destinationFile = Path.GetFileNameWithoutExtension(path) + "_" + secondsString + ".db";

            // Fired before the checks below, so a caller can receive Started followed immediately
            // by Canceled.
            ImportPclStarted?.Invoke();

            if (!Directory.Exists(System.IO.Path.Combine(Application.dataPath, "3DPointClouds")))
            {
                Directory.CreateDirectory(System.IO.Path.Combine(Application.dataPath, "3DPointClouds"));
            }

            // The test is case-sensitive: only a path ending exactly in ".db" skips the encoder.
            if (!path.EndsWith(".db"))
            {
                pclDbPath = System.IO.Path.Combine(Application.dataPath, "3DPointClouds/" + destinationFile);

                // The import stops here rather than letting the encoder write to a database file
                // that already exists.
                if (File.Exists(pclDbPath))
                {
                    state = STATE.IDLE;
                    pclDbPath = "";
                    ImportPclCanceled?.Invoke("Point Cloud database file already exist. Import the database or change the file name");
                    return;
                }

                if (string.IsNullOrEmpty(OctopclServerPath))
                {
                    state = STATE.IDLE;
                    pclDbPath = "";
                    ImportPclCanceled?.Invoke("Point Cloud importer not found. Check your installation");
                    return;
                }

                StringBuilder argumentsBuilder = new StringBuilder("-i \"" + path + "\" -o \"" + pclDbPath + "\" -b -v");

                argumentsBuilder.Append(licenceArgs);

                pclToDBProcess = new Process();
                pclToDBProcess.StartInfo.FileName = OctopclServerPath;
                // Standard output is redirected without the shell so ThreadProc can read it line
                // by line.
                pclToDBProcess.StartInfo.UseShellExecute = false;
                pclToDBProcess.StartInfo.CreateNoWindow = true;
                pclToDBProcess.StartInfo.RedirectStandardOutput = true;
                pclToDBProcess.StartInfo.Arguments = argumentsBuilder.ToString();
                pclToDBProcess.Start();
                // Kept in a field so Update can read its ExitCode and CancelImport can kill it.
                encoderProcess = pclToDBProcess;

                // Output is read on a separate thread so the main thread never blocks on ReadLine.
                importingThread = new Thread(() =>
                {
                    ThreadProc(pclToDBProcess, pclDbPath);
                });
                importingThread.Start();
            }
            else
            {
                // Loaded synchronously, so IsImporting is already false when ImportPointCloud
                // returns.
                ImportPclDatabase(path);
            }
        }

        /// <summary>
        /// Builds a scene object named after the file and adds the tree server and collider. It
        /// points the server at the database, then initializes it, loads the data and updates the
        /// material, in that order. It is called only from ImportPointCloud and Update, both on the
        /// main thread.
        /// </summary>
        private void ImportPclDatabase(string pathDB)
        {
            if(!pathDB.EndsWith(".db"))
            {
                state = STATE.IDLE;
                pclDbPath = "";
                ImportPclCanceled?.Invoke("Wrong file extension when importing database " + pathDB);
                return;
            }

            state = STATE.IMPORTING_DATABASE;

            GameObject pclObject = new GameObject(Path.GetFileNameWithoutExtension(pathDB));
            pclObject.transform.SetParent(sceneObjects.transform);

            OctopclTreeServer  octree = pclObject.AddComponent<OctopclTreeServer>();
            OctopclTreeCollider colliders = pclObject.AddComponent<OctopclTreeCollider>();
            OctopclAbstractAppearance appearance = pclObject.GetComponent<OctopclAppearance>() as OctopclAbstractAppearance;

            octree.filePath = pathDB;
            // Every new import starts with splat rendering.
            appearance.appearance = cysario.unity.Appearance.Splat;

            // Starting from Update after the encoder reported 100%, Progress goes 0.66, 0.76,
            // 0.86, 0.96 and then 1; for a direct .db load it goes 0.1, 0.2, 0.3 and then 1.
            Progress += 0.1f;

            octree.Initialize();

            Progress += 0.1f;

            octree.LoadDB();

            Progress += 0.1f;

            appearance.UpdateMaterial();

            Progress = 1.0f;

            state = STATE.IDLE;

            octree.viewCamera = viewCamera;
            // Every newly imported tree server gets a minimum projected size of 10; the camera is
            // attached only after loading has finished.
            octree.minProjectedSize = 10.0f;

            ImportPclEnded?.Invoke();
        }

        /// <summary>
        /// While the encoder runs it is stopped, the worker aborted and the partial database
        /// deleted; in the other states only the state is reset.
        /// </summary>
        public void CancelImport()
        {
            if (state == STATE.PREPARING_CREATION || state == STATE.PROCESSING_FILE || state == STATE.CREATING_DATABASE)
            {
                if (importingThread != null)
                {
                    if (encoderProcess != null && !encoderProcess.HasExited)
                    {
                        encoderProcess.Kill();
                        encoderProcess.WaitForExit();
                    }
                    importingThread.Abort();

                    if (File.Exists(pclDbPath))
                    {
                        File.Delete(pclDbPath);
                    }
                }
            }
            // Reset and the cancel event happen in every state, including when no import was
            // running.
            state = STATE.IDLE;

            ImportPclCanceled?.Invoke("Import cancelled by the user");
        }

        /// <summary>
        /// Does nothing until the worker thread has ended; only then is the encoder's result
        /// checked and the database loaded.
        /// </summary>
        private void Update()
        {
            if (state == STATE.PREPARING_CREATION || state == STATE.PROCESSING_FILE || state == STATE.CREATING_DATABASE)
            {
                if (importingThread == null || !importingThread.IsAlive)
                {
                    importingThread.Join();

                    // A non-zero exit code and a missing output file are both treated as failure.
                    if (encoderProcess.ExitCode != 0 || !File.Exists(pclDbPath))
                    {
                        state = STATE.IDLE;
                        pclDbPath = "";
                        ImportPclCanceled?.Invoke("Point Cloud database could not be created");
                        return;
                    }

                    // Loading runs here on the main thread because it creates Unity objects;
                    // pclDbPath is cleared only after the load returns.
                    ImportPclDatabase(pclDbPath);
                    pclDbPath = "";

                    state = STATE.IDLE;

                }
            }
        }

        /// <summary>
        /// Points every active tree server in the loaded scenes at the given camera, or at the main
        /// camera. The local variable shadows the field, which stays unchanged.
        /// </summary>
        public void RefreshCamera(Camera cam = null)
        {
            Camera viewCamera = cam != null ? cam : Camera.main;
            OctopclTreeServer[] octrees = FindObjectsOfType<OctopclTreeServer>();
            foreach (OctopclTreeServer o in octrees)
            {
                o.viewCamera = viewCamera;
            }
        }

        /// <summary>
        /// Handler for KinematicsManager.TargetPhysicalized; it rebuilds colliders for each active
        /// tree server on the target or below it.
        /// </summary>
        void PhysicalizeOctopclTreeServerInChildren(Transform target, KinematicsManager.PartType type)
        {
            foreach (var treeServer in target.GetComponentsInChildren<OctopclTreeServer>())
            {
                PhysicalizeOctopclTreeServer(treeServer.transform, type);
            }
        }

        /// <summary>
        /// The old "pcl-colliders" child is always removed, and FIXED parts stop there, so they end
        /// up with no point-cloud colliders. Other part types get a new child holding one
        /// XdeMeshCollider for each pooled object that has a MeshFilter.
        /// </summary>
        void PhysicalizeOctopclTreeServer(Transform target, KinematicsManager.PartType type)
        {
            if (target == null)
            {
                return;
            }

            OctopclTreeServer treeServer = target.GetComponent<OctopclTreeServer>();
            if (treeServer != null)
            {
                var childTransform = target.Find("pcl-colliders");
              
                if (childTransform != null)
                {
                    // DestroyImmediate, not Destroy, so the old child is gone before a new one
                    // with the same name is created and searched with Find.
                    GameObject.DestroyImmediate(childTransform.gameObject);
                }

                if (type == KinematicsManager.PartType.FIXED)
                {
                    return;
                }

                // Colliders mirror the pooled objects as they are during this call; this method
                // does not follow later changes to the pool.
                var octoObjects = treeServer.pc_pool.pooledObjects;

                // create child with cysario collider
                GameObject child = new GameObject("pcl-colliders");
                child.AddComponent<SerializerCuller>();

                childTransform = child.transform;
                childTransform.parent = target;
                // With an identity local transform, each collider child's local transform is
                // measured from target itself.
                childTransform.localPosition = Vector3.zero;
                childTransform.localRotation = Quaternion.identity;
                childTransform.localScale = Vector3.one;

                foreach (var octo in octoObjects)
                {
                    if (octo.go.GetComponent<MeshFilter>() != null)
                    {
                        // Find returns a match only when two pooled objects share a name; the
                        // later one then overwrites the earlier one's transform and mesh.
                        var octo_child_t = childTransform.Find(octo.go.name);
                        if (octo_child_t == null)
                        {
                            octo_child_t = new GameObject(octo.go.name).transform;
                            octo_child_t.parent = childTransform;
                        }
                        octo_child_t.localPosition = octo.go.transform.localPosition;
                        octo_child_t.localRotation = octo.go.transform.localRotation;
                        octo_child_t.localScale = octo.go.transform.localScale;

                        var octcol = octo_child_t.GetComponent<XdeMeshCollider>();
                        if (octcol == null)
                            octcol = octo_child_t.gameObject.AddComponent<XdeMeshCollider>();
                        octcol.mesh = octo.go.GetComponent<MeshFilter>().sharedMesh;
                    }
                }
            }
        }


        /// <summary>
        /// Parts with no XdeRigidBody above them are handled at once as fixed; the others wait
        /// secs seconds for the rigid body to be set up before getting colliders.
        /// </summary>
        IEnumerator PhysicalizeOctopclTreeServerIfNeeded(Transform target, int secs)
        {
            // wait for parent to load, then call PhysicalizeOctopclTreeServer
            if (target.GetComponentInParent<XdeRigidBody>() == null)
            {
                PhysicalizeOctopclTreeServer(target, KinematicsManager.PartType.FIXED);
            }
            else
            {
                yield return new WaitForSeconds(secs);
                PhysicalizeOctopclTreeServer(target, KinematicsManager.PartType.MOBILE);
            }
        }
        /// <summary>
        /// Reloads the database of every tree server under sceneRoot and schedules collider setup
        /// for each one, whether or not its file was found. filePath is swapped only during
        /// loading, so afterwards it holds the stored value again.
        /// </summary>
        public void LoadPointcloudDatabases(GameObject sceneRoot, string scenePath, Camera cam=null)
        {
            Camera viewCamera = cam != null ? cam : Camera.main;
            OctopclTreeServer[] trees = sceneRoot.GetComponentsInChildren<OctopclTreeServer>();

            for (int i = 0; i < trees.Length; i++)
            {
                string path = trees[i].filePath;
                // For example, if a stored "D:/old/a.db" is missing, the next try is
                // Application.dataPath + "/3DPointClouds/a.db", then the folder of scenePath +
                // "/a.db". An empty stored path skips the data-path step.
                string dbName = Path.GetFileName(path);

                // client path?
                if (!File.Exists(path) && path.Length > 0)
                {
                    Debug.Log("Pointcloud database not found at " + path + ". Looking in data path.");
                    path = Application.dataPath + "/3DPointClouds/" + dbName;
                }


                // scene path
                if (!File.Exists(path))
                {
                    Debug.Log("Pointcloud database not found at " + path + ". Looking next to the xbf file.");
                    path = Path.GetDirectoryName(scenePath) + "/" + dbName;
                }

                if (File.Exists(path))
                {
                    var previous = trees[i].filePath;
                    trees[i].filePath = path;
                    trees[i].Initialize();
                    trees[i].LoadDB();

                    var appearance = trees[i].GetComponent<OctopclAppearance>() as OctopclAbstractAppearance;
                    appearance.UpdateMaterial();
                    trees[i].viewCamera = viewCamera;
                    // Restores the stored path, so the fallback location used for loading is not
                    // kept in filePath.
                    trees[i].filePath = previous;
                }
                else
                {
                    Debug.Log("Pointcloud database not found at " + path + ". Skipping database loading.");
                }
                // Wait until isle is loaded
                StartCoroutine(PhysicalizeOctopclTreeServerIfNeeded(trees[i].transform, 3));
            }
        }
    }
}
