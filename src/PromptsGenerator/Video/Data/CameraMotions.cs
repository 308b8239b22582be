/*
 * Lists 14 camera-motion labels for video prompts in one ordered static list, from "Slow Orbit" at
 * index 0 to "Tilt Down" at index 13.
 */
using System.Collections.Generic;

namespace DorteTor.PromptsGenerator.Video.Data
{
    public static class CameraMotions
    {
        /// <summary>
        /// Includes "Static Shot" as a no-movement option.
        /// </summary>
        public static readonly IReadOnlyList<string> Values = new[]
        {
            "Slow Orbit",
            "Drone Flythrough",
            "Forward Tracking Shot",
            "Cinematic Dolly",
            "Handheld Motion",
            "Static Shot",
            "Crane Shot",
            "FPV Motion",
            "Slow Zoom In",
            "Slow Zoom Out",
            "Parallax Motion",
            "Whip Pan",
            "Tilt Up",
            "Tilt Down"
        };
    }
}
