/*
 * Builds the JSON parameter set for a Z-Image Turbo ControlNet workflow in ComfyUI from thirteen
 * Grasshopper inputs. SolveInstance first declares every local with a fallback value, then reads
 * each input by name. It writes model, path and prompt strings only when they are non-blank, and
 * always writes seed, steps, CFG, sampler and scheduler. A preprocessor name is included only when
 * one is supplied. The result is one indented JSON string on the single output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using Grasshopper.Kernel;

namespace DorteTor.Components.ImageToImage
{
    /// <summary>
    /// Holds no fields, so each solve depends only on the current inputs.
    /// </summary>
    public class ZImageTurboWorkflowParams : GH_Component
    {
        public ZImageTurboWorkflowParams() : base(
            name: "Z-Image Turbo ITI Parameters",
            nickname: "ZTurbo ITI Params",
            description: "Adjust ComfyUI Z-Image Turbo ControlNet workflow parameters",
            category: "DorteTor",
            subCategory: "ImageToImage")
        { }

        /// <summary>
        /// Puts the component in the quarternary exposure band of its ImageToImage panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            // The model filenames below default to empty, so their keys stay out of the JSON
            // unless a name is given.
            p.AddTextParameter("Positive Prompt",          "Positive",   "Positive text prompt",                                         GH_ParamAccess.item, "");
            p.AddTextParameter("UNET Model",               "UNET",       "UNETLoader filename  (e.g. z_image_turbo_bf16.safetensors)",   GH_ParamAccess.item, "");
            p.AddTextParameter("VAE Model",                "VAE",        "VAELoader filename   (e.g. ae.safetensors)",                   GH_ParamAccess.item, "");
            p.AddTextParameter("CLIP Model",               "CLIP",       "CLIPLoader filename  (e.g. qwen_3_4b.safetensors)",            GH_ParamAccess.item, "");
            p.AddTextParameter("ControlNet Patch Model",   "CNPatch",    "ModelPatchLoader filename  (e.g. Z-Image-Turbo-Fun-Controlnet-Union.safetensors)", GH_ParamAccess.item, "");
            p.AddTextParameter("Input Image",              "Img",        "Path to the input image (structure source)",                   GH_ParamAccess.item, "");
            p.AddTextParameter("Output Path",              "Out",        "Output filename prefix",                                       GH_ParamAccess.item, "");
            p.AddIntegerParameter("Seed",                  "Seed",       "Random seed (-1 = random)",                                    GH_ParamAccess.item, -1);
            p.AddIntegerParameter("Steps",                 "Steps",      "Sampling steps  (default 9 in Z-Image Turbo)",                 GH_ParamAccess.item, 9);
            p.AddNumberParameter("CFG",                    "CFG",        "CFG scale  (default 1 – distilled model)",                     GH_ParamAccess.item, 1.0);
            p.AddTextParameter("Sampler",                  "Sampler",    "Sampler name  (default res_multistep)",                        GH_ParamAccess.item, "res_multistep");
            p.AddTextParameter("Scheduler",                "Scheduler",  "Scheduler name",                                               GH_ParamAccess.item, "simple");
            // The empty default means controlnet_preprocessor is omitted until a name is entered.
            p.AddTextParameter("ControlNet Pre",           "CNPre",      "AIO preprocessor name (choose_preprocessor variant only; leave empty for canny variant)", GH_ParamAccess.item, "");

            // The loop starts at 1, so only Positive Prompt is left required and every other input
            // is optional.
            for (int i = 1; i < p.ParamCount; i++)
                p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "Serialised parameter dictionary", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Built fresh on each solve; its keys become the JSON property names.
            var result = new Dictionary<string, object>();

            // When an input has no data, Sampler and Scheduler keep the registered defaults.
            string positive = "";
            // All locals are declared before any read. Each GetData below overwrites a local only
            // when its input supplies an item.
            string unet = "", vae = "", clip = "", modelPatch = "";
            string inputImage = "", outputPath = "";
            string sampler = "res_multistep", scheduler = "simple";
            string cnPre = "";
            // The fallbacks 1.0 and 9 match the registered CFG and Steps defaults.
            double cfg = 1.0;
            int seed = -1; int steps = 9;

            DA.GetData("Positive Prompt",        ref positive);
            DA.GetData("UNET Model",             ref unet);
            DA.GetData("VAE Model",              ref vae);
            DA.GetData("CLIP Model",             ref clip);
            DA.GetData("ControlNet Patch Model", ref modelPatch);
            DA.GetData("Input Image",            ref inputImage);
            DA.GetData("Output Path",            ref outputPath);
            DA.GetData("Seed",                   ref seed);
            DA.GetData("Steps",                  ref steps);
            DA.GetData("CFG",                    ref cfg);
            DA.GetData("Sampler",                ref sampler);
            DA.GetData("Scheduler",              ref scheduler);
            DA.GetData("ControlNet Pre",         ref cnPre);

            // Blank or whitespace-only strings are skipped, so the JSON never carries an empty
            // model name or path for these keys.
            if (!string.IsNullOrWhiteSpace(positive))   result["positive_prompt"]           = positive;
            if (!string.IsNullOrWhiteSpace(unet))       result["unet_model"]                = unet;
            if (!string.IsNullOrWhiteSpace(vae))        result["vae_model"]                 = vae;
            if (!string.IsNullOrWhiteSpace(clip))       result["clip_model"]                = clip;
            if (!string.IsNullOrWhiteSpace(modelPatch)) result["model_patch"]               = modelPatch;
            if (!string.IsNullOrWhiteSpace(inputImage)) result["input_image"]               = inputImage;
            if (!string.IsNullOrWhiteSpace(outputPath)) result["output_path"]               = outputPath;

            // -1 becomes Random.Shared.Next(), a non-negative int below int.MaxValue, giving a new
            // seed on every recompute. Any other value is written unchanged.
            result["seed"]      = seed == -1 ? Random.Shared.Next() : seed;
            result["steps"]     = steps;
            result["cfg_scale"] = cfg;
            result["sampler"]   = sampler;
            result["scheduler"] = scheduler;

            // The preprocessor name is written only when non-blank; an empty or whitespace value
            // leaves the key out.
            if (!string.IsNullOrWhiteSpace(cnPre)) result["controlnet_preprocessor"] = cnPre;

            // Values serialise by their runtime types, and WriteIndented spreads the object over
            // several lines.
            DA.SetData("JSON Params", JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Grasshopper identifies saved instances by this GUID, so changing it stops existing
        /// definitions from finding this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("D9BD0B96-207E-43FE-A5AE-A4C84DEF2C02");

        protected override Bitmap Icon => Properties.Resources.ZImageTurboWorkflowParams;
    }
}
