/*
 * Follows the same pattern as BuildingTypeComponent: a PromptDropdownComponent subclass that
 * supplies captions, tier, id, icon, the "Subject" category key and the Subjects options.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using DorteTor.PromptsGenerator.Image.Data;
using DorteTor.PromptsGenerator.Base;
using static DorteTor.Properties.Resources;

namespace DorteTor.PromptsGenerator.Image.Components
{
    public class SubjectComponent : PromptDropdownComponent
    {
        public SubjectComponent()
            : base("Subject", "Subject", "Main image subject.") { }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        public override Guid ComponentGuid =>
            new Guid("BBBBBBBB-BBBB-BBBB-BBBB-BBBBBBBBBBBB");

        protected override Bitmap Icon => DorteTor.Properties.Resources.SubjectComponent;

        protected override string PromptCategory => "Subject";

        /// <summary>
        /// Copies Subjects.Values in order on each read into a fresh list, so index 0 is
        /// "Architectural Exterior" and edits to the copy stay local.
        /// </summary>
        protected override System.Collections.Generic.List<string> Values =>
            new System.Collections.Generic.List<string>(Subjects.Values);
    }
}
