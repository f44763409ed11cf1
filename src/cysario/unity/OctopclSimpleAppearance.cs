/*
 * An appearance that picks one of a fixed set of shaders from the appearance mode and the
 * post-process setting, and configures the material for it. UpdateMaterial assigns the shader when
 * validShader rejects the current one, and passes the material to the sibling point cloud. It also
 * writes the splat size and sets the keywords that separate plain splats from cone splats. The
 * class also runs in edit mode.
 */
using System;
using UnityEngine;
using System.Linq;

namespace cysario.unity {
	[ExecuteInEditMode]
	public class OctopclSimpleAppearance : OctopclAbstractAppearance
	{
		[SerializeField]
		[HideInInspector]
		public      float       _splat_size = 0.01f;
		[HideInInspector]
		public  Appearance[]    supported_appearance = new Appearance[]{
			Appearance.Point, Appearance.Splat, Appearance.ConeSplat, Appearance.Custom
		};

		public override bool     IsSupported(Appearance app)
		{
			return supported_appearance.Contains (app);
		}

		public int AppearanceIndex(Appearance app)
		{
			return Array.FindIndex(supported_appearance, w => w.Equals(app) );
		}

		public override void     UpdateMaterial()
		{
			if(!validShader()) {
				material.shader = shader;
			}

			OctopclPointCloud pointcloud = GetComponent<OctopclPointCloud>();
			if(pointcloud != null) {
				pointcloud.material = material;
			}

			// Set only if the shader declares _SplatSize.
			if( _material.HasProperty("_SplatSize")) {
				_material.SetFloat("_SplatSize", _splat_size);
			}

			// OCTOPCL_BSP is always on. OCTOPCL_CONE is turned off for Splat and on for ConeSplat;
			// Point and Custom leave it as it was.
			_material.EnableKeyword("OCTOPCL_BSP");
			if(appearance == Appearance.Splat) {
				_material.DisableKeyword("OCTOPCL_CONE");
			}
			if(appearance == Appearance.ConeSplat) {
				_material.EnableKeyword("OCTOPCL_CONE");
			}
		}

		protected override string   ShaderName()
		{
            // With any post-process, both splat modes switch to the depth variant of the shader.
            // Point stays on VertexColor, and Custom returns the name of the assigned shader.
            if(postProcess.Equals(PostProcess.None)) {
                switch (appearance)
                {
                    case Appearance.Point:
                        return "Custom/VertexColor";
                    case Appearance.Splat:
                        return "Custom/VertexTSplat";
					case Appearance.ConeSplat:
						return "Custom/VertexTSplat";
                    case Appearance.Custom:
						return _shader.name;
                    default:
                        return "Custom/VertexColor";
                }
			}
			else {
                switch (appearance)
                {
                    case Appearance.Point:
                        return "Custom/VertexColor";
                    case Appearance.Splat:
                        return "Custom/VertexTSplatDepth";
					case Appearance.ConeSplat:
						return "Custom/VertexTSplatDepth";
                    case Appearance.Custom:
						return _shader.name;
                    default:
                        return "Custom/VertexColor";
                }
            }

		}

	}

}
