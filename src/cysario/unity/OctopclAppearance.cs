/*
 * Concrete appearance component for octree point clouds. ShaderName maps the appearance mode and
 * the post-process setting to a shader name. UpdateMaterial then refreshes the shader, gives the
 * shared material to the tree component on the same object, sets splat, cone and colour-gradient
 * keywords and properties, and adds or removes EdlCamera on every MainCamera-tagged object.
 * GradientAutoSize sets the gradient height from the world-space Y span of the tree's bounds.
 */
using System;
using System.Linq;
using UnityEngine;

namespace cysario.unity
{
    [ExecuteInEditMode]
    public class OctopclAppearance : OctopclAbstractAppearance
    {
        /* Appearance parameters {{{ */
        /* Color gradient */
        [SerializeField]
        [HideInInspector]
        public Texture2D _gradientTx = null;

        /* size of splats */
        [SerializeField]
        [HideInInspector]
        public int _min_depth_splat_size = 0;
        [SerializeField]
        [HideInInspector]
        public float _splat_size = 0.01f;
        [SerializeField]
        [HideInInspector]
        public float _gradientSize = 1;
        [SerializeField]
        [HideInInspector]
        public float _edlMagnitude = 100;
        [SerializeField]
        [HideInInspector]
        public float _edlRadius = 1.4f;

        /// <summary>
        /// IsSupported and AppearanceIndex read this list. AppearanceIndex returns -1 for a mode
        /// that is not in it.
        /// </summary>
        [HideInInspector]
        public Appearance[] supported_appearance = {
            Appearance.Point,
            Appearance.Splat,
            Appearance.AdaptativeSplat,
            Appearance.AdaptativeConeSplat,
            Appearance.Custom
        };

        /* End appearance parameters }}} */

        public override bool IsSupported(Appearance app)
        {
            return supported_appearance.Contains(app);
        }

        public int AppearanceIndex(Appearance app)
        {
            return System.Array.FindIndex(supported_appearance, w => w == app);
        }

        protected override void Awake()
        {           
            // Loaded before base.Awake because base.Awake calls UpdateMaterial, which can bind
            // this texture.
            _gradientTx = Resources.Load<Texture2D>("Materials/OctopclGradient");
            base.Awake();
        }

        public override void UpdateMaterial()
        {
            if (!validShader())
            {
                // Needed after a mode or post-process change: ShaderName then names a different
                // shader, and the shader getter finds it.
                material.shader = shader;  
            }

            OctopclTree octree = GetComponent<OctopclTree>();
            if(octree != null)
            {
                // Tree and server use the same material instance as this component, so the keyword
                // and property changes below reach their rendering.
                if (octree.material == null || octree.material != this.material) { octree.material = this.material; }
            }
            OctopclTreeServer octree_server = GetComponent<OctopclTreeServer>();
            if (octree_server != null) {
                if(octree_server.material == null || octree_server.material != this.material) { octree_server.material = this.material; }
            }

            /* Set splat size */
            if(_material.HasProperty("_SplatSize")){
                _material.SetFloat("_SplatSize", _splat_size);
            }

            // OCTOPCL_BSP is always on. OCTOPCL_CONE is switched only for the splat modes, so
            // Point and Custom leave it as it was.
            _material.EnableKeyword("OCTOPCL_BSP");
            if (appearance == Appearance.Splat || appearance == Appearance.AdaptativeSplat ){ _material.DisableKeyword("OCTOPCL_CONE"); }
            if (appearance == Appearance.AdaptativeConeSplat) { _material.EnableKeyword("OCTOPCL_CONE"); }
            if (_material.HasProperty("_MinDepthSplatSize")) { _material.SetInt("_MinDepthSplatSize", _min_depth_splat_size);}

            /* setup color gradient */
            if (colors == Colors.Gradient)
            {
                _material.EnableKeyword("OCTOPCL_COLOR_GRADIENT_Y");
                _material.SetTexture("_GradientTx", _gradientTx);
                _material.SetFloat("_Height", _gradientSize);
            }
            else { _material.DisableKeyword("OCTOPCL_COLOR_GRADIENT_Y"); }

            updateEDLCameras();
        }

