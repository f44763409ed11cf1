using UnityEngine;

namespace cysario.unity
{
    /// <summary>
    /// Marks a serialized field that the inspector shows without letting it be edited.
    /// </summary>
    public class ShowOnlyAttribute : PropertyAttribute
    {
    }
}
