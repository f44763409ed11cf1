// Stand-in for the Unity engine: TerrainData, the size of a terrain's height field (its local bounds).
namespace UnityEngine
{
    public class TerrainData : Object
    {
        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);
        public Bounds bounds { get { return new Bounds(0.5f * size, size); } }
    }
}
