/*
 * At Awake, builds a capsule as a two-vertex line mesh plus a mesh collider. The segment has the
 * given length, is centered on the object along direction, and the collider's dilation is set to
 * radius. DefaultExecutionOrder(-10) runs this Awake before scripts with the default order. The
 * selection gizmo draws the same segment and its end spheres in world space.
 */
using UnityEngine;
using RalmeTor.Core;


namespace RalmeTor.Core
{
  [DefaultExecutionOrder(-10)]
  public class XdeCapsule : MonoBehaviour
  {
    public float radius = 0.5f;
    public float length = 1f;

    public Vector3 direction = Vector3.left;

    void CreateCapsule()
    {

      MeshFilter filter = gameObject.AddComponent<MeshFilter>();
      Mesh mesh = new Mesh();
      filter.sharedMesh = mesh;
      Vector3[] vert = new Vector3[2];

      Vector3 n = direction.normalized;

      // The endpoints are symmetric about the origin. For example, length 1 with the default
      // direction (-1,0,0) gives (0.5,0,0) and (-0.5,0,0).
      vert[0] = -length/2f*n;
      vert[1] = -vert[0];

      mesh.vertices = vert;



      int[] indexBuffer = new int[] {0,1};

      mesh.SetIndices(indexBuffer,MeshTopology.Lines,0);

      // The bounds are centered at the origin with size length+radius on each axis, since a mesh
      // of only line indices would otherwise have bounds that span just the segment.
      mesh.bounds = new Bounds(Vector3.zero, (length+radius)*Vector3.one);

      /* mesh collider */
      XdeMeshCollider collider = gameObject.AddComponent<XdeMeshCollider>();
      // The dilation gives the segment its thickness, so the collider's surface lies radius away
      // from the line.
      collider.dilation = radius;
      collider.mesh = mesh;
    }

    void Awake()
    {
      CreateCapsule();
    }

    void OnDrawGizmosSelected()
    {
      Gizmos.color = Color.red;
      Vector3 n = direction.normalized;

      Vector3 p1 = -length/2f*n;
      Vector3 p2 = -p1;

      // The points are transformed to world space, so the gizmo follows the object's position,
      // rotation and scale.
      Gizmos.DrawLine(transform.TransformPoint(p1),transform.TransformPoint(p2));

      Gizmos.DrawWireSphere(transform.TransformPoint(p1),radius);
      Gizmos.DrawWireSphere(transform.TransformPoint(p2),radius);
    }
  }
}
