/*
 * Registers the short name, symbol and icon of the "DorteTor" ribbon tab when Grasshopper runs
 * priority loading, ahead of component loading.
 */
using Grasshopper;
using Grasshopper.Kernel;
using static DorteTor.Properties.Resources;

namespace DorteTor.Utils
{
    public class TabProperties : GH_AssemblyPriority
    {
        public override GH_LoadingInstruction PriorityLoad()
        {
            GH_ComponentServer Server = Instances.ComponentServer;
            Server.AddCategoryShortName("DorteTor", "AT");
            Server.AddCategorySymbolName("DorteTor", 'A');
            Server.AddCategoryIcon("DorteTor", About);
            // Proceed lets Grasshopper go on loading the assembly.
            return GH_LoadingInstruction.Proceed;
        }
    }
}
