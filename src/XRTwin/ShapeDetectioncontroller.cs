/*
 * Lazily computes and caches detected shapes (faces and their shapes) for scene entities' meshes,
 * and answers raycast queries with the shape nearest the hit. Entity creation events hand each
 * entity cached shape data, or queue one background worker per distinct mesh; workers run one at a
 * time, smallest mesh first. A finished worker stores its result in a cache keyed by mesh instance
 * ID and copies it to every entity waiting on that mesh. For combined meshes, a hit is traced back
 * to the source entity and its original triangle, and the shape found there is moved into the
 * combined node's space.
 */
using System.Collections.Generic;
using System.Linq;
using XdeGeometry;
using XRTwin.Data;
using XRTwin.Settings;
using XRTwin.UI;
using GARTATRO.RuntimeEditor;
using GARTATRO.Tasks;
using System;
using UnityEngine;
using xde.unity.combinedmesh;

namespace XRTwin
{
    /// <summary>
    /// The controller for shape detection.
    /// </summary>
    [Serializable]
    public class ShapeDetectionController : IDisposable
    {
        /// <summary>
        /// When false, the shape lookups by mesh and by face/shape id return null; GetAllShape does
        /// not check it.
        /// </summary>
        public bool IsActive { get; set; }

        private XRTwin.XRApplication m_application;
        private SettingsController m_settingsController;
        /// <summary>
        /// Passed to every ComputeShapeTask created here as its minimum circle primitive count.
        /// </summary>
        public static readonly int MinCirclePrimitives = 7;
        public static readonly float ProximityThreshold = 0.001f;
        /// <summary>
        /// Cache of computed shape data keyed by Mesh.GetInstanceID(), so entities sharing a mesh
        /// share one result and one computation.
        /// </summary>
        private Dictionary<int, ShapeData> m_behaviours;

        /// <summary>
        /// Pending workers. After each sort they are ordered by descending vertex count, and
        /// UnstackNextShape takes from the end, so smaller meshes run first.
        /// </summary>
        private List<Worker> m_workers;
        /// <summary>
        /// Entities waiting on each mesh's worker; a key is present exactly while a worker exists
        /// for that mesh, which stops a second worker being made for it.
        /// </summary>
        private Dictionary<Mesh, List<SceneEntity>> m_workersEntities;
        /// <summary>
        /// The single worker currently executing, or null; only one runs at a time.
        /// </summary>
        private Worker m_runningWorker;

        /// <summary>
        /// Reused for every combined-mesh query; its mesh is reassigned and re-initialised per
        /// call.
        /// </summary>
        private CombinedMeshNodeRaycast m_combinedMeshNodeRaycast;
        /// <summary>
        /// Holds one triangle converter per combined entity ID, created on first use.
        /// </summary>
        private CombinedTriangleConverterService m_converterService;

        /// <summary>
        /// Mirrors the ComputeShapeOnImport setting and decides whether newly created entities
        /// queue computation or wait until first queried.
        /// </summary>
        private bool m_computeOnImport;

        //! Dispose Pattern Boilerplate
        bool m_disposedValue = false;


        /// <summary>
        /// Subscribes to creation and removal on both the model and rigid-body managers, to
        /// launcher entry and to settings changes; these handlers stay attached until Dispose() is
        /// called.
        /// </summary>
        public ShapeDetectionController(XRTwin.XRApplication p_application, SettingsController p_settingsController)
        {
            IsActive = true;
            m_disposedValue = false;
            m_application = p_application;
            m_settingsController = p_settingsController;

            // Read once here, then kept current by OnApplicationSettingsChanged.
            m_computeOnImport = m_settingsController.ApplicationSettings.ComputeShapeOnImport;

            m_behaviours = new Dictionary<int, ShapeData>();
            m_workersEntities = new Dictionary<Mesh, List<SceneEntity>>();
            m_workers = new List<Worker>();
            m_combinedMeshNodeRaycast = new CombinedMeshNodeRaycast();
            m_converterService = new CombinedTriangleConverterService();

            m_application.DataModel.Managers.Models.EntitiesCreated += OnEntitiesCreated;
            m_application.DataModel.Managers.RigidBodies.EntitiesCreated += OnEntitiesCreated;

            m_application.DataModel.Managers.Models.EntitiesRemoved += OnEntitiesRemoved;
            m_application.DataModel.Managers.RigidBodies.EntitiesRemoved += OnEntitiesRemoved;

            m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered += OnLauncherEntered;
            m_settingsController.ApplicationSettingsChanged += OnApplicationSettingsChanged;
        }


