using UnityEngine;
using cysario.unity.octopclrecon.bindings;

namespace cysario.unity {
	/// <summary>
	/// Meshing Point Cloud
	/// </summary>
	public class OctopclMeshing : MonoBehaviour {
		/// <summary>
		/// Point Cloud : Not processed, Local (Data is on GPU), or Server (Data is on CPU)
		/// </summary>
		[SerializeField]
		public GameObject PointCloud;

		/// <summary>
		/// Meshing Methods.
		/// </summary>
		public enum MeshingMethod {
			Poisson,
			FSSR
		}

		/// <summary>
		/// Meshing Method.
		/// </summary>
		[SerializeField]
		public MeshingMethod Method;

		/// <summary>
		/// Octree Resolution
		/// Estimation of the smallest voxel size in the Octree
		/// </summary>
		[SerializeField]
		public float OctreeMaxResolution = 0.1f;


		/// <summary>
		/// Store the last point cloud used for meshing.
		/// It may be interesting to recompute Octree Resolution if this previous value change.
		/// </summary>
		protected GameObject PreviousPointCloud;

		/// <summary>
		/// Constructor
		/// </summary>
		public void Awake() {
			// create meshing
			if (recon_manager != System.IntPtr.Zero) {
				// Awake releases any manager that already exists before creating a new one, so one
				// component never holds two native managers.
				OctopclRecon.delete_recon_manager(recon_manager);
			}
			recon_manager = OctopclRecon.create_recon_manager();
			// Recording the current cloud here means InitDefaultValues only recomputes the
			// resolution once a different cloud is assigned.
			PreviousPointCloud = PointCloud;
		}

		public void OnDestroy() {
			if (recon_manager != System.IntPtr.Zero) {
				// The pointer is reset to zero so a later call recreates the manager instead of
				// using a deleted one.
				OctopclRecon.delete_recon_manager(recon_manager);
				recon_manager = System.IntPtr.Zero;
			}
		}

		/// <summary>
		/// Set Default values.
		/// </summary>
		public void InitDefaultValues() {
			if( PointCloud != null ) {
				if( PreviousPointCloud != PointCloud ) {
					// The resolution is derived from the cloud only when the cloud changes, so a
					// value edited by hand survives repeated calls with the same cloud.
					OctreeMaxResolution = GeometryUtils.getGridSize(PointCloud);
					PreviousPointCloud = PointCloud;
				}
			}
		}

