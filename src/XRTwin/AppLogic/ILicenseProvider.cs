namespace XRTwin.AppLogic
{
    /// <summary>
    /// Source of the licence state and of the features the licence grants (see <see cref="LicenseProvider"/>).
    /// </summary>
    public interface ILicenseProvider
    {
        delegate void StatusChangedHandler(bool p_isValid, ILicenseProvider p_provider);

        event StatusChangedHandler StatusChanged;

        void Init();
        void Reset();
        FeatureRegistry.Feature[] GetLicenseFeatures();
    }
}
