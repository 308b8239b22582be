/*
 * Same scheme as the SD1.5 builder: sorted positive tokens as comma-separated keywords, weighted
 * in parentheses unless the weight is exactly 1.0, then the SDXLQuality defaults. BuildNegative
 * joins the negative-flagged values in input order with no defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorteTor.PromptsGenerator.Core;

namespace DorteTor.PromptsGenerator.Compiler
{
    public class SDXLPromptBuilder : IPromptBuilder
    {
        public string Build(List<PromptToken> tokens)
        {
            tokens = PromptSorting.Sort(tokens);

            // Filter out negatives for the positive prompt
            var items = tokens
                .Where(t => !t.Negative)
                .Select(t => FormatWeighted(t))
                .ToList();

            // Add SDXL quality defaults
            items.AddRange(PromptDefaults.SDXLQuality);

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
            if (token.Weight == 1.0)
                return token.Value;

            // Invariant formatting keeps a dot decimal separator on any locale. For example,
            // weight 0.8 gives "(glass:0.80)".
            return FormattableString.Invariant($"({token.Value}:{token.Weight:0.00})");
        }
    }
}
