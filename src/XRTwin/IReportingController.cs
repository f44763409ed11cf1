namespace XRTwin
{
    /// <summary>
    /// The controller of the reporting mode's timeline, as the bottom panel holds it.
    /// </summary>
    public interface IReportingController
    {
    }
}
