/*
 * Maps a named video preset to a new list of camera, motion and film-style prompt tokens, in the
 * same shape as the architectural presets. Build uses a string switch to pick a hard-coded list, T
 * creates each token from a category and a value, and Names lists the eight preset names in case
 * order. No state is kept between calls.
 */
using System.Collections.Generic;
using DorteTor.PromptsGenerator.Core;

namespace DorteTor.PromptsGenerator.General.Presets
{
    public static class VideoPresets
    {
        /// <summary>
        /// Matching is exact and case-sensitive, and null or unknown names fall through to default.
        /// None of the category names used here (CameraMotion, CameraPath, MotionIntensity,
        /// ClipStyle, CinematicEffect, SceneRhythm, TemporalMood, SubjectMotion) appears among the
        /// architectural presets' categories.
        /// </summary>
        public static List<PromptToken> Build(string presetName)
        {
            switch (presetName)
            {
                // CinematicEffect appears twice, Depth Of Field and then Volumetric Fog. Both are
                // kept in that order, which gives eight tokens.
                case "Cinematic Drone Flyover":
                    return new List<PromptToken>
                    {
                        T("CameraMotion",   "Drone Flythrough"),
                        T("CameraPath",     "Fly Through Corridor"),
                        T("MotionIntensity","Slow Cinematic Motion"),
                        T("ClipStyle",      "Drone Footage"),
                        T("CinematicEffect","Depth Of Field"),
                        T("CinematicEffect","Volumetric Fog"),
                        T("SceneRhythm",    "Smooth Flow"),
                        T("TemporalMood",   "Epic"),
                    };

                // Pairs Cinematic Dolly with a Reveal Shot path at Very Slow Motion. It keeps two
                // CinematicEffect entries, Depth Of Field and Soft Shadows, for eight tokens.
                case "Slow Interior Reveal":
                    return new List<PromptToken>
                    {
                        T("CameraMotion",   "Cinematic Dolly"),
                        T("CameraPath",     "Reveal Shot"),
                        T("MotionIntensity","Very Slow Motion"),
                        T("ClipStyle",      "Architectural Film"),
                        T("CinematicEffect","Depth Of Field"),
                        T("CinematicEffect","Soft Shadows"),
                        T("SceneRhythm",    "Long Continuous Shots"),
                        T("TemporalMood",   "Elegant"),
                    };

                // Uses SubjectMotion twice, for vehicles and then people, and combines a Static
                // Shot camera with Fast Motion intensity. It has seven tokens and is the only case
                // here with no CameraPath or CinematicEffect token.
                case "Urban Timelapse":
                    return new List<PromptToken>
                    {
                        T("CameraMotion",   "Static Shot"),
                        T("SubjectMotion",  "Vehicles Moving"),
                        T("SubjectMotion",  "People Walking"),
                        T("MotionIntensity","Fast Motion"),
                        T("ClipStyle",      "Documentary"),
                        T("SceneRhythm",    "Dynamic Sequence"),
                        T("TemporalMood",   "Energetic"),
                    };

                // Slow Orbit and Orbit Around Subject describe the same move in two categories.
                // With a single CinematicEffect, the list has seven tokens.
                case "Architectural Orbit":
                    return new List<PromptToken>
                    {
                        T("CameraMotion",   "Slow Orbit"),
                        T("CameraPath",     "Orbit Around Subject"),
                        T("MotionIntensity","Slow Cinematic Motion"),
                        T("ClipStyle",      "Architectural Film"),
                        T("CinematicEffect","Depth Of Field"),
                        T("SceneRhythm",    "Smooth Flow"),
                        T("TemporalMood",   "Meditative"),
                    };

                // Crane Shot with a Vertical Ascend path at Medium Motion. It has two effects,
                // Bloom and Lens Flare, for eight tokens.
                case "Epic Vertical Ascend":
                    return new List<PromptToken>
                    {
                        T("CameraMotion",   "Crane Shot"),
                        T("CameraPath",     "Vertical Ascend"),
                        T("MotionIntensity","Medium Motion"),
                        T("ClipStyle",      "Cinematic"),
                        T("CinematicEffect","Bloom"),
                        T("CinematicEffect","Lens Flare"),
                        T("SceneRhythm",    "Calm Sequence"),
                        T("TemporalMood",   "Epic"),
                    };

                // Seven tokens, using FPV Motion along an Interior Walkthrough path with Smooth
                // Floating Motion.
                case "FPV Interior Walkthrough":
                    return new List<PromptToken>
                    {
                        T("CameraMotion",   "FPV Motion"),
                        T("CameraPath",     "Interior Walkthrough"),
                        T("MotionIntensity","Smooth Floating Motion"),
                        T("ClipStyle",      "Architectural Film"),
                        T("CinematicEffect","Depth Of Field"),
                        T("SceneRhythm",    "Long Continuous Shots"),
                        T("TemporalMood",   "Elegant"),
                    };

                // The only preset with SceneRhythm "Slow Pace" and TemporalMood "Dark
                // Atmospheric". It has eight tokens.
                case "Atmospheric Night Approach":
                    return new List<PromptToken>
                    {
                        T("CameraMotion",   "Forward Tracking Shot"),
                        T("CameraPath",     "Forward Push In"),
                        T("MotionIntensity","Slow Cinematic Motion"),
                        T("ClipStyle",      "Cinematic"),
                        T("CinematicEffect","Volumetric Fog"),
                        T("CinematicEffect","Light Leaks"),
                        T("SceneRhythm",    "Slow Pace"),
                        T("TemporalMood",   "Dark Atmospheric"),
                    };

                // Shares its CameraMotion and CameraPath values with Slow Interior Reveal, but
                // differs in ClipStyle, in its effects (Bokeh, Bloom) and in SceneRhythm.
                case "Luxury Brand Showcase":
                    return new List<PromptToken>
                    {
                        T("CameraMotion",   "Cinematic Dolly"),
                        T("CameraPath",     "Reveal Shot"),
                        T("MotionIntensity","Slow Cinematic Motion"),
                        T("ClipStyle",      "Luxury Brand Style"),
                        T("CinematicEffect","Bokeh"),
                        T("CinematicEffect","Bloom"),
                        T("SceneRhythm",    "Smooth Flow"),
                        T("TemporalMood",   "Elegant"),
                    };

                // Returns a new empty list, never null, for any name without a case.
                default:
                    return new List<PromptToken>();
            }
        }

        /// <summary>
        /// A private copy of the same helper used by the architectural presets, taking category
        /// first and value second.
        /// </summary>
        private static PromptToken T(string category, string value) => new PromptToken(category, value);

        /// <summary>
        /// Must list exactly the case labels in Build, because any name here without a case would
        /// return an empty list.
        /// </summary>
        public static readonly IReadOnlyList<string> Names = new[]
        {
            "Cinematic Drone Flyover", "Slow Interior Reveal", "Urban Timelapse",
            "Architectural Orbit", "Epic Vertical Ascend", "FPV Interior Walkthrough",
            "Atmospheric Night Approach", "Luxury Brand Showcase"
        };
    }
}
