/*
 * Emits one negative prompt token for each preset name the user has switched on through the
 * right-click menu. The set of chosen names is the component's only state. The menu handlers
 * change it and call ExpireSolution, which makes Grasshopper re-run SolveInstance. Write and Read
 * store the set in the document, so the selection survives save and reload. With nothing selected,
 * which is the initial state, the output list is empty.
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
    /// Outputs a list of curated Negative Prompt Tokens from selected presets.
    /// Right-click the component to toggle individual presets on / off.
    /// </summary>
    public class NegativePromptPresetComponent : GH_Component
    {
        // ═════════════════════════════════════════════════════════════════════════
        // FIELDS
        // ═════════════════════════════════════════════════════════════════════════

        private readonly HashSet<string> _selected = new();

        // ═════════════════════════════════════════════════════════════════════════
        // CONSTRUCTOR
        // ═════════════════════════════════════════════════════════════════════════

        public NegativePromptPresetComponent()
            : base(
                name: "Negative Presets",
                nickname: "NegPresets",
                description: "Curated architectural negative-prompt presets. Right-click to toggle presets on or off.",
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

        public override Guid ComponentGuid => new Guid("F1111111-2222-3333-4444-555555555555");

        // ═════════════════════════════════════════════════════════════════════════
        // PARAMETERS
        // ═════════════════════════════════════════════════════════════════════════

        protected override void RegisterInputParams(GH_InputParamManager pManager) { }

        /// <summary>
        /// There are no inputs; what is output depends only on the menu selection.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // List access: there is one entry per active preset.
            pManager.AddGenericParameter("Negative Tokens", "N", "Negative Prompt Tokens for each active preset.", GH_ParamAccess.list);
        }

        // ═════════════════════════════════════════════════════════════════════════
        // SOLVER
        // ═════════════════════════════════════════════════════════════════════════

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var output = new List<PromptTokenGoo>();
            // Iterating NegativePresets.Names rather than _selected fixes the output order to the
            // catalogue order, whatever order the presets were toggled in. A stored name that is
            // absent from Names produces no token, but it stays in the set.
            foreach (var name in NegativePresets.Names)
            {
                if (!_selected.Contains(name)) continue;
                var prompt = NegativePresets.GetPrompt(name);
                // Presets whose text is blank are dropped instead of emitting an empty token.
                if (string.IsNullOrWhiteSpace(prompt)) continue;

                // Every preset token has category "Negative", weight 1.0 and the negative flag
                // set.
                output.Add(new PromptTokenGoo(new PromptToken("Negative", prompt, 1.0, true)));
            }

            DA.SetDataList(0, output);
        }

        // ═════════════════════════════════════════════════════════════════════════
        // RIGHT-CLICK CONTEXT MENU
        // ═════════════════════════════════════════════════════════════════════════

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            Menu_AppendSeparator(menu);
            // Both bulk actions and every preset item are added as enabled.
            Menu_AppendItem(menu, "Select All",  OnSelectAll,  true);
            Menu_AppendItem(menu, "Clear All",   OnClearAll,   true);
            Menu_AppendSeparator(menu);

            // Each item's check mark mirrors membership in _selected at the moment the menu is
            // built.
            foreach (var name in NegativePresets.Names)
            {
                var item = Menu_AppendItem(menu, name, OnPresetToggled, true, _selected.Contains(name));
                // The preset name is kept in Tag so the single shared handler can tell which item
                // was clicked.
                item.Tag = name;
            }
        }

        private void OnPresetToggled(object sender, EventArgs e)
        {
            // Reads the name back from Tag. A sender with no Tag is ignored.
            var name = (sender as ToolStripMenuItem)?.Tag?.ToString();
            if (name == null) return;

            // Flips membership: a selected name is removed and an unselected one is added.
            if (_selected.Contains(name)) _selected.Remove(name);
            else                          _selected.Add(name);

            // Expiring with recompute true re-runs the solve so the output matches the new
            // selection.
            ExpireSolution(true);
        }

        private void OnSelectAll(object sender, EventArgs e)
        {
            // HashSet.Add ignores names already present, so Select All never creates duplicates.
            foreach (var name in NegativePresets.Names) _selected.Add(name);
            ExpireSolution(true);
        }

        private void OnClearAll(object sender, EventArgs e)
        {
            _selected.Clear();
            ExpireSolution(true);
        }

        // ═════════════════════════════════════════════════════════════════════════
        // SERIALISE / DESERIALISE
        // ═════════════════════════════════════════════════════════════════════════

        public override bool Write(GH_IWriter writer)
        {
            // Copies the set into a list so each name gets a stable index for the indexed
            // SetString calls. The HashSet's enumeration order decides which name gets which
            // index.
            var list = new List<string>(_selected);
            // The count is written first because Read needs it to know how many indexed entries to
            // fetch.
            writer.SetInt32("SelectedCount", list.Count);
            for (int i = 0; i < list.Count; i++)
                writer.SetString("Selected", i, list[i]);
            // The base call is made after the custom values so the standard component data is
            // written as well.
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // Clearing first means the loaded selection replaces whatever was in memory instead of
            // merging with it.
            _selected.Clear();
            int count = 0;
            // If the count key is missing, count stays 0 and the component loads with nothing
            // selected.
            reader.TryGetInt32("SelectedCount", ref count);
            for (int i = 0; i < count; i++)
            {
                string val = string.Empty;
                // Entries that cannot be read, or are empty, are skipped instead of being added as
                // blank names.
                if (reader.TryGetString("Selected", i, ref val) && !string.IsNullOrEmpty(val))
                    _selected.Add(val);
            }
            return base.Read(reader);
        }

        // ═════════════════════════════════════════════════════════════════════════
        // ICON
        // ═════════════════════════════════════════════════════════════════════════

        protected override Bitmap Icon => Resources.NegativePromptPresetComponent;
    }
}
