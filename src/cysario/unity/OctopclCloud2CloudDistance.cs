/*
 * Wraps a native cloud-to-cloud distance manager so it works in edit mode as well as play mode.
 * Awake creates the native handle. ImportPointCloud1 and ImportPointCloud2 hand each GameObject's
 * point cloud, octree or octree server to that handle in slot 0 or 1. Compute initialises the
 * manager with both grid sizes, runs the distance pass with both objects' world positions and
 * rotations, then copies the statistics back into the public fields. The handle is recreated on
 * demand while it is zero and is freed in OnDestroy, and Compute reads PointCloud1 and PointCloud2
 * without null checks, so both must be assigned first.
 */
using UnityEngine;
using System.Runtime.InteropServices;

namespace cysario.unity
{
	[ExecuteInEditMode]
	public class OctopclCloud2CloudDistance : MonoBehaviour
	{
		[SerializeField]
		public GameObject PointCloud1;
		[SerializeField]
		public GameObject PointCloud2;
		[SerializeField]
		public float GridSizePointCloud1LOD = 0.1f;
		[SerializeField]
		public float GridSizePointCloud2Interpolate = 0.1f;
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
		/// Native manager handle; IntPtr.Zero means no manager currently exists.
		/// </summary>
		private System.IntPtr distance_manager;
		/// <summary>
		/// Last object whose grid size was derived, so InitDefaultValues replaces the grid size
		/// only when a different cloud is assigned.
		/// </summary>
		private GameObject PreviousPointCloud1;
		private GameObject PreviousPointCloud2;

		public void Awake()
		{
			// Deletes any existing handle before creating a new one, so the previous native object
			// is not left without an owner.
			if (distance_manager != System.IntPtr.Zero)
			{
				cysario.unity.octopcl.bindings.Cloud2CloudTool.delete_manager(distance_manager);
			}
			distance_manager = cysario.unity.octopcl.bindings.Cloud2CloudTool.create_manager();
			// Seeding these with the current assignments keeps the serialized grid sizes until the
			// user assigns a different cloud.
			PreviousPointCloud1 = PointCloud1;
			PreviousPointCloud2 = PointCloud2;
		}

		public void OnDestroy()
		{
			if (distance_manager != System.IntPtr.Zero)
			{
				cysario.unity.octopcl.bindings.Cloud2CloudTool.delete_manager(distance_manager);
				// Resetting to zero lets the on-demand creation in the import and compute methods
				// build a new manager instead of reusing a freed handle.
				distance_manager = System.IntPtr.Zero;
			}
		}

		public void InitDefaultValues()
		{
			// Assigning a new cloud overwrites GridSizePointCloud1LOD with
			// GeometryUtils.getGridSize of that cloud; reassigning the same object keeps a
			// hand-edited value, and clearing the field to null leaves both unchanged.
			if(PointCloud1 != null && PreviousPointCloud1 != PointCloud1)
			{
				GridSizePointCloud1LOD = GeometryUtils.getGridSize(PointCloud1);
				PreviousPointCloud1 = PointCloud1;
			}
			if(PointCloud2 != null && PreviousPointCloud2 != PointCloud2)
			{
				GridSizePointCloud2Interpolate = GeometryUtils.getGridSize(PointCloud2);
				PreviousPointCloud2 = PointCloud2;
			}
		}

		public bool ImportPointCloud1()
		{
			if (PointCloud1 == null)
				return false;

			// The first component found wins, checked in the order point cloud, octree, then
			// octree server; an object with none of them makes the import return false.
			OctopclPointCloud pc = PointCloud1.GetComponent<OctopclPointCloud>();
			OctopclTree ot = PointCloud1.GetComponent<OctopclTree>();
			OctopclTreeServer ots = PointCloud1.GetComponent<OctopclTreeServer>();

			if(distance_manager == System.IntPtr.Zero)
				distance_manager = cysario.unity.octopcl.bindings.Cloud2CloudTool.create_manager();

			if(pc != null)
			{
				// The cloud is exported before its Manager handle is passed; the final argument 0
				// selects the first slot, where ImportPointCloud2 uses 1.
				pc.ExportPointCloud();
				cysario.unity.octopcl.bindings.Cloud2CloudTool.setPointCloud(distance_manager, pc.Manager, 0);
			}
			else if(ot!=null)
			{
				ot.ExportAll();
				cysario.unity.octopcl.bindings.Cloud2CloudTool.setOctree(distance_manager, ot.Manager, 0);
			}
			else if(ots!=null)
			{
				// An octree server with a zero Manager is reported as disabled, and the import
				// fails without touching the distance manager.
				if (ots.Manager == System.IntPtr.Zero)
				{
					Debug.Log("Point cloud 1 is disabled !");
					return false;
				}
				cysario.unity.octopcl.bindings.Cloud2CloudTool.setOctreeServer(distance_manager, ots.Manager, 0);
			}			
			else
				return false;

			return true;
		}

