/*
 * Offers a fixed list of sampler names with a right-click menu for picking one, outputting the
 * picked name and the whole list. The pick is stored as an index in selectedIndex, changed by the
 * menu, read in SolveInstance and saved with the document by Write and Read.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DorteTor.Components.Models
{
    /// <summary>
    /// A component that provides and displays a list of samplers.
    /// </summary>
    public class Samplers : GH_Component
    {
        /// <summary>
        /// Position of the chosen name in samplers; it starts at 0, so a new component outputs
        /// "euler" until another entry is picked.
        /// </summary>
        private int selectedIndex;
        /// <summary>
        /// The order fixes what each saved index means, so inserting or removing entries makes
        /// documents saved earlier select a different name.
        /// </summary>
        private readonly List<string> samplers = new List<string>{
            "euler",
            "euler_cfg_pp",
            "euler_ancestral",
            "euler_ancestral_cfg_pp",
            "heun",
            "heunpp2",
            "exp_heun_2_x0",
            "exp_heun_2_x0_sde",
            "dpm_2",
            "dpm_2_ancestral",
            "lms",
            "dpm_fast",
            "dpm_adaptive",
            "dpmpp_2s_ancestral",
            "dpmpp_2s_ancestral_cfg_pp",
            "dpmpp_sde",
            "dpmpp_sde_gpu",
            "dpmpp_2m",
            "dpmpp_2m_cfg_pp",
            "dpmpp_2m_sde",
            "dpmpp_2m_sde_gpu",
            "dpmpp_2m_sde_heun",
            "dpmpp_2m_sde_heun_gpu",
            "dpmpp_3m_sde",
            "dpmpp_3m_sde_gpu",
            "ddpm",
            "lcm",
            "ipndm",
            "ipndm_v",
            "deis",
            "res_multistep",
            "res_multistep_cfg_pp",
            "res_multistep_ancestral",
            "res_multistep_ancestral_cfg_pp",
            "gradient_estimation",
            "gradient_estimation_cfg_pp",
            "er_sde",
            "seeds_2",
            "seeds_3",
            "sa_solver",
            "sa_solver_pece",
        };
        public Samplers()
          : base("Samplers", "Samplers", "Select a sampler",
              "DorteTor", "Models")
        {
        }
        /// <summary>
        /// Tertiary exposure places the component in the third group of its panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Selected Sampler", "Sampler", "The sampler chosen by the user", GH_ParamAccess.item);
            pManager.AddTextParameter("All Samplers", "All", "List of all available samplers", GH_ParamAccess.list);
        }

        /// <summary>
        /// With no inputs, the output changes only when a menu click or reading a document changes
        /// selectedIndex.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            DA.SetData(0, samplers[selectedIndex]);
            DA.SetDataList(1, samplers);
        }

        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            // The standard component items come first, then the choices.
            base.AppendMenuItems(menu);
            foreach (string sampler in samplers)
            {
                // Names are unique, so IndexOf gives the entry's own position and exactly one item
                // is ticked.
                var item = new ToolStripMenuItem(sampler) { Checked = samplers.IndexOf(sampler) == selectedIndex };
                item.Click += (s, e) => {
                    // The handler captures this item's name and looks up its index when clicked.
                    selectedIndex = samplers.IndexOf(sampler);
                    // Expiring with recompute runs SolveInstance again, so the new name flows
                    // downstream at once.
                    this.ExpireSolution(true);
                };
                menu.Items.Add(item);
            }
            // Returning true tells Grasshopper the menu was filled.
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
            // When the key is absent, TryGetInt32 leaves selectedIndex at its current value.
            reader.TryGetInt32("SelectedIndex", ref selectedIndex);
            return base.Read(reader);
        }

        /// <summary>
        /// Identifies this component in saved documents; changing it breaks loading of existing
        /// files.
        /// </summary>
        public override Guid ComponentGuid => new Guid("BCB45EA3-F0C1-4F0C-BC71-A0B4AE687AF8");
        protected override System.Drawing.Bitmap Icon => Properties.Resources.Samplers;
    }
}
