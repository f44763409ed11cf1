/*
 * Measures how much of each part of a mesh hierarchy is covered by a point cloud, then writes the
 * results as text and HTML reports. ImportPointCloud exports the reference cloud, octree or tree
 * server into the native distance tool as slot 0, initialises the tool and starts the timer.
 * ComputeReport then walks mesh_root depth-first. It voxelizes each leaf with a MeshRenderer into
 * a temporary cloud in slot 1 and stores the share of points below distance_max. Node results are
 * kept in the flat treeCoverage list, where children are referenced by index. PropagatePercentage
 * then gives each parent the point-weighted mean of its children, and the export methods read that
 * list. ImportPointCloud must therefore run before ComputeReport, and ComputeReport before either
 * export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using cysario.unity.octopcl.bindings;
using static cysario.unity.octopcl.bindings.Octopcl;

namespace cysario.unity
{
    /// <summary>
    /// With ExecuteInEditMode, Awake and OnDestroy also run in the editor, so the native managers
    /// are created and released outside play mode too.
    /// </summary>
    [ExecuteInEditMode]
    public class OctopclCloud2MeshDistanceReport : MonoBehaviour
    {
        /// <summary>
        /// Native distance-tool handle, where IntPtr.Zero means none exists. Slot 0 holds the
        /// reference cloud and slot 1 holds the voxelized leaf currently being measured.
        /// </summary>
        private IntPtr distance_manager = IntPtr.Zero;
        /// <summary>
        /// Native voxelization handle, recreated by each ComputeReport and cleared before every
        /// leaf.
        /// </summary>
        private IntPtr voxelization_manager = IntPtr.Zero;

        public GameObject point_cloud;
        public GameObject mesh_root;
        [HideInInspector]
        public List<TreeCoverageNode> treeCoverage;
        [HideInInspector]
        public string txt_report_file_path = "";
        [HideInInspector]
        public string html_report_file_path = "";

        /// <summary>
        /// Distance threshold for counting a point as covered; it is also printed in the HTML
        /// header.
        /// </summary>
        public float distance_max = 1f;
        /// <summary>
        /// Passed to the distance tool's init; InitDefaultValues overwrites it whenever point_cloud
        /// changes.
        /// </summary>
        public float GridSizePointCloudLOD = 0.1f;
        /// <summary>
        /// Target voxel step for leaves; the real step is adjusted so the cell count is a power of
        /// two.
        /// </summary>
        public float VoxelSize = 0.1f;
        public float GridSizeMeshVoxelizedInterpolate = 0.1f;

        private int chunk_size = 128;
        /// <summary>
        /// A node is shown red at or below 33, orange at or below 66, and green above that.
        /// </summary>
        const float ThresholdCoveragePbm = 33.0f;  // en pourcentage
        const float ThresholdCoverageAcceptable = 66.0f;  // en pourcentage
        /// <summary>
        /// Set in ImportPointCloud and read in ComputeReport, so the logged time covers the import
        /// as well as the report.
        /// </summary>
        float start;

        /// <summary>
        /// Last references seen by InitDefaultValues, so values derived from them are recomputed
        /// only when a reference is swapped.
        /// </summary>
        private GameObject previous_point_cloud;
        private GameObject previous_mesh_root;

        /// <summary>
        /// One report node: percentage runs from 0 to 100, normalizedNbPoints is its weight in the
        /// parent average, and children are indices into treeCoverage.
        /// </summary>
        [Serializable]
        public struct TreeCoverageNode
        {
            public float percentage;
            public float normalizedNbPoints;
            public string name;
            public List<int> children;
        }

        /// <summary>
        /// Existing handles are deleted before new ones are created, so a repeated Awake does not
        /// leave native managers behind. Recording the current references stops InitDefaultValues
        /// from overwriting inspector values until a reference changes.
        /// </summary>
        public void Awake()
        {
            if (distance_manager != IntPtr.Zero)
                Cloud2CloudTool.delete_manager(distance_manager);
            distance_manager = Cloud2CloudTool.create_manager();
            if (voxelization_manager != IntPtr.Zero)
                OctopclVoxelization.delete_voxelization_manager(voxelization_manager);
            voxelization_manager = OctopclVoxelization.create_voxelization_manager();
            txt_report_file_path = Application.dataPath + "DistanceReport.txt";
            html_report_file_path = Application.dataPath + "DistanceReport.html";
            previous_point_cloud = point_cloud;
            previous_mesh_root = mesh_root;
        }

        /// <summary>
        /// Handles are zeroed after deletion, so the checks elsewhere treat them as absent.
        /// </summary>
        public void OnDestroy()
        {
            if (distance_manager != IntPtr.Zero)
            {
                Cloud2CloudTool.delete_manager(distance_manager);
                distance_manager = IntPtr.Zero;
            }
            if (voxelization_manager != IntPtr.Zero)
            {
                OctopclVoxelization.delete_voxelization_manager(voxelization_manager);
                voxelization_manager = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Sizes are derived from the mesh bounds. For extents (5,2,1), max_extent is 10, giving
        /// VoxelSize 10/1024 ≈ 0.0098 and an interpolation grid of 10/512 ≈ 0.0195.
        /// </summary>
        public void InitDefaultValues()
        {
            if (point_cloud != null && previous_point_cloud != point_cloud)
            {
                GridSizePointCloudLOD = GeometryUtils.getGridSize(point_cloud);
                previous_point_cloud = point_cloud;
            }
            if (mesh_root != null && previous_mesh_root != mesh_root)
            {
                Bounds box = new Bounds();
                GeometryUtils.GetGameObjectBounds(mesh_root, ref box);
                float max_extent = (float)(2.0 * Math.Max(Math.Max(box.extents[0], box.extents[1]), box.extents[2]));
                VoxelSize = max_extent / 1024f;
                GridSizeMeshVoxelizedInterpolate = max_extent / 512f;
                previous_mesh_root = mesh_root;
            }
        }

        /// <summary>
        /// Uses the first component found, in the order OctopclPointCloud, OctopclTree,
        /// OctopclTreeServer. Returns false when none is present or the tree server has no native
        /// manager.
        /// </summary>
        public bool ImportPointCloud()
        {
            if (point_cloud == null)
            {
                return false;
            }
            OctopclPointCloud pc = point_cloud.GetComponent<OctopclPointCloud>();
            OctopclTree tree = point_cloud.GetComponent<OctopclTree>();
            OctopclTreeServer tree_server = point_cloud.GetComponent<OctopclTreeServer>();

            if (distance_manager == IntPtr.Zero)
            {
                distance_manager = Cloud2CloudTool.create_manager();
            }
            start = Time.realtimeSinceStartup;
            if (pc != null)
            {
                pc.ExportPointCloud();
                Cloud2CloudTool.setPointCloud(distance_manager, pc.Manager, 0);
            }
            else if (tree != null)
            {
                tree.ExportAll();
                Cloud2CloudTool.setOctree(distance_manager, tree.Manager, 0);
            }
            else if (tree_server != null)
            {
                if (tree_server.Manager == IntPtr.Zero)
                {
                    UnityEngine.Debug.Log("Point cloud is disabled !");
                    return false;
                }
                Cloud2CloudTool.setOctreeServer(distance_manager, tree_server.Manager, 0);
            }
            else
            {
                return false;
            }
            // Reached only after slot 0 has been set by one of the branches above.
            Cloud2CloudTool.init(distance_manager, GridSizePointCloudLOD, GridSizeMeshVoxelizedInterpolate);
            return true;
        }

        /// <summary>
        /// Requires a prior ImportPointCloud for slot 0 and the timer. The root node is added at
        /// index 0 before recursion, so every child index is at least 1.
        /// </summary>
        public void ComputeReport()
        {
            if (point_cloud == null || mesh_root == null)
            {
                return;
            }
            if (voxelization_manager != IntPtr.Zero)
                OctopclVoxelization.delete_voxelization_manager(voxelization_manager);
            voxelization_manager = OctopclVoxelization.create_voxelization_manager();

            treeCoverage = new List<TreeCoverageNode>();
            TreeCoverageNode tcn = new TreeCoverageNode();
            InitCoverageNode(ref tcn);
            treeCoverage.Add(tcn);
            // tcn is a struct and was copied into the list before the recursion, so it is written
            // back to treeCoverage[0] with the root's name and, for a leaf root, its coverage.
            CreateTreeCoverage(mesh_root, ref tcn);
            treeCoverage[0] = tcn;
            // After propagation, n and p hold the root's total weight and its weighted coverage,
            // and p is logged as the overall figure.
            float n = 0;
            float p = 0;
            PropagatePercentage(0, ref n, ref p);
            Debug.Log("Total coverage percentage " + p);
            Debug.Log("Report computation time: " + (Time.realtimeSinceStartup - start) + " s");
        }

        /// <summary>
        /// Each child's whole subtree is appended before the child itself, which then records its
        /// index as Count - 1. For a root with leaf A and node B holding C, the indices are A=1,
        /// C=2, B=3, root.children=[1,3] and B.children=[2].
        /// </summary>
        private void CreateTreeCoverage(GameObject go, ref TreeCoverageNode node)
        {
            node.name = go.name;
            int child_count = go.transform.childCount;
            if (child_count != 0)
            {
                for (int i = 0; i < child_count; ++i)
                {
                    var childNode = new TreeCoverageNode();
                    InitCoverageNode(ref childNode);
                    CreateTreeCoverage(go.transform.GetChild(i).gameObject, ref childNode);
                    treeCoverage.Add(childNode);
                    node.children.Add(treeCoverage.Count - 1);
                }
            }
            else
            {
                fillInLeafNodeData(go, ref node);
            }
        }

        /// <summary>
        /// A default struct has a null children list, so each node needs a fresh list before
        /// CreateTreeCoverage adds indices to it.
        /// </summary>
        private void InitCoverageNode(ref TreeCoverageNode node)
        {
            node.percentage = 0;
            node.normalizedNbPoints = 0;
            node.name = "";
            node.children = new List<int>();
        }

        /// <summary>
        /// Sends every MeshFilter under go_mesh to the voxelizer with its world position, rotation
        /// and lossyScale.
        /// </summary>
        private void AddMeshes(GameObject go_mesh)
        {
            if (go_mesh == null)
            {
                return;
            }
            Component[] mesh_filters = go_mesh.GetComponentsInChildren<MeshFilter>();
            foreach (MeshFilter mf in mesh_filters)
            {
                Mesh mesh = mf.sharedMesh;
                Vector3 scale = mf.gameObject.transform.lossyScale;

                // Pinning keeps the arrays in place while add_mesh reads them; they are freed as
                // soon as the call returns.
                GCHandle vertices_handler = GCHandle.Alloc(mesh.vertices, GCHandleType.Pinned);
                GCHandle faces_handler = GCHandle.Alloc(mesh.triangles, GCHandleType.Pinned);
                Vector3 position = mf.gameObject.transform.position;
                Quaternion quaternion = mf.gameObject.transform.rotation;
                OctopclVoxelization.add_mesh(voxelization_manager, mesh.vertexCount, vertices_handler.AddrOfPinnedObject(), mesh.triangles.Length / 3, faces_handler.AddrOfPinnedObject(),
                    position.x, position.y, position.z, quaternion.x, quaternion.y, quaternion.z, quaternion.w, scale.x, scale.y, scale.z);

                vertices_handler.Free();
                faces_handler.Free();
            }
        }

        /// <summary>
        /// The box starts at zero size on the mean of the renderer centres rather than at the world
        /// origin, so Encapsulate grows it to cover only the renderers.
        /// </summary>
        private void GetGameObjectBounds(GameObject mesh_go, ref Bounds bounds)
        {
            Component[] meshes = mesh_go.GetComponentsInChildren<MeshRenderer>();
            Vector3 center = Vector3.zero;
            foreach (MeshRenderer mesh in meshes)
            {
                center += mesh.bounds.center;
            }
            center /= meshes.Length;
            bounds = new Bounds(center, Vector3.zero);
            foreach (MeshRenderer mesh in meshes)
            {
                bounds.Encapsulate(mesh.bounds);
            }
        }
        /// <summary>
        /// Returns the smallest power of two that is at least max_size/step_size, or 1 at minimum.
        /// For max 10 and step 0.1, the ratio is 100, which gives 128.
        /// </summary>
        private int GetNearestPowerOf2(float step_size, float max_size)
        {
            float size = max_size / step_size;
            int new_step = 1;
            while (new_step < size)
            {
                new_step *= 2;
            }
            return new_step;
        }

        /// <summary>
        /// Only GameObjects with a MeshRenderer are measured; any other leaf keeps weight 0 and so
        /// contributes nothing to its parent.
        /// </summary>
        private void fillInLeafNodeData(GameObject go, ref TreeCoverageNode node)
        {
            MeshRenderer ms_tmp = go.GetComponent<MeshRenderer>();
            if (ms_tmp != null)
            {
                // Voxelise le petit morceau et fait la distance avec le nuage de points entier !
                OctopclVoxelization.clear(voxelization_manager);
                // The voxelizer was just cleared, so it holds only this leaf's meshes.
                AddMeshes(go);
                Bounds box = new Bounds();
                GetGameObjectBounds(go, ref box);
                float max_extent = (float)(2.0 * Math.Max(Math.Max(box.extents.x, box.extents.y), box.extents.z));

                // For an extent of 10 and VoxelSize 0.1, new_size is 128 and new_grid_size is
                // 10/128 = 0.078125.
                int new_size = GetNearestPowerOf2(VoxelSize, max_extent);
                float new_grid_size = max_extent / new_size;

                // A temporary holder for the voxelized points, sitting under this object's parent
                // with an identity local transform; its world pose becomes posB.
                GameObject go_pc_tmp = new GameObject("Voxelized mesh part");
                go_pc_tmp.transform.parent = this.gameObject.transform.parent;
                go_pc_tmp.transform.localPosition = Vector3.zero;
                go_pc_tmp.transform.localRotation = Quaternion.identity;
                go_pc_tmp.transform.localScale = Vector3.one;
                Vector3 posA = point_cloud.transform.position;
                Quaternion rotA = point_cloud.transform.rotation;
                Vector3 posB = go_pc_tmp.transform.position;
                Quaternion rotB = go_pc_tmp.transform.rotation;
                // The voxelized copy matches the reference kind: a flat cloud for
                // OctopclPointCloud, and an octree in every other case.
                if (point_cloud.GetComponent<OctopclPointCloud>() != null)
                {
                    OctopclPointCloud pc_tmp = go_pc_tmp.AddComponent<OctopclPointCloud>();
                    if (!pc_tmp.Initialize())
                    {
                        return;
                    }
                    OctopclVoxelization.voxelize_pointcloud(voxelization_manager, pc_tmp.Manager, new_size, chunk_size);
                    pc_tmp.ImportPointCloud();
                    pc_tmp.ExportPointCloud();
                    // The weight is the point count divided by the cell size, for example 5000 /
                    // 0.078125 = 64000.
                    node.normalizedNbPoints = pc_tmp.pointCount / new_grid_size;
                    Cloud2CloudTool.setPointCloud(distance_manager, pc_tmp.Manager, 1);
                }
                else
                {
                    OctopclTree tree_tmp = go_pc_tmp.AddComponent<OctopclTree>();
                    if (!tree_tmp.Initialize())
                    {
                        return;
                    }
                    OctopclVoxelization.voxelize_octree(voxelization_manager, tree_tmp.Manager, new_size, chunk_size);
                    tree_tmp.ImportOctree();
                    tree_tmp.ExportAll();
                    node.normalizedNbPoints = Octree.get_size(tree_tmp.Manager) / new_grid_size;
                    Cloud2CloudTool.setOctree(distance_manager, tree_tmp.Manager, 1);
                }
                // Compares slot 0, posed by posA/rotA, with slot 1, posed by posB/rotB.
                Cloud2CloudTool.distance(distance_manager, IntPtr.Zero,
                    posA.x, posA.y, posA.z, rotA.x, rotA.y, rotA.z, rotA.w,
                    posB.x, posB.y, posB.z, rotB.x, rotB.y, rotB.z, rotB.w);
                node.percentage = 0;
                Cloud2CloudTool.percentage_points_distance_below_threshold(distance_manager, distance_max, ref node.percentage);

                // DestroyImmediate is used because this can run in edit mode, where Destroy is not
                // allowed.
                GameObject.DestroyImmediate(go_pc_tmp);
            }

        }

        /// <summary>
        /// Works post-order: a leaf returns its stored values, and an inner node returns the sum of
        /// its children's weights and their weighted mean. Children with (n=100, p=80) and (n=300,
        /// p=40) give n=400 and p=(8000+12000)/400=50.
        /// </summary>
        private void PropagatePercentage(int indexNode, ref float normalizedNbPoints, ref float percentage)
        {
            if (treeCoverage[indexNode].children.Count == 0)
            {
                normalizedNbPoints = treeCoverage[indexNode].normalizedNbPoints;
                percentage = treeCoverage[indexNode].percentage;
            }
            else
            {
                normalizedNbPoints = 0.0f;
                percentage = 0;
                for (int i = 0; i < treeCoverage[indexNode].children.Count; ++i)
                {
                    float n = 0;
                    float p = 0;
                    PropagatePercentage(treeCoverage[indexNode].children[i], ref n, ref p);
                    normalizedNbPoints += n;
                    percentage += (n * p);
                }
                // With zero total weight the percentage sum is also 0, so skipping the division
                // leaves 0.
                if (normalizedNbPoints != 0)
                {
                    percentage /= normalizedNbPoints;
                }
                // The struct is copied out, changed and stored back, because list elements cannot
                // be modified in place.
                TreeCoverageNode node = treeCoverage[indexNode];
                node.normalizedNbPoints = normalizedNbPoints;
                node.percentage = percentage;
                treeCoverage[indexNode] = node;
            }
        }

        /// <summary>
        /// Writes one line per node depth-first, indenting two spaces per level. It needs
        /// treeCoverage from ComputeReport.
        /// </summary>
        public void ExportTxtReport(string txtReportFilePath)
        {
            StreamWriter WriteText = new StreamWriter(txtReportFilePath);
            string space = "";
            WriteNodeToTxtFile(treeCoverage[0], space, WriteText);
            WriteText.Flush();
            WriteText.Close();
        }
        private void WriteNodeToTxtFile(TreeCoverageNode node, string spacing, StreamWriter txtFile)
        {
            string str = spacing;
            str += "Nom ";
            str += node.name;
            str += " ";
            // Uses the current culture and no rounding, unlike the HTML report's "0.00" format.
            str += node.percentage.ToString();
            str += "%";
            txtFile.WriteLine(str);
            for (int i = 0; i < node.children.Count; i++)
            {
              WriteNodeToTxtFile(treeCoverage[node.children[i]], spacing + "  ", txtFile);
            }
        }

        /// <summary>
        /// Reads mesh_root, point_cloud and treeCoverage, so it needs both references set and a
        /// finished ComputeReport.
        /// </summary>
        public void ExportHtmlReport(string htmlReportFilePath)
        {
            StreamWriter WriteText = new StreamWriter(htmlReportFilePath);
            string str = "<!DOCTYPE html>";
            WriteText.WriteLine(str);
            str = "<html lang=\"en\">";
            WriteText.WriteLine(str);
            str = "<head>";
            WriteText.WriteLine(str);
            str = "<title>";
            WriteText.WriteLine(str);
            str = "Rapport";
            WriteText.WriteLine(str);
            str = "</title>";
            WriteText.WriteLine(str);
            str = "</head>";
            WriteText.WriteLine(str);
            str = "<body>";
            WriteText.WriteLine(str);
            string mesh_root_name = mesh_root.name;
            string pc_name = point_cloud.name;
            str = "<h1 style=\"font -weight: bold;text-align:center\">RAPPORT DETAILLE - " + mesh_root_name + " / " + pc_name + "</h1>";
            WriteText.WriteLine(str);
            str = "<h2 style =\"font -weight: bold;text-align:center\">Pas de grille voxelisation " + VoxelSize.ToString("0.00") + "</h2>";
            WriteText.WriteLine(str);
            str = "<h2 style =\"font -weight: bold;text-align:center\">Niveau de détail du scan " + GridSizePointCloudLOD.ToString("0.00") + "</h2>";
            WriteText.WriteLine(str);
            str = "<h2 style =\"font -weight: bold;text-align:center\">Distance max " + distance_max.ToString("0.00") + "</h2>";
            WriteText.WriteLine(str);
            str = "<ul>";
            WriteText.WriteLine(str);
            WriteNodeTohtmlFile(treeCoverage[0], WriteText);
            str = "</ul>";
            WriteText.WriteLine(str);
            str = "</body>";
            WriteText.WriteLine(str);
            str = "</html>";
            WriteText.WriteLine(str);
            WriteText.Flush();
            WriteText.Close();
        }

        /// <summary>
        /// Colour follows the inclusive thresholds: 33.00 is red, 50 is orange, and 66.5 is green.
        /// Children are written as a nested list inside the node's item.
        /// </summary>
        private void WriteNodeTohtmlFile(TreeCoverageNode node, StreamWriter htmlFile)
        {
            string str = "<li>";
            htmlFile.WriteLine(str);
            if (node.percentage <= ThresholdCoveragePbm)
            {
                str = "<font color=\"red\">" + node.name + " - " + node.percentage.ToString("0.00") + "%</font>";
            }
            else
            {
                if (node.percentage <= ThresholdCoverageAcceptable)
                {
                    str = "<font color=\"orange\">" + node.name + " - " + node.percentage.ToString("0.00") + "%</font>";
                }
                else
                {
                    str = "<font color=\"green\">" + node.name + " - " + node.percentage.ToString("0.00") + "%</font>";
                }
            }
            htmlFile.WriteLine(str);
            if (node.children.Count > 0)
            {
                str = "<ul>";
                htmlFile.WriteLine(str);
                for (int i = 0; i < node.children.Count; i++)
                {
                    TreeCoverageNode child = treeCoverage[node.children[i]];
                    WriteNodeTohtmlFile(child, htmlFile);
                }
                str = "</ul>";
                htmlFile.WriteLine(str);
            }
            str = "</li>";
            htmlFile.WriteLine(str);
        }
    }
}
