/*
 * Provides architectural style labels as one ordered static list, grouped by emoji heading
 * comments that exist only in source.
 */
using System.Collections.Generic;

namespace DorteTor.PromptsGenerator.Image.Data
{
    public static class Styles
    {
        /// <summary>
        /// Holds 58 labels: 28 contemporary, 10 cultural, 10 classical and 10 experimental, so
        /// index 0 is "Parametric" and index 57 is "Experimental Pavilion Style". Small spelling
        /// differences matter to string equality, such as "Neo Futurism" without a hyphen beside
        /// "Neo-Brutalism" with one, and "Brutalist" and "Neo-Brutalism" are separate options.
        /// "Metaverse Architecture" also appears in BuildingTypes. The readonly field cannot be
        /// reassigned after its initializer runs.
        /// </summary>
        public static readonly IReadOnlyList<string> Values = new[]
        {
            // 🌍 Contemporary & Modern Movements
            "Parametric",
            "Minimalist",
            "Brutalist",
            "Futuristic",
            "Organic",
            "Neo Futurism",
            "High Tech",
            "Deconstructivism",
            "Japanese Minimalism",
            "Industrial",
            "Contemporary",
            "Scandinavian",
            "Biophilic",
            "Cyberpunk",
            "Art Deco",
            "Gothic Revival",
            "Mediterranean",
            "Tropical Modern",
            "Mid-Century Modern",
            "Postmodern",
            "Modernist",
            "International Style",
            "Adaptive Reuse",
            "Smart Building Design",
            "Sustainable Architecture",
            "Eco-Tech",
            "Digital Fabrication",
            "Generative Design",

            // 🌐 Global Cultural Traditions
            "Arabic-Islamic",
            "Moorish",
            "Persian Traditional",
            "Chinese Classical",
            "Japanese Traditional",
            "Indian Vernacular",
            "African Tribal",
            "Latin American Modernism",
            "Nordic Classicism",
            "Russian Constructivism",

            // 🏛 Classical European Styles
            "Baroque",
            "Renaissance",
            "Romanesque",
            "Neoclassical",
            "Victorian",
            "Edwardian",
            "Colonial",
            "Prairie School",
            "Arts and Crafts",
            "Bauhaus",

            // 🧬 Futuristic & Experimental Fusions
            "Metaverse Architecture",
            "Virtual Minimalism",
            "Augmented Reality Overlay",
            "Algorithmic Expressionism",
            "Surrealist Interiors",
            "Sci-Fi Futurism",
            "Steampunk",
            "Neo-Brutalism",
            "Post-Digital",
            "Experimental Pavilion Style"
        };
    }
}