		/// <summary>
		/// Initialize the link with the point cloud.
		/// This function allow to create a link between the meshing plugin and the Unity GameObject given by PointCloud.
		/// With the help of the component OctopclPointCloud, OctopclTree or OctopclTreeServer, we take the manager to get all
		/// points of the point cloud.
		/// </summary>
		public bool ImportPointCloud() {
			if (PointCloud == null)
				return false;

			// The manager is recreated lazily in case OnDestroy has already run or Awake was
			// skipped.
			if (recon_manager == System.IntPtr.Zero) {
				recon_manager = OctopclRecon.create_recon_manager();
			}

			// attempt to get various possible types of point clouds
			OctopclPointCloud pc_source = PointCloud.GetComponent<OctopclPointCloud>();
			// The components are checked in a fixed order, and the first one found decides the
			// source; only the two tree kinds use OctreeMaxResolution.
			OctopclTree pc_local_destination = PointCloud.GetComponent<OctopclTree>();
			OctopclTreeServer pc_server_destination = PointCloud.GetComponent<OctopclTreeServer>();

			// extract points and create mesh
			if (pc_source != null) {
				pc_source.ExportPointCloud();
				OctopclRecon.set_point_cloud(recon_manager, pc_source.Manager);
			}
			else if(pc_local_destination != null) {
				pc_local_destination.ExportAll();
				OctopclRecon.set_octree(recon_manager, ((OctopclAbstractTree)pc_local_destination).Manager, OctreeMaxResolution);
			}
			else if (pc_server_destination != null) {
				// A server tree with a zero manager has no data to give, so the import stops and
				// reports failure.
				if (((OctopclAbstractTree)pc_server_destination).Manager == System.IntPtr.Zero)	{
					Debug.Log("Point cloud 1 is disabled !");
					return false;
				}
				OctopclRecon.set_octree_server(recon_manager, ((OctopclAbstractTree)pc_server_destination).Manager, OctreeMaxResolution);
			}
			else {
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Load mesh vertices and triangles.
		/// This function load all the mesh data generated into Unity Std buffer.
		/// And, we want to display the mesh, we create a new Unity GameObject.
		/// </summary>
		/// <param name="PrimitiveMesh">Mesh data.</param>
		protected void getMesh(ref Mesh PrimitiveMesh) {
			// get vertices
			uint nb_vertices = OctopclRecon.get_nb_vertex(recon_manager);

			// The native call writes nb_vertices Vector3 values straight into this array, so it is
			// sized exactly from the count and pinned so the GC cannot move it during the write.
			Vector3[] vertices = new Vector3[nb_vertices];
			System.Runtime.InteropServices.GCHandle p_vertices = System.Runtime.InteropServices.GCHandle.Alloc(vertices, System.Runtime.InteropServices.GCHandleType.Pinned);
			OctopclRecon.get_mesh_vertices(recon_manager, p_vertices.AddrOfPinnedObject());
			// The handle is freed right after the copy; the array stays valid as a managed object
			// and is then handed to the mesh.
			p_vertices.Free();

			// Unity's default 16-bit index buffer can address only 65535 vertices, so larger
			// meshes switch to 32-bit indices; for example 70000 vertices need UInt32.
			if (vertices.Length >= 65534) {
				PrimitiveMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
			}
			PrimitiveMesh.vertices = vertices;

			// get triangles
			uint nb_triangles = OctopclRecon.get_nb_triangles(recon_manager);
			// Each triangle is three vertex indices, so 1000 triangles fill an array of 3000 ints.
			int[] triangles = new int[nb_triangles * 3];
			System.Runtime.InteropServices.GCHandle p_triangles = System.Runtime.InteropServices.GCHandle.Alloc(triangles, System.Runtime.InteropServices.GCHandleType.Pinned);
			OctopclRecon.get_mesh_triangles(recon_manager, p_triangles.AddrOfPinnedObject());
			p_triangles.Free();
			PrimitiveMesh.triangles = triangles;
			// Bounds are recomputed after vertices and triangles are set so that culling uses the
			// new extent.
			PrimitiveMesh.RecalculateBounds();

			GameObject pc_go = new GameObject(PrimitiveMesh.name);
			pc_go.transform.localPosition = Vector3.zero;
			pc_go.transform.localRotation = Quaternion.identity;
			pc_go.transform.localScale = Vector3.one;
			pc_go.AddComponent<MeshFilter>().sharedMesh = PrimitiveMesh;

			MeshRenderer mr = pc_go.AddComponent<MeshRenderer>();
			// The material is created fresh for every meshed object, and the shader must be
			// included in the build for Shader.Find to locate it.
			mr.sharedMaterial = new Material(Shader.Find("Custom/DoubleSidedSurfaceShader"));
			mr.sharedMaterial.color = new Color32(0, 128, 255, 255);

			Debug.Log("Number triangles " + nb_triangles.ToString());
			Debug.Log("Number vertices " + nb_vertices.ToString());
		}

		/// <summary>
		/// Apply Meshing.
		/// </summary>
		public void Compute() {
			// create meshing
			if (recon_manager == System.IntPtr.Zero) {
				recon_manager = OctopclRecon.create_recon_manager();
			}

			float time_b = Time.realtimeSinceStartup;
			bool res = false;

			// Only the parameters of the selected method reach the native library; the others are
			// ignored.
			switch (Method) {
				case MeshingMethod.Poisson:
					res = OctopclRecon.poisson_meshing(recon_manager, _Depth, _RelativeDensity);
					break;
				case MeshingMethod.FSSR:
					res = OctopclRecon.fssr_meshing(recon_manager, _StepAngleORScale);
					break;
				default:
					break;
			}

			// When res is false, no mesh object is created, and whatever the native manager holds
			// is left untouched.
			if (res) {
				Debug.Log("Meshing : " + (Time.realtimeSinceStartup - time_b).ToString() + " s");

				// import mesh
				Mesh mesh = new Mesh();
				mesh.name = "pc_meshed";

				getMesh(ref mesh);
			}
			else {
				Debug.Log("Meshing failed !");
			}
		}

		/// <summary>
		/// Poisson Meshing Parameter : Octree depth
		/// </summary>
		[SerializeField]
		[HideInInspector] // avoid to use this value, must be used for debug
		public int _Depth = 8;

		/// <summary>
		/// Poisson Meshing Parameter : Relative density.
		/// Use to remove triangle based on density
		/// </summary>
		[SerializeField]
		[HideInInspector] // avoid to use this value, must be used for debug
		public float _RelativeDensity = 0.8f;

		/// <summary>
		/// FSSR Meshing Parameter : Step angle between consecutive Sigma.
		/// </summary>
		[SerializeField]
		[HideInInspector] // avoid to use this value, must be used for debug
		public float _StepAngleORScale = 0.01f;

		/// <summary>
		/// Pointer to the manager.
		/// </summary>
		protected System.IntPtr recon_manager = System.IntPtr.Zero;
	}
}
