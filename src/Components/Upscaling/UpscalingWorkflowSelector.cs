/*
 * Offers a fixed set of ComfyUI upscaling workflows through the component's context menu and
 * outputs the chosen one's JSON text and name. Clicking a menu item stores the name in
 * selectedWorkflow and expires the solution. SolveInstance then maps that name to an embedded
 * resource file and reads it. The name is also written to and read from the saved document, so the
 * menu labels, the switch arms and the resource files must stay in step.
 */
using Grasshopper.Kernel;
using System;
using System.IO;
using System.Reflection;

namespace DorteTor.Components.Upscaling
{
    public class UpscalingWorkflowSelector : GH_Component
    {
        /// <summary>
        /// Bold font of the menu headings, made once and shared by every menu opened.
        /// </summary>
        private static System.Drawing.Font? headingFont;

        /// <summary>
        /// Written to the document; a new component starts at this default.
        /// </summary>
        private string selectedWorkflow = "Render Upscale";

        public UpscalingWorkflowSelector()
            : base(
                "Upscaling Workflow Selector",
                "Upscaling WF Selector",
                "Select an upscaling workflow JSON",
                "DorteTor",
                "Upscaling")
        { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// There are no inputs, because the only setting is the menu choice.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) { }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Workflow JSON", "JSON", "Selected workflow JSON", GH_ParamAccess.item);
            pManager.AddTextParameter("Workflow Name", "Name", "Selected workflow name", GH_ParamAccess.item);
        }

        private static string LoadWorkflow(string fileName)
        {
            var assembly = typeof(UpscalingWorkflowSelector).Assembly;
            // The resource name joins this fixed prefix with the file name, spaces included. A
            // missing resource raises an exception naming the full path.
            var resourcePath = $"DorteTor.Versions.V2.Workflows.Upscaling.{fileName}";
            using var stream = assembly.GetManifestResourceStream(resourcePath)
                               ?? throw new Exception($"Resource not found: {resourcePath}");
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            (string Name, string Json) workflow = selectedWorkflow switch
            {
                "Render Upscale"       => (selectedWorkflow, LoadWorkflow("Render Upscale.json")),
                "Upscale ESRGAN"       => (selectedWorkflow, LoadWorkflow("upscale hiresfix_esrgan_workflow.json")),
                "Just Upscale"         => (selectedWorkflow, LoadWorkflow("Just Upscale.json")),
                "SEEDVR2 Simple" => (selectedWorkflow, LoadWorkflow("SeedVR2_simple_image_upscale.json")),
                "SEEDVR2 4K"     => (selectedWorkflow, LoadWorkflow("SeedVR2_4K_image_upscale.json")),
                _ => throw new ArgumentException("Unknown workflow: " + selectedWorkflow)
            };

            DA.SetData(0, workflow.Json);
            DA.SetData(1, workflow.Name);
        }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            // The base items come first, followed by two headed sections.
            base.AppendAdditionalComponentMenuItems(menu);

            AddSection("Upscale While Rendering");
            // Each item sets the name, and ExpireSolution(true) then recomputes so the new JSON is
            // output at once. The last argument ticks the current choice.
            Menu_AppendItem(menu, "Render Upscale", (s, e) => { selectedWorkflow = "Render Upscale"; ExpireSolution(true); }, true, selectedWorkflow == "Render Upscale");
            Menu_AppendItem(menu, "Upscale ESRGAN", (s, e) => { selectedWorkflow = "Upscale ESRGAN"; ExpireSolution(true); }, true, selectedWorkflow == "Upscale ESRGAN");

            // This local function is declared after its first call, which C# allows. Each call
            // adds a separator and a disabled, bold heading item.
            void AddSection(string text)
            {
                Menu_AppendSeparator(menu);
                var header = new System.Windows.Forms.ToolStripMenuItem(text)
                {
                    Enabled = false
                };
                // ??= builds the bold font only for the first heading ever made and reuses it
                // afterwards.
                header.Font = headingFont ??= new System.Drawing.Font(header.Font, System.Drawing.FontStyle.Bold);
                menu.Items.Add(header);
            }

            AddSection("Upscale Existing Image");
            Menu_AppendItem(menu, "Just Upscale", (s, e) => { selectedWorkflow = "Just Upscale"; ExpireSolution(true); }, true, selectedWorkflow == "Just Upscale");
            Menu_AppendItem(menu, "SEEDVR2 Simple", (s, e) => { selectedWorkflow = "SEEDVR2 Simple"; ExpireSolution(true); }, true, selectedWorkflow == "SEEDVR2 Simple");
            Menu_AppendItem(menu, "SEEDVR2 4K", (s, e) => { selectedWorkflow = "SEEDVR2 4K"; ExpireSolution(true); }, true, selectedWorkflow == "SEEDVR2 4K");
        }

        /// <summary>
        /// The chosen workflow is saved with the document and restored when it is reopened.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetString("SelectedWorkflow", selectedWorkflow);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // TryGetString leaves the field unchanged when the key is absent, so a document
            // without the key keeps the current value.
            reader.TryGetString("SelectedWorkflow", ref selectedWorkflow);
            return base.Read(reader);
        }

        /// <summary>
        /// Grasshopper identifies the component in saved documents by this GUID.
        /// </summary>
        public override Guid ComponentGuid => new Guid("33E19A17-1A33-42BC-BCE3-FC29AA804A14");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.UpscaleWorkflowSelector;
    }
}
