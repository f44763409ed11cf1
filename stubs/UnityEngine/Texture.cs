// Stand-in for the Unity engine: Texture (rendering: a plain object).
namespace UnityEngine
{
    public class Texture : Object { }
}
