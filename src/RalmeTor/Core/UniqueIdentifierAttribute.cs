using UnityEngine;

namespace RalmeTor.Core
{
	/// <summary>
	/// Create a field that can only have a unique (automatically generated) identifier.
	/// </summary>
	public class UniqueIdentifierAttribute : PropertyAttribute
	{
	}
}