		public bool ImportPointCloud2()
		{
			if ( PointCloud2 == null )
				return false;

			OctopclPointCloud pc = PointCloud2.GetComponent<OctopclPointCloud>();
			OctopclTree ot = PointCloud2.GetComponent<OctopclTree>();
			OctopclTreeServer ots = PointCloud2.GetComponent<OctopclTreeServer>();

			if (distance_manager == System.IntPtr.Zero)
				distance_manager = cysario.unity.octopcl.bindings.Cloud2CloudTool.create_manager();

			if(pc != null)
			{
				pc.ExportPointCloud();
				cysario.unity.octopcl.bindings.Cloud2CloudTool.setPointCloud(distance_manager, pc.Manager, 1);
			}
			else if(ot!=null)
			{
				ot.ExportAll();
				cysario.unity.octopcl.bindings.Cloud2CloudTool.setOctree(distance_manager, ot.Manager, 1);
			}
			else if (ots != null)
			{
				if (ots.Manager == System.IntPtr.Zero)
				{
					Debug.Log("Point cloud 2 is disabled !");
					return false;
				}
				cysario.unity.octopcl.bindings.Cloud2CloudTool.setOctreeServer(distance_manager, ots.Manager, 1);
			}
			else
				return false;

			return true;
		}

		public void Compute()
		{
			if (distance_manager == System.IntPtr.Zero)
				distance_manager = cysario.unity.octopcl.bindings.Cloud2CloudTool.create_manager();
		
			float t0=Time.realtimeSinceStartup;
			// Both grid sizes are passed on every run, so edits to them take effect at the next
			// Compute.
			cysario.unity.octopcl.bindings.Cloud2CloudTool.init(distance_manager, GridSizePointCloud1LOD, GridSizePointCloud2Interpolate);
			Vector3 pos1 = PointCloud1.transform.position;
			Quaternion rot1 = PointCloud1.transform.rotation;
			Vector3 pos2 = PointCloud2.transform.position;
			Quaternion rot2 = PointCloud2.transform.rotation;
			// Only PointCloud2's octree server handle is forwarded, and IntPtr.Zero otherwise;
			// rotations go across as raw quaternion components x, y, z, w.
			OctopclTreeServer ots = PointCloud2.GetComponent<OctopclTreeServer>();
			if(ots!=null)
			{
				cysario.unity.octopcl.bindings.Cloud2CloudTool.distance(distance_manager,
					ots.Manager,pos1.x, pos1.y, pos1.z, rot1.x, rot1.y, rot1.z, rot1.w,pos2.x, pos2.y, pos2.z, rot2.x, rot2.y, rot2.z, rot2.w);
			}
			else
			{
				cysario.unity.octopcl.bindings.Cloud2CloudTool.distance(distance_manager,
					System.IntPtr.Zero, pos1.x, pos1.y, pos1.z, rot1.x, rot1.y, rot1.z, rot1.w, pos2.x, pos2.y, pos2.z, rot2.x, rot2.y, rot2.z, rot2.w);
			}
			float t1=Time.realtimeSinceStartup;
			Debug.Log("Cloud to Cloud Distance computation time: "+(t1-t0).ToString()+" s");

			// Overwrites min, max, mean, variance and, when enabled, histo.
			this.Report();

			// Marks the Distance field as available on PointCloud2 when it carries an
			// OctopclFields component.
			OctopclFields fields = PointCloud2.GetComponent<OctopclFields>();
			if(fields != null)
			{
				fields.SetFieldAvailable(Field.Distance, true);
			}	
		}

		/// <summary>
		/// The native call writes the result through the ref argument from whatever state the
		/// manager holds, so it belongs after Compute.
		/// </summary>
		public void PercentagePointsDistanceBelowThreshold(float distanceThreshold, ref float percentage)
		{
			cysario.unity.octopcl.bindings.Cloud2CloudTool.percentage_points_distance_below_threshold(distance_manager, distanceThreshold, ref percentage);
		}

		void Report()
		{
			cysario.unity.octopcl.bindings.Cloud2CloudTool.report(distance_manager, ref min, ref max, ref mean, ref variance);

			Debug.Log("distance min " + min);
			Debug.Log("distance max " + max);
			Debug.Log("mean distance " + mean);
			Debug.Log("variance " + variance);

			if (Histogram)
			{
				// A new array is allocated on every report and pinned so the garbage collector
				// cannot move it while native code writes nbHistogramClasses floats; with 100
				// classes, 100 lines of "index value" are logged.
				histo = new float[nbHistogramClasses];
				GCHandle pinHisto = GCHandle.Alloc(histo, GCHandleType.Pinned);
				cysario.unity.octopcl.bindings.Cloud2CloudTool.histogram(distance_manager, nbHistogramClasses, pinHisto.AddrOfPinnedObject());
				pinHisto.Free();

				Debug.Log("distance histogram");
				for (int i = 0; i < nbHistogramClasses; ++i)
				{
					Debug.Log(i.ToString() + " " + histo[i].ToString());
				}
			}
		}

		/// <summary>
		/// Returns 0 when PointCloud2 is unassigned. The grid size is recomputed from PointCloud2
		/// on each call instead of using GridSizePointCloud2Interpolate.
		/// </summary>
		public float getDistance(Vector3 point)
		{
			if (PointCloud2 == null)
				return 0.0f;

			Vector3 pos2 = PointCloud2.transform.position;
			Quaternion rot2 = PointCloud2.transform.rotation;
			float gridSize = GeometryUtils.getGridSize(PointCloud2);
			return cysario.unity.octopcl.bindings.Cloud2CloudTool.get_distance_at_point(distance_manager, point.x, point.y, point.z, gridSize, pos2.x, pos2.y, pos2.z, rot2.x, rot2.y, rot2.z, rot2.w);
		}
	}
}
