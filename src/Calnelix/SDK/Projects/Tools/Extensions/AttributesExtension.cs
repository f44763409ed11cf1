/*
 * Reflection helpers that look up attributes on types and members, and read, write or invoke
 * fields, properties and methods without knowing their kind in advance. Attribute lookups that
 * return values pass inherit=false, so they see only attributes declared directly on the type or
 * member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Calnelix.SDK.Projects.Tools.Extensions
{
    public static class AttributesExtension
    {
		public static bool HasAttribute<T>(this Type t) where T : Attribute
		{
			// Attribute.IsDefined also looks at inherited attributes, so this can be true for an
			// attribute that GetAttribute does not return.
			return Attribute.IsDefined(t, typeof(T));
		}

        internal static bool HasAttribute<T>(this MemberInfo m) where T : Attribute
        {
            return Attribute.IsDefined(m, typeof(T));
        }

        public static T GetAttribute<T>(this Type t) where T : Attribute
		{
			// SingleOrDefault yields null when the attribute is absent and throws when more than
			// one instance is applied.
			return t.GetCustomAttributes(typeof(T), false).SingleOrDefault() as T;
        }

		public static List<T> GetAttributes<T>(this Type t) where T : Attribute
		{
			return (t.GetCustomAttributes(typeof(T), false)).Cast<T>().ToList();
		}

		public static T GetCustomAttribute<T>(this object o) where T : Attribute
		{
			// A Type passed as an object would otherwise be inspected as System.Type itself rather
			// than as the type it describes.
			if (o is Type)
				throw new Exception("use GetAttribute on types");
			return GetAttribute<T>(o.GetType());
		}

		public static List<T>  GetCustomAttributes<T>(this object o) where T : Attribute
		{
			if (o is Type)
				throw new Exception("use GetAttribute on types");
			return GetAttributes<T>(o.GetType());
		}

        public static T GetAttribute<T>(this MemberInfo t) where T : Attribute
		{
			return t.GetCustomAttributes(typeof(T), false).SingleOrDefault() as T;
		}

		public static bool HasAttribute<T>(this PropertyInfo t) where T : Attribute
		{
			return Attribute.IsDefined( t, typeof(T));
		}

        internal static Type GetMemberType(this MemberInfo member)
        {
            // Any member that is neither a method nor a property is cast to FieldInfo, so events
            // or constructors throw here.
            if (member is MethodInfo)
                return ((MethodInfo)member).ReturnType;
            if (member is PropertyInfo)
                return ((PropertyInfo)member).PropertyType;
            return ((FieldInfo)member).FieldType;
        }

        public static void SetMemberValue(this MemberInfo member, object instance, object value)
        {
            if (member is MethodInfo)
            {
                var m = (MethodInfo)member;
                // A method with parameters receives value as its only argument; a parameterless
                // method is invoked and value is ignored.
                if (m.GetParameters().Any())
                    m.Invoke(instance, new[] { value });
                else
                    m.Invoke(instance, null);
            }
            else if (member is PropertyInfo)            
                ((PropertyInfo)member).SetValue(instance, value, null);            
            else
                ((FieldInfo)member).SetValue(instance, value);
        }

        public static T GetMemberValue<T>(this MemberInfo member, object instance) where T : class
        {
            object val;
            if (member is PropertyInfo)
                val = ((PropertyInfo)member).GetValue(instance, null);
            else
                val = ((FieldInfo)member).GetValue(instance);
            // Returns null both for a null value and for a value that is not a T.
            return val as T;
        }

        public static Action GetAction(this MethodInfo member, object instance, object[] parameters = null)
        {
            return () => member.Invoke(instance, parameters);
        }

        public static IEnumerable<MemberInfo>  GetMebmebersWithAttribute<T>(this object obj) where T : Attribute
        {
            // Uses GetMembers, so only public members of the object's runtime type are considered.
            return (from prop in obj.GetType().GetMembers()
                    let attr = Attribute.IsDefined(prop, typeof(T))
                    where attr 
                    select prop);
        }
    }

}
