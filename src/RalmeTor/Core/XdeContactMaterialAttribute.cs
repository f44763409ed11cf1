/*
 * Property attribute with no fields or logic; it only marks a field.
 */
using UnityEngine;

namespace RalmeTor.Core
{
    public class XdeContactMaterialAttribute : PropertyAttribute
    {
        public XdeContactMaterialAttribute()
        {
        }
    }
}
