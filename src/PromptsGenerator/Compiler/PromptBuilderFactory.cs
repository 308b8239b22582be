/*
 * Maps a PromptModel value to a new builder instance on every call. Flux and FluxKrea share the
 * Flux builder, and LTXV and LTXV2 share the LTXV builder.
 */
using DorteTor.PromptsGenerator.Core;

namespace DorteTor.PromptsGenerator.Compiler
{
    public static class PromptBuilderFactory {
        public static IPromptBuilder Create(PromptModel model) {
            switch(model) {
                case PromptModel.SD15: return new SD15PromptBuilder();
                case PromptModel.SDXL: return new SDXLPromptBuilder();
                case PromptModel.Flux: return new FluxPromptBuilder();
                case PromptModel.FluxKrea: return new FluxPromptBuilder();
                case PromptModel.FluxKontext: return new FluxKontextPromptBuilder();
                case PromptModel.QwenImageEdit: return new QwenPromptBuilder();
                case PromptModel.ZImageTurbo: return new TurboPromptBuilder();
                case PromptModel.WAN22: return new WANPromptBuilder();
                case PromptModel.LTXV: return new LTXVPromptBuilder();
                case PromptModel.LTXV2: return new LTXVPromptBuilder();
                // Any value not listed, such as an integer cast from outside the enum, falls back
                // to the SDXL builder.
                default: return new SDXLPromptBuilder();
            }
        }
    }
}
