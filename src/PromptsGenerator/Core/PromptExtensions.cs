/*
 * Extension-method forms of the token list queries: filtering by category or polarity, removing
 * duplicate values, sorting, and joining values into comma-separated or sentence-style text.
 */
using System.Collections.Generic;
using System.Linq;

namespace DorteTor.PromptsGenerator.Core
{
    /// <summary>
    /// Fluent helpers so components have one clean place to query a grasshopper list of tokens.
    /// </summary>
    public static class PromptExtensions
    {
        public static List<PromptToken> ByCategory(this List<PromptToken> tokens, string category) {
            return tokens.Where(t => t.Category == category).ToList();
        }

        public static List<PromptToken> Positive(this List<PromptToken> tokens) {
            return tokens.Where(t => !t.Negative).ToList();
        }

        public static List<PromptToken> Negative(this List<PromptToken> tokens) {
            return tokens.Where(t => t.Negative).ToList();
        }

        /// <summary>Removes duplicates by value (case-insensitive), keeping the first occurrence.</summary>
        public static List<PromptToken> Deduplicated(this List<PromptToken> tokens) {
            // The key is trimmed and lowercased, so "Brick" and " brick " collapse to the first
            // one. GroupBy keeps groups in first-seen order, and a null Value makes Trim throw.
            return tokens
                .GroupBy(t => t.Value.Trim().ToLowerInvariant())
                .Select(g => g.First())
                .ToList();
        }

        public static string ToPromptString(this List<PromptToken> tokens) {
            return string.Join(", ", tokens.Select(t => t.Value));
        }

        /// <summary>
        /// The ". " separator suits sentence-style prompts, unlike the comma form above.
        /// </summary>
        public static string ToParagraph(this List<PromptToken> tokens) {
            return string.Join(". ", tokens.Select(t => t.Value));
        }

        public static List<PromptToken> Sorted(this List<PromptToken> tokens) {
            return PromptSorting.Sort(tokens);
        }
    }
}