        /// <summary>
        /// The finalizer path passes false, so it only marks the object disposed; detaching events
        /// and stopping workers happen only through Dispose().
        /// </summary>
        ~ShapeDetectionController()
        {
            Dispose(false);
        }


        /// <summary>
        /// While the handlers are attached, the application's events keep this controller
        /// reachable, so the finalizer will not run on its own until Dispose() detaches them.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        private void Dispose(bool p_disposing)
        {
            if (!m_disposedValue)
            {
                // Managed cleanup is limited to the explicit-dispose path, where the event sources
                // are still valid objects.
                if (p_disposing)
                {
                    m_application.DataModel.Managers.Models.EntitiesCreated -= OnEntitiesCreated;
                    m_application.DataModel.Managers.RigidBodies.EntitiesCreated -= OnEntitiesCreated;

                    m_application.DataModel.Managers.Models.EntitiesRemoved -= OnEntitiesRemoved;
                    m_application.DataModel.Managers.RigidBodies.EntitiesRemoved -= OnEntitiesRemoved;
                    m_application.ApplicationModeMachine[XRApplicationMode.LAUNCHER].Entered -= OnLauncherEntered;

                    m_settingsController.ApplicationSettingsChanged -= OnApplicationSettingsChanged;

                    StopAllWorkers();
                }

                // Set on both paths so a second call does nothing.
                m_disposedValue = true;
            }
        }
        #region Feature getter
        /// <summary>
        /// Gets all shape in the given scene.
        /// </summary>
        /// <returns>List of every shape in the scene.</returns>
        public List<Shape> GetAllShape()
        {
            // Flattens the shapes of every face of every entity that has a shape behaviour;
            // entities without one add nothing, so the result may be empty but is not null.
            List<Shape> l_shapeList = new List<Shape>();
            foreach (SceneEntity l_entity in m_application.DataModel.Entities)
            {
                // The out value is null when the entity lacks the feature, which the following
                // check relies on.
                l_entity.TryGetBehaviour(Feature.SHAPE, out ShapeBehaviour l_shapeBehaviour);

                if (l_shapeBehaviour != null)
                {
                    foreach (Face l_face in l_shapeBehaviour.faces)
                    {
                        l_shapeList.AddRange(l_face.shapes.ToList());
                    }
                }
            }

            return l_shapeList;
        }


        /// <summary>
        /// Gets all shapes from a mesh.
        /// </summary>
        /// <param name="p_mesh">Mesh to get the shape from.</param>
        /// <returns>List of every shape in the mesh.</returns>
        public List<Shape> GetAllShapeOfMesh(Mesh p_mesh)
        {
            // Returns null, not an empty list, when disabled or when this mesh's shapes have not
            // been cached yet.
            if (!IsActive || !m_behaviours.ContainsKey(p_mesh.GetInstanceID()))
            {
                return null;
            }

            List<Shape> l_shapeList = new List<Shape>();
            foreach (Face l_face in m_behaviours[p_mesh.GetInstanceID()].faces)
            {
                l_shapeList.AddRange(l_face.shapes.ToList());
            }

            return l_shapeList;
        }

