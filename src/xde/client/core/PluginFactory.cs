/*
 * Supplies the core plugin's module factories: loadFactories appends one new instance of each of
 * sixteen factory types to the caller's list, in a fixed order.
 */
using System.Collections.Generic;

using xde.client.core;

namespace xde.client.core
{
public class PluginFactory : IPluginFactory
{
    public static string pluginName
    {
        get {return "core";}
    }

    /// <summary>
    /// Differs from pluginName, which returns "core"; the two are separate strings.
    /// </summary>
    public string name {get {return "corePlugin";}}

    /// <summary>
    /// Appends to the list as given without clearing it, so calling it twice adds every factory
    /// twice.
    /// </summary>
    public void loadFactories(List<IModuleFactory> factories)
    {
        factories.Add(new webserviceModuleFactory());
        factories.Add(new devicesModuleFactory());
        factories.Add(new welderModuleFactory());
        factories.Add(new composite_jointsModuleFactory());
        factories.Add(new couplingsModuleFactory());
        factories.Add(new recordModuleFactory());
        factories.Add(new skeletonModuleFactory());
        factories.Add(new sweptVolumeModuleFactory());
        factories.Add(new sceneModuleFactory());
        factories.Add(new jointsModuleFactory());
        factories.Add(new variablesModuleFactory());
        factories.Add(new collisionModuleFactory());
        factories.Add(new raycastingModuleFactory());
        factories.Add(new fewireModuleFactory());
        factories.Add(new rigidbody_extModuleFactory());
        factories.Add(new beamModuleFactory());
    }
}
} // namespace xde.client.core
