// Stand-in for the Unity engine: KeyCode, with Unity's values for the keys the code names.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Return = 13, Escape = 27, Space = 32, R = 114, Delete = 127,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, PageUp = 280, PageDown = 281,
        RightShift = 303, LeftShift = 304, LeftControl = 306
    }
}
