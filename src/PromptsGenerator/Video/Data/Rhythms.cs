/*
 * Keeps 12 pacing and editing-rhythm labels for video prompts in one ordered static list, from
 * index 0 "Slow Pace" to index 11 "Breathing Rhythm".
 */
using System.Collections.Generic;

namespace DorteTor.PromptsGenerator.Video.Data
{
    public static class Rhythms
    {
        /// <summary>
        /// Mixes speed labels with cut styles such as "Staccato Cuts".
        /// </summary>
        public static readonly IReadOnlyList<string> Values = new[]
        {
            "Slow Pace",
            "Moderate Pace",
            "Fast Pace",
            "Very Fast Editing",
            "Long Continuous Shots",
            "Calm Sequence",
            "Dynamic Sequence",
            "Looping Motion",
            "Rhythmic Camera Cuts",
            "Smooth Flow",
            "Staccato Cuts",
            "Breathing Rhythm"
        };
    }
}
