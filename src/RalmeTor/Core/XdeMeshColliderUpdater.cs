using System;
using System.Threading.Tasks;
using UnityEngine;

namespace RalmeTor.Core {
	
	/// <summary>
	/// Pushes the vertices of targetMesh to the server so the collider of meshCollider can follow a
	/// deforming mesh.
	/// </summary>
	[AddComponentMenu("XDE/Bodies/Xde Mesh Collider Updater")]
	public class XdeMeshColliderUpdater : XdeBehaviour {
		
		[Zenject.Inject]
		RalmeTor.Core.Component.UCMeshColliderUpdater m_component;

		public RalmeTor.Core.Component.UCMeshColliderUpdater Component {
			get { return m_component; }
		}
		
		public override RalmeTor.Core.Component.IUnityComponent UnityComponent => m_component;

		////////////////////
		// Public section //
		////////////////////

		/// <summary>
		/// Collider component whose mesh has to be updated
		/// </summary>
		public XdeMeshCollider meshCollider;
		
		/// <summary>
		/// Toggle between the two methods below. 
		/// Async mode should be more efficient because it does not block either client/server connection and rendering.
		/// </summary>
		public bool asyncMode = true;

		/// <summary>
		/// Mesh to use. Vertices will be updated in local frame : apply the transform of targetMesh if you want to use global frame !
		/// </summary>
		public MeshFilter targetMesh;

		/// <summary>
		/// Registration is skipped while disabled in the hierarchy, but m_component stays injected,
		/// so the methods below still forward calls.
		/// </summary>
		[Zenject.Inject]
		void Register() {
			if(EnabledInHierarchy(this)) {
				m_component.RegisterBehaviour(this);
			}
		}
		
		
		/// <summary>
		/// Defaults to the mesh collider on the same game object, or null if there is none.
		/// </summary>
		private void Reset() {
			meshCollider = GetComponent<XdeMeshCollider>();
		}
	
		/// <summary>
		/// Set the mesh on the server. Vertices will be updated in local frame : apply the transform of targetMesh if you want to use global frame !
		/// This methode may 'block' the caller.
		/// </summary>
		public async Task SetMeshAsync() {
			if (m_component != null) {
				// A missing targetMesh is forwarded as a null mesh rather than rejected here.
				await m_component.SetMeshAsync(targetMesh != null ? targetMesh.sharedMesh : null);
			}
		}
		
		/// <summary>
		/// Set the target mesh after applying transform filter. This mesh will be used by server to update the collider's mesh.
		/// This method may 'block' the caller.
		/// Filter can be null.
		/// </summary>
		public async Task SetTransformedMeshAsync() {
			if (m_component != null) {
				// The MeshFilter itself is passed, not its mesh, so the component can use its
				// transform; targetMesh may be null.
				await m_component.SetTransformedMeshAsync(targetMesh);
			}
		}

		/// <summary>
		/// Same as SetMeshAsync but does not wait for any answer from the server (asynchronous)
		/// </summary>
		public void WriteMesh() {
			if (m_component != null) {
				// Fire-and-forget variant: the caller gets no completion or server result.
				m_component.WriteMesh(targetMesh != null ? targetMesh.sharedMesh : null);
			}
		}

		/// <summary>
		/// Same as SetTransformedMeshAsync but does not wait for any answer from the server.
		/// </summary>
		public void WriteTransformedMesh() {
			if (m_component != null) {
				m_component.WriteTransformedMesh(targetMesh);
			}
		}
		
		
	}
}
