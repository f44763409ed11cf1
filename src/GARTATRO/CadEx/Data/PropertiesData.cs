using System.Collections.Generic;

namespace GARTATRO.CadEx.Data
{
    /// <summary>
    /// The properties of one imported element, by name.
    /// </summary>
    public class PropertiesData : Dictionary<string, string>
    {
    }
}
