using System.IO;
using System.Linq;
using DorteTor.Components.Models;
using Grasshopper.Kernel;
using Xunit;

namespace DorteTor.Tests
{
    /// <summary>
    /// Model scanner, model browser and the sampler/scheduler pickers on a models tree made here.
    /// </summary>
    public class ModelsTests
    {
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
            Assert.Contains("Total: 7 models found", status);
            Assert.Contains("Checkpoints: Found 2 models in", status);
            Assert.Contains("VAEs: Folder not found - " + Path.Combine(root, "missing"), status);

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
            Assert.Equal(new[] { "sd15.safetensors", "sdxl.ckpt", "canny.pth", "canny.yaml", "detail.safetensors", "4x.pth", "ae.pt" }, browser.Out(0));
            Assert.Equal(new[] { "checkpoints", "checkpoints", "controlnet", "controlnet", "loras", "upscale_models", "vae" }, browser.Out(1));
            Assert.Equal(Path.Combine("checkpoints", "xl", "sdxl.ckpt"), browser.Out(3)[1]);
            Assert.Equal(Path.Combine(root, "checkpoints", "xl", "sdxl.ckpt"), browser.Out(2)[1]);

            doc.Set(browser, "Group", false);
            doc.NewSolution();
            Assert.Equal("4x.pth", browser.Out<string>(0));

            doc.Set(browser, "Filter", "Checkpoints");
            doc.Set(browser, "NameFilter", "XL");
            doc.NewSolution();
            Assert.Equal(new[] { "sdxl.ckpt" }, browser.Out(0));
            Assert.StartsWith("Found 1 models matching criteria", browser.Out<string>(4));

            doc.Set(browser, "Folder", Path.Combine(root, "nowhere"));
            doc.NewSolution();
            Assert.Empty(browser.Out(0));
            Assert.Equal("Models folder not found: " + Path.Combine(root, "nowhere"), browser.Out<string>(4));
        }

        [Fact]
        public void SamplerAndSchedulerMenusPickTheOutput()
        {
            var doc = new GH_Document();
            var samplers = doc.AddObject(new Samplers());
            var schedulers = doc.AddObject(new Schedulers());
            doc.NewSolution();
            Assert.Equal(samplers.Out(1).Cast<string>(), samplers.MenuTexts());
            Assert.Equal(schedulers.Out(1).Cast<string>(), schedulers.MenuTexts());

            samplers.Click("dpmpp_2m");
            schedulers.Click(schedulers.MenuTexts()[1]);
            Assert.Equal("dpmpp_2m", samplers.Out<string>(0));
            Assert.Equal(schedulers.MenuTexts()[1], schedulers.Out<string>(0));
            Assert.True(GH_Document.BuildMenu(samplers).Items.OfType<System.Windows.Forms.ToolStripMenuItem>().Single(i => i.Checked).Text == "dpmpp_2m");
        }
    }
}
