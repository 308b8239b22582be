/*
 * Base for Grasshopper components that let the user pick one value from a fixed list through the
 * component's right-click menu, and output it both as text and as a prompt token. The menu shows
 * one checkable item per entry of Values, and each item carries its string in Tag. A click stores
 * that string in SelectedValue and re-solves the component. SolveInstance falls back to the first
 * entry when nothing is chosen. It then outputs the value and a non-negative token built from the
 * subclass's category and weight. Write and Read store the choice with the document, so a reopened
 * file keeps it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Grasshopper.Kernel;
using DorteTor.PromptsGenerator.Core;

namespace DorteTor.PromptsGenerator.Base
{
    public abstract class PromptDropdownComponent : GH_Component
    {
        /// <summary>
        /// The chosen string. It stays null or blank until a menu click, a document read or the
        /// first solve fills it.
        /// </summary>
        protected string SelectedValue;

        protected PromptDropdownComponent(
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

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(
            GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter(
                "Value",
                "V",
                "Selected value as plain text.",
                GH_ParamAccess.item);

            pManager.AddGenericParameter(
                "Token",
                "T",
                "Prompt Token carrying category, value, and weight.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Blank counts as unset, so an empty string restored by Read also falls back to the
            // first entry. If Values is empty, the value stays blank and the token still carries
            // it.
            if (string.IsNullOrWhiteSpace(SelectedValue) &&
                Values.Count > 0)
            {
                SelectedValue = Values[0];
            }

            var token = new PromptToken(
                PromptCategory,
                SelectedValue,
                DefaultWeight,
                false);

            DA.SetData(0, SelectedValue);
            DA.SetData(1, new PromptTokenGoo(token));
        }

        protected override void AppendAdditionalComponentMenuItems(
            ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);

            Menu_AppendSeparator(menu);

            foreach (var value in Values)
            {
                // Only the item equal to the current selection is drawn checked, so the menu shows
                // a radio-style choice.
                var item = Menu_AppendItem(
                    menu,
                    value,
                    OnMenuItemClicked,
                    true,
                    value == SelectedValue);

                // Every item shares one click handler, so the Tag is how that handler knows which
                // entry was clicked.
                item.Tag = value;
            }
        }

        private void OnMenuItemClicked(object sender, EventArgs e)
        {
            if (!(sender is ToolStripMenuItem item))
            {
                return;
            }

            SelectedValue = item.Tag.ToString();

            // Expiring and re-solving at once pushes the new value to both outputs and downstream
            // components.
            ExpireSolution(true);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // A null selection is written as an empty string. On reload, SolveInstance treats that
            // as unset and picks the first entry.
            writer.SetString("SelectedValue", SelectedValue ?? string.Empty);

            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Starts empty, so if no string is read the next solve falls back to the first entry.
            var saved = string.Empty;

            reader.TryGetString("SelectedValue", ref saved);

            SelectedValue = saved;

            return base.Read(reader);
        }
    }
}
