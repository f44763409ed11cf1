/*
 * Tints the meshes of each monitored body with a collision colour while the monitor reports
 * colliders touching it, and restores their original colours otherwise. It also draws a small
 * instanced sphere at every contact point, every frame. Start takes a snapshot of the renderers
 * and colours under each entry of monitor.bodies, so these lists line up index for index with
 * those bodies and with monitor.BodyColliders. Bodies added to the monitor later are not picked
 * up. ResetTemplate builds the point mesh and material, both on an editor reset and at Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RalmeTor.Core.Collision.Monitoring
{
	public class XdeColliderViewer : MonoBehaviour
	{

		public XdeColliderMonitor monitor;

		/// <summary>
		/// Renderers for each monitored body, in monitor.bodies order. A null body gets an empty
		/// array so that the indices stay aligned.
		/// </summary>
		List<MeshRenderer[]> bodyMeshes = new List<MeshRenderer[]>();
		/// <summary>
		/// Colours captured at Start, with the same shape as bodyMeshes. They restore each renderer
		/// once its body has no colliders.
		/// </summary>
		List<List<Color>> bodyMeshesColor = new List<List<Color>>();

		public bool showContactColor = true;
		public Color collisionColor = Color.red;

		public bool showContactPoints = true;
		public Material pointMaterial;
		public float pointScale = 0.02f;
		
		private Mesh pointMesh = null;
		/// <summary>
		/// Cleared and refilled each frame instead of being reallocated.
		/// </summary>
		private List<Matrix4x4> contact_points_matrix = new List<Matrix4x4>();	
		private bool supportsInstancing = true;
		
		void Reset()
		{
			monitor = GetComponent<XdeColliderMonitor>();
			ResetTemplate();
		}
		
		/// <summary>
		/// Creates a material only when none is assigned and only if the shader resource loads.
		/// Instancing is switched on because Update draws with DrawMeshInstanced. The sphere mesh
		/// is taken from a temporary primitive, which is destroyed straight away while its shared
		/// mesh is kept.
		/// </summary>
		private void ResetTemplate()
		{
			if (pointMaterial == null)
			{
				Shader shader = Resources.Load("ContactArrowShader") as Shader;
				if (shader != null)
				{
					pointMaterial = new Material(shader);
					pointMaterial.SetColor("_Color", Color.yellow);
					pointMaterial.enableInstancing = true;
				}
			}

			var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			this.pointMesh = go.GetComponent<MeshFilter>().sharedMesh;
			GameObject.DestroyImmediate(go);
		}

		void Start()
		{
			supportsInstancing = SystemInfo.supportsInstancing;
			
			bodyMeshes.Clear();
			bodyMeshesColor.Clear();
			for (int i = 0; i<monitor.bodies.Count; i++)
			{
				bodyMeshes.Add(monitor.bodies[i] != null ? monitor.bodies[i].GetComponentsInChildren<MeshRenderer>() : new MeshRenderer[0]);
				bodyMeshesColor.Add(new List<Color>());
				for (int j = 0; j<bodyMeshes[i].Length;j++)
					bodyMeshesColor[i].Add(bodyMeshes[i][j].material.color);
			}
			
			this.ResetTemplate();
		}
		
		void Update()
		{
			if (showContactColor)
			{
				for (int i = 0; i<bodyMeshes.Count; i++)
				{
					if (bodyMeshes[i]!=null)
					{
						// A body counts as colliding when its entry in monitor.BodyColliders lists
						// at least one collider.
						if (monitor.BodyColliders[i].colliders.Count>0)
						{
							for (int j = 0; j<bodyMeshes[i].Length;j++)
							{
								bodyMeshes[i][j].material.color = collisionColor;
							}
						}else
						{
							for (int j = 0; j<bodyMeshes[i].Length;j++)
							{
								bodyMeshes[i][j].material.color = bodyMeshesColor[i][j];
							}
						}
					}
				}
			}

			// Contact points are skipped when there is no mesh, when the platform lacks GPU
			// instancing, or when points are switched off. The colour pass above runs in every
			// case.
			if (this.pointMesh == null || !supportsInstancing || !showContactPoints)
				return;
			
			contact_points_matrix.Clear();
				
			for (int i = 0; i<monitor.BodyColliders.Count; i++)
			{
				foreach (List<XdeColliderMonitor.XdeBodyColliderData> cdatalist in monitor.BodyColliders[i].collidersData.Values)
				{
					for (int j = 0; j< cdatalist.Count; j++)
					{
						// One matrix per contact: placed at the contact point with no rotation and
						// scaled evenly by pointScale. The Unity sphere primitive is one unit
						// across, so 0.02 draws a sphere 0.02 units wide.
						contact_points_matrix.Add(Matrix4x4.TRS(cdatalist[j].contactPoint,
						                                        Quaternion.identity,
						                                        this.pointScale * Vector3.one));
					}
				}
			}
			
			// DrawMeshInstanced draws only for the current frame, which is why the list is rebuilt
			// on every Update.
			Graphics.DrawMeshInstanced(pointMesh, 0, pointMaterial, contact_points_matrix);
		}
	}
}
