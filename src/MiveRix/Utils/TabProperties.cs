using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using MiveRix.Properties;

namespace MiveRix.Utils
{
    /// <summary>
    /// Runs once at load, before components appear, so the tab's short name, symbol and icon are
    /// set up first.
    /// </summary>
    public class TabProperties : GH_AssemblyPriority
    {
        public override GH_LoadingInstruction PriorityLoad()
        {           
            // Access the default ComponentServer instance
            GH_ComponentServer componentServer = Instances.ComponentServer;

            // Set the category shortname
            componentServer.AddCategoryShortName("OPlan", "OP");

            // Set the category symbol
            componentServer.AddCategorySymbolName("OPlan", 'O');

            // Set the category icon
            componentServer.AddCategoryIcon("OPlan", Resources.Logo);

            // Return the loading instruction
            return GH_LoadingInstruction.Proceed;
        }
    }
}
