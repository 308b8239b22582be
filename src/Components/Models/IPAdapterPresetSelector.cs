/*
 * Presents three IP Adapter strength presets as checkable right-click menu entries and outputs the
 * chosen label plus the whole list. One selectedIndex ties the pieces together: a menu click sets
 * it and expires the solution, SolveInstance turns it into a label, and Write and Read keep it in
 * the saved document. With no inputs, only a menu choice or a reload changes the output.
 */
using DorteTor.Properties;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DorteTor.Components.Models
{
    public class IPAdapterPresetSelector : GH_Component
    {
        /// <summary>
        /// Saved with the document; a new component starts at the first preset.
        /// </summary>
        private int selectedIndex = 0;
        /// <summary>
        /// The saved integer indexes this list, so its order is part of the saved format: index 2
        /// reopens as "PLUS (high strength)".
        /// </summary>
        private readonly List<string> presets = new() {
            "LIGHT - SD1.5 only (low strength)",
            "STANDARD (medium strength)",
            "PLUS (high strength)"
        };

        public IPAdapterPresetSelector()
            : base("IP Adapter Preset", "IP Preset",
                  "Select an IP Adapter preset for strength control",
                  "DorteTor", "Models")
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager) { }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Selected Preset", "Preset", "The IP Adapter preset chosen by the user", GH_ParamAccess.item);
            pManager.AddTextParameter("All Presets", "All", "List of all available IP Adapter presets", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The output is the full label, including the strength note in parentheses, not a
            // short key.
            DA.SetData(0, presets[selectedIndex]);
            DA.SetDataList(1, presets);
        }

        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            // The standard component items come first, then the choices.
            base.AppendMenuItems(menu);
            foreach (var preset in presets)
            {
                var item = new ToolStripMenuItem(preset)
                {
                    Checked = presets.IndexOf(preset) == selectedIndex
                };
                item.Click += (s, e) =>
                {
                    // Labels are distinct, so IndexOf finds the clicked preset's own position;
                    // expiring with true triggers a fresh solve.
                    selectedIndex = presets.IndexOf(preset);
                    ExpireSolution(true);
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
            reader.TryGetInt32("SelectedIndex", ref selectedIndex);
            return base.Read(reader);
        }

        /// <summary>
        /// Fixed identifier that saved documents use to find this component type.
        /// </summary>
        public override Guid ComponentGuid => new("9DEB1E0B-3B48-4ACC-9DE6-091A118B79EF");

        protected override Bitmap Icon => Resources.IPAdapterPreset;
    }
}
