/*
 * Copies each incoming token and applies one fixed rule chosen by its category. RenderStyle tokens
 * get a realism phrase, DetailLevel tokens get a small weight boost, and Lighting tokens get a
 * cinematic phrase. Every token that passes through is also tagged "Enhanced". Each rule checks
 * first whether it has already applied, so feeding the output back in changes nothing further.
 */
using Grasshopper.Kernel;
using DorteTor.PromptsGenerator.Core;
using DorteTor.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DorteTor.PromptsGenerator.General.Components
{
    /// <summary>
    /// Enhances a Prompt Token list with quality-boosting terms appropriate for the selected category.
    /// Enhancement rules are hardcoded and deterministic — no AI calls.
    /// </summary>
    public class PromptEnhancerComponent : GH_Component
    {
        public PromptEnhancerComponent()
            : base("Prompt Enhancer", "Enhance",
                "Apply quality enhancement rules to Prompt Tokens.",
                "DorteTor", "PromptsGenerator")
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public override Guid ComponentGuid => new Guid("E3333333-4444-5555-6666-777777777777");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Tokens", "T", "Prompt Tokens to enhance.", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Tokens", "T", "Enhanced Prompt Tokens.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var gooList = new List<object>();
            if (!DA.GetDataList(0, gooList)) return;

            var output = new List<PromptTokenGoo>();
            foreach (var item in gooList)
            {
                // Non-token items and null tokens are skipped without any message.
                if (item is not PromptTokenGoo goo || goo.Value == null) continue;

                var token = goo.Value.Clone();

                // ── Enhancement rules per category ────────────────────────
                switch (token.Category)
                {
                    // This check is case-sensitive: a value of "Ultra Realistic" still gets ",
                    // ultra realistic" appended.
                    case "RenderStyle":
                        // Append ultra realistic if missing
                        if (token.Value.Contains("ultra realistic") == false)
                            token.Value += ", ultra realistic";
                        break;

                    // Only an exact 1.0 is raised. A weight of 1.2 is left unchanged, and a second
                    // pass finds 1.1 and does nothing.
                    case "DetailLevel":
                        // Boost detail level weight slightly if it is at the default 1.0
                        if (token.Weight == 1.0) token.Weight = 1.1;
                        break;

                    // Matching is case-insensitive. For example, "soft daylight" becomes "soft
                    // daylight, cinematic quality", while "Volumetric fog" is left unchanged.
                    case "Lighting":
                        // Ensure cinematic quality is associated with lighting
                        if (!token.Value.Contains("cinematic", StringComparison.OrdinalIgnoreCase) && !token.Value.Contains("volumetric", StringComparison.OrdinalIgnoreCase))
                            token.Value += ", cinematic quality";
                        break;

                    // Other categories: pass through unchanged
                }

                // The check stops the tag from being added twice when a token is enhanced again.
                if (!token.Tags.Contains("Enhanced")) token.Tags.Add("Enhanced");
                output.Add(new PromptTokenGoo(token));
            }

            DA.SetDataList(0, output);
        }

        protected override Bitmap Icon => Resources.PromptEnhancerComponent;
    }
}
