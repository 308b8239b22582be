/*
 * Grasshopper parameter type that stores PromptTokenGoo items, so tokens can be placed and
 * persisted on the canvas like native data.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DorteTor.PromptsGenerator.Core
{
    public class PromptTokenParam : GH_PersistentParam<PromptTokenGoo>
    {
        public PromptTokenParam()
            : base("Prompt Token", "Token",
                   "A single AI prompt token carrying category, value, weight and polarity.",
                   "DorteTor", "PromptsGenerator")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        /// <summary>
        /// Fixed identity Grasshopper uses to match this parameter in saved documents; changing it
        /// means saved files no longer resolve to this type.
        /// </summary>
        public override Guid ComponentGuid => new Guid("AA111111-2222-3333-4444-555555555555");

        /// <summary>
        /// Both prompts return cancel, so values cannot be set by picking from the parameter's menu
        /// and must arrive through wires.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref PromptTokenGoo value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<PromptTokenGoo> values) => GH_GetterResult.cancel;

        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.PromptToken;
    }
}
