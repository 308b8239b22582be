/*
 * Checks the image-to-image selector entries for SDXL Simple, Flux 2 Klein, Qwen Image Edit Canny
 * and Z-Image Turbo. Each click must emit the exact stored workflow, and the editor must apply
 * every key its paired Params component emits. One more test renders the SDXL Simple entry with
 * LoRA on a local ComfyUI server. It checks the resize input and the single output file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using DorteTor.Components.Generate;
using DorteTor.Components.ImageToImage;
using Grasshopper.Kernel;
using Xunit;

namespace DorteTor.Tests
{
    /// <summary>
    /// The ITI selector's XL Simple, Flux 2 Klein, Qwen Canny and Z-Image entries, their Params
    /// components and the editor.
    /// </summary>
    public class ImageToImageExtraTests
    {
        /// <summary>
        /// Each row gives the menu entry, the workflow file expected as exact text, the Params type
        /// paired with it, and the input FillDistinct is told to leave alone. That input is LoRA
        /// for the SDXL workflow without a LoRA and Input Image 2 for four of the Klein entries.
        /// </summary>
        [Theory]
        [InlineData("Render XL Simple with Union CN and LoRA", "SDXL Simple ControlNet with LoRA.json", typeof(SdxlWorkflowParamsSimple), "")]
        [InlineData("Render XL Simple with Union CN", "SDXL Simple ControlNet without LoRA.json", typeof(SdxlWorkflowParamsSimple), "LoRA")]
        [InlineData("Render Flux 2 Klein 4b Base", "image_flux2_klein_image_edit_4b_base.json", typeof(Flux2KleinWorkflowParams), "Input Image 2")]
        [InlineData("Render Flux 2 Klein 4b Distilled", "image_flux2_klein_image_edit_4b_distilled.json", typeof(Flux2KleinWorkflowParams), "Input Image 2")]
        [InlineData("Render Flux 2 Klein 9b Base", "image_flux2_klein_image_edit_9b_base.json", typeof(Flux2KleinWorkflowParams), "Input Image 2")]
        [InlineData("Render Flux 2 Klein 9b Distilled", "image_flux2_klein_image_edit_9b_distilled.json", typeof(Flux2KleinWorkflowParams), "Input Image 2")]
        [InlineData("Render Flux 2 Klein 9b kv", "image_flux2_klein_image_edit_9b_kv.json", typeof(Flux2KleinWorkflowParams), "")]
        [InlineData("Render QwenImageEdit - Canny", "image_qwen_image_edit_canny.json", typeof(QwenImageEditWorkflowParams), "")]
        [InlineData("Render QwenImageEdit - Canny - 4Steps LoRA", "image_qwen_image_edit_canny_4steps.json", typeof(QwenImageEditWorkflowParams), "")]
        [InlineData("Render - ZImage CN Canny", "image_z_image_turbo_controlnet_canny.json", typeof(ZImageTurboWorkflowParams), "")]
        [InlineData("Render - ZImage CN", "image_z_image_turbo_controlnet.json", typeof(ZImageTurboWorkflowParams), "")]
        public void EachEntryGivesItsWorkflowWhereTheEditorLandsEveryKeyItsParamsEmit(string entry, string file, Type paramsType, string skip)
        {
            var doc = new GH_Document();
            var selector = doc.AddObject(new ITIWorkflowSelector());
            // The Params type comes from the row, so one test body serves every pairing.
            var parameters = doc.AddObject((GH_Component)Activator.CreateInstance(paramsType));
            var editor = doc.AddObject(new ITIWorkflowEditor());
            doc.WireEditor(selector, parameters, editor);
            // FillDistinct fills the Params inputs except the one named by skip. The solution then
            // runs before the click emits a workflow.
            doc.FillDistinct(parameters, skip);
            doc.NewSolution();
            selector.Click(entry);

            Assert.Empty(selector.Messages(GH_RuntimeMessageLevel.Error));
            Assert.Equal(entry, selector.Text("Workflow Name"));
            // The emitted JSON must match the stored workflow text exactly, not only in content.
            Assert.Equal(TestHost.Workflow("ITI", file), selector.Text("Workflow JSON"));

            // Output 3 serves as the failure message when the editor reports false.
            Assert.True(editor.Out<bool>(2), editor.Out<string>(3));
            if (paramsType == typeof(SdxlWorkflowParamsSimple))
                Assert.Contains("resize_longer_side", TestHost.Nodes(parameters.Out<string>(0)).Keys);
            // KeysNotChanged lists emitted keys the editor did not change; it must be empty.
            Assert.Empty(TestHost.KeysNotChanged(parameters, editor));
        }

        [Fact]
        public void XlSimpleEntryRendersAgainstComfyUI()
        {
            using var server = new ComfyServer();
            string image = TestHost.WritePng(TestHost.TempDir(), "view.png", 96, 64, Color.SteelBlue);
            var doc = new GH_Document();
            var selector = doc.AddObject(new ITIWorkflowSelector());
            var parameters = doc.AddObject(new SdxlWorkflowParamsSimple());
            var editor = doc.AddObject(new ITIWorkflowEditor());
            doc.WireEditor(selector, parameters, editor);
            var generate = doc.AddGenerate(editor, server);
            doc.Set(parameters, "Positive Prompt", "a timber pavilion at dusk");
            doc.Set(parameters, "Input Image", image);
            doc.Set(parameters, "LoRA", "detail.safetensors");
            doc.Set(parameters, "ControlNet Model", "union.safetensors");
            // Resize Longer Side 512 must reach the size input of the JWImageResizeByLongerSide
            // node.
            doc.Set(parameters, "Resize Longer Side", 512);
            selector.Click("Render XL Simple with Union CN and LoRA");

            // Single also requires that the edited workflow has exactly one such resize node.
            var resize = TestHost.Nodes(editor.Out<string>(0)).Values.Single(n => n.GetProperty("class_type").GetString() == "JWImageResizeByLongerSide");
            Assert.Equal(512, resize.GetProperty("inputs").GetProperty("size").GetInt32());
            Assert.Equal("Completed", TestHost.WaitForGenerate(doc, generate));
            var media = generate.Out(2).Cast<string>().ToList();
            Assert.Single(media);
            Assert.True(File.Exists(media[0]));
        }
    }
}
