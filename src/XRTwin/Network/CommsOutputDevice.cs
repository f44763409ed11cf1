/*
 * Output device entry named by a string; valid only when the name is non-empty.
 */
namespace XRTwin.Network
{
    public struct CommsOutputDevice
    {
        public string name;
        public bool IsValid() => !string.IsNullOrEmpty(name);
    }
}
