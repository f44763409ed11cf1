namespace XRTwin.Data
{
    /// <summary>
    /// A configuration of the data model: the plain one (ModelConfiguration) or the asset
    /// (XRModelConfiguration).
    /// </summary>
    public interface IModelConfiguration
    {
    }
}
