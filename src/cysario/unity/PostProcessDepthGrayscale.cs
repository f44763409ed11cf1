/*
 * Makes this object's camera produce a depth texture and blits each rendered frame through the
 * assigned material, which must be set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PostProcessDepthGrayscale : MonoBehaviour
{

    public Material mat;

    // Use this for initialization
    void Start ()
    {
        GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, mat);
    }
}
