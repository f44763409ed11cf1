namespace XRTwin.Data
{
    /// <summary>
    /// Kind of a <see cref="Behaviour"/> of an entity (a group of inspector properties). Stored as a
    /// 32-bit integer in project.xrdata.
    /// </summary>
    public enum Feature
    {
        IDENTITY,
        TRANSFORM,
        STATISTICS,
        APPEARANCE,
        CAMERA,
        PHYSICS,
        SHAPE,
        USER,
        COMBINED,
        MEDIA,
        ENVIRONMENT,
        POINTCLOUD,
        ACTUATOR,
        CAD_PROPERTIES,
        WS_CONTROLLER,
        WS_GRIPPER,
        WS_SENSOR,
        WS_CONVEYOR,
        WS_SETCOLOR,
        WS_ASSEMBLY,
        WS_TRIGGER,
        WS_SETPOSITION,
        WS_COLLIDER,
        PART_SOURCE,
        TARGET,
        SCENARIO,
        DEVICE,
        ANIMATION,
        ALARMS,
        SIGNALS,
        BEHAVIOUR_TREE,
        ERGO
    }
}
