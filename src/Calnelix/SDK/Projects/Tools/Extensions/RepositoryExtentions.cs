/*
 * Finds where a configuration type is stored by reading the ModulePath of its
 * RepositoryElementAttribute. The generic and object overloads both reduce to the Type overload.
 */
using System;
using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.Configurations;
using log4net;

namespace Calnelix.SDK.Projects.Tools.Extensions
{
    internal static class RepositoryExtentions
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(RepositoryExtentions));

        public static string GetRelativeConfigPath(Type moduleType)
        {
            if (moduleType.IsAssignableFrom(typeof (IConfiguration)))
                throw new Exception("must implement IConfiguration");

            RepositoryElementAttribute attribute = moduleType.GetAttribute<RepositoryElementAttribute>();
            if (attribute == null)
            {
                // A missing attribute is logged as fatal before it is thrown, so the failure is
                // recorded even if a caller catches it.
                var fatal = new ProjectAttributeException();

                _log.Fatal(fatal);

                throw fatal;
            }

            return attribute.ModulePath;
        }

        public static string GetRelativeConfigPath<T>() where T : class, IConfiguration
        {
            return GetRelativeConfigPath(typeof(T));
        }

        public static string GetRelativeConfigPath(object o)
        {
            return GetRelativeConfigPath(o.GetType());
        }
    }
}
