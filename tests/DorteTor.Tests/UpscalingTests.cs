/*
 * Tests the upscaling menu, its Params components, the workflow editor and one Generate run. Each
 * test builds a GH_Document and adds the components it needs. Params values are set and the
 * components are wired with WireEditor before any menu entry is clicked, so the click's solution
 * already sees the filled inputs. Assertions read component outputs by index: output 0 is the
 * edited JSON, 2 the success flag and 4 the change list.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using DorteTor.Components.Generate;
using DorteTor.Components.Upscaling;
using Grasshopper.Kernel;
using Xunit;

namespace DorteTor.Tests
{
    /// <summary>
    /// The upscaling selector's workflows, filled by their Params components through the editor,
    /// and one run through Generate.
    /// </summary>
    public class UpscalingTests
    {
        /// <summary>
        /// An entry is recognised by two things: the filename_prefix of its SaveImage node and the
        /// presence of a node of the stage class.
        /// </summary>
        [Theory]
        [InlineData("Render Upscale", "render_upscale", "KSampler")]
        [InlineData("Upscale ESRGAN", "esrgan_hiresfix", "KSampler")]
        [InlineData("Just Upscale", "upscale", "ImageUpscaleWithModel")]
        [InlineData("SEEDVR2 Simple", "seedvr2", "SeedVR2VideoUpscaler")]
        [InlineData("SEEDVR2 4K", "seedvr2_4k", "SeedVR2VideoUpscaler")]
        public void EachMenuEntryGivesItsWorkflowAndName(string entry, string prefix, string stage)
        {
            var doc = new GH_Document();
            var selector = doc.AddObject(new UpscalingWorkflowSelector());
            // The entry must be among the menu texts before it is clicked, so a renamed entry
            // fails on the menu list itself.
            Assert.Contains(entry, selector.MenuTexts());
            selector.Click(entry);
            Assert.Empty(selector.Messages(GH_RuntimeMessageLevel.Error));
            Assert.Equal(entry, selector.Text("Workflow Name"));
            var nodes = TestHost.Nodes(selector.Text("Workflow JSON")).Values.ToList();
            // Single throws on zero or several SaveImage nodes, so this check also requires
            // exactly one of them.
            Assert.Equal(prefix, nodes.Single(n => n.GetProperty("class_type").GetString() == "SaveImage")
                .GetProperty("inputs").GetProperty("filename_prefix").GetString());
            Assert.Contains(nodes, n => n.GetProperty("class_type").GetString() == stage);
        }

        /// <summary>
        /// The inputs array holds flat name/value pairs, such as "Seed", 77, which becomes
        /// Set(prms, "Seed", 77); an odd-length array would throw at inputs[i + 1].
        /// </summary>
        [Theory]
        [InlineData("Just Upscale", typeof(SimpleUpscaleWorkflowParams), "Input Image", "in.png", "Output Path", "out")]
        [InlineData("Render Upscale", typeof(HiresFixUpscaleWorkflowParams), "Positive Prompt", "pos", "Negative Prompt", "neg",
            "Checkpoint", "ckpt.safetensors", "Input Image", "in.png", "Output Path", "out", "Seed", 77)]
        [InlineData("Upscale ESRGAN", typeof(HiresFixUpscaleWorkflowParams), "Positive Prompt", "pos", "Negative Prompt", "neg",
            "Checkpoint", "ckpt.safetensors", "Input Image", "in.png", "Output Path", "out", "Seed", 77)]
        [InlineData("SEEDVR2 Simple", typeof(SeedVR2UpscaleWorkflowParams), "DiT Model", "dit.safetensors", "VAE Model", "vae.safetensors",
            "Input Image", "in.png", "Output Path", "out", "Seed", 5)]
        [InlineData("SEEDVR2 4K", typeof(SeedVR2UpscaleWorkflowParams), "DiT Model", "dit.safetensors", "VAE Model", "vae.safetensors",
            "Input Image", "in.png", "Output Path", "out", "Seed", 5)]
        public void ParamsLandEveryKeyAndKeepEveryLink(string entry, Type paramsType, params object[] inputs)
        {
            var doc = new GH_Document();
            var selector = doc.AddObject(new UpscalingWorkflowSelector());
            var prms = doc.AddObject((GH_Component)Activator.CreateInstance(paramsType));
            var editor = doc.AddObject(new UpscalingWorkflowEditor());
            for (int i = 0; i < inputs.Length; i += 2)
                doc.Set(prms, (string)inputs[i], inputs[i + 1]);
            // Wiring comes after the values are set and before the click, so the editor's first
            // solution already has every Params value.
            doc.WireEditor(selector, prms, editor);
            selector.Click(entry);

            // The Status text serves as the failure message when the success flag on output 2 is
            // false.
            Assert.True(editor.Out<bool>(2), editor.Text("Status"));
            // Output 4 holds one entry per top-level key of the Params JSON, so each emitted key
            // is matched exactly once.
            Assert.Equal(TestHost.Nodes(prms.Out<string>(0)).Count, editor.Out(4).Count);
            Assert.Empty(TestHost.KeysNotChanged(prms, editor));
            // Links from the unedited selector JSON must survive unchanged, because the editor may
            // rewrite only literal inputs.
            Assert.Equal(TestHost.Links(selector.Text("Workflow JSON")), TestHost.Links(editor.Out<string>(0)));
        }

        [Fact]
        public void NumberedPromptAndAdvancedSamplerTakeTheirOwnInputs()
        {
            var doc = new GH_Document();
            var editor = doc.AddObject(new UpscalingWorkflowEditor());
            // Nodes 1 and 2 share a class and differ only in title, "Prompt" against "Prompt 1".
            // Node 3 takes noise_seed rather than seed.
            doc.SetValue(editor, 0, @"{
  ""1"": {""class_type"": ""CLIPTextEncode"", ""inputs"": {""text"": """"}, ""_meta"": {""title"": ""Prompt""}},
  ""2"": {""class_type"": ""CLIPTextEncode"", ""inputs"": {""text"": """"}, ""_meta"": {""title"": ""Prompt 1""}},
  ""3"": {""class_type"": ""KSamplerAdvanced"", ""inputs"": {""noise_seed"": 1, ""steps"": 20}}}");
            // denoise has no matching input on any of these nodes, so it must not be added
            // anywhere.
            doc.SetValue(editor, 1, @"{""positive"": ""plain"", ""positive_1"": ""numbered"", ""seed"": 42, ""denoise"": 0.5}");
            doc.NewSolution();

            var nodes = TestHost.Nodes(editor.Out<string>(0));
            Assert.Equal("plain", nodes["1"].GetProperty("inputs").GetProperty("text").GetString());
            Assert.Equal("numbered", nodes["2"].GetProperty("inputs").GetProperty("text").GetString());
            var sampler = nodes["3"].GetProperty("inputs");
            // The exact name, order and value list shows that seed 42 went to noise_seed, steps
            // kept 20 and no denoise input was created.
            Assert.Equal(new[] { "noise_seed=42", "steps=20" }, sampler.EnumerateObject().Select(i => $"{i.Name}={i.Value}"));
        }

        [Fact]
        public void JustUpscaleRunsFromAnInputPng()
        {
            // The using declaration disposes the server when the test ends, after Generate has
            // finished.
            using var server = new ComfyServer();
            // A 32 by 24 SteelBlue PNG in a temporary directory serves as the input image.
            string png = TestHost.WritePng(TestHost.TempDir(), "input.png", 32, 24, Color.SteelBlue);
            var doc = new GH_Document();
            var selector = doc.AddObject(new UpscalingWorkflowSelector());
            var prms = doc.AddObject(new SimpleUpscaleWorkflowParams());
            var editor = doc.AddObject(new UpscalingWorkflowEditor());
            doc.Set(prms, "Input Image", png);
            doc.Set(prms, "Output Path", "just_upscale");
            doc.WireEditor(selector, prms, editor);
            var generate = doc.AddGenerate(editor, server);
            selector.Click("Just Upscale");

            Assert.Equal("Completed", TestHost.WaitForGenerate(doc, generate));
            // Assert.Single needs exactly one media path on output 2.
            string media = Assert.Single(generate.Out(2).Cast<string>());
            // The downloaded file name starts with the Output Path value given to the Params
            // component.
            Assert.StartsWith("just_upscale", Path.GetFileName(media));
            using var image = new Bitmap(media);
            // Only checks that the result decodes to a non-empty image; the scale factor is not
            // checked.
            Assert.True(image.Width > 0);
        }
    }
}
