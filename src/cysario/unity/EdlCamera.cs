/*
 * Adds an eye-dome lighting pass to a camera as an image effect, using a material built from the
 * "Custom/EDL" shader unless another shader is assigned. OnEnable finds the shader and turns the
 * component off if it is missing or unsupported. The material property creates the material on
 * first use, together with a ring of neighbour directions. UpdateMaterial, which OctopclAppearance
 * calls, pushes the radius and the scales into that material, and OnRenderImage blits each frame
 * through it. Depth texture output is requested for the cameras involved so the shader has depth
 * to read.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[ImageEffectAllowedInSceneView]
public class EdlCamera : MonoBehaviour
{
    private const int MAX_NEIGHBOURS = 8;

    [Range(1, 10)]
    [SerializeField]
    public float edlRadius = 1.4f;

    [Range(0.001f, 1000f)]
    [SerializeField]
    public float edlExpScale = 100.0f;
    
    [Range(0.001f, 100f)]
    [SerializeField]
    public float edlScale = 100.0f;

    public Shader edlShader;

    /// <summary>
    /// Eight unit directions evenly spaced on a circle, built together with the material.
    /// </summary>
    private Vector4[] _neighbourAddress;

    [SerializeField]
    [HideInInspector]
    protected Material edlMaterial;
    /// <summary>
    /// Creates the material only when none exists and a shader is set. Each neighbour i gets the
    /// angle 2*i*pi/8, so i=2 gives (cos pi/2, sin pi/2) = (0,1). The Vector2 is widened to a
    /// Vector4 with z and w set to 0.
    /// </summary>
    private Material material
    {
        get
        {
            if (!edlMaterial && edlShader)
            {
                edlMaterial = new Material(edlShader);                
                edlMaterial.hideFlags = HideFlags.HideAndDontSave;
                _neighbourAddress = new UnityEngine.Vector4[MAX_NEIGHBOURS];
                for(int i=0; i<MAX_NEIGHBOURS; i++)
                {
                    _neighbourAddress[i] = new UnityEngine.Vector2((float)Math.Cos(2*i*Math.PI/MAX_NEIGHBOURS), (float)Math.Sin(2*i*Math.PI/MAX_NEIGHBOURS));
                }
                edlMaterial.SetVectorArray("_NeighbourAddress", _neighbourAddress);
            }
            return edlMaterial;
        }
    }

    void Start()
    {
        Camera.main.depthTextureMode = DepthTextureMode.Depth;
    }

    void OnDisable()
    {
        // The material is destroyed here, so the next access of material builds a new one and
        // rebuilds the neighbour ring.
        if (edlMaterial)
            DestroyImmediate(edlMaterial);
        edlMaterial = null;
    }

    void OnEnable()
    {
        if (edlShader == null) {
            edlShader = Shader.Find("Custom/EDL");
        }

        if (!edlShader || !edlShader.isSupported)
        {
            enabled = false;
            return;
        }
    }

    /// <summary>
    /// Runs before each camera culls, so whichever camera is rendering, Scene view included,
    /// produces a depth texture.
    /// </summary>
    void OnPreCull()
    {
        Camera cam = Camera.current;
        if (cam == null) {
            return;
        }

        cam.depthTextureMode = DepthTextureMode.Depth;
    }

    /// <summary>
    /// Both scales grow in proportion to the far clip distance: edlExpScale 100 with farClipPlane
    /// 500 sends 100*500/1000 = 50 to _ExpScale.
    /// </summary>
    public void UpdateMaterial(float farClipPlane)
    {
        Material mat = material;
        mat.SetFloat("_Radius", edlRadius);
        mat.SetFloat("_ExpScale", edlExpScale*farClipPlane/1000);
        mat.SetFloat("_EdlScale", edlScale*farClipPlane/1000);
        mat.SetVectorArray("_NeighbourAddress", _neighbourAddress);
    }

    void Update()
    {
    }

    /// <summary>
    /// The attribute runs the effect after opaque geometry and before transparent objects.
    /// </summary>
    [ImageEffectOpaque]
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (material != null)
        {
            // Pass -1 runs every pass of the shader.
            Graphics.Blit(source, destination, material, -1);
        }
    }
}
