using UnityEngine;

namespace GARTATRO.Utility.Data
{
    /// <summary>
    /// Property attribute <c>SceneAttribute</c> derived from <c>PropertyAttribute</c> class
    /// used to restrain the editor menu to only scene selection.
    /// </summary>
    public class SceneAttribute : PropertyAttribute
    {
    }
}
