/*
 * Runs the Generate component against a local ComfyUI server started per test. Each test sets the
 * URL (input 0) and the graph (input 1), then flips Run (input 2) and waits for the status on
 * output 0. The tests check the graph the server received, read back through its history. They
 * also check the media, log and progress outputs and the replay when Run goes false. Two more
 * cases cover a workflow swapped mid-run, where only the newer run may show, and a server-side
 * failure, which must end in Error with the server's message in the log.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using DorteTor.Components.Generate;
using Grasshopper.Kernel;
using Xunit;

namespace DorteTor.Tests
{
    /// <summary>
    /// Generate Media against the ComfyUI stand-in.
    /// </summary>
    public class GenerateTests
    {
        /// <summary>
        /// Two samplers form a chain: KSampler node 4 feeds KSamplerAdvanced node 7, and VAEDecode
        /// reads node 7. Node 4 has seed and node 7 has noise_seed, both 1, to check which seed
        /// inputs Generate rewrites. The latent is 320×192.
        /// </summary>
        private const string Graph = @"{
  ""1"": {""class_type"": ""CheckpointLoaderSimple"", ""inputs"": {""ckpt_name"": ""sd15.safetensors""}},
  ""2"": {""class_type"": ""CLIPTextEncode"", ""inputs"": {""text"": ""a house"", ""clip"": [""1"", 1]}},
  ""3"": {""class_type"": ""EmptyLatentImage"", ""inputs"": {""width"": 320, ""height"": 192, ""batch_size"": 1}},
  ""4"": {""class_type"": ""KSampler"", ""inputs"": {""seed"": 1, ""steps"": 20, ""cfg"": 7, ""sampler_name"": ""euler"", ""scheduler"": ""normal"", ""denoise"": 1,
        ""model"": [""1"", 0], ""positive"": [""2"", 0], ""negative"": [""2"", 0], ""latent_image"": [""3"", 0]}},
  ""5"": {""class_type"": ""VAEDecode"", ""inputs"": {""samples"": [""7"", 0], ""vae"": [""1"", 2]}},
  ""6"": {""class_type"": ""SaveImage"", ""inputs"": {""filename_prefix"": ""test"", ""images"": [""5"", 0]}},
  ""7"": {""class_type"": ""KSamplerAdvanced"", ""inputs"": {""add_noise"": ""enable"", ""noise_seed"": 1, ""steps"": 20, ""cfg"": 7, ""sampler_name"": ""euler"",
        ""scheduler"": ""normal"", ""start_at_step"": 10, ""end_at_step"": 20, ""return_with_leftover_noise"": ""disable"",
        ""model"": [""1"", 0], ""positive"": [""2"", 0], ""negative"": [""2"", 0], ""latent_image"": [""4"", 0]}}
}";

        [Fact]
        public void RunDownloadsTheImageAndRunFalseReplaysIt()
        {
            using var server = new ComfyServer();
            var doc = new GH_Document();
            var generate = doc.AddObject(new Generate());
            doc.SetValue(generate, 0, server.Url);
            doc.SetValue(generate, 1, Graph);
            doc.NewSolution();
            // Until Run is set, the component only reports Ready.
            Assert.Equal("Ready", generate.Out<string>(0));

            doc.SetValue(generate, 2, true);
            Assert.Equal("Completed", TestHost.WaitForGenerate(doc, generate));
            string promptId = generate.Out<string>(1);
            using (var client = new System.Net.WebClient())
            {
                // The server's history entry for the prompt id holds the queued prompt as an
                // array. Its third element is the graph as the server received it.
                var sent = JsonDocument.Parse(client.DownloadString($"{server.Url}/history/{promptId}"))
                    .RootElement.GetProperty(promptId).GetProperty("prompt")[2];
                // Both seed inputs arrive changed from 1, while node 7 gains no seed input of its
                // own. Only seed inputs a node already has are rewritten.
                Assert.NotEqual(1, sent.GetProperty("4").GetProperty("inputs").GetProperty("seed").GetInt32());
                var advanced = sent.GetProperty("7").GetProperty("inputs");
                Assert.NotEqual(1, advanced.GetProperty("noise_seed").GetInt32());
                Assert.False(advanced.TryGetProperty("seed", out _));
            }
            // Output 4 is progress, and 1.0 means the run finished.
            Assert.Equal(1.0, generate.Out<double>(4));
            string media = Assert.Single(generate.Out(2)).ToString();
            // The downloaded image sits under the system temp folder, and its size matches the
            // 320×192 latent.
            Assert.StartsWith(Path.GetTempPath(), media);
            using (var image = new Bitmap(media))
                Assert.Equal(new Size(320, 192), image.Size);
            string log = generate.Out<string>(3);
            Assert.Contains("Workflow queued with ID", log);
            Assert.Contains("Execution completed successfully. Generated 1 images.", log);

            // With Run false, the component keeps the finished status and the same file path
            // instead of starting another run.
            doc.SetValue(generate, 2, false);
            doc.NewSolution();
            Assert.Equal("Completed", generate.Out<string>(0));
            Assert.Equal(media, generate.Out<string>(2));
        }

        /// <summary>The graph with a LoadImage of a file the server does not have.</summary>
        private static readonly string MissingImageGraph = Graph.Replace(
            @"""class_type"": ""EmptyLatentImage"", ""inputs"": {""width"": 320, ""height"": 192, ""batch_size"": 1}",
            @"""class_type"": ""LoadImage"", ""inputs"": {""image"": ""nowhere.png""}");

        [Fact]
        public void WorkflowChangedDuringARunShowsOnlyTheNewRun()
        {
            using var server = new ComfyServer();
            var doc = new GH_Document();
            var generate = doc.AddObject(new Generate());
            doc.SetValue(generate, 0, server.Url);
            doc.SetValue(generate, 1, Graph);
            doc.SetValue(generate, 2, true);
            doc.NewSolution();
            // The graph changes while the first run is still going, so a second run starts and
            // fails on nowhere.png.
            doc.SetValue(generate, 1, MissingImageGraph);
            doc.NewSolution();
            Assert.Equal("Error", TestHost.WaitForGenerate(doc, generate));

            // The first run completes after that; its result must not replace the current one.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // For four seconds the Rhino UI queue is pumped and the document re-solved, giving the
            // first run's completion time to arrive. The first run's Completed result must not
            // replace the newer Error.
            while (watch.Elapsed.TotalSeconds < 4)
            {
                Rhino.RhinoApp.PumpUiQueue();
                doc.NewSolution();
                System.Threading.Thread.Sleep(50);
            }
            Assert.Equal("Error", generate.Out<string>(0));
            Assert.Empty(generate.Out(2));
        }

        [Fact]
        public void MissingInputImageEndsInTheServersError()
        {
            using var server = new ComfyServer();
            var doc = new GH_Document();
            var generate = doc.AddObject(new Generate());
            doc.SetValue(generate, 0, server.Url);
            // Node 3 now loads nowhere.png, which the server lacks. KSampler's latent_image input
            // still links to node 3.
            doc.SetValue(generate, 1, MissingImageGraph);
            doc.SetValue(generate, 2, true);
            Assert.Equal("Error", TestHost.WaitForGenerate(doc, generate));
            // The server's error text, which names the file, ends up in the log on output 3.
            Assert.Contains("nowhere.png", generate.Out<string>(3));
            Assert.Empty(generate.Out(2));
        }
    }
}
