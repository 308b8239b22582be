using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DorteTor.Components.Generate;
using DorteTor.Components.Output;
using DorteTor.Components.TextToImage;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace DorteTor.Example
{
    /// <summary>
    /// Does Grasshopper's part: loads DorteTor.dll through the stand-in host, prints what it
    /// offers, then builds and solves a text-to-image definition against a ComfyUI server.
    /// Arguments: [server URL] [positive prompt] [preview PNG path].
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string serverUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:8188";
            string prompt = args.Length > 1 ? args[1] : "a small timber pavilion in a birch forest";
            string previewPath = Path.GetFullPath(args.Length > 2 ? args[2] : "preview.png");

            var server = Instances.ComponentServer;
            if (!server.LoadAssembly(Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DorteTor.dll"))))
            {
                Console.WriteLine("The plug-in stopped its own loading.");
                return 1;
            }

            var info = server.Libraries.Single();
            Console.WriteLine($"{info.Name} {info.AssemblyVersion}");
            Console.WriteLine(info.Description);
            Console.WriteLine($"Author: {info.AuthorName} <{info.AuthorContact}>");
            Console.WriteLine($"Tab: {server.CategoryShortNames["DorteTor"]} '{server.CategorySymbols["DorteTor"]}'");
            foreach (var category in server.ObjectsByCategory())
            {
                foreach (var sub in category.OrderBy(g => g.Key))
                    Console.WriteLine($"  {category.Key} / {sub.Key}: {sub.Count()} components");
            }

            // TTI Workflow Selector -> SD15 TTI Params -> TTI Workflow Editor -> Generate Media -> Image Preview
            var doc = new GH_Document();
            var selector = doc.AddObject(new TTIWorkflowSelector());
            var parameters = doc.AddObject(new SD15TTIWorkflowParams());
            var editor = doc.AddObject(new TTIWorkflowEditor());
            var generate = doc.AddObject(new Generate());
            var preview = doc.AddObject(new ImagePreview());
            doc.Wire(selector, 0, editor, 0);
            doc.Wire(parameters, 0, editor, 1);
            doc.Wire(editor, 0, generate, 1);
            doc.Wire(generate, 2, preview, 0);
            doc.SetValue(parameters, 0, prompt);
            doc.SetValue(generate, 0, serverUrl);
            doc.SetValue(generate, 2, true);
            Console.WriteLine($"Running {Value(selector, 1)} on {serverUrl}...");

            var watch = Stopwatch.StartNew();
            string status = "";
            while (watch.Elapsed.TotalMinutes < 11)
            {
                Rhino.RhinoApp.PumpUiQueue();
                doc.NewSolution();
                status = Value(generate, 0);
                // An empty status means Generate was not solved: something upstream failed.
                if (status == "" || status == "Completed" || status == "Error" || status == "Timeout")
                    break;
                Thread.Sleep(100);
            }

            Console.WriteLine($"Status: {status}");
            foreach (var obj in doc.Objects.Where(o => o.RuntimeMessages.Count > 0))
                Console.WriteLine($"{obj.Name}: {string.Join("; ", obj.RuntimeMessages.Select(m => m.Text))}");
            foreach (var media in ((GH_Param)generate.Params.Output[2]).VolatileData)
                Console.WriteLine($"Media: {media}");
            if (status != "Completed")
                Console.WriteLine(Value(generate, 3));
            Console.WriteLine($"Preview: {Value(preview, 0)}");

            using (var bitmap = new GH_Canvas().Draw(preview))
                bitmap.Save(previewPath, System.Drawing.Imaging.ImageFormat.Png);
            Console.WriteLine($"Preview component drawn to {previewPath}");
            return status == "Completed" ? 0 : 1;
        }

        private static string Value(GH_Component component, int output)
            => ((GH_Param)component.Params.Output[output]).VolatileData.FirstOrDefault()?.ToString() ?? "";
    }
}