        /// <summary>
        /// Returns the closest shape of mesh from raycast hit informations.
        /// </summary>
        /// <param name="p_entity">The entity containing the shape.</param>
        /// <param name="p_hit">The raycast hit informations.</param>
        /// <returns>The closest shape.</returns>
        public Shape GetClosestShape(SceneEntity p_entity, UniversalRaycastHit p_hit)
        {
            // A missing shape behaviour sends the query down the combined-mesh path; an entity
            // that has one is queried directly.
            p_entity.TryGetBehaviour(Feature.SHAPE, out ShapeBehaviour l_shapeBehaviour);

            int l_faceId = -1;
            int l_shapeId = -1;

            if (l_shapeBehaviour == null)
            {
                // Combined entities hold no shapes of their own; GetCombinedShape locates the
                // source entity and the ids, and the resulting shape is transformed into the
                // combined node's space.
                if (p_entity.HasFeature(Feature.COMBINED))
                {
                    GetCombinedShape(p_entity, p_hit, ref l_faceId, ref l_shapeId, out Matrix4x4 l_transform, out SceneEntity l_shapeEntity);

                    Shape l_combinedShape = GetShape(l_faceId, l_shapeId, l_shapeEntity);

                    if (l_combinedShape != null)
                    {
                        return ShapeUtility.TransformShape(l_combinedShape, l_transform);
                    }
                }

                return null;
            }
            else
            {
                // On first query of a behaviour not yet computed, its mesh is queued and the queue
                // is kicked, so computation starts on demand when import-time computation is off.
                if (!l_shapeBehaviour.IsComputedForMesh() && p_entity.ScenePart != null && p_entity.ScenePart.TryGetComponent(out MeshFilter l_meshFilter))
                {
                    EnqueueEntityWorker(p_entity, l_meshFilter);
                    UnstackNextShape();
                }

                // Fills l_faceId and l_shapeId by reference; they stay -1 when no shape matches.
                ShapeDetectionDelegate.GetClosestShape(p_hit, l_shapeBehaviour.faces, l_shapeBehaviour.triangleFaceIds, Matrix4x4.identity, ref l_faceId, ref l_shapeId);
            }

            // Either id still at -1 means no shape was found.
            if (l_faceId == -1 || l_shapeId == -1)
            {
                return null;
            }

            return GetShape(l_faceId, l_shapeId, p_entity);
        }


        /// <summary>
        /// Dispose all workers.
        /// </summary>
        public void StopAllWorkers()
        {
            // Queued workers are stopped and dropped, then the running one is stopped;
            // m_runningWorker itself is left assigned.
            foreach (Worker l_worker in m_workers)
            {
                l_worker.Stop();
            }
            m_workers?.Clear();
            m_runningWorker?.Stop();
        }
        #endregion


        public Shape GetShape(UniversalRaycastHit p_hit)
        {
            // Maps the hit's GameObject instance ID to its scene entity; hits without a transform
            // or on objects that are not scene parts yield null.
            if (p_hit.transform && m_application.DataModel.SceneParts.TryGetValue(p_hit.transform.gameObject.GetInstanceID(), out SceneEntity l_entity))
            {
                return GetClosestShape(l_entity, p_hit);
            }

            return null;
        }


        private Shape GetShape(int p_faceId, int p_shapeId, SceneEntity p_entity)
        {
            // Also returns null while inactive, so both public lookups honour IsActive.
            if (!IsActive || p_faceId == -1 || p_shapeId == -1)
            {
                return null;
            }

            p_entity.TryGetBehaviour(Feature.SHAPE, out ShapeBehaviour l_shapeBehaviour);

            if (l_shapeBehaviour == null)
            {
                return null;
            }
            List<Face> l_faces = l_shapeBehaviour.faces;

            // Ids that exceed the behaviour's faces or shapes throw instead of returning null, so
            // callers must pass ids produced against this same behaviour.
            if (l_faces.Count <= p_faceId)
            {
                throw new ArgumentOutOfRangeException(nameof(p_faceId));
            }
            if (l_faces[p_faceId].shapes.Length <= p_shapeId)
            {
                throw new ArgumentOutOfRangeException(nameof(p_shapeId));
            }

            return l_shapeBehaviour.faces[p_faceId].shapes[p_shapeId];
        }


        /// <summary>
        /// Cleans the ShapeManager on launcher enter.
        /// </summary>
        private void OnLauncherEntered()
        {
            // Only the mesh cache is emptied; queued and running workers, and data already given
            // to entities, are left in place.
            m_behaviours.Clear();
        }

