/*
 * Wraps one native mesh-importer instance in a managed object. The constructor creates the native
 * instance, and Load starts an import whose progress and completion come back through the
 * OnProgress and OnEnd events. The Get methods then copy scenes, nodes, materials, textures and
 * meshes into Unity types. Each Get fetches a native struct by pointer, converts it to a managed
 * value and hands it back with the matching release call before returning. Native callbacks land
 * on static InternalImport events that every loading instance listens to. Each instance ignores
 * calls whose handle is not its own. IsLoading is true from a successful Load until the end
 * callback arrives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Rendering;

namespace GARTATRO.FbxImporter
{
    /// <summary>
    /// Raised with the progress value the native importer reports, passed through unchanged.
    /// </summary>
    public delegate void ImportProgressCallback(float p_progress);
    /// <summary>
    /// Raised for this instance when the native side reports the import ended, carrying SUCCEED,
    /// FAILED or CANCELED.
    /// </summary>
    public delegate void ImportEndedCallback(SdkResult p_result);

    /// <summary>
    /// Owns the native handle in m_sdk, which every method passes to the library. Dispose destroys
    /// that handle.
    /// </summary>
    public class Sdk : IDisposable
    {
        /// <summary>
        /// The constructor accepts only FBX. GLTF reaches the default branch and throws
        /// NotImplementedException.
        /// </summary>
        public enum Format
        {
            FBX,
            GLTF
        }

        // MARK: - Public Fields

        public string FileName => m_fileName;
        /// <summary>
        /// Set from the result of _Load and cleared in OnImportEnded. A failed start leaves it
        /// false.
        /// </summary>
        public bool IsLoading => m_isLoading;

        // MARK: - Public Events

        public event ImportProgressCallback OnProgress = null;
        /// <summary>
        /// Invoked from OnImportEnded after this instance has detached from the static callbacks
        /// and set IsLoading to false, so handlers see the finished state.
        /// </summary>
        public event ImportEndedCallback OnEnd = null;

        // MARK: - SDK Interaction

        private readonly IntPtr m_sdk = IntPtr.Zero;
        private readonly string m_filePath = null;
        /// <summary>
        /// File name with no directory or extension; for example, "models/chair.fbx" gives "chair".
        /// </summary>
        private readonly string m_fileName = null;
        private bool m_isLoading = false;

        /// <summary>
        /// Library that every DllImport below binds to. All entry points use the C calling
        /// convention.
        /// </summary>
        private const string DLL_NAME = "unity_mesh_importer";

        [DllImport(DLL_NAME, EntryPoint = "create_sdk_fbx", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr _CreateSdkFbx();

        [DllImport(DLL_NAME, EntryPoint = "destroy_sdk", CallingConvention = CallingConvention.Cdecl)]
        static extern void _DestroySdk(IntPtr p_sdk);

        /// <summary>
        /// Returns false when the import cannot start, and Load then throws the text from
        /// get_error. The two delegates are turned into native function pointers by the marshaller.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "load", CallingConvention = CallingConvention.Cdecl)]
        static extern bool _Load(IntPtr p_sdk, string p_filepath, ImportProgressCallbackInternal p_progressCallback, ImportEndedCallbackInternal p_endedCallback);

        [DllImport(DLL_NAME, EntryPoint = "cancel", CallingConvention = CallingConvention.Cdecl)]
        static extern void _Cancel(IntPtr p_sdk);

        [DllImport(DLL_NAME, EntryPoint = "get_error", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr _GetError(IntPtr p_sdk);

        /// <summary>
        /// Metadata, scenes, nodes, materials, textures, meshes and submeshes all come back as
        /// native pointers that are read in place and each paired with a release call.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "get_metadata", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern SdkMetadata* _GetMetadata(IntPtr p_sdk);

        [DllImport(DLL_NAME, EntryPoint = "release_metadata", CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void _ReleaseMetadata(IntPtr p_sdk, SdkMetadata* p_sdkMetadata);

        [DllImport(DLL_NAME, EntryPoint = "scene_count", CallingConvention = CallingConvention.Cdecl)]
        static extern int _SceneCount(IntPtr p_sdk);

        [DllImport(DLL_NAME, EntryPoint = "get_scene", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe SdkScene* _GetScene(IntPtr p_sdk, int p_id);

        [DllImport(DLL_NAME, EntryPoint = "release_scene", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe void _ReleaseScene(IntPtr p_sdk, SdkScene* p_sdkScene);

        [DllImport(DLL_NAME, EntryPoint = "node_count", CallingConvention = CallingConvention.Cdecl)]
        static extern int _NodeCount(IntPtr p_sdk);

        [DllImport(DLL_NAME, EntryPoint = "get_node", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe SdkNode* _GetNode(IntPtr p_sdk, int p_id);

        [DllImport(DLL_NAME, EntryPoint = "release_node", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe void _ReleaseNode(IntPtr p_sdk, SdkNode* p_sdkNode);

        [DllImport(DLL_NAME, EntryPoint = "material_count", CallingConvention = CallingConvention.Cdecl)]
        static extern int _MaterialCount(IntPtr p_sdk);

        [DllImport(DLL_NAME, EntryPoint = "get_material", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe SdkMaterial* _GetMaterial(IntPtr p_sdk, int p_id);

        [DllImport(DLL_NAME, EntryPoint = "release_material", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe void _ReleaseMaterial(IntPtr p_sdk, SdkMaterial* p_sdkMaterial);

        [DllImport(DLL_NAME, EntryPoint = "texture_count", CallingConvention = CallingConvention.Cdecl)]
        static extern int _TextureCount(IntPtr p_sdk);

        [DllImport(DLL_NAME, EntryPoint = "get_texture", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe SdkTexture* _GetTexture(IntPtr p_sdk, int p_id);

        [DllImport(DLL_NAME, EntryPoint = "release_texture", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe void _ReleaseTexture(IntPtr p_sdk, SdkTexture* p_sdkTexture);

        /// <summary>
        /// GetTexture passes a buffer sized by GetTextureByteSize for this texture.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "get_texture_data", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe void _GetTextureData(IntPtr p_sdk, SdkTexture* p_sdkTexture, void* p_data);


        [DllImport(DLL_NAME, EntryPoint = "mesh_count", CallingConvention = CallingConvention.Cdecl)]
        static extern int _MeshCount(IntPtr p_sdk);

        [DllImport(DLL_NAME, EntryPoint = "get_mesh", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe SdkMesh* _GetMesh(IntPtr p_sdk, int p_id);

        [DllImport(DLL_NAME, EntryPoint = "release_mesh", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe void _ReleaseMesh(IntPtr p_sdk, SdkMesh* p_ptr);

        /// <summary>
        /// GetMesh passes true here and uses the returned min and max fields as the submesh bounds.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "get_submesh", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe SdkSubmesh* _GetSubmesh(IntPtr p_sdk, SdkMesh* p_sdkMesh, int p_id, bool p_computeBounds);

        [DllImport(DLL_NAME, EntryPoint = "release_submesh", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe void _ReleaseSubmesh(IntPtr p_sdk, SdkSubmesh* p_ptr);

        /// <summary>
        /// GetMesh sizes this buffer as index_count UInt32 values.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "get_mesh_indices", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe void _GetMeshIndices(IntPtr p_sdk, SdkMesh* p_sdkMesh, void* p_indices);

        /// <summary>
        /// Each attribute getter writes into the interleaved vertex buffer, where vertex n's value
        /// starts at p_offset + n * p_stride bytes.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "get_mesh_vertices", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe void _GetMeshVertices(IntPtr p_sdk, SdkMesh* p_sdkMesh, void* p_vertexBuffer, int p_offset, int p_stride);

        [DllImport(DLL_NAME, EntryPoint = "get_mesh_normals", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe void _GetMeshNormals(IntPtr p_sdk, SdkMesh* p_sdkMesh, void* p_vertexBuffer, int p_offset, int p_stride);

        [DllImport(DLL_NAME, EntryPoint = "get_mesh_uvs", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe void _GetMeshUvs(IntPtr p_sdk, SdkMesh* p_sdkMesh, int p_channel, void* p_vertexBuffer, int p_offset, int p_stride);

        [DllImport(DLL_NAME, EntryPoint = "get_mesh_tangents", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe void _GetMeshTangents(IntPtr p_sdk, SdkMesh* p_sdkMesh, void* p_vertexBuffer, int p_offset, int p_stride);

        [DllImport(DLL_NAME, EntryPoint = "get_mesh_colors", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe void _GetMeshColors(IntPtr p_sdk, SdkMesh* p_sdkMesh, void* p_vertexBuffer, int p_offset, int p_stride);

        /// <summary>
        /// Import options. The public Set and Optimize methods forward these unchanged.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "scale_factor", CallingConvention = CallingConvention.Cdecl)]
        static extern void _ScaleFactor(IntPtr p_sdk, double p_factor);

        [DllImport(DLL_NAME, EntryPoint = "set_y_up_axis", CallingConvention = CallingConvention.Cdecl)]
        static extern void _SetYUpAxis(IntPtr p_sdk, bool p_isYUp);

        [DllImport(DLL_NAME, EntryPoint = "optimize_mesh_merge_materials", CallingConvention = CallingConvention.Cdecl)]
        static extern void _OptimizeMeshMergeMaterials(IntPtr p_sdk, bool p_flag);

        [DllImport(DLL_NAME, EntryPoint = "optimize_mesh_weld_vertices", CallingConvention = CallingConvention.Cdecl)]
        static extern void _OptimizeMeshWeldVertices(IntPtr p_sdk, bool p_flag);

        // MARK: - SDK Callbacks

        private static readonly ImportProgressCallbackInternal s_importProgressCallback = InternalImportProgressCallback;
        private static readonly ImportEndedCallbackInternal s_importEndedCallback = InternalImportEndedCallback;

        /// <summary>
        /// Shared by all instances. Each Load adds its handlers here, and the handlers filter by
        /// handle.
        /// </summary>
        private static event ImportProgressCallbackInternal InternalImportProgress = null;
        
        /// <summary>
        /// Target of the native progress pointer. It forwards to the subscribers and does nothing
        /// when no instance is subscribed.
        /// </summary>
        private static void InternalImportProgressCallback(IntPtr p_sdk, float p_progress)
        {
            if (InternalImportProgress != null)
            {
                InternalImportProgress(p_sdk, p_progress);
            }
        }

        private static event ImportEndedCallbackInternal InternalImportEnded = null;

        /// <summary>
        /// Target of the native end pointer. It dispatches to every subscribed instance, and each
        /// one checks whether the handle is its own.
        /// </summary>
        private static void InternalImportEndedCallback(IntPtr p_sdk, SdkResult p_value)
        {
            if (InternalImportEnded != null)
            {
                InternalImportEnded(p_sdk, p_value);
            }
        }

        /// <summary>
        /// Creates the native instance at once. The path is only stored here and is handed to
        /// native code in Load.
        /// </summary>
        public Sdk(Format p_format, string p_filePath)
        {
            switch (p_format)
            {
                case Format.FBX:
                {
                    m_sdk = _CreateSdkFbx();
                    break;
                }
                default:
                {
                    throw new NotImplementedException();
                }
            }
            

            m_isLoading = false;
            m_filePath = p_filePath;
            m_fileName = Path.GetFileNameWithoutExtension(p_filePath);
        }

        /// <summary>
        /// Handlers are attached before _Load, so a callback fired during the call itself still
        /// reaches this instance.
        /// </summary>
        public void Load()
        {
            InternalImportEnded += OnInternalImportEnded;
            InternalImportProgress += OnInternalImportProgress;
            bool success = _Load(m_sdk, m_filePath, s_importProgressCallback, s_importEndedCallback);
            // On a failed start IsLoading stays false, and the native error text, read as ANSI,
            // becomes the exception message.
            m_isLoading = success;
            if (!success) throw new Exception(Marshal.PtrToStringAnsi(_GetError(m_sdk)));
        }

        /// <summary>
        /// Only forwards the request to native code and does not change m_isLoading itself.
        /// </summary>
        public void Cancel()
        {
            _Cancel(m_sdk);
        }

        /// <summary>
        /// Every subscribed instance receives every native progress call. The handle check drops
        /// those meant for another instance.
        /// </summary>
        private void OnInternalImportProgress(IntPtr p_sdk, float p_progress)
        {
            if (m_sdk != p_sdk)
            {
                return;
            }

            OnImportProgress(p_progress);
        }

        private void OnImportProgress(float p_progress)
        {
            if (OnProgress != null)
            {
                OnProgress(p_progress);
            }
        }

        /// <summary>
        /// Detaches both handlers before raising OnEnd, so later native calls for this handle no
        /// longer reach this instance until the next Load subscribes again.
        /// </summary>
        private void OnInternalImportEnded(IntPtr p_sdk, SdkResult p_value)
        {
            if (m_sdk != p_sdk)
            {
                return;
            }

            InternalImportProgress -= OnInternalImportProgress;
            InternalImportEnded -= OnInternalImportEnded;
            OnImportEnded(p_value);
        }

        private void OnImportEnded(SdkResult p_result)
        {
            m_isLoading = false;
            if (OnEnd != null)
            {
                OnEnd(p_result);
            }
        }

        /// <summary>
        /// Destroys the native instance that every other method passes as m_sdk.
        /// </summary>
        public void Dispose()
        {
            _DestroySdk(m_sdk);
        }
        
        /// <summary>
        /// This is the pattern used by each Get below. It fetches the native struct, copies it into
        /// a managed value and releases it before returning, so nothing keeps a native pointer.
        /// </summary>
        public unsafe Metadata GetMetadata()
        {
            SdkMetadata* sdkMetadata = _GetMetadata(m_sdk);
            Metadata metadata = ConvertMetadata(sdkMetadata);
            _ReleaseMetadata(m_sdk, sdkMetadata);
            return metadata;
        }

        public int SceneCount()
        {
            return _SceneCount(m_sdk);
        }

        public unsafe Scene GetScene(int p_id)
        {
            SdkScene* sdk_scene = _GetScene(m_sdk, p_id);
            Scene scene = ConvertScene(sdk_scene);
            _ReleaseScene(m_sdk, sdk_scene);
            return scene;
        }

        public int NodeCount()
        {
            return _NodeCount(m_sdk);
        }

        public unsafe Node GetNode(int p_id)
        {
            SdkNode* sdkNode = _GetNode(m_sdk, p_id);
            Node node = ConvertNode(sdkNode);
            _ReleaseNode(m_sdk, sdkNode);
            return node;
        }

        public int MaterialCount()
        {
            return _MaterialCount(m_sdk);
        }

        public unsafe Material GetMaterial(int p_id)
        {
            SdkMaterial* sdkMaterial = _GetMaterial(m_sdk, p_id);
            Material material = ConvertMaterial(sdkMaterial);
            _ReleaseMaterial(m_sdk, sdkMaterial);
            return material;
        }

        public int TextureCount()
        {
            return _TextureCount(m_sdk);
        }

        /// <summary>
        /// Returns null when ConvertTexture declines the texture (format None). Otherwise the
        /// pixels are copied into a new Texture2D and uploaded.
        /// </summary>
        public unsafe Texture2D GetTexture(int p_id)
        {
            SdkTexture* sdk_texture = _GetTexture(m_sdk, p_id);
            Texture2D tex = ConvertTexture(sdk_texture);

            if (tex == null)
            {
                // Not loadable (like FBX embeded textures)
                _ReleaseTexture(m_sdk, sdk_texture);
                return null;
            }

            // Example: a 256 x 128 RGB24 texture needs 256 * 128 * 3 = 98304 bytes. The buffer is
            // left uninitialized because _GetTextureData fills it before it is read.
            NativeArray<byte> arr = new NativeArray<byte>(GetTextureByteSize(sdk_texture), Allocator.Temp, NativeArrayOptions.UninitializedMemory);
            _GetTextureData(m_sdk, sdk_texture, arr.GetUnsafePtr());
            // SetPixelData copies the bytes into mip level 0, so the native texture can be
            // released right after. Apply then uploads the pixels to the GPU.
            tex.SetPixelData(arr, 0);
            _ReleaseTexture(m_sdk, sdk_texture);
            tex.Apply();
            return tex;
        }

        public int MeshCount()
        {
            return _MeshCount(m_sdk);
        }

        /// <summary>
        /// Builds the mesh through the writable MeshData API. It lays out one interleaved vertex
        /// stream from the mesh's flags and lets native code fill each attribute in place. It then
        /// fills a 32-bit index buffer, describes the submeshes and applies the data. Finally it
        /// fills in missing normals and tangents and returns the material ids through the out
        /// parameter.
        /// </summary>
        public unsafe Mesh GetMesh(int p_id, out int[] p_materialIds)
        {
            Profiler.BeginSample("_GetMesh");
            SdkMesh* sdk_mesh = _GetMesh(m_sdk, p_id);
            Profiler.EndSample();
            Mesh mesh = new Mesh();
            mesh.name = GetString(sdk_mesh->name);

            // A single writable MeshData. ApplyAndDisposeWritableMeshData consumes it, so it is
            // not disposed separately.
            Mesh.MeshDataArray mesh_data_array = Mesh.AllocateWritableMeshData(1);
            Mesh.MeshData mesh_data = mesh_data_array[0];

            // The layout comes from the same has_normals, has_tangents, uv_count and has_colors
            // flags as the fill calls below. If they disagreed, the offsets queried for those
            // attributes would be -1.
            var attr_desc = GetMeshLayout(sdk_mesh);

            mesh_data.SetVertexBufferParams(sdk_mesh->vertex_count, attr_desc);

            void* vertex_data_ptr = mesh_data.GetVertexData<byte>().GetUnsafePtr();
            // All attributes live in stream 0, so this single stride spans them all. For example,
            // position + normal + one UV gives 12 + 12 + 8 = 32 bytes.
            int vertex_stride = mesh_data.GetVertexBufferStride(0);

            Profiler.BeginSample("_GetMeshVertices");
            // Offsets are asked from Unity rather than computed, so the fill calls don't depend on
            // the order in which GetMeshLayout added descriptors.
            int vertices_offset = mesh_data.GetVertexAttributeOffset(VertexAttribute.Position);
            _GetMeshVertices(m_sdk, sdk_mesh, vertex_data_ptr, vertices_offset, vertex_stride);
            Profiler.EndSample();

            if (sdk_mesh->has_normals)
            {
                Profiler.BeginSample("_GetMeshNormals");
                int normals_offset = mesh_data.GetVertexAttributeOffset(VertexAttribute.Normal);
                _GetMeshNormals(m_sdk, sdk_mesh, vertex_data_ptr, normals_offset, vertex_stride);
                Profiler.EndSample();
            }

            if (sdk_mesh->has_tangents)
            {
                Profiler.BeginSample("_GetMeshTangents");
                int tangents_offset = mesh_data.GetVertexAttributeOffset(VertexAttribute.Tangent);
                _GetMeshTangents(m_sdk, sdk_mesh, vertex_data_ptr, tangents_offset, vertex_stride);
                Profiler.EndSample();
            }

            for (int i = 0; i < sdk_mesh->uv_count; i++)
            {
                Profiler.BeginSample("_GetMeshUvs");
                // TexCoord0 + i selects channel i, matching the UV descriptors GetMeshLayout added
                // for the same indices.
                int uv_offset = mesh_data.GetVertexAttributeOffset(VertexAttribute.TexCoord0 + i);
                _GetMeshUvs(m_sdk, sdk_mesh, i, vertex_data_ptr, uv_offset, vertex_stride);
                Profiler.EndSample();
            }

            if (sdk_mesh->has_colors)
            {
                Profiler.BeginSample("_GetMeshColors");
                int colors_offset = mesh_data.GetVertexAttributeOffset(VertexAttribute.Color);
                _GetMeshColors(m_sdk, sdk_mesh, vertex_data_ptr, colors_offset, vertex_stride);
                Profiler.EndSample();
            }

            // UInt32 indices allow meshes with more than 65535 vertices. The buffer holds
            // index_count entries for all submeshes together.
            mesh_data.SetIndexBufferParams(sdk_mesh->index_count, IndexFormat.UInt32);
            Profiler.BeginSample("_GetMeshIndices");
            void* data_ptr = mesh_data.GetIndexData<uint>().GetUnsafePtr();
            _GetMeshIndices(m_sdk, sdk_mesh, data_ptr);
            Profiler.EndSample();

            // Set before the loop so that SetSubMesh can address indices 0 to submesh_count - 1.
            mesh_data.subMeshCount = sdk_mesh->submesh_count;

            for (int i = 0; i < sdk_mesh->submesh_count; ++i)
            {
                Profiler.BeginSample("_GetSubmesh");
                SdkSubmesh* sdkSubmesh = _GetSubmesh(m_sdk, sdk_mesh, i, true);
                SubMeshDescriptor subMesh = ConvertSubmesh(sdkSubmesh);
                // Bounds come from the SDK's min and max fields, so Unity skips recalculating them
                // and skips index validation at this step.
                mesh_data.SetSubMesh(i, subMesh, MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontValidateIndices);
                _ReleaseSubmesh(m_sdk, sdkSubmesh);
                Profiler.EndSample();
            }

            Profiler.BeginSample("ApplyAndDisposeWritableMeshData");
            // Moves the data into the mesh and disposes mesh_data_array, so mesh_data and its
            // pointers are invalid after this.
            Mesh.ApplyAndDisposeWritableMeshData(mesh_data_array, mesh, MeshUpdateFlags.Default);
            Profiler.EndSample();

            // Normals are recalculated before tangents because Unity derives tangents from the
            // mesh's normals and UVs.
            if (sdk_mesh->has_normals == false)
            {
                mesh.RecalculateNormals();
            }

            if (sdk_mesh->has_tangents == false)
            {
                mesh.RecalculateTangents();
            }

            // Whole-mesh bounds are recomputed from the final vertices regardless of the submesh
            // bounds set above.
            mesh.RecalculateBounds();

            // Copied while sdk_mesh is still held, because material_ids points at native data.
            p_materialIds = new int[sdk_mesh->material_count];
            Marshal.Copy(sdk_mesh->material_ids, p_materialIds, 0, sdk_mesh->material_count);

            _ReleaseMesh(m_sdk, sdk_mesh);

            
            return mesh;
        }

        /// <summary>
        /// Like the other setters, this forwards to the native instance without checking IsLoading
        /// or returning a result.
        /// </summary>
        public void SetScaleFactor(double p_scaleFactor)
        {
            _ScaleFactor(m_sdk, p_scaleFactor);
        }

        public void SetYUpAxis(bool p_isYUp)
        {
            _SetYUpAxis(m_sdk, p_isYUp);
        }

        public void OptimizeMeshMergeMaterials(bool p_flag)
        {
            _OptimizeMeshMergeMaterials(m_sdk, p_flag);
        }

        public void OptimizeMeshWeldVertices(bool p_flag)
        {
            _OptimizeMeshWeldVertices(m_sdk, p_flag);
        }

        /// <summary>
        /// Turns a native char pointer into a string and treats any conversion exception as an
        /// empty name. A null pointer yields null from PtrToStringAnsi, not "".
        /// </summary>
        private string GetString(IntPtr p_str)
        {
            string str = "";
            try
            {
                str = Marshal.PtrToStringAnsi(p_str);
            }
            catch (Exception)
            {
                // Sometimes SDK returned string is not UTF8
                str = "";
            }
            return str;
        }

        private unsafe Metadata ConvertMetadata(SdkMetadata* p_sdkMetadata)
        {
            Metadata metaData = new Metadata();
            metaData.version = GetString(p_sdkMetadata->version);
            return metaData;
        }

        /// <summary>
        /// root_ids is sized by root_count before Marshal.Copy reads that many ints from the native
        /// array. A count of zero gives an empty array.
        /// </summary>
        private unsafe Scene ConvertScene(SdkScene* p_sdkScene)
        {
            Scene scene = new Scene
            {
                id = p_sdkScene->id,
                name = GetString(p_sdkScene->name),
                root_ids = new int[p_sdkScene->root_count]
            };
            Marshal.Copy(p_sdkScene->root_ids, scene.root_ids, 0, p_sdkScene->root_count);
            return scene;
        }

        private unsafe Node ConvertNode(SdkNode* p_sdkNode)
        {
            Node node = new Node{
                id = p_sdkNode->id,
                name = GetString(p_sdkNode->name),
                parent_id = p_sdkNode->parent_id,
                children_ids = new int[p_sdkNode->children_count],
                local_position = new Vector3(p_sdkNode->local_position_x, p_sdkNode->local_position_y, p_sdkNode->local_position_z),
                local_rotation = new Quaternion(p_sdkNode->local_rotation_x, p_sdkNode->local_rotation_y, p_sdkNode->local_rotation_z, p_sdkNode->local_rotation_w),
                local_scale = new Vector3(p_sdkNode->local_scale_x, p_sdkNode->local_scale_y, p_sdkNode->local_scale_z),
                mesh_id = p_sdkNode->mesh_id
            };

            Marshal.Copy(p_sdkNode->children_ids, node.children_ids, 0, p_sdkNode->children_count);
            return node;
        }

        /// <summary>
        /// Every submesh is a triangle list whose indices are used as they are against the shared
        /// vertex buffer, which is why baseVertex stays 0.
        /// </summary>
        private unsafe SubMeshDescriptor ConvertSubmesh(SdkSubmesh* p_sdkSubmesh)
        {
            return new SubMeshDescriptor()
            {
                topology = MeshTopology.Triangles,
                indexStart = p_sdkSubmesh->index_start,
                indexCount = p_sdkSubmesh->index_count,
                firstVertex = p_sdkSubmesh->vertex_start,
                vertexCount = p_sdkSubmesh->vertex_count,
                baseVertex = 0,
                bounds = new Bounds()
                {
                    min = new Vector3(p_sdkSubmesh->min_x, p_sdkSubmesh->min_y, p_sdkSubmesh->min_z),
                    max = new Vector3(p_sdkSubmesh->max_x, p_sdkSubmesh->max_y, p_sdkSubmesh->max_z)
                }
            };
        }

        private unsafe Material ConvertMaterial(SdkMaterial* p_sdkMaterial)
        {
            // alpha_mode is cast by numeric value into Material.AlphaMode, so that enum's
            // numbering has to line up with the native ints (SdkMaterial.AlphaMode lists Opaque,
            // Cutout, Transparent as 0, 1, 2).
            return new Material()
            {
                id = p_sdkMaterial->id,
                name = GetString(p_sdkMaterial->name),
                base_color = new Color(p_sdkMaterial->base_color_r, p_sdkMaterial->base_color_g, p_sdkMaterial->base_color_b, p_sdkMaterial->base_color_a),
                base_texture_id = p_sdkMaterial->base_texture_id,
                normal_texture_id = p_sdkMaterial->normal_texture_id,
                normal_texture_scale = p_sdkMaterial->normal_texture_scale,
                metallic_factor = p_sdkMaterial->metallic_factor,
                smoothness_factor = p_sdkMaterial->smoothness_factor,
                alpha_mode = (Material.AlphaMode)p_sdkMaterial->alpha_mode,
                alpha_cutoff = p_sdkMaterial->alpha_cutoff
            };
        }

        /// <summary>
        /// Width times height times bytes per pixel. For example, 64 x 64 RG16 gives 4096 * 2 =
        /// 8192 bytes. A format outside the four listed gives 0.
        /// </summary>
        private unsafe int GetTextureByteSize(SdkTexture* p_sdkTexture)
        {
            int px_size = p_sdkTexture->width * p_sdkTexture->height;
            switch ((SdkTexture.Format)p_sdkTexture->format)
            {
                case SdkTexture.Format.R8:
                {
                    return px_size * sizeof(byte);
                }
                case SdkTexture.Format.RG16:
                {
                    return px_size * sizeof(ushort);
                }
                case SdkTexture.Format.RGB24:
                {
                    return px_size * 3 * sizeof(byte);
                }
                case SdkTexture.Format.RGBA32:
                {
                    return px_size * sizeof(uint);
                }
                default:
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Each SDK format maps to the Unity format with the same bytes per pixel that
        /// GetTextureByteSize assumes. None or an unknown value throws InvalidCastException.
        /// </summary>
        private unsafe TextureFormat ConvertTextureFormat(SdkTexture* p_sdkTexture)
        {
            switch ((SdkTexture.Format)p_sdkTexture->format)
            {
                case SdkTexture.Format.R8:
                {
                    return TextureFormat.R8;
                }
                case SdkTexture.Format.RG16:
                {
                    return TextureFormat.RG16;
                }
                case SdkTexture.Format.RGB24:
                {
                    return TextureFormat.RGB24;
                }
                case SdkTexture.Format.RGBA32:
                {
                    return TextureFormat.RGBA32;
                }
                default:
                {
                    throw new InvalidCastException();
                }
            }
        }

        /// <summary>
        /// The native field is named warp_mode. Any value other than Repeat, Clamp or Mirror
        /// throws.
        /// </summary>
        private unsafe TextureWrapMode ConvertTextureWrapMode(SdkTexture* p_sdkTexture)
        {
            switch ((SdkTexture.WrapMode)p_sdkTexture->warp_mode)
            {
                case SdkTexture.WrapMode.Repeat:
                {
                    return TextureWrapMode.Repeat;
                }
                case SdkTexture.WrapMode.Clamp:
                {
                    return TextureWrapMode.Clamp;
                }
                case SdkTexture.WrapMode.Mirror:
                {
                    return TextureWrapMode.Mirror;
                }
                default:
                {
                    throw new InvalidCastException();
                }
            }
        }

        /// <summary>
        /// Nearest maps to Point and Linear to Bilinear. Any other value throws.
        /// </summary>
        private unsafe FilterMode ConvertTextureFilterMode(SdkTexture* p_sdkTexture)
        {
            switch ((SdkTexture.FilterMode)p_sdkTexture->filter_mode)
            {
                case SdkTexture.FilterMode.Nearest:
                {
                    return FilterMode.Point;
                }
                case SdkTexture.FilterMode.Linear:
                {
                    return FilterMode.Bilinear;
                }
                default:
                {
                    throw new InvalidCastException();
                }
            }
        }

        /// <summary>
        /// Creates an empty texture with no mip chain, and is_linear &gt; 0 selects linear rather
        /// than sRGB color space. GetTexture fills the pixels afterwards.
        /// </summary>
        private unsafe Texture2D ConvertTexture(SdkTexture* p_sdkTexture)
        {
            if (p_sdkTexture->format == (int)SdkTexture.Format.None)
            {
                return null;
            }

            Texture2D tex = new Texture2D(p_sdkTexture->width, p_sdkTexture->height, ConvertTextureFormat(p_sdkTexture), false, p_sdkTexture->is_linear > 0);
            tex.name = GetString(p_sdkTexture->name);
            tex.wrapMode = ConvertTextureWrapMode(p_sdkTexture);
            tex.filterMode = ConvertTextureFilterMode(p_sdkTexture);
            return tex;
        }

        /// <summary>
        /// Every descriptor is Float32 in stream 0, so all attributes interleave in one vertex
        /// buffer. Position and normal take 3 floats, tangent and color take 4, and each UV channel
        /// takes 2.
        /// </summary>
        private unsafe VertexAttributeDescriptor[] GetMeshLayout(SdkMesh* p_sdkMesh)
        {
            // Position is mandatory in SDK Mesh
            List<VertexAttributeDescriptor> descriptors = new List<VertexAttributeDescriptor>();
            descriptors.Add(new VertexAttributeDescriptor(
                VertexAttribute.Position,
                VertexAttributeFormat.Float32,
                3,
                0
            ));

            if (p_sdkMesh->has_normals)
            {
                descriptors.Add(new VertexAttributeDescriptor(
                VertexAttribute.Normal,
                VertexAttributeFormat.Float32,
                3,
                0
                ));
            }

            if (p_sdkMesh->has_tangents)
            {
                descriptors.Add(new VertexAttributeDescriptor(
                VertexAttribute.Tangent,
                VertexAttributeFormat.Float32,
                4,
                0
                ));
            }

            // UVs
            for (int i = 0; i < p_sdkMesh->uv_count; ++i)
            {
                descriptors.Add(new VertexAttributeDescriptor(
                VertexAttribute.TexCoord0 + i,
                VertexAttributeFormat.Float32,
                2,
                0
                ));
            }

            if (p_sdkMesh->has_colors)
            {
                descriptors.Add(new VertexAttributeDescriptor(
                VertexAttribute.Color,
                VertexAttributeFormat.Float32,
                4,
                0
                ));
            }

            return descriptors.ToArray();
        }
    }
}
