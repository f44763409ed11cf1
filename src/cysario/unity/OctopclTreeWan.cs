using UnityEngine;

namespace cysario.unity
{
    /// <summary>
    /// A point cloud streamed from a remote octree server: filePath names the database that the
    /// server at endPoint serves in realm. The raycast and collision scenes add it by these values.
    /// </summary>
    public class OctopclTreeWan : OctopclAbstractTree
    {
        [SerializeField] public string filePath = "";
        [SerializeField] public string endPoint = "";
        [SerializeField] public string realm = "";

        public bool CheckFilename()
        {
            return !string.IsNullOrEmpty(filePath) && !string.IsNullOrEmpty(endPoint);
        }
    }
}
