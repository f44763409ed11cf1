using UnityEngine;

namespace RalmeTor.Core
{
	/// <summary>
	/// Create an (regeneratable) identifier field. 
	/// </summary>
	public class GeneratedIdentifierAttribute : PropertyAttribute
	{
	}
}
