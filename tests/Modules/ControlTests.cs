using System.Linq;
using RalmeTor.Control.Component;
using Xunit;

namespace Tests.Modules
{
    public class ControlTests : ModuleScene
    {
        [Fact]
        public void The_core_installer_loads_the_control_installer_which_registers_its_plugin_and_binds_its_components()
        {
            var container = Boot().Container;

            Assert.NotSame(container.Resolve<UCControlEfforts>(), container.Resolve<UCControlEfforts>());
            Assert.NotNull(container.Resolve<UCControlUrdfExporter>());
            var client = new xde.client.XdeClient(new xsm2.XsmClient("plugins"));
            Assert.Contains(xde.client.control.PluginFactory.pluginName, client.loadPlugins());
        }
    }
}
