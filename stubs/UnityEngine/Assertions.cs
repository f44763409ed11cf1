// Stand-in for the Unity engine: UnityEngine.Assertions (the files import it; they call no member).
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
