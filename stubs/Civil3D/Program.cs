// Stand-in for Civil 3D, the host that loads the subassembly: not Civil 3D itself.
// Loads the subassembly DLL named first, creates its class by reflection and calls the methods named after it, in order.
using System;
using System.Reflection;

namespace Civil3D
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Type subassemblyType = Assembly.LoadFrom(args[0]).GetType("Subassembly.CH_DE_Kabeltrog_Ausfuehrungsart_1_V2020", true);
            object subassembly = Activator.CreateInstance(subassemblyType);
            for (int i = 1; i < args.Length; i++)
                subassemblyType.GetMethod(args[i]).Invoke(subassembly, null);
        }
    }
}
