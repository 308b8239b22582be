/*
 * Outputs the ComfyUI text-to-image workflow chosen from the component's right-click menu as a
 * JSON string, together with its display name. The menu writes the chosen name into
 * selectedWorkflow and expires the solution. SolveInstance then maps that name to an embedded
 * resource file and reads it. The name is also saved with the document and read back, so the menu,
 * the switch in SolveInstance and saved files all depend on identical name strings.
 */
using System;
using System.Drawing;
using System.Reflection;
using Grasshopper.Kernel;
using WinForms = System.Windows.Forms;

namespace DorteTor.Components.TextToImage
{
    public class TTIWorkflowSelector : GH_Component
    {
        /// <summary>
        /// Bold font of the menu headings, made once and shared by every menu opened.
        /// </summary>
        private static Font? headingFont;

        /// <summary>
        /// Display name of the current workflow; it must equal one of the switch arms in
        /// SolveInstance, or solving throws.
        /// </summary>
        private string selectedWorkflow = "SD 1.5 TTI";

        public TTIWorkflowSelector()
            : base(
                "TTI Workflow Selector",
                "TTI WF Selector",
                "Select a Text to Image workflow JSON",
                "DorteTor",
                "TextToImage"
            )
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // No inputs: the right-click menu selects the workflow
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter(
                "Workflow JSON", "JSON", "Selected workflow JSON", GH_ParamAccess.item);
            pManager.AddTextParameter(
                "Workflow Name", "Name", "Selected workflow name", GH_ParamAccess.item);
        }

        /// <summary>
        /// Reads a workflow embedded in the assembly as a manifest resource, whose name is a fixed
        /// prefix plus the file name, e.g. DorteTor.Versions.V2.Workflows.TTI.SDXL_TTI.json. A
        /// missing resource throws instead of returning an empty string.
        /// </summary>
        private static string LoadWorkflow(string fileName)
        {
            var assembly = typeof(TTIWorkflowSelector).Assembly;
            var resourceName = $"DorteTor.Versions.V2.Workflows.TTI.{fileName}";

            using var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
                throw new Exception($"Resource not found: {resourceName}");

            using var reader = new System.IO.StreamReader(stream);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Each run loads the file again from its resource stream. A name with no arm, such as one
        /// read from a document saved under a name not listed here, throws ArgumentException.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            (string Name, string Json) wf = selectedWorkflow switch
            {
                "SD 1.5 TTI" =>
                    (selectedWorkflow, LoadWorkflow("SD15_TTI.json")),

                "SDXL TTI" =>
                    (selectedWorkflow, LoadWorkflow("SDXL_TTI.json")),

                "Flux TTI with LoRA" =>
                    (selectedWorkflow, LoadWorkflow("Flux TTI with LoRA.json")),

                "Flux TTI without LoRA" =>
                    (selectedWorkflow, LoadWorkflow("Flux TTI without LoRA.json")),

                "Flux Krea TTI" =>
                    (selectedWorkflow, LoadWorkflow("flux1_krea_dev TTI.json")),
                
                "Flux Krea TTI with Upscaling" =>
                    (selectedWorkflow, LoadWorkflow("flux1_krea_dev TTI with Upscaling.json")),

                "Flux 2 Klein TTI 9b" =>
                    (selectedWorkflow, LoadWorkflow("image_flux2_text_to_image_9b.json")),

                _ =>
                    throw new ArgumentException($"Unknown workflow: {selectedWorkflow}")
            };

            DA.SetData(0, wf.Json);
            DA.SetData(1, wf.Name);
        }

        /// <summary>
        /// Each time the menu opens, the headings and items are appended after the base entries;
        /// the item names must match the switch in SolveInstance exactly.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(WinForms.ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            AddLabel("SD 1.5");
            AddWorkflow("SD 1.5 TTI");

            AddLabel("SDXL");
            AddWorkflow("SDXL TTI");

            AddLabel("Flux Compact");
            AddWorkflow("Flux TTI with LoRA");
            AddWorkflow("Flux TTI without LoRA");

            AddLabel("Flux Krea");
            AddWorkflow("Flux Krea TTI");
            AddWorkflow("Flux Krea TTI with Upscaling");

            AddLabel("Flux 2 Klein");
            AddWorkflow("Flux 2 Klein TTI 9b");

            void AddWorkflow(string name)
            {
                // The item shows as checked when it is the current workflow. Clicking it stores
                // the name and calls ExpireSolution(true), so SolveInstance runs again with the
                // new file.
                Menu_AppendItem(menu, name, (_, __) =>
                {
                    selectedWorkflow = name;
                    ExpireSolution(true);
                }, true, selectedWorkflow == name);
            }

            void AddLabel(string text)
            {
                // Each group starts with a separator and a disabled item, so the heading cannot be
                // clicked.
                Menu_AppendSeparator(menu);
                var heading = new WinForms.ToolStripMenuItem(text)
                {
                    Enabled = false
                };
                // The bold font is derived from the first heading's default font and then reused
                // by every later heading.
                heading.Font = headingFont ??= new Font(heading.Font, FontStyle.Bold);
                menu.Items.Add(heading);
            }
        }

        /// <summary>
        /// The chosen workflow is saved with the document and restored when it is reopened.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The key SelectedWorkflow must match the one Read looks up.
            writer.SetString("SelectedWorkflow", selectedWorkflow);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // TryGetString keeps the field's current value when the key is absent, so a document
            // without the key falls back to the default SD 1.5 TTI.
            reader.TryGetString("SelectedWorkflow", ref selectedWorkflow);
            return base.Read(reader);
        }

        public override Guid ComponentGuid =>
            new Guid("5E6F7A8B-9C0D-1234-EF56-789012345105");

        protected override Bitmap Icon =>
            Properties.Resources.TTIWorkflowSelector;
    }
}
