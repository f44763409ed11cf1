using xde_types;
using xde.client;

using UnityEngine;
using ClientColliderComponent = xde.client.core.Collider;
using UnityMesh = UnityEngine.Mesh;
using RalmeTor.Core.Component;

namespace RalmeTor.Core {
	/// <summary>
	/// Unity component that hands a mesh to the simulation as a collision shape; the cleanup flags
	/// and dilation configure how that mesh is processed.
	/// </summary>
	[AddComponentMenu("XDE/Bodies/Xde Mesh Collider")]
	public class XdeMeshCollider : XdeBehaviour, IXdeEditorBehaviour {
		
		[Zenject.Inject]
		UCMeshCollider m_component;

		////////////////////
		// Public section //
		////////////////////
		
		/// <summary>
		/// Unity mesh to use as a collider.
		/// </summary>
		public UnityMesh mesh;
		
		/// <summary>
		/// Remove duplicated vertices from the mesh.
		/// </summary>
		public bool removeDuplicatedVertices = true;
		
		/// <summary>
		/// Remove duplicated triangles from the mesh.
		/// </summary>
		public bool removeDuplicatedTriangles = false;
		
		/// <summary>
		/// Remove isolated vertices from the mesh.
		/// </summary>
		public bool removeIsolatedVertices = false;
		
		/// <summary>
		/// Remove flat triangles (of null area) from the mesh.
		/// </summary>
		public bool removeFlatTriangles = true;
		
		/// <summary>
		/// Remove zero length edges from the mesh.
		/// </summary>
		public bool removeZeroLengthEdges = true;
		
		/// <summary>
		/// Dilation radius on geometry
		/// </summary>
		[Bounds(0d, true, "", tooltip = "Dilation radius on geometry (m)")]
		public double dilation = 0;
		
		/// <summary>
		/// Enable watertight vertex welding optimization (experimental)
		/// </summary>
		public bool watertightOptimization = false;
		
		/////////////////////
		// Private section //
		/////////////////////
		
		[SerializeField,HideInInspector] private Vector3 lossyScale;

		/// <summary>
		/// Last seen enabled-in-hierarchy state, stored so CorrectPersistenceFile can spot a change
		/// between runs.
		/// </summary>
		[SerializeField,HideInInspector] private bool enabledInHierarchy = true;

		UCMeshCollider m_component_for_resolve = null;
		
		public override IUnityComponent UnityComponent => m_component;
		
		/// <summary>
		/// Called by Zenject after injection; a behaviour disabled in the hierarchy never registers
		/// with its component.
		/// </summary>
		[Zenject.Inject]
		void Register() {
			if(EnabledInHierarchy(this)) {
				m_component.RegisterBehaviour(this);
			}
		}
		
		/// <summary>
		/// Unity calls Reset when the component is added or reset in the editor; the collider mesh
		/// defaults to the shared mesh of a sibling MeshFilter.
		/// </summary>
		public void Reset() {
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			if(meshFilter != null) {
				mesh = meshFilter.sharedMesh;
			} else {
				Debug.LogWarning("XdeMeshCollider : no mesh found on game object '"+gameObject.name+"'");
			}
		}
		
		/// <summary>
		/// Looks up the hierarchy on every access, so this returns null when no parent XdeRigidBody
		/// exists.
		/// </summary>
		public XdeRigidBody Body
		{
			get { return GetComponentInParent<XdeRigidBody>(); }
		}
		
		public ClientColliderComponent Component {
			get { return m_component.ClientComponent; }
		}
		
		/// <summary>
		/// Marks the parent body's persistence as deprecated when the world scale changed, or when
		/// the enabled state changed while the body itself is enabled. The stored values are
		/// refreshed even if there is no body, but true is returned only when a body was marked.
		/// </summary>
		public bool CorrectPersistenceFile() {
			bool myselfEnableInHierarchy = EnabledInHierarchy(this);
			XdeRigidBody b = GetComponentInParent<XdeRigidBody>();
			if(transform.lossyScale != lossyScale || (EnabledInHierarchy(b) && enabledInHierarchy != myselfEnableInHierarchy)) {
				lossyScale = transform.lossyScale;
				enabledInHierarchy = myselfEnableInHierarchy;
				if(b != null) {
					b.MarkPersistenceAsDeprecated(true);
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// A zero stored scale is treated as never recorded, so the first Awake captures the
		/// current scale instead of flagging a change.
		/// </summary>
		void Awake() {
			if(lossyScale == new Vector3(0,0,0)) {
				lossyScale = transform.lossyScale;
			}
		}
		
		public UCMeshCollider ComponentForResolve {
			get { return m_component_for_resolve; }
		}
		
		/// <summary>
		/// Builds a fresh, non-injected component each call and replaces the previous one;
		/// GetClientComponentForResolve depends on this having run first.
		/// </summary>
		public IUnityEditorComponent GetComponentForResolve() {
			m_component_for_resolve = new UCMeshCollider();
			m_component_for_resolve.RegisterBehaviour(this);
			return m_component_for_resolve;
		}
		
		public IClientComponent GetClientComponentForResolve() {
			return m_component_for_resolve.ClientComponent;
		}
		
	}
}
