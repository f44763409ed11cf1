// Stand-in for Zenject: [Inject] marks the fields, properties and methods that DiContainer fills or calls
// (fields and properties first, then methods, base classes before derived ones).
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor)]
    public class InjectAttribute : Attribute
    {
    }
}