        private void OnEntitiesCreated(EntityCreationEvent p_entities)
        {
            IEnumerable<SceneEntity> l_entities = p_entities.Entities;
            // Whether missing shapes are queued depends on the setting at the moment the entities
            // are created.
            GiveShapesData(l_entities, m_computeOnImport);
        }


        private void OnEntitiesRemoved(IEnumerable<SceneEntity> p_entities)
        {
            foreach (var l_entity in p_entities)
            {
                // Each task records only the entity whose enqueue created it, so only that
                // entity's removal stops the running worker; other removed entities still sit in
                // the waiting list.
                if (m_runningWorker != null && (m_runningWorker.Task as ComputeShapeTask).EntityID == l_entity.Id)
                {
                    m_runningWorker.Stop();
                    m_runningWorker = null;
                    continue;
                }

                // FindAll returns a copy, which allows removing from m_workers inside this loop.
                foreach (Worker l_worker in m_workers.FindAll(p_worker => (p_worker.Task as ComputeShapeTask).EntityID == l_entity.Id))
                {
                    m_workers.Remove(l_worker);
                    // The other entities waiting on this mesh get a worker of their own.
                    Mesh l_mesh = (l_worker.Task as ComputeShapeTask).Mesh;
                    List<SceneEntity> l_waiting = m_workersEntities[l_mesh];
                    m_workersEntities.Remove(l_mesh);
                    // Balances the progress maximum added when the dropped worker was created.
                    m_application.IncrementBackgroundProgress();
                    // Every removed entity is excluded, and the first remaining one becomes the
                    // creator of a fresh worker for the mesh.
                    GiveShapesData(l_waiting.Except(p_entities).ToList(), true);
                }
            }
        }


        /// <summary>
        /// Gives all shapes related data to the entities.
        /// </summary>
        /// <param name="p_entities">The entities to compute the shapes from.</param>
        /// <param name="p_computeIfMissing">Boolean determining if the shapes should be computed if missing.</param>
        private void GiveShapesData(IEnumerable<SceneEntity> p_entities, bool p_computeIfMissing)
        {
            // Entities without a scene part are skipped entirely and do not receive the shape
            // feature.
            foreach (SceneEntity l_entity in p_entities)
            {
                if (l_entity.ScenePart == null)
                {
                    continue;
                }
                MeshFilter l_meshFilter = l_entity.ScenePart.GetComponent<MeshFilter>();
                // Null when the scene part has no MeshFilter; such entities get the feature but no
                // shape data.
                int? l_meshId = l_meshFilter == null ? null : l_meshFilter.sharedMesh.GetInstanceID();

                // Ensures every processed entity carries a shape behaviour before it is read
                // below.
                if (!l_entity.HasFeature(Feature.SHAPE))
                {
                    l_entity.AddFeature(Feature.SHAPE);
                }
                l_entity.TryGetBehaviour<ShapeBehaviour>(Feature.SHAPE, out var l_shapeBehaviour);
                // A behaviour that is not yet computed takes the cached result for its mesh, or is
                // queued when computation is allowed.
                if (!l_shapeBehaviour.IsComputedForMesh())
                {
                    if (l_meshId != null)
                    {
                        if (m_behaviours.ContainsKey((int)l_meshId))
                        {
                            l_shapeBehaviour.faces = m_behaviours[(int)l_meshId].faces;
                            l_shapeBehaviour.triangleFaceIds = m_behaviours[(int)l_meshId].triangleFaceIds;
                        }
                        else if (p_computeIfMissing)
                        {
                            // For example, three entities sharing one mesh create a single worker:
                            // the first creates it and all three join its waiting list.
                            EnqueueEntityWorker(l_entity, l_meshFilter);
                        }
                    }
                }
                else
                {
                    // A behaviour that already holds data seeds the cache with a copy, letting
                    // later entities on the same mesh skip computation.
                    if (l_meshId != null && !m_behaviours.ContainsKey((int)l_meshId))
                    {
                        ShapeBehaviour l_data = new ShapeBehaviour(l_shapeBehaviour);
                        m_behaviours.Add((int)l_meshId, new ShapeData(l_data.faces, l_data.triangleFaceIds));
                    }
                }
            }

            // Without computation nothing was queued, so sorting and starting work are
            // unnecessary.
            if (!p_computeIfMissing)
            {
                return;
            }

            // Descending by vertex count: workers of 3000, 20 and 500 vertices become [3000, 500,
            // 20], and taking from the end runs the 20-vertex mesh first.
            m_workers.Sort((p_worker1, p_worker2) =>
            {
                int l_p_worker1Size = (p_worker1.Task as ComputeShapeTask).MeshVertexCount;
                int l_p_worker2Size = (p_worker2.Task as ComputeShapeTask).MeshVertexCount;
                if (l_p_worker1Size > l_p_worker2Size)
                {
                    return -1;
                }
                else if (l_p_worker1Size < l_p_worker2Size)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            });
            UnstackNextShape();
        }


