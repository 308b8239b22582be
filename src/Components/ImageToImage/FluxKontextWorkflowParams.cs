/*
 * Turns the inputs of a Grasshopper component into an indented JSON object of settings for a
 * ComfyUI Flux Kontext image-edit workflow. RegisterInputParams declares fifteen inputs in a fixed
 * order, and SolveInstance reads them back by that same index, so the two lists must change
 * together. Blank prompt, path and model-file inputs are left out of the JSON, while size,
 * sampling and guidance values are always written. A seed of -1 is replaced by a fresh random
 * number on each solve, so the output text changes every time the component recomputes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using Grasshopper.Kernel;

namespace DorteTor.Components.ImageToImage
{
    public class FluxKontextWorkflowParams : GH_Component
    {
        public FluxKontextWorkflowParams()
            : base("Flux Kontext ITI Parameters", "FKontext ITI Params",
                   "Adjust ComfyUI Flux Kontext workflow parameters",
                   "DorteTor", "ImageToImage") { }

        /// <summary>
        /// Puts the component in the third group of its ribbon panel under DorteTor &gt;
        /// ImageToImage.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Positive Prompt", "Positive", "Edit / generation prompt", GH_ParamAccess.item, "");
            p.AddTextParameter("Input Image", "Img", "Path to the source image to edit", GH_ParamAccess.item, "");
            p.AddTextParameter("Output Path", "Out", "Output filename prefix", GH_ParamAccess.item, "");
            p.AddIntegerParameter("Width", "W", "Target resize width (px)", GH_ParamAccess.item, 1280);
            p.AddIntegerParameter("Height", "H", "Target resize height (px)", GH_ParamAccess.item, 800);
            p.AddIntegerParameter("Seed", "Seed", "Random seed (-1 = random)", GH_ParamAccess.item, -1);
            p.AddIntegerParameter("Steps", "Steps", "Sampling steps", GH_ParamAccess.item, 20);
            p.AddNumberParameter("CFG", "CFG", "CFG scale (Flux Kontext default 1)", GH_ParamAccess.item, 1.0);
            p.AddTextParameter("Sampler", "Sampler", "Sampler name", GH_ParamAccess.item, "euler");
            p.AddTextParameter("Scheduler", "Scheduler", "Scheduler name", GH_ParamAccess.item, "simple");
            p.AddNumberParameter("Flux Guidance", "Guidance", "FluxGuidance value", GH_ParamAccess.item, 2.5);

            p.AddTextParameter("UNet Model", "UNet",
                               "UNet/diffusion model filename.\n  Default: flux1KontextDev_v10Fp8Scaled.safetensors\nLeave empty to keep the workflow default.",
                               GH_ParamAccess.item, "");
            p.AddTextParameter("CLIP Model 1", "CLIP1",
                               "First CLIP filename for DualCLIPLoader.\n  Default: clip_l.safetensors\nLeave empty to keep the workflow default.",
                               GH_ParamAccess.item, "");
            p.AddTextParameter("CLIP Model 2", "CLIP2",
                               "Second CLIP filename for DualCLIPLoader.\n  Default: t5xxl_fp16.safetensors\nLeave empty to keep the workflow default.",
                               GH_ParamAccess.item, "");
            p.AddTextParameter("VAE Model", "VAE",
                               "VAE model filename.\n  Default: ae.safetensors\nLeave empty to keep the workflow default.",
                               GH_ParamAccess.item, "");

            // The loop starts at 1, so only the positive prompt at index 0 keeps the default
            // required flag, and every later input is marked optional.
            for (int i = 1; i < p.ParamCount; i++)
                p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "Serialised parameter dictionary", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var parameters = new Dictionary<string, object>();

            // These starting values mirror the registered defaults, because GetData leaves the
            // variable untouched when it gets no data, and the starting value is then what gets
            // written.
            string positive = "", inputImage = "", outputPath = "", sampler = "", scheduler = "";
            double cfg = 1.0, guidance = 2.5;
            int width = 1280, height = 800, seed = -1, steps = 20;

            // Each index must match the position in RegisterInputParams; inserting an input
            // without renumbering these calls reads the wrong value or a mismatched type.
            DA.GetData(0, ref positive);
            DA.GetData(1, ref inputImage);
            DA.GetData(2, ref outputPath);
            DA.GetData(3, ref width);
            DA.GetData(4, ref height);
            DA.GetData(5, ref seed);
            DA.GetData(6, ref steps);
            DA.GetData(7, ref cfg);
            DA.GetData(8, ref sampler);
            DA.GetData(9, ref scheduler);
            DA.GetData(10, ref guidance);

            string unetModel = "", clipModel1 = "", clipModel2 = "", vaeModel = "";
            DA.GetData(11, ref unetModel);
            DA.GetData(12, ref clipModel1);
            DA.GetData(13, ref clipModel2);
            DA.GetData(14, ref vaeModel);

            // Blank or whitespace-only text is omitted, so the key is absent rather than holding
            // an empty string.
            if (!string.IsNullOrWhiteSpace(positive)) parameters["positive_prompt"] = positive;
            if (!string.IsNullOrWhiteSpace(inputImage)) parameters["input_image"] = inputImage;
            if (!string.IsNullOrWhiteSpace(outputPath)) parameters["output_path"] = outputPath;
            parameters["width"] = width;
            parameters["height"] = height;
            // Only exactly -1 triggers randomisation: Random.Shared.Next() returns a non-negative
            // int below int.MaxValue, while any other value, including -2, passes through
            // unchanged.
            parameters["seed"] = seed == -1 ? Random.Shared.Next() : seed;
            parameters["steps"] = steps;
            parameters["cfg_scale"] = cfg;
            // Unlike the text inputs above, sampler and scheduler are written even when blank.
            parameters["sampler"] = sampler;
            parameters["scheduler"] = scheduler;
            parameters["flux_guidance"] = guidance;

            // Model names go under unet_model, clip_model and clip_model_2; a blank input leaves
            // its key out, which the input descriptions say keeps the workflow default.
            if (!string.IsNullOrWhiteSpace(unetModel)) parameters["unet_model"] = unetModel;
            if (!string.IsNullOrWhiteSpace(clipModel1)) parameters["clip_model"] = clipModel1;
            if (!string.IsNullOrWhiteSpace(clipModel2)) parameters["clip_model_2"] = clipModel2;
            if (!string.IsNullOrWhiteSpace(vaeModel)) parameters["vae_model"] = vaeModel;

            // System.Text.Json writes the ints and doubles as JSON numbers and keeps each key's
            // spelling, e.g. "width": 1280, "height": 800.
            DA.SetData(0, JsonSerializer.Serialize(parameters, new JsonSerializerOptions
            {
                WriteIndented = true
            }));
        }

        /// <summary>
        /// Grasshopper identifies this component type by this GUID in saved definitions, so it must
        /// stay fixed and unique.
        /// </summary>
        public override Guid ComponentGuid => new Guid("BC644542-2EDA-4809-AE7D-F4A6336C819B");

        protected override Bitmap Icon => DorteTor.Properties.Resources.FluxKontextWorkflowParams;
    }


}
