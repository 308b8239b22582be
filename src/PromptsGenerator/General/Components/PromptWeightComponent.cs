/*
 * Replaces the attention weight of one token with the given number and outputs the re-weighted
 * copy. A connected item that is not a prompt token raises an error.
 */
using Grasshopper.Kernel;
using DorteTor.PromptsGenerator.Core;
using DorteTor.Properties;
using System;
using System.Drawing;

namespace DorteTor.PromptsGenerator.General.Components
{
    /// <summary>
    /// Applies or overrides the attention weight of a Prompt Token.
    /// Weight values are typically 0.5–2.0; above 1.0 boosts, below reduces influence.
    /// </summary>
    public class PromptWeightComponent : GH_Component
    {
        public PromptWeightComponent()
            : base("Prompt Weight", "Weight",
                "Apply or override the attention weight of a Prompt Token.",
                "DorteTor", "PromptsGenerator")
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public override Guid ComponentGuid => new Guid("E2222222-3333-4444-5555-666666666666");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Generic input, because a PromptTokenGoo arrives as an object.
            pManager.AddGenericParameter("Token",  "T", "Prompt Token to re-weight.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Weight", "W", "New attention weight (e.g. 1.2 = slightly boosted, 0.8 = slightly suppressed).",
                GH_ParamAccess.item, 1.0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Token", "T", "Re-weighted Prompt Token.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A nullable object is used so the input can be received first and type-checked
            // afterwards.
            object? tokenObj = null;
            double weight = 1.0;

            // With nothing connected the solve returns quietly, with no message.
            if (!DA.GetData(0, ref tokenObj)) return;
            // If Weight is not connected, its registered default of 1.0 is used.
            DA.GetData(1, ref weight);

            // Anything that is not a wrapped, non-null token is reported as an error and produces
            // no output.
            if (tokenObj is not PromptTokenGoo goo || goo.Value == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid token input.");
                return;
            }

            // Works on a clone and overwrites any earlier weight. For example, a token at 1.1 with
            // W = 0.8 leaves at 0.8, and no range is applied to the new value.
            var token = goo.Value.Clone();
            token.Weight = weight;
            DA.SetData(0, new PromptTokenGoo(token));
        }

        protected override Bitmap Icon => Resources.PromptWeightComponent;
    }
}
