using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.CodeDom.Compiler;
using Microsoft.CSharp;

namespace Subassembly
{
    /// <summary>
    /// Sample calling class for the proxy
    /// </summary>
    internal class CH_DE_Kabeltrog_Ausfuehrungsart_1_V2020
    {
        #region Private Static Member

        /// <summary>
        /// Create proxy
        /// </summary>
        static CH_DE_Kabeltrog_Ausfuehrungsart_1_V2020()
        {    
            // The proxy DLL is kept beside this assembly, but the template is read from beside the
            // host executable, so the two may sit in different folders.
            string currentAssemblyDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string proxyDllFile = System.IO.Path.Combine(currentAssemblyDir, "1d40d0dbd0994b6bbd586716abd2be9e_Proxy.dll");
            string executableDir = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string codeTemplateFile = System.IO.Path.Combine(executableDir, "ProxyDllTemplate.tpl");

            bool bNeedRecompile = false;
            // A missing proxy is always rebuilt. If the template is also missing, ReadAllText
            // below throws, and the caller sees it as a TypeInitializationException.
            if (!System.IO.File.Exists(proxyDllFile))
                bNeedRecompile = true;
            else if (System.IO.File.Exists(codeTemplateFile))
            {
                DateTime proxyLastWriteTime = System.IO.File.GetLastWriteTime(proxyDllFile);
                DateTime codeTemplateLastWriteTime = System.IO.File.GetLastWriteTime(codeTemplateFile);
                // Only a strictly newer template triggers a rebuild; equal timestamps keep the
                // existing proxy.
                if (proxyLastWriteTime < codeTemplateLastWriteTime)
                    bNeedRecompile = true;
            }
            else
                bNeedRecompile = false; //code template file does not exist: load the existing proxy dll

            if (bNeedRecompile)
            {
                string strCodeTemplate = System.IO.File.ReadAllText(codeTemplateFile);
                // These placeholders are filled with this class's name, the XAML file name and the
                // runtime version before compiling.
                string replacedCode = strCodeTemplate.Replace("%SubassemblyClassName_Proxy%", "CH_DE_Kabeltrog_Ausfuehrungsart_1_V2020");
                replacedCode = replacedCode.Replace("%XamlFileName_Proxy%", "1d40d0dbd0994b6bbd586716abd2be9e");
                replacedCode = replacedCode.Replace("%Version_Proxy%", "13.0.613.0");
                string[] referencedAssemblies = { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };

                // Once the old proxy is deleted, a failed compile leaves no proxy behind, so the
                // next load tries to compile again.
                if (System.IO.File.Exists(proxyDllFile))
                    System.IO.File.Delete(proxyDllFile);

                CompileCodes(replacedCode, referencedAssemblies, proxyDllFile); //compile into proxy dll
            }

            InitializeMethods(proxyDllFile);
        }
        #endregion

        #region Private Static Methods
        /// <summary>
        /// Initialize all the methods 
        /// </summary>
        /// <param name="dllFile"></param>
         static void InitializeMethods(string dllFile)
        {
            // Any failure while loading is swallowed here, which leaves the method fields and the
            // proxy instance null.
            try
            {
                var proxyDll = System.Reflection.Assembly.LoadFrom(dllFile);
                // Passing true makes a missing type throw rather than return null. The type is
                // looked up by its full name inside the proxy DLL.
                Type proxyClassType = proxyDll.GetType("Autodesk.SubassemblyComposer.CivilRuntime.CH_DE_Kabeltrog_Ausfuehrungsart_1_V2020", true); //add namespace for the full name if there's any

                // GetMethod by name gives null for a missing method and throws if the name is
                // overloaded.
                _DrawMethod = proxyClassType.GetMethod("Draw");
                _GetLogicalNamesMethod = proxyClassType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = proxyClassType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = proxyClassType.GetMethod("GetOutputParameters");

                // There is one proxy instance per process, shared by every instance of this class.
                _subassemblyProxy = Activator.CreateInstance(proxyClassType);
              
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Compile all the codes into a dll file with references to certain assemblies such as winforms, system.dll.
        /// </summary>
        /// <param name="sourceCodes"></param>
        /// <param name="assembliesReferenced"></param>
        /// <param name="outputDLLPath"></param>
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks for debug information. The output is a DLL, not an
            // executable.
            CompilerParameters compilerParameters = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            compilerParameters.GenerateExecutable = false;

            using (Microsoft.CSharp.CSharpCodeProvider csharpCodeProvider = new CSharpCodeProvider())
            {
                CompilerResults compilerResults = csharpCodeProvider.CompileAssemblyFromSource(compilerParameters, sourceCodes);

                if (compilerResults.Errors.HasErrors)
                {
                    throw new ApplicationException("Failed to compile assembly from source!" + compilerResults.Errors.ToString());
                }
            }
        }
        #endregion

        #region Proxy members
        private static object _subassemblyProxy;

        private static System.Reflection.MethodInfo _DrawMethod;

        private static System.Reflection.MethodInfo _GetLogicalNamesMethod;

        private static System.Reflection.MethodInfo _GetInputParametersMethod;

        private static System.Reflection.MethodInfo _GetOutputParametersMethod;

        /// <summary>
        /// This function is used to invoke the method which has the same signature with 
        /// Draw method of SubassemblyBaseProxyClass class.
        /// </summary>
        public void Draw()
        {
            // Passing null as the arguments means the proxy method must take no parameters. An
            // exception thrown inside it arrives wrapped in a TargetInvocationException.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        /// <summary>
        /// This function is used to invoke the method which has the same signature with 
        /// GetLogicalNames method of SubassemblyBaseProxyClass class.
        /// </summary>
        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        /// <summary>
        /// This function is used to invoke the method which has the same signature with 
        /// GetOutputParameters method of SubassemblyBaseProxyClass class.
        /// </summary>
        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        /// <summary>
        /// This function is used to invoke the method which has the same signature with 
        /// GetInputParameters method of SubassemblyBaseProxyClass class.
        /// </summary>
        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
        #endregion
    }
}
