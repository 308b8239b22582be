/*
 * Gathers the settings of a single-checkpoint image workflow with up to two ControlNet stages and
 * outputs them as indented JSON text. RegisterInputParams defines twenty-five inputs, and
 * SolveInstance reads them back by index 0 to 24 into locals, copies them into a dictionary and
 * serialises it. Sampling values are always written, and plain text values only when non-blank.
 * The LoRA and each ControlNet group are written as a block, keyed on whether their model file
 * name is non-blank, while each preprocessor name is checked on its own, outside its group's
 * block.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Grasshopper.Kernel;
using DorteTor.Properties;

namespace DorteTor.Components.ImageToImage
{
    /// <summary>
    /// Parameter component for the SDXL ControlNet Single Checkpoint LoRA workflow.
    /// </summary>
    public class SdxlWorkflowParamsSimple : GH_Component
    {
        public SdxlWorkflowParamsSimple()
            : base(
                name:        "SDXL Simple ITI Parameters",
                nickname:    "SDXL Simple ITI Params",
                description: "Adjust ComfyUI SDXL single checkpoint ControlNet workflow parameters",
                category:    "DorteTor",
                subCategory: "ImageToImage")
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            // ── Core prompts ─────────────────────────────────────────
            p.AddTextParameter("Positive Prompt",        "Positive", "Positive text prompt",          GH_ParamAccess.item,  "");
            p.AddTextParameter("Negative Prompt",        "Negative", "Negative text prompt",          GH_ParamAccess.item,  "");

            // ── Single checkpoint + LoRA ──────────────────────────────
            p.AddTextParameter("Checkpoint",             "Ckpt",     "SDXL checkpoint filename",      GH_ParamAccess.item,  "");
            p.AddTextParameter("LoRA",                   "LoRA",     "LoRA filename (leave empty to skip LoRA)", GH_ParamAccess.item, "");
            p.AddNumberParameter("LoRA Strength Model",  "LoRAStr",  "LoRA model strength",           GH_ParamAccess.item,  0.8);
            p.AddNumberParameter("LoRA Strength CLIP",   "LoRACLIP", "LoRA CLIP strength",            GH_ParamAccess.item,  0.8);

            // ── Input / output ────────────────────────────────────────
            p.AddTextParameter("Input Image",            "Img",      "Path to input/control image",   GH_ParamAccess.item,  "");
            p.AddTextParameter("Output Path",            "Out",      "Output filename prefix",        GH_ParamAccess.item,  "");
            // This value is written unconditionally as resize_longer_side; 1024 is both the input
            // default and the initial value of the local.
            p.AddIntegerParameter("Resize Longer Side",  "Resize",   "JWImageResizeByLongerSide target size (px)", GH_ParamAccess.item, 1024);

            // ── Sampling ──────────────────────────────────────────────
            p.AddIntegerParameter("Seed",                "Seed",     "Random seed (-1 = random)",     GH_ParamAccess.item,  -1);
            p.AddIntegerParameter("Steps",               "Steps",    "Sampling steps",                GH_ParamAccess.item,  25);
            p.AddNumberParameter("CFG",                  "CFG",      "CFG scale",                     GH_ParamAccess.item,  7.0);
            p.AddTextParameter("Sampler",                "Sampler",  "Sampler name",                  GH_ParamAccess.item,  "dpmpp_2m");
            p.AddTextParameter("Scheduler",              "Scheduler","Scheduler name",                GH_ParamAccess.item,  "karras");
            // The value goes into denoise exactly as given; SolveInstance applies no clamping.
            p.AddNumberParameter("Denoise",              "Denoise",  "Denoising strength (0.0 – 1.0)",GH_ParamAccess.item, 1.0);

            // ── ControlNet ────────────────────────────────────────────
            p.AddTextParameter("ControlNet Model",       "CN",       "ControlNet (Union) model filename",       GH_ParamAccess.item, "");
            p.AddTextParameter("Union CN Type",          "CNType",   "SetUnionControlNetType type (e.g. depth, canny)", GH_ParamAccess.item, "depth");
            p.AddTextParameter("ControlNet Pre",         "CNPre",    "AIO preprocessor name",                   GH_ParamAccess.item, "DepthAnythingPreprocessor");
            p.AddNumberParameter("ControlNet Strength",  "CNStr",    "ControlNet strength",                     GH_ParamAccess.item, 0.8);
            p.AddNumberParameter("ControlNet End %",     "CNEnd",    "ControlNet end_percent (0.0 – 1.0)",      GH_ParamAccess.item, 0.8);

            // ── ControlNet 2 ──────────────────────────────────────────
            p.AddTextParameter("ControlNet Model 2",     "CN 2",     "ControlNet 2 (Union) model filename",     GH_ParamAccess.item, "");
            // The second group mirrors the first, with a _2 suffix on every key; its inputs sit at
            // indices 20 to 24, five after the first group's.
            p.AddTextParameter("Union CN Type 2",        "CNType 2", "SetUnionControlNetType 2 type (e.g. depth, canny)", GH_ParamAccess.item, "depth");
            p.AddTextParameter("ControlNet Pre 2",       "CNPre 2",  "AIO preprocessor name 2",                 GH_ParamAccess.item, "DepthAnythingPreprocessor");
            p.AddNumberParameter("ControlNet Strength 2","CNStr 2",  "ControlNet strength 2",                   GH_ParamAccess.item, 0.8);
            p.AddNumberParameter("ControlNet End % 2",   "CNEnd 2",  "ControlNet end_percent 2 (0.0 – 1.0)",    GH_ParamAccess.item, 0.8);

            // Make all params except the positive prompt optional
            for (int i = 1; i < p.ParamCount; i++)
                p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "Serialised parameter dictionary", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Values are boxed as object so that strings, ints, doubles and bools keep their own
            // JSON types when serialised.
            var dict = new Dictionary<string, object>();

            // ── Locals ────────────────────────────────────────────────
            string positivePrompt      = "";
            // Numeric locals start at the same values as the registered defaults, but text locals
            // start blank and take their defaults only through GetData.
            string negativePrompt      = "";
            string checkpoint          = "";
            string lora                = "";
            double loraStrength        = 0.8;
            double loraStrengthClip    = 0.8;
            string inputImage          = "";
            string outputPath          = "";
            int    resizeLongerSide    = 1024;
            int    seed                = -1;
            int    steps               = 25;
            double cfgScale            = 7.0;
            string sampler             = "";
            string scheduler           = "";
            double denoise             = 1.0;

            string controlnetModel           = "";
            string controlnetUnionType       = "";
            string controlnetPreprocessor    = "";
            double controlnetStrength        = 0.8;
            double controlnetEndPercent      = 0.8;

            string controlnetModel2          = "";
            string controlnetUnionType2      = "";
            string controlnetPreprocessor2   = "";
            double controlnetStrength2       = 0.8;
            double controlnetEndPercent2     = 0.8;

            // ── GetData ───────────────────────────────────────────────
            DA.GetData(0,  ref positivePrompt);
            // Each index must match the position used in RegisterInputParams: 0–1 are the prompts,
            // 2–5 the checkpoint and LoRA, 6–8 the image, output and resize, 9–14 sampling, 15–19
            // the first ControlNet and 20–24 the second.
            DA.GetData(1,  ref negativePrompt);
            DA.GetData(2,  ref checkpoint);
            DA.GetData(3,  ref lora);
            DA.GetData(4,  ref loraStrength);
            DA.GetData(5,  ref loraStrengthClip);
            DA.GetData(6,  ref inputImage);
            DA.GetData(7,  ref outputPath);
            DA.GetData(8,  ref resizeLongerSide);
            DA.GetData(9,  ref seed);
            DA.GetData(10, ref steps);
            DA.GetData(11, ref cfgScale);
            DA.GetData(12, ref sampler);
            DA.GetData(13, ref scheduler);
            DA.GetData(14, ref denoise);

            DA.GetData(15, ref controlnetModel);
            DA.GetData(16, ref controlnetUnionType);
            DA.GetData(17, ref controlnetPreprocessor);
            DA.GetData(18, ref controlnetStrength);
            DA.GetData(19, ref controlnetEndPercent);

            DA.GetData(20, ref controlnetModel2);
            DA.GetData(21, ref controlnetUnionType2);
            DA.GetData(22, ref controlnetPreprocessor2);
            DA.GetData(23, ref controlnetStrength2);
            DA.GetData(24, ref controlnetEndPercent2);

            // ── Populate dict ─────────────────────────────────────────
            if (!string.IsNullOrWhiteSpace(positivePrompt))            dict["positive_prompt"]      = positivePrompt;
            if (!string.IsNullOrWhiteSpace(negativePrompt))            dict["negative_prompt"]      = negativePrompt;
            if (!string.IsNullOrWhiteSpace(checkpoint))                dict["checkpoint"]           = checkpoint;
            // LoRA strengths are tied to the LoRA name. With LoRA set to a file and strength 0.6,
            // the output gains lora, lora_strength 0.6 and the default lora_strength_clip 0.8;
            // with a blank name, none of the three appears.
            if (!string.IsNullOrWhiteSpace(lora))
            {
                dict["lora"]              = lora;
                dict["lora_strength"]     = loraStrength;
                dict["lora_strength_clip"]= loraStrengthClip;
            }
            if (!string.IsNullOrWhiteSpace(inputImage))                dict["input_image"]          = inputImage;
            if (!string.IsNullOrWhiteSpace(outputPath))                dict["output_path"]          = outputPath;

            // These sampling keys are written on every solve whatever the inputs, with sampler and
            // scheduler included even if blank.
            dict["resize_longer_side"]                                 = resizeLongerSide;
            // A seed of -1 is swapped for Random.Shared.Next(), a non-negative int, so each solve
            // with -1 yields a new seed; every other value passes through unchanged.
            dict["seed"]                                               = seed == -1 ? Random.Shared.Next() : seed;
            dict["steps"]                                              = steps;
            dict["cfg_scale"]                                          = cfgScale;
            dict["sampler"]                                            = sampler;
            dict["scheduler"]                                          = scheduler;
            dict["denoise"]                                            = denoise;

            // The first ControlNet's type, strength and end percent are written only when the
            // model name is non-blank, so an unused ControlNet contributes no settings besides its
            // preprocessor.
            if (!string.IsNullOrWhiteSpace(controlnetModel))
            {
                dict["controlnet_model"]          = controlnetModel;
                dict["controlnet_union_type"]     = controlnetUnionType;
                dict["controlnet_strength"]       = controlnetStrength;
                dict["controlnet_end_percent"]    = controlnetEndPercent;
            }
            // The preprocessor is checked independently of the model. With the default
            // preprocessor name and a blank model, the output has controlnet_preprocessor but no
            // controlnet_model.
            if (!string.IsNullOrWhiteSpace(controlnetPreprocessor))    dict["controlnet_preprocessor"]    = controlnetPreprocessor;

            // The same rule applies to the second group with its _2 keys, so both groups, either
            // one or neither can be present.
            if (!string.IsNullOrWhiteSpace(controlnetModel2))
            {
                dict["controlnet_model_2"]        = controlnetModel2;
                dict["controlnet_union_type_2"]   = controlnetUnionType2;
                dict["controlnet_strength_2"]     = controlnetStrength2;
                dict["controlnet_end_percent_2"]  = controlnetEndPercent2;
            }
            if (!string.IsNullOrWhiteSpace(controlnetPreprocessor2))   dict["controlnet_preprocessor_2"]  = controlnetPreprocessor2;

            // ── Serialise ─────────────────────────────────────────────
            var json = JsonSerializer.Serialize(dict, new JsonSerializerOptions { WriteIndented = true });
            // For example, a prompt and checkpoint with all other inputs at their defaults give
            // positive_prompt, checkpoint, resize_longer_side 1024, a random seed, steps 25,
            // cfg_scale, sampler dpmpp_2m, scheduler karras, denoise and both preprocessor keys,
            // but no LoRA or ControlNet model keys.
            DA.SetData(0, json);
        }

        /// <summary>
        /// Grasshopper uses this GUID to find the component type in saved documents, so it must not
        /// change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{920119B9-06DD-495A-9E57-245D6D929E0C}");
        protected override System.Drawing.Bitmap Icon => Resources.SDXLWorkflowParams;
    }
}
