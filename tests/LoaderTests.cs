/*
 * Runs the subassembly end to end inside an isolated temp folder, the way the host loads it, and
 * checks the printed results and the cached proxy DLL. The constructor copies the host, the DLL
 * and the template into the folder. Run then starts the host under mono with the chosen method
 * names and returns its exit code and combined output. Dispose removes the folder afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Subassembly.Tests
{
    /// <summary>
    /// Runs the loader as Civil 3D does: the stand-in host, the subassembly DLL and the template in a fresh folder.
    /// </summary>
    public class LoaderTests : IDisposable
    {
        /// <summary>
        /// Expected text after each "Method: " prefix printed by the proxy.
        /// </summary>
        private const string Filled = "CH_DE_Kabeltrog_Ausfuehrungsart_1_V2020 from 1d40d0dbd0994b6bbd586716abd2be9e on runtime 13.0.613.0";
        /// <summary>
        /// xUnit creates a new instance for each test, so each test starts with its own empty
        /// folder and no proxy left over.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public LoaderTests()
        {
            Directory.CreateDirectory(_dir);
            foreach (string file in new[] { "Civil3D.exe", "Subassembly.dll", "ProxyDllTemplate.tpl" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(_dir, file));
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string Template => Path.Combine(_dir, "ProxyDllTemplate.tpl");

        private string Proxy => Path.Combine(_dir, "1d40d0dbd0994b6bbd586716abd2be9e_Proxy.dll");

        private int Run(out string output, params string[] methods)
        {
            var start = new ProcessStartInfo("mono", "Civil3D.exe Subassembly.dll " + string.Join(" ", methods))
            {
                WorkingDirectory = _dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process host = Process.Start(start))
            {
                // Stderr is read asynchronously while stdout is read to the end, so a full stderr
                // pipe cannot stall the child while this thread waits on stdout.
                string error = host.StandardError.ReadToEndAsync().Result;
                output = host.StandardOutput.ReadToEnd() + error;
                host.WaitForExit();
                return host.ExitCode;
            }
        }

        [Fact]
        public void DrawCompilesTheProxyAndReachesIt()
        {
            Assert.Equal(0, Run(out string output, "Draw"));
            Assert.Equal("Draw: " + Filled, output.Trim());
            Assert.True(File.Exists(Proxy));
        }

        [Fact]
        public void QueriesReachTheProxy()
        {
            Assert.Equal(0, Run(out string output, "GetLogicalNames", "GetInputParameters", "GetOutputParameters"));
            // Each invoked method prints one line, in the order the methods were named.
            Assert.Equal(new[] { "GetLogicalNames: " + Filled, "GetInputParameters: " + Filled, "GetOutputParameters: " + Filled },
                output.Trim().Split('\n'));
        }

        [Fact]
        public void ProxyIsCompiledAgainOnlyWhenTheTemplateIsNewer()
        {
            Assert.Equal(0, Run(out _, "Draw"));
            DateTime proxyTime = File.GetLastWriteTime(Proxy);
            // Renaming the printed prefix makes a recompiled proxy distinguishable from the cached
            // one.
            File.WriteAllText(Template, File.ReadAllText(Template).Replace("\"Draw\"", "\"Redraw\""));

            // A template older than the proxy leaves the existing proxy in use, so the output
            // still starts with "Draw: ".
            File.SetLastWriteTime(Template, proxyTime.AddMinutes(-1));
            Run(out string output, "Draw");
            Assert.StartsWith("Draw: ", output);

            File.SetLastWriteTime(Template, proxyTime.AddMinutes(1));
            Run(out output, "Draw");
            Assert.StartsWith("Redraw: ", output);

            // Once a proxy exists, the template is no longer needed to run.
            File.Delete(Template);
            Assert.Equal(0, Run(out output, "Draw"));
            Assert.StartsWith("Redraw: ", output);
        }

        [Fact]
        public void ErrorPaths()
        {
            // In a fresh folder there is no proxy either, so loading fails during type
            // initialization.
            File.Delete(Template);
            Assert.NotEqual(0, Run(out string output, "Draw"));
            Assert.Contains("TypeInitializationException", output);

            File.WriteAllText(Template, "not C#");
            Assert.NotEqual(0, Run(out output, "Draw"));
            Assert.Contains("Failed to compile assembly from source!", output);
        }
    }
}
