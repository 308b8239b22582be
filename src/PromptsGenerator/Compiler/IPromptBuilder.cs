/*
 * Contract that turns a list of prompt tokens into one positive prompt string and, separately, one
 * negative prompt string.
 */
using System.Collections.Generic;
using DorteTor.PromptsGenerator.Core;

namespace DorteTor.PromptsGenerator.Compiler
{
    public interface IPromptBuilder
    {
        string Build(List<PromptToken> tokens);
        string BuildNegative(List<PromptToken> tokens);
    }
}
