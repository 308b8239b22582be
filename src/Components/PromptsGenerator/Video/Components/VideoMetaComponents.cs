/*
 * Holds two video prompt dropdowns, one for scene transitions and one for target clip length, each
 * passing an inline options list and a category key to PromptDropdownComponent.
 */
using Grasshopper.Kernel;
using System.Collections.Generic;
using DorteTor.PromptsGenerator.Base;

namespace DorteTor.Components.PromptsGenerator.Video.Components
{
    public class TransitionComponent : PromptDropdownComponent
    {
        public TransitionComponent() : base(
            "Transition",
            "Transition",
            "Scene-to-scene transition type."
        ) { }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        public override System.Guid ComponentGuid => new System.Guid("C2222222-2222-2222-2222-222222222222");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.TransitionComponent;
        protected override string PromptCategory => "Transition";
        protected override List<string> Values => new List<string>
        {
            "Fade In", "Fade Out", "Match Cut", "Smooth Transition", "Morphing Transition",
            "Hard Cut", "Cinematic Transition", "Cross Dissolve", "Wipe Transition", "Smash Cut"
        };
    }

    public class DurationComponent : PromptDropdownComponent
    {
        public DurationComponent() : base(
            "Duration",
            "Duration",
            "Target clip duration hint for video models."
        ) { }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        /// <summary>
        /// Persisted identifier for this component in saved documents; it must remain unique and
        /// unchanged.
        /// </summary>
        public override System.Guid ComponentGuid => new System.Guid("D8888888-9999-AAAA-BBBB-CCCCCCCCCCCC");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.TimeOfDayComponent;
        protected override string PromptCategory => "Duration";
        /// <summary>
        /// Durations are plain text such as "8 seconds" rather than numbers, so each option carries
        /// its unit. The list steps from 6 to 8 and from 10 to 15, so only these ten values are
        /// offered.
        /// </summary>
        protected override List<string> Values => new List<string>
        {
            "2 seconds", "3 seconds", "4 seconds", "5 seconds", "6 seconds", "8 seconds", "10 seconds", "15 seconds", "20 seconds", "30 seconds"
        };
    }
}
