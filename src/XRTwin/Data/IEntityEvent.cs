namespace XRTwin.Data
{
    /// <summary>
    /// An event of the entity managers about entities (their creation).
    /// </summary>
    public interface IEntityEvent
    {
    }
}
