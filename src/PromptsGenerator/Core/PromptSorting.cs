using System.Collections.Generic;
using System.Linq;

namespace DorteTor.PromptsGenerator.Core
{
    /// <summary>
    /// Stable ordering for prompt components — enforces canonical category priority
    /// so outputs are logically sequenced (subject → style → lighting → composition → quality)
    /// regardless of the order tokens arrived in the Grasshopper list.
    /// </summary>
    public static class PromptSorting
    {
        // Canonical priority — lower number comes first.
        private static readonly string[] Order = {
            "Subject", "SpatialContext", "BuildingType", "Style", "Material",
            "Environment", "Weather", "TimeOfDay", "Lighting", "Camera",
            "Lens", "Composition", "ColorPalette", "Mood", "RenderStyle",
            "DetailLevel", "PeoplePresence", "Vegetation",
            "CameraMotion", "MotionIntensity", "CameraPath",
            "SubjectMotion", "ClipStyle", "TemporalMood",
            "SceneRhythm", "CinematicEffect", "Transition",
            "Duration", "Custom", "Negative"
        };

        /// <summary>
        /// OrderBy is a stable sort, so tokens within one category keep their arrival order, which
        /// decides which token GetValue picks first.
        /// </summary>
        public static List<PromptToken> Sort(List<PromptToken> tokens) {
            return tokens
                .OrderBy(t => {
                    int idx = System.Array.IndexOf(Order, t.Category);
                    // Every unlisted category shares index Order.Length, so unknown categories
                    // land after "Negative" in arrival order.
                    return idx >= 0 ? idx : Order.Length; // unknown categories go last
                })
                .ToList();
        }
    }
}
