/*
 * Builds a video prompt. It starts with FluxPromptBuilder's output for the same sorted tokens,
 * then adds motion and clip sentences, each only when its category has a value. It ends with the
 * VideoQuality terms joined by commas and closed with a period. BuildNegative joins negative
 * values with ". " rather than the ", " used by the other builders.
 */
using System.Collections.Generic;
using System.Text;
using DorteTor.PromptsGenerator.Core;

namespace DorteTor.PromptsGenerator.Compiler
{
    public class WANPromptBuilder : IPromptBuilder
    {
        /// <summary>
        /// One instance is kept and reused for every Build call.
        /// </summary>
        private readonly FluxPromptBuilder _flux = new FluxPromptBuilder();

        public string Build(List<PromptToken> tokens)
        {
            tokens = PromptSorting.Sort(tokens);

            StringBuilder sb = new StringBuilder();

            // Keep previous scene description
            sb.Append(_flux.Build(tokens));
            // The space separates the scene text from the first motion sentence, or from the
            // quality list when no motion category is set.
            sb.Append(" ");

            // =========================
            // Video Motion
            // =========================

            string motion = PromptUtilities.GetValue(tokens, "CameraMotion");
            if (!string.IsNullOrWhiteSpace(motion))
                sb.Append($"The camera performs a {motion.ToLower()}. ");

            string intensity =
                PromptUtilities.GetValue(tokens, "MotionIntensity");
            if (!string.IsNullOrWhiteSpace(intensity))
                sb.Append($"Motion intensity is {intensity.ToLower()}. ");

            string path =
                PromptUtilities.GetValue(tokens, "CameraPath");
            if (!string.IsNullOrWhiteSpace(path))
                sb.Append($"The motion path follows a {path.ToLower()}. ");

            string subjectMotion =
                PromptUtilities.GetValue(tokens, "SubjectMotion");
            if (!string.IsNullOrWhiteSpace(subjectMotion))
                sb.Append($"Scene activity includes {subjectMotion.ToLower()}. ");

            string rhythm =
                PromptUtilities.GetValue(tokens, "SceneRhythm");
            if (!string.IsNullOrWhiteSpace(rhythm))
                sb.Append($"The sequence maintains a {rhythm.ToLower()}. ");

            string mood =
                PromptUtilities.GetValue(tokens, "TemporalMood");
            if (!string.IsNullOrWhiteSpace(mood))
                sb.Append($"The overall mood is {mood.ToLower()}. ");

            string clipStyle =
                PromptUtilities.GetValue(tokens, "ClipStyle");
            if (!string.IsNullOrWhiteSpace(clipStyle))
                sb.Append($"Clip style: {clipStyle.ToLower()}. ");

            // Multiple cinematic effects are joined first and then lowercased as one string, e.g.
            // "Lens Flare, Film Grain" becomes "lens flare, film grain".
            string effects =
                PromptUtilities.JoinCategory(
                    tokens,
                    "CinematicEffect",
                    ", ");
            if (!string.IsNullOrWhiteSpace(effects))
                sb.Append($"Visual cinematic effects include {effects.ToLower()}. ");

            string transition =
                PromptUtilities.GetValue(tokens, "Transition");
            if (!string.IsNullOrWhiteSpace(transition))
                sb.Append($"Scene transition: {transition.ToLower()}. ");

            string duration =
                PromptUtilities.GetValue(tokens, "Duration");
            if (!string.IsNullOrWhiteSpace(duration))
                sb.Append($"Clip duration: {duration.ToLower()}. ");

            // Quality suffix
            sb.Append(string.Join(", ", PromptDefaults.VideoQuality));
            // The period closes the quality list. Trim then removes any outer whitespace left
            // over.
            sb.Append(".");

            return sb.ToString().Trim();
        }
        public string BuildNegative(List<PromptToken> tokens)
        {
            // FindAll and ConvertAll keep the input order, so negatives are not sorted here.
            return string.Join(". ",
                tokens.FindAll(t => t.Negative)
                      .ConvertAll(t => t.Value));
        }
    }
}
