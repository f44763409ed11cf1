namespace XRTwin
{
    /// <summary>
    /// An element of a record placed on its timeline at a sample: activities and notes.
    /// </summary>
    public interface IRecordTimed
    {
        int startSample { get; }
    }
}
