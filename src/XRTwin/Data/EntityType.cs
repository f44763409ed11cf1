using System;

namespace XRTwin.Data
{
    /// <summary>
    /// Kind of an <see cref="Entity"/>. Flags, so that a rule or a behaviour can name several kinds;
    /// an entity has a single one. Stored as a 32-bit integer in project.xrdata.
    /// </summary>
    [Flags]
    public enum EntityType
    {
        NONE = 0,
        NODE = 1 << 0,
        MODEL = 1 << 1,
        RIGIDBODY = 1 << 2,
        GROUP = 1 << 3,
        POINTCLOUD = 1 << 4,
        IMAGE = 1 << 5,
        SOUND = 1 << 6,
        VIDEO = 1 << 7,
        VIRTUAL_CAMERA = 1 << 8,
        PLAYER = 1 << 9,
        ENVIRONMENT = 1 << 10,
        SCENARIO = 1 << 11,
        KEYPOINT = 1 << 12,
        ROBOT = 1 << 13,
        DRAWING = 1 << 14,
        ALL = ~0
    }
}
