/*
 * Checks plugin loading: the priority loader must register the "OPlan" tab with its short name,
 * symbol and icon, and every component in the plugin assembly must sit on that tab, carry an icon
 * unless hidden, and have its own GUID.
 */
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using MiveRix.Utils;
using Xunit;

namespace MiveRix.Tests
{
    public class LoadTests
    {
        [Fact]
        public void PriorityLoad_SetsUpTheOPlanTab()
        {
            Assert.Equal(GH_LoadingInstruction.Proceed, new TabProperties().PriorityLoad());

            var server = Instances.ComponentServer;
            Assert.Equal("OP", server.GetCategoryShortName("OPlan"));
            Assert.Equal('O', server.GetCategorySymbolName("OPlan"));
            Assert.NotNull(server.GetCategoryIcon("OPlan"));
        }

        [Fact]
        public void EveryComponent_IsOnTheOPlanTab_WithItsIcon()
        {
            // Creates every concrete GH_Component type in the assembly through its parameterless
            // constructor.
            var components = typeof(MiveRixInfo).Assembly.GetTypes()
                .Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (GH_Component)System.Activator.CreateInstance(t)).ToList();

            // An exact count, so adding or removing a component means changing it.
            Assert.Equal(34, components.Count);
            Assert.All(components, c =>
            {
                Assert.Equal("OPlan", c.Category);
                // A hidden component has no toolbar button, and so needs no icon.
                if (c.Exposure != GH_Exposure.hidden) Assert.NotNull(c.Icon_24x24);
            });
            Assert.Equal(34, components.Select(c => c.ComponentGuid).Distinct().Count());
        }
    }
}
