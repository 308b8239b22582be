using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;

// Grasshopper solves on one UI thread, and the stand-in has one UI queue that every test pumps.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DorteTor.Tests
{
    /// <summary>
    /// Shared helpers: the host's part (loading the plug-in, a document, outputs, menus) and the
    /// ComfyUI stand-in server.
    /// </summary>
    public static class TestHost
    {
        private static readonly Lazy<bool> loaded = new Lazy<bool>(() => Instances.ComponentServer.LoadAssembly(typeof(DorteTorInfo).Assembly));

        /// <summary>Loads DorteTor.dll into the stand-in host once, as Grasshopper does.</summary>
        public static bool LoadPlugin() => loaded.Value;

        /// <summary>All values of an output after the last solve.</summary>
        public static List<object> Out(this GH_Component component, int output)
            => ((GH_Param)component.Params.Output[output]).VolatileData.ToList();

        /// <summary>The first value of an output, or default when it is empty.</summary>
        public static T Out<T>(this GH_Component component, int output)
        {
            var values = component.Out(output);
            return values.Count > 0 ? (T)values[0] : default;
        }

        /// <summary>The output of that name (or nickname) as text.</summary>
        public static string Text(this GH_Component component, string name)
        {
            int index = component.Params.Output.FindIndex(p => p.Name == name || p.NickName == name);
            return component.Out<string>(index);
        }

        /// <summary>The messages of the last solve at a level.</summary>
        public static List<string> Messages(this GH_DocumentObject obj, GH_RuntimeMessageLevel level)
            => obj.RuntimeMessages.Where(m => m.Level == level).Select(m => m.Text).ToList();

        /// <summary>Clicks a context-menu item of a component and solves what it expired.</summary>
        public static void Click(this GH_DocumentObject obj, string text) => GH_Document.ClickMenuItem(obj, text);

        /// <summary>The texts of a component's own context menu items, without the host's standard ones.</summary>
        public static List<string> MenuTexts(this GH_DocumentObject obj)
            => GH_Document.BuildMenu(obj).Items.OfType<System.Windows.Forms.ToolStripMenuItem>().Where(i => i.Name != "host").Select(i => i.Text).ToList();

        /// <summary>A copy of a component read back from what it wrote, as a saved and reopened document gives, solved.</summary>
        public static T Reloaded<T>(GH_Document doc, T saved) where T : GH_Component
        {
            var chunk = new GH_IO.Serialization.GH_Chunk();
            saved.Write(chunk);
            var copy = (T)Activator.CreateInstance(saved.GetType());
            copy.Read(chunk);
            doc.AddObject(copy);
            doc.NewSolution();
            return copy;
        }

        /// <summary>Sets an input by name or nickname.</summary>
        public static void Set(this GH_Document doc, GH_Component component, string input, params object[] values)
        {
            int index = component.Params.Input.FindIndex(p => p.Name == input || p.NickName == input);
            if (index < 0)
                throw new ArgumentException($"No input {input} on {component.Name}");
            doc.SetValue(component, index, values);
        }

        /// <summary>Wires a workflow selector and a Params component into a workflow editor.</summary>
        public static void WireEditor(this GH_Document doc, GH_Component selector, GH_Component parameters, GH_Component editor)
        {
            doc.Wire(selector, 0, editor, 0);
            doc.Wire(parameters, 0, editor, 1);
        }

        /// <summary>
        /// Gives every input of a Params component but the one named a value of its type that no
        /// other input shares.
        /// </summary>
        public static void FillDistinct(this GH_Document doc, GH_Component parameters, string skip = "")
        {
            for (int i = 0; i < parameters.Params.Input.Count; i++)
            {
                var param = (GH_Param)parameters.Params.Input[i];
                if (param.Name == skip)
                    continue;
                doc.SetValue(parameters, i, param.DataType == typeof(int) ? 100 + i : param.DataType == typeof(double) ? i + 0.25
                    : param.DataType == typeof(bool) ? true : (object)$"{param.NickName}-{i}");
            }
        }

        /// <summary>The keys a Params component emitted whose value shows nowhere in the editor's Changed output.</summary>
        public static List<string> KeysNotChanged(GH_Component parameters, GH_Component editor)
        {
            var changed = editor.Out(4).Cast<string>().ToList();
            return Nodes(parameters.Out<string>(0)).Where(kv => !changed.Any(c => c.EndsWith(" = " + kv.Value))).Select(kv => kv.Key).ToList();
        }

        /// <summary>A workflow file as embedded in DorteTor.dll, e.g. Workflow("TTI", "SD15_TTI.json").</summary>
        public static string Workflow(string family, string file)
        {
            using (var stream = typeof(DorteTorInfo).Assembly.GetManifestResourceStream($"DorteTor.Versions.V2.Workflows.{family}.{file}"))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>Adds Generate Media on a workflow output, pointed at the server with Run true.</summary>
        public static GH_Component AddGenerate(this GH_Document doc, GH_Component workflow, ComfyServer server)
        {
            var generate = doc.AddObject(new DorteTor.Components.Generate.Generate());
            doc.Wire(workflow, 0, generate, 1);
            doc.SetValue(generate, 0, server.Url);
            doc.SetValue(generate, 2, true);
            return generate;
        }

        /// <summary>
        /// Pumps the UI queue, solving what it expires, until Generate's status is terminal.
        /// </summary>
        public static string WaitForGenerate(GH_Document doc, GH_Component generate, int seconds = 60)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                RhinoApp.PumpUiQueue();
                doc.NewSolution();
                string status = generate.Out<string>(0);
                if (status == "Completed" || status == "Error" || status == "Timeout")
                    return status;
                Thread.Sleep(50);
            }
            return generate.Out<string>(0);
        }

        /// <summary>A temp folder for one test.</summary>
        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dortetor-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Writes a PNG of a size filled with a colour.</summary>
        public static string WritePng(string dir, string name, int width, int height, Color color)
        {
            string path = Path.Combine(dir, name);
            using (var bitmap = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bitmap))
                    g.Clear(color);
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }

        /// <summary>The nodes of an API workflow by id.</summary>
        public static Dictionary<string, JsonElement> Nodes(string workflowJson)
            => JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(workflowJson);

        /// <summary>Every link [id, n] in a workflow, as "node.input->id:n".</summary>
        public static List<string> Links(string workflowJson)
            => Nodes(workflowJson).SelectMany(n => n.Value.GetProperty("inputs").EnumerateObject()
                    .Where(i => i.Value.ValueKind == JsonValueKind.Array && i.Value.GetArrayLength() == 2 && i.Value[0].ValueKind == JsonValueKind.String)
                    .Select(i => $"{n.Key}.{i.Name}->{i.Value[0].GetString()}:{i.Value[1]}"))
                .OrderBy(l => l).ToList();
    }

    /// <summary>
    /// The ComfyUI stand-in (stubs/ComfyUI) started with mono on a free loopback port, with its
    /// own input and output folders; stopped on Dispose.
    /// </summary>
    public sealed class ComfyServer : IDisposable
    {
        private readonly Process process;

        public ComfyServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string root = TestHost.TempDir();
            InputDir = Path.Combine(root, "input");
            OutputDir = Path.Combine(root, "output");
            Directory.CreateDirectory(InputDir);
            Directory.CreateDirectory(OutputDir);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ComfyUI.exe");
            process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --port {Port} --input \"{InputDir}\" --output \"{OutputDir}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            WaitUntilUp(Url);
        }

        public int Port { get; }
        public string Url => $"http://127.0.0.1:{Port}";
        public string InputDir { get; }
        public string OutputDir { get; }

        /// <summary>Waits until a ComfyUI server answers /queue at the URL.</summary>
        public static void WaitUntilUp(string url, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            using (var client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(2) })
            {
                while (watch.Elapsed.TotalSeconds < seconds)
                {
                    try
                    {
                        if (client.GetAsync(url + "/queue").Result.IsSuccessStatusCode)
                            return;
                    }
                    catch (Exception)
                    {
                    }
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("ComfyUI stand-in did not start at " + url);
        }

        public void Dispose()
        {
            try
            {
                if (!process.HasExited)
                    process.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
        }
    }
}
