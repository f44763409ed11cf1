/*
 * Searches every assembly loaded in the current app domain for types by assignability, attribute
 * or full name. The queries are lazy, so each enumeration scans the assemblies again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Calnelix.SDK.Projects.Tools.Extensions
{
	public static class TypesHelper
	{
		public static IEnumerable<Type> Implements<T>() where T : class
		{
			Type iType = typeof(T);
			// Includes T itself, abstract types and interfaces; ImplementsConcrete removes the
			// abstract ones.
			return GetAllTypesAllAssemblies().Where(p => iType.IsAssignableFrom(p));
		}

		public static IEnumerable<Type> SubInrefaces<T>() where T : class
		{
			Type iType = typeof(T);
			return GetAllTypesAllAssemblies().Where(p => iType.IsAssignableFrom(p) && p.IsInterface);
		}

		public static IEnumerable<Type> ImplementsConcrete(Type type)
		{
			return GetAllTypesAllAssemblies().Where(p => !p.IsAbstract && type.IsAssignableFrom(p));
		}

		public static IEnumerable<Type> ImplementsConcrete<T>() where T : class
		{
			return ImplementsConcrete(typeof(T));
		}

		public static IEnumerable<Type> GetAllTypesAllAssemblies()
		{
			return AppDomain.CurrentDomain.GetAssemblies().SelectMany(s =>
			{
				Type[] types = null;

				try
				{
					types = s.GetTypes();
				}
				catch
				{
					// An assembly whose types cannot be loaded contributes no types, and the scan
					// carries on.
					return new Type[] { };
				}

				return types;
			})
			.Where(t => t != null);
		}

		public static IEnumerable<Type> WhereAttributeIs<T>(this IEnumerable<Type> types) where T : Attribute
		{
			return types.Where(t => t.HasAttribute<T>() );
		}

		public static Type GetTypeByName(string name)
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
				foreach (var type in assembly.GetTypes())
					if (type.FullName == name)
						return type;
			// Reached only when no loaded type has that full name.
			throw new ArgumentNullException();
		}
	}
}
