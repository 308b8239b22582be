/*
 * Offers a fixed set of image-to-image workflows through the component's right-click menu and
 * outputs the chosen workflow's JSON text along with its display name. The menu builder writes the
 * picked label into selectedWorkflow and expires the solution. SolveInstance then maps that label
 * to an embedded resource file and reads it through LoadWorkflow on every solve. The selection is
 * the only per-instance state, and Write and Read keep it in the saved document; menu labels,
 * switch cases and the stored value must be spelled identically because matching is by exact
 * string.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Grasshopper.Kernel;
using DorteTor.Properties;

namespace DorteTor.Components.ImageToImage
{
    public class ITIWorkflowSelector : GH_Component
    {
        /// <summary>
        /// Bold font of the menu headings, made once and shared by every menu opened.
        /// </summary>
        private static System.Drawing.Font? headingFont;

        /// <summary>
        /// Holds the display label of the chosen workflow, not a file name; it starts on the first
        /// menu entry and must equal one of the switch labels in SolveInstance, or solving throws.
        /// </summary>
        private string selectedWorkflow = "Render SD1.5 and XL";

        public ITIWorkflowSelector()
            : base("ITI Workflow Selector",
                   "ITI WF Selector",
                   "Select an Image to Image workflow JSON",
                   "DorteTor",
                   "ImageToImage")
        { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) { }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Output order matters: SolveInstance writes the JSON to index 0 and the name to index
            // 1.
            pManager.AddTextParameter("Workflow JSON", "JSON", "Selected workflow JSON", GH_ParamAccess.item);
            pManager.AddTextParameter("Workflow Name", "Name", "Selected workflow name", GH_ParamAccess.item);
        }

        // ── Embedded resource loader ──────────────────────────────────────────

        private static string LoadWorkflow(string fileName)
        {
            // Resources are looked up in the assembly that defines this class, under a fixed
            // prefix followed by the file name, so each file name must match the embedded resource
            // name exactly, spaces included.
            var assembly = typeof(ITIWorkflowSelector).Assembly;
            var resourceName = $"DorteTor.Versions.V2.Workflows.ITI.{fileName}";
            // A missing resource yields null from GetManifestResourceStream, which is turned into
            // an exception naming the full resource path; the using declarations dispose the
            // stream and reader when the method returns.
            using var stream = assembly.GetManifestResourceStream(resourceName)
                ?? throw new Exception($"Resource not found: {resourceName}");
            using var reader = new StreamReader(stream);
            // The whole file is read as text and nothing is cached, so every solve reads the
            // resource again.
            return reader.ReadToEnd();
        }

        // ── Solver ────────────────────────────────────────────────────────────

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            (string Name, string Json) entry = selectedWorkflow switch
            {
                "Render SD1.5 and XL" =>
                    (selectedWorkflow, LoadWorkflow("Controlnet.json")),
                "Render and Upscale SD1.5 and XL - ControlNet" =>
                    (selectedWorkflow, LoadWorkflow("Render Upscale.json")),
                "Render SD1.5 and XL - Two ControlNets" =>
                    (selectedWorkflow, LoadWorkflow("Controlnet x2.json")),
                "Render SD1.5 and XL - LoRA" =>
                    (selectedWorkflow, LoadWorkflow("Lora.json")),
                "Render XL with CN and LoRA" =>
                    (selectedWorkflow, LoadWorkflow("SDXL ControlNet with LoRA.json")),
                "Render XL with CN" =>
                    (selectedWorkflow, LoadWorkflow("SDXL ControlNet without LoRA.json")),
                "Render XL Simple with Union CN and LoRA" =>
                    (selectedWorkflow, LoadWorkflow("SDXL Simple ControlNet with LoRA.json")),
                "Render XL Simple with Union CN" =>
                    (selectedWorkflow, LoadWorkflow("SDXL Simple ControlNet without LoRA.json")),
                "Render Flux 1 Dev with CN and LoRA" =>
                    (selectedWorkflow, LoadWorkflow("Flux ControlNet with LoRA.json")),
                "Render Flux 1 Dev with CN" =>
                    (selectedWorkflow, LoadWorkflow("Flux ControlNet without LoRA.json")),
                "Render Flux Kontext" =>
                    (selectedWorkflow, LoadWorkflow("Flux Kontext.json")),
                "Render Flux 2 Klein 4b Base" =>
                    (selectedWorkflow, LoadWorkflow("image_flux2_klein_image_edit_4b_base.json")),
                "Render Flux 2 Klein 4b Distilled" =>
                    (selectedWorkflow, LoadWorkflow("image_flux2_klein_image_edit_4b_distilled.json")),
                "Render Flux 2 Klein 9b Base" =>
                    (selectedWorkflow, LoadWorkflow("image_flux2_klein_image_edit_9b_base.json")),
                "Render Flux 2 Klein 9b Distilled" =>
                    (selectedWorkflow, LoadWorkflow("image_flux2_klein_image_edit_9b_distilled.json")),
                "Render Flux 2 Klein 9b kv" =>
                    (selectedWorkflow, LoadWorkflow("image_flux2_klein_image_edit_9b_kv.json")),
                "Render QwenImageEdit" =>
                    (selectedWorkflow, LoadWorkflow("02_qwen_Image_edit_subgraphed.json")),
                "Render QwenImageEdit - Workflow 2" =>
                    (selectedWorkflow, LoadWorkflow("image_qwen_image_edit.json")),
                "Render QwenImageEdit - Canny" =>
                    (selectedWorkflow, LoadWorkflow("image_qwen_image_edit_canny.json")),
                "Render QwenImageEdit - Canny - 4Steps LoRA" =>
                    (selectedWorkflow, LoadWorkflow("image_qwen_image_edit_canny_4steps.json")),
                "Render - ZImage CN Canny" =>
                    (selectedWorkflow, LoadWorkflow("image_z_image_turbo_controlnet_canny.json")),
                "Render - ZImage CN" =>
                    (selectedWorkflow, LoadWorkflow("image_z_image_turbo_controlnet.json")),
                "Render - IP Adapter" =>
                    (selectedWorkflow, LoadWorkflow("IPAdapter.json")),
                _ => throw new ArgumentException("Unknown workflow: " + selectedWorkflow)
            };

            // By here the switch has paired the selected label with its file's text; for example,
            // the default label loads Controlnet.json. An unmatched label, such as one read from a
            // saved document that no case lists, throws ArgumentException before any output is
            // set.
            DA.SetData(0, entry.Json);
            // The name output echoes selectedWorkflow unchanged, since every case puts that same
            // string in the tuple.
            DA.SetData(1, entry.Name);
        }

        // ── Menu builder ──────────────────────────────────────────────────────

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            // Base menu items come first, and the workflow list is appended after them as one
            // separator and heading per group.
            base.AppendAdditionalComponentMenuItems(menu);

            // Each call captures its own name, so a click stores exactly that label, and
            // ExpireSolution(true) schedules a new solve that loads the matching file. The checked
            // mark is computed when the menu is built, so it reflects the selection at the moment
            // the menu opens.
            void AddWorkflow(string name)
            {
                Menu_AppendItem(menu, name, (s, e) =>
                {
                    selectedWorkflow = name;
                    ExpireSolution(true);
                }, true, selectedWorkflow == name);
            }

            // Headings are disabled items, so they show as labels and cannot be clicked. Each
            // heading is preceded by a separator, including the first, which divides the list from
            // the base items.
            void AddHeading(string text)
            {
                Menu_AppendSeparator(menu);
                var heading = new System.Windows.Forms.ToolStripMenuItem(text);
                heading.Enabled = false;
                // The font is derived from the default font of whichever heading is built first;
                // ??= assigns only while the field is still null.
                heading.Font = headingFont ??= new System.Drawing.Font(heading.Font, System.Drawing.FontStyle.Bold);
                menu.Items.Add(heading);
            }

            // Group order and labels here decide what the user sees, and each label passed to
            // AddWorkflow needs a matching case in SolveInstance.
            AddHeading("SD 1.5 and XL");
            AddWorkflow("Render SD1.5 and XL");
            AddWorkflow("Render and Upscale SD1.5 and XL - ControlNet");
            AddWorkflow("Render SD1.5 and XL - Two ControlNets");
            AddWorkflow("Render SD1.5 and XL - LoRA");
            AddWorkflow("Render XL with CN and LoRA");
            AddWorkflow("Render XL with CN");
            AddWorkflow("Render XL Simple with Union CN and LoRA");
            AddWorkflow("Render XL Simple with Union CN");

            AddHeading("FLUX");
            AddWorkflow("Render Flux 1 Dev with CN and LoRA");
            AddWorkflow("Render Flux 1 Dev with CN");

            AddHeading("FLUX Kontext");
            AddWorkflow("Render Flux Kontext");

            AddHeading("FLUX 2 Klein");
            AddWorkflow("Render Flux 2 Klein 4b Base");
            AddWorkflow("Render Flux 2 Klein 4b Distilled");
            AddWorkflow("Render Flux 2 Klein 9b Base");
            AddWorkflow("Render Flux 2 Klein 9b Distilled");
            AddWorkflow("Render Flux 2 Klein 9b kv");

            AddHeading("Qwen");
            AddWorkflow("Render QwenImageEdit");
            AddWorkflow("Render QwenImageEdit - Workflow 2");
            AddWorkflow("Render QwenImageEdit - Canny");
            AddWorkflow("Render QwenImageEdit - Canny - 4Steps LoRA");

            AddHeading("ZImage");
            AddWorkflow("Render - ZImage CN Canny");
            AddWorkflow("Render - ZImage CN");

            AddHeading("IPAdapter");
            AddWorkflow("Render - IP Adapter");
        }

        /// <summary>
        /// The chosen workflow is saved with the document and restored when it is reopened.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The display label itself is stored under a fixed key, so if a label is renamed,
            // documents saved with the old label fail in SolveInstance.
            writer.SetString("SelectedWorkflow", selectedWorkflow);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // TryGetString leaves the field unchanged when the key is absent, so a document saved
            // without it opens on the default workflow.
            reader.TryGetString("SelectedWorkflow", ref selectedWorkflow);
            return base.Read(reader);
        }

        /// <summary>
        /// Grasshopper identifies the component type in saved documents by this GUID, so it must
        /// stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("D0DE899E-C40F-41DE-AF63-BFB8670EF482");
        protected override System.Drawing.Bitmap Icon => Resources.ITIWorkflowSelector;
    }
}
