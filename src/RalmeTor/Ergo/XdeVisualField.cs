using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Ergo
{

    /// <summary>
    /// The visual field system computes visible parts in a viewer vision.
    /// </summary>
    public class XdeVisualField : MonoBehaviour
    {
        /// <summary>
        /// Occurs when the computation of each frame has started.
        /// </summary>
        public event ComputeStartedHandler ComputeStarted;

        /// <summary>
        /// Occurs when the computation of each frame has ended.
        /// </summary>
        public event ComputeEndedHandler ComputeEnded;

        /// <summary>
        /// Delegate for method handling the starting of the computation for a frame.
        /// </summary>
        public delegate void ComputeStartedHandler();

        /// <summary>
        /// Delegate for method handling the ending of the computation for a frame.
        /// </summary>
        public delegate void ComputeEndedHandler();

        /*
        * Class to store central and peripheral visions of each object.
        */
        [System.Serializable]
        public class VisualField
        {
            /// <summary>
            /// Stores fractions of the whole render texture, not percentages; UpdatePartsVisibility
            /// sums each mesh's pixel count times nbPixelsInv into these.
            /// </summary>
            public VisualField(float cv, float pv)
            {
                centralVisibility = cv;
                peripheralVisibility = pv;
            }

            public float centralVisibility;
            public float peripheralVisibility;
        }
        /// <summary>
        /// All the objects in the scene that are monitored to evalutate visibilities.
        /// </summary>
        public Dictionary<GameObject, VisualField> AllParts => allParts;

        /// <summary>
        /// The objects that are visible by the viewer depending on their visibility thresholds.
        /// </summary>
        public Dictionary<GameObject, VisualField> VisibleParts => visibleParts;

        public bool IsComputing => isComputing;

        #region PARAMETERS

        private int textureWidth = 512;
        private int textureHeight = 512;

        /// <summary>
        /// The color used to display the area within the central vision cone.
        /// </summary>
        public Color centralVisionColor = new Color(0, 0, 0.5f, 0.3f);

        /// <summary>
        /// The color used to display the area within the peripheral vision cone.
        /// </summary>
        public Color peripheralVisionColor = new Color(0, 0.5f, 0, 0.3f);

        /// <summary>
        /// The color used to display the area outside central and peripheral vision cones.
        /// </summary>
        public Color outerVisionColor = new Color(0.5f, 0.5f, 0.5f, 0.3f);

        /// <summary>
        /// The angle of the central vision cone.
        /// </summary>
        public float centralAngle = 8;

        /// <summary>
        /// The angle of the peripheral vision cone.
        /// </summary>
        public float peripheralAngle = 60;

        /// <summary>
        /// If true, displays the colored areas on the camera.
        /// </summary>
        public bool showPreview;

        /// <summary>
        /// The transform object determining the vision origin and direction.
        /// </summary>
        public Transform viewpoint;
        #endregion

        /// <summary>
        /// The objects to monitor.
        /// All the children objects including the mesh renderers of selected objects are stored in the list of visible objects from point of view and desired objects.
        /// </summary>
        public List<GameObject> partsToMonitor = new List<GameObject> ();

        /// <summary>
        /// Percentage of the number of screen pixels above which a part is considered visible.
        /// </summary>
        [Tooltip("Percentage of the number of screen pixels above which a part is considered visible.")]
        public float visibilityThreshold = 0.01f;

        /// <summary>
        /// The meshes to monitor == all the parts to monitor recursively and each with its mesh.
        /// </summary>
        private List<MeshRenderer> meshesToMonitor = new List<MeshRenderer>();

        /// <summary>
        /// Dictionary linking a mesh with its part.
        /// </summary>
        private Dictionary<MeshRenderer, GameObject> meshToPart = new Dictionary<MeshRenderer, GameObject>();

        /// <summary>
        /// The texture camera an additional camera to render the scene with specific shaders.
        /// </summary>
        private Camera textureCamera;

        /// <summary>
        /// The texture where all the scene is rendered with specific shaders for pixel computing.
        /// </summary>
        private RenderTexture texture;

        /// <summary>
        /// The compute buffer to transfer central vision values asynchronously.
        /// </summary>
        private ComputeBuffer centralVisionBuffer;

        /// <summary>
        /// The compute buffer to transfer peripheral vision values asynchronously.
        /// </summary>
        private ComputeBuffer peripheralVisionBuffer;

        /// <summary>
        /// The array of central pixel counts for each mesh.
        /// </summary>
        int[] centralVisionNbPixels;

        /// <summary>
        /// The array of peripheral pixel counts for each mesh.
        /// </summary>
        int[] peripheralVisionNbPixels;

        /// <summary>
        /// The inverse of nb pixels
        /// </summary>
        float nbPixelsInv = 1f / (float) (512 * 512);

        /// <summary>
        /// Keys are the entries of partsToMonitor; InitComputing rebuilds it, so a part listed
        /// twice makes Dictionary.Add throw.
        /// </summary>
        private Dictionary<GameObject, VisualField> allParts = new Dictionary<GameObject, VisualField>();

        private Dictionary<GameObject, VisualField> visibleParts = new Dictionary<GameObject, VisualField>();

        #region SHADERS AND COMPUTES
        private ComputeShader visualFieldCompute;
        private Shader visualFieldInit;
        private Shader visualFieldRender;
        #endregion 

        private bool isComputing;

        /// <summary>
        /// Frame period of the pipeline: the id render happens on frames where frameCount % 5 == 0
        /// and the readback on frames where it equals 3, so values refresh once every 5 frames.
        /// </summary>
        int interval = 5;
        
        /*
         * Retrieves objects and sets initial configurations. 
         */
        void Awake()
        {
            visualFieldInit = Shader.Find("Xde/VisualFieldInit");
            visualFieldRender = Shader.Find("Xde/VisualFieldRender");
            visualFieldCompute = Resources.Load<ComputeShader>("VisualFieldCompute");
            
            // Size must stay at 512x512 while nbPixelsInv is hard-coded to 1/(512*512) and the
            // analyse dispatch uses width/32 by height/32 groups.
            texture = new RenderTexture(textureWidth, textureHeight, 24, RenderTextureFormat.ARGB32);
            // Antialiasing stays at 1 so edge pixels keep an exact id color instead of a blend of
            // two ids.
            texture.antiAliasing = 1;
            texture.Create();
        }

        /*
         * Creates and sets shader and camera to render of our model. 
         */
        void Start()
        {
            //setup rendering texture
            GameObject cameraGameObject = new GameObject("VisualFieldCamera");
            cameraGameObject.transform.parent = this.transform;
            textureCamera = (Camera)cameraGameObject.AddComponent<Camera>();
            // The empty tag replaces every shader, so the texture camera renders each mesh in its
            // id color rather than its normal look.
            textureCamera.SetReplacementShader(visualFieldInit, "");
            textureCamera.clearFlags = CameraClearFlags.SolidColor;
            textureCamera.backgroundColor = Color.black;
            // Kept disabled so it renders only through the explicit Render call in
            // UpdateRendering.
            textureCamera.enabled = false;
            textureCamera.targetTexture = texture;
        }


        /*
         * Object destroyed event.
        */
        void OnDestroy()
        {
            StopComputing();
            if (textureCamera != null)
                Destroy(textureCamera.gameObject);
        }

        public void SwitchPreview()
        {
            showPreview = !showPreview;
        }


        /*
         * Compute visible objects.
         */
        public void StartComputing()
        {
            // A second start would recreate the compute buffers without releasing the first ones.
            if (isComputing)
                return;
            InitComputing();
            isComputing = true;
            if (ComputeStarted != null)
                ComputeStarted();
        }

        public void StopComputing()
        {
            if (!isComputing)
                return;
            showPreview = false;
            if (Camera.main)
            {
                Camera.main.ResetReplacementShader();
            }
            if (centralVisionBuffer != null)
                centralVisionBuffer.Release();
            if (peripheralVisionBuffer != null)
                peripheralVisionBuffer.Release();
            // Releases the GPU memory only; the RenderTexture object is kept.
            texture.Release();
            isComputing = false;
            if (ComputeEnded != null)
                ComputeEnded();
        }

        void InitComputing()
        {
            //reset dictionaries
            meshesToMonitor.Clear();
            allParts.Clear();
            meshToPart.Clear();

            //recursively get all mesh renderer components of each object in parts to monitor list
            for (int i = 0; i < partsToMonitor.Count; i++)
            {
                MeshRenderer[] renderers = partsToMonitor[i].GetComponentsInChildren<MeshRenderer>();
                meshesToMonitor.AddRange(renderers);
                //put each mesh with its related object in dictionary
                for (int j = 0; j < renderers.Length; j++)
                {
                    // A renderer shared by two monitored parts (one nested in another) makes Add
                    // throw here.
                    meshToPart.Add(renderers[j], partsToMonitor[i]);
                }
                allParts.Add(partsToMonitor[i], new VisualField(0, 0));
            }

            //set each object different custom Id color for rendering
            int nbMeshes = meshesToMonitor.Count;

            // Ids are packed into the three 8-bit RGB channels, so only 2^24 distinct values
            // exist; past that, ids wrap and meshes get mixed up, yet computing still goes on.
            if (nbMeshes > 16777216)
            {
                Debug.Log("Too many meshes to get correct Ids");
            }
            for (int i = 0; i < meshesToMonitor.Count; i++)
            {
                // Example: mesh index 0 gets id 1, color (1,0,0); mesh 256 gets id 257, color
                // (1,1,0). Id 0 would equal the black background and never be counted.
                byte[] bytes = System.BitConverter.GetBytes(i+1); // +1 to start with 1 if id 0 we will not see it.
                Color32 idColor = new Color32(bytes[0], bytes[1], bytes[2], 0);
                // Accessing .material creates a per-renderer material instance so each mesh keeps
                // its own id.
                meshesToMonitor[i].material.SetColor("_IdColor", idColor);
            }

            //initialize count variables and data
            centralVisionNbPixels = new int[nbMeshes];
            peripheralVisionNbPixels = new int[nbMeshes];
            // A count of zero (no parts, or parts without MeshRenderer) would give a zero-length
            // ComputeBuffer, which Unity rejects, so buffers hold at least one element.
            centralVisionBuffer = new ComputeBuffer(Mathf.Max(1, nbMeshes), sizeof(int));
            peripheralVisionBuffer = new ComputeBuffer(Mathf.Max(1, nbMeshes), sizeof(int));
            centralVisionBuffer.SetData(centralVisionNbPixels);
            peripheralVisionBuffer.SetData(peripheralVisionNbPixels);
        }

        /*
         * Update frame on each step.
         */
        void Update()
        {
            // Runs every frame, even when not computing, so the preview and shader globals follow
            // the viewpoint.
            UpdateRendering();
            if (isComputing)
            {
                ComputeMeshVisibility();
                UpdatePartsVisibility();
            }
        }

        /*
         * Refresh the main camera color buffer with specific shader to visualy display vision cones.
         */
        void UpdateRendering()
        {
            //align texture camera with the viewpoint
            textureCamera.transform.position = viewpoint.transform.position;
            textureCamera.transform.rotation = viewpoint.transform.rotation;
            Shader.SetGlobalFloat("_CentralVisionAngle", centralAngle);
            Shader.SetGlobalFloat("_PeripheralVisionAngle", peripheralAngle);
            Shader.SetGlobalVector("_CentralVisionColor", centralVisionColor);
            Shader.SetGlobalVector("_PeripheralVisionColor", peripheralVisionColor);
            Shader.SetGlobalVector("_OuterVisionColor", outerVisionColor);
            Vector3 V3to = viewpoint.transform.position;
            // The direction passed to the shaders is the viewpoint's backward axis, not its
            // forward axis.
            Vector3 V3fwd = viewpoint.transform.rotation * -Vector3.forward;
            Shader.SetGlobalVector("_VisionOrigin", new Vector4(V3to.x, V3to.y, V3to.z, 0));
            Shader.SetGlobalVector("_VisionDirection", new Vector4(V3fwd.x, V3fwd.y, V3fwd.z, 0));

            //performe render
            if (Time.frameCount % interval == 0)
            {
                textureCamera.Render();
            }

            //render scene
            if (showPreview)
            {
                // Applies the cone coloring to the main camera; when off, the replacement is
                // cleared every frame.
                Camera.main.SetReplacementShader(visualFieldRender, "");
                Shader.SetGlobalFloat("_CentralVisionAngle", centralAngle);
                Shader.SetGlobalFloat("_PeripheralVisionAngle", peripheralAngle);
                Shader.SetGlobalVector("_CentralVisionColor", centralVisionColor);
                Shader.SetGlobalVector("_PeripheralVisionColor", peripheralVisionColor);
                Shader.SetGlobalVector("_VisionOrigin", new Vector4(V3to.x, V3to.y, V3to.z, 0));
                Shader.SetGlobalVector("_VisionDirection", new Vector4(V3fwd.x, V3fwd.y, V3fwd.z, 0));
            }
            else
                Camera.main.ResetReplacementShader();
        }

        /*
         * Compute all meshes pixels current visibility.
         */
        void ComputeMeshVisibility()
        {
            // Reads back only on the frame two after each id render, e.g. render at frame 10, read
            // at 13.
            if (Time.frameCount % interval != 3)
                return;

            //reset compute buffer
            int resetKernel = visualFieldCompute.FindKernel("CSReset");
            visualFieldCompute.SetBuffer(resetKernel, "centralResults", centralVisionBuffer);
            visualFieldCompute.SetBuffer(resetKernel, "peripheralResults", peripheralVisionBuffer);

            //dispatch shader for each result
            int analyzeKernel = visualFieldCompute.FindKernel("CSAnalyse");
            visualFieldCompute.SetBuffer(analyzeKernel, "centralResults", centralVisionBuffer);
            visualFieldCompute.SetBuffer(analyzeKernel, "peripheralResults", peripheralVisionBuffer);
            visualFieldCompute.SetTexture(analyzeKernel, "ImageTexture", texture);

            //dispatch shaders
            visualFieldCompute.Dispatch(resetKernel, (centralVisionNbPixels.Length / 100) + 1, 1, 1);
            // GetData blocks until the GPU work is done; these reads follow the reset before
            // analysis.
            centralVisionBuffer.GetData(centralVisionNbPixels);
            peripheralVisionBuffer.GetData(peripheralVisionNbPixels);

            // 512/32 = 16 groups on each axis, matching a 32x32 thread group covering the whole
            // texture.
            visualFieldCompute.Dispatch(analyzeKernel, textureWidth / 32, textureHeight / 32, 1);
            centralVisionBuffer.GetData(centralVisionNbPixels);
            peripheralVisionBuffer.GetData(peripheralVisionNbPixels);
        }

        /*
         * Compute the visibility of all parts to monitor by recursively combine the visibilities of their meshes.
         */
        void UpdatePartsVisibility()
        {
            foreach (VisualField vf in allParts.Values)
            {
                vf.centralVisibility = 0;
                vf.peripheralVisibility = 0;
            }

            // Runs every computing frame, but the pixel arrays only change on readback frames, so
            // results are repeated in between.
            for (int i = 0; i < centralVisionNbPixels.Length; i++)
            {
                MeshRenderer mr = meshesToMonitor[i];
                GameObject part = meshToPart[mr];
                allParts[part].centralVisibility += centralVisionNbPixels[i] * nbPixelsInv;
                allParts[part].peripheralVisibility += peripheralVisionNbPixels[i] * nbPixelsInv;
            }

            //compute visible parts
            visibleParts.Clear();
            foreach(KeyValuePair<GameObject, VisualField> kv in allParts)
            {
                float cv = kv.Value.centralVisibility;
                float pv = kv.Value.peripheralVisibility;
                // Strictly greater: a part is visible if either fraction exceeds the threshold,
                // e.g. 0.01 means over 1% of the texture's pixels.
                if (cv > visibilityThreshold || pv > visibilityThreshold)
                {
                    // A fresh copy is stored, so later resets of allParts do not change what the
                    // exporter reads.
                    visibleParts.Add(kv.Key, new VisualField(cv, pv));
                }
            }
        }
    }
}
