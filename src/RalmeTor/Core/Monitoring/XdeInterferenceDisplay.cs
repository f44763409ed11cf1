/*
 * Paints the materials of colliders reported as interfering with kColor and puts back their
 * original colors once they no longer interfere. Update keeps trying to subscribe to
 * layers.LayerMatrix.OnNewInterference until it succeeds once. Each report first resets every
 * known entry to its saved colors and to not interfering, then marks circular beam bodies and mesh
 * colliders named in the report, and finally applies the color to each entry. colliders_map keeps
 * entries between reports, which is how a collider that drops out of a report gets its colors
 * back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Core.Monitoring
{
    [AddComponentMenu("")]
    [Obsolete("Use XdeInterferencesDisplay instead")]
    public class XdeInterferenceDisplay : MonoBehaviour
    {
        //***************
        //**   INNER   **
        //***************

        private class ColliderData
        {
            /// <summary>
            /// materials and ref_color line up by index: ref_color[i] is the color materials[i] had
            /// when this entry was built.
            /// </summary>
            public Material[]   materials;
            public List<Color>  ref_color = new List<Color>();

            public bool			in_interference;
            private int			meshID;

            public int MeshID { get { return meshID; } }

            public ColliderData(UnityEngine.Component collider, bool interference, MeshRenderer renderer, int meshID)
            {
                this.meshID = meshID;
                // Without a renderer both lists are null, so UpdateColor does nothing and Reset
                // only clears the flag.
                if (renderer != null)
                {
                    materials = renderer.materials;
                    // Populate ref colors
                    ref_color = new List<Color>();
                    if( materials != null) {
                        foreach( var mat in materials) {
                            ref_color.Add( mat.color);
                        }
                    }
                } else {
                    materials = null;
                    ref_color = null;
                }
                in_interference = interference;
            }

            public void UpdateColor(Color interference_color)
            {
                if( materials == null)
                    return;
                if (in_interference )
                {
                    foreach(Material mat in materials )
                        mat.color = interference_color;
                }
                else
                {
                    for( int i=0; i<this.materials.Length; ++i) {
                        materials[i].color = ref_color[i];
                    }
                }
            }

            public void Reset()
            {
                if( materials != null) {
                    for( int i=0; i<this.materials.Length; ++i) {
                        materials[i].color = ref_color[i];
                    }
                }
                in_interference = false;
            }
        }

        //******************
        //**   MEMBERS    **
        //******************
        public  XdeLayers                                       layers;
        public  Color                                            kColor = Color.red;
        /// <summary>
        /// Keyed by the reported component; an entry is created on its first report and afterwards
        /// only has its flag updated, or is rebuilt when a mesh collider arrives with a different
        /// mesh id.
        /// </summary>
        private Dictionary<UnityEngine.Component, ColliderData> colliders_map = new Dictionary<UnityEngine.Component, ColliderData>();
        private bool initialized = false;
        

        //*******************
        //**   FUNCTIONS   **
        //*******************

        private void RegisterElement(UnityEngine.Component collider, bool in_interference)
        {
            if (collider == null)
                return;

            if (!colliders_map.ContainsKey(collider))
            {
                // Generic components take the first MeshRenderer in their own hierarchy and record
                // -1 as mesh id.
                colliders_map[collider] = new ColliderData(collider, in_interference, collider.GetComponentInChildren<MeshRenderer>(), -1);
            }
            else
            {
                colliders_map[collider].in_interference = in_interference;
            }
        }

        private void RegisterElement(XdeMeshCollider collider, bool in_interference, int meshID = -1)
        {
            if (collider == null)
                return;

            // Try to find the good renderer
            if (!colliders_map.ContainsKey(collider))
            {
                // First try the collider component
                MeshRenderer renderer = collider.GetComponentInChildren<MeshRenderer>();
                // The id is null when there is no MeshFilter or mesh, and a null never equals
                // meshID, so such colliders always fall through to the rigid body search.
                int? colliderMeshId = collider.GetComponent<MeshFilter>()?.sharedMesh?.GetInstanceID();
                if (renderer == null || !renderer.enabled || !(colliderMeshId == meshID))
                {
                    // Try the rigidbody 
                    XdeRigidBody body = collider.GetComponentInParent<XdeRigidBody>();
                    // Searches the renderers under the owning XdeRigidBody for an enabled one
                    // showing the mesh with the reported id; if none matches, the renderer found
                    // first is kept even if it shows another mesh, so a collider whose own
                    // renderer shows mesh 42 but is reported with 57 gets the body's mesh 57
                    // renderer when there is one.
                    foreach (MeshRenderer mr in body.GetComponentsInChildren<MeshRenderer>())
                    {
                        int? rendererMeshId = mr.GetComponent<MeshFilter>()?.sharedMesh?.GetInstanceID();
                        if (mr != null && mr.enabled && rendererMeshId == meshID)
                        {
                            renderer = mr;
                            break;
                        }
                    }
                }

                colliders_map[collider] = new ColliderData(collider, in_interference, renderer, meshID);
            }
            else
			{
				// A changed mesh id means a different renderer may be needed, so the entry is
				// rebuilt rather than just reflagged.
				if (meshID != colliders_map[collider].MeshID)
				{
                    MeshRenderer renderer = collider.GetComponentInChildren<MeshRenderer>();
                    int? rendererMeshId = collider.GetComponent<MeshFilter>()?.sharedMesh?.GetInstanceID();
					if (renderer == null || !renderer.enabled || !(rendererMeshId == meshID))
					{
						XdeRigidBody body = collider.GetComponentInParent<XdeRigidBody>();
						foreach (MeshRenderer mr in body.GetComponentsInChildren<MeshRenderer>())
						{
							int? colliderMeshId = mr.GetComponent<MeshFilter>()?.sharedMesh?.GetInstanceID();
							if (mr != null && mr.enabled && colliderMeshId == meshID)
							{
								renderer = mr;
								break;
							}
						}
					}
					// The old entry is reset first so its renderer regains its original colors
					// before the new entry takes over; otherwise it would keep the highlight
					// color.
					colliders_map[collider].Reset();
					colliders_map[collider] = new ColliderData(collider, in_interference, renderer, meshID);
				}
				else
				{
					colliders_map[collider].in_interference = in_interference;
				}
			}
        }

        //***************************
        //**   UNITY  CALLBACKS    **
        //***************************


        void Start()
        {
            if (layers == null)
                Debug.LogWarning("XdeInterferenceVisu : no source");
        }

        void Reset() {
            layers = GetComponent<XdeLayers>();
        }

        private void RegisterEvents() {
            // The initialized flag keeps the handler from being added twice while Update calls
            // this every frame.
            if( initialized || layers == null)
                return;
            layers.LayerMatrix.OnNewInterference += DrawInterferences;
            initialized = true;
        }

        void UnregisterEvents() {
            if( !initialized || layers == null)
                return;
            layers.LayerMatrix.OnNewInterference -= DrawInterferences;
        }

        void Update() {
            RegisterEvents();
        }
        
        void OnDestroy() {
            UnregisterEvents();
        }

        /// <summary>
        /// Restores original colors but keeps the entries, so the next report reuses them.
        /// </summary>
        public void ClearInterferences()
        {
            foreach (ColliderData cd in colliders_map.Values)
            {
                cd.Reset();
            }
        }

        void DrawInterferences(XSMList<UCLayerMatrix.InterferenceInfo> data)
        {
            foreach (ColliderData cd in colliders_map.Values)
            {
                cd.Reset();
            }

            // A null report is treated as empty, which just leaves every entry at its original
            // colors.
            for (int i = 0; data != null && i < data.Count; i++) {
                var info = data[i];

                // Only circular beam bodies are registered by body; other bodies are highlighted
                // through the mesh entries of the report.
                if (info.body1 is XdeCircularBeam)
                    RegisterElement(info.body1, true);

                if (info.body2 is XdeCircularBeam)
                    RegisterElement(info.body2, true);

                for (int meshIndex = 0; meshIndex < info.meshes.Count; meshIndex++)
                    RegisterElement(info.meshes[meshIndex], true, info.meshes[meshIndex]?.mesh?.GetInstanceID() ?? -1);
            }

            foreach (ColliderData cd in colliders_map.Values)
            {
                cd.UpdateColor(kColor);
            }
        }
    }
}
