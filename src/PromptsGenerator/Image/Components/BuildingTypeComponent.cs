/*
 * Defines a dropdown prompt component that inherits its behaviour from PromptDropdownComponent and
 * overrides only the captions, ribbon tier, id, icon, category key and the option list drawn from
 * BuildingTypes.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using DorteTor.PromptsGenerator.Base;
using DorteTor.PromptsGenerator.Image.Data;
using static DorteTor.Properties.Resources;

namespace DorteTor.PromptsGenerator.Image.Components
{
    public class BuildingTypeComponent : PromptDropdownComponent
    {
        public BuildingTypeComponent()
            : base(
                "Building Type",
                "BuildingType",
                "Architectural building typology."
            )
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        public override Guid ComponentGuid =>
            new Guid("B1111111-1111-1111-1111-111111111111");

        protected override Bitmap Icon => DorteTor.Properties.Resources.BuildingTypeComponent;

        protected override string PromptCategory => "BuildingType";

        /// <summary>
        /// A new List is copied from BuildingTypes.Values on every read, so a caller that edits it
        /// never alters the shared static list.
        /// </summary>
        protected override System.Collections.Generic.List<string> Values =>
            new System.Collections.Generic.List<string>(BuildingTypes.Values);
    }
}