        /// <summary>
        /// Enqueues an scene entity to be computed.
        /// </summary>
        /// <param name="p_entity">The entity to compute shapes from.</param>
        /// <param name="p_meshFilter">The entity's mesh filter.</param>
        private void EnqueueEntityWorker(SceneEntity p_entity, MeshFilter p_meshFilter)
        {
            // Entities without a shape behaviour, or whose behaviour is already computed, are
            // ignored.
            p_entity.TryGetBehaviour<ShapeBehaviour>(Feature.SHAPE, out var l_shapeBehaviour);

            if (l_shapeBehaviour != null && !l_shapeBehaviour.IsComputedForMesh())
            {
                int l_meshId = p_meshFilter.sharedMesh.GetInstanceID();
                if (m_behaviours.ContainsKey(l_meshId))
                {
                    l_shapeBehaviour.faces = m_behaviours[l_meshId].faces;
                    l_shapeBehaviour.triangleFaceIds = m_behaviours[l_meshId].triangleFaceIds;
                }
                else if (!l_shapeBehaviour.IsComputedForMesh())
                {
                    // Creating the worker and adding the list key together keeps each mesh to one
                    // worker.
                    if (!m_workersEntities.ContainsKey(p_meshFilter.sharedMesh))
                    {
                        // Manage mesh compute shape using workers
                        CreateMeshWorker(p_meshFilter.sharedMesh, MinCirclePrimitives, p_entity);
                        m_workersEntities.Add(p_meshFilter.sharedMesh, new List<SceneEntity>());
                    }

                    // The creating entity is also added to the list, so it receives the result
                    // like the others.
                    m_workersEntities[p_meshFilter.sharedMesh].Add(p_entity);
                }
            }
        }


        /// <summary>
        /// Create a worker to compute shapes of a mesh.
        /// </summary>
        /// <param name="p_mesh">The mesh to compute shapes from.</param>
        /// <param name="p_minCirclePrimitives">The minimum amount of primitives allowed in a circle.</param>
        private void CreateMeshWorker(Mesh p_mesh, int p_minCirclePrimitives, SceneEntity p_entity)
        {
            // The creating entity's ID is stored in the task so its removal can later cancel the
            // worker.
            Worker l_worker = new Worker(new ComputeShapeTask(JointAxis.create_manager(), p_mesh, p_minCirclePrimitives, p_entity.Id));

            l_worker.TaskCompleted += (object p_sender, TaskCompletedEventArgs p_arg) =>
            {
                ShapeData l_data = ((p_sender as Worker).Task as ComputeShapeTask).Data;
                // Cancellation counts progress once and re-queues the waiting entities except the
                // creator, which yields a new worker for the mesh.
                if (p_arg.Status == TaskState.CANCELED)
                {
                    // The worker was stopped with its entity; the other entities waiting on this
                    // mesh get a worker of their own.
                    List<SceneEntity> l_waiting = m_workersEntities[p_mesh];
                    // The key must go before GiveShapesData, otherwise EnqueueEntityWorker would
                    // only append to the old list instead of creating a worker.
                    m_workersEntities.Remove(p_mesh);
                    m_application.IncrementBackgroundProgress();
                    GiveShapesData(l_waiting.Where(p_waiting => p_waiting != p_entity).ToList(), true);
                    return;
                }
                // A worker is only created when the mesh is absent from m_behaviours and from
                // m_workersEntities. An entry added for this mesh in the meantime is replaced.
                m_behaviours[p_mesh.GetInstanceID()] = l_data;

                // Each waiting entity receives references to the same faces and triangle-to-face
                // arrays.
                foreach (SceneEntity l_entity in m_workersEntities[p_mesh])
                {
                    l_entity.TryGetBehaviour<ShapeBehaviour>(Feature.SHAPE, out var l_shapeBehaviour);
                    if (l_shapeBehaviour != null)
                    {
                        l_shapeBehaviour.faces = l_data.faces;
                        l_shapeBehaviour.triangleFaceIds = l_data.triangleFaceIds;
                    }
                }

                // Removing the key before unstacking lets a later request for this mesh be served
                // from the cache.
                m_workersEntities.Remove(p_mesh);
                UnstackNextShape();
                m_application.IncrementBackgroundProgress();
            };

            m_workers.Add(l_worker);
            // Every worker raises the progress maximum by one; completion, cancellation or removal
            // from the queue increments progress once.
            m_application.AddMaxToBackgroundProgress(1);
        }


