/*
 * Takes a token list and returns it with each token's text trimmed and with repeated texts
 * removed, comparing the texts case-insensitively. Only the first token for each text is kept, and
 * the number of discarded tokens is reported as a second output.
 */
using Grasshopper.Kernel;
using DorteTor.PromptsGenerator.Core;
using DorteTor.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace DorteTor.PromptsGenerator.General.Components
{
    /// <summary>
    /// Removes duplicate tokens (case-insensitive on Value) and trims whitespace.
    /// </summary>
    public class PromptCleanerComponent : GH_Component
    {
        public PromptCleanerComponent()
            : base("Prompt Cleaner", "Clean",
                "Remove duplicate tokens and trim whitespace.",
                "DorteTor", "PromptsGenerator")
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public override Guid ComponentGuid => new Guid("E4444444-5555-6666-7777-888888888888");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Tokens", "T", "Prompt Tokens to clean.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Tokens", "T", "Deduplicated, trimmed Prompt Tokens.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Removed", "R", "Number of duplicate tokens removed.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var gooList = new List<object>();
            // With no input list the solve stops and both outputs stay unset.
            if (!DA.GetDataList(0, gooList)) return;

            var tokens = new List<PromptToken>();
            foreach (var item in gooList)
            {
                // Items that are not PromptTokenGoo, or that hold a null token, are dropped
                // silently. They are not counted in Removed.
                if (item is PromptTokenGoo goo && goo.Value != null)
                {
                    // The trim is applied to a clone rather than to the incoming token.
                    var clone   = goo.Value.Clone();
                    clone.Value = clone.Value.Trim();
                    tokens.Add(clone);
                }
            }

            // Tokens are grouped by lower-cased trimmed text, and the first one of each group is
            // kept. Category, weight and the negative flag are ignored. For example, "Brick", "
            // brick " and "Glass" become "Brick" and "Glass", with Removed = 1.
            var deduplicated = tokens
                .GroupBy(t => t.Value.ToLowerInvariant())
                .Select(g => g.First())
                .ToList();

            // Removed counts only duplicates, because the tokens list already excludes non-token
            // items.
            int removed = tokens.Count - deduplicated.Count;
            DA.SetDataList(0, deduplicated.Select(t => new PromptTokenGoo(t)).ToList());
            DA.SetData(1, removed);
        }

        protected override Bitmap Icon => Resources.PromptCleanerComponent;
    }
}