        protected void updateEDLCameras()
        {   
            GameObject[] cams = GameObject.FindGameObjectsWithTag("MainCamera");
            // Uses every active object tagged MainCamera. Objects without a Camera component are
            // skipped.
            if (postProcess.Equals(PostProcess.EDL))
            {
                foreach (GameObject sceneCam in cams)
                {
                    Camera cam = sceneCam.GetComponent<Camera>();
                    if (cam == null)
                        continue;

                    if (sceneCam.GetComponent<EdlCamera>() == null)
                        sceneCam.AddComponent<EdlCamera>();

                    EdlCamera edl = sceneCam.GetComponent<EdlCamera>();
                    edl.edlRadius = _edlRadius;
                    // The magnitude goes to edlExpScale only. EdlCamera.UpdateMaterial then scales
                    // it by the camera's far clip, e.g. 100 at far 2000 sends 200.
                    edl.edlExpScale = _edlMagnitude;
                    cam.GetComponent<EdlCamera>().UpdateMaterial(cam.farClipPlane);
                }
            }
            // When EDL is not selected, the effect is removed from every tagged camera, so leaving
            // EDL turns the post-process off.
            if (!postProcess.Equals(PostProcess.EDL))
            {
                foreach (GameObject sceneCam in cams)
                {
                    if (sceneCam.GetComponent<EdlCamera>() != null)
                        DestroyImmediate(sceneCam.GetComponent<EdlCamera>());
                }
            }
        }

        public void GradientAutoSize()
        {
            // Does nothing when the object has no tree component.
            OctopclAbstractTree tree = GetComponent<OctopclAbstractTree>();
            if(tree != null)
            {
                // Get min and max world-position Y values of transformed bounding box corners
                Vector3 p = transform.TransformPoint(tree.pc_origin);
                float minY = p.y;
                float maxY = p.y;
                p = transform.TransformPoint(tree.pc_origin.x, tree.pc_origin.y, tree.pc_top.z);
                minY = Math.Min(minY, p.y);
                maxY = Math.Max(maxY, p.y);
                p = transform.TransformPoint(tree.pc_origin.x, tree.pc_top.y , tree.pc_top.z);
                minY = Math.Min(minY, p.y);
                maxY = Math.Max(maxY, p.y);
                p = transform.TransformPoint(tree.pc_top.x, tree.pc_origin.y, tree.pc_origin.z);
                minY = Math.Min(minY, p.y);
                maxY = Math.Max(maxY, p.y);
                p = transform.TransformPoint(tree.pc_top.x, tree.pc_origin.y, tree.pc_top.z);
                minY = Math.Min(minY, p.y);
                maxY = Math.Max(maxY, p.y);
                p = transform.TransformPoint(tree.pc_top.x, tree.pc_top.y, tree.pc_top.z);
                minY = Math.Min(minY, p.y);
                maxY = Math.Max(maxY, p.y);

                // For example, with an identity transform, pc_origin.y = 2 and pc_top.y = 7, the
                // height is 5.
                _gradientSize = maxY-minY;
            }
        }

        /// <summary>
        /// With PostProcess.None, splat modes use plain shaders; any other post-process picks the
        /// Depth variants. The two adaptive modes share a shader and differ only by the
        /// OCTOPCL_CONE keyword. Custom returns the current shader's name, so the shader getter
        /// keeps the custom shader.
        /// </summary>
        protected override string ShaderName()
        {
            if (postProcess.Equals(PostProcess.None)) {
                switch (appearance)
                {
                    case Appearance.Point:
                        return "Custom/VertexColor";
                    case Appearance.Splat:
                        return "Custom/VertexTSplat";
                    case Appearance.AdaptativeSplat:
                        return "Custom/VertexTSplatTree";
                    case Appearance.AdaptativeConeSplat:
                        return "Custom/VertexTSplatTree";
                    case Appearance.Custom:
                        return _shader.name;
                    default:
                        return "Custom/VertexColor";
                }
            }
            switch (appearance)
            {
                case Appearance.Point:
                    return "Custom/VertexColor";
                case Appearance.Splat:
                    return "Custom/VertexTSplatDepth";
                case Appearance.AdaptativeSplat:
                    return "Custom/VertexTSplatTreeDepth";
                case Appearance.AdaptativeConeSplat:
                    return "Custom/VertexTSplatTreeDepth";
                case Appearance.Custom:
                    return _shader.name;
                default:
                    return "Custom/VertexColor";
            }
        }
    }
}
