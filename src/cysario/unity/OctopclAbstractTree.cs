/*
 * Base class for point cloud tree components. It exposes a native manager handle and the
 * serialized size and bounds of the data, which are shown read-only or hidden in the inspector.
 * Other components read these values: ambient occlusion derives grid sizes from extend, box
 * selections start from origin and top, and the gradient auto size uses the pc_ bounds.
 */
using System;
using UnityEngine;

namespace cysario.unity
{
    public abstract class OctopclAbstractTree : MonoBehaviour
    {
        /// <summary>
        /// Native handle passed to the binding calls. It stays IntPtr.Zero until a derived class
        /// assigns it.
        /// </summary>
        protected IntPtr manager;
        public IntPtr Manager {
            get { return manager; }
        }

        [SerializeField]
        [ShowOnly]
        public ulong pointCount = 0;

        [SerializeField]
        [ShowOnly]
        public string fileName = "";

        /* {{{ Octree bounds */
        [SerializeField]
        [HideInInspector]
        protected float octree_extend = 0;
        /// <summary>
        /// OctopclAmbientOcclusion divides this by 1024 and 8192 to get its default grid sizes.
        /// </summary>
        public float extend {
            get { return octree_extend; }
        }
        [SerializeField]
        [HideInInspector]
        protected Vector3 octree_origin;
        public Vector3 origin {
            get { return octree_origin; }
        }
        [SerializeField]
        [HideInInspector]
        protected Vector3 octree_top;
        public Vector3 top {
            get { return octree_top; }
        }

        [SerializeField]
        [HideInInspector]
        protected Vector3 _pc_extend = new Vector3(0, 0, 0);
        public Vector3 pc_extend {
            get { return _pc_extend; }
        }
        [SerializeField]
        [HideInInspector]
        protected Vector3 _pc_origin = new Vector3(0, 0, 0);
        /// <summary>
        /// pc_origin and pc_top are read as opposite corners of the cloud's local bounding box by
        /// OctopclAppearance.GradientAutoSize.
        /// </summary>
        public Vector3 pc_origin {
            get { return _pc_origin; }
        }
        [SerializeField]
        [HideInInspector]
        protected Vector3 _pc_top = new Vector3(0, 0, 0);
        public Vector3 pc_top {
            get { return _pc_top; }
        }
        /* }}} */

    }
}
