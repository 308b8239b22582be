/*
 * Declares four more video prompt dropdowns, for production style, mood, editing rhythm and post
 * effects. Each supplies a category key and an options list to PromptDropdownComponent. Clip style
 * and mood list their options inline, while rhythm and effects copy theirs from the shared
 * Rhythms.Values and Effects.Values collections. Every Values property is expression-bodied, so a
 * fresh list is produced on every read.
 */
using Grasshopper.Kernel;
using System.Collections.Generic;
using DorteTor.PromptsGenerator.Base;
using DorteTor.PromptsGenerator.Video.Data;

namespace DorteTor.Components.PromptsGenerator.Video.Components
{
    public class ClipStyleComponent : PromptDropdownComponent
    {
        public ClipStyleComponent() : base(
            "Clip Style",
            "ClipStyle",
            "Overall video production style."
        ) { }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        /// <summary>
        /// Fixed identifier that Grasshopper uses to match saved instances with this class;
        /// changing it orphans clip style components in existing documents.
        /// </summary>
        public override System.Guid ComponentGuid => new System.Guid("D2222222-3333-4444-5555-666666666666");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.ClipStyleComponent;
        protected override string PromptCategory => "ClipStyle";
        /// <summary>
        /// Twelve inline options; because they live only here, editing them affects no other
        /// component.
        /// </summary>
        protected override List<string> Values => new List<string>
        {
            "Cinematic", "Documentary", "Architectural Film", "Drone Footage",
            "Commercial Advertisement", "Experimental Film", "Sci Fi Sequence",
            "Luxury Brand Style", "Minimal Film", "Music Video Style",
            "Fashion Editorial", "Hyper Realistic"
        };
    }

    public class TemporalMoodComponent : PromptDropdownComponent
    {
        public TemporalMoodComponent() : base(
            "Temporal Mood",
            "TempMood",
            "Emotional tone of the video sequence."
        ) { }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        public override System.Guid ComponentGuid => new System.Guid("D3333333-4444-5555-6666-777777777777");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.TemporalMoodComponent;
        protected override string PromptCategory => "TemporalMood";
        protected override List<string> Values => new List<string>
        {
            "Peaceful", "Energetic", "Suspenseful", "Dreamlike", "Meditative",
            "Emotional", "Epic", "Dark Atmospheric", "Elegant", "Futuristic",
            "Mystical", "Slow Contemplative", "Triumphant", "Melancholic", "Playful"
        };
    }

    public class SceneRhythmComponent : PromptDropdownComponent
    {
        public SceneRhythmComponent() : base(
            "Scene Rhythm",
            "Rhythm",
            "Editing pace and shot rhythm."
        ) { }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        public override System.Guid ComponentGuid => new System.Guid("D4444444-5555-6666-7777-888888888888");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.SceneRhythmComponent;
        protected override string PromptCategory => "SceneRhythm";
        /// <summary>
        /// Options come from Rhythms.Values, copied into a new list so that edits to the returned
        /// list stay local, while later changes to the shared data show up on the next read.
        /// </summary>
        protected override List<string> Values => new List<string>(Rhythms.Values);
    }

    public class CinematicEffectComponent : PromptDropdownComponent
    {
        public CinematicEffectComponent() : base(
            "Cinematic Effect",
            "CineFX",
            "Post-processing and cinematic effects."
        ) { }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        public override System.Guid ComponentGuid => new System.Guid("D7777777-8888-9999-AAAA-BBBBBBBBBBBB");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.CinematicEffectComponent;
        protected override string PromptCategory => "CinematicEffect";
        /// <summary>
        /// Effects.Values is copied at each access, so this dropdown follows whatever that
        /// collection holds at the time it is read.
        /// </summary>
        protected override List<string> Values => new List<string>(Effects.Values);
    }
}
