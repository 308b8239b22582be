/*
 * Builds a short keyword prompt from the first twelve positive token values after sorting, with
 * weights dropped, followed by the TurboQuality defaults. BuildNegative joins the negative values
 * in input order.
 */
using System.Collections.Generic;
using System.Linq;
using DorteTor.PromptsGenerator.Core;

namespace DorteTor.PromptsGenerator.Compiler
{
    public class TurboPromptBuilder : IPromptBuilder
    {
        /// <summary>
        /// The cap is applied after sorting and counts only token values, not the quality defaults.
        /// With 15 positive tokens, the last 3 in sorted order are dropped.
        /// </summary>
        private const int MaxTokens = 12;

        public string Build(List<PromptToken> tokens)
        {
            tokens = PromptSorting.Sort(tokens);

            var items = tokens
                .Where(t => !t.Negative)
                .Take(MaxTokens)  // Hard cap on positive tokens
                .Select(t => t.Value)
                .ToList();

            // Append Turbo quality defaults
            items.AddRange(PromptDefaults.TurboQuality);

            return string.Join(", ", items);
        }

        public string BuildNegative(List<PromptToken> tokens)
        {
            var negativeItems = tokens
                .Where(t => t.Negative)
                .Select(t => t.Value)
                .ToList();

            return string.Join(", ", negativeItems);
        }
    }
}
