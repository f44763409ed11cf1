/*
 * Holds one shared integer constant, WS_OFFSET, set to 1024.
 */
namespace XRTwin.Data
{
    internal class FeatureUtils
    {
        public const int WS_OFFSET = 1024;
    }
}
