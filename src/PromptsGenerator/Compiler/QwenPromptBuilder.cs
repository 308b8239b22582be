/*
 * Works by sorting the tokens, then reading each category's value through PromptUtilities and
 * lowercasing it into template sentences. A sentence appears only when its category has a value,
 * except the opening sentence and the three preservation clauses, which are always present. Only
 * the Custom sentence is filtered through PromptUtilities.Positive; every other category is read
 * from the full sorted list. BuildNegative puts negative-flagged values first and then a fixed
 * list of architecture-specific faults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DorteTor.PromptsGenerator.Core;

namespace DorteTor.PromptsGenerator.Compiler
{
    /// <summary>
    /// Builds an instruction-style edit prompt in fixed sentence order: scene, style, materials,
    /// environment, lighting, camera, composition, palette, rendering, people, vegetation, custom
    /// text, then fixed preservation clauses.
    /// </summary>
    public class QwenPromptBuilder : IPromptBuilder
    {
        public string Build(List<PromptToken> tokens)
        {
            // Sorting first means JoinCategory lists multiple materials and custom entries in
            // PromptSorting's order.
            tokens = PromptSorting.Sort(tokens);

            StringBuilder sb = new StringBuilder();

            string subject = PromptUtilities.GetValue(tokens, "Subject");
            string buildingType = PromptUtilities.GetValue(tokens, "BuildingType");
            string mood = PromptUtilities.GetValue(tokens, "Mood");
            string spatial = PromptUtilities.GetValue(tokens, "SpatialContext");

            // The opening sentence is always produced. For example, mood "Calm", no subject,
            // building type "Museum" and no spatial context give "Transform the image into a calm
            // architectural visualization for a museum. ".
            sb.Append("Transform the image into ");

            // Both branches write "a ", so the article is present whether or not a mood precedes
            // the subject.
            if (!string.IsNullOrWhiteSpace(mood))
            {
                sb.Append("a ");
                sb.Append(mood.ToLower());
                sb.Append(" ");
            }
            else
            {
                sb.Append("a ");
            }

            if (!string.IsNullOrWhiteSpace(subject))
            {
                sb.Append(subject.ToLower());
            }
            else
            {
                sb.Append("architectural visualization");
            }

            if (!string.IsNullOrWhiteSpace(buildingType))
            {
                sb.Append(" for a ");
                sb.Append(buildingType.ToLower());
            }

            if (!string.IsNullOrWhiteSpace(spatial))
            {
                sb.Append(" within ");
                sb.Append(spatial.ToLower());
            }

            sb.Append(". ");

            string style = PromptUtilities.GetValue(tokens, "Style");

            if (!string.IsNullOrWhiteSpace(style))
            {
                sb.Append("Apply ");
                sb.Append(style.ToLower());
                sb.Append(" style while preserving the original composition and scene structure. ");
            }

            string materials = PromptUtilities.JoinCategory(
                tokens,
                "Material",
                ", ");

            // For example, materials "Concrete, Glass" become "Use concrete, glass materials with
            // realistic texture quality, ...".
            if (!string.IsNullOrWhiteSpace(materials))
            {
                sb.Append("Use ");
                sb.Append(materials.ToLower());
                sb.Append(" materials with realistic texture quality, surface definition, and physical detail. ");
            }

            string environment = PromptUtilities.GetValue(tokens, "Environment");
            string weather = PromptUtilities.GetValue(tokens, "Weather");

            // Weather is only phrased inside the environment sentence, so a weather value without
            // an environment adds nothing.
            if (!string.IsNullOrWhiteSpace(environment))
            {
                sb.Append("Place the architecture within ");
                sb.Append(environment.ToLower());

                if (!string.IsNullOrWhiteSpace(weather))
                {
                    sb.Append(" under ");
                    sb.Append(weather.ToLower());
                    sb.Append(" conditions");
                }

                sb.Append(". ");
            }

            string lighting = PromptUtilities.GetValue(tokens, "Lighting");
            string timeOfDay = PromptUtilities.GetValue(tokens, "TimeOfDay");

            // Either value alone starts the sentence. For example, "Golden Hour" plus "Soft" gives
            // "Use golden hour with soft lighting while ...", and "Soft" alone gives "Use soft
            // lighting while ...".
            if (!string.IsNullOrWhiteSpace(timeOfDay) || !string.IsNullOrWhiteSpace(lighting))
            {
                sb.Append("Use ");

                if (!string.IsNullOrWhiteSpace(timeOfDay))
                {
                    sb.Append(timeOfDay.ToLower());
                }

                if (!string.IsNullOrWhiteSpace(timeOfDay) &&
                    !string.IsNullOrWhiteSpace(lighting))
                {
                    sb.Append(" with ");
                }

                if (!string.IsNullOrWhiteSpace(lighting))
                {
                    sb.Append(lighting.ToLower());
                }

                sb.Append(" lighting while maintaining realistic shadows, reflections, and illumination consistency. ");
            }

            string camera = PromptUtilities.GetValue(tokens, "Camera");
            string lens = PromptUtilities.GetValue(tokens, "Lens");
            string composition = PromptUtilities.GetValue(tokens, "Composition");

            // Camera and lens share one sentence joined by " and ". Composition is handled
            // separately below, so it appears even without a camera or lens.
            if (!string.IsNullOrWhiteSpace(camera) ||
                !string.IsNullOrWhiteSpace(lens))
            {
                sb.Append("Render using ");

                if (!string.IsNullOrWhiteSpace(camera))
                {
                    sb.Append(camera.ToLower());
                }

                if (!string.IsNullOrWhiteSpace(camera) &&
                    !string.IsNullOrWhiteSpace(lens))
                {
                    sb.Append(" and ");
                }

                if (!string.IsNullOrWhiteSpace(lens))
                {
                    sb.Append(lens.ToLower());
                }

                sb.Append(". ");
            }

            if (!string.IsNullOrWhiteSpace(composition))
            {
                sb.Append("Preserve the exact same ");
                sb.Append(composition.ToLower());
                sb.Append(" composition and perspective alignment. ");
            }

            string palette = PromptUtilities.GetValue(tokens, "ColorPalette");

            if (!string.IsNullOrWhiteSpace(palette))
            {
                sb.Append("Use ");
                sb.Append(palette.ToLower());
                sb.Append(" color palette with balanced contrast and realistic tonal relationships. ");
            }

            string renderStyle = PromptUtilities.GetValue(tokens, "RenderStyle");
            string detail = PromptUtilities.GetValue(tokens, "DetailLevel");

            // Detail joins the render-style sentence when both exist. Detail alone gets its own
            // "Use ... detail quality." sentence.
            if (!string.IsNullOrWhiteSpace(renderStyle))
            {
                sb.Append("Render the image as ");
                sb.Append(renderStyle.ToLower());

                if (!string.IsNullOrWhiteSpace(detail))
                {
                    sb.Append(" with ");
                    sb.Append(detail.ToLower());
                }

                sb.Append(". ");
            }
            else if (!string.IsNullOrWhiteSpace(detail))
            {
                sb.Append("Use ");
                sb.Append(detail.ToLower());
                sb.Append(" detail quality. ");
            }

            string people = PromptUtilities.GetValue(
                tokens,
                "PeoplePresence");

            string vegetation = PromptUtilities.GetValue(
                tokens,
                "Vegetation");

            if (!string.IsNullOrWhiteSpace(people))
            {
                sb.Append("Include ");
                sb.Append(people.ToLower());
                sb.Append(" with realistic scale and natural positioning. ");
            }

            if (!string.IsNullOrWhiteSpace(vegetation))
            {
                sb.Append("Add ");
                sb.Append(vegetation.ToLower());
                sb.Append(" vegetation with believable distribution and organic detail. ");
            }

            // Custom text is restricted to positive tokens and, unlike the other categories, is
            // appended without lowercasing.
            string custom = PromptUtilities.JoinCategory(
                PromptUtilities.Positive(tokens),
                "Custom",
                ", ");

            if (!string.IsNullOrWhiteSpace(custom))
            {
                sb.Append(custom);
                sb.Append(". ");
            }

            // These clauses and the suffix are appended for every token set, including an empty
            // one.
            sb.Append(
                "Preserve architectural geometry, scene coherence, perspective consistency, and structural realism throughout the transformation. ");

            sb.Append(
                "Maintain the original spatial layout, depth relationships, camera framing, and overall composition while applying the requested edits. ");

            sb.Append(
                "Ensure all modifications integrate naturally into the existing image without affecting unrelated regions. ");

            sb.Append(PromptDefaults.QwenSuffix);

            // Trim strips the outer whitespace that the ". " separators can leave at the end.
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Negative-flagged values come first in their given order, unsorted. The eleven fixed
        /// terms follow, so the result is never empty.
        /// </summary>
        public string BuildNegative(List<PromptToken> tokens)
        {
            List<string> negatives = new List<string>();

            foreach (var token in tokens)
            {
                if (token.Negative)
                {
                    negatives.Add(token.Value);
                }
            }

            negatives.Add("distorted geometry");
            negatives.Add("warped architecture");
            negatives.Add("incorrect perspective");
            negatives.Add("broken composition");
            negatives.Add("duplicate elements");
            negatives.Add("blurry textures");
            negatives.Add("inconsistent lighting");
            negatives.Add("unrealistic materials");
            negatives.Add("deformed structures");
            negatives.Add("artifacting");
            negatives.Add("loss of architectural detail");

            return string.Join(", ", negatives);
        }
    }
}
