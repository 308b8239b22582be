/*
 * Turns category-tagged tokens into a descriptive English paragraph for Flux-family models. Build
 * sorts the tokens and reads one value per category, taking the first match, or a comma-joined
 * list for materials and custom text. It then emits a fixed sequence of sentences, each only when
 * its values are non-blank. Most values are lowercased, while composition, a lone detail level,
 * people presence and custom text keep their casing. BuildNegative does not depend on Build and
 * joins the values of every negative-flagged token.
 */
using DorteTor.PromptsGenerator.Core;
using System;
using System.Collections.Generic;
using System.Text;
using static DorteTor.PromptsGenerator.Core.PromptUtilities;

namespace DorteTor.PromptsGenerator.Compiler
{
    public class FluxPromptBuilder : IPromptBuilder {

        public string Build(List<PromptToken> tokens) {
            // The sorted result is a new list assigned to the parameter, so the caller's list
            // keeps its order. OrderBy is stable, so tokens within one category keep their input
            // order.
            tokens = PromptSorting.Sort(tokens);
            var sb = new StringBuilder();

            // Subject + qualifier
            string subject = GetValue(tokens, "Subject");
            string mood = GetValue(tokens, "Mood");
            string spatial = GetValue(tokens, "SpatialContext");
            string building = GetValue(tokens, "BuildingType");

            // Example: Mood "Serene", Subject "Modern Villa", SpatialContext "on a hillside" and
            // BuildingType "Family Home" yield "A serene modern villa on a hillside for a family
            // home. ". With no Subject the noun becomes "architectural visualization".
            sb.Append("A ");
            if(!string.IsNullOrWhiteSpace(mood))
                sb.Append(mood.ToLower() + " ");
            sb.Append(string.IsNullOrWhiteSpace(subject) ? "architectural visualization" : subject.ToLower());
            if(!string.IsNullOrWhiteSpace(spatial))
                sb.Append(" " + spatial.ToLower());
            if(!string.IsNullOrWhiteSpace(building))
                sb.Append(" for a " + building.ToLower());
            sb.Append(". ");

            // Style
            string style = GetValue(tokens, "Style");
            if(!string.IsNullOrWhiteSpace(style))
                sb.Append($"The architecture follows a {style.ToLower()} design language. ");

            // Materials
            string mats = JoinCategory(tokens, "Material", ", ");
            if(!string.IsNullOrWhiteSpace(mats))
                sb.Append($"Key materials include {mats.ToLower()}. ");

            // Environment + weather
            string env = GetValue(tokens, "Environment");
            string weather = GetValue(tokens, "Weather");
            // With both set: "The project is situated within a forest under foggy conditions. ".
            // Weather alone gets its own "Weather conditions: foggy. " sentence.
            if(!string.IsNullOrWhiteSpace(env)) {
                sb.Append($"The project is situated within a {env.ToLower()}");
                if(!string.IsNullOrWhiteSpace(weather))
                    sb.Append($" under {weather.ToLower()} conditions");
                sb.Append(". ");
            } else if(!string.IsNullOrWhiteSpace(weather)) {
                sb.Append($"Weather conditions: {weather.ToLower()}. ");
            }

            // Time of day + lighting
            string tod = GetValue(tokens, "TimeOfDay");
            string lighting = GetValue(tokens, "Lighting");
            if(!string.IsNullOrWhiteSpace(tod) || !string.IsNullOrWhiteSpace(lighting)) {
                sb.Append("Lighting: ");
                if(!string.IsNullOrWhiteSpace(tod))
                    sb.Append(tod.ToLower());
                // The comma appears only when both parts exist, e.g. "Lighting: golden hour, soft
                // shadows. ".
                if(!string.IsNullOrWhiteSpace(tod) && !string.IsNullOrWhiteSpace(lighting))
                    sb.Append(", ");
                if(!string.IsNullOrWhiteSpace(lighting))
                    sb.Append(lighting.ToLower());
                sb.Append(". ");
            }

            // Camera
            string cam = GetValue(tokens, "Camera");
            string lens = GetValue(tokens, "Lens");
            string comp = GetValue(tokens, "Composition");
            if(!string.IsNullOrWhiteSpace(cam) || !string.IsNullOrWhiteSpace(lens)) {
                sb.Append("Shot with a ");
                if(!string.IsNullOrWhiteSpace(cam))
                    sb.Append(cam.ToLower());
                if(!string.IsNullOrWhiteSpace(cam) && !string.IsNullOrWhiteSpace(lens))
                    sb.Append(", ");
                if(!string.IsNullOrWhiteSpace(lens))
                    sb.Append(lens.ToLower());
                sb.Append(". ");
            }
            // Composition is added on its own even without camera or lens, and is not lowercased.
            if(!string.IsNullOrWhiteSpace(comp))
                sb.Append($"{comp}. ");

            // Color + render style
            string palette = GetValue(tokens, "ColorPalette");
            if(!string.IsNullOrWhiteSpace(palette))
                sb.Append($"Color palette: {palette.ToLower()}. ");

            string render = GetValue(tokens, "RenderStyle");
            string detail = GetValue(tokens, "DetailLevel");
            // Example: RenderStyle "Photoreal" with DetailLevel "High Detail" gives "Rendered as
            // photoreal with high detail. ". A detail level without a render style is appended as
            // written.
            if(!string.IsNullOrWhiteSpace(render))
                sb.Append($"Rendered as {render.ToLower()}" +
                          (!string.IsNullOrWhiteSpace(detail) ? $" with {detail.ToLower()}" : "") + ". ");
            else if(!string.IsNullOrWhiteSpace(detail))
                sb.Append($"{detail}. ");

            // Environment details
            string people = GetValue(tokens, "PeoplePresence");
            string vegetation = GetValue(tokens, "Vegetation");
            if(!string.IsNullOrWhiteSpace(people))
                sb.Append($"{people}. ");
            if(!string.IsNullOrWhiteSpace(vegetation))
                sb.Append($"Vegetation: {vegetation.ToLower()}. ");

            // Custom text, positive tokens only, kept as written
            string custom = JoinCategory(Positive(tokens), "Custom", ", ");
            if(!string.IsNullOrWhiteSpace(custom))
                sb.Append($"{custom}. ");

            // Quality baseline — always appended last
            sb.Append(string.Join(", ", PromptDefaults.FluxQuality));
            sb.Append(".");

            return sb.ToString().Trim();
        }

        public string BuildNegative(List<PromptToken> tokens) {
            // Category is ignored: every token flagged Negative contributes its value, in input
            // order, joined by ". ". With none, the result is an empty string.
            return string.Join(". ", tokens.FindAll(t => t.Negative).ConvertAll(t => t.Value));
        }
    }
}
