/*
 * Keeps a list of hidden mesh-renderer objects that are handed out and returned instead of being
 * created and destroyed. The constructor builds initialPoolSize objects up front. Spawn reuses the
 * first inactive entry; otherwise it adds a new one while the list is below maxPoolSize, and
 * returns null at the cap. Each entry's id equals its index in the list, which is how Despawn
 * finds it. Changing an entry's active flag also switches its renderer, so returned objects stop
 * drawing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace cysario.unity {
    public class OctopclPool
    {
        public class Object
        {
            public GameObject go { get; private set; }
            public int id { get; private set; }
            /// <summary>
            /// Setting active sets enabled to the same value, so the renderer follows it.
            /// </summary>
            public bool active { get { return _active; } set { _active = value;
                if (_active) {
                    enabled = true; 
                }
                else {
                    enabled = false; 
                } } }
            /// <summary>
            /// Needs a MeshRenderer on go, which createPooledGameObject always adds.
            /// </summary>
            public bool enabled { get { return _enabled; } set { _enabled = value; 
                if (_enabled) {
                        go.GetComponent<MeshRenderer>().enabled = true;
                    }
                else {
                        go.GetComponent<MeshRenderer>().enabled = false;
                    }
                } }

            bool _active;
            bool _enabled;

            internal Object(GameObject go, int id)
            {
                this.go = go; 
                this.id = id;
                this._active = false;
                this._enabled = false;
            }
        }



        public List<Object> pooledObjects;
        int maxPoolSize; 
        int initialPoolSize;
        Material material = null;

        GameObject createPooledGameObject()
        {
            GameObject result = new GameObject();
            var filter = result.AddComponent<MeshFilter>();
            filter.sharedMesh = new Mesh();
            // Marks the mesh as one whose data is expected to change often.
            filter.sharedMesh.MarkDynamic();
            MeshRenderer renderer = result.AddComponent<MeshRenderer>();
            renderer.receiveShadows = false;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.sharedMaterial = material;
            renderer.enabled = false;

            return result;
        }

		public OctopclPool(int initialPoolSize, int maxPoolSize, Material material)
        {
            this.maxPoolSize = maxPoolSize; 
            this.initialPoolSize = initialPoolSize;
            this.material = material;
            pooledObjects = new List<Object>(); 
			for (int i = 0; i < this.initialPoolSize; i++)
            { 
                GameObject go = createPooledGameObject();
				go.name = "octocpl_" + pooledObjects.Count.ToString();
				// Hidden from the hierarchy and left out when the scene is saved.
				go.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSave;
                pooledObjects.Add(new Object(go, i)); 
            }
        }

        public Object Spawn()
        {
            // Look for an inactive, previously spawned object
            for(int it = 0 ; it < pooledObjects.Count; ++it) {
                if (!pooledObjects[it].active)
                { 
                    pooledObjects[it].active = true;
                    return pooledObjects[it];
                } 
            }

            // For example, with maxPoolSize 4 and four entries all active, no object is added and
            // null is returned.
            if(maxPoolSize > pooledObjects.Count) {
				GameObject go = createPooledGameObject();
				go.name = "octocpl_" + pooledObjects.Count.ToString();
				go.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSave;
                Object o = new Object(go, pooledObjects.Count);
                o.active = true;
                pooledObjects.Add(o);

                return o;
            }

            return null;
        }


        public void Despawn(int id)
        {
            // Ids at or beyond the list size are ignored.
            if(id < pooledObjects.Count)
                pooledObjects[id].active = false;
        }

        public void Clear()
        {
            foreach(var pooled in pooledObjects)
            {
                pooled.active = false;
            }
        }

        /// <summary>
        /// Destroys each object and empties the list; a later Spawn builds new objects, up to
        /// maxPoolSize.
        /// </summary>
        public void Dispose()
        {
            foreach(var pooled in pooledObjects)
            {
                if(pooled != null)
                    GameObject.DestroyImmediate(pooled.go);
            }
            pooledObjects.Clear();
        }
    }

}
