using System.Globalization;
using System.Reflection;

namespace Calnelix.SDK.Projects.External.MeshLab.Core
{
    public static class ParamHelper
    {
        /// <summary>
        /// Numbers are written with the invariant culture and booleans in lower case, as MeshLab
        /// reads them.
        /// </summary>
        public static FilterParam CreateParm(object value, TypeParam type)
        {
            var param = new FilterParam { Type = type };
            var bounded = value as BoundedFloat;
            if (bounded != null)
            {
                param.Value = Format(bounded.Value);
                param.Min = Format(bounded.Min);
                param.Max = Format(bounded.Max);
            }
            else
            {
                param.Value = Format(value);
            }
            return param;
        }

        /// <summary>
        /// The name MeshLab knows the parameter by: its ParamNameAttribute, else the property name.
        /// </summary>
        public static string GetPpteName(PropertyInfo property)
        {
            var attribute = property.GetCustomAttribute<ParamNameAttribute>();
            return attribute != null ? attribute.Name : property.Name;
        }

        private static string Format(object value)
        {
            if (value is float)
                return ((float)value).ToString(CultureInfo.InvariantCulture);
            if (value is bool)
                return value.ToString().ToLower();
            return value.ToString();
        }
    }
}
