/*
 * Draws a vector as an arrow mesh for the current frame, placed at the vector's scaled end and
 * sized by its scaled length. Every instance shares one mesh, loaded once from the ContactArrow
 * resource, but owns its own tinted material.
 */
using UnityEngine;

namespace XdeRendering
{
public class XdeArrowWidget
{
    public XdeArrowWidget (Color c, string shaderName="Standard")
    {
        arrowMesh = ArrowMesh;
        arrowMaterial = new Material(Shader.Find(shaderName));
        arrowMaterial.color = c;
        // Both the main color and _BaseColor are set, so the tint shows with shaders that read
        // either property.
        arrowMaterial.SetColor("_BaseColor", c);
    }

    public XdeArrowWidget (Color c, Material mat)
    {
        arrowMesh = ArrowMesh;
        arrowMaterial = new Material(mat);
        arrowMaterial.color = c;
        arrowMaterial.SetColor("_BaseColor", c);
    }
    
    public void DisplayVector(Vector3 origin, Vector3 vector, float scale, float maxSize=0f)
    {
        if (vector.sqrMagnitude < minSqMagnitude)
        {
            return;
        }
        // The rotation turns the mesh's forward axis back toward origin.
        Quaternion quat = Quaternion.LookRotation(-vector);
        Vector3 scaled_vector = scale * vector;
        float size = scaled_vector.magnitude;
        // Example: scale 0.1 and a vector of length 50 give size 5; with maxSize 2 the vector is
        // shrunk by 0.4, so size becomes 2.
        if (maxSize > 0f && size > maxSize)
        {
            scaled_vector = (maxSize/size) * scaled_vector;
            size = maxSize;
        }
        Matrix4x4 matrix = Matrix4x4.TRS(origin + scaled_vector, quat, new Vector3(size, size, size));
        Graphics.DrawMesh(arrowMesh, matrix, arrowMaterial, 0);
    }

    

    private static Mesh s_arrowMesh;
    private Mesh arrowMesh;
    private Mesh ArrowMesh
    {  // make sure to not load the arrow mesh every time we create a new XdeArrow gameobject
        get
        {
            if (s_arrowMesh == null)
            {
                s_arrowMesh = ((GameObject)Resources.Load("ContactArrow")).GetComponent<MeshFilter>().sharedMesh;
            }
            return s_arrowMesh;
        }
    }
    private Material arrowMaterial;
    private const float minSqMagnitude = 0.00001f; // display arrow if contact force is not that small (in Newtons)
}

}
