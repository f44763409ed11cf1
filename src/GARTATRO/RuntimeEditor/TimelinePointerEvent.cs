namespace GARTATRO.RuntimeEditor
{
    /// <summary>
    /// Pointer event raised by the timeline without argument
    /// </summary>
    public delegate void TimelinePointerEvent();

    /// <summary>
    /// Pointer event raised by the timeline with an argument
    /// </summary>
    public delegate void TimelinePointerEvent<T>(T arg);
}
