/*
 * Base for components that let the user tick any subset of a fixed list in the right-click menu.
 * The selection is output as a text list with one prompt token per ticked value. One HashSet,
 * SelectedValues, is shared by the menu handlers, SolveInstance and serialization. Every handler
 * changes the set and then re-solves. SolveInstance walks Values and tests membership, so output
 * order follows the order of Values rather than the order of clicks. A stored string that is no
 * longer in Values produces no output. Write saves a count plus indexed entries, and Read clears
 * the set before reloading them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.Kernel;
using DorteTor.PromptsGenerator.Core;

namespace DorteTor.PromptsGenerator.Base
{
    public abstract class PromptMultiSelectComponent : GH_Component
    {
        /// <summary>
        /// A set, so a value is held at most once however often it is added. The field is readonly
        /// but its contents change through the menu and Read.
        /// </summary>
        protected readonly HashSet<string> SelectedValues =
            new HashSet<string>();

        protected PromptMultiSelectComponent(
            string name,
            string nickname,
            string description)
            : base(
                name,
                nickname,
                description,
                "DorteTor",
                "PromptsGenerator")
        {
        }

        protected abstract List<string> Values { get; }
        protected virtual double DefaultWeight => 1.0;

        protected abstract string PromptCategory { get; }

        protected override void RegisterInputParams(
            GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(
            GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter(
                "Values",
                "V",
                "All selected values as plain text.",
                GH_ParamAccess.list);

            pManager.AddGenericParameter(
                "Tokens",
                "T",
                "One Prompt Token per selected value.",
                GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var textOut = new List<string>();
            var tokens = new List<PromptTokenGoo>();

            // Iterating Values instead of the set gives a stable order. For example, Values [A, B,
            // C] with {C, A} selected outputs A then C, with a matching token for each.
            foreach (var value in Values)
            {
                if (SelectedValues.Contains(value))
                {
                    textOut.Add(value);

                    tokens.Add(
                        new PromptTokenGoo(
                            new PromptToken(
                                PromptCategory,
                                value,
                                DefaultWeight,
                                false)));
                }
            }

            DA.SetDataList(0, textOut);
            DA.SetDataList(1, tokens);
        }

        protected override void AppendAdditionalComponentMenuItems(
            ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            Menu_AppendSeparator(menu);

            // Bulk actions are plain, never-checked items above a second separator, kept apart
            // from the per-value toggles.
            Menu_AppendItem(
                menu,
                "Select All",
                OnSelectAll,
                true,
                false);

            Menu_AppendItem(
                menu,
                "Clear All",
                OnClearAll,
                true,
                false);

            Menu_AppendSeparator(menu);

            foreach (var value in Values)
            {
                // Each value's check state mirrors set membership each time the menu is built.
                var item = Menu_AppendItem(
                    menu,
                    value,
                    OnItemToggled,
                    true,
                    SelectedValues.Contains(value));

                item.Tag = value;
            }
        }

        private void OnItemToggled(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem item))
            {
                return;
            }

            var value = item.Tag.ToString();

            // A click flips membership: a ticked value is removed, an unticked one is added.
            if (SelectedValues.Contains(value))
            {
                SelectedValues.Remove(value);
            }
            else
            {
                SelectedValues.Add(value);
            }

            ExpireSolution(true);
        }

        private void OnSelectAll(object sender, EventArgs e)
        {
            // HashSet.Add ignores values already present, so Select All only fills in the missing
            // ones.
            foreach (var value in Values)
            {
                SelectedValues.Add(value);
            }

            ExpireSolution(true);
        }

        private void OnClearAll(object sender, EventArgs e)
        {
            SelectedValues.Clear();

            ExpireSolution(true);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The set is copied to a list so entries can be written by index. Their order does not
            // matter, since SolveInstance reorders by Values.
            var list = new List<string>(SelectedValues);
            writer.SetInt32("SelectedCount", list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                writer.SetString("Selected", i, list[i]);
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Clearing first keeps the loaded selection from merging with whatever the component
            // held before Read.
            SelectedValues.Clear();
            int count = 0;
            // count starts at 0, so if no count is read the loop adds nothing and the selection
            // stays empty.
            reader.TryGetInt32("SelectedCount", ref count);
            for (int i = 0; i < count; i++)
            {
                var val = string.Empty;
                // Entries that cannot be read or are empty are skipped rather than added as blank
                // selections.
                if (reader.TryGetString("Selected", i, ref val) && !string.IsNullOrEmpty(val))
                {
                    SelectedValues.Add(val);
                }
            }
            return base.Read(reader);
        }
    }
}
