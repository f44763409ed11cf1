/*
 * Names point cloud kinds; InMemory is an alias sharing PointCloud's value.
 */
using UnityEngine;
using UnityEngine.Rendering;
using XRTwin.Network;

namespace xde.unity
{
    public enum PointCloudType
    {
        PointCloud,
        InMemory = PointCloud,
        Octree,
        OctreeDB
    }
}
