/*
 * Serializable mesh with normal and selected materials for a track item.
 */
namespace GARTATRO.RuntimeEditor
{
    using UnityEngine;

    [System.Serializable]
    public class TrackItemRenderer
    {
        public Material normal;
        public Material selection;
        public Mesh shape;
    }
}
