// Stand-in for Unity's XR plug-in management: the general settings and their loader manager. No headset is
// present, so no settings asset is loaded (Instance stays null until code sets one), initializing finds no
// loader (activeLoader stays null) and a started loader runs no subsystem.
namespace UnityEngine.XR.Management
{
    public class XRManagerSettings : ScriptableObject
    {
        public bool isInitializationComplete { get; private set; }
        public XRLoader activeLoader { get; private set; }
        public void InitializeLoaderSync() { isInitializationComplete = true; }
        public void StartSubsystems() { }
        public void StopSubsystems() { }
        public void DeinitializeLoader() { isInitializationComplete = false; }
    }

    public abstract class XRLoader : ScriptableObject
    {
        public abstract T GetLoadedSubsystem<T>() where T : class, ISubsystem;
    }

    public class XRGeneralSettings : ScriptableObject
    {
        public static XRGeneralSettings Instance { get; set; }
        public XRManagerSettings Manager { get; set; }
    }
}
