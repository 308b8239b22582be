/*
 * Builds a comma-separated keyword prompt. Positive tokens come in sorted order, each weighted
 * with parentheses unless its weight is exactly 1.0, followed by the SD15Quality defaults.
 * BuildNegative joins the negative-flagged values in input order and adds no defaults.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DorteTor.PromptsGenerator.Core;

namespace DorteTor.PromptsGenerator.Compiler
{
    public class SD15PromptBuilder : IPromptBuilder
    {
        public string Build(List<PromptToken> tokens)
        {
            tokens = PromptSorting.Sort(tokens);

            // Positive tokens
            var items = tokens
                .Where(t => !t.Negative)
                .Select(t => FormatWeighted(t))
                .ToList();

            // Append SD1.5 quality defaults
            items.AddRange(PromptDefaults.SD15Quality);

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

        private static string FormatWeighted(PromptToken token)
        {
            // Only an exact 1.0 stays bare. A weight of 1.5 gives "(brick:1.50)", and 0.999 gives
            // "(brick:1.00)" after rounding. Invariant culture keeps the decimal point a dot on
            // any system locale.
            if (token.Weight == 1.0)
                return token.Value;

            // SD1.5 uses the classic parenthesis weighting format: (keyword:1.50)
            return "(" + token.Value + ":" + token.Weight.ToString("0.00", CultureInfo.InvariantCulture) + ")";
        }
    }
}
