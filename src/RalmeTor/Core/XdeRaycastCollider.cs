/*
 * Ties an object that must also carry an XdeMeshCollider to a rigid body and a raycast scene. It
 * registers itself with the injected component only when enabled in the hierarchy. Reset fills in
 * only the references that are still null.
 */
using UnityEngine;
using UnityComponentClass = RalmeTor.Core.Component.UCRaycastCollider;
using RalmeTor.Core.Component;

namespace RalmeTor.Core {
	[RequireComponent(typeof(XdeMeshCollider))]
	[AddComponentMenu("XDE/Core/Xde Raycast Collider")]
	public class XdeRaycastCollider : XdeBehaviour {
		
		[Zenject.Inject]
		UnityComponentClass m_component;

		public XdeRigidBody rigidBody;
		public XdeRaycastScene raycastScene;
		
		[Zenject.Inject]
		void Register() {
			if(EnabledInHierarchy(this)) {
				m_component.RegisterBehaviour(this);
			}
		}

		public UnityComponentClass Component {
			get { return m_component; }
		}
		
		public override IUnityComponent UnityComponent => m_component;
		
		public void Reset() {
			if(rigidBody == null) {
				rigidBody = GetComponent<XdeRigidBody>();
			}
			if(raycastScene == null) {
				// FindObjectOfType returns the first matching scene object it finds, so with
				// several scenes the one picked is not specified here.
				raycastScene = FindObjectOfType<XdeRaycastScene>();
			}
		}
	}
}
