/*
 * Outputs the token list of one preset chosen from two catalogues, Architectural and Video,
 * together with the preset's name. The chosen category and preset name are the only state. The
 * right-click submenus set them and re-run the solve, and Write and Read keep them in the saved
 * document. Building is delegated to the catalogues through BuildPreset, which picks the catalogue
 * from the category string.
 */
using Grasshopper.Kernel;
using DorteTor.PromptsGenerator.Core;
using DorteTor.PromptsGenerator.General.Presets;
using DorteTor.Properties;
using GH_IO.Serialization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DorteTor.PromptsGenerator.General.Components
{
    /// <summary>
    /// Outputs a curated Prompt Token list from the selected preset.
    /// Right-click the component to change the selected preset (Image or Video).
    /// </summary>
    public class PromptPresetComponent : GH_Component
    {
        // ═════════════════════════════════════════════════════════════════════════
        // CONSTRUCTOR
        // ═════════════════════════════════════════════════════════════════════════

        public PromptPresetComponent()
            : base(
                name: "Prompt Preset",
                nickname: "Preset",
                description: "Curated architectural and video prompt presets. Right-click to select a preset.",
                category: "DorteTor",
                subCategory: "PromptsGenerator")
        { }

        // ═════════════════════════════════════════════════════════════════════════
        // EXPOSURE
        // ═════════════════════════════════════════════════════════════════════════

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        // ═════════════════════════════════════════════════════════════════════════
        // GUID
        // ═════════════════════════════════════════════════════════════════════════

        public override Guid ComponentGuid => new Guid("E5555555-6666-7777-8888-999999999999");

        // ═════════════════════════════════════════════════════════════════════════
        // FIELDS
        // ═════════════════════════════════════════════════════════════════════════

        private string _selectedCategory = "Architectural";
        /// <summary>
        /// The field starts at the first Architectural preset, so ArchitecturalPresets.Names must
        /// be non-empty when the component is constructed.
        /// </summary>
        private string _selectedPreset   = ArchitecturalPresets.Names[0];

        // ═════════════════════════════════════════════════════════════════════════
        // PARAMETERS
        // ═════════════════════════════════════════════════════════════════════════

        protected override void RegisterInputParams(GH_InputParamManager pManager) { }

        /// <summary>
        /// There are no inputs; the output depends only on the stored selection.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // One entry per token that the chosen preset builds.
            pManager.AddGenericParameter("Tokens", "T", "Preset Prompt Tokens.", GH_ParamAccess.list);
            pManager.AddTextParameter("Preset Name", "N", "Name of the active preset.", GH_ParamAccess.item);
        }

        // ═════════════════════════════════════════════════════════════════════════
        // SOLVER
        // ═════════════════════════════════════════════════════════════════════════

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The tokens are rebuilt from the catalogue on every solve.
            var tokens = BuildPreset(_selectedCategory, _selectedPreset);
            // ConvertAll works here because BuildPreset returns a List, and each token is wrapped
            // for the generic output.
            DA.SetDataList(0, tokens.ConvertAll(t => new PromptTokenGoo(t)));
            // Echoes the stored preset name as it is, without checking it against the catalogue.
            DA.SetData(1, _selectedPreset);
        }

        // ═════════════════════════════════════════════════════════════════════════
        // RIGHT-CLICK CONTEXT MENU
        // ═════════════════════════════════════════════════════════════════════════

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            // The two submenus are appended after the standard component menu items.
            base.AppendAdditionalComponentMenuItems(menu);

            Menu_AppendSeparator(menu);

            // Architectural sub-menu
            var archMenu = new ToolStripMenuItem("Architectural");
            foreach (var name in ArchitecturalPresets.Names)
            {
                // Tag holds a (category, name) tuple, so one handler can serve both submenus.
                var item = new ToolStripMenuItem(name, null, OnPresetSelected)
                {
                    Tag     = ("Architectural", name),
                    Checked = _selectedCategory == "Architectural" && _selectedPreset == name
                };
                // A tick appears only when both category and name match. A name that exists in
                // both catalogues is therefore ticked in one submenu only.
                archMenu.DropDownItems.Add(item);
            }
            menu.Items.Add(archMenu);

            // Video sub-menu
            var videoMenu = new ToolStripMenuItem("Video");
            // The Video submenu is built the same way from VideoPresets.Names.
            foreach (var name in VideoPresets.Names)
            {
                var item = new ToolStripMenuItem(name, null, OnPresetSelected)
                {
                    Tag     = ("Video", name),
                    Checked = _selectedCategory == "Video" && _selectedPreset == name
                };
                videoMenu.DropDownItems.Add(item);
            }
            menu.Items.Add(videoMenu);
        }

        private void OnPresetSelected(object sender, EventArgs e)
        {
            // Clicks from anything that is not a menu item, or that has no Tag, are ignored.
            if (sender is not ToolStripMenuItem mi || mi.Tag == null) return;
            // Unboxing requires Tag to be a (string, string) tuple, which is what both submenus
            // store.
            var (cat, name) = ((string cat, string name))mi.Tag;
            _selectedCategory = cat;
            _selectedPreset   = name;
            // Expiring with recompute true re-runs the solve so the outputs follow the new choice.
            ExpireSolution(true);
        }

        /// <summary>
        /// Only the exact string "Video" picks VideoPresets. Any other category string, including
        /// one loaded from a file, builds from ArchitecturalPresets.
        /// </summary>
        private static List<PromptToken> BuildPreset(string category, string name)
            => category == "Video"
                ? VideoPresets.Build(name)
                : ArchitecturalPresets.Build(name);

        // ═════════════════════════════════════════════════════════════════════════
        // SERIALISE / DESERIALISE
        // ═════════════════════════════════════════════════════════════════════════

        public override bool Write(GH_IWriter writer)
        {
            // Both halves of the selection are stored under fixed keys that Read looks up.
            writer.SetString("PresetCategory", _selectedCategory);
            writer.SetString("PresetName",     _selectedPreset);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // Starts from the same defaults as the fields, so a document without these keys loads
            // the first Architectural preset.
            string cat = "Architectural", name = ArchitecturalPresets.Names[0];
            reader.TryGetString("PresetCategory", ref cat);
            reader.TryGetString("PresetName",     ref name);
            // The loaded values are stored without checking them against the catalogues.
            _selectedCategory = cat;
            _selectedPreset   = name;
            return base.Read(reader);
        }

        // ═════════════════════════════════════════════════════════════════════════
        // ICON
        // ═════════════════════════════════════════════════════════════════════════

        protected override Bitmap Icon => Resources.PromptPresetComponent;
    }
}
