/*
 * Each test builds a document, sets inputs or clicks context menus, wires outputs into inputs, and
 * calls NewSolution before reading outputs, checked menu items and runtime messages through the
 * TestHost helpers. Tokens travel as PromptTokenGoo. They start at pick lists, custom tokens and
 * presets, pass through the weight, merge, cleaner and enhancer components, and end in the
 * compiler, whose three outputs are checked for each model index. Saving is checked by writing a
 * component to a chunk and reading it back into a new instance of the same type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DorteTor.Components.PromptsGenerator.Video.Components;
using DorteTor.PromptsGenerator.Base;
using DorteTor.PromptsGenerator.Compiler;
using DorteTor.PromptsGenerator.Core;
using DorteTor.PromptsGenerator.General.Components;
using DorteTor.PromptsGenerator.Image.Components;
using Grasshopper.Kernel;
using Xunit;

namespace DorteTor.Tests
{
    /// <summary>
    /// The prompt generator: pick lists, custom tokens, presets, merge/clean/enhance and Build Prompt
    /// for every model family, through the stand-in document and the components' menus.
    /// </summary>
    public class PromptGeneratorTests
    {
        /// <summary>
        /// Unwraps an output's goo into tokens. The cast throws if the output holds anything other
        /// than PromptTokenGoo, so a wrong output index fails loudly. An empty output gives an
        /// empty list.
        /// </summary>
        private static List<PromptToken> Tokens(GH_Component c, int output)
            => c.Out(output).Cast<PromptTokenGoo>().Select(g => g.Value).ToList();

        /// <summary>
        /// Only top-level checked items are seen here. Checked leaves inside submenus, as the
        /// preset menu has, are missed, which is why the preset test walks DropDownItems itself.
        /// </summary>
        private static List<string> Checked(GH_DocumentObject c)
            => GH_Document.BuildMenu(c).Items.OfType<ToolStripMenuItem>().Where(i => i.Checked).Select(i => i.Text).ToList();

        [Fact]
        public void EveryPickListMenuPicksItsTokenAndSavesIt()
        {
            // Reflection over the base class's assembly finds every concrete pick list, so a new
            // subclass is tested automatically but also changes the count below.
            var types = typeof(PromptDropdownComponent).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(PromptDropdownComponent)) && !t.IsAbstract).ToList();
            // Pinning the count makes adding or removing a pick list fail here until the number is
            // updated.
            Assert.Equal(28, types.Count);
            // No subclass of the multi-select base may exist, abstract ones included, since this
            // check has no IsAbstract filter.
            Assert.DoesNotContain(typeof(PromptMultiSelectComponent).Assembly.GetTypes(), t => t.IsSubclassOf(typeof(PromptMultiSelectComponent)));
            foreach (var type in types)
            {
                // A fresh document per type keeps one pick list's state from reaching the next.
                var doc = new GH_Document();
                var pick = doc.AddObject((PromptDropdownComponent)Activator.CreateInstance(type));
                // Values and PromptCategory are non-public instance properties read by reflection.
                // If either is renamed, GetProperty returns null and the test throws.
                var values = (List<string>)type.GetProperty("Values", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pick);
                string category = (string)type.GetProperty("PromptCategory", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pick);
                doc.NewSolution();
                Assert.Equal(values, pick.MenuTexts());
                // With no click yet, the first value is the output and the only checked item: the
                // default selection is index 0.
                Assert.Equal(values[0], pick.Out<string>(0));
                Assert.Equal(new[] { values[0] }, Checked(pick));

                // Outputs are read right after the click with no NewSolution call, so the click
                // itself must re-solve the component.
                pick.Click(values.Last());
                Assert.Equal(values.Last(), pick.Out<string>(0));
                Assert.Equal(new[] { values.Last() }, Checked(pick));
                var token = Tokens(pick, 1).Single();
                // A pick-list token carries the component's category, the picked text, weight 1.0
                // and is positive. The tuple reports all four fields at once on failure.
                Assert.Equal((category, values.Last(), 1.0, false), (token.Category, token.Value, token.Weight, token.Negative));

                // The copy must come back on the last value, not the default first one, which
                // proves the selection is written and read.
                Assert.Equal(values.Last(), TestHost.Reloaded(doc, pick).Out<string>(0));
            }
        }

        [Fact]
        public void CustomTokenWrapsTextAndWarnsWhenEmpty()
        {
            var doc = new GH_Document();
            var custom = doc.AddObject(new CustomTokenComponent());
            // Surrounding spaces are expected to be trimmed from the token value.
            doc.SetValue(custom, 0, "  brass fins ");
            // The integer 2 on the weight input must arrive as the double 2.0 in the token.
            doc.SetValue(custom, 1, 2);
            // Input 2 is the negative flag: the token turns negative while its category stays
            // Custom.
            doc.SetValue(custom, 2, true);
            doc.NewSolution();
            var token = Tokens(custom, 0).Single();
            Assert.Equal(("Custom", "brass fins", 2.0, true), (token.Category, token.Value, token.Weight, token.Negative));

            // Whitespace-only text counts as empty: nothing is output and only a warning is
            // raised, not an error.
            doc.SetValue(custom, 0, "   ");
            doc.NewSolution();
            Assert.Empty(custom.Out(0));
            Assert.Contains("Custom text is empty.", custom.Messages(GH_RuntimeMessageLevel.Warning));
        }

        [Fact]
        public void WeightReweighsACopyAndRejectsNonTokens()
        {
            var doc = new GH_Document();
            var lighting = doc.AddObject(new LightingComponent());
            var weight = doc.AddObject(new PromptWeightComponent());
            // Output 1 of a pick list is its token output. Output 0 is the plain text, as the
            // pick-list test shows.
            doc.Wire(lighting, 1, weight, 0);
            doc.SetValue(weight, 1, 1.4);
            doc.NewSolution();
            Assert.Equal(1.4, Tokens(weight, 0).Single().Weight);
            Assert.Equal("Golden Hour", Tokens(weight, 0).Single().Value);
            // The source token still weighs 1.0 after reweighting, so the weight component must
            // change a copy rather than the shared token.
            Assert.Equal(1.0, Tokens(lighting, 1).Single().Weight);

            var loose = doc.AddObject(new PromptWeightComponent());
            // A plain string on the token input is rejected with an error and an empty output
            // instead of becoming a custom token.
            doc.SetValue(loose, 0, "golden hour");
            doc.NewSolution();
            Assert.Empty(loose.Out(0));
            Assert.Contains("Invalid token input.", loose.Messages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void PresetMenuPicksCategoryAndPresetAndSavesThem()
        {
            var doc = new GH_Document();
            var preset = doc.AddObject(new PromptPresetComponent());
            doc.NewSolution();
            // By default, output 1 names the first preset and output 0 holds its six tokens.
            Assert.Equal("Cinematic Architecture", preset.Out<string>(1));
            Assert.Equal(6, preset.Out(0).Count);

            // Clicking the preset name alone, without its category, switches the preset; the new
            // one has eight tokens.
            preset.Click("Slow Interior Reveal");
            Assert.Equal("Slow Interior Reveal", preset.Out<string>(1));
            Assert.Equal(8, preset.Out(0).Count);
            // Only the first three tokens are pinned, in order, as Category:Value.
            Assert.Equal(new[] { "CameraMotion:Cinematic Dolly", "CameraPath:Reveal Shot", "MotionIntensity:Very Slow Motion" },
                Tokens(preset, 0).Take(3).Select(t => $"{t.Category}:{t.Value}"));
            // Walks one level of submenus and records each checked leaf as Category/Preset, so
            // exactly one checked entry across all categories is asserted.
            var menu = GH_Document.BuildMenu(preset).Items.OfType<ToolStripMenuItem>()
                .SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>().Where(i => i.Checked).Select(i => $"{m.Text}/{i.Text}"));
            Assert.Equal(new[] { "Video/Slow Interior Reveal" }, menu);

            // Both the preset name and its eight tokens survive a write and read.
            var copy = TestHost.Reloaded(doc, preset);
            Assert.Equal("Slow Interior Reveal", copy.Out<string>(1));
            Assert.Equal(8, copy.Out(0).Count);
        }

        [Fact]
        public void NegativePresetsToggleAndSave()
        {
            var doc = new GH_Document();
            var negative = doc.AddObject(new NegativePromptPresetComponent());
            doc.NewSolution();
            // With nothing ticked the output is empty; there is no default negative preset.
            Assert.Empty(negative.Out(0));

            // Ticked as No Text then No People, yet the tokens and checked items come out People
            // first: order follows the menu, not the clicks.
            negative.Click("No Text");
            negative.Click("No People");
            Assert.Equal(new[] { "people, human, person, crowd, pedestrians", "text, typography, letters, captions, logo" },
                Tokens(negative, 0).Select(t => t.Value));
            Assert.All(Tokens(negative, 0), t => Assert.True(t.Negative && t.Category == "Negative"));
            Assert.Equal(new[] { "No People", "No Text" }, Checked(negative));

            // A second click on a ticked item unticks it.
            negative.Click("No Text");
            Assert.Equal("people, human, person, crowd, pedestrians", Tokens(negative, 0).Single().Value);
            // Only the one remaining tick is restored after reload.
            Assert.Single(TestHost.Reloaded(doc, negative).Out(0));

            // Select All ticks all 16 presets and Clear All empties the output again.
            negative.Click("Select All");
            Assert.Equal(16, negative.Out(0).Count);
            negative.Click("Clear All");
            Assert.Empty(negative.Out(0));
        }

        [Fact]
        public void MergeKeepsInputOrderAndSkipsAnEmptyInput()
        {
            var doc = new GH_Document();
            var merge = doc.AddObject(new PromptMergeComponent());
            // Inserting at index 2 adds a third variable input named Tokens C after A and B.
            Assert.True(doc.InsertInput(merge, 2));
            Assert.Equal(new[] { "Tokens A", "Tokens B", "Tokens C" }, merge.Params.Input.Select(p => p.Name));
            var lighting = doc.AddObject(new LightingComponent());
            var camera = doc.AddObject(new CameraComponent());
            // Camera goes to A and Lighting to C, with B left unwired. The output follows input
            // order, so Camera precedes Lighting and the empty B adds nothing.
            doc.Wire(camera, 1, merge, 0);
            doc.Wire(lighting, 1, merge, 2);
            doc.NewSolution();
            Assert.Equal(new[] { "Camera", "Lighting" }, Tokens(merge, 0).Select(t => t.Category));
            Assert.Equal(2, merge.Out<int>(1));
        }

        [Fact]
        public void CleanerDropsCaseInsensitiveDuplicatesAndCountsThem()
        {
            var doc = new GH_Document();
            var material = doc.AddObject(new MaterialComponent());
            var upper = doc.AddObject(new CustomTokenComponent());
            var other = doc.AddObject(new CustomTokenComponent());
            var clean = doc.AddObject(new PromptCleanerComponent());
            // Glass from the pick list and GLASS from a custom token differ only in case.
            material.Click("Glass");
            doc.SetValue(upper, 0, "GLASS");
            doc.SetValue(other, 0, "Brick");
            doc.Wire(material, 1, clean, 0);
            // All three sources feed input 0, so the cleaner sees one list in wiring order.
            doc.Wire(upper, 0, clean, 0);
            doc.Wire(other, 0, clean, 0);
            doc.NewSolution();
            // The first occurrence wins. Material:Glass is kept and the later Custom GLASS is
            // dropped, while the unique Brick stays. Output 1 counts that one removal.
            Assert.Equal(new[] { "Material:Glass", "Custom:Brick" }, Tokens(clean, 0).Select(t => $"{t.Category}:{t.Value}"));
            Assert.Equal(1, clean.Out<int>(1));
        }

        [Fact]
        public void EnhancerAppliesItsCategoryRules()
        {
            var doc = new GH_Document();
            var render = doc.AddObject(new RenderStyleComponent());
            var detail = doc.AddObject(new DetailLevelComponent());
            var plain = doc.AddObject(new LightingComponent());
            var cinematic = doc.AddObject(new LightingComponent());
            var mood = doc.AddObject(new MoodComponent());
            var enhance = doc.AddObject(new PromptEnhancerComponent());
            // One lighting stays on Golden Hour and the other switches to Volumetric Lighting, so
            // the lighting rule is seen both applying and not applying.
            cinematic.Click("Volumetric Lighting");
            // Each source's token output is wired into enhancer input 0 in this order, which the
            // result keeps.
            foreach (var source in new GH_Component[] { render, detail, plain, cinematic, mood })
                doc.Wire(source, 1, enhance, 0);
            doc.NewSolution();
            var tokens = Tokens(enhance, 0);
            // The default render style gains ', ultra realistic', and the detail level keeps its
            // text but rises to weight 1.1. Golden Hour gains ', cinematic quality', while
            // Volumetric Lighting and the mood pass unchanged.
            Assert.Equal(new[] { "Photorealistic, ultra realistic", "Low Detail", "Golden Hour, cinematic quality", "Volumetric Lighting", "Cinematic" },
                tokens.Select(t => t.Value));
            Assert.Equal(new[] { 1.0, 1.1, 1.0, 1.0, 1.0 }, tokens.Select(t => t.Weight));
            // Every token, changed or not, carries the single tag Enhanced.
            Assert.All(tokens, t => Assert.Equal(new[] { "Enhanced" }, t.Tags));
            // The upstream token is untouched, so enhancing works on copies.
            Assert.Equal("Golden Hour", Tokens(plain, 1).Single().Value);
        }

        /// <summary>
        /// The No People preset text, which every model's negative prompt must start with.
        /// </summary>
        private const string Neg = "people, human, person, crowd, pedestrians";
        /// <summary>
        /// Shared lead for several models, with material and lighting written in lower case inside
        /// sentences.
        /// </summary>
        private const string Flux = "A architectural exterior. Key materials include brick. Lighting: golden hour. copper louvres. highly realistic architectural visualization";

        /// <summary>
        /// Each row gives the model index for compiler input 1, the expected name on output 2, and
        /// positive fragments that must appear in this order, the last ending the prompt. The row
        /// also gives the start of the negative prompt. Index 42 is out of range and yields the
        /// same prompt as index 1, with the name '42'.
        /// </summary>
        [Theory]
        [InlineData(0, "SD15", new[] { "Architectural Exterior, (Brick:1.50), Golden Hour, Slow Orbit, (copper louvres:2.00), masterpiece, best quality, highly detailed, 8k", "ray tracing" }, Neg)]
        [InlineData(1, "SDXL", new[] { "Architectural Exterior, (Brick:1.50), Golden Hour, Slow Orbit, (copper louvres:2.00), masterpiece, best quality, ultra detailed, 4k", "sharp focus" }, Neg)]
        [InlineData(2, "Flux", new[] { Flux, "professional rendering quality." }, Neg)]
        [InlineData(3, "FluxKrea", new[] { Flux, "professional rendering quality." }, Neg)]
        [InlineData(4, "FluxKontext", new[] { Flux, "Modify only the requested elements", "Maintain realistic brick material definition", "Maintain consistent golden hour lighting across", "believable spatial relationships." }, Neg + ". rusty gutters, composition drift, camera shift")]
        [InlineData(5, "QwenImageEdit", new[] { "Transform the image into a architectural exterior. Use brick materials", "Use golden hour lighting while", "copper louvres. Preserve", "material consistency." }, Neg + ", rusty gutters, distorted geometry, warped architecture")]
        [InlineData(6, "ZImageTurbo", new[] { "Architectural Exterior, Brick, Golden Hour, Slow Orbit, copper louvres, high quality, sharp focus" }, Neg)]
        [InlineData(7, "WAN22", new[] { Flux, "The camera performs a slow orbit. stable temporal consistency", "stable architectural geometry." }, Neg)]
        [InlineData(8, "LTXV", new[] { Flux, "The camera performs a slow orbit. stable temporal consistency", "stable architectural geometry. strong frame-to-frame consistency", "throughout the video sequence." }, Neg)]
        [InlineData(9, "LTXV2", new[] { Flux, "The camera performs a slow orbit.", "cinematic temporal continuity throughout the video sequence." }, Neg)]
        [InlineData(42, "42", new[] { "Architectural Exterior, (Brick:1.50), Golden Hour, Slow Orbit, (copper louvres:2.00), masterpiece, best quality, ultra detailed, 4k", "sharp focus" }, Neg)]
        public void BuildPromptWritesEachModelsPrompt(int model, string name, string[] positiveInOrder, string negativeStart)
        {
            var doc = new GH_Document();
            var subject = doc.AddObject(new SubjectComponent());
            var material = doc.AddObject(new MaterialComponent());
            var weight = doc.AddObject(new PromptWeightComponent());
            var lighting = doc.AddObject(new LightingComponent());
            var motion = doc.AddObject(new CameraMotionComponent());
            var negative = doc.AddObject(new NegativePromptPresetComponent());
            var custom = doc.AddObject(new CustomTokenComponent());
            var customNegative = doc.AddObject(new CustomTokenComponent());
            var build = doc.AddObject(new PromptCompilerComponent());
            material.Click("Brick");
            doc.SetValue(custom, 0, "copper louvres");
            doc.SetValue(custom, 1, 2);
            doc.SetValue(customNegative, 0, "rusty gutters");
            // The negative flag sends 'rusty gutters' to the negative prompt only; asserts below
            // check it never reaches the positive one.
            doc.SetValue(customNegative, 2, true);
            negative.Click("No People");
            doc.Wire(material, 1, weight, 0);
            // Weight 1.5 on Brick shows as (Brick:1.50) in the weighted syntaxes of rows 0, 1 and
            // 42, and the 2.0 custom weight shows as (copper louvres:2.00).
            doc.SetValue(weight, 1, 1.5);
            doc.Wire(motion, 1, build, 0);
            doc.Wire(negative, 0, build, 0);
            doc.Wire(lighting, 1, build, 0);
            doc.Wire(weight, 0, build, 0);
            doc.Wire(subject, 1, build, 0);
            doc.Wire(custom, 0, build, 0);
            // Wiring order is motion, negative, lighting, material, subject, custom. Yet the
            // expected prompts put subject, material, lighting, motion, then custom, so the
            // compiler orders by category, not by wiring.
            doc.Wire(customNegative, 0, build, 0);
            doc.SetValue(build, 1, model);
            // Built where the decimal separator is a comma: weights keep their point.
            var culture = CultureInfo.CurrentCulture;
            // German culture writes decimals with a comma. The finally block restores the previous
            // culture even if the solve throws, so later tests run unaffected.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                doc.NewSolution();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            string positive = build.Out<string>(0);
            // Each fragment is searched from the end of the previous match with ordinal
            // comparison, so fragments must appear in order without overlapping.
            int at = 0;
            foreach (var part in positiveInOrder)
            {
                int found = positive.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(found >= 0, $"'{part}' not after {at} in: {positive}");
                at = found + part.Length;
            }
            // The last fragment must also close the prompt, so nothing trails it.
            Assert.EndsWith(positiveInOrder.Last(), positive);
            Assert.DoesNotContain("pedestrians", positive);
            Assert.DoesNotContain("rusty gutters", positive);
            // For rows 4 and 5 the custom negative follows the preset text, joined by '. ' and ',
            // ' respectively.
            Assert.StartsWith(negativeStart, build.Out<string>(1));
            Assert.Equal(name, build.Out<string>(2));
        }
    }
}
