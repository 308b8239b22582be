/*
 * Loads the plug-in as Grasshopper would and checks its registered objects, category and icons,
 * then runs the About component and the prompt builder in a GH_Document.
 */
using System.Linq;
using DorteTor.Components.Generate;
using DorteTor.PromptsGenerator.Compiler;
using DorteTor.PromptsGenerator.Image.Components;
using Grasshopper;
using Grasshopper.Kernel;
using Xunit;

namespace DorteTor.Tests
{
    /// <summary>
    /// The plug-in as Grasshopper starts it, and the first jobs through the stand-in document.
    /// </summary>
    public class PluginTests
    {
        [Fact]
        public void LoadingCreatesEveryObjectAndSetsTheTab()
        {
            Assert.True(TestHost.LoadPlugin());
            var server = Instances.ComponentServer;
            var objects = server.Objects.Where(o => o.GetType().Assembly == typeof(DorteTorInfo).Assembly).ToList();
            // 85 objects come from this assembly, each with its own ComponentGuid, and every icon
            // must be 24 pixels wide.
            Assert.Equal(85, objects.Count);
            Assert.Equal(85, objects.Select(o => o.ComponentGuid).Distinct().Count());
            Assert.Equal("AT", server.CategoryShortNames["DorteTor"]);
            Assert.Equal('A', server.CategorySymbols["DorteTor"]);
            Assert.All(objects, o => Assert.Equal(24, o.Icon_24x24.Width));
            var info = server.Libraries.OfType<DorteTorInfo>().Single();
            Assert.Equal(24, info.Icon.Height);
        }

        [Fact]
        public void AboutGivesItsEightOutputs()
        {
            var doc = new GH_Document();
            var about = doc.AddObject(new About());
            doc.NewSolution();
            Assert.Equal(8, about.Params.Output.Count);
            // Version and author are compared as exact strings, so changing either in About breaks
            // this test.
            Assert.Equal("2.1.0 25.July.2026", about.Text("Version"));
            Assert.Equal("Dr. Jordan Vale", about.Text("Author"));
            Assert.All(Enumerable.Range(0, 8), i => Assert.False(string.IsNullOrEmpty(about.Out<string>(i))));
        }

        [Fact]
        public void PickListFeedsBuildPromptWithDefaultModel()
        {
            var doc = new GH_Document();
            var lighting = doc.AddObject(new LightingComponent());
            var build = doc.AddObject(new PromptCompilerComponent());
            // Lighting's output 1 feeds the builder's input 0. The built prompt must contain
            // Lighting's output 0, and with no model set, output 2 gives SDXL.
            doc.Wire(lighting, 1, build, 0);
            doc.NewSolution();
            Assert.Contains(lighting.Out<string>(0), build.Out<string>(0));
            Assert.Equal("SDXL", build.Out<string>(2));
        }

        [Fact]
        public void BuildPromptNeedsTokens()
        {
            var doc = new GH_Document();
            var build = doc.AddObject(new PromptCompilerComponent());
            doc.NewSolution();
            Assert.Empty(build.Out(0));
            Assert.Empty(build.Messages(GH_RuntimeMessageLevel.Error));

            // No input gives no output and no error. Plain words that are not tokens give no
            // output and the No valid tokens received error.
            doc.SetValue(build, 0, "plain", "text");
            doc.NewSolution();
            Assert.Empty(build.Out(0));
            Assert.Contains("No valid tokens received.", build.Messages(GH_RuntimeMessageLevel.Error));
        }
    }
}
