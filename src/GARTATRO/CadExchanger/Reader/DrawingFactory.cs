/*
 * Turns the drawing of a CAD model into a Unity GameObject made of line meshes, with one child per
 * drawing layer. CreateAsync starts a BackgroundWorker. Its work step, ParseDrawing, visits each
 * layer of the first view of the first sheet with a DrawingLayerCreator and stores line data per
 * layer and per colour in m_meshesData. Its completion step, CreateDrawing, turns that data into
 * Unity meshes and materials and builds the object hierarchy. The two steps share m_meshesData,
 * the callbacks and the progress scope that CreateAsync sets up. RecenterMesh then centres the
 * drawing in the XZ plane, ignoring outlying layers, and gives each layer child its own pivot.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using cadex;
using GARTATRO.CadEx.Data;
using GARTATRO.CadEx.Exception;
using GARTATRO.CadExchanger.Visitor;
using UnityEngine;
using UnityEngine.Rendering;
using GARTATRO.Tools;

namespace GARTATRO.CadExchanger.Reader
{
    public class DrawingFactory
    {
        /// <summary>
        /// Snapshot of one layer's box-collider bounds. It is used only to find the extent of the
        /// drawing and to exclude layers whose centre lies far from the others.
        /// </summary>
        private class BoundingBoxCollider
        {
            public Vector3 center;
            public Vector3 size;
            public bool isUsed;
            public float zScore;

            /// <summary>
            /// The corners use the XZ plane only and ignore Y, so the drawing is recentred
            /// horizontally and keeps its height.
            /// </summary>
            private Vector3 TopLeft => center + new Vector3(-size.x / 2f, 0f, -size.z / 2f);
            private Vector3 BottomRight => center + new Vector3(size.x / 2f, 0f, size.z / 2f);

            public float MinX => TopLeft.x;
            public float MaxX => BottomRight.x;
            public float MaxZ => BottomRight.z;
            public float MinZ => TopLeft.z;
            /// <summary>
            /// Distance of the box centre from the layer's local origin. This single number is what
            /// the outlier test compares across layers.
            /// </summary>
            public float CenterLength => center.magnitude;
            
            public void SetIsUsedForCenter(bool p_isUsed)
            {
                isUsed = p_isUsed;
            } 
            public void ComputeZScore(float p_average, float p_stdDeviation)
            {
                // Absolute z-score of the centre distance. When all layers share the same
                // distance, the deviation is 0 and the result is NaN, which fails the > 4 test, so
                // every layer stays used.
                zScore = Mathf.Abs((center.magnitude - p_average) / p_stdDeviation);
            }
        }

        public delegate void CreationCompletedHandler(GameObject p_drawing);
        public delegate void CreationFailedHandler(ExceptionResponse p_response);
        public delegate void CreationCanceledHandler();

        private readonly Base_ProgressStatus m_progressStatus;
        private readonly Base_ProgressScope m_progressScope;
        private readonly ModelData_Model m_model;
        private string m_name;
        private CreationCompletedHandler m_completedCallback;
        private CreationFailedHandler m_failedCallback;
        private CreationCanceledHandler m_canceledCallback;
        /// <summary>
        /// Maps layer name to colour to line data. ParseDrawing writes it on the worker thread and
        /// CreateDrawing reads it; it is null when parsing stopped early.
        /// </summary>
        private Dictionary<string, Dictionary<Color, DrawingLayerCreator.SimpleMesh>> m_meshesData;

        public DrawingFactory(ModelData_Model p_model, Base_ProgressStatus p_progressStatus)
        {
            m_model = p_model;
            m_progressStatus = p_progressStatus;
            // Top-level scope for the whole creation. CreateAsync sets its range to the number of
            // layers and CreateDrawing disposes it.
            m_progressScope = new Base_ProgressScope(p_progressStatus, -1f);
        }

        public void CreateAsync(string p_name,
                                CreationCompletedHandler p_completedCallback,
                                CreationFailedHandler p_failedCallback,
                                CreationCanceledHandler p_canceledHandler)
        {
            m_name = p_name;
            m_completedCallback = p_completedCallback;
            m_failedCallback = p_failedCallback;
            m_canceledCallback = p_canceledHandler;

            var drawing = m_model.Drawing();
            // Without a drawing no worker is started and none of the callbacks is invoked.
            if (drawing == null)
            {
                return;
            }

            // One progress unit per layer, matching the weight-1 scope each layer gets in
            // ParseDrawing.
            m_progressScope.SetRange(0f, drawing.NumberOfLayers());

            var bgw = new BackgroundWorker();
            bgw.DoWork += ParseDrawing;
            bgw.RunWorkerCompleted += CreateDrawing;
            // ParseDrawing runs on a thread-pool thread. CreateDrawing is raised through the
            // synchronization context that is current when RunWorkerAsync is called.
            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// Every early exit sets m_meshesData to null, so CreateDrawing then builds nothing.
        /// </summary>
        private void ParseDrawing(object p_sender, object p_args)
        {
            if (m_progressStatus.WasCanceled())
            {
                m_meshesData = null;
                m_canceledCallback?.Invoke();
                return;
            }

            var drawing = m_model.Drawing();
            if (drawing == null)
            {
                m_meshesData = null;
                return;
            }

            ModelData_DrawingView mainDrawingView = GetMainDrawingView(drawing);
            if (mainDrawingView == null)
            {
                m_meshesData = null;
                return;
            }

            try
            {
                // One visitor is reused for all layers; its progress scope and colour are reset
                // before each layer is visited.
                var drawingLayerCreator = new DrawingLayerCreator(mainDrawingView);
                var drawingLayerIterator = new ModelData_Drawing.LayerIterator(drawing);
                m_meshesData = new Dictionary<string, Dictionary<Color, DrawingLayerCreator.SimpleMesh>>();
                while (drawingLayerIterator.HasNext())
                {
                    if (m_progressStatus.WasCanceled())
                    {
                        m_canceledCallback?.Invoke();
                        m_meshesData = null;
                        return;
                    }

                    using (var layerScope = new Base_ProgressScope(m_progressScope, 1f))
                    {
                        var drawingLayer = drawingLayerIterator.Next();
                        drawingLayerCreator.SetProgressScope(layerScope, drawingLayer);

                        // The layer's generic colour is handed to the visitor before Accept, so it
                        // is available while the layer's elements are visited.
                        var aColor = drawingLayer.Appearance().GenericColor().Value();
                        drawingLayerCreator.CurrentLayerColor = new Color(aColor.R(), aColor.G(), aColor.B(), aColor.A());
                        drawingLayer.Accept(drawingLayerCreator);
                        // Layers for which the visitor yields no mesh data get no entry. A
                        // repeated layer name makes Add throw, which ends parsing through the
                        // catch below.
                        if (drawingLayerCreator.TryGetMeshesData(out var meshes))
                        {
                            string name = drawingLayer.Name().ToString();
                            m_meshesData.Add(name, meshes);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // This callback is invoked on the worker thread.
                m_failedCallback?.Invoke(new ExceptionResponse(e.Message));
            }
        }

        private void CreateDrawing(object p_sender, object p_args)
        {
            // The top-level scope is closed first, so progress reporting ends even when nothing is
            // built.
            m_progressScope.Dispose();

            if (m_progressStatus.WasCanceled())
            {
                m_canceledCallback?.Invoke();
                return;
            }

            // Covers a missing drawing, sheet or view and layers with no geometry; no callback is
            // invoked in that case.
            if (m_meshesData == null || m_meshesData.Count == 0)
            {
                return;
            }

            try
            {
                var allMeshesData = new Dictionary<string, (Mesh unityMesh, List<Material> unityMaterial)>();
                foreach (var (name, simpleMeshes) in m_meshesData)
                {
                    allMeshesData.Add(name, CreateUnityMesh(simpleMeshes));
                }

                var drawingGo = CreateGo(allMeshesData);
                m_completedCallback?.Invoke(drawingGo);
            }
            catch (Exception e)
            {
                m_failedCallback?.Invoke(new ExceptionResponse(e.Message));
            }
        }

        /// <summary>
        /// Merges all colour groups of one layer into a single line mesh. Each colour gets one
        /// submesh and one Unlit/Color material, added in the same order, so material i draws
        /// submesh i.
        /// </summary>
        private (Mesh unityMesh, List<Material> unityMaterial) CreateUnityMesh(
            Dictionary<Color, DrawingLayerCreator.SimpleMesh> p_data)
        {
            var vertices = new List<Vector3>();
            var indices = new List<int>();
            var submeshes = new List<int[]>();
            var materials = new List<Material>();

            foreach (var (colorCurve, data) in p_data)
            {
                // Indices of each group are shifted by the number of vertices already added. For
                // example, after a first group of 10 vertices, index 0 of the second group becomes
                // 10.
                var initialI = vertices.Count;
                vertices.AddRange(data.Vertices);

                var ind = new List<int>();
                foreach (var i in data.Indices)
                {
                    ind.Add(i + initialI);
                }

                submeshes.Add(ind.ToArray());

                var material = new Material(Shader.Find("Unlit/Color"))
                {
                    color = colorCurve
                };
                materials.Add(material);

                indices.AddRange(ind);
            }

            // 16-bit indices are enough while every vertex index stays below 65536; larger layers
            // switch to 32-bit.
            var mesh = new Mesh
            {
                indexFormat =
                    vertices.Count < 65536 ? IndexFormat.UInt16 : IndexFormat.UInt32 // 2^16 - 1 limit for UInt16
            };
            mesh.SetVertices(vertices);
            // All indices go into submesh 0 first. The loop below then splits that buffer into one
            // range per colour.
            mesh.SetIndices(indices, MeshTopology.Lines, 0);
            mesh.subMeshCount = p_data.Count;

            var currInd = 0;
            // Each submesh takes the next run of the shared index buffer. With groups of 4 and 6
            // indices, submesh 0 covers 0..3 and submesh 1 covers 4..9. firstVertex reads the
            // group's first index, so every group needs at least one index.
            for (int i = 0; i < submeshes.Count; ++i)
            {
                mesh.SetSubMesh(i,
                                new SubMeshDescriptor(currInd, submeshes[i].Length, MeshTopology.Lines)
                                {
                                    firstVertex = submeshes[i][0]
                                },
                                MeshUpdateFlags.Default);
                currInd += submeshes[i].Length;
            }

            mesh.RecalculateBounds();

            return (mesh, materials);
        }

        /// <summary>
        /// Only the first sheet and its first view are used. The method returns null when either is
        /// missing, which makes ParseDrawing stop without building anything.
        /// </summary>
        private ModelData_DrawingView GetMainDrawingView(ModelData_Drawing p_drawing)
        {
            var sheetIterator = new ModelData_Drawing.SheetIterator(p_drawing);
            ModelData_DrawingSheet mainSheet = null;
            ModelData_DrawingView mainView = null;
            if (sheetIterator.HasNext())
            {
                mainSheet = sheetIterator.Next();
            }

            if (mainSheet == null)
            {
                return null;
            }

            Debug.Log($"[Drawings] Found main sheet named {mainSheet.Name()} with {mainSheet.NumberOfViews()} views");
            var viewIterator = new ModelData_DrawingSheet.ViewIterator(mainSheet);
            if (viewIterator.HasNext())
            {
                mainView = viewIterator.Next();
            }

            if (mainView == null)
            {
                return null;
            }

            Debug.Log($"[Drawings] Found main drawing named : {p_drawing.Name()}");
            return mainView;
        }
        
        /// <summary>
        /// Builds one child per layer with its mesh, its materials and a BoxCollider, which Unity
        /// fits to the mesh bounds when it is added. Those bounds feed RecenterMesh.
        /// </summary>
        private GameObject CreateGo(
            Dictionary<string, (Mesh unityMesh, List<Material> unityMaterials)> p_meshesData)
        {
            var go = new GameObject(m_name);
            var allBoxColliders = new List<BoundingBoxCollider>();
            foreach (var (name, data) in p_meshesData)
            {
                var meshChildGo = new GameObject(name);
                meshChildGo.AddComponent<MeshFilter>().mesh = data.unityMesh;
                meshChildGo.AddComponent<MeshRenderer>().materials = data.unityMaterials.ToArray();
                var boxCollider = meshChildGo.AddComponent<BoxCollider>();
                var boundingBoxCollider = new BoundingBoxCollider
                {
                    center = boxCollider.center,
                    size = boxCollider.size,
                    isUsed = true,
                };
                allBoxColliders.Add(boundingBoxCollider);

                meshChildGo.transform.SetParent(go.transform);
            }

            RecenterMesh(allBoxColliders, go);
            return go;
        }

        /// <summary>
        /// Works in two passes. First, all meshes are shifted so that the combined XZ extent of the
        /// non-outlier layers is centred on the root's origin. Then each mesh is moved so its own
        /// bounds centre becomes its pivot, and the child transform is moved back by the same
        /// amount, so the child keeps its place.
        /// </summary>
        private void RecenterMesh(List<BoundingBoxCollider> p_allBoxColliders, GameObject p_drawingGo)
        {
            // Outlier filtering needs at least two layers. With the population deviation used
            // here, a z-score can reach at most sqrt(n - 1), so the > 4 cut can only drop a layer
            // when there are 18 or more layers.
            if (p_allBoxColliders.Count > 1)
            {
                float l_average = p_allBoxColliders.Select(p_item => p_item.CenterLength).Average();
                float stdDeviation = Mathf.Sqrt(p_allBoxColliders
                          .Sum(p_collider => (p_collider.CenterLength - l_average) * (p_collider.CenterLength - l_average))
                      /
                      p_allBoxColliders.Count);
                foreach (var boundingBoxCollider in p_allBoxColliders)
                {
                    boundingBoxCollider.ComputeZScore(l_average, stdDeviation);
                    if (boundingBoxCollider.zScore > 4)
                    {
                        boundingBoxCollider.SetIsUsedForCenter(false);
                    }
                }
            }

            // Dropped layers are still moved below; they only do not widen the extent used to find
            // the centre.
            var relevantBoxes = p_allBoxColliders.Where(p_collider => p_collider.isUsed).ToList();

            #region Center drawing

            float minX = relevantBoxes.Min(p_item => p_item.MinX);
            float maxX = relevantBoxes.Max(p_item => p_item.MaxX);
            float minZ = relevantBoxes.Min(p_item => p_item.MinZ);
            float maxZ = relevantBoxes.Max(p_item => p_item.MaxZ);
            // Example: extents with X from -2 to 6 and Z from 0 to 4 give a shift of (-2, 0, -2),
            // and Y is left unchanged.
            Matrix4x4 centerMat = Matrix4x4.Translate(-new Vector3((minX + maxX) / 2f, 0, (minZ + maxZ) / 2f));

            foreach (Transform child in p_drawingGo.transform)
            {
                MeshFilter childMeshFilter = child.GetComponent<MeshFilter>();
                if (childMeshFilter != null)
                {
                    ApplyTransform.ChangeMeshReferential(childMeshFilter.sharedMesh, centerMat);
                    // Adapt the BoxCollider to the mew local space
                    BoxCollider childCollider = child.GetComponent<BoxCollider>();
                    if (childCollider != null)
                    {
                        // The collider is refit from the mesh bounds so that the second pass reads
                        // the centre after the shift.
                        childCollider.center = childMeshFilter.sharedMesh.bounds.center;
                        childCollider.size = childMeshFilter.sharedMesh.bounds.size;
                    }
                }
            }

            #endregion

            #region Recenter all children

            foreach (Transform child in p_drawingGo.transform)
            {
                MeshFilter childMeshFilter = child.GetComponent<MeshFilter>();

                if (childMeshFilter != null)
                {
                    BoxCollider childCollider = child.GetComponent<BoxCollider>();
                    if (childCollider != null)
                    {
                        Vector3 childCenter = childCollider.center;
                        // Unlike the first pass, this uses the full 3D centre, Y included. The
                        // root is created at the world origin without a parent, so adding the
                        // centre to the child's world position puts its geometry back where it
                        // was.
                        Matrix4x4 translation = Matrix4x4.Translate(-childCenter);
                        ApplyTransform.ChangeMeshReferential(childMeshFilter.sharedMesh, translation);

                        // Adapt the BoxCollider to the mew local space
                        childCollider.center = childMeshFilter.sharedMesh.bounds.center;
                        childCollider.size = childMeshFilter.sharedMesh.bounds.size;

                        // Apply the translation to the transform
                        child.position += childCenter;
                    }
                }
            }

            #endregion
        }
    }
}
