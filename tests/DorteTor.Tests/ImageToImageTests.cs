/*
 * Checks the image-to-image components by building GH_Document graphs in code, setting inputs,
 * clicking menu entries and reading workflow JSON from the outputs. The selector passes a workflow
 * file's text to the editor. A Params component supplies values, and the editor writes them into
 * the workflow nodes, which the tests find by class type, node id or title. One test passes the
 * edited workflow on to Generate, which runs it against the local ComfyServer and reports a
 * status, a log and a media path. Where a menu is clicked, the outputs are read right after the
 * click with no further NewSolution.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using DorteTor.Components.Generate;
using DorteTor.Components.ImageToImage;
using DorteTor.Components.Models;
using DorteTor.Models;
using Grasshopper.Kernel;
using Xunit;

namespace DorteTor.Tests
{
    /// <summary>
    /// Image to image: the selector's workflows, the pickers feeding the Params components, the
    /// editor and Generate against the ComfyUI stand-in.
    /// </summary>
    public class ImageToImageTests
    {
        /// <summary>
        /// Returns the inputs object of the ordinal-th node whose class_type matches, counting
        /// nodes in numeric order of their ids. With ids "9" and "10", "9" comes first, where a
        /// string sort would put "10" first. A non-numeric id makes int.Parse throw, and asking for
        /// more matches than exist makes ElementAt throw, so a missing node fails the test.
        /// </summary>
        private static JsonElement Node(string json, string classType, int ordinal = 0)
            => TestHost.Nodes(json).Where(n => n.Value.GetProperty("class_type").GetString() == classType)
                .OrderBy(n => int.Parse(n.Key)).ElementAt(ordinal).Value.GetProperty("inputs");

        /// <summary>
        /// Each entry must yield exactly the text of its file in the ITI folder and echo the entry
        /// as its name. Every link's target id, the part between '&gt;' and ':', must be an
        /// existing node, and each workflow must have a single SaveImage node.
        /// </summary>
        [Theory]
        [InlineData("Render SD1.5 and XL", "Controlnet.json")]
        [InlineData("Render and Upscale SD1.5 and XL - ControlNet", "Render Upscale.json")]
        [InlineData("Render SD1.5 and XL - Two ControlNets", "Controlnet x2.json")]
        [InlineData("Render SD1.5 and XL - LoRA", "Lora.json")]
        [InlineData("Render XL with CN and LoRA", "SDXL ControlNet with LoRA.json")]
        [InlineData("Render XL with CN", "SDXL ControlNet without LoRA.json")]
        [InlineData("Render Flux 1 Dev with CN and LoRA", "Flux ControlNet with LoRA.json")]
        [InlineData("Render Flux 1 Dev with CN", "Flux ControlNet without LoRA.json")]
        [InlineData("Render Flux Kontext", "Flux Kontext.json")]
        [InlineData("Render QwenImageEdit", "02_qwen_Image_edit_subgraphed.json")]
        [InlineData("Render QwenImageEdit - Workflow 2", "image_qwen_image_edit.json")]
        [InlineData("Render - IP Adapter", "IPAdapter.json")]
        public void EachMenuEntryGivesItsWorkflow(string entry, string file)
        {
            var doc = new GH_Document();
            var selector = doc.AddObject(new ITIWorkflowSelector());
            doc.NewSolution();
            // The click comes after the first solution and the outputs are read without another
            // NewSolution, so the click alone must bring the selector's outputs up to date.
            selector.Click(entry);

            string json = selector.Out<string>(0);
            Assert.Equal(TestHost.Workflow("ITI", file), json);
            Assert.Equal(entry, selector.Out<string>(1));
            var nodes = TestHost.Nodes(json);
            Assert.All(TestHost.Links(json), l => Assert.Contains(l.Split('>')[1].Split(':')[0], nodes.Keys));
            Assert.Single(nodes.Values, n => n.GetProperty("class_type").GetString() == "SaveImage");
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PickedControlNetRendersOrReportsTheMissingImage(bool imageExists)
        {
            // When imageExists is false the path names a file that is never written. The editor
            // still writes that path into LoadImage, so the failure shows only when Generate runs.
            string dir = TestHost.TempDir();
            string input = imageExists ? TestHost.WritePng(dir, "render.png", 64, 48, Color.Teal) : Path.Combine(dir, "missing.png");
            using var server = new ComfyServer();
            var doc = new GH_Document();
            var selector = doc.AddObject(new ITIWorkflowSelector());
            var pre = doc.AddObject(new ControlNetPreprocessorSelector());
            var union = doc.AddObject(new ControlNetUnionTypeSelector());
            var cn = doc.AddObject(new ControlNetParameters());
            var editor = doc.AddObject(new ITIWorkflowEditor());
            var generate = doc.AddObject(new Generate());
            // The picker outputs go into inputs 15 and 17 of the ControlNet parameters, and their
            // clicked values must turn up in the AIO_Preprocessor and SetUnionControlNetType
            // nodes.
            doc.Wire(pre, 0, cn, 15);
            doc.Wire(union, 0, cn, 17);
            doc.WireEditor(selector, cn, editor);
            // The editor's workflow output feeds Generate's input 1, while input 0 gets the server
            // URL.
            doc.Wire(editor, 0, generate, 1);
            doc.Set(cn, "Positive", "a timber pavilion");
            doc.Set(cn, "Negative", "blurry");
            doc.Set(cn, "Img1", input);
            doc.Set(cn, "CN", "controlnet-union-sdxl-1.0.safetensors");
            // W and H differ from the 64 by 48 input image, so a 320 by 256 result shows the size
            // comes from these inputs and not from the image.
            doc.Set(cn, "W", 320);
            doc.Set(cn, "H", 256);
            doc.SetValue(generate, 0, server.Url);
            doc.NewSolution();
            pre.Click("DepthAnythingV2Preprocessor");
            union.Click("depth");

            string json = editor.Out<string>(0);
            Assert.Equal("DepthAnythingV2Preprocessor", Node(json, "AIO_Preprocessor").GetProperty("preprocessor").GetString());
            Assert.Equal("depth", Node(json, "SetUnionControlNetType").GetProperty("type").GetString());
            Assert.Equal(input, Node(json, "LoadImage").GetProperty("image").GetString());

            // Setting Generate's input 2 to true starts the run; WaitForGenerate returns the final
            // status, Completed or Error in the two cases here.
            doc.SetValue(generate, 2, true);
            string status = TestHost.WaitForGenerate(doc, generate);
            string log = generate.Text("Log");
            if (imageExists)
            {
                Assert.Equal("Completed", status);
                string media = generate.Out<string>(2);
                using var image = new Bitmap(media);
                Assert.Equal(new Size(320, 256), image.Size);
            }
            else
            {
                // A missing input must end in Error, with the log naming the bad path and no media
                // path on output 2.
                Assert.Equal("Error", status);
                Assert.Contains("Invalid image file: " + input, log);
                Assert.Empty(generate.Out(2));
            }
        }

        /// <summary>
        /// The preset picker feeds input 11 of the IP-Adapter parameters, and Img1 and Img2 reach
        /// the two LoadImage nodes in id order. The link checks show which image the adapter takes
        /// as reference and which one VAEEncode encodes.
        /// </summary>
        [Fact]
        public void IPAdapterTakesPickedPresetAndBothImages()
        {
            var doc = new GH_Document();
            var selector = doc.AddObject(new ITIWorkflowSelector());
            var presets = doc.AddObject(new IPAdapterPresetSelector());
            var ip = doc.AddObject(new IPAdapterWorkflowParams());
            var editor = doc.AddObject(new ITIWorkflowEditor());
            doc.Wire(presets, 0, ip, 11);
            doc.WireEditor(selector, ip, editor);
            doc.Set(ip, "Positive", "a courtyard");
            doc.Set(ip, "Negative", "text");
            doc.Set(ip, "Img1", "/renders/massing.png");
            doc.Set(ip, "Img2", "/renders/style.png");
            doc.NewSolution();
            selector.Click("Render - IP Adapter");
            presets.Click("STANDARD (medium strength)");

            string json = editor.Out<string>(0);
            Assert.Equal("STANDARD (medium strength)", Node(json, "IPAdapterUnifiedLoader").GetProperty("preset").GetString());
            Assert.Equal("/renders/massing.png", Node(json, "LoadImage", 0).GetProperty("image").GetString());
            Assert.Equal("/renders/style.png", Node(json, "LoadImage", 1).GetProperty("image").GetString());
            // Maps each node's _meta title to its ids. Single then demands exactly one node titled
            // Reference Image and one titled Load Image, and a node without _meta or a title makes
            // GetProperty throw.
            var ids = TestHost.Nodes(json).ToLookup(n => n.Value.GetProperty("_meta").GetProperty("title").GetString(), n => n.Key);
            // A link input is a JSON array whose item 0 is the source node id, so this compares
            // wiring rather than a value.
            Assert.Equal(ids["Reference Image"].Single(), Node(json, "IPAdapter").GetProperty("image")[0].GetString());
            Assert.Equal(ids["Load Image"].Single(), Node(json, "VAEEncode").GetProperty("pixels")[0].GetString());
        }

        [Fact]
        public void LorasAfterTheRefinerKeepTheirOwnNameAndStrength()
        {
            var doc = new GH_Document();
            var parameters = doc.AddObject(new SdxlWorkflowParams());
            var editor = doc.AddObject(new ITIWorkflowEditor());
            doc.Wire(parameters, 0, editor, 1);
            // The node is inserted at index 1, right after the workflow's opening brace, with id
            // 99. The test expects it to sort after the file's two loaders in id order and so
            // become ordinal 2.
            string third = @"""99"": {""class_type"": ""LoraLoader"", ""inputs"": {""lora_name"": ""third.safetensors"", ""strength_model"": 0.5, ""strength_clip"": 0.5}}, ";
            doc.SetValue(editor, 0, TestHost.Workflow("ITI", "SDXL ControlNet with LoRA.json").Insert(1, third));
            // Only the base and refiner names and the base strength are set. The inserted loader
            // must keep its own name and its 0.5 strength rather than take a value meant for the
            // base or the refiner.
            doc.Set(parameters, "Base LoRA", "base.safetensors");
            doc.Set(parameters, "Base LoRA Strength", 0.8);
            doc.Set(parameters, "Refiner LoRA", "refiner.safetensors");
            doc.NewSolution();

            string json = editor.Out<string>(0);
            Assert.Equal("base.safetensors", Node(json, "LoraLoader", 0).GetProperty("lora_name").GetString());
            Assert.Equal("refiner.safetensors", Node(json, "LoraLoader", 1).GetProperty("lora_name").GetString());
            Assert.Equal("third.safetensors", Node(json, "LoraLoader", 2).GetProperty("lora_name").GetString());
            Assert.Equal(0.5, Node(json, "LoraLoader", 2).GetProperty("strength_model").GetDouble());
        }

        /// <summary>
        /// Every input set to its own value so that every key is emitted and shows by its value in
        /// Changed; the keys a file has no node for are named.
        /// </summary>
        [Theory]
        [InlineData(typeof(ControlNetParameters), "Controlnet.json", "lora lora_strength")]
        [InlineData(typeof(ControlNetParameters), "Lora.json", "")]
        [InlineData(typeof(ControlNetParameters), "Render Upscale.json", "lora lora_strength")]
        [InlineData(typeof(ControlNetx2Parameters), "Controlnet x2.json", "lora lora_strength")]
        [InlineData(typeof(SdxlWorkflowParams), "SDXL ControlNet with LoRA.json", "")]
        [InlineData(typeof(SdxlWorkflowParams), "SDXL ControlNet without LoRA.json", "lora lora_strength lora_refiner lora_refiner_strength")]
        [InlineData(typeof(FluxWorkflowParams), "Flux ControlNet with LoRA.json", "")]
        [InlineData(typeof(FluxWorkflowParams), "Flux ControlNet without LoRA.json", "lora lora_strength lora_strength_clip")]
        [InlineData(typeof(FluxKontextWorkflowParams), "Flux Kontext.json", "")]
        [InlineData(typeof(QwenImageEditWorkflowParams), "02_qwen_Image_edit_subgraphed.json", "enable_4steps_lora model_patch")]
        [InlineData(typeof(QwenImageEditWorkflowParams), "image_qwen_image_edit.json", "model_patch")]
        [InlineData(typeof(IPAdapterWorkflowParams), "IPAdapter.json", "")]
        public void ParamsKeysLandOnTheirWorkflow(Type paramsType, string file, string unused)
        {
            var doc = new GH_Document();
            var parameters = doc.AddObject((GH_Component)Activator.CreateInstance(paramsType));
            var editor = doc.AddObject(new ITIWorkflowEditor());
            doc.Wire(parameters, 0, editor, 1);
            doc.SetValue(editor, 0, TestHost.Workflow("ITI", file));
            // FillDistinct gives each input of the Params component its own value, so each key
            // written into the workflow can be told apart in the editor's change tracking.
            doc.FillDistinct(parameters);
            doc.NewSolution();

            // Output 2 must report success, and the keys that changed nothing must equal the
            // unused list. The list is split on spaces with empties dropped, so "" means every key
            // landed, and both sides are sorted so order does not matter. For SDXL without LoRA,
            // the four lora keys are the ones left over.
            Assert.True(editor.Out<bool>(2));
            Assert.Equal(unused.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(k => k), TestHost.KeysNotChanged(parameters, editor).OrderBy(k => k));
        }
    }
}
