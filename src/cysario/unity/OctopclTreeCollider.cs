/*
 * Reports whether this GameObject also has an OctopclTree or OctopclTreeServer, and uses the
 * GameObject's instance ID as the point cloud's identifier.
 */
using UnityEngine;
using cysario.unity;

namespace cysario.unity
{
    public class OctopclTreeCollider : MonoBehaviour
    {
        [ShowOnly] public bool intersection = false;

        public bool Valid()
        {
            OctopclTree tree = GetComponent<OctopclTree>();
            OctopclTreeServer treeServer = GetComponent<OctopclTreeServer>();
            if(tree == null && treeServer == null)
                return false;
            return true;
        }

        public int PointCloudUID()
        {
            return gameObject.GetInstanceID();
        }
    }
}
