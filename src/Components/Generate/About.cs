/*
 * Supplies a Grasshopper component with no inputs that, on every solve, writes eight fixed text
 * strings about the plugin to its eight text outputs. RegisterOutputParams fixes the output
 * indices by the order in which it adds them, and SolveInstance writes each string to one of those
 * same indices.
 */
using Grasshopper.Kernel;
using System;
using System.Drawing;

namespace DorteTor.Components.Generate
{
    /// <summary>
    /// Displays plugin information including name, version, and author details.
    /// </summary>
    public class About : GH_Component
    {
        /// <summary>
        /// Registers under the "DorteTor" tab and "About" panel. The constructor arguments are
        /// name, nickname, description, category and subcategory.
        /// </summary>
        public About()
          : base("About DorteTor", "About", "Displays information about the DorteTor Grasshopper plugin",
                "DorteTor", "About")
        {
        }

        #region --- SETTINGS ---

        /// <summary>
        /// There are no inputs, so SolveInstance has nothing to read and produces the same outputs
        /// on every solve.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        /// <summary>
        /// The eight outputs get indices 0 to 7 in the order added here. The SetData calls in
        /// SolveInstance depend on that order.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Plugin Name", "Name", "Name of the plugin", GH_ParamAccess.item);
            pManager.AddTextParameter("Version", "Ver", "Plugin version", GH_ParamAccess.item);
            pManager.AddTextParameter("New In This Version", "WhatsNew", "What's new in this version", GH_ParamAccess.item);
            pManager.AddTextParameter("Important Notes", "Notes", "Important Notes", GH_ParamAccess.item);
            pManager.AddTextParameter("Author", "Author", "Plugin author", GH_ParamAccess.item);
            pManager.AddTextParameter("Description", "Desc", "Short description of the plugin", GH_ParamAccess.item);
            pManager.AddTextParameter("Contact", "Contact", "Contact Us", GH_ParamAccess.item);
            pManager.AddTextParameter("Price", "Price", "Plugin Price", GH_ParamAccess.item);
        }

        #endregion

        /// <summary>
        /// The strings are rebuilt on every solve and never come from input, so the outputs change
        /// only if these literals are edited.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string pluginName = "DorteTor.. QualeRia for JORDAN not AI MAN...";
            string version = "2.1.0 25.July.2026";
            string whatsNew = "Fixed bugs with parameters editing (images not affecting the workflow, controlnet preprocessors, and many others especially in ITV and IT3D Workflows).\n" +
                              "Added an output changedParameters to the WorkflowEditor Components that shows what parameters changed in the workflow.\n" +
                              "Added workflow name in the Workflow Selector nodes (suggested by Chris Morgan).";
            string notes = "If you use FLUX A ALOT, stay on ComfyUI v. 0.22.0.. v0.28.0 and above results in issues.\nMost problems happen when you forget to set the write workflow from workflow selector and/or when you misselect the right controlnet model and/or preprocess and/or lora model.";
            string author = "Dr. Jordan Vale";
            string description = "This plugin contains tools for image, video, and 3D models generation using ComfyUI workflows in Grasshopper.";
            string contact = "Whatsapp: +15550100000.\nEmail: jordan.vale@mail.example";
            string price = "This plugin is for free.\nIf you find it useful, feel free to by me a coffee :).\npaypal.me/jordanvale";

            // Each index must match the registration order above. Adding, removing or reordering
            // an output on one side without the other puts text on the wrong output, or sets an
            // index that does not exist.
            DA.SetData(0, pluginName);
            DA.SetData(1, version);
            DA.SetData(2, whatsNew);
            DA.SetData(3, notes);
            DA.SetData(4, author);
            DA.SetData(5, description);
            DA.SetData(6, contact);
            DA.SetData(7, price);
        }

        /// <summary>
        /// Grasshopper uses ComponentGuid to identify this component type in saved documents.
        /// Documents saved with the old value would no longer resolve to this class if it changed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("AF5D92A5-6145-4B1E-9EC4-8D39993347E9");

        /// <summary>
        /// The icon is read from the project's embedded resources.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.About;
    }
}
