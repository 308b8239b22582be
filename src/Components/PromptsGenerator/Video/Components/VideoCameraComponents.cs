/*
 * Defines four Grasshopper dropdown components for video prompts. Each is a thin subclass of
 * PromptDropdownComponent: it passes a display name, nickname and description to the base
 * constructor and overrides a category string and a list of option strings. One component copies
 * its options from CameraMotions.Values, and the others list theirs inline. The base class
 * receives both kinds through the same Values property. Every component uses the quarternary
 * exposure, so they sit together in the fourth group of their toolbar panel.
 */
using Grasshopper.Kernel;
using System.Collections.Generic;
using DorteTor.PromptsGenerator.Base;
using DorteTor.PromptsGenerator.Video.Data;

namespace DorteTor.Components.PromptsGenerator.Video.Components
{
    public class CameraMotionComponent : PromptDropdownComponent
    {
        public CameraMotionComponent() : base(
            "Camera Motion",
            "CamMotion",
            "Type of camera movement for video."
        ) { }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        /// <summary>
        /// Grasshopper stores this GUID in saved documents to find the component again. It must
        /// stay unchanged and distinct from other components, or existing definitions lose their
        /// instances.
        /// </summary>
        public override System.Guid ComponentGuid => new System.Guid("C1111111-1111-1111-1111-111111111111");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.CameraMotionComponent;

        /// <summary>
        /// Category key handed to the base class alongside the options; each component in this file
        /// uses a different key.
        /// </summary>
        protected override string PromptCategory => "CameraMotion";
        /// <summary>
        /// Copies CameraMotions.Values into a new list on every read, so changes made to the
        /// returned list do not reach the shared collection.
        /// </summary>
        protected override List<string> Values => new List<string>(CameraMotions.Values);
    }

    public class MotionIntensityComponent : PromptDropdownComponent
    {
        public MotionIntensityComponent() : base(
            "Motion Intensity",
            "Motion",
            "Camera motion speed and energy level."
        ) { }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        public override System.Guid ComponentGuid => new System.Guid("D1111111-2222-3333-4444-555555555555");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.MotionIntensityComponent;
        protected override string PromptCategory => "MotionIntensity";
        /// <summary>
        /// An inline list built anew on each access; the order written here is the order in which
        /// the options are passed to the base class.
        /// </summary>
        protected override List<string> Values => new List<string>
        {
            "Static", "Very Slow Motion", "Slow Cinematic Motion", "Medium Motion", "Fast Motion",
            "Dynamic Action Motion", "Aggressive Camera Movement", "Smooth Floating Motion",
            "Organic Motion", "Handheld Motion"
        };
    }

    public class CameraPathComponent : PromptDropdownComponent
    {
        public CameraPathComponent() : base(
            "Camera Path",
            "CamPath",
            "Spatial trajectory of camera movement."
        ) { }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        public override System.Guid ComponentGuid => new System.Guid("D6666666-7777-8888-9999-AAAAAAAAAAAA");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.CameraPathComponent;
        protected override string PromptCategory => "CameraPath";
        protected override List<string> Values => new List<string>
        {
            "Orbit Around Subject", "Fly Through Corridor", "Vertical Ascend", "Descending Shot",
            "Forward Push In", "Pull Back Shot", "Circular Motion", "Diagonal Motion",
            "Side Tracking Shot", "Reveal Shot", "Interior Walkthrough", "FPV Flight",
            "Spiral Ascend", "Sweeping Arc"
        };
    }

    public class SubjectMotionComponent : PromptDropdownComponent
    {
        public SubjectMotionComponent() : base(
            "Subject Motion",
            "SubMotion",
            "Motion of subjects within the scene."
        ) { }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;
        public override System.Guid ComponentGuid => new System.Guid("D5555555-6666-7777-8888-999999999999");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.SubjectMotionComponent;
        protected override string PromptCategory => "SubjectMotion";
        protected override List<string> Values => new List<string>
        {
            "Static Architecture", "People Walking", "Vehicles Moving", "Flying Birds",
            "Flowing Water", "Wind Movement", "Animated Facade", "Crowd Motion",
            "Kinetic Architecture", "Ocean Waves", "Floating Particles", "Rain Motion",
            "Trees Swaying", "Falling Leaves", "Rising Steam"
        };
    }
}