        /// <summary>
        /// Unstacks next task to do.
        /// </summary>
        private void UnstackNextShape()
        {
            // A worker already executing blocks the start of another, which keeps execution
            // sequential.
            if (m_runningWorker != null && m_runningWorker.State == WorkerState.RUNNING)
            {
                return;
            }

            // With nothing queued, the running slot is cleared.
            if (m_workers.Count <= 0)
            {
                m_runningWorker = null;
                return;
            }

            // Pops the last, smallest, worker; a null entry popped here is passed over by
            // recursing to the next.
            m_runningWorker = m_workers.Last();
            m_workers.RemoveAt(m_workers.Count - 1);

            if (m_runningWorker != null)
            {
                ComputeShapeTask l_task = m_runningWorker.Task as ComputeShapeTask;
                // The mesh is exported to the task's native manager before executing, since the
                // task computes against that manager.
                ShapeDetectionDelegate.ExportMesh(l_task.Mesh, l_task.ManagerPtr);
                m_runningWorker?.Execute(TaskCancellation.Empty);
            }
            else
            {
                UnstackNextShape();
            }
        }


        /// <summary>
        /// Gets the shape of a combined point in a combined entity.
        /// </summary>
        /// <param name="p_entity">The combined entity point to get the shape from.</param>
        /// <param name="p_hit">The raycast hit informations.</param>
        /// <param name="p_faceId">The id of the face to fill with the combined shape.</param>
        /// <param name="p_shapeId">The id of the shape to fill with the combined shape.</param>
        /// <param name="p_transform">The transformation matrix of the shape from the original mesh.</param>
        /// <param name="p_shapeEntity">The entity containing the raycast hit shape.</param>
        private void GetCombinedShape(SceneEntity p_entity, UniversalRaycastHit p_hit, ref int p_faceId, ref int p_shapeId, out Matrix4x4 p_transform, out SceneEntity p_shapeEntity)
        {
            // Entities flagged combined but lacking a CombinedMesh component return -1 ids and a
            // null entity.
            m_combinedMeshNodeRaycast.mesh = p_entity.ScenePart.GetComponent<CombinedMesh>();
            if (m_combinedMeshNodeRaycast.mesh == null)
            {
                p_faceId = -1;
                p_shapeId = -1;
                p_transform = Matrix4x4.identity;
                p_shapeEntity = null;
                return;
            }

            m_combinedMeshNodeRaycast.Init();
            // Re-casts the original ray against the combined structure to recover the hit node, a
            // sub-index and the triangle within it.
            if (!m_combinedMeshNodeRaycast.Raycast(p_hit.origin, p_hit.direction, out uint l_nodeId, out uint l_w, out uint l_triangleId, -1))
            {
                p_faceId = -1;
                p_shapeId = -1;
                p_transform = Matrix4x4.identity;
                p_shapeEntity = null;
                return;
            }

            p_entity.TryGetBehaviour<CombinedBehaviour>(Feature.COMBINED, out var l_combinedBehaviour);
            // Node uids in the scene map to the entity IDs that the combined nodes came from.
            Dictionary<int, int> l_nodeIdToEntityIdMap = l_combinedBehaviour.BuildMap(CombinedBehaviour.CombinedMapType.NODE_TO_ENTITY);
            int l_nodeIdInScene = m_combinedMeshNodeRaycast.mesh.Nodes[(int)l_nodeId].uid;
            // The indexer throws if the hit node's uid has no entry in the map.
            int l_entityId = l_nodeIdToEntityIdMap[l_nodeIdInScene];

            p_shapeEntity = m_application.DataModel.Entities.FirstOrDefault(a => a.Id == l_entityId);
            ShapeBehaviour l_shapeBehaviour = null;
            if (p_shapeEntity != null)
            {
                p_shapeEntity.TryGetBehaviour<ShapeBehaviour>(Feature.SHAPE, out l_shapeBehaviour);
            }

            // A source entity that is missing or not yet computed gives -1 ids and a null entity,
            // so the caller returns null.
            if (l_shapeBehaviour == null || !l_shapeBehaviour.IsComputedForMesh())
            {
                p_faceId = -1;
                p_shapeId = -1;
                p_transform = Matrix4x4.identity;
                p_shapeEntity = null;
                return;
            }

            OptimizedCombinedMeshTriangleConverter l_converter = GetTriangleConverter(p_entity);
            // Writes the source mesh's triangle index into the hit, which the shape search below
            // relies on.
            p_hit.triangleIndex = l_converter.ConvertTriangleToOriginal((int)l_nodeId, (int)l_w, (int)l_triangleId);

            // Composes local matrices from the hit node up its chain of real ancestors; the
            // topmost real node's own matrix is not included.
            p_transform = Matrix4x4.identity;
            int l_currentNodeId = (int)l_nodeId;
            // For a chain C under B under A, with A having no real parent: after C the transform
            // is C.local, after B it is B.local × C.local, and the loop stops at A.
            while (GetRealNodeParentId(m_combinedMeshNodeRaycast.mesh, l_currentNodeId) != -1)
            {
                p_transform = m_combinedMeshNodeRaycast.mesh.Nodes[l_currentNodeId].localMatrix * p_transform;
                l_currentNodeId = GetRealNodeParentId(m_combinedMeshNodeRaycast.mesh, l_currentNodeId);
            }
            // The inverse carries the hit into the source mesh's space; GetClosestShape later
            // applies p_transform to bring the shape back out.
            ShapeDetectionDelegate.GetClosestShape(p_hit, l_shapeBehaviour.faces, l_shapeBehaviour.triangleFaceIds, p_transform.inverse, ref p_faceId, ref p_shapeId);
        }


