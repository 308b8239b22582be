/*
 * Checks the image-to-video components: the selector's menu entries, each Params component writing
 * through the editor, and a full Wan 5B run. Params components get fixed inputs from the tables
 * below, and WireEditor joins selector, Params and editor. A menu click then drives the solution,
 * and the editor's change list, output 4, is matched against expected lines of the form node :
 * input = value. The last test adds Generate against the local ComfyServer and checks the
 * downloaded file.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using DorteTor.Components.Generate;
using DorteTor.Components.ImageToVideo;
using Grasshopper.Kernel;
using Xunit;

namespace DorteTor.Tests
{
    /// <summary>
    /// Image to video: the selector's workflows, each Params component through the editor onto
    /// its workflows, and a Wan 5B run against the ComfyUI stand-in.
    /// </summary>
    public class ImageToVideoTests
    {
        /// <summary>
        /// marker is text that must appear in the workflow JSON. The quoted markers match a whole
        /// class_type value, so "\"LTXVImgToVideo\"" does not match LTXVImgToVideoInplace.
        /// nodeCount is the exact number of nodes, and output is the only class_type starting with
        /// Save.
        /// </summary>
        [Theory]
        [InlineData("LTX ITV", "\"LTXVImgToVideo\"", 12, "SaveAnimatedWEBP")]
        [InlineData("LTX 2.3 ITV", "ltx-2.3-22b-distilled-lora-384", 26, "SaveVideo")]
        [InlineData("LTX 2 ITV Distilled", "ltx-2-19b-distilled.safetensors", 25, "SaveVideo")]
        [InlineData("LTX 2 ITV Distilled + Camera LoRA", "camera-control", 26, "SaveVideo")]
        [InlineData("Wan 2.2 ITV 5B", "\"Wan22ImageToVideoLatent\"", 12, "SaveVideo")]
        [InlineData("Wan 2.2 ITV 14B", "\"WanImageToVideo\"", 33, "SaveVideo")]
        public void EachMenuEntryGivesItsWorkflow(string entry, string marker, int nodeCount, string output)
        {
            var doc = new GH_Document();
            var sel = doc.AddObject(new ITVWorkflowSelector());
            // No NewSolution runs first here; the click alone must fill the outputs and raise no
            // error messages.
            sel.Click(entry);
            string json = sel.Text("Workflow JSON");
            Assert.Empty(sel.Messages(GH_RuntimeMessageLevel.Error));
            Assert.Equal(entry, sel.Text("Workflow Name"));
            Assert.Contains(marker, json);
            var nodes = TestHost.Nodes(json);
            Assert.Equal(nodeCount, nodes.Count);
            Assert.All(TestHost.Links(json), l => Assert.Contains(l.Split('>')[1].Split(':')[0], nodes.Keys));
            Assert.Equal(new[] { output }, nodes.Values.Select(n => n.GetProperty("class_type").GetString()).Where(c => c.StartsWith("Save")));
        }

        /// <summary>
        /// Inputs for the LTX Params component, each set to a value no other input uses so that its
        /// line in the change list is unambiguous. FPS 12.5 and FR 30 differ because they land on
        /// different nodes.
        /// </summary>
        static readonly Dictionary<string, object> LtxInputs = new Dictionary<string, object>
        {
            ["Pos"] = "pos", ["Neg"] = "neg", ["Img"] = "in.png", ["Out"] = "out", ["W"] = 640, ["H"] = 384,
            ["Len"] = 49, ["FPS"] = 12.5, ["FR"] = 30, ["Seed"] = 7, ["Steps"] = 11, ["CFG"] = 2.5,
            ["Sampler"] = "dpmpp_2m", ["Strength"] = 0.25, ["Compress"] = 20, ["MaxShift"] = 1.5,
            ["BaseShift"] = 0.5, ["LongEdge"] = 1024, ["LoRA"] = "l.safetensors", ["LoRAStr"] = 0.75,
            ["Ckpt"] = "c.safetensors", ["TEnc"] = "t.safetensors", ["AudioVAE"] = "a.safetensors", ["Upscale"] = "up.safetensors",
        };

        /// <summary>
        /// Lines expected for every LTX entry; the label before the colon is a node's class type or
        /// its title.
        /// </summary>
        static readonly string[] LtxAll =
        {
            "Positive Prompt : text = pos", "Negative Prompt : text = neg", "LoadImage : image = in.png",
            "LTXVConditioning : frame_rate = 30", "LTXVScheduler : steps = 11", "LTXVScheduler : max_shift = 1.5",
            "LTXVScheduler : base_shift = 0.5", "KSamplerSelect : sampler_name = dpmpp_2m",
            "CheckpointLoaderSimple : ckpt_name = c.safetensors",
        };

        /// <summary>
        /// Only for the LTX ITV entry, whose workflow saves animated WEBP and samples with
        /// SamplerCustom.
        /// </summary>
        static readonly string[] LtxLegacy =
        {
            "SaveAnimatedWEBP : filename_prefix = out", "SaveAnimatedWEBP : fps = 12.5", "LTXVImgToVideo : width = 640",
            "LTXVImgToVideo : height = 384", "LTXVImgToVideo : length = 49", "LTXVImgToVideo : strength = 0.25",
            "SamplerCustom : noise_seed = 7", "SamplerCustom : cfg = 2.5",
        };

        /// <summary>
        /// Used for every LTX 2 entry in place of the legacy lines. Here Len feeds
        /// EmptyLTXVLatentVideo rather than LTXVImgToVideo, and Ckpt also lands on the text encoder
        /// loader.
        /// </summary>
        static readonly string[] Ltx2 =
        {
            "SaveVideo : filename_prefix = out", "CreateVideo : fps = 12.5", "EmptyLTXVLatentVideo : width = 640",
            "EmptyLTXVLatentVideo : height = 384", "EmptyLTXVLatentVideo : length = 49",
            "LTXVImgToVideoInplace : strength = 0.25", "LTXVPreprocess : img_compression = 20",
            "ResizeImagesByLongerEdge : longer_edge = 1024", "RandomNoise : noise_seed = 7", "CFGGuider : cfg = 2.5",
            "LTXAVTextEncoderLoader : ckpt_name = c.safetensors", "LTXAVTextEncoderLoader : text_encoder = t.safetensors",
            "LTXVAudioVAELoader : ckpt_name = a.safetensors", "LatentUpscaleModelLoader : model_name = up.safetensors",
        };

        /// <summary>
        /// Only for entries whose name contains 3 or LoRA, that is LTX 2.3 ITV and the Camera LoRA
        /// entry.
        /// </summary>
        static readonly string[] LtxLora = { "LoraLoaderModelOnly : lora_name = l.safetensors", "LoraLoaderModelOnly : strength_model = 0.75" };

        /// <summary>
        /// FPS 16.0 and Shift 6.0 appear as 16 and 6 in the expected lines because a whole double
        /// prints without decimals.
        /// </summary>
        static readonly Dictionary<string, object> Wan5BInputs = new Dictionary<string, object>
        {
            ["Pos"] = "pos", ["Neg"] = "neg", ["Img"] = "in.png", ["Out"] = "out", ["W"] = 832, ["H"] = 480, ["Len"] = 33,
            ["FPS"] = 16.0, ["Seed"] = 7, ["Steps"] = 9, ["CFG"] = 4.5, ["Sampler"] = "euler", ["Sched"] = "normal",
            ["Shift"] = 6.0, ["UNet"] = "u.safetensors", ["CLIP"] = "c.safetensors", ["VAE"] = "v.safetensors",
        };

        static readonly string[] Wan5B =
        {
            "Prompt : text = pos", "Prompt Neg : text = neg", "LoadImage : image = in.png", "SaveVideo : filename_prefix = out",
            "Wan22ImageToVideoLatent : width = 832", "Wan22ImageToVideoLatent : height = 480",
            "Wan22ImageToVideoLatent : length = 33", "CreateVideo : fps = 16", "KSampler : seed = 7", "KSampler : steps = 9",
            "KSampler : cfg = 4.5", "KSampler : sampler_name = euler", "KSampler : scheduler = normal",
            "ModelSamplingSD3 : shift = 6", "UNETLoader : unet_name = u.safetensors", "CLIPLoader : clip_name = c.safetensors",
            "VAELoader : vae_name = v.safetensors",
        };

        /// <summary>
        /// Wan 14B takes a duration instead of a length, separate low- and high-noise UNets and the
        /// 4Step flag.
        /// </summary>
        static readonly Dictionary<string, object> Wan14BInputs = new Dictionary<string, object>
        {
            ["Pos"] = "pos", ["Neg"] = "neg", ["Img"] = "in.png", ["Out"] = "out", ["W"] = 832, ["H"] = 480, ["FPS"] = 24.0,
            ["Dur"] = 3.0, ["Seed"] = 7, ["Steps"] = 9, ["CFG"] = 4.5, ["Shift"] = 6.0, ["UNetLN"] = "lo.safetensors",
            ["UNetHN"] = "hi.safetensors", ["CLIP"] = "c.safetensors", ["VAE"] = "v.safetensors", ["4Step"] = true,
        };

        /// <summary>
        /// With 4Step true, the flag node reads True, as a bool prints, and the five Switch nodes
        /// follow it to True.
        /// </summary>
        static readonly string[] Wan14B =
        {
            "Prompt : text = pos", "Prompt Neg : text = neg", "LoadImage : image = in.png", "SaveVideo : filename_prefix = out",
            "WanImageToVideo : width = 832", "WanImageToVideo : height = 480", "Float (FPS) : value = 24",
            "Float (Duration) : value = 3", "high-noise : noise_seed = 7", "Int (Steps) : value = 9", "Float (CFG) : value = 4.5",
            "Shift : value = 6", "low-noise : unet_name = lo.safetensors", "high-noise : unet_name = hi.safetensors",
            "CLIPLoader : clip_name = c.safetensors", "VAELoader : vae_name = v.safetensors", "Enable 4steps LoRA? : value = True",
            "Switch Model high-noise : switch = True", "Switch Model low-noise : switch = True", "Switch Steps : switch = True",
            "Switch CFG : switch = True", "Switch Split : switch = True",
        };

        [Theory]
        [InlineData("LTX ITV")]
        [InlineData("LTX 2.3 ITV")]
        [InlineData("LTX 2 ITV Distilled")]
        [InlineData("LTX 2 ITV Distilled + Camera LoRA")]
        [InlineData("Wan 2.2 ITV 5B")]
        [InlineData("Wan 2.2 ITV 14B")]
        public void ParamsLandEveryKeyOnTheirWorkflows(string entry)
        {
            var doc = new GH_Document();
            var sel = doc.AddObject(new ITVWorkflowSelector());
            var editor = doc.AddObject(new ITVWorkflowEditor());
            GH_Component prm;
            Dictionary<string, object> inputs;
            IEnumerable<string> expected;
            // The 5B check must come first because every Wan entry starts with Wan. The LTX branch
            // picks legacy or LTX 2 lines and adds LoRA lines by entry name, so LTX 2 ITV
            // Distilled gets the LTX 2 lines but no LoRA lines.
            if (entry.StartsWith("Wan 2.2 ITV 5B"))
                (prm, inputs, expected) = (new WanITV5BWorkflowParams(), Wan5BInputs, Wan5B);
            else if (entry.StartsWith("Wan"))
                (prm, inputs, expected) = (new WanITV14BWorkflowParams(), Wan14BInputs, Wan14B);
            else
                (prm, inputs, expected) = (new LTXVITVWorkflowParams(), LtxInputs,
                    LtxAll.Concat(entry == "LTX ITV" ? LtxLegacy : Ltx2).Concat(entry.Contains("3") || entry.Contains("LoRA") ? LtxLora : new string[0]));
            // The Params component joins the document only after the branch picks it, and its
            // inputs are set before the wiring and the click that solves.
            doc.AddObject(prm);
            foreach (var i in inputs)
                doc.Set(prm, i.Key, i.Value);
            doc.WireEditor(sel, prm, editor);
            sel.Click(entry);

            // Output 2 is the success flag; the Status text becomes the failure message.
            Assert.True(editor.Out<bool>(2), editor.Text("Status"));
            var changed = editor.Out(4).Cast<string>().ToList();
            // Every expected line must be present, while extra lines in the change list are
            // allowed.
            Assert.All(expected, e => Assert.Contains(e, changed));
            var nodes = TestHost.Nodes(editor.Text("Workflow JSON"));
            // Returns the named input of the first node of that class; First throws if there is
            // none.
            JsonElement Input(string cls, string input) => nodes.Values.Where(n => n.GetProperty("class_type").GetString() == cls)
                .Select(n => n.GetProperty("inputs").GetProperty(input)).First();
            // LTX 2.3 ITV also starts with LTX 2, so all three LTX 2 entries get the audio VAE
            // check.
            if (entry.StartsWith("LTX 2"))
                Assert.Equal("a.safetensors", Input("LTXVAudioVAELoader", "ckpt_name").GetString());
            if (entry.EndsWith("14B"))
            {
                // The second shift node keeps its link to the primitive that took the shared shift.
                var shift = nodes["190"].GetProperty("inputs").GetProperty("shift");
                // Node 190's shift is a link whose item 0 is the source node id, and that source
                // must hold 6; node 167's shift is a plain number that must equal 6.
                Assert.Equal(6.0, nodes[shift[0].GetString()].GetProperty("inputs").GetProperty("value").GetDouble());
                Assert.Equal(6.0, nodes["167"].GetProperty("inputs").GetProperty("shift").GetDouble());
            }
        }

        [Fact]
        public void LoneUntitledPromptNodeTakesThePositivePrompt()
        {
            // The workflow has a single CLIPTextEncode node with no _meta title, and the positive
            // prompt, not the negative, must land in its text.
            var doc = new GH_Document();
            var prm = doc.AddObject(new WanITV5BWorkflowParams());
            var editor = doc.AddObject(new ITVWorkflowEditor());
            doc.Wire(prm, 0, editor, 1);
            doc.SetValue(editor, 0, @"{""1"": {""class_type"": ""CLIPTextEncode"", ""inputs"": {""text"": """", ""clip"": [""2"", 0]}}}");
            doc.Set(prm, "Pos", "a boat drifts");
            doc.Set(prm, "Neg", "blurry");
            doc.Set(prm, "Img", "start.png");
            doc.NewSolution();
            Assert.Equal("a boat drifts", TestHost.Nodes(editor.Text("Workflow JSON"))["1"].GetProperty("inputs").GetProperty("text").GetString());
        }

        [Fact]
        public void Wan5BRunsFromAnInputImageAndDownloadsItsOutput()
        {
            using var server = new ComfyServer();
            // The start image goes into the server's input folder, and Img gets only its bare file
            // name.
            TestHost.WritePng(server.InputDir, "start.png", 64, 48, Color.SeaGreen);
            var doc = new GH_Document();
            var sel = doc.AddObject(new ITVWorkflowSelector());
            var prm = doc.AddObject(new WanITV5BWorkflowParams());
            var editor = doc.AddObject(new ITVWorkflowEditor());
            doc.Set(prm, "Pos", "a boat drifts");
            doc.Set(prm, "Img", "start.png");
            // Out carries a subfolder, so the output folder is later searched recursively for a
            // file containing itv_test.
            doc.Set(prm, "Out", "video/itv_test");
            doc.Set(prm, "W", 320);
            doc.Set(prm, "H", 192);
            doc.WireEditor(sel, prm, editor);
            var generate = doc.AddGenerate(editor, server);
            sel.Click("Wan 2.2 ITV 5B");

            Assert.Equal("Completed", TestHost.WaitForGenerate(doc, generate));
            // Exactly one media path must come back, and the file must exist. Its 320 by 192 size
            // follows W and H rather than the 64 by 48 start image.
            string media = Assert.Single(generate.Out(2).Cast<string>());
            Assert.True(File.Exists(media));
            using var image = new Bitmap(media);
            Assert.Equal(new Size(320, 192), image.Size);
            Assert.Contains(Directory.GetFiles(server.OutputDir, "*", SearchOption.AllDirectories), f => f.Contains("itv_test"));
        }
    }
}
