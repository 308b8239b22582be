/*
 * Offers a fixed list of scheduler names with a right-click menu for picking one, outputting the
 * picked name and the whole list. The pick lives as an index in selectedIndex, set by the menu,
 * read in SolveInstance and kept with the document by Write and Read.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DorteTor.Components.Models
{
    /// <summary>
    /// A component that provides and displays a list of Schedulers.
    /// </summary>
    public class Schedulers : GH_Component
    {
        /// <summary>
        /// Index into schedulers; 0 means "simple" for a new component.
        /// </summary>
        private int selectedIndex;
        /// <summary>
        /// Saved indices refer to this order, so reordering or inserting entries changes what older
        /// documents select.
        /// </summary>
        private readonly List<string> schedulers = new List<string>{
        "simple",
        "sgm_uniform",
        "karras",
        "exponential",
        "ddim_uniform",
        "beta",
        "normal",
        "linear_quadratic",
        "kl_optimal"
        };
        public Schedulers()
          : base("Schedulers", "Schedulers", "Select a scheduler",
              "DorteTor", "Models")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Selected Scheduler", "Scheduler", "The scheduler chosen by the user", GH_ParamAccess.item);
            pManager.AddTextParameter("All Schedulers", "All", "List of all available schedulers", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // With no inputs, the output changes only through the menu or when a document is read.
            DA.SetData(0, schedulers[selectedIndex]);
            DA.SetDataList(1, schedulers);
        }

        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            // The standard component items come first, then the choices.
            base.AppendMenuItems(menu);
            foreach (string scheduler in schedulers)
            {
                // Unique names make IndexOf return this entry's position, so one item is ticked.
                var item = new ToolStripMenuItem(scheduler) { Checked = schedulers.IndexOf(scheduler) == selectedIndex };
                item.Click += (s, e) => {
                    selectedIndex = schedulers.IndexOf(scheduler);
                    // Recomputes at once so downstream components receive the new name.
                    this.ExpireSolution(true);
                };
                menu.Items.Add(item);
            }
            return true;
        }

        /// <summary>
        /// The chosen index is saved with the document and restored when it is reopened.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetInt32("SelectedIndex", selectedIndex);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // A missing key leaves selectedIndex unchanged.
            reader.TryGetInt32("SelectedIndex", ref selectedIndex);
            return base.Read(reader);
        }

        /// <summary>
        /// Identifies the component in saved documents; it must stay stable for existing files to
        /// load.
        /// </summary>
        public override Guid ComponentGuid => new Guid("6DC5B3B0-0189-4AC6-8B2F-3DBC14430EA7");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Schedulers;
    }
}
