/*
 * Tests the image-to-3D chain. A selector emits one of three workflows when its menu entry is
 * clicked. A Params component emits a flat JSON object of keys, and an editor writes each key into
 * the node input that Targets names. Generate runs the result on a local ComfyUI server, and an
 * importer adds the returned mesh file to the active Rhino document. Run wires all five together
 * and clicks the entry last, then waits for Generate. The importer tests cover GLB, OBJ, the Clear
 * Previous switch and a file that only has a .glb name.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using DorteTor.Components.Generate;
using DorteTor.Components.ImageTo3D;
using DorteTor.Components.Output;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace DorteTor.Tests
{
    /// <summary>
    /// Image to 3D: the selector's workflows, Params -> Editor, Generate against the ComfyUI
    /// stand-in and the model importer.
    /// </summary>
    public class ImageTo3DTests
    {
        /// <summary>Where each key a Params component emits must land: "class.input".</summary>
        private static readonly Dictionary<string, string> Targets = new Dictionary<string, string>
        {
            ["input_image"] = "LoadImage.image",
            ["output_path"] = "SaveGLB.filename_prefix",
            ["seed"] = "KSampler.seed",
            ["steps"] = "KSampler.steps",
            ["cfg_scale"] = "KSampler.cfg",
            ["sampler"] = "KSampler.sampler_name",
            ["scheduler"] = "KSampler.scheduler",
            ["num_chunks"] = "VAEDecodeHunyuan3D.num_chunks",
            ["octree_resolution"] = "VAEDecodeHunyuan3D.octree_resolution",
            ["latent_resolution"] = "EmptyLatentHunyuan3Dv2.resolution",
            ["mesh_algorithm"] = "VoxelToMesh.algorithm",
            ["mesh_threshold"] = "VoxelToMesh.threshold",
            ["checkpoint"] = "ImageOnlyCheckpointLoader.ckpt_name",
            ["triposr_model"] = "TripoSRModelLoader.model",
            ["chunk_size"] = "TripoSRModelLoader.chunk_size",
            ["mc_resolution"] = "TripoSRSampler.mc_resolution",
            ["foreground_ratio"] = "TripoSRSampler.foreground_ratio",
            ["rembg_model"] = "RemBGSession+.model",
            ["rembg_device"] = "RemBGSession+.device",
        };

        /// <summary>
        /// The class types of an entry's nodes, sorted ordinally and joined by commas, must equal
        /// the given list. Ordinal order keeps capitals and names ending in '+' in a fixed,
        /// culture-free order.
        /// </summary>
        [Theory]
        [InlineData("Hunyuan3D v2.1", "CLIPVisionEncode,EmptyLatentHunyuan3Dv2,Hunyuan3Dv2Conditioning,ImageOnlyCheckpointLoader,KSampler,LoadImage,SaveGLB,VAEDecodeHunyuan3D,VoxelToMesh")]
        [InlineData("TripoSR Simple Workflow", "LoadImage,TripoSRModelLoader,TripoSRSampler,TripoSRViewer")]
        [InlineData("TripoSR Remove Background Workflow", "ImageRemoveBackground+,LoadImage,RemBGSession+,TripoSRModelLoader,TripoSRSampler,TripoSRViewer")]
        public void EachMenuEntryGivesItsWorkflow(string entry, string classes)
        {
            var doc = new GH_Document();
            var selector = doc.AddObject(new IT3DWorkflowSelector());
            selector.Click(entry);
            Assert.Empty(selector.Messages(GH_RuntimeMessageLevel.Error));
            Assert.Equal(entry, selector.Text("Workflow Name"));
            var nodes = TestHost.Nodes(selector.Text("Workflow JSON"));
            Assert.Equal(classes, string.Join(",", nodes.Values.Select(n => n.GetProperty("class_type").GetString()).OrderBy(c => c, System.StringComparer.Ordinal)));
            // In each link, the text between '>' and the next ':' must be the id of a node in the
            // same graph, so no link points at a missing node.
            Assert.All(TestHost.Links(selector.Text("Workflow JSON")), l => Assert.Contains(l.Split('>')[1].Split(':')[0], nodes.Keys));
        }

        [Theory]
        [InlineData("Hunyuan3D v2.1")]
        [InlineData("TripoSR Remove Background Workflow")]
        public void ParamsThroughEditorLandEveryKey(string entry)
        {
            var doc = new GH_Document();
            var selector = doc.AddObject(new IT3DWorkflowSelector());
            GH_Component parameters;
            if (entry.StartsWith("Hunyuan"))
            {
                parameters = doc.AddObject(new Hunyuan3DWorkflowParams());
                doc.Set(parameters, "Output Path", "mesh/test");
                doc.Set(parameters, "Checkpoint", "hy3d.safetensors");
            }
            else
            {
                parameters = doc.AddObject(new TripoSRWorkflowParams());
                doc.Set(parameters, "Model", "tripo.ckpt");
                doc.Set(parameters, "MC Resolution", 320);
                // Foreground Ratio is given as a percentage; the emitted foreground_ratio is
                // expected as 0.85.
                doc.Set(parameters, "Foreground Ratio", 85);
                doc.Set(parameters, "RemBG Model", "silueta");
            }
            doc.Set(parameters, "Input Image", "front.png");
            var editor = doc.AddObject(new IT3DWorkflowEditor());
            doc.WireEditor(selector, parameters, editor);
            // Clicking the entry produces the workflow that the editor then fills with the Params
            // output.
            selector.Click(entry);

            Assert.True(editor.Out<bool>(2));
            var emitted = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(parameters.Out<string>(0));
            if (parameters is TripoSRWorkflowParams)
                Assert.Equal(0.85, emitted["foreground_ratio"].GetDouble());
            var nodes = TestHost.Nodes(editor.Out<string>(0)).Values;
            var changed = editor.Out(4).Cast<string>().ToList();
            // Each emitted key must land on the node class and input that Targets names, with the
            // value as emitted.
            foreach (var key in emitted.Keys)
            {
                var target = Targets[key].Split('.');
                // Single requires exactly one node of the target class, so a workflow with two
                // nodes of that class would fail here.
                var node = nodes.Single(n => n.GetProperty("class_type").GetString() == target[0]);
                Assert.Equal(emitted[key].ToString(), node.GetProperty("inputs").GetProperty(target[1]).ToString());
                // Change lines end in " : input = value", for example " : mc_resolution = 320" in
                // the TripoSR case.
                Assert.Contains(changed, c => c.EndsWith($" : {target[1]} = {emitted[key]}"));
            }
            // Equal counts mean the editor lists no change beyond one per emitted key.
            Assert.Equal(emitted.Count, changed.Count);
        }

        /// <summary>Selector -> Params (a PNG in the server's input folder) -> Editor -> Generate -> Importer.</summary>
        private static (GH_Document Doc, GH_Component Generate, GH_Component Importer) Run(ComfyServer server, string entry, GH_Component parameters)
        {
            var doc = new GH_Document();
            var selector = doc.AddObject(new IT3DWorkflowSelector());
            doc.AddObject(parameters);
            // The PNG goes into the server's input folder and Input Image holds only its name, so
            // the server resolves the file itself.
            TestHost.WritePng(server.InputDir, "front.png", 64, 64, Color.Orange);
            doc.Set(parameters, "Input Image", "front.png");
            var editor = doc.AddObject(new IT3DWorkflowEditor());
            var importer = doc.AddObject(new IT3DModelImporter());
            doc.WireEditor(selector, parameters, editor);
            var generate = doc.AddGenerate(editor, server);
            // Generate output 2, the media path, feeds importer input 0.
            doc.Wire(generate, 2, importer, 0);
            doc.Set(importer, "Import", true);
            selector.Click(entry);
            Assert.Equal("Completed", TestHost.WaitForGenerate(doc, generate));
            return (doc, generate, importer);
        }

        [Fact]
        public void HunyuanRunImportsItsGlbAndClearPreviousDecidesWhatStays()
        {
            // A fresh active Rhino document makes object counts start at zero.
            RhinoDoc.ActiveDoc = new RhinoDoc();
            using var server = new ComfyServer();
            var (doc, generate, importer) = Run(server, "Hunyuan3D v2.1", new Hunyuan3DWorkflowParams());

            Assert.EndsWith(".glb", generate.Out<string>(2));
            Assert.True(importer.Out<bool>(2), importer.Text("Status"));
            Assert.IsType<Mesh>(Assert.Single(RhinoDoc.ActiveDoc.Objects).Geometry);

            // With Clear Previous true, a new solution imports again and the model from before
            // goes, leaving one object. With it false, the next import adds a second object.
            doc.Set(importer, "Clear Previous", true);
            doc.NewSolution();
            Assert.Single(RhinoDoc.ActiveDoc.Objects);

            doc.Set(importer, "Clear Previous", false);
            doc.NewSolution();
            Assert.Equal(2, RhinoDoc.ActiveDoc.Objects.Count());
        }

        [Fact]
        public void TripoSRRunImportsItsObj()
        {
            RhinoDoc.ActiveDoc = new RhinoDoc();
            using var server = new ComfyServer();
            var (_, generate, importer) = Run(server, "TripoSR Simple Workflow", new TripoSRWorkflowParams());

            Assert.EndsWith(".obj", generate.Out<string>(2));
            Assert.True(importer.Out<bool>(2), importer.Text("Status"));
            // Importer output 1 reports the file it read, which is the same path Generate
            // produced.
            Assert.Equal(generate.Out<string>(2), importer.Out<string>(1));
            Assert.IsType<Mesh>(Assert.Single(RhinoDoc.ActiveDoc.Objects).Geometry);
        }

        [Fact]
        public void NonGlbFileNamedGlbIsReported()
        {
            RhinoDoc.ActiveDoc = new RhinoDoc();
            string path = Path.Combine(TestHost.TempDir(), "model.glb");
            // A text file with a .glb extension; the importer must reject it by content and add
            // nothing.
            File.WriteAllText(path, "this is not a binary glTF file");
            var doc = new GH_Document();
            var importer = doc.AddObject(new IT3DModelImporter());
            doc.SetValue(importer, 0, path);
            doc.Set(importer, "Import", true);
            doc.NewSolution();

            Assert.False(importer.Out<bool>(2));
            Assert.Contains("Not a valid GLB file", importer.Text("Status"));
            Assert.Empty(RhinoDoc.ActiveDoc.Objects);
        }
    }
}
