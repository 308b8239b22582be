/*
 * Base for components that turn one free-text input and an optional weight into a single prompt
 * token of the subclass's category. Whitespace-only text raises a warning and leaves the output
 * empty. Non-empty text is trimmed before it goes into the token.
 */
using Grasshopper.Kernel;
using DorteTor.PromptsGenerator.Core;

namespace DorteTor.PromptsGenerator.Base
{
    public abstract class PromptTextComponent : GH_Component
    {
        protected PromptTextComponent(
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

        protected virtual double DefaultWeight => 1.0;

        protected abstract string PromptCategory { get; }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(
                "Text",
                "T",
                "Free-text prompt content.",
                GH_ParamAccess.item,
                string.Empty);

            // The default weight is read from DefaultWeight when inputs are registered, so a
            // subclass override also changes the input's default.
            pManager.AddNumberParameter(
                "Weight",
                "W",
                "Attention weight (default 1.0).",
                GH_ParamAccess.item,
                DefaultWeight);

            // Only Weight is marked optional. Text has an empty default value instead.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(
            GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Token",
                "T",
                "Prompt Token wrapping the supplied text.",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string text = string.Empty;
            double weight = DefaultWeight;

            // If no text can be read, the solve ends quietly with no warning and no token.
            if (!DA.GetData(0, ref text))
            {
                return;
            }

            // The return value is ignored. weight keeps DefaultWeight if nothing is read, and any
            // number passed in is used unchecked.
            DA.GetData(1, ref weight);

            if (string.IsNullOrWhiteSpace(text))
            {
                AddRuntimeMessage(
                    GH_RuntimeMessageLevel.Warning,
                    "Empty text input — no token produced.");

                return;
            }

            // Trimming means " brick facade " becomes "brick facade" in the token.
            var token = new PromptToken(
                PromptCategory,
                text.Trim(),
                weight,
                false);

            DA.SetData(
                0,
                new PromptTokenGoo(token));
        }
    }
}
