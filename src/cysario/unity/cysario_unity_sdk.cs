/*
 * Shared value types: a hit record that the native raycast wrappers fill, and enums for choosing a
 * field, point appearance, color mode, color map and post-process step.
 */
using System;
using UnityEngine;

namespace cysario.unity
{
    public struct RaycastHit
    {
        public Transform transform;
        public Vector3 point;
        public Vector3 normal;
        public float distance;
    }

    public enum Field
    {
        Color = 1,
        Scalar = 2,
        Distance = 3,
        Ambient = 4,
        Normal = 5
    }

    [Flags]
    public enum Appearance
    {
        Point = 1,
        Splat = 2,
        /// <summary>
        /// ConeSplat is 3 (Point | Splat); 5, 6 and 7 also contain bit 1, so HasFlag(Point) is true
        /// for them too.
        /// </summary>
        ConeSplat = Splat | Point,
        AdaptativeSplat = 5,
        AdaptativeConeSplat = 6,
        Custom = 7
    }

    [Flags]
    public enum Colors
    {
        RGB = 1,
        Gradient = 2
    }

    public enum COLORMAP
    {
        BGYR,
        GREY,
        VIRIDIS,
        MAGMA,
        PLASMA,
        INFERNO,
        RYGB,
        THRESHOLD,
        CUSTOM
    }

    [Flags]
    public enum PostProcess
    {
        None = 0,
        EDL = 1
    }
}
