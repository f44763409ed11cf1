// Stand-in for the Unity engine: MeshTopology, how a submesh's indices make primitives.
namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
}
