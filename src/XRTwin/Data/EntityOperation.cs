namespace XRTwin.Data
{
    /// <summary>
    /// Operation an entity manager runs between BeginOperation and EndOperation; it names the event
    /// raised at the end.
    /// </summary>
    public enum EntityOperation
    {
        CREATION,
        MULTI_CREATION,
        DELETION,
        UPDATE,
        UPDATE_GAME_OBJECT,
        VISIBILITY_CHANGE,
        CLEANUP
    }

    /// <summary>
    /// The four checks of a reparenting: the child leaving its parent, the old parent releasing it,
    /// the child entering the new parent and the new parent adding it.
    /// </summary>
    public enum HierarchyOperator
    {
        CHILD_LEAVING_PARENT,
        PARENT_RELEASING_CHILD,
        CHILD_ENTERING_PARENT,
        PARENT_ADDING_CHILD
    }

    /// <summary>
    /// The entity kinds the hierarchy filter offers; MEDIA stands for sound, video and image.
    /// </summary>
    public enum EntityFilter
    {
        NODE,
        MODEL,
        ROBOT,
        POINTCLOUD,
        CAMERA,
        MEDIA,
        USER,
        RIGIDBODY
    }
}
