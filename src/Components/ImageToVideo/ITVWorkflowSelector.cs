/*
 * Supplies the JSON text of one embedded Image-to-Video workflow, chosen from the right-click menu
 * rather than from inputs. A menu handler writes the chosen label into selectedWorkflow and
 * expires the solution. SolveInstance then maps that label to a resource file name, reads the
 * embedded resource and outputs both the JSON and the label. The label is saved and restored with
 * the document, so a reopened file solves the same workflow. Menu labels and switch arms must be
 * identical strings, or choosing that label throws at solve time.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace DorteTor.Components.ImageToVideo
{
    // ----------------------------------------------------------------
    /// <summary>
    /// Loads one of the Image-to-Video ComfyUI workflows from either
    /// LTX2 (LTXV) or Wan 2.2 series, depending on the dropdown
    /// selection.
    /// </summary>
    public class ITVWorkflowSelector : GH_Component
    {
        // ----------------------------------------------------------------
        //  Fields
        // ----------------------------------------------------------------
        private string selectedWorkflow = "LTX ITV";
        /// <summary>
        /// Static, so every instance of the component shares one bold font. It stays null until a
        /// section label is first built, and then takes its family and size from that label's
        /// default font.
        /// </summary>
        private static System.Drawing.Font? headingFont;

        // ----------------------------------------------------------------
        //  Constructor
        // ----------------------------------------------------------------
        public ITVWorkflowSelector() : base(
            "ITV Workflow Selector",
            "ITV WF Selector",
            "Select an Image to Video workflow JSON",
            "DorteTor",
            "ImageToVideo") { }

        // ----------------------------------------------------------------
        public override GH_Exposure Exposure => GH_Exposure.primary;

        // ----------------------------------------------------------------
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // No required inputs — workflow is chosen via the right-click dropdown.
        }

        // ----------------------------------------------------------------
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output 0 carries the workflow JSON and output 1 its label. SolveInstance writes to
            // them by these indices, so reordering the registrations means changing the SetData
            // calls too.
            pManager.AddTextParameter(
                "Workflow JSON",
                "JSON",
                "Selected workflow JSON",
                GH_ParamAccess.item);

            pManager.AddTextParameter(
                "Workflow Name",
                "Name",
                "Selected workflow name",
                GH_ParamAccess.item);
        }

        // ----------------------------------------------------------------
        private static string LoadWorkflow(string fileName)
        {
            // Resources are looked up in the assembly that defines this component, so the workflow
            // files must be embedded in that same assembly.
            var assembly = typeof(ITVWorkflowSelector).Assembly;
            // The manifest name is a fixed prefix plus the file name as given; for
            // video_wan2_2_5B_i2v.json the lookup is
            // DorteTor.Versions.V2.Workflows.ITV.video_wan2_2_5B_i2v.json.
            string resourceName = $"DorteTor.Versions.V2.Workflows.ITV.{fileName}";
            using var stream = assembly.GetManifestResourceStream(resourceName);
            // GetManifestResourceStream returns null rather than throwing when no resource
            // matches. This check turns that into an exception naming the resource, which ends the
            // solve before any output is set.
            if (stream == null)
                throw new Exception($"Resource not found: {resourceName}");
            using var reader = new StreamReader(stream);
            // The whole resource is returned as one string; the reader and the stream are disposed
            // when the method returns.
            return reader.ReadToEnd();
        }

        // ----------------------------------------------------------------
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            (string Name, string Json) selected = selectedWorkflow switch
            {
                "LTX ITV"
                    => ("LTX ITV", LoadWorkflow("ltxv_image_to_video.json")),
                "LTX 2.3 ITV"
                    => ("LTX 2.3 ITV", LoadWorkflow("video_ltx2_3_i2v.json")),
                "LTX 2 ITV Distilled"
                    => ("LTX 2 ITV Distilled", LoadWorkflow("video_ltx2_i2v_distilled no camera lora.json")),
                "LTX 2 ITV Distilled + Camera LoRA"
                    => ("LTX 2 ITV Distilled + Camera LoRA", LoadWorkflow("video_ltx2_i2v_distilled with camera lora.json")),
                "Wan 2.2 ITV 5B"
                    => ("Wan 2.2 ITV 5B", LoadWorkflow("video_wan2_2_5B_i2v.json")),
                "Wan 2.2 ITV 14B"
                    => ("Wan 2.2 ITV 14B", LoadWorkflow("video_wan2_2_14B_i2v.json")),
                _ => throw new ArgumentException($"Unknown workflow: {selectedWorkflow}"),
            };

            // Every arm returns its own label unchanged as Name, so output 1 equals
            // selectedWorkflow. An unrecognised label, for example one read from a saved file,
            // throws in the default arm, and then neither output is set.
            DA.SetData(0, selected.Json);
            DA.SetData(1, selected.Name);
        }

        // ----------------------------------------------------------------
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            // Grasshopper's standard entries come first, and the workflow sections are appended
            // after them.
            base.AppendAdditionalComponentMenuItems(menu);

            // ---- LTX family ----
            AddSeparatorLabel(menu, "LTX");
            // Each label here must match a switch arm in SolveInstance exactly; a label with no
            // arm can be selected but throws ArgumentException when solved.
            AddWorkflowItem(menu, "LTX ITV");
            AddWorkflowItem(menu, "LTX 2.3 ITV");
            AddWorkflowItem(menu, "LTX 2 ITV Distilled");
            AddWorkflowItem(menu, "LTX 2 ITV Distilled + Camera LoRA");

            // ---- Wan family ----
            AddSeparatorLabel(menu, "Wan 2.2");
            AddWorkflowItem(menu, "Wan 2.2 ITV 5B");
            AddWorkflowItem(menu, "Wan 2.2 ITV 14B");
        }

        // ----------------------------------------------------------------
        private void AddWorkflowItem(ToolStripDropDown menu, string name)
        {
            // The item is enabled, and its check mark is set only when its label equals
            // selectedWorkflow at the moment the menu is built.
            GH_DocumentObject.Menu_AppendItem(menu,
                name,
                (s, e) =>
                {
                    // The lambda captures name, so each item sets its own label.
                    // ExpireSolution(true) then recomputes the component, so both outputs follow
                    // the new choice at once.
                    selectedWorkflow = name;
                    ExpireSolution(true);
                },
                true,
                selectedWorkflow == name);
        }

        // ----------------------------------------------------------------
        /// <summary>Adds a non-clickable section label with a separator bar above it.</summary>
        private void AddSeparatorLabel(ToolStripDropDown menu, string text)
        {
            GH_DocumentObject.Menu_AppendSeparator(menu);
            var label = new ToolStripMenuItem(text)
            {
                Enabled = false
            };
            // A new Font is built from the current one because Font is immutable and has no
            // settable Bold flag; it is built once and shared.
            label.Font = headingFont ??= new System.Drawing.Font(label.Font, System.Drawing.FontStyle.Bold);
            menu.Items.Add(label);
        }

        // ----------------------------------------------------------------
        
        /// <summary>
        /// The chosen workflow is saved with the document and restored when it is reopened.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The key SelectedWorkflow must be spelled identically here and in Read; the base call
            // then writes the component's standard data.
            writer.SetString("SelectedWorkflow", selectedWorkflow);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // TryGetString leaves selectedWorkflow unchanged when the key is absent, so such
            // documents open with the LTX ITV default. A stored label is taken as it is and is
            // only checked when SolveInstance runs.
            reader.TryGetString("SelectedWorkflow", ref selectedWorkflow);
            return base.Read(reader);
        }

        /// <summary>
        /// Grasshopper identifies this component type in saved documents by this GUID, so it must
        /// stay fixed and differ from every other component's.
        /// </summary>
        public override Guid ComponentGuid => new Guid("C3D4E5F6-A7B8-9012-C3D4-E5F6A7B89013");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.ITVWorkflowSelector;
    }
}
