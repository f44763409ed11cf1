/*
 * Turns the data of a loaded native Sdk into Unity objects in one async pass. It copies scenes,
 * nodes and textures, builds materials, fetches meshes, then creates a GameObject hierarchy per
 * scene and returns a single root. Progress is budgeted as 10, 10, 50 and 30 points for these
 * stages, and the loops periodically await Task.Yield so other main-thread work can run. Cancel
 * only sets a token; at each check CancelCleanup destroys what was created and Import returns
 * null. On success Cleanup drops only the scene and node lists, while textures, materials and
 * meshes stay in use by the returned objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;

namespace GARTATRO.FbxImporter
{
    /// <summary>
    /// Generates Unity Object from a Native Importer Model
    /// </summary>
    public class Importer
    {
        #region Private Constant

        // The range of progression during the data retrieval
        private const float DATA_RETRIEVE_RANGE = 10f;

        // The range of progression during the material creation
        private const float MATERIAL_PROCESS_RANGE = 10f;

        // The range of progression during the mesh creation
        private const float MESH_PROCESS_RANGE = 50f;

        // The range of progression for the final object creation
        private const float OBJECT_CREATION_RANGE = 30f;
        #endregion

        #region Private Fields

        // Native Importer contains the datas
        private readonly Sdk m_sdk;

        // Source used for cancelling
        private readonly CancellationTokenSource m_cancellationSource;

        // Import all data or only the hierarchical data
        private bool m_fullImport;

        /// <summary>
        /// When true, roots and children are created in ascending name order. The constructor turns
        /// it on.
        /// </summary>
        private bool m_sortNodesByName;
        #endregion

        #region Private - Imported Datas

        private List<Scene> m_scenes;
        private List<Node> m_nodes;
        /// <summary>
        /// Indexed by the texture ids stored in Sdk materials.
        /// </summary>
        private Texture2D[] m_textures;
        /// <summary>
        /// Indexed by the material ids that GetMesh returns for each mesh.
        /// </summary>
        private UnityEngine.Material[] m_materials;
        /// <summary>
        /// Indexed by Node.mesh_id.
        /// </summary>
        private List<Mesh> m_meshes;

        // Root objects for cleanup
        private List<GameObject> m_rootObjects;
        #endregion

        #region Properties

        public bool FullImport
        {
            get { return m_fullImport; }
            set { m_fullImport = value; }
        }

        public bool SortNodesByName
        {
            get { return m_sortNodesByName; }
            set { m_sortNodesByName = value; }
        }

        public Shader ModelShader { get; set; }

        #endregion

        /// <summary>
        /// CTOR
        /// </summary>
        public Importer(Sdk p_sdk)
        {
            m_sdk = p_sdk;
            m_scenes = null;
            m_nodes = null;
            m_textures = null;
            m_materials = null;
            m_rootObjects = null;
            m_fullImport = false;
            m_sortNodesByName = true;
            // One source per Importer and never replaced, so once cancelled, every later check on
            // this instance sees cancellation.
            m_cancellationSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Starts the generation process
        /// </summary>
        public async Task<GameObject> Import(IProgress<float> p_progress)
        {
            // Cancellation is cooperative: the token is only polled at the checks below, so Cancel
            // takes effect at the next progress step, not immediately.
            var cancellationToken = m_cancellationSource.Token;
            float progressValue = 0f;

            #region Data Retrieval
            // Scenes data Retrieve
            int sceneCount = m_sdk.SceneCount();
            m_scenes = new List<Scene>(sceneCount);
            for (int index = 0; index < sceneCount; index++)
            {
                var scene = m_sdk.GetScene(index);
                this.m_scenes.Add(scene);
            }

            // Node data Retrieve
            int nodeCount = m_sdk.NodeCount();
            m_nodes = new List<Node>(nodeCount);
            for (int index = 0; index < nodeCount; index++)
            {
                var node = m_sdk.GetNode(index);
                m_nodes.Add(node);
            }

            // A cancel before any Unity object exists still goes through CancelCleanup, whose null
            // checks skip the arrays that are not allocated yet.
            if(cancellationToken.IsCancellationRequested)
            {
                Debug.Log("Cancel token caught");
                CancelCleanup();
                return null;
            }

            // Generate textures
            await Task.Yield();

            // Textures are fetched before materials because CreateBuiltinMaterial indexes this
            // array by texture id.
            m_textures = new Texture2D[m_sdk.TextureCount()];
            for (int index = 0; index < m_textures.Length; index++)
                m_textures[index] = m_sdk.GetTexture(index);

            // Progress update
            progressValue += DATA_RETRIEVE_RANGE;
            p_progress.Report(progressValue);

            if(cancellationToken.IsCancellationRequested)
            {
                Debug.Log("Cancel token caught");
                CancelCleanup();
                return null;
            }

            // Finishing the parsing, wait a frame
            await Task.Yield();
            #endregion

            #region Materials Generation

            // Material generation
            float materialProgressStep = MATERIAL_PROCESS_RANGE / 10;
            int materialCount = m_sdk.MaterialCount();
            // The loop reports once every materialYieldStep materials, and each report adds 1
            // point. With 100 materials the step is 10, so reports fire at ids 0, 10, …, 90 and
            // add 10 in total. Math.Max keeps the step at 1 for fewer than 10 materials, which
            // avoids a modulo by zero.
            int materialYieldStep = Math.Max(materialCount / 10, 1);

            m_materials = new UnityEngine.Material[materialCount];
            // Every Sdk material is read before any Unity material is created, so CreateMaterial
            // works only on the copied containers.
            var sdkMaterials = new Material[m_materials.Length];
            for (int index = 0; index < m_materials.Length; index++)
                sdkMaterials[index] = m_sdk.GetMaterial(index);

            // Create material on main thread
            for (int materialID = 0; materialID < m_materials.Length; materialID++)
            {
                // Under a scriptable render pipeline this throws NotImplementedException, which
                // propagates out of Import to the awaiting caller.
                var material = CreateMaterial(sdkMaterials[materialID], ModelShader, m_textures);
                m_materials[materialID] = material;

                // yield return to update the progress bar
                if (materialID % materialYieldStep == 0)
                {
                    progressValue += materialProgressStep;
                    p_progress.Report(progressValue);
                    if(cancellationToken.IsCancellationRequested)
                    {
                        Debug.Log("Cancel token caught");
                        CancelCleanup();
                        return null;
                    }
                    await Task.Yield();
                }
            }
            #endregion

            #region Meshes Generations

            // Mesh generation
            int meshCount = m_sdk.MeshCount();
            m_meshes = new List<Mesh>(meshCount);
            float meshProgressStep = MESH_PROCESS_RANGE / 100;
            // Same scheme with 100 slots of 0.5 points. For example, 1000 meshes give a step of 10
            // and reports at ids 0, 10, …, 990, adding 50 in total.
            int meshYieldStep = Math.Max(meshCount / 100, 1);

            var meshesMaterials = new List<int[]>(meshCount);
            for (int meshID = 0; meshID < meshCount; meshID++)
            {
                // Each mesh comes with one material id per renderer slot. A value of -1 marks a
                // slot that later gets a default material.
                var mesh = m_sdk.GetMesh(meshID, out var meshMaterials);
                m_meshes.Add(mesh);
                meshesMaterials.Add(meshMaterials);

                // yield return to update the progress bar
                if (meshID % meshYieldStep == 0)
                {
                    progressValue += meshProgressStep;
                    p_progress.Report(progressValue);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Debug.Log("Cancel token caught");
                        CancelCleanup();
                        return null;
                    }
                    await Task.Yield();
                }
            }
            #endregion


            #region GameObject Hierarchy Creation

            // Get GameObjects from nodes
            foreach (var scene in m_scenes)
            {
                // Maps node id to its created Transform. A node is created before its children are
                // pushed, so a child's parent is present when looked up, provided parent_id names
                // the node that listed it.
                var nodeMap = new Dictionary<int, Transform>(m_nodes.Count + 1);
                var stack = new Stack<int>();
                GameObject sceneRoot = null;

                // Full import keeps all root nodes under one object named after the scene. The
                // nodeMap[-1] entry makes a parent_id of -1 resolve to that object.
                if (m_fullImport)
                {
                    // Create a root object in current scene
                    var rootGameObject = new GameObject(scene.name);
                    nodeMap[-1] = rootGameObject.transform;
                    sceneRoot = rootGameObject;
                    // display the root nodes in alphabetical order
                    if (m_sortNodesByName)
                    {
                        var sortedRootIds = scene.root_ids.ToList();
                        // Sorted descending because the stack pops in reverse order, so roots are
                        // created in ascending order. For example, names B, A, C are pushed as C,
                        // B, A and popped as A, B, C.
                        scene.root_ids = sortedRootIds.OrderByDescending(
                           p_index => m_nodes[p_index].name).ToArray();
                    }

                    foreach (var rootId in scene.root_ids)
                        stack.Push(rootId);
                }
                else
                {
                    // Collapase GameObject hierarchy
                    foreach (var rootId in scene.root_ids)
                    {
                        // The value -2 marks a node as top-level: it gets no parent and is added
                        // to m_rootObjects.
                        m_nodes[rootId].parent_id = -2;
                        // We don't have a "common" root between many root nodes, so we scale the only
                        // root object of the subtree if it has more than one child
                        // or if it has only one child then we take this child directly as root node
                        // usually the root node do not contain any scaling or transforms
                        if (m_nodes[rootId].children_ids.Length > 1)
                        {
                            m_nodes[rootId].name = m_sdk.FileName;
                            stack.Push(rootId);
                        }
                        else
                        {
                            // A root with one child is skipped, and that child becomes top-level
                            // under the file name. A root with no children pushes nothing and
                            // produces no object.
                            foreach (var child in m_nodes[rootId].children_ids)
                            {
                                m_nodes[child].parent_id = -2;
                                m_nodes[child].name = m_sdk.FileName;
                                stack.Push(child);
                            }
                        }
                    }
                }

                // Create GameObjects
                int nodeCounter = 0;
                // The yield step uses the node count across all scenes. For example, 500 nodes
                // give a step of 5, so reports fire after nodes 5, 10, …, 500 and add 100 × 0.3 =
                // 30 points.
                int yieldStep = Math.Max(m_nodes.Count / 100, 1);
                float progressStep = OBJECT_CREATION_RANGE / 100;
                m_rootObjects = new List<GameObject>();
                if (sceneRoot != null)
                    m_rootObjects.Add(sceneRoot);
                while (stack.Count > 0)
                {
                    var node = m_nodes[stack.Pop()];
                    var obj = new GameObject(node.name);

                    if (node.parent_id != -2)
                        obj.transform.parent = nodeMap[node.parent_id];
                    else
                        m_rootObjects.Add(obj);

                    obj.transform.localPosition = node.local_position;
                    obj.transform.localRotation = node.local_rotation;
                    obj.transform.localScale = node.local_scale;
                    // A negative mesh_id leaves the object as an empty transform with no renderer.
                    if (node.mesh_id > -1)
                    {
                        var meshFilter = obj.AddComponent<MeshFilter>();
                        meshFilter.sharedMesh = m_meshes[node.mesh_id];
                        var renderer = obj.AddComponent<MeshRenderer>();
                        // Each material id maps to the Unity material at that index, and -1 maps
                        // to null.
                        var materials = Array.ConvertAll(meshesMaterials[node.mesh_id],
                            (p_matId) =>
                            {
                                if (p_matId != -1)
                                    return m_materials[p_matId];
                                return null;
                            });
                        // A new default material is created for each null slot, so those slots do
                        // not share one instance.
                        for (int i = 0; i < materials.Length; i++)
                        {
                            // all faces uses the default material, given the FBX mesh importer,
                            // the default Material is not included into the materials
                            if (materials[i] == null)
                                materials[i] = CreateDefaultMaterial(this.ModelShader);
                        }
                        renderer.sharedMaterials = materials;
                    }
                    nodeMap[node.id] = obj.transform;

                    // display the children Nodes in alphabetical order
                    if (m_sortNodesByName)
                    {
                        var sortedChildrenIds = node.children_ids.ToList();
                        // Same descending sort as for the roots, so children pop in ascending name
                        // order.
                        node.children_ids = sortedChildrenIds.OrderByDescending(
                           x => m_nodes[x].name).ToArray();
                    }

                    foreach (var child in node.children_ids)
                    {
                        stack.Push(child);
                    }

                    // yield return to update the progress bar
                    if (++nodeCounter % yieldStep == 0)
                    {
                        progressValue += progressStep;
                        p_progress.Report(progressValue);

                        if (cancellationToken.IsCancellationRequested)
                        {
                            Debug.Log("Cancel token caught");
                            CancelCleanup();
                            return null;
                        }
                        await Task.Yield();
                    }
                }
            }

            // More than one top-level object gets a new holder named after the file, and exactly
            // one becomes the root itself. With none, root stays null, which FbxModelImporter
            // reports as an aborted creation.
            GameObject root = null;
            // Provide a GameObject holder for all the RootNodes
            if (m_rootObjects.Count > 1)
            {
                root = new GameObject
                {
                    name = m_sdk.FileName
                };
                foreach (var obj in m_rootObjects)
                {
                    obj.transform.SetParent(root.transform);
                }
            }
            // use the current node directly as root
            else if (m_rootObjects.Count > 0)
            {
                root = m_rootObjects[0];
            }
            #endregion

            // Only the intermediate scene and node lists are released. Textures, materials and
            // meshes stay referenced by the created objects.
            Cleanup();
            return root;
        }

        /// <summary>
        /// Call to cancel the Import process
        /// </summary>
        public void Cancel()
        {
            // Only signals the token. Import notices it at its next check, runs CancelCleanup and
            // returns null.
            m_cancellationSource.Cancel();
        }

        /// <summary>
        /// Destroys every Unity object created so far and drops the lists. Each block checks for
        /// null because cancellation can come before later stages have allocated their arrays.
        /// Destroying a top-level GameObject also destroys its children.
        /// </summary>
        private void CancelCleanup()
        {
            // Cleanup memory
            if(m_scenes != null)
            {
                m_scenes.Clear();
                m_scenes = null;
            }
            if (m_nodes != null)
            {
                m_nodes.Clear();
                m_nodes = null;
            }

            if (m_textures != null)
            {
                for(int i = 0; i < m_textures.Length; i++)
                {
                    DestroyUnityObject(m_textures[i]);
                }
                m_textures = null;
            }
            if(m_materials != null)
            {
                foreach (UnityEngine.Material material in m_materials)
                {
                    DestroyUnityObject(material);
                }
                m_materials = null;
            }
            if(m_meshes != null)
            {
                foreach(Mesh mesh in m_meshes)
                {
                    DestroyUnityObject(mesh);
                }
                m_meshes.Clear();
                m_meshes = null;
            }
            if(m_rootObjects != null)
            {
                foreach(GameObject gameObject in m_rootObjects)
                {
                    DestroyUnityObject(gameObject);
                }
                m_rootObjects.Clear();
                m_rootObjects = null; 
            }
        }

        /// <summary>
        /// Cleanup content (native + dynamic part)
        /// </summary>
        private void Cleanup()
        {
            // Cleanup FBX loader
            m_scenes.Clear();
            m_scenes = null;
            m_nodes.Clear();
            m_nodes = null;
        }

        /// <summary>
        /// Helper to destroy a Unity Object
        /// </summary>
        /// <param name="p_object">Object to destroy</param>
        private void DestroyUnityObject(UnityEngine.Object p_object)
        {
            // In play mode Destroy defers removal to the end of the frame. In edit mode Unity does
            // not allow Destroy, so DestroyImmediate is used.
            if(Application.isPlaying)
            {
                UnityEngine.Object.Destroy(p_object);
            }
            else
            {

                UnityEngine.Object.DestroyImmediate(p_object);
            }
        }

        private static UnityEngine.Material CreateDefaultMaterial(Shader p_shader)
        {
            return new UnityEngine.Material(p_shader);
        }

        private static UnityEngine.Material CreateMaterial(Material p_sdkMaterial, Shader p_shader, Texture2D[] p_textures)
        {
            // Only the built-in render pipeline is handled. With a render pipeline asset assigned
            // this throws, and the exception reaches FbxModelImporter.CreateObjects as a failed
            // creation.
            if (GraphicsSettings.currentRenderPipeline == null)
                return CreateBuiltinMaterial(p_sdkMaterial, p_shader, p_textures);

            throw new NotImplementedException("HDRP / URP materials are not supported yet");
        }

        private static UnityEngine.Material CreateBuiltinMaterial(Material p_sdkMaterial, Shader p_shader, Texture2D[] p_textures)
        {
            Shader shader = p_shader;
            // A null shader falls back to the built-in Standard shader and logs an error instead
            // of failing.
            if(shader == null)
            {
                shader = Shader.Find("Standard");
                Debug.LogError("NullRefReference - FbxImporter : given shader is null");
            }
            var unityMaterial = new UnityEngine.Material(shader)
            {
                name = p_sdkMaterial.name,
                color = p_sdkMaterial.base_color
            };

            // A non-negative texture id must be a valid index into p_textures.
            if (p_sdkMaterial.base_texture_id > -1)
                unityMaterial.mainTexture = p_textures[p_sdkMaterial.base_texture_id];

            if (p_sdkMaterial.normal_texture_id > -1)
            {
                // The _NORMALMAP keyword selects the Standard shader variant that samples
                // _BumpMap.
                unityMaterial.EnableKeyword("_NORMALMAP");
                unityMaterial.SetTexture("_BumpMap", p_textures[p_sdkMaterial.normal_texture_id]);
                unityMaterial.SetFloat("_BumpScale", p_sdkMaterial.normal_texture_scale);
            }

            switch (p_sdkMaterial.alpha_mode)
            {
                case Material.AlphaMode.Opaque:
                    // Render queues 2000, 2450 and 3000 match Unity's Geometry, AlphaTest and
                    // Transparent queues.
                    unityMaterial.renderQueue = 2000;
                    unityMaterial.SetFloat("_Mode", 0.0f);
                    break;

                case Material.AlphaMode.Cutout:
                    unityMaterial.EnableKeyword("_ALPHATEST_ON");
                    unityMaterial.renderQueue = 2450;
                    unityMaterial.SetFloat("_Mode", 0b1);
                    unityMaterial.SetFloat("_Cutoff", p_sdkMaterial.alpha_cutoff);
                    break;

                case Material.AlphaMode.Transparent:
                    // Sets up premultiplied-alpha blending: source One, destination
                    // OneMinusSrcAlpha. Depth writes are off so surfaces behind stay visible.
                    unityMaterial.SetOverrideTag("RenderType", "Transparent");
                    unityMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    unityMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    unityMaterial.SetInt("_ZWrite", 0);
                    unityMaterial.DisableKeyword("_ALPHATEST_ON");
                    unityMaterial.DisableKeyword("_ALPHABLEND_ON");
                    unityMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                    unityMaterial.renderQueue = 3000;
                    break;

                // Any other alpha mode keeps the shader's defaults.
                default:
                    break;
            }

            return unityMaterial;
        }
    }
}
