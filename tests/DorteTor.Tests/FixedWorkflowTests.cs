/*
 * Checks the fixed-workflow path, where a parameters component feeds a loader that reads an
 * API-format graph from disk and writes each value into the matching node. Build writes the graph
 * to a temp file, sets every parameter by input name, wires parameters output 0 into loader input
 * 2 and solves once. The tests read the loader's graph JSON (output 0), its list of applied
 * mappings (output 1) and its success flag (output 2). Cases cover mapping by title, telling
 * prompt nodes with the same title apart, a full run through Generate, and a missing or unparsable
 * file.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using DorteTor.Components.Generate;
using DorteTor.Components.Input;
using Grasshopper.Kernel;
using Xunit;

namespace DorteTor.Tests
{
    /// <summary>
    /// A workflow file on disk filled by Workflow Parameters through the Workflow Loader.
    /// </summary>
    public class FixedWorkflowTests
    {
        /// <summary>A titled SD 1.5 graph with one LoRA and one ControlNet, in API format.</summary>
        private const string Sd15 = """
            {
              "1": {"class_type": "CheckpointLoaderSimple", "inputs": {"ckpt_name": "v1-5-pruned-emaonly.safetensors"}, "_meta": {"title": "Load Checkpoint"}},
              "2": {"class_type": "CLIPTextEncode", "inputs": {"text": "a house", "clip": ["12", 1]}, "_meta": {"title": "Positive Prompt"}},
              "3": {"class_type": "CLIPTextEncode", "inputs": {"text": "blurry", "clip": ["12", 1]}, "_meta": {"title": "Negative Prompt"}},
              "4": {"class_type": "LoadImage", "inputs": {"image": "example.png"}, "_meta": {"title": "Load Image"}},
              "5": {"class_type": "AIO_Preprocessor", "inputs": {"preprocessor": "CannyEdgePreprocessor", "resolution": 512, "image": ["4", 0]}, "_meta": {"title": "AIO Aux Preprocessor"}},
              "6": {"class_type": "ControlNetLoader", "inputs": {"control_net_name": "control_v11p_sd15_canny.pth"}, "_meta": {"title": "Load ControlNet Model"}},
              "7": {"class_type": "ControlNetApplyAdvanced", "inputs": {"strength": 1.0, "start_percent": 0.0, "end_percent": 1.0,
                    "positive": ["2", 0], "negative": ["3", 0], "control_net": ["6", 0], "image": ["5", 0]}, "_meta": {"title": "Apply ControlNet"}},
              "8": {"class_type": "EmptyLatentImage", "inputs": {"width": 512, "height": 512, "batch_size": 1}, "_meta": {"title": "Empty Latent Image"}},
              "9": {"class_type": "KSampler", "inputs": {"seed": 0, "steps": 20, "cfg": 7.0, "sampler_name": "euler", "scheduler": "normal", "denoise": 1.0,
                    "model": ["12", 0], "positive": ["7", 0], "negative": ["7", 1], "latent_image": ["8", 0]}, "_meta": {"title": "KSampler"}},
              "10": {"class_type": "VAEDecode", "inputs": {"samples": ["9", 0], "vae": ["1", 2]}, "_meta": {"title": "VAE Decode"}},
              "11": {"class_type": "SaveImage", "inputs": {"filename_prefix": "ComfyUI", "images": ["10", 0]}, "_meta": {"title": "Save Image"}},
              "12": {"class_type": "LoraLoader", "inputs": {"lora_name": "detail.safetensors", "strength_model": 1.0, "strength_clip": 1.0,
                    "model": ["1", 0], "clip": ["1", 1]}, "_meta": {"title": "Load LoRA"}}
            }
            """;

        /// <summary>
        /// The graph defaults to Sd15; callers pass a variant to test retitled nodes. Every value
        /// set below differs from the one already in Sd15, for example Steps 12 against 20 and
        /// Width 640 against 512. An input the loader leaves untouched therefore shows up as a
        /// mismatch.
        /// </summary>
        private static (GH_Document Doc, GH_Component Loader) Build(string image, string graph = Sd15)
        {
            string file = Path.Combine(TestHost.TempDir(), "sd15.json");
            // The loader's Workflow File input takes a path, so the graph must be on disk before
            // the solution.
            File.WriteAllText(file, graph);
            var doc = new GH_Document();
            var prms = doc.AddObject(new FixedWorkflowParameters());
            var loader = doc.AddObject(new FixedWorkflowLoader());
            doc.Set(prms, "Positive Prompt", "a red barn");
            doc.Set(prms, "Negative Prompt", "fog");
            doc.Set(prms, "Checkpoint", "dreamshaper_8.safetensors");
            doc.Set(prms, "LoRA", "barn_style.safetensors");
            // One LoRA Strength value is expected on both strength_model and strength_clip of the
            // LoRA node.
            doc.Set(prms, "LoRA Strength", 0.5);
            doc.Set(prms, "Output Path", "barn_study");
            doc.Set(prms, "Input Image", image);
            doc.Set(prms, "Width", 640);
            doc.Set(prms, "Height", 448);
            doc.Set(prms, "Seed", 1234);
            doc.Set(prms, "Steps", 12);
            doc.Set(prms, "CFG", 5.5);
            doc.Set(prms, "ControlNet Model", "control_v11p_sd15_depth.pth");
            doc.Set(prms, "ControlNet Pre", "DepthAnythingPreprocessor");
            doc.Set(prms, "ControlNet Strength", 0.25);
            doc.Set(loader, "Workflow File", file);
            // Parameters output 0 goes into loader input 2. The single NewSolution after wiring
            // runs both components.
            doc.Wire(prms, 0, loader, 2);
            doc.NewSolution();
            return (doc, loader);
        }

        [Fact]
        public void ParametersLandByTitleAndFallbackAndKeepEveryLink()
        {
            var (_, loader) = Build("photo.png");
            // The status text is the assertion message, so a failing run shows why the loader
            // reported false.
            Assert.True(loader.Out<bool>(2), loader.Text("Status"));
            string json = loader.Out<string>(0);
            var nodes = TestHost.Nodes(json);
            // In returns an input's JSON text, so numbers compare in their written form, such as
            // "0.5", "640" or "5.5".
            string In(string id, string input) => nodes[id].GetProperty("inputs").GetProperty(input).ToString();

            Assert.Equal("dreamshaper_8.safetensors", In("1", "ckpt_name"));
            Assert.Equal(new[] { "barn_style.safetensors", "0.5", "0.5" },
                new[] { In("12", "lora_name"), In("12", "strength_model"), In("12", "strength_clip") });
            Assert.Equal("barn_study", In("11", "filename_prefix"));
            Assert.Equal("a red barn", In("2", "text"));
            Assert.Equal("fog", In("3", "text"));
            Assert.Equal("photo.png", In("4", "image"));
            Assert.Equal("DepthAnythingPreprocessor", In("5", "preprocessor"));
            Assert.Equal("control_v11p_sd15_depth.pth", In("6", "control_net_name"));
            Assert.Equal("0.25", In("7", "strength"));
            Assert.Equal(new[] { "640", "448" }, new[] { In("8", "width"), In("8", "height") });
            Assert.Equal(new[] { "1234", "12", "5.5" }, new[] { In("9", "seed"), In("9", "steps"), In("9", "cfg") });
            // The links of the graph before and after must be equal, so writing values must not
            // drop or alter any node connection.
            Assert.Equal(TestHost.Links(Sd15), TestHost.Links(json));

            // Each entry reads "key → input (node title)". sampler and scheduler appear even
            // though Build never sets them, so the parameters component emits them anyway and they
            // still land on KSampler.
            var expected = new List<string>
            {
                "checkpoint → ckpt_name (Load Checkpoint)", "lora → lora_name (Load LoRA)",
                "lora_strength → strength_model (Load LoRA)", "lora_strength → strength_clip (Load LoRA)",
                "output_path → filename_prefix (Save Image)", "positive_prompt → text (Positive Prompt)", "negative_prompt → text (Negative Prompt)",
                "input_image → image (Load Image)", "controlnet_preprocessor → preprocessor (AIO Aux Preprocessor)",
                "controlnet_model → control_net_name (Load ControlNet Model)", "controlnet_strength → strength (Apply ControlNet)",
                "width → width (Empty Latent Image)", "height → height (Empty Latent Image)",
                "seed → seed (KSampler)", "steps → steps (KSampler)", "cfg_scale → cfg (KSampler)",
                "sampler → sampler_name (KSampler)", "scheduler → scheduler (KSampler)",
            };
            // Both sides are sorted, so only the set of mappings matters, not the order in which
            // the loader applied them.
            Assert.Equal(expected.OrderBy(s => s), loader.Out(1).Cast<string>().OrderBy(s => s));
        }

        [Fact]
        public void PromptNodesWithTheSameDefaultTitleGoByTheirSamplerInput()
        {
            // Both prompt nodes get the same title, so the title alone cannot separate them. The
            // links still do: KSampler positive comes from Apply ControlNet output 0, whose
            // positive input is node 2. KSampler negative comes from output 1, whose negative
            // input is node 3. The prompts must follow that chain.
            var (_, loader) = Build("photo.png", Sd15.Replace("\"Positive Prompt\"", "\"CLIP Text Encode (Prompt)\"").Replace("\"Negative Prompt\"", "\"CLIP Text Encode (Prompt)\""));
            var nodes = TestHost.Nodes(loader.Out<string>(0));
            Assert.Equal("a red barn", nodes["2"].GetProperty("inputs").GetProperty("text").GetString());
            Assert.Equal("fog", nodes["3"].GetProperty("inputs").GetProperty("text").GetString());
        }

        [Fact]
        public void LoadedWorkflowRunsThroughGenerate()
        {
            using var server = new ComfyServer();
            // Unlike the other tests, this one writes a real 64×48 PNG to disk, because the server
            // must process the image. Its full path goes into Input Image.
            var (doc, loader) = Build(TestHost.WritePng(TestHost.TempDir(), "photo.png", 64, 48, Color.Olive));
            var generate = doc.AddGenerate(loader, server);
            doc.NewSolution();

            Assert.Equal("Completed", TestHost.WaitForGenerate(doc, generate));
            string media = Assert.Single(generate.Out(2).Cast<string>());
            // Output Path "barn_study" became filename_prefix, so the saved file's name starts
            // with it.
            Assert.StartsWith("barn_study_", Path.GetFileName(media));
            using var image = new Bitmap(media);
            Assert.True(image.Width > 0);
        }

        [Fact]
        public void BadFileReportsFailure()
        {
            var doc = new GH_Document();
            var loader = doc.AddObject(new FixedWorkflowLoader());
            // The path names a file that is never created.
            doc.Set(loader, "Workflow File", Path.Combine(TestHost.TempDir(), "missing.json"));
            doc.NewSolution();
            Assert.False(loader.Out<bool>(2));
            Assert.Equal("Invalid workflow file", loader.Text("Status"));

            string file = Path.Combine(TestHost.TempDir(), "notes.json");
            File.WriteAllText(file, "not a workflow");
            doc.Set(loader, "Workflow File", file);
            doc.NewSolution();
            // The expected status is the exact message System.Text.Json gives for the same text,
            // so the loader passes the parser's error through as its status.
            var parser = Record.Exception(() => JsonSerializer.Deserialize<Dictionary<string, JsonElement>>("not a workflow"));
            Assert.False(loader.Out<bool>(2));
            Assert.Equal(parser.Message, loader.Text("Status"));
            // On failure, output 0 holds no graph.
            Assert.Empty(loader.Out(0));
        }
    }
}
