namespace GARTATRO.CadExchanger.Importer
{
    /// <summary>
    /// Environment initialization based on physical platform.
    /// </summary>
    public interface IInitializationStrategy
    {
        /// <summary>
        /// Called to prepare the process environment for the current platform.
        /// </summary>
        void Initialize();
    }
}
