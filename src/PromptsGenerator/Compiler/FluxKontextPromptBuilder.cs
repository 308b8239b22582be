/*
 * Builds an image-edit prompt in two parts. It takes the Flux builder's full description, then
 * appends fixed instructions to keep composition, perspective and unrelated content unchanged,
 * plus optional style, material and lighting reminders drawn from the same tokens. The tokens are
 * read twice: once inside the Flux builder, which sorts its own copy, and once here in input
 * order. Each lookup filters by category and the sort is stable, so both reads see the same first
 * value per category. The negative prompt puts Flux's negative text ahead of a fixed list of
 * edit-specific terms.
 */
using DorteTor.PromptsGenerator.Core;
using System;
using System.Collections.Generic;
using System.Text;
using static DorteTor.PromptsGenerator.Core.PromptUtilities;

namespace DorteTor.PromptsGenerator.Compiler
{
    public class FluxKontextPromptBuilder : IPromptBuilder {
        /// <summary>
        /// Held for the builder's lifetime and reused on every call; the Flux builder keeps no
        /// fields, so nothing carries over between calls.
        /// </summary>
        private readonly FluxPromptBuilder flux = new FluxPromptBuilder();
        public string Build(List<PromptToken> tokens) {
            var sb = new StringBuilder();

            // Flux prompt builder
            sb.Append(flux.Build(tokens));
            // Separates the Flux text, which ends with a period, from the first fixed sentence.
            sb.Append(" ");


            sb.Append("Modify only the requested elements while maintaining the exact same architectural composition, camera framing, geometry, proportions, and spatial relationships. ");
            sb.Append("Preserve all important architectural details, material transitions, lighting consistency, reflections, shadows, and environmental continuity. ");
            sb.Append("Keep identical perspective alignment and structural coherence throughout the image. ");
            sb.Append("Ensure all edits appear naturally integrated into the original scene without changing unrelated elements. ");


            string style = GetValue(tokens, "Style");
            if(!string.IsNullOrWhiteSpace(style)) {
                sb.Append("Apply ");
                sb.Append(style.ToLower());
                sb.Append(" style while preserving all architectural details and maintaining realistic texture behavior. ");
            }

            // Every Material token's value is included, in input order, joined with the default ",
            // " separator.
            string mats = JoinCategory(tokens, "Material");
            if(!string.IsNullOrWhiteSpace(mats)) {
                sb.Append("Maintain realistic ");
                sb.Append(mats.ToLower());
                sb.Append(" material definition with physically believable surface response and texture continuity. ");
            }


            // Example: TimeOfDay "Dusk" and Lighting "Warm Glow" give "Maintain consistent dusk
            // warm glow lighting across...". With only Lighting "Soft", the time-of-day word and
            // its space are skipped.
            string lighting = GetValue(tokens, "Lighting");
            string tod = GetValue(tokens, "TimeOfDay");
            if(!string.IsNullOrWhiteSpace(lighting) || !string.IsNullOrWhiteSpace(tod)) {
                sb.Append("Maintain consistent ");
                if(!string.IsNullOrWhiteSpace(tod)) {
                    sb.Append(tod.ToLower());
                    sb.Append(" ");
                }

                if(!string.IsNullOrWhiteSpace(lighting)) {
                    sb.Append(lighting.ToLower());
                    sb.Append(" ");
                }

                sb.Append("lighting across all visible surfaces and scene elements. ");
            }

            sb.Append("Avoid distortion, warped geometry, altered composition, duplicate elements, inconsistent materials, broken perspective, or unrealistic structural modifications. ");
            sb.Append(PromptDefaults.FluxKontextSuffix);

            // Trim removes the trailing space left when the suffix is empty or ends with one.
            return sb.ToString().Trim();
        }

        public string BuildNegative(List<PromptToken> tokens) {
            List<string> res = new List<string>();
            string neg = flux.BuildNegative(tokens);
            // Skipped when no token is negative, so the list then starts with the fixed terms.
            // Otherwise the Flux text, whose items are joined by ". ", comes first and the fixed
            // terms follow with ", ".
            if(!string.IsNullOrWhiteSpace(neg)) res.Add(neg);

            res.Add("composition drift");
            res.Add("camera shift");
            res.Add("perspective distortion");
            res.Add("geometry deformation");
            res.Add("material inconsistency");
            res.Add("lighting mismatch");
            res.Add("unrelated modifications");
            res.Add("duplicate architectural elements");
            res.Add("broken reflections");
            res.Add("warped structures");
            res.Add("loss of detail");
            res.Add("inconsistent shadows");
            return string.Join(", ", res);
        }
    }
}
