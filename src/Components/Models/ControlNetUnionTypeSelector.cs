/*
 * Offers a fixed list of ControlNet union type names and lets the user pick one from the
 * component's right-click menu; the component takes no inputs. The chosen position lives in
 * selectedIndex. Menu click handlers set it, SolveInstance reads it to emit the matching name
 * beside the full list, and Write and Read carry it across saves. A click expires the solution, so
 * downstream components receive the new name at once.
 */
using DorteTor.Properties;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DorteTor.Components.Models
{
    public class ControlNetUnionTypeSelector : GH_Component
    {
        /// <summary>
        /// Written to the saved file; every new instance starts at "auto".
        /// </summary>
        private int selectedIndex = 0;
        /// <summary>
        /// Saved documents store a position in this list, not the name, so reordering or inserting
        /// entries changes which type a reopened file selects.
        /// </summary>
        private readonly List<string> controlnetTypes = new()
        {
            "auto","openpose","depth","hed/pidi/scribble/ted",
            "canny/lineart/anime_lineart/mlsd","normal","segment",
            "tile","repaint"
        };

        public ControlNetUnionTypeSelector()
            : base("ControlNet Union Types", "CN Types",
                  "Select a ComfyUI ControlNet Type for the Union Models",
                  "DorteTor", "Models")
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager pManager) { }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Selected ControlNet Type", "CN Type", "The ControlNet union type chosen by the user", GH_ParamAccess.item);
            pManager.AddTextParameter("All ControlNet Union Types", "All", "List of all available ControlNet Union Types", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Output 0 carries the chosen name, e.g. index 2 gives "depth"; output 1 carries all
            // nine names in menu order.
            DA.SetData(0, controlnetTypes[selectedIndex]);
            DA.SetDataList(1, controlnetTypes);
        }

        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            // The standard component items come first, then the choices.
            base.AppendMenuItems(menu);
            foreach (var cnType in controlnetTypes)
            {
                var item = new ToolStripMenuItem(cnType)
                {
                    Checked = controlnetTypes.IndexOf(cnType) == selectedIndex
                };
                item.Click += (s, e) =>
                {
                    // Entry texts are distinct, so IndexOf maps the clicked entry back to its own
                    // position; ExpireSolution(true) then reruns SolveInstance with it.
                    selectedIndex = controlnetTypes.IndexOf(cnType);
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
        /// Saved documents find this component type by this GUID, so it must stay unchanged.
        /// </summary>
        public override Guid ComponentGuid => new("{637171F0-80CF-433D-BD5D-40F118B4ADA1}");

        protected override Bitmap Icon => Resources.CNUnionType;
    }
}
