/*
 * Supplies lighting-condition labels as one flat, ordered static list; the dashed heading comments
 * group them in source only and leave no trace in the data.
 */
using System.Collections.Generic;

namespace DorteTor.PromptsGenerator.Image.Data
{
    public static class LightingData
    {
        /// <summary>
        /// Holds 50 labels, from index 0 "Golden Hour" to index 49 "Light Painting Effect", in
        /// groups of 10 natural, 10 artificial, 12 cinematic, 8 technical and 10 experimental.
        /// "Lens Flare Effect" here is a different string from "Lens Flare" in the video Effects
        /// list, so the two never compare equal. The field cannot be reassigned, and its
        /// IReadOnlyList type gives readers no members that change it.
        /// </summary>
        public static readonly IReadOnlyList<string> Values = new[]
        {
            // --- Natural Lighting ---
            "Golden Hour",
            "Blue Hour",
            "Overcast Lighting",
            "Natural Skylight",
            "Direct Sunlight",
            "Diffuse Daylight",
            "Moonlight",
            "Twilight Glow",
            "Sunset Lighting",
            "Sunrise Lighting",

            // --- Artificial Lighting ---
            "Studio Lighting",
            "HDRI Lighting",
            "Spotlight Illumination",
            "Track Lighting",
            "Pendant Lighting",
            "Recessed Ceiling Lighting",
            "Floor Lamp Glow",
            "Chandelier Lighting",
            "Stage Lighting",
            "Exhibition Lighting",

            // --- Cinematic / Artistic ---
            "Cinematic Lighting",
            "Neon Lighting",
            "Dramatic Side Lighting",
            "Backlit Silhouette",
            "High Contrast Lighting",
            "Low-Key Lighting",
            "Film Noir Lighting",
            "Color Gel Lighting",
            "Shadow Play",
            "Lens Flare Effect",
            "Volumetric Lighting",
            "Soft Diffused Lighting",

            // --- Technical / Rendering ---
            "Ambient Occlusion",
            "Global Illumination",
            "Ray-Traced Lighting",
            "Caustics Simulation",
            "Subsurface Scattering",
            "Bounce Light Simulation",
            "Indirect Illumination",
            "Photometric Lighting",

            // --- Experimental / Parametric ---
            "Interactive Light Installation",
            "Dynamic LED Lighting",
            "Projection Mapping",
            "Bioluminescent Glow",
            "Fiber Optic Lighting",
            "Holographic Lighting",
            "Virtual Reality Lighting",
            "Augmented Reality Glow",
            "Generative Light Patterns",
            "Light Painting Effect"
        };
    }
}
