using LS.Undo;

namespace XRTwin.Data
{
    /// <summary>
    /// An undo record of the application; its name completes the Undo and Redo menu labels.
    /// </summary>
    public interface IXRRecord : IRecord
    {
        string Name { get; }
    }
}