        private int GetRealNodeParentId(CombinedMesh p_combinedMesh, int p_currentNodeId)
        {
            // A root node has parentId -1 and therefore no real parent.
            int l_parentId = p_combinedMesh.Nodes[p_currentNodeId].parentId;

            if (l_parentId == -1)
            {
                return -1;
            }

            CombinedMesh.Node l_parentNode = p_combinedMesh.Nodes[l_parentId];
            // Ancestors with uid -1 are skipped, so only nodes that carry a scene uid count as
            // parents.
            while (l_parentNode.uid == -1)
            {
                if (l_parentNode.parentId == -1)
                {
                    return -1;
                }
                l_parentNode = p_combinedMesh.Nodes[l_parentNode.parentId];
            }

            // Returns the node's id, which is used to index Nodes on the next step.
            return l_parentNode.id;
        }


        private OptimizedCombinedMeshTriangleConverter GetTriangleConverter(SceneEntity p_entity)
        {
            int l_entityId = p_entity.Id;
            // Converters are built once per combined entity ID and reused on later queries.
            if (!m_converterService.HasConverter(l_entityId))
            {
                m_converterService.CreateConverter(p_entity);
            }

            return m_converterService[l_entityId];
        }


        private void OnApplicationSettingsChanged(ApplicationSettings p_settings)
        {
            // Only affects entities created after this change; entities already handled are not
            // revisited.
            m_computeOnImport = p_settings.ComputeShapeOnImport;
        }
    }
}
