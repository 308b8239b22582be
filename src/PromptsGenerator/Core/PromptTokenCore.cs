/*
 * Names the categories that prompt tokens are grouped by and the model families a prompt can
 * target. Each category is a string constant whose value spells exactly its own identifier, so
 * category text compares directly against these constants. Because C# inlines const values into
 * the assemblies that use them, changing a value takes effect elsewhere only after those callers
 * are rebuilt.
 */
using System;

namespace DorteTor.PromptsGenerator.Core
{
    /// <summary>All known prompt categories.</summary>
    public static class PromptCategory
    {
        public const string Subject         = "Subject";
        public const string SpatialContext   = "SpatialContext";
        public const string BuildingType     = "BuildingType";
        public const string Style           = "Style";
        public const string Material        = "Material";
        public const string Environment     = "Environment";
        public const string Weather         = "Weather";
        public const string Lighting        = "Lighting";
        public const string TimeOfDay       = "TimeOfDay";
        public const string Mood            = "Mood";
        public const string Camera          = "Camera";
        public const string Lens            = "Lens";
        public const string Composition     = "Composition";
        public const string ColorPalette    = "ColorPalette";
        public const string RenderStyle     = "RenderStyle";
        public const string DetailLevel     = "DetailLevel";
        public const string PeoplePresence  = "PeoplePresence";
        public const string Vegetation      = "Vegetation";

        /// <summary>
        /// A second run of categories starts here, set apart from the first only by the blank line
        /// above. The class has no method that lists all categories, so adding one means adding a
        /// constant and nothing else here.
        /// </summary>
        public const string CameraMotion    = "CameraMotion";
        public const string MotionIntensity = "MotionIntensity";
        public const string CameraPath      = "CameraPath";
        public const string SceneRhythm     = "SceneRhythm";
        public const string CinematicEffect = "CinematicEffect";
        public const string SubjectMotion   = "SubjectMotion";
        public const string ClipStyle       = "ClipStyle";
        public const string TemporalMood    = "TemporalMood";
        public const string Transition      = "Transition";
        public const string Duration        = "Duration";
        /// <summary>
        /// Negative and Custom are ordinary categories like the rest; nothing in this class treats
        /// them differently.
        /// </summary>
        public const string Negative        = "Negative";
        public const string Custom          = "Custom";
    }

    /// <summary>Target model family for prompt generation.</summary>
    public enum PromptModel
    {
        /// <summary>
        /// No member has an explicit value, so SD15 is 0 and each later member is one more, up to
        /// LTXV2 at 9. Inserting or reordering members shifts those numbers and breaks any stored
        /// or compared integer form, while appending at the end keeps existing values.
        /// </summary>
        SD15,
        SDXL,
        Flux,
        FluxKrea,
        FluxKontext,
        QwenImageEdit,
        ZImageTurbo,
        WAN22,
        LTXV,
        LTXV2,
    }
}
