// Stand-in for the Unity engine: Texture2D (rendering: a plain object).
namespace UnityEngine
{
    public class Texture2D : Texture { }
}
