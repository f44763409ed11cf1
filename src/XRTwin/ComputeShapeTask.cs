/*
 * Runs a native face-and-shape analysis as a worker task, using a native manager handle that
 * already holds the mesh, and gathers the result into a ShapeData. Execute calls Compute, which
 * sets the parameters and runs compute_FAG, then copies each face's shapes out of native memory:
 * outline points, center, axis, radius and type. On success, a main-thread callback reads one face
 * id per mesh triangle, deletes the manager and fills Data. On failure, the manager is deleted at
 * once. The task owns the handle, which is unusable after either deletion.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using GARTATRO.Tasks;
using UnityEngine;

namespace XRTwin
{
    public class ComputeShapeTask : WorkerTask
    {
        public int MeshID => m_mesh.GetInstanceID();
        public int EntityID => m_entityID;
        public IntPtr ManagerPtr => m_manager;
        public Mesh Mesh => m_mesh;
        /// <summary>
        /// This is the length of the index array, three entries per triangle, not the triangle
        /// count.
        /// </summary>
        public int MeshTrianglesCount => m_mesh.triangles.Length;
        public int MeshVertexCount    => m_mesh.vertexCount;
        public ShapeData Data => m_modelData;

        private readonly ShapeData m_modelData;

        private readonly Mesh  m_mesh;
        private readonly int   m_minCirclePrimitives;
        private readonly IntPtr m_manager;

        private readonly int m_entityID;

        public ComputeShapeTask(IntPtr p_manager, Mesh p_mesh, int p_minCirclePrimitives, int p_entityID)
        {
            m_modelData             = new ShapeData();
            m_manager               = p_manager;
            m_mesh                  = p_mesh;
            m_minCirclePrimitives   = p_minCirclePrimitives;
            m_entityID              = p_entityID;
        }

        public override void Execute(ITaskCancellation p_cancel)
        {
            OnTaskStarted();

            List<Face> l_faces = new List<Face>();

            var l_success = Compute(m_manager, m_minCirclePrimitives, p_cancel, out l_faces);

            if (l_success)
            {
                // The ids are read and the manager is deleted inside this callback, so Data keeps
                // its empty defaults until the callback has run.
                MainThreadOperator.Invoke(() =>
                {
                    GenerateTriangleFaceIds(l_faces);
                });
            }
            else if (m_manager != IntPtr.Zero)
            {
                // On a cancelled or failed run no callback is queued, so the native manager is
                // released here instead.
                XdeGeometry.JointAxis.delete_manager(m_manager);
            }

            // Every unsuccessful run, including one with a zero manager handle, is reported as
            // CANCELLED.
            OnTaskCompleted(l_success ? TaskState.SUCCESS : TaskState.CANCELLED);
        }

        private bool Compute(IntPtr p_manager,int p_minCirclePrimitives, ITaskCancellation p_cancel, out List<Face> p_faces)
        {
            // A pending cancel or a zero handle stops the work before any native call.
            if (p_cancel.IsCancellationRequested || p_manager == IntPtr.Zero) { p_faces = null; return false; }

            XdeGeometry.JointAxis.set_params(p_manager, p_minCirclePrimitives);

            // The native solver is given a fixed thread count instead of one derived from the
            // machine.
            XdeGeometry.JointAxis.set_number_of_threads(p_manager, 68);

            XdeGeometry.JointAxis.compute_FAG(p_manager);

            p_faces = new List<Face>();

            var l_faceCount = XdeGeometry.JointAxis.get_FAG_face_count(p_manager);

            // Cancellation is checked before each face and each shape; the partly filled list is
            // then dropped because Execute only uses it on success.
            for (int i = 0; i < l_faceCount; i++)
            {
                if (p_cancel.IsCancellationRequested) { return false; }

                p_faces.Add(new Face());
                // Face is a class, so this local refers to the same object just added to the list.
                var l_faceData = p_faces[i];
                l_faceData.id  = i;

                var l_shapeCount = XdeGeometry.JointAxis.get_FAG_face_shape_count(p_manager, i);
                l_faceData.shapes = new Shape[l_shapeCount];

                for (int j = 0; j < l_shapeCount; j++)
                {
                    if (p_cancel.IsCancellationRequested) { return false; }

                    l_faceData.shapes[j] = new Shape();
                    Shape l_shapeData = l_faceData.shapes[j];
                    l_shapeData.id = j;

                    // The array is sized from the native line length, then pinned so native code
                    // writes that many points straight into it. Its elements must therefore be
                    // laid out as three consecutive floats.
                    var l_vertCount = XdeGeometry.JointAxis.get_FAG_face_shape_line_length(p_manager, i, j);
                    l_shapeData.lines = new Vector3[l_vertCount];

                    GCHandle l_pinnedArray = GCHandle.Alloc(l_shapeData.lines, GCHandleType.Pinned);
                    XdeGeometry.JointAxis.get_FAG_face_shape_line(p_manager, i, j, l_pinnedArray.AddrOfPinnedObject());
                    // The pin is released right after the copy, so the address is only valid
                    // during that single native call.
                    l_pinnedArray.Free();

                    XdeGeometry.JointAxis.Vector3 l_center = new XdeGeometry.JointAxis.Vector3();
                    XdeGeometry.JointAxis.Vector3 l_axis = new XdeGeometry.JointAxis.Vector3();
                    int l_shapeType = 0;
                    float l_radius = 0;
                    XdeGeometry.JointAxis.get_FAG_face_shape_params(p_manager, i, j, ref l_shapeType, ref l_center, ref l_axis, ref l_radius);

                    l_shapeData.center = new Vector3(l_center.x, l_center.y, l_center.z);
                    l_shapeData.axis = new Vector3(l_axis.x, l_axis.y, l_axis.z);
                    l_shapeData.radius = l_radius;
                    // The native integer maps onto the enum by position: 0 UNKNOWN, 1 PLANE, 2
                    // CIRCLE, 3 AXIS. Any other value is cast without error.
                    l_shapeData.type = (Shape.Type)l_shapeType;

                }
            }

            // A cancel arriving after the last shape is read still makes the whole run count as
            // failed.
            return !p_cancel.IsCancellationRequested;
        }

        private void GenerateTriangleFaceIds(List<Face> p_faces)
        {
            if (m_mesh == null) { return; }

            // There is one slot per triangle; for example, 36 indices give 12 entries, which the
            // native call fills with face ids.
            var l_triangleFaceIds = new int[m_mesh.triangles.Length / 3];
            GCHandle l_pinnedArray = GCHandle.Alloc(l_triangleFaceIds, GCHandleType.Pinned);
            XdeGeometry.JointAxis.get_FAG_triangle_face_ids(m_manager, l_pinnedArray.AddrOfPinnedObject());
            l_pinnedArray.Free();

            // Deletion must come after the id copy, since the ids are read from the manager.
            if (m_manager != IntPtr.Zero)
            {
                XdeGeometry.JointAxis.delete_manager(m_manager);
            }

            // The faces go into a new list, so later changes to the caller's list do not reach
            // Data.
            m_modelData.faces = new List<Face>(p_faces);
            m_modelData.triangleFaceIds = l_triangleFaceIds;
        }
    }
}
