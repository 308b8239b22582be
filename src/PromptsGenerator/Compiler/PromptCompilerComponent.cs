/*
 * Grasshopper component that compiles wired prompt tokens into text. SolveInstance keeps only the
 * inputs that carry a token and reads the model integer. It then asks PromptBuilderFactory for the
 * matching builder and writes that builder's positive and negative prompts together with the model
 * name. A fresh builder is created on each solve, so nothing is shared between runs.
 */
using DorteTor.PromptsGenerator.Core;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DorteTor.PromptsGenerator.Compiler
{
    public class PromptCompilerComponent : GH_Component {
        public PromptCompilerComponent()
            : base("Build Prompt", "Build",
                   "Assemble Prompt Tokens into a model-ready prompt string.",
                   "DorteTor", "PromptsGenerator") {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        public override Guid ComponentGuid => new Guid("D1111111-1111-1111-1111-111111111111");

        protected override void RegisterInputParams(GH_InputParamManager pManager) {
            // Generic list access lets any data be wired in; items that are not prompt tokens are
            // filtered out in SolveInstance.
            pManager.AddGenericParameter("Tokens", "T", "Prompt Tokens to compile.", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Model", "M", "AI model selection.", GH_ParamAccess.item, (int)PromptModel.SDXL);

            // Inject named values into the nipple — no extra component required
            var param = Params.Input[1] as Param_Integer;
            param.AddNamedValue("SD15", (int)PromptModel.SD15);
            param.AddNamedValue("SDXL", (int)PromptModel.SDXL);
            param.AddNamedValue("Flux", (int)PromptModel.Flux);
            param.AddNamedValue("FluxKrea", (int)PromptModel.FluxKrea);
            param.AddNamedValue("FluxKontext", (int)PromptModel.FluxKontext);
            param.AddNamedValue("Qwen", (int)PromptModel.QwenImageEdit);
            param.AddNamedValue("ZTurbo", (int)PromptModel.ZImageTurbo);
            param.AddNamedValue("WAN", (int)PromptModel.WAN22);
            param.AddNamedValue("LTXV", (int)PromptModel.LTXV);
            param.AddNamedValue("LTXV2", (int)PromptModel.LTXV2);

            // Optional lets the component solve with the SDXL default when nothing is wired to
            // Model.
            param.Optional = true;
            param.MutableNickName = false;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) {
            pManager.AddTextParameter("Positive Prompt", "P", "Compiled positive prompt string.", GH_ParamAccess.item);
            pManager.AddTextParameter("Negative Prompt", "N", "Compiled negative prompt string.", GH_ParamAccess.item);
            pManager.AddTextParameter("Model", "M", "Active model name.", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA) {
            var inputs = new List<object>();
            if(!DA.GetDataList(0, inputs)) return;

            var tokens = new List<PromptToken>();
            foreach(var obj in inputs) {
                // Only PromptTokenGoo items holding a token are kept; anything else wired in is
                // skipped without a message.
                if(obj is PromptTokenGoo goo && goo.Value != null)
                    tokens.Add(goo.Value);
            }

            if(tokens.Count == 0) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid tokens received.");
                return;
            }

            // Pre-set to SDXL, so a missing or unreadable Model input leaves this default in
            // place.
            int modelInt = (int)PromptModel.SDXL;
            DA.GetData(1, ref modelInt);
            // The cast is not range-checked. An input of 42 gets the SDXL builder through the
            // factory's default case, while the Model output reports "42".
            var model = (PromptModel)modelInt;

            var builder = PromptBuilderFactory.Create(model);
            string positive = builder.Build(tokens);
            string negative = builder.BuildNegative(tokens);

            DA.SetData(0, positive);
            DA.SetData(1, negative);
            DA.SetData(2, model.ToString());
        }
        protected override Bitmap Icon => Properties.Resources.CompilePromptComponent; // 24x24
    }
}
