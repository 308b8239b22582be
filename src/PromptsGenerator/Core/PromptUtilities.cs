using System.Collections.Generic;
using System.Linq;

namespace DorteTor.PromptsGenerator.Core
{
    /// <summary>
    /// Shared helpers for all PromptsGenerator components — keeps category-lookup
    /// boilerplate out of every SolveInstance.
    /// </summary>
    public static class PromptUtilities
    {
        /// <summary>First token matching a category, or empty string if not found.</summary>
        public static string GetValue(List<PromptToken> tokens, string category) {
            // An empty string rather than null lets builders test with IsNullOrWhiteSpace and skip
            // missing categories uniformly.
            return tokens.FirstOrDefault(t => t.Category == category)?.Value ?? string.Empty;
        }

        /// <summary>All token values matching a category.</summary>
        public static List<string> GetValues(List<PromptToken> tokens, string category) {
            // Preserves input order, so the sort applied beforehand decides the sequence of joined
            // values.
            return tokens.Where(t => t.Category == category).Select(t => t.Value).ToList();
        }

        /// <summary>Joined string of all token values in a category.</summary>
        public static string JoinCategory(List<PromptToken> tokens, string category, string separator = ", ") {
            // No matches give an empty string, because joining an empty list yields "".
            return string.Join(separator, GetValues(tokens, category));
        }

        /// <summary>
        /// Same filter as the PromptExtensions version; both return new lists and leave the input
        /// unchanged.
        /// </summary>
        public static List<PromptToken> Positive(List<PromptToken> tokens) {
            return tokens.Where(t => !t.Negative).ToList();
        }

        public static List<PromptToken> Negative(List<PromptToken> tokens) {
            return tokens.Where(t => t.Negative).ToList();
        }

        public static bool HasCategory(List<PromptToken> tokens, string category) {
            return tokens.Any(t => t.Category == category);
        }
    }
}
