/*
 * Collects the settings for a ComfyUI SDXL base-plus-refiner workflow with up to two union
 * ControlNets and serialises them into one indented JSON string. SolveInstance reads every
 * registered input into a local by its exact name, then copies the values into a dictionary under
 * snake_case keys. Several keys are conditional. LoRA strengths appear only alongside their LoRA.
 * ControlNet type, strength and end percent appear only when that ControlNet's model filename is
 * non-blank. The preprocessor keys are decided separately from the models. Seed -1 is swapped for
 * a random value on each solve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using Grasshopper.Kernel;

namespace DorteTor.Components.ImageToImage
{
    /// <summary>
    /// Holds no fields, so all output comes from the current solve's inputs.
    /// </summary>
    public class SdxlWorkflowParams : GH_Component
    {
        public SdxlWorkflowParams() : base(
            name: "SDXL ITI Parameters",
            nickname: "SDXL ITI Params",
            description: "Adjust ComfyUI SDXL dual-checkpoint ControlNet workflow parameters",
            category: "DorteTor",
            subCategory: "ImageToImage")
        { }

        /// <summary>
        /// Puts the component in the secondary exposure band of its ImageToImage panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            // Registration order sets the input indices. Index 0, Positive Prompt, is the one
            // input the loop below leaves required.
            p.AddTextParameter("Positive Prompt",    "Positive",   "Positive text prompt",     GH_ParamAccess.item, "");
            p.AddTextParameter("Negative Prompt",    "Negative",   "Negative text prompt",     GH_ParamAccess.item, "");
            p.AddTextParameter("Base Checkpoint",    "Base",       "SDXL base checkpoint filename", GH_ParamAccess.item, "");
            p.AddTextParameter("Refiner Checkpoint", "Refiner",    "SDXL refiner checkpoint filename", GH_ParamAccess.item, "");
            p.AddTextParameter("Base LoRA",          "LoRABase",   "LoRA for the base model (empty = skip)",            GH_ParamAccess.item, "");
            p.AddNumberParameter("Base LoRA Strength", "LoRABaseStr", "Base LoRA model strength",                       GH_ParamAccess.item, 1.0);
            p.AddTextParameter("Refiner LoRA",       "LoRARef",    "LoRA for the refiner model (empty = skip)",         GH_ParamAccess.item, "");
            p.AddNumberParameter("Refiner LoRA Strength","LoRARefStr","Refiner LoRA model strength",                   GH_ParamAccess.item, 1.0);
            p.AddTextParameter("Input Image",        "Img",        "Path to input/control image", GH_ParamAccess.item, "");
            p.AddTextParameter("Output Path",        "Out",        "Output filename prefix",      GH_ParamAccess.item, "");
            p.AddIntegerParameter("Seed",            "Seed",       "Random seed (-1 = random)",   GH_ParamAccess.item, -1);
            p.AddIntegerParameter("Steps",           "Steps",      "Total sampling steps",        GH_ParamAccess.item, 25);
            p.AddNumberParameter("CFG",              "CFG",        "CFG scale",                   GH_ParamAccess.item, 8.0);
            p.AddTextParameter("Sampler",            "Sampler",    "Sampler name",                GH_ParamAccess.item, "euler");
            p.AddTextParameter("Scheduler",          "Scheduler",  "Scheduler name",              GH_ParamAccess.item, "normal");
            // Passed through as an integer with no check against Steps. For example, Refiner Start
            // Step 30 with Steps 25 reaches the JSON unchanged.
            p.AddIntegerParameter("Refiner Start Step", "RefStart", "Step at which the refiner takes over\n(= end_at_step for BASE, start_at_step for REFINER)", GH_ParamAccess.item, 20);
            p.AddTextParameter("ControlNet Model",    "CN",         "ControlNet (Union) model filename",          GH_ParamAccess.item, "");
            p.AddTextParameter("Union CN Type",       "CNType",     "SetUnionControlNetType type (e.g. depth, canny)", GH_ParamAccess.item, "depth");
            p.AddTextParameter("ControlNet Pre",      "CNPre",      "AIO preprocessor name",                      GH_ParamAccess.item, "none");
            p.AddNumberParameter("ControlNet Strength", "CNStr",    "ControlNet strength (applied to both samplers)", GH_ParamAccess.item, 1.0);
            p.AddNumberParameter("ControlNet End %",  "CNEnd",      "ControlNet end_percent (0.0 – 1.0)",         GH_ParamAccess.item, 1.0);
            p.AddTextParameter("ControlNet Model 2",    "CN 2",         "ControlNet 2 (Union) model filename",          GH_ParamAccess.item, "");
            p.AddTextParameter("Union CN Type 2",       "CNType 2",     "SetUnionControlNetType 2 type (e.g. depth, canny)", GH_ParamAccess.item, "depth");
            // Because this default is non-blank, controlnet_preprocessor_2 is emitted even when no
            // second ControlNet model is set.
            p.AddTextParameter("ControlNet Pre 2",      "CNPre 2",      "AIO preprocessor name 2",                      GH_ParamAccess.item, "DepthAnythingPreprocessor");
            p.AddNumberParameter("ControlNet Strength 2", "CNStr 2",    "ControlNet strength 2",                  GH_ParamAccess.item, 0.8);
            p.AddNumberParameter("ControlNet End % 2",  "CNEnd 2",      "ControlNet end_percent 2 (0.0 – 1.0)",         GH_ParamAccess.item, 0.8);

            // The loop starts at 1, so every input after Positive Prompt is marked optional.
            for (int i = 1; i < p.ParamCount; i++)
                p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "Serialised parameter dictionary", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Built fresh on each solve; its keys are the JSON property names, for example
            // cfg_scale for the CFG input.
            var result = new Dictionary<string, object>();

            string positive = "", negative = "";
            DA.GetData("Positive Prompt", ref positive);
            DA.GetData("Negative Prompt", ref negative);

            string baseCkpt = "", refCkpt = "";
            DA.GetData("Base Checkpoint",    ref baseCkpt);
            DA.GetData("Refiner Checkpoint", ref refCkpt);

            // The strength local is used only if the LoRA name turns out non-blank.
            string baseLora = ""; double baseLoraStr = 1.0;
            DA.GetData("Base LoRA",           ref baseLora);
            DA.GetData("Base LoRA Strength",  ref baseLoraStr);

            string refLora = ""; double refLoraStr = 1.0;
            DA.GetData("Refiner LoRA",            ref refLora);
            DA.GetData("Refiner LoRA Strength",   ref refLoraStr);

            string inputImage = "", outputPath = "";
            DA.GetData("Input Image",  ref inputImage);
            DA.GetData("Output Path",  ref outputPath);

            // If GetData finds no item, each local keeps the value it is initialised with here.
            int seed = -1; int steps = 25; double cfg = 8.0;
            string sampler = "", scheduler = "";
            DA.GetData("Seed",      ref seed);
            DA.GetData("Steps",     ref steps);
            DA.GetData("CFG",       ref cfg);
            DA.GetData("Sampler",   ref sampler);
            DA.GetData("Scheduler", ref scheduler);

            // Emitted unconditionally, even when no refiner checkpoint is given.
            int refinerStart = 20;
            DA.GetData("Refiner Start Step", ref refinerStart);

            string cn = "", cnType = "", cnPre = "";
            double cnStr = 0.8, cnEnd = 0.8;
            DA.GetData("ControlNet Model",    ref cn);
            DA.GetData("Union CN Type",       ref cnType);
            DA.GetData("ControlNet Pre",      ref cnPre);
            DA.GetData("ControlNet Strength", ref cnStr);
            DA.GetData("ControlNet End %",    ref cnEnd);

            string cn2 = "", cnType2 = "", cnPre2 = "";
            double cnStr2 = 0.8, cnEnd2 = 0.8;
            DA.GetData("ControlNet Model 2",    ref cn2);
            DA.GetData("Union CN Type 2",       ref cnType2);
            DA.GetData("ControlNet Pre 2",      ref cnPre2);
            DA.GetData("ControlNet Strength 2", ref cnStr2);
            DA.GetData("ControlNet End % 2",    ref cnEnd2);

            // Prompts and checkpoint names are written only when they contain non-whitespace text,
            // so blank inputs produce no key rather than an empty string.
            if (!string.IsNullOrWhiteSpace(positive))  result["positive_prompt"]    = positive;
            if (!string.IsNullOrWhiteSpace(negative))  result["negative_prompt"]    = negative;
            if (!string.IsNullOrWhiteSpace(baseCkpt))  result["checkpoint"]         = baseCkpt;
            if (!string.IsNullOrWhiteSpace(refCkpt))   result["checkpoint_refiner"] = refCkpt;

            // The LoRA name and its strength travel together, so a strength given without a LoRA
            // name is discarded.
            if (!string.IsNullOrWhiteSpace(baseLora))
            {
                result["lora"]          = baseLora;
                result["lora_strength"] = baseLoraStr;
            }
            // The refiner LoRA follows the same pairing, with its own keys.
            if (!string.IsNullOrWhiteSpace(refLora))
            {
                result["lora_refiner"]          = refLora;
                result["lora_refiner_strength"] = refLoraStr;
            }

            if (!string.IsNullOrWhiteSpace(inputImage))  result["input_image"]   = inputImage;
            if (!string.IsNullOrWhiteSpace(outputPath))  result["output_path"]   = outputPath;
            // -1 becomes Random.Shared.Next(), a non-negative int below int.MaxValue. Any other
            // value, including other negatives, is written unchanged.
            result["seed"]               = seed == -1 ? Random.Shared.Next() : seed;
            result["steps"]              = steps;
            result["cfg_scale"]          = cfg;
            result["sampler"]            = sampler;
            result["scheduler"]          = scheduler;
            result["refiner_start_step"] = refinerStart;

            // The model filename gates the whole group. The union type is copied as it stands and
            // can be an empty string if that input yielded nothing.
            if (!string.IsNullOrWhiteSpace(cn))
            {
                result["controlnet_model"]        = cn;
                result["controlnet_union_type"]   = cnType;
                result["controlnet_strength"]     = cnStr;
                result["controlnet_end_percent"]  = cnEnd;
            }

            // This check is independent of the model. With the registered default "none",
            // controlnet_preprocessor is present even when controlnet_model is absent.
            if (!string.IsNullOrWhiteSpace(cnPre))
                result["controlnet_preprocessor"] = cnPre;

            // The second ControlNet uses the same gating, writing keys with a _2 suffix.
            if (!string.IsNullOrWhiteSpace(cn2))
            {
                result["controlnet_model_2"]        = cn2;
                result["controlnet_union_type_2"]   = cnType2;
                result["controlnet_strength_2"]     = cnStr2;
                result["controlnet_end_percent_2"]  = cnEnd2;
            }

            // The registered default DepthAnythingPreprocessor is non-blank, so this key appears
            // unless the input is cleared or set to whitespace.
            if (!string.IsNullOrWhiteSpace(cnPre2))
                result["controlnet_preprocessor_2"] = cnPre2;

            // Values serialise by their runtime types, so integers stay JSON integers and doubles
            // stay JSON numbers. The output is indented.
            DA.SetData("JSON Params", JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Grasshopper identifies saved instances by this GUID, so changing it breaks the link from
        /// existing definitions to this class.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1F3C847-9D2E-4B61-8E05-C3D7F2A04E16");

        protected override Bitmap Icon => Properties.Resources.SDXLWorkflowParams;
    }
}
