/*
 * Drives the ComfyUI loader component inside a Grasshopper document. One test points it at the
 * portable folder under stubs and checks the ready status and the derived models and output paths.
 * It then sets Run, waits for a server on a free port, and kills any process started with that
 * port. The other test checks the status for a missing folder and for a folder that has no
 * launcher script.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Grasshopper.Kernel;
using Xunit;

namespace DorteTor.Tests
{
    /// <summary>
    /// Load ComfyUI on the portable-folder stand-in (stubs/ComfyUI_windows_portable).
    /// </summary>
    public class ComfyUILoaderTests
    {
        /// <summary>
        /// Walks up from the test's base directory to the nearest ancestor that holds
        /// stubs/ComfyUI_windows_portable, so the tests find the folder wherever the build output
        /// sits below it.
        /// </summary>
        private static string PortableFolder()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "ComfyUI_windows_portable")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs", "ComfyUI_windows_portable");
        }

        [Fact]
        public void RunLaunchesTheServerFromThePortableFolder()
        {
            // Binding to port 0 lets the OS pick a free loopback port. The listener is stopped at
            // once so the port is free again; the wait and the cleanup below both look for that
            // port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("COMFYUI_PORT", port.ToString());
            string folder = PortableFolder();
            var doc = new GH_Document();
            var loader = doc.AddObject(new Components.ComfyUILoader.ComfyUILoader());
            doc.SetValue(loader, 0, folder);
            doc.NewSolution();
            Assert.Equal("Ready. Waiting for Run = true.", loader.Out<string>(0));
            Assert.True(loader.Out<bool>(1));
            Assert.Equal(Path.Combine(folder, "ComfyUI", "models"), loader.Out<string>(2));
            Assert.Equal(Path.Combine(folder, "ComfyUI", "output"), loader.Out<string>(3));

            // Input 1 is Run. Only after it turns true does the status change from the ready
            // message to the launch message.
            doc.SetValue(loader, 1, true);
            doc.NewSolution();
            try
            {
                Assert.Equal("ComfyUI launched successfully.", loader.Out<string>(0));
                ComfyServer.WaitUntilUp($"http://127.0.0.1:{port}");
            }
            finally
            {
                // Scans Linux /proc for a process whose command line holds "--port" and this port,
                // and kills it. The NUL separators in cmdline become spaces. The trailing space
                // keeps a run on port 81 from matching a server on 8188.
                foreach (var dir in Directory.GetDirectories("/proc").Where(d => File.Exists(Path.Combine(d, "cmdline"))))
                {
                    // A process may end or become unreadable between listing and reading, so an
                    // error on one entry is ignored and the scan goes on.
                    try
                    {
                        if (File.ReadAllText(Path.Combine(dir, "cmdline")).Replace('\0', ' ').Contains($"--port {port} "))
                            Process.GetProcessById(int.Parse(Path.GetFileName(dir))).Kill();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        [Fact]
        public void InvalidFolderAndMissingLauncherAreReported()
        {
            var doc = new GH_Document();
            var loader = doc.AddObject(new Components.ComfyUILoader.ComfyUILoader());
            doc.SetValue(loader, 0, "/no/such/folder");
            // Run is already true, so the folder check alone decides the result: the
            // invalid-folder status and false on output 1.
            doc.SetValue(loader, 1, true);
            doc.NewSolution();
            Assert.Equal("Invalid ComfyUI folder path.", loader.Out<string>(0));
            Assert.False(loader.Out<bool>(1));

            // An existing but empty folder passes the folder check and fails later, at the lookup
            // of either launcher script.
            doc.SetValue(loader, 0, TestHost.TempDir());
            doc.NewSolution();
            Assert.Equal("Error: Could not find run_nvidia_gpu.bat or run_cpu.bat", loader.Out<string>(0));
        }
    }
}
