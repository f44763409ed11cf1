namespace XRTwin.Data
{
    /// <summary>
    /// What every entity of the data model is.
    /// </summary>
    public interface IEntityBase
    {
    }
}
