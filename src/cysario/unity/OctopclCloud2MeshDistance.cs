/*
 * Wraps a native cloud-to-mesh distance manager for edit mode and play mode. ImportMeshes clears
 * the manager and adds every active MeshFilter under mesh_root with its world position, rotation
 * and scale. ImportPointCloud hands over one point cloud, octree or octree server. Compute runs
 * ComputeDistance and then Report, which pulls the statistics into the public fields. The handle
 * is created in Awake, recreated by the import methods while it is zero, exposed read-only through
 * Manager and freed in OnDestroy.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace cysario.unity
{
	[ExecuteInEditMode]
	public class OctopclCloud2MeshDistance : MonoBehaviour
	{
		/// <summary>
		/// Native manager handle; zero means none exists, and Compute and ComputeDistance then do
		/// nothing.
		/// </summary>
		System.IntPtr manager;
		public System.IntPtr Manager { get { return manager; } }

		[SerializeField]
		public GameObject PointCloud;
		[SerializeField]
		public GameObject mesh_root;
		[SerializeField]
		public float GridSizePointCloudInterpolate = 0.1f;
		[SerializeField]
		public bool SignedDistance;
		[SerializeField]
		public bool Histogram;
		[SerializeField]
		public int nbHistogramClasses = 100;

		[HideInInspector]
		public float min;
		[HideInInspector]
		public float max;
		[HideInInspector]
		public float mean;
		[HideInInspector]
		public float variance;
		[HideInInspector]
		public float[] histo;

		/// <summary>
		/// Last cloud whose grid size was derived, so InitDefaultValues overwrites
		/// GridSizePointCloudInterpolate only when the assigned object changes.
		/// </summary>
		private GameObject PreviousPointCloud;

		public void Awake()
		{
			if (manager != System.IntPtr.Zero)
			{
				cysario.unity.octopcl.bindings.Cloud2MeshTool.delete_manager(manager);
			}
			// Seeding PreviousPointCloud keeps the serialized grid size until a different cloud is
			// assigned.
			manager = cysario.unity.octopcl.bindings.Cloud2MeshTool.create_manager();
			PreviousPointCloud = PointCloud;
		}

		public void OnDestroy()
		{
			if (manager != System.IntPtr.Zero)
			{
				cysario.unity.octopcl.bindings.Cloud2MeshTool.delete_manager(manager);
				// Zeroing the handle lets later imports create a new manager instead of reusing a
				// freed one.
				manager = System.IntPtr.Zero;
			}
		}

		public void InitDefaultValues()
		{
			if(PointCloud != null && PreviousPointCloud != PointCloud)
			{
				GridSizePointCloudInterpolate = GeometryUtils.getGridSize(PointCloud);
				PreviousPointCloud = PointCloud;
			}
		}

		public bool ImportMeshes()
		{
			// The manager is created before the mesh_root check, so even a call that returns false
			// leaves a live handle.
			if (manager == System.IntPtr.Zero)
				manager = cysario.unity.octopcl.bindings.Cloud2MeshTool.create_manager();

			if (mesh_root == null)
				return false;

			// Without an includeInactive argument, Unity returns only active MeshFilters,
			// including one on mesh_root itself.
			Component[] mefis = mesh_root.GetComponentsInChildren<MeshFilter>();
			MeshFilter[] mesh_filters = (MeshFilter[])mefis;
			// Clearing first makes each import replace the whole mesh set, so calling it twice
			// does not add the meshes twice.
			cysario.unity.octopcl.bindings.Cloud2MeshTool.clear(manager);
			foreach (MeshFilter mf in mesh_filters)
			{
				Mesh mesh = mf.sharedMesh;
				// World scale is passed alongside position and rotation because mesh vertices are
				// in local space.
				Vector3 scl = mf.gameObject.transform.lossyScale;

				// A mesh without normals is sent with IntPtr.Zero in place of the normals pointer.
				if (mesh.normals.Length > 0)
				{
					// Each array is pinned so its address stays valid during add_mesh and is freed
					// right after; the triangle count is the index count divided by three, so 36
					// indices give 12 triangles.
					GCHandle pinVertices = GCHandle.Alloc(mesh.vertices, GCHandleType.Pinned);
					GCHandle pinNormals = GCHandle.Alloc(mesh.normals, GCHandleType.Pinned);
					GCHandle pinTriangles = GCHandle.Alloc(mesh.triangles, GCHandleType.Pinned);
					Vector3 pos = mf.gameObject.transform.position;
					Quaternion rot = mf.gameObject.transform.rotation;
					cysario.unity.octopcl.bindings.Cloud2MeshTool.add_mesh(manager, mesh.vertexCount, pinVertices.AddrOfPinnedObject(), pinNormals.AddrOfPinnedObject(), mesh.triangles.Length / 3, pinTriangles.AddrOfPinnedObject(), pos.x, pos.y, pos.z, rot.x, rot.y, rot.z, rot.w, scl.x, scl.y, scl.z);
					pinVertices.Free();
					pinNormals.Free();
					pinTriangles.Free();
				}
				else
				{
					GCHandle pinVertices = GCHandle.Alloc(mesh.vertices, GCHandleType.Pinned);
					GCHandle pinTriangles = GCHandle.Alloc(mesh.triangles, GCHandleType.Pinned);
					Vector3 pos = mf.gameObject.transform.position;
					Quaternion rot = mf.gameObject.transform.rotation;
					cysario.unity.octopcl.bindings.Cloud2MeshTool.add_mesh(manager, mesh.vertexCount, pinVertices.AddrOfPinnedObject(), System.IntPtr.Zero, mesh.triangles.Length/3, pinTriangles.AddrOfPinnedObject(), pos.x, pos.y, pos.z, rot.x, rot.y, rot.z, rot.w, scl.x, scl.y, scl.z);
					pinVertices.Free();
					pinTriangles.Free();
				}
			}

			return true;
		}

		public bool ImportPointCloud()
		{
			if (PointCloud == null)
				return false;

			OctopclPointCloud pc = PointCloud.GetComponent<OctopclPointCloud>();
			OctopclTree ot = PointCloud.GetComponent<OctopclTree>();
			OctopclTreeServer ots = PointCloud.GetComponent<OctopclTreeServer>();

			if (manager == System.IntPtr.Zero)
				manager = cysario.unity.octopcl.bindings.Cloud2MeshTool.create_manager();

			// Same priority as the other component checks: point cloud, octree, then octree
			// server; an object with none of them fails the import.
			if(pc != null)
			{
				pc.ExportPointCloud();
				cysario.unity.octopcl.bindings.Cloud2MeshTool.setPointCloud(manager, pc.Manager);
			}
			else if(ot!=null)
			{
				ot.ExportAll();
				cysario.unity.octopcl.bindings.Cloud2MeshTool.setOctree(manager, ot.Manager);
			}
			else if(ots!=null)
			{
				if (ots.Manager == System.IntPtr.Zero)
				{
					Debug.Log("Point cloud is disabled !");
					return false;
				}
				cysario.unity.octopcl.bindings.Cloud2MeshTool.setOctreeServer(manager, ots.Manager);
			}
			else
				return false;

			return true;
		}

		/// <summary>
		/// Unlike the cloud-to-cloud tool, this returns silently when there is no manager instead
		/// of creating one.
		/// </summary>
		public void Compute()
		{
			if (manager == System.IntPtr.Zero)
				return;
			if (PointCloud == null)
				return;

			this.ComputeDistance();

			this.Report();
		}

		public void ComputeDistance()
		{
			if (manager == System.IntPtr.Zero)
				return;
			if (PointCloud == null)
				return;

			float t0 = Time.realtimeSinceStartup;

			// Passes the current grid size on every run, so changes apply at the next computation.
			cysario.unity.octopcl.bindings.Cloud2MeshTool.init(manager, GridSizePointCloudInterpolate);

			Vector3 pos1 = PointCloud.transform.position;
			Quaternion rot1 = PointCloud.transform.rotation;

			OctopclTreeServer ots = PointCloud.GetComponent<OctopclTreeServer>();
			if (ots != null)
			{
				// SignedDistance is forwarded to the native call together with the cloud's world
				// position and quaternion components.
				cysario.unity.octopcl.bindings.Cloud2MeshTool.distance(manager, ots.Manager, SignedDistance, pos1.x, pos1.y, pos1.z, rot1.x, rot1.y, rot1.z, rot1.w);
			}
			else
			{
				cysario.unity.octopcl.bindings.Cloud2MeshTool.distance(manager, System.IntPtr.Zero, SignedDistance, pos1.x, pos1.y, pos1.z, rot1.x, rot1.y, rot1.z, rot1.w);
			}
			
			float t1 = Time.realtimeSinceStartup;
			Debug.Log("Cloud to Mesh Distance computation time: " + (t1 - t0).ToString() + " s");

			OctopclFields fields = PointCloud.GetComponent<OctopclFields>();
			if (fields != null)
			{
				// Marks the Distance field as available on the cloud's OctopclFields component, if
				// it has one.
				fields.SetFieldAvailable(Field.Distance, true);
			}
		}

		/// <summary>
		/// Public here, so it can be called on its own after ComputeDistance to refresh min, max,
		/// mean, variance and histo.
		/// </summary>
		public void Report()
		{
			cysario.unity.octopcl.bindings.Cloud2MeshTool.report(manager, ref min, ref max, ref mean, ref variance);

			Debug.Log("distance min " + min);
			Debug.Log("distance max " + max);
			Debug.Log("mean distance " + mean);
			Debug.Log("variance " + variance);

			if (Histogram)
			{
				// A fresh array is pinned for the native write of nbHistogramClasses values, then
				// released before logging.
				histo = new float[nbHistogramClasses];
				GCHandle pinHisto = GCHandle.Alloc(histo, GCHandleType.Pinned);
				cysario.unity.octopcl.bindings.Cloud2MeshTool.histogram(manager, nbHistogramClasses, pinHisto.AddrOfPinnedObject());
				pinHisto.Free();

				Debug.Log("distance histogram");
				for (int i = 0; i < nbHistogramClasses; ++i)
				{
					Debug.Log(i.ToString() + " " + histo[i].ToString());
				}
			}
		}

		/// <summary>
		/// Returns 0 without a cloud, indistinguishable from a real zero distance; the grid size
		/// comes from GeometryUtils rather than GridSizePointCloudInterpolate.
		/// </summary>
		public float getDistance(Vector3 point)
		{
			if (PointCloud == null)
				return 0.0f;

			Vector3 pos = PointCloud.transform.position;
			Quaternion rot = PointCloud.transform.rotation;
			float gridSize = GeometryUtils.getGridSize(PointCloud);
			return cysario.unity.octopcl.bindings.Cloud2MeshTool.get_distance_at_point(manager, point.x, point.y, point.z, gridSize, pos.x, pos.y, pos.z, rot.x, rot.y, rot.z, rot.w);
		}
	}
}
