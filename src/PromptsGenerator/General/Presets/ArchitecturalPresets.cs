/*
 * Turns a named architectural preset into a ready-made list of prompt tokens, each pairing a
 * category with a value. Build sends the preset name through a string switch to a hard-coded list.
 * Names holds the same fifteen names in the same order as the case labels, so a caller can offer
 * Names as choices and pass the chosen string back to Build. No state is kept between calls, and
 * every call allocates a new list, so a caller can edit one result without changing the next.
 */
using System.Collections.Generic;
using DorteTor.PromptsGenerator.Core;

namespace DorteTor.PromptsGenerator.General.Presets
{
    public static class ArchitecturalPresets
    {
        /// <summary>
        /// Matching is exact and case-sensitive, so "luxury villa" or a name with a trailing space
        /// falls to default and returns an empty list rather than throwing. A null name also
        /// reaches default, because a C# string switch with no case null sends null there. Tokens
        /// come back in the order written below. A category can appear more than once, as Material
        /// often does, and because the result is a list and not a keyed map, every entry is kept.
        /// </summary>
        public static List<PromptToken> Build(string presetName)
        {
            switch (presetName)
            {
                // Six tokens, one per category. The Subject value "Architectural Exterior" also
                // opens Luxury Villa, Brutalist Monument, Desert Oasis, Modern Skyscraper and
                // Tropical Resort.
                case "Cinematic Architecture":
                    return new List<PromptToken>
                    {
                        T("Subject",      "Architectural Exterior"),
                        T("Mood",         "Cinematic"),
                        T("Lighting",     "Golden Hour"),
                        T("RenderStyle",  "Photorealistic"),
                        T("Camera",       "Wide Angle"),
                        T("Composition",  "Cinematic Framing"),
                    };

                // Concrete and then Wood are two separate Material tokens side by side, which
                // gives seven tokens in all.
                case "Minimal Interior":
                    return new List<PromptToken>
                    {
                        T("Subject",      "Interior Space"),
                        T("Style",        "Minimalist"),
                        T("Material",     "Concrete"),
                        T("Material",     "Wood"),
                        T("Lighting",     "Soft Diffused Lighting"),
                        T("Mood",         "Peaceful"),
                        T("RenderStyle",  "Architectural Visualization"),
                    };

                // Sci-Fi Megastructure has eight tokens, with Titanium before Glass as its two
                // Material entries. Its RenderStyle "Sci Fi Concept Art" is also used by
                // Futuristic Transit Hub.
                case "Sci-Fi Megastructure":
                    return new List<PromptToken>
                    {
                        T("Subject",      "Parametric Structure"),
                        T("Style",        "Neo Futurism"),
                        T("Material",     "Titanium"),
                        T("Material",     "Glass"),
                        T("Lighting",     "Neon Lighting"),
                        T("Environment",  "Futuristic City"),
                        T("Mood",         "Experimental"),
                        T("RenderStyle",  "Sci Fi Concept Art"),
                    };

                // Adds a BuildingType token next to Subject, so this preset has nine tokens:
                // Subject, BuildingType, Style, two Materials, Lighting, Environment, Mood and
                // RenderStyle.
                case "Luxury Villa":
                    return new List<PromptToken>
                    {
                        T("Subject",      "Architectural Exterior"),
                        T("BuildingType", "Villa"),
                        T("Style",        "Contemporary"),
                        T("Material",     "Marble"),
                        T("Material",     "Glass"),
                        T("Lighting",     "Golden Hour"),
                        T("Environment",  "Waterfront"),
                        T("Mood",         "Luxury"),
                        T("RenderStyle",  "Photorealistic"),
                    };

                // "Parametric" appears twice, once in the BuildingType value and once as the Style
                // value. These are different categories, so neither token replaces the other. This
                // is the only preset with a DetailLevel token.
                case "Parametric Pavilion":
                    return new List<PromptToken>
                    {
                        T("Subject",      "Conceptual Pavilion"),
                        T("BuildingType", "Parametric Pavilion"),
                        T("Style",        "Parametric"),
                        T("Material",     "Steel"),
                        T("Material",     "Translucent Composite"),
                        T("Lighting",     "HDRI Lighting"),
                        T("RenderStyle",  "Architectural Visualization"),
                        T("DetailLevel",  "Ultra Detailed"),
                    };

                // Weather "Overcast" and Lighting "Overcast Lighting" are separate tokens in
                // separate categories, and both are kept.
                case "Brutalist Monument":
                    return new List<PromptToken>
                    {
                        T("Subject",            "Architectural Exterior"),
                        T("Style",              "Brutalist"),
                        T("Material",           "Concrete"),
                        T("Weather",            "Overcast"),
                        T("Lighting",           "Overcast Lighting"),
                        T("Mood",               "Dark"),
                        T("RenderStyle",        "Photorealistic"),
                        T("Composition",        "Symmetrical Composition"),
                    };

                // Eight tokens, with Wood and Stone as materials and a Vegetation token, "Japanese
                // Garden".
                case "Japanese Zen Interior":
                    return new List<PromptToken>
                    {
                        T("Subject",      "Interior Space"),
                        T("Style",        "Japanese Minimalism"),
                        T("Material",     "Wood"),
                        T("Material",     "Stone"),
                        T("Lighting",     "Soft Diffused Lighting"),
                        T("Vegetation",   "Japanese Garden"),
                        T("Mood",         "Peaceful"),
                        T("RenderStyle",  "Photorealistic"),
                    };

                // Seven tokens. It includes a PeoplePresence token, "Few People", which is a value
                // also offered by the PeoplePresenceComponent dropdown.
                case "Biophilic Workspace":
                    return new List<PromptToken>
                    {
                        T("Subject",      "Office Interior"),
                        T("Style",        "Biophilic"),
                        T("Material",     "Wood"),
                        T("Vegetation",   "Vertical Greenery"),
                        T("Lighting",     "Soft Diffused Lighting"),
                        T("Mood",         "Peaceful"),
                        T("PeoplePresence","Few People"),
                    };

                // Nine tokens. Stone and Concrete are both kept as Material entries, and Weather
                // "Sunny" sits next to Lighting "Golden Hour".
                case "Desert Oasis":
                    return new List<PromptToken>
                    {
                        T("Subject",        "Architectural Exterior"),
                        T("Style",          "Minimalist"),
                        T("Material",       "Stone"),
                        T("Material",       "Concrete"),
                        T("Environment",    "Minimal Desert Landscape"),
                        T("Lighting",       "Golden Hour"),
                        T("Weather",        "Sunny"),
                        T("Vegetation",     "Desert Plants"),
                        T("Mood",           "Atmospheric"),
                    };

                // Sets both Lighting "Night Lighting" and TimeOfDay "Night", and adds
                // SpatialContext "Urban". That makes nine tokens.
                case "Night Urban Scene":
                    return new List<PromptToken>
                    {
                        T("Subject",      "Urban Plaza"),
                        T("SpatialContext","Urban"),
                        T("Environment",  "Dense Urban Context"),
                        T("Lighting",     "Night Lighting"),
                        T("TimeOfDay",    "Night"),
                        T("Weather",      "Rainy"),
                        T("Mood",         "Cinematic"),
                        T("RenderStyle",  "Cinematic Render"),
                        T("PeoplePresence","People Walking"),
                    };

                // Eight tokens. It lists Glass before Steel, the reverse of the order used in
                // Futuristic Transit Hub.
                case "Modern Skyscraper":
                    return new List<PromptToken>
                    {
                        T("Subject",      "Architectural Exterior"),
                        T("BuildingType", "Skyscraper"),
                        T("Style",        "Contemporary"),
                        T("Material",     "Glass"),
                        T("Material",     "Steel"),
                        T("Lighting",     "Natural Skylight"),
                        T("Mood",         "Corporate"),
                        T("RenderStyle",  "Photorealistic"),
                    };

                // Uses "Courtyard" as a Subject value. The SpatialContext dropdown lists the same
                // word under a different category.
                case "Mediterranean Courtyard":
                    return new List<PromptToken>
                    {
                        T("Subject",     "Courtyard"),
                        T("Style",       "Mediterranean"),
                        T("Material",    "Stone"),
                        T("Material",    "Terracotta"),
                        T("Vegetation",  "Olive Trees"),
                        T("Lighting",    "Golden Hour"),
                        T("Mood",        "Warm"),
                        T("RenderStyle", "Architectural Visualization"),
                    };

                // Three Material tokens in the order Exposed Concrete, Brick, Steel, for nine
                // tokens in total.
                case "Industrial Loft":
                    return new List<PromptToken>
                    {
                        T("Subject",      "Interior Space"),
                        T("BuildingType", "Loft Interior"),
                        T("Style",        "Industrial"),
                        T("Material",     "Exposed Concrete"),
                        T("Material",     "Brick"),
                        T("Material",     "Steel"),
                        T("Lighting",     "Studio Lighting"),
                        T("Mood",         "Urban"),
                        T("RenderStyle",  "Photorealistic"),
                    };

                // The longest list, with eleven tokens including three Material entries (Wood,
                // Bamboo, Glass).
                case "Tropical Resort":
                    return new List<PromptToken>
                    {
                        T("Subject",       "Architectural Exterior"),
                        T("BuildingType",  "Resort"),
                        T("Style",         "Tropical Modern"),
                        T("Material",      "Wood"),
                        T("Material",      "Bamboo"),
                        T("Material",      "Glass"),
                        T("Environment",   "Coastal Landscape"),
                        T("Lighting",      "Sunset Lighting"),
                        T("Vegetation",    "Palm Trees"),
                        T("Mood",          "Relaxed"),
                        T("RenderStyle",   "Photorealistic"),
                    };

                // Three Material tokens (Steel, Glass, Carbon Fiber) and an Environment value
                // shared with Night Urban Scene, for nine tokens.
                case "Futuristic Transit Hub":
                    return new List<PromptToken>
                    {
                        T("Subject",      "Train Station"),
                        T("Style",        "High Tech"),
                        T("Material",     "Steel"),
                        T("Material",     "Glass"),
                        T("Material",     "Carbon Fiber"),
                        T("Lighting",     "Volumetric Lighting"),
                        T("Environment",  "Dense Urban Context"),
                        T("Mood",         "Dynamic"),
                        T("RenderStyle",  "Sci Fi Concept Art"),
                    };

                // Unknown and null names end here with a new empty list rather than null, so
                // callers can iterate the result without a null check.
                default:
                    return new List<PromptToken>();
            }
        }

        /// <summary>
        /// Shorthand that lets each table row read as category, then value. It is used for every
        /// token in this file, so swapping its two arguments would swap every token.
        /// </summary>
        private static PromptToken T(string category, string value) => new PromptToken(category, value);

        /// <summary>
        /// Must stay in step with the case labels in Build, because a name listed here with no
        /// matching case would silently produce an empty list. Typed as IReadOnlyList, so callers
        /// cannot add or remove entries through this reference.
        /// </summary>
        public static readonly IReadOnlyList<string> Names = new[]
        {
            "Cinematic Architecture", "Minimal Interior", "Sci-Fi Megastructure",
            "Luxury Villa", "Parametric Pavilion", "Brutalist Monument",
            "Japanese Zen Interior", "Biophilic Workspace", "Desert Oasis",
            "Night Urban Scene", "Modern Skyscraper", "Mediterranean Courtyard",
            "Industrial Loft", "Tropical Resort", "Futuristic Transit Hub"
        };
    }
}
