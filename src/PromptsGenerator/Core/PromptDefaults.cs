/*
 * Holds fixed prompt text: two one-sentence suffixes and six phrase lists of quality terms, one
 * each for LTXV, SDXL, SD1.5, Flux, Lightning/Turbo and video. Nothing here is computed; every
 * value is set once when the class is first used. The lists are arrays exposed as IReadOnlyList so
 * callers see them read-only and can read their length and index them.
 */
using System.Collections.Generic;

namespace DorteTor.PromptsGenerator.Core
{
    /// <summary>
    /// Universal SDXL-family prompt constants shared across all downstream PromptsGenerator components.
    /// </summary>
    public static class PromptDefaults
    {
        /// <summary>
        /// Flux Kontext suffix: a complete sentence, ending in a period, meant to be appended after
        /// the other prompt text.
        /// </summary>
        public const string FluxKontextSuffix = "The scene emphasizes architectural storytelling, contextual realism, atmospheric integration, material consistency, and believable spatial relationships.";

        /// <summary>
        /// Qwen suffix: also a full sentence with its own period, so it can be appended without
        /// further punctuation.
        /// </summary>
        public const string QwenSuffix = "Preserve realistic architectural proportions and material consistency.";

        // ── LTXV optimised quality pack ────────────────────────────────────
        public static readonly IReadOnlyList<string> LTXVQuality = new[]
        {
            "strong frame-to-frame consistency",
            "coherent environmental behavior",
            "stable camera movement",
            "consistent material appearance",
            "realistic transitions",
            "cinematic temporal continuity throughout the video sequence"
        };

        // ── SDXL-optimised quality pack ────────────────────────────────────
        public static readonly IReadOnlyList<string> SDXLQuality = new[]
        {
            "masterpiece", "best quality", "ultra detailed",
            "4k", "architectural photography",
            "professional lighting", "global illumination", "sharp focus"
        };

        // ── SD1.5-optimised quality pack ───────────────────────────────────
        public static readonly IReadOnlyList<string> SD15Quality = new[]
        {
            "masterpiece", "best quality", "highly detailed", "8k", "ultra realistic",
            "sharp focus", "cinematic lighting", "professional photography",
            "canon eos r5", "ray tracing"
        };

        // ── Flux-optimised quality pack ─────────────────────────────────────
        public static readonly IReadOnlyList<string> FluxQuality = new[]
        {
            "highly realistic architectural visualization",
            "balanced composition",
            "realistic proportions",
            "clean geometry",
            "spatial depth",
            "professional rendering quality"
        };

        // ── Flux Dev Lightning / Turbo ──────────────────────────────────────
        public static readonly IReadOnlyList<string> TurboQuality = new[]
        {
            "high quality", "sharp focus"
        };

        // ── Universal video temporal quality pack ──────────────────────────
        public static readonly IReadOnlyList<string> VideoQuality = new[]
        {
            "stable temporal consistency", "smooth motion", "coherent lighting",
            "cinematic realism", "realistic environmental animation",
            "stable architectural geometry"
        };
    }
}
