/*
 * Turns one free-text input into a single prompt token with category "Custom". The solve reads the
 * text, weight and negative flag, trims the text and rejects blank text with a warning. Otherwise
 * it wraps the token in PromptTokenGoo so other components can pass it on as a generic object.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using DorteTor.PromptsGenerator.Core;
using DorteTor.Properties;
using System;
using System.Drawing;

namespace DorteTor.PromptsGenerator.General.Components
{
    /// <summary>
    /// Creates a fully custom prompt token from a raw text string.
    /// No AI or external API calls required — any arbitrary text can be used as a positive or negative token.
    /// </summary>
    public class CustomTokenComponent : GH_Component
    {
        // ═════════════════════════════════════════════════════════════════════════
        // CONSTRUCTOR
        // ═════════════════════════════════════════════════════════════════════════

        public CustomTokenComponent()
            : base(
                name: "Custom Token",
                nickname: "CustomToken",
                description: "Create a custom prompt token from text.",
                category: "DorteTor",
                subCategory: "PromptsGenerator")
        { }

        // ═════════════════════════════════════════════════════════════════════════
        // EXPOSURE
        // ═════════════════════════════════════════════════════════════════════════

        public override GH_Exposure Exposure => GH_Exposure.primary;

        // ═════════════════════════════════════════════════════════════════════════
        // GUID
        // ═════════════════════════════════════════════════════════════════════════

        public override Guid ComponentGuid => new Guid("B2E4A3D7-91F2-4A3E-B6D1-9C7A2E5F8A11");

        // ═════════════════════════════════════════════════════════════════════════
        // PARAMETERS
        // ═════════════════════════════════════════════════════════════════════════

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Text is the only required input. Without it the solve stops before building
            // anything.
            pManager.AddTextParameter("Text",    "T", "Custom prompt text.",  GH_ParamAccess.item);
            // Weight is read as an integer and defaults to 1 when nothing is connected.
            pManager.AddIntegerParameter("Weight",   "W", "Optional token weight.", GH_ParamAccess.item, 1);
            pManager.AddBooleanParameter("Negative", "N", "Marks the token as negative.", GH_ParamAccess.item, false);

            // Weight and Negative are optional, so the component still solves with only Text
            // connected. In that case it uses their registered defaults, 1 and false.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output is generic rather than text so it can carry a PromptTokenGoo.
            pManager.AddGenericParameter("Token", "T", "Generated custom prompt token.", GH_ParamAccess.item);
        }

        // ═════════════════════════════════════════════════════════════════════════
        // SOLVER
        // ═════════════════════════════════════════════════════════════════════════

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These locals also serve as fallbacks in case a GetData call below reads nothing.
            string text     = string.Empty;
            int    weight   = 1;
            bool   negative = false;

            // With no Text data the component returns quietly, with no warning and no output.
            if (!DA.GetData(0, ref text))
                return;

            // The return values are ignored here, so an unread weight or flag keeps its initial
            // value.
            DA.GetData(1, ref weight);
            DA.GetData(2, ref negative);

            // The null-conditional handles a null string. Trimming first means text such as "   "
            // counts as blank in the next check.
            text = text?.Trim();
            if (string.IsNullOrWhiteSpace(text))
            {
                // A warning rather than an error, so a blank field just leaves the output empty.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Custom text is empty.");
                return;
            }

            var token = new PromptToken("Custom", text, weight, negative);
            DA.SetData(0, new PromptTokenGoo(token));
        }

        // ═════════════════════════════════════════════════════════════════════════
        // ICON
        // ═════════════════════════════════════════════════════════════════════════

        protected override Bitmap Icon => Resources.CustomTokenComponent;
    }
}
