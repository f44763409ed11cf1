// Stand-in for the Unity engine: Terrain, a height field placed at its transform; the stand-in's terrains are
// flat (every height sampled is 0 above the terrain's position).
namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; } = new TerrainData();

        public Vector3 GetPosition() { return transform.position; }
        public float SampleHeight(Vector3 worldPosition) { return 0f; }
    }
}
