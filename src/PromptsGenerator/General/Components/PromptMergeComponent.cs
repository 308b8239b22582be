/*
 * Joins any number of token lists into one list, in input order and then item order, and reports
 * the total. It implements the variable-parameter interface, so the user can add or remove inputs.
 * After every change, VariableParameterMaintenance renames the inputs to A, B, C, and so on.
 * Tokens are cloned, and duplicates are kept.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using DorteTor.PromptsGenerator.Core;
using DorteTor.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DorteTor.PromptsGenerator.General.Components
{
    /// <summary>
    /// Merges multiple Prompt Token lists into one, preserving all tokens and weights.
    /// </summary>
    public class PromptMergeComponent : GH_Component, IGH_VariableParameterComponent
    {
        public PromptMergeComponent()
            : base("Prompt Merge", "Merge",
                "Merge multiple Prompt Token lists into one.",
                "DorteTor", "PromptsGenerator")
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public override Guid ComponentGuid => new Guid("E6666666-7777-8888-9999-AAAAAAAAAAAA");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Two base inputs; the var-param interface allows expanding further
            pManager.AddGenericParameter("Tokens A", "A", "Token list.", GH_ParamAccess.list);
            // Each input is optional, so an unconnected input does not stop the solve.
            pManager[0].Optional = true;
            pManager.AddGenericParameter("Tokens B", "B", "Token list.", GH_ParamAccess.list);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Tokens", "T", "All input tokens merged into a single list.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Count", "C", "Total token count after merge.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var merged = new List<PromptTokenGoo>();

            // Looping over the live Params.Input count picks up inputs the user added beyond the
            // two registered here.
            for (int i = 0; i < Params.Input.Count; i++)
            {
                var gooList = new List<object>();
                // An empty or unconnected input is skipped and does not end the merge.
                if (!DA.GetDataList(i, gooList)) continue;
                foreach (var item in gooList)
                {
                    // Non-token items are dropped, so Count can be lower than the number of
                    // incoming items.
                    if (item is PromptTokenGoo goo && goo.Value != null)
                        merged.Add(new PromptTokenGoo(goo.Value.Clone()));
                }
            }

            DA.SetDataList(0, merged);
            DA.SetData(1, merged.Count);
        }

        // ─────────────────────────────────────────────────────────────────────
        // IGH_VariableParameterComponent
        // ─────────────────────────────────────────────────────────────────────

        public bool CanInsertParameter(GH_ParameterSide side, int index) => side == GH_ParameterSide.Input;
        /// <summary>
        /// Only inputs can be added or removed; the two outputs are fixed.
        /// </summary>
        public bool CanRemoveParameter(GH_ParameterSide side, int index) => side == GH_ParameterSide.Input;

        /// <summary>
        /// Each new input is a generic, optional list like the two built-in ones. Its placeholder
        /// name is replaced when VariableParameterMaintenance runs.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            return new Param_GenericObject
            {
                Name        = "Tokens",
                NickName    = "T",
                Description = "Token list",
                Access      = GH_ParamAccess.list,
                Optional    = true
            };
        }

        /// <summary>
        /// There is nothing to release when an input is removed, so removal always succeeds.
        /// </summary>
        public bool DestroyParameter(GH_ParameterSide side, int index) => true;

        public void VariableParameterMaintenance()
        {
            for (int i = 0; i < Params.Input.Count; i++)
            {
                // Letters follow the position of each input, so removing an input re-letters the
                // ones after it. Index 0 gives 'A' and index 2 gives 'C'.
                char letter = (char)('A' + i);
                Params.Input[i].Name        = $"Tokens {letter}";
                Params.Input[i].NickName    = letter.ToString();
                Params.Input[i].Description = $"Token list {letter}";
            }
        }

        protected override Bitmap Icon => Resources.PromptMergeComponent;
    }
}
