/*
 * Wraps a native point-cloud manager handle and mirrors the cloud it holds into a Unity mesh,
 * drawn as points on a child object. ImportPointCloud copies positions, optional normals, RGBA
 * colours and a scalar field out of the native side into the child mesh through pinned arrays.
 * ExportPointCloud goes the other way: it pushes the serialized mesh data into a manager that has
 * no cloud loaded. The colouring methods call ExportPointCloud first, then have the manager fill a
 * colour array that replaces the mesh colours. The handle is created in Initialize or Start, and
 * released on disable or destroy after the mesh colours are set back to the RGBA values.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;
using System.Runtime.InteropServices;
using System.Linq;
using cysario.unity;
using cysario.unity.octopcl.bindings;

namespace cysario.unity {
	[RequireComponent(typeof(OctopclSimpleAppearance))]
	[RequireComponent(typeof(OctopclFields))]
	public class OctopclPointCloud : MonoBehaviour 
	{

		[ShowOnly]
		[SerializeField]
		public string fileName = "";

		/// <summary>
		/// Read-only view of the native handle passed to every PointCloud call; zero means no
		/// manager exists.
		/// </summary>
		public nint Manager { get {return manager;} }
		/// <summary>
		/// Zero until createManager succeeds, and zero again after destroyManager.
		/// </summary>
		nint manager = System.IntPtr.Zero;

		[SerializeField]
		[HideInInspector]
		public Material material = null;

		[SerializeField]
		[ShowOnly]
		public uint pointCount = 0;

		/// <summary>
		/// Per-point scalars copied from the manager in buildPointCloudMesh. They are serialized so
		/// ExportPointCloud can hand them to a new manager once the old handle is gone.
		/// </summary>
		[SerializeField][HideInInspector]
		private float[] scalar_field;

		/// <summary>
		/// Child object whose mesh holds the cloud; ExportPointCloud reads its data from here.
		/// </summary>
		[SerializeField][HideInInspector]
		private GameObject pc_go;

		#region Manager management
		nint createManager()
		{
			return PointCloud.create_manager();
		}

		/// <summary>
		/// Deletes only a non-zero handle and then zeroes it, so a second call (OnDisable followed
		/// by OnDestroy) does not delete the same handle twice.
		/// </summary>
		void destroyManager()
		{
			if (validManager()) {
				PointCloud.delete_manager(Manager);
			}
			manager = System.IntPtr.Zero;
		}

		bool validManager()
		{
			return manager != System.IntPtr.Zero;
		}
		#endregion


		/// <summary>
		/// On failure, reads the native error text as an ANSI string from the returned pointer,
		/// logs it and deactivates the whole GameObject.
		/// </summary>
		private void checkLicence()
		{
			if(!Licence.check_licence()) {
				string error = Marshal.PtrToStringAnsi(Licence.get_error_msg());
				Debug.LogError("Octopcl : Error creating manager : '" + error +  "'");				
				this.gameObject.SetActive(false); 
			}
			else {
				Debug.Log("Licence check successful");
			}
		}

		public void Clear()
		{

		}


		public GameObject get_pc_go()
		{
			return pc_go;
		}

		#region Tree Information
		/// <summary>
		/// Returns the bounds recomputed at the end of buildPointCloudMesh. If the child has no
		/// MeshFilter it returns an empty Bounds with zero centre and size. pc_go must exist.
		/// </summary>
		public Bounds bounds()
		{
			if (pc_go.GetComponent<MeshFilter>() != null)
			{
				return pc_go.GetComponent<MeshFilter>().sharedMesh.bounds;
			}

			return new Bounds();
		}

		#endregion
		#region init

		/// <summary>
		/// The material is taken from the appearance component before any import, because
		/// createPointCloudObject assigns this.material to the new renderer. Any existing manager
		/// is replaced, and false means the native side returned a zero handle.
		/// </summary>
		public bool Initialize()
		{
			Clear();

			material = this.gameObject.GetComponent<OctopclAbstractAppearance>().material;

			destroyManager();
			manager = createManager();
			if (!validManager()) 
			{
				return false;                    
			}

			return true;
		}
		#endregion

		public bool HasDistanceField()
		{
			nint manager = Manager;
			return PointCloud.has_distance_field(manager);
		}

		public bool HasAmbientField()
		{
			// Ambient occlusion is computed only on octrees, so a plain cloud never holds the field.
			return false;
		}

		/// <summary>
		/// Replaces the child with a fresh one at identity local transform, so the native
		/// coordinates end up in this object's local space. pointCount is read only after the mesh
		/// is filled.
		/// </summary>
		public void ImportPointCloud()
		{
			if(pc_go != null) {
				DestroyImmediate(pc_go);
			}

			pc_go = createPointCloudObject("pc");
			pc_go.transform.parent = this.transform;
			pc_go.transform.localPosition = Vector3.zero;
			pc_go.transform.localRotation = Quaternion.identity;
			pc_go.transform.localScale = Vector3.one;

			buildPointCloudMesh(ref pc_go);

			pointCount = PointCloud.get_size(Manager);
		}

		/// <summary>
		/// Every call gets a new Mesh, and shadows are turned off on the renderer.
		/// </summary>
		GameObject createPointCloudObject(string name)
		{
			GameObject result = new GameObject(name);
			var filter = result.AddComponent<MeshFilter>();
			filter.sharedMesh = new Mesh();

			MeshRenderer renderer = result.AddComponent<MeshRenderer>();
			renderer.receiveShadows = false;
			renderer.shadowCastingMode = ShadowCastingMode.Off;
			renderer.sharedMaterial = this.material;
			return result;
		}

		/// <summary>
		/// Every array is sized from get_size, because the native side writes that many elements
		/// into the pinned memory. Pinning keeps the GC from moving an array while native code
		/// writes into it, and each handle is freed right after its call.
		/// </summary>
		void buildPointCloudMesh(ref GameObject go)
		{

			var mesh = go.GetComponent<MeshFilter>().sharedMesh;
			mesh.Clear();

			uint pc_lenght = PointCloud.get_size(Manager);
			// For example, 100000 points need indices up to 99999, which do not fit 16-bit
			// indices.
			if(pc_lenght >= 65534) { // max value for uin16
				mesh.indexFormat = IndexFormat.UInt32;
			}

			Vector3[] vertices = new Vector3[pc_lenght];
			GCHandle pinnedVertices = GCHandle.Alloc(vertices, GCHandleType.Pinned);
			PointCloud.get_points(Manager, pinnedVertices.AddrOfPinnedObject());
			pinnedVertices.Free();

			mesh.vertices = vertices;



			// Without native normals, mesh.normals stays empty, which ExportPointCloud's length
			// check relies on.
			if (PointCloud.has_normals(Manager))
			{
				Vector3[] normals = new Vector3[pc_lenght];
				GCHandle pinnedNormals = GCHandle.Alloc(normals, GCHandleType.Pinned);
				PointCloud.get_normals(Manager,  pinnedNormals.AddrOfPinnedObject());
				pinnedNormals.Free();
				mesh.normals = normals;
			}

			Color32[] colors = new Color32[pc_lenght];
			GCHandle pinnedColors = GCHandle.Alloc(colors, GCHandleType.Pinned);
			PointCloud.get_RGBA32(Manager,  pinnedColors.AddrOfPinnedObject());
			pinnedColors.Free();
			mesh.colors32 = colors;

			// The min and max are written straight into the OctopclFields component by ref, and
			// its field is set to Color to match the colours just loaded.
			scalar_field = new float[pc_lenght];
			var pinnedScalars = GCHandle.Alloc(scalar_field, GCHandleType.Pinned);
			PointCloud.get_scalarfield(Manager, pinnedScalars.AddrOfPinnedObject());
			pinnedScalars.Free();
			OctopclFields fields = GetComponent<OctopclFields>();
			fields.field = Field.Color;
			PointCloud.get_scalarfield_min_max(Manager, ref fields._min_scalar, ref fields._max_scalar);


			// Index i draws vertex i as one point; for example, 3 points give indices 0, 1, 2.
			// Bounds are recomputed after the vertices are set.
			int[] indices = Enumerable.Range(0, (int)pc_lenght).ToArray();
			mesh.SetIndices(indices, MeshTopology.Points, 0);
			mesh.RecalculateBounds();
		}

		#region Color
		/// <summary>
		/// ExportPointCloud runs first so the manager holds the cloud. The method then fills an
		/// array of get_size colours from the native RGBA values and assigns it to the mesh. It
		/// does nothing when there is no child object.
		/// </summary>
		public void GetColors(Field f)
		{
			ExportPointCloud();
			if (pc_go == null) {
				return;
			}

			var mesh = pc_go.GetComponent<MeshFilter>().sharedMesh;
			Color32[] colors = new Color32[PointCloud.get_size(Manager)];

			var colorHandle = GCHandle.Alloc(colors, GCHandleType.Pinned);
			switch(f)
			{
				case Field.Color:
					PointCloud.get_RGBA32(Manager, colorHandle.AddrOfPinnedObject ());
					break;
				case Field.Ambient:
					break;
			}

			PointCloud.get_RGBA32(Manager, colorHandle.AddrOfPinnedObject ());
			colorHandle.Free();
			mesh.colors32 = colors;
		}

		/// <summary>
		/// Packs each colour stop into four floats: position, r, g, b. Two stops give
		/// [p0,r0,g0,b0,p1,r1,g1,b1]. nbColorPos must not exceed colorPos.Length. The native side
		/// then writes one colour per point from its distance value, using min_distance and
		/// max_distance.
		/// </summary>
		public void GetDistanceColors(float min_distance, float max_distance, bool limited_colormap, int nbColorPos, ColorPos[] colorPos)
		{
			ExportPointCloud();

			var mesh = pc_go.GetComponent<MeshFilter>().sharedMesh;
			uint pc_lenght = PointCloud.get_size(Manager);

			if(pc_lenght >= 65534) { // max value for uin16
				mesh.indexFormat = IndexFormat.UInt32;
			}

			Color32[] colors = new Color32[pc_lenght];

			var handle_colors = GCHandle.Alloc(colors, GCHandleType.Pinned);
			float[] custom_colormap = new float[4 * nbColorPos];
			int i = 0;
			for(int t = 0; t < nbColorPos; ++t)
			{
				custom_colormap[i] = colorPos[t].position;
				custom_colormap[i+1] = colorPos[t].color.r;
				custom_colormap[i+2] = colorPos[t].color.g;
				custom_colormap[i+3] = colorPos[t].color.b;
				i+=4;
			}

			var handle_colormap = GCHandle.Alloc(custom_colormap, GCHandleType.Pinned);
			PointCloud.get_distanceCustomRGBA32(Manager, min_distance, max_distance, limited_colormap, nbColorPos, handle_colormap.AddrOfPinnedObject (), handle_colors.AddrOfPinnedObject ());
			handle_colormap.Free();
			handle_colors.Free();
			mesh.colors32 = colors;
		}

		/// <summary>
		/// Uses a built-in colormap, passed to the native side as the enum's integer value.
		/// </summary>
		public void GetDistanceColors(float min_distance, float max_distance, bool limited_colormap, COLORMAP colormap)
		{
			ExportPointCloud();
			var mesh = pc_go.GetComponent<MeshFilter>().sharedMesh;
			Color32[] colors = new Color32[PointCloud.get_size(Manager)];
			var colorHandle = GCHandle.Alloc(colors, GCHandleType.Pinned);
			PointCloud.get_distanceRGBA32(Manager, (int)colormap,  min_distance, max_distance, limited_colormap, colorHandle.AddrOfPinnedObject ());
			colorHandle.Free();
			mesh.colors32 = colors;
		}

		/// <summary>
		/// The native side maps each point's scalar within min_scalar to max_scalar to a colour.
		/// </summary>
		public void GetScalarColors(float min_scalar, float max_scalar)
		{
			ExportPointCloud();
			var mesh = pc_go.GetComponent<MeshFilter>().sharedMesh;
			Color32[] colors = new Color32[PointCloud.get_size(Manager)];
			var colorHandle = GCHandle.Alloc(colors, GCHandleType.Pinned);
			PointCloud.get_scalarRGBA32(Manager, min_scalar, max_scalar, colorHandle.AddrOfPinnedObject());
			colorHandle.Free();
			mesh.colors32 = colors;
		}

		#endregion

		/// <summary>
		/// Does nothing without a child object. A manager is created if none exists, and the import
		/// runs only when the manager reports no cloud, so repeated calls cost one native query.
		/// Vertices, colours and scalar_field are passed with the vertex count. Normals are sent
		/// separately, and only when the mesh has one per vertex.
		/// </summary>
		public void ExportPointCloud() 
		{
			if (pc_go == null) {
				return;
			}

			if (!validManager())
			{
				manager = createManager();
			}

			if (!PointCloud.is_istantiated(Manager)) {
				var mesh = pc_go.GetComponent<MeshFilter>().sharedMesh;
				var points = GCHandle.Alloc(mesh.vertices, GCHandleType.Pinned);
				var colors = GCHandle.Alloc(mesh.colors32, GCHandleType.Pinned);
				var scalars = GCHandle.Alloc(scalar_field, GCHandleType.Pinned);
				PointCloud.import_pc(Manager, (uint)mesh.vertices.Length, points.AddrOfPinnedObject(), colors.AddrOfPinnedObject (), scalars.AddrOfPinnedObject ());
				points.Free();
				colors.Free();
				scalars.Free();
				if(mesh.normals.Length == mesh.vertices.Length) {
					var normals = GCHandle.Alloc(mesh.normals, GCHandleType.Pinned);
					PointCloud.import_normals(Manager, (uint)mesh.normals.Length, normals.AddrOfPinnedObject ());
					normals.Free();
				}

			}
		}

		#region Events

		/// <summary>
		/// GetColors runs ExportPointCloud, which may create a manager, so destroyManager comes
		/// after it and releases that handle.
		/// </summary>
		void OnDestroy()
		{
			GetColors(Field.Color);
			destroyManager();
		}

		void Awake()
		{
			checkLicence();
		}

		/// <summary>
		/// Stops if no handle could be created; otherwise it loads the native side from the
		/// serialized mesh.
		/// </summary>
		void Start()
		{
			if(!validManager()) {
				manager = createManager();
			}
			if (!validManager()) {            
				return;                    
			}
			ExportPointCloud();
		}

		void Update()
		{
		}

		/// <summary>
		/// Same steps as OnDestroy. The handle is zeroed here, so a later OnDestroy starts again
		/// from no manager.
		/// </summary>
		void OnDisable()
		{
			GetColors(Field.Color);
			destroyManager();
		}

		#endregion



	}

}
