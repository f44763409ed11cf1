/*
 * Declares P/Invoke entry points into the native "octopclrecon" library, each mapped by EntryPoint
 * to an octopclrecon_ export. Every call takes an opaque manager handle. The meshing component
 * creates the handle, feeds it a point cloud or octree, runs one meshing function, reads the
 * counts, then fills buffers it has pinned.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace cysario.unity.octopclrecon.bindings {
	public class OctopclRecon {
		#region Manager Interface

		/// <summary>
		/// Returns an opaque handle; callers treat IntPtr.Zero as no manager and release it with
		/// delete_recon_manager.
		/// </summary>
		[DllImport("octopclrecon", EntryPoint = "octopclrecon_create_recon_manager")]
		public static extern IntPtr create_recon_manager();

		[DllImport("octopclrecon", EntryPoint = "octopclrecon_delete_recon_manager")]
		public static extern void delete_recon_manager(IntPtr manager);

		[DllImport("octopclrecon", EntryPoint = "octopclrecon_set_pointcloud")]
		public static extern void set_point_cloud(IntPtr manager, IntPtr pointcloud_manager);

		[DllImport("octopclrecon", EntryPoint = "octopclrecon_set_octree")]
		public static extern void set_octree(IntPtr manager, IntPtr octree_manager, float resolution);

		[DllImport("octopclrecon", EntryPoint = "octopclrecon_set_octree_server")]
		public static extern void set_octree_server(IntPtr manager, IntPtr octree_server_manager, float resolution);

		#endregion

		#region Meshing Interface
		[DllImport("octopclrecon", EntryPoint = "octopclrecon_fssr_meshing")]
		public static extern bool fssr_meshing(IntPtr recon_manager, float step_angle_or_scale);

		/// <summary>
		/// The bool return uses default marshaling; a false result makes the caller log a failure
		/// and skip the mesh import.
		/// </summary>
		[DllImport("octopclrecon", EntryPoint = "octopclrecon_poisson_meshing")]
		public static extern bool poisson_meshing(IntPtr recon_manager, int depth, float relativeDensity);
		#endregion

		#region Import Mesh
		[DllImport("octopclrecon", EntryPoint = "octopclrecon_get_nb_vertex")]
		public static extern uint get_nb_vertex(IntPtr manager);

		/// <summary>
		/// The vertices pointer must address a pinned buffer of get_nb_vertex Vector3 values, which
		/// is three floats each.
		/// </summary>
		[DllImport("octopclrecon", EntryPoint = "octopclrecon_get_mesh_vertices")]
		public static extern void get_mesh_vertices(IntPtr manager, IntPtr vertices);

		[DllImport("octopclrecon", EntryPoint = "octopclrecon_get_nb_triangles")]
		public static extern uint get_nb_triangles(IntPtr manager);

		/// <summary>
		/// The triangles buffer holds three ints per triangle, so 100 triangles need 300 indices.
		/// </summary>
		[DllImport("octopclrecon", EntryPoint = "octopclrecon_get_mesh_triangles")]
		public static extern void get_mesh_triangles(IntPtr manager, IntPtr triangles);
		#endregion

	}
}
