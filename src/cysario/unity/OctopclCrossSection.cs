/*
 * Cuts a rendered point cloud with a plane by swapping the appearance's shader for a plane-cutting
 * variant and feeding it the plane each frame. The variant depends on the appearance mode and on
 * whether post-processing is enabled. It is resolved once and cached in a serialized field.
 * OnDestroy disables cutting and restores the appearance's own shader.
 */
using UnityEngine;
using static cysario.unity.octopcl.bindings.Octopcl;

namespace cysario.unity
{
    /// <summary>
    /// This is a cross section plan cutter of clouds.
    /// Clouds are cut separately, no superposition.
    /// It uses an equation to define the plan of cutting, without any reference or stop.
    /// No ability to export the result
    /// </summary>
    [ExecuteInEditMode]
    public class OctopclCrossSection : MonoBehaviour
    {
        /// <summary>
        /// Stored as (nx, ny, nz, d), where d is the dot product of the normal with a point on the
        /// plane, as built by getPlane. The default is the plane y = 0.
        /// </summary>
        [SerializeField]
        public Vector4 plane = new Vector4(0, 1, 0, 0);

        [SerializeField]
        public bool cutOn = true;

        [SerializeField]
        [HideInInspector]
        private Shader _shader = null; //We store the shader in the scene file to speed up the loading of the scene (otherwise we fetch it using Shader.find that is slow)
        
        /// <summary>
        /// Resolved only while _shader is null, so a later change of appearance mode keeps the
        /// cached shader. A non-None postProcess selects the Depth variants, and Point uses
        /// VertexColorBSP in both branches.
        /// </summary>
        private Shader shader {
            get {
                if (_shader == null)
                {
                    if (appearance.postProcess.Equals(PostProcess.None))
                    {
                        switch (appearance.appearance)
                        {
                            case Appearance.Point:
                                _shader = Shader.Find("Custom/VertexColorBSP");
                                break;
                            case Appearance.Splat:
                                _shader = Shader.Find("Custom/VertexTSplatBSP");
                                break;
                            case Appearance.ConeSplat:
                                _shader = Shader.Find("Custom/VertexTSplatBSP"); //No Cone here !
                                break;
                            case Appearance.AdaptativeSplat:
                                _shader = Shader.Find("Custom/VertexTSplatTreeBSP");
                                break;
                            case Appearance.AdaptativeConeSplat:
                                _shader = Shader.Find("Custom/VertexTSplatConeTreeBSP");
                                break;
                            default:
                                _shader = Shader.Find("Custom/VertexPointBSP");
                                break;
                        }
                    }
                    else
                    {
                        switch (appearance.appearance)
                        {
                            case Appearance.Point:
                                _shader = Shader.Find("Custom/VertexColorBSP");
                                break;
                            case Appearance.Splat:
                                _shader = Shader.Find("Custom/VertexTSplatDepthBSP");
                                break;
                            case Appearance.ConeSplat:
                                _shader = Shader.Find("Custom/VertexTSplatDepthBSP"); //No Cone here !
                                break;
                            case Appearance.AdaptativeSplat:
                                _shader = Shader.Find("Custom/VertexTSplatTreeDepthBSP");
                                break;
                            case Appearance.AdaptativeConeSplat:
                                _shader = Shader.Find("Custom/VertexTSplatConeTreeDepthBSP");
                                break;
                            default:
                                _shader = Shader.Find("Custom/VertexPointBSP");
                                break;
                        }
                    }

                }

                return _shader;
            }
        }

        private OctopclAbstractAppearance appearance;
        /// <summary>
        /// For position (0,2,0) and normal (0,1,0), this returns (0,1,0,2).
        /// </summary>
        public static Vector4 getPlane(Vector3 position, Vector3 normal)
        {
            return new Vector4(normal.x, normal.y, normal.z, Vector3.Dot(normal, position));
        }

        /// <summary>
        /// Needs an OctopclAbstractAppearance on the same GameObject, and it must be assigned
        /// before shader is read because the getter depends on it.
        /// </summary>
        void Awake()
        {
            appearance = this.GetComponent<OctopclAbstractAppearance>();
            appearance.setCustomShader(shader);
        }
        /// <summary>
        /// Cutting is switched off in the material before the custom shader is removed.
        /// </summary>
        void OnDestroy()
        {
            cutOn = false;
            appearance.material.SetInt("_cuttingOn", cutOn ? 1 : 0);
            appearance.unsetCustomShader();
        }
        /// <summary>
        /// Runs from Update every frame, and in the editor too because of ExecuteInEditMode, so
        /// plane and cutOn edits show immediately.
        /// </summary>
        public void UpdateMaterial()
        {
            appearance.material.SetVector("_planeEquation", plane);
            appearance.material.SetInt("_cuttingOn", cutOn ? 1 : 0);
        }

        // Update is called once per frame
        void Update()
        {
            UpdateMaterial();
        }
    }
}
