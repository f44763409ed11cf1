namespace XRTwin
{
    /// <summary>
    /// One command's work, as CommandController routes it by name: Validate tells whether it may run.
    /// </summary>
    public interface ICommandRouter
    {
        void Execute();
        bool Validate();
    }
}
