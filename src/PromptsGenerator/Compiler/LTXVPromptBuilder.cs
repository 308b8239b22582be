/*
 * Produces the WAN builder's prompt followed by the LTXV quality terms from PromptDefaults,
 * comma-joined and ending with a period. The negative prompt joins every negative-flagged token's
 * value with ". ".
 */
using DorteTor.PromptsGenerator.Core;
using System;
using System.Collections.Generic;
using System.Text;

namespace DorteTor.PromptsGenerator.Compiler
{
    public class LTXVPromptBuilder : IPromptBuilder {
        readonly WANPromptBuilder _wan = new WANPromptBuilder();
        public string Build(List<PromptToken> tokens) {
            var sb = new StringBuilder();
            sb.Append(_wan.Build(tokens));
            sb.Append(" ");

            sb.Append(string.Join(", ", PromptDefaults.LTXVQuality));
            sb.Append(".");

            return sb.ToString().Trim();
        }
        public string BuildNegative(List<PromptToken> tokens) {
            return string.Join(". ", tokens.FindAll(t => t.Negative).ConvertAll(t => t.Value));
        }
    }
}
