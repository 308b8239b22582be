/*
 * Tests the model scanner, the model browser and the menu pickers. ModelsTree builds a fresh
 * models folder with eight files in five type folders, including a text file and a nested xl
 * folder. The scanner and browser tests use it to see which files count as models, how subfolders
 * show and how grouping and filters act. The picker tests read each menu, click entries, and
 * reload the document to see that the choice is kept.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DorteTor.Components.ImageTo3D;
using DorteTor.Components.ImageToImage;
using DorteTor.Components.ImageToVideo;
using DorteTor.Components.Models;
using DorteTor.Components.TextToImage;
using DorteTor.Components.Upscaling;
using DorteTor.Models;
using Grasshopper.Kernel;
using Xunit;

namespace DorteTor.Tests
{
    /// <summary>
    /// Model scanner and model browser on a models tree made here; the pickers' and workflow
    /// selectors' menus and saved choices.
    /// </summary>
    public class ModelsTests
    {
        /// <summary>
        /// Each file holds only x, so the tests depend on file names and folders alone. notes.txt
        /// is the one file neither the scanner nor the browser lists.
        /// </summary>
        private static string ModelsTree()
        {
            string root = TestHost.TempDir();
            foreach (var file in new[] { "checkpoints/sd15.safetensors", "checkpoints/xl/sdxl.ckpt", "checkpoints/notes.txt",
                "loras/detail.safetensors", "vae/ae.pt", "controlnet/canny.pth", "controlnet/canny.yaml", "upscale_models/4x.pth" })
            {
                string path = Path.Combine(root, file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "x");
            }
            return root;
        }

        [Fact]
        public void ScannerListsEachTypeWithPrefixesAndStatus()
        {
            string root = ModelsTree();
            var doc = new GH_Document();
            var scanner = doc.AddObject(new ModelScanner());
            doc.Set(scanner, "Checkpoints", Path.Combine(root, "checkpoints"));
            doc.Set(scanner, "LoRAs", Path.Combine(root, "loras"));
            doc.Set(scanner, "ControlNet", Path.Combine(root, "controlnet"));
            doc.Set(scanner, "Upscale", Path.Combine(root, "upscale_models"));
            doc.Set(scanner, "VAEs", Path.Combine(root, "missing"));
            doc.Set(scanner, "Custom", Path.Combine(root, "vae"), " ");
            doc.NewSolution();

            // Checkpoints lists the nested file as xl/sdxl.ckpt with a forward slash and leaves
            // out notes.txt. The ControlNet list keeps canny.yaml next to canny.pth.
            Assert.Equal(new[] { "sd15.safetensors", "xl/sdxl.ckpt" }, scanner.Out(0));
            Assert.Equal(new[] { "canny.pth", "canny.yaml" }, scanner.Out(10));
            Assert.Equal(new[] { "ae.pt" }, scanner.Out(15));
            var all = scanner.Out(16).Cast<string>().ToList();
            Assert.Contains("[CKPT] sd15.safetensors", all);
            Assert.Contains("[CKPT] xl/sdxl.ckpt", all);
            Assert.Contains("[LORA] detail.safetensors", all);
            Assert.Contains("[UP] 4x.pth", all);
            Assert.Contains("[CUSTOM] ae.pt", all);
            string status = scanner.Out<string>(17);
            // The total of 7 is 2 checkpoints, 1 LoRA, 2 ControlNet files, 1 upscaler and 1 custom
            // file. The missing VAEs folder adds nothing and is named in the status.
            Assert.Contains("Total: 7 models found", status);
            Assert.Contains("Checkpoints: Found 2 models in", status);
            Assert.Contains("VAEs: Folder not found - " + Path.Combine(root, "missing"), status);

            // With subfolders off, the nested xl/sdxl.ckpt drops out.
            doc.Set(scanner, "Subfolders", false);
            doc.NewSolution();
            Assert.Equal(new[] { "sd15.safetensors" }, scanner.Out(0));
        }

        [Fact]
        public void BrowserListsFiltersAndGroups()
        {
            string root = ModelsTree();
            var doc = new GH_Document();
            var browser = doc.AddObject(new ModelBrowser());
            doc.Set(browser, "Folder", root);
            doc.NewSolution();
            // Grouped by folder, the seven entries run in folder name order. Output 1 holds each
            // entry's folder, output 2 the full path and output 3 the path relative to the root,
            // checked here on the nested second entry.
            Assert.Equal(new[] { "sd15.safetensors", "sdxl.ckpt", "canny.pth", "canny.yaml", "detail.safetensors", "4x.pth", "ae.pt" }, browser.Out(0));
            Assert.Equal(new[] { "checkpoints", "checkpoints", "controlnet", "controlnet", "loras", "upscale_models", "vae" }, browser.Out(1));
            Assert.Equal(Path.Combine("checkpoints", "xl", "sdxl.ckpt"), browser.Out(3)[1]);
            Assert.Equal(Path.Combine(root, "checkpoints", "xl", "sdxl.ckpt"), browser.Out(2)[1]);

            doc.Set(browser, "Group", false);
            doc.NewSolution();
            // Ungrouped, the first entry is 4x.pth rather than the first checkpoint.
            Assert.Equal("4x.pth", browser.Out<string>(0));

            doc.Set(browser, "Filter", "Checkpoints");
            doc.Set(browser, "NameFilter", "XL");
            doc.NewSolution();
            // The type filter and the name filter combine, and XL matches sdxl.ckpt, so the name
            // match ignores case.
            Assert.Equal(new[] { "sdxl.ckpt" }, browser.Out(0));
            Assert.StartsWith("Found 1 models matching criteria", browser.Out<string>(4));

            doc.Set(browser, "Folder", Path.Combine(root, "nowhere"));
            doc.NewSolution();
            // A missing root yields no entries and a status that names the folder.
            Assert.Empty(browser.Out(0));
            Assert.Equal("Models folder not found: " + Path.Combine(root, "nowhere"), browser.Out<string>(4));
        }

        [Fact]
        public void SamplerAndSchedulerMenusKeepTheStandardItemsAndPickTheOutput()
        {
            var doc = new GH_Document();
            var samplers = doc.AddObject(new Samplers());
            var schedulers = doc.AddObject(new Schedulers());
            doc.NewSolution();
            foreach (var picker in new GH_Component[] { samplers, schedulers })
            {
                // Output 1 must list exactly the menu entries, and the host items Preview, Enable
                // and Help must stay in the menu.
                Assert.Equal(picker.Out(1).Cast<string>(), picker.MenuTexts());
                Assert.Equal(new[] { "Preview", "Enable", "Help" }, GH_Document.BuildMenu(picker).Items.OfType<ToolStripMenuItem>().Where(i => i.Name == "host").Select(i => i.Text));
            }

            samplers.Click("dpmpp_2m");
            schedulers.Click(schedulers.MenuTexts()[1]);
            Assert.Equal("dpmpp_2m", samplers.Out<string>(0));
            Assert.Equal(schedulers.MenuTexts()[1], schedulers.Out<string>(0));
            // Only the clicked entry may be checked; Single fails if none or several are.
            Assert.True(GH_Document.BuildMenu(samplers).Items.OfType<ToolStripMenuItem>().Single(i => i.Checked).Text == "dpmpp_2m");
        }

        [Theory]
        [InlineData(typeof(ControlNetUnionTypeSelector))]
        [InlineData(typeof(ControlNetPreprocessorSelector))]
        [InlineData(typeof(IPAdapterPresetSelector))]
        [InlineData(typeof(Samplers))]
        [InlineData(typeof(Schedulers))]
        [InlineData(typeof(TTIWorkflowSelector))]
        [InlineData(typeof(ITIWorkflowSelector))]
        [InlineData(typeof(ITVWorkflowSelector))]
        [InlineData(typeof(IT3DWorkflowSelector))]
        [InlineData(typeof(UpscalingWorkflowSelector))]
        public void PickedEntryIsSavedWithTheDocument(Type type)
        {
            var doc = new GH_Document();
            var picker = doc.AddObject((GH_Component)Activator.CreateInstance(type));
            doc.NewSolution();
            string first = picker.Out<string>(0);
            // Clicking the last entry must change output 0, which assumes the default is not the
            // last entry. The reloaded copy must then give the same value.
            picker.Click(picker.MenuTexts().Last());
            Assert.NotEqual(first, picker.Out<string>(0));
            Assert.Equal(picker.Out<string>(0), TestHost.Reloaded(doc, picker).Out<string>(0));
        }
    }
}
