using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using DorteTor.Components.Generate;
using DorteTor.Components.TextToImage;
using Grasshopper.Kernel;
using Xunit;

namespace DorteTor.Tests
{
    /// <summary>
    /// Text to image: TTI Workflow Selector (menu) -> a TTI Params component -> TTI Workflow
    /// Editor -> Generate against the ComfyUI stand-in.
    /// </summary>
    public class TextToImageTests
    {
        /// <summary>
        /// Each menu entry gives its embedded workflow and name; its Params component, with every
        /// input but <paramref name="unset"/> given a value of its own, lands every emitted key in
        /// the editor's Changed output and leaves every link of the graph as it was.
        /// </summary>
        [Theory]
        [InlineData("SD 1.5 TTI", "SD15_TTI.json", typeof(SD15TTIWorkflowParams), "")]
        [InlineData("SDXL TTI", "SDXL_TTI.json", typeof(SDXLTTIWorkflowParams), "")]
        [InlineData("Flux TTI with LoRA", "Flux TTI with LoRA.json", typeof(FluxTTIWorkflowParams), "")]
        [InlineData("Flux TTI without LoRA", "Flux TTI without LoRA.json", typeof(FluxTTIWorkflowParams), "LoRA")]
        [InlineData("Flux Krea TTI", "flux1_krea_dev TTI.json", typeof(FluxKreaTTIWorkflowParams), "Upscale Model")]
        [InlineData("Flux Krea TTI with Upscaling", "flux1_krea_dev TTI with Upscaling.json", typeof(FluxKreaTTIWorkflowParams), "")]
        [InlineData("Flux 2 Klein TTI 9b", "image_flux2_text_to_image_9b.json", typeof(Flux2KleinTTIWorkflowParams), "")]
        public void MenuEntryGivesItsWorkflowAndParamsLandEveryKeyKeepingLinks(string entry, string file, Type paramsType, string unset)
        {
            var doc = new GH_Document();
            var selector = doc.AddObject(new TTIWorkflowSelector());
            var pars = doc.AddObject((GH_Component)Activator.CreateInstance(paramsType));
            var editor = doc.AddObject(new TTIWorkflowEditor());
            doc.WireEditor(selector, pars, editor);
            doc.FillDistinct(pars, unset);

            selector.Click(entry);

            string json = selector.Text("Workflow JSON");
            Assert.Equal(TestHost.Workflow("TTI", file), json);
            Assert.Equal(entry, selector.Text("Workflow Name"));

            Assert.True(editor.Out<bool>(2), editor.Out<string>(3));
            Assert.Empty(TestHost.KeysNotChanged(pars, editor));
            Assert.Equal(TestHost.Links(json), TestHost.Links(editor.Out<string>(0)));
        }

        /// <summary>
        /// The fallback for unrecognised nodes still writes a loosely matching literal input but
        /// leaves a link [id, n] that matches alone.
        /// </summary>
        [Fact]
        public void FallbackWritesMatchingLiteralsButNotLinks()
        {
            var doc = new GH_Document();
            var editor = doc.AddObject(new TTIWorkflowEditor());
            doc.SetValue(editor, 0, "{\"1\": {\"class_type\": \"Custom\", \"inputs\": {\"vae\": [\"2\", 0], \"seed_value\": 1}}}");
            doc.SetValue(editor, 1, "{\"vae_model\": \"ae.safetensors\", \"seed\": 5}");
            doc.NewSolution();

            Assert.Equal(new[] { "1.vae->2:0" }, TestHost.Links(editor.Out<string>(0)));
            Assert.Equal(5, TestHost.Nodes(editor.Out<string>(0))["1"].GetProperty("inputs").GetProperty("seed_value").GetInt32());
            Assert.Equal(new object[] { "Custom : seed_value = 5" }, editor.Out(4));
        }

        /// <summary>
        /// The SD 1.5 chain, picked from the menu, runs on the ComfyUI stand-in and downloads an
        /// image of the Params' width x height.
        /// </summary>
        [Fact]
        public void Sd15ChainGeneratesImageOfParamsSize()
        {
            using var server = new ComfyServer();
            var doc = new GH_Document();
            var selector = doc.AddObject(new TTIWorkflowSelector());
            var pars = doc.AddObject(new SD15TTIWorkflowParams());
            var editor = doc.AddObject(new TTIWorkflowEditor());
            doc.WireEditor(selector, pars, editor);
            var generate = doc.AddGenerate(editor, server);
            doc.Set(pars, "Positive Prompt", "a red brick house");
            doc.Set(pars, "Negative Prompt", "blurry");
            doc.Set(pars, "Width", 320);
            doc.Set(pars, "Height", 192);
            selector.Click("SD 1.5 TTI");

            Assert.Equal("Completed", TestHost.WaitForGenerate(doc, generate));
            string image = generate.Out<string>(2);
            Assert.True(File.Exists(image), generate.Out<string>(3));
            using (var bitmap = new Bitmap(image))
                Assert.Equal(new Size(320, 192), bitmap.Size);
        }
    }
}
