/*
 * Holds an oriented selection box and shows it through the appearance material. While the
 * component is enabled it turns on the OCTOPCL_BOX_SELECTION keyword. Each Update pushes the box
 * corners, matrix and colours into the material. Init starts from a cube from -1 to 1 and replaces
 * it with the bounds of the data component found. Requires an OctopclAbstractAppearance on the
 * same object.
 */
using UnityEngine;

namespace cysario.unity
{
    [ExecuteInEditMode]
    public class OctopclBoxSelection : MonoBehaviour
    {
        [SerializeField]
        public Color colorIn = new Color(1, 1, 1, 1);

        [SerializeField]
        public Color colorOut = new Color(1, 1, 1, 1);

        /// <summary>
        /// origin and top are opposite corners in box space, and pos_world places the box.
        /// </summary>
        public struct Box {
            public Vector3 origin;
            public Vector3 top;
            public Matrix4x4 pos_world;
        };

        [HideInInspector]
        public Box box;
        private OctopclAbstractAppearance appearance;
        
        private void Awake()
        {
            // Unity runs Awake before OnEnable, so appearance is set before OnEnable uses it.
            Init();
        }

        private void OnEnable()
        {
            appearance.material.EnableKeyword("OCTOPCL_BOX_SELECTION");
        }

        private void OnDisable()
        {
            appearance.material.DisableKeyword("OCTOPCL_BOX_SELECTION");
        }

        public virtual void Init()
        {
            this.box.origin = new Vector3(-1, -1, -1);
            this.box.top = new Vector3(1, 1, 1);
            this.box.pos_world = Matrix4x4.identity;
            appearance = GetComponent<OctopclAbstractAppearance>();
            // Later checks overwrite earlier ones, so a server's bounds win over a tree's, and a
            // tree's win over a point cloud's.
            InitBounds();
        }

        private void InitBounds()
        {
            OctopclPointCloud point_cloud = GetComponent<OctopclPointCloud>();
            if (point_cloud != null)
            {
                this.box.origin     = point_cloud.bounds().min;
                this.box.top        = point_cloud.bounds().max;
                this.box.pos_world  = Matrix4x4.identity;
            }
            OctopclTree octree = GetComponent<OctopclTree>();
            if (octree != null)
            {
                this.box.origin     = octree.origin;
                this.box.top        = octree.top;
                this.box.pos_world  = Matrix4x4.identity;
            }
            OctopclTreeServer octree_server = GetComponent<OctopclTreeServer>();
            if (octree_server != null)
            {
                this.box.origin     = octree_server.origin;
                this.box.top        = octree_server.top;
                this.box.pos_world  = Matrix4x4.identity;
            }
        }

        public void UpdateBox()
        {
            appearance.material.SetVector("_BoxOrigin", box.origin);
            appearance.material.SetVector("_BoxTop", box.top);
            appearance.material.SetMatrix("_BoxWorld", box.pos_world);
            appearance.material.SetColor("_selectionColorIn", colorIn);
            appearance.material.SetColor("_selectionColorOut", colorOut);
        }

        /// <summary>
        /// Pushed every update, so edits to box or colours show without further calls.
        /// </summary>
        private void Update()
        {
            UpdateBox();
        }
    }
}
