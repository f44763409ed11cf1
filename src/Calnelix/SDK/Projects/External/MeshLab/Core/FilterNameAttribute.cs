/*
 * Declares two attributes that each carry a name set once in the constructor: one marks classes
 * with a filter name, the other marks properties with a parameter name.
 */
using System;

namespace Calnelix.SDK.Projects.External.MeshLab.Core
{

	[AttributeUsage(AttributeTargets.Class)]
	public class FilterNameAttribute : Attribute
	{
		public string Name { get; private set; }
		public FilterNameAttribute(string name)
		{
			Name = name;
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class ParamNameAttribute : Attribute
	{
		public string Name { get; private set; }
		public ParamNameAttribute(string name)
		{
			Name = name;
		}
	}
}
