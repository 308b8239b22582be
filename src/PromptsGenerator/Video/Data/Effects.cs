/*
 * Holds 14 visual-effect labels for video prompts as one ordered static list, from index 0 "Depth
 * Of Field" to index 13 "Vignette".
 */
using System.Collections.Generic;

namespace DorteTor.PromptsGenerator.Video.Data
{
    public static class Effects
    {
        /// <summary>
        /// "Lens Flare" here is a different string from "Lens Flare Effect" in LightingData.
        /// </summary>
        public static readonly IReadOnlyList<string> Values = new[]
        {
            "Depth Of Field",
            "Motion Blur",
            "Lens Flare",
            "Volumetric Fog",
            "Film Grain",
            "Chromatic Aberration",
            "Bokeh",
            "Bloom",
            "Light Leaks",
            "High Dynamic Range",
            "Soft Shadows",
            "Atmospheric Particles",
            "Anamorphic Flare",
            "Vignette"
        };
    }
}
