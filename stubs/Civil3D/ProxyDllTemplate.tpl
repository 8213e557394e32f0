// Stand-in for the proxy template that Civil 3D ships: not Civil 3D's own.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        private static void Run(string method)
        {
            Console.WriteLine(method + ": %SubassemblyClassName_Proxy% from %XamlFileName_Proxy% on runtime %Version_Proxy%");
        }

        public void Draw() { Run("Draw"); }
        public void GetLogicalNames() { Run("GetLogicalNames"); }
        public void GetInputParameters() { Run("GetInputParameters"); }
        public void GetOutputParameters() { Run("GetOutputParameters"); }
    }
}
