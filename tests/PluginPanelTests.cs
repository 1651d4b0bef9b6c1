/*
 * Checks that executing the SEM plugin panel's close command raises its Closed event exactly once.
 */
using Maps.Host;
using Rendario.Applications.Perseus.Plugin.SEM;
using Xunit;

namespace Tests
{
    public class PluginPanelTests
    {
        [Fact]
        public void CloseCommandRaisesClosed()
        {
            var plugin = new SemPlugin();
            plugin.Initialize(new HostServices());
            var closed = 0;
            plugin.PluginPanel.Closed += (sender, args) => closed++;

            // The counter tells one raise apart from none or several.
            plugin.PluginPanel.CloseCommand.Execute(null);

            Assert.Equal(1, closed);
        }
    }
}
