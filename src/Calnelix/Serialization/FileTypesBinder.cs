using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace Calnelix.Serialization
{
    /// <summary>
    /// Lets a BinaryFormatter read only the types that a file of the given type holds: the type, the types of its
    /// serialized fields at any depth, and the SDK types derived from an SDK type among them. Any other type is refused.
    /// </summary>
    public class FileTypesBinder : SerializationBinder
    {
        private readonly HashSet<Type> m_types = new HashSet<Type>();

        /// <param name="type">Type of the object the file holds</param>
        public FileTypesBinder(Type type)
        {
            Admit(type);
        }

        private void Admit(Type type)
        {
            if (type == null || !m_types.Add(type))
                return;

            Admit(type.GetElementType());
            foreach (Type argument in type.GetGenericArguments())
                Admit(argument);

            if (type.Assembly == typeof(FileTypesBinder).Assembly)
            {
                foreach (Type derived in type.Assembly.GetTypes())
                {
                    if (type.IsAssignableFrom(derived))
                        Admit(derived);
                }
            }

            if (!type.IsSerializable)
                return;
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsNotSerialized)
                        Admit(field.FieldType);
                }
            }
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !m_types.Contains(type))
                throw new SerializationException("Type " + typeName + " is not expected in this file");
            return type;
        }
    }
}
