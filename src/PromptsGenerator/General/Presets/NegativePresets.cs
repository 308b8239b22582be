/*
 * Looks up the negative-prompt text for a named preset. Map pairs each preset name with a
 * comma-separated list of terms, GetPrompt reads from Map, and Names repeats the sixteen keys in
 * their declaration order.
 */
using System.Collections.Generic;

namespace DorteTor.PromptsGenerator.General.Presets
{
    public static class NegativePresets
    {
        /// <summary>
        /// Keys use the default string comparer, so lookups are ordinal and case-sensitive. A
        /// duplicate key in this initializer would throw on Add when the class is first
        /// initialized.
        /// </summary>
        private static readonly Dictionary<string, string> Map = new Dictionary<string, string>
        {
            { "No People",               "people, human, person, crowd, pedestrians" },
            { "No Vegetation",           "trees, plants, grass, bushes, flowers, forest" },
            { "No Cartoon",              "cartoon, anime, illustration, comic, stylized, cel shading" },
            { "Photorealistic",          "cartoon, painting, low poly, sketch, illustration, abstract" },
            { "Architectural Cleanliness","messy geometry, clutter, chaotic composition, bad proportions" },
            { "No Text",                 "text, typography, letters, captions, logo" },
            { "No Watermark",            "watermark, signature, branding" },
            { "Stable Geometry",         "warped geometry, broken structure, melted building, distorted perspective" },
            { "No Blur",                 "motion blur, blurry image, soft focus, out of focus" },
            { "No Distortion",           "fisheye distortion, warped lines, stretched geometry" },
            { "No Noise",                "image noise, grain, compression artifacts" },
            { "No Low Quality",          "low quality, low resolution, pixelated, artifacts" },
            { "No Oversaturation",       "oversaturated colors, excessive contrast" },
            { "No Unrealistic Materials","plastic materials, fake reflections, unrealistic textures" },
            { "No Floating Objects",     "floating furniture, floating geometry, levitating objects" },
            { "Video Stability",         "flickering, unstable frames, temporal inconsistency, jitter" },
        };

        /// <summary>
        /// An unknown name returns an empty string instead of throwing. A null name, however, makes
        /// Dictionary.TryGetValue throw ArgumentNullException.
        /// </summary>
        public static string GetPrompt(string presetName)
        {
            return Map.TryGetValue(presetName, out var v) ? v : string.Empty;
        }

        /// <summary>
        /// Kept separate from Map because enumerating a Dictionary does not promise any order; this
        /// array fixes the listing order. It must list exactly Map's keys for every entry to
        /// resolve in GetPrompt.
        /// </summary>
        public static readonly IReadOnlyList<string> Names = new[]
        {
            "No People", "No Vegetation", "No Cartoon", "Photorealistic",
            "Architectural Cleanliness", "No Text", "No Watermark", "Stable Geometry",
            "No Blur", "No Distortion", "No Noise", "No Low Quality",
            "No Oversaturation", "No Unrealistic Materials", "No Floating Objects", "Video Stability"
        };
    }
}
