/*
 * Contract for configuration files that carry a settable integer version.
 */
using System;

namespace Calnelix.SDK.Projects.Configurations
{
    public interface IConfigFile
    {
        int Version { get; set; }
    }
}
