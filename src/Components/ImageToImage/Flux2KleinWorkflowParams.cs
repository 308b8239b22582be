/*
 * Turns Grasshopper inputs into an indented JSON parameter object for a ComfyUI Flux 2 Klein
 * image-edit workflow. SolveInstance reads the twelve inputs by the index order set in
 * RegisterInputParams, so both lists must be edited together. Prompts, the two image paths, the
 * output prefix and the three model filenames are added only when non-blank, so their keys are
 * simply absent otherwise. Seed, steps, CFG and sampler are always written, and a seed of -1 is
 * replaced by a fresh random value. Unlike the ControlNet components, there are no width, height,
 * scheduler, denoise or LoRA keys.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Grasshopper.Kernel;

namespace DorteTor.Components.ImageToImage
{
    /// <summary>
    /// Grasshopper component whose single output is the JSON string.
    /// </summary>
    public class Flux2KleinWorkflowParams : GH_Component
    {
        public Flux2KleinWorkflowParams()
          : base("Flux 2 Klein ITI Parameters",
                 "Flux2 ITI Params",
                 "Adjust ComfyUI Flux-2 Klein image-edit workflow parameters",
                 "DorteTor", "ImageToImage")
        {
        }

        /// <summary>
        /// Tertiary exposure puts this component in the third group of the ImageToImage panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Positive Prompt", "Positive",
                               "Edit instruction / positive prompt",
                               GH_ParamAccess.item, "");

            p.AddTextParameter("Negative Prompt", "Negative",
                               "Negative prompt (base variants only; leave empty for distilled)",
                               GH_ParamAccess.item, "");

            p.AddTextParameter("Input Image", "Img1",
                               "Path to the primary input image (subject to edit)",
                               GH_ParamAccess.item, "");

            // Feeds input_image_2, and that key appears only when this path is non-blank.
            p.AddTextParameter("Input Image 2", "Img2",
                               "Path to the reference/style image (kv variant only)",
                               GH_ParamAccess.item, "");

            p.AddTextParameter("Output Path", "Out",
                               "Output filename prefix",
                               GH_ParamAccess.item, "");

            p.AddIntegerParameter("Seed", "Seed",
                                  "Random seed (-1 = random)",
                                  GH_ParamAccess.item, -1);

            p.AddIntegerParameter("Steps", "Steps",
                                  "Sampling steps (4 = distilled, 20 = base)",
                                  GH_ParamAccess.item, 4);

            p.AddNumberParameter("CFG", "CFG",
                                 "CFG scale (1 = distilled, 5 = base)",
                                 GH_ParamAccess.item, 1.0);

            p.AddTextParameter("Sampler", "Sampler",
                               "Sampler name",
                               GH_ParamAccess.item, "euler");

            // The tooltip lists filenames only as guidance. Any non-blank text is passed through
            // as unet_model without being checked against that list.
            p.AddTextParameter("UNet Model", "UNet",
                               "UNet/Diffusion model filename.\n" +
                               "  4b distilled : flux-2-klein-4b-fp8.safetensors\n" +
                               "  4b base      : flux-2-klein-base-4b-fp8.safetensors\n" +
                               "  9b distilled : flux-2-klein-9b-fp8.safetensors\n" +
                               "  9b base      : flux-2-klein-base-9b-fp8.safetensors\n" +
                               "  9b kv        : flux-2-klein-9b-kv-fp8.safetensors\n" +
                               "Leave empty to keep the workflow default.",
                               GH_ParamAccess.item, "");

            p.AddTextParameter("CLIP Model", "CLIP",
                               "CLIP model filename.\n" +
                               "  4b variants  : qwen_3_4b.safetensors\n" +
                               "  9b variants  : qwen_3_8b_fp8mixed.safetensors\n" +
                               "Leave empty to keep the workflow default.",
                               GH_ParamAccess.item, "");

            p.AddTextParameter("VAE Model", "VAE",
                               "VAE model filename (flux2-vae.safetensors across all variants). " +
                               "Leave empty to keep the workflow default.",
                               GH_ParamAccess.item, "");

            // Only the positive prompt (index 0) stays non-optional. Unlike the ControlNet
            // components, the negative prompt and every later input may be left unconnected.
            for (int i = 1; i < p.ParamCount; i++)
                p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON",
                               "Serialised parameter dictionary",
                               GH_ParamAccess.item);
        }

        protected override System.Drawing.Bitmap Icon
               => Properties.Resources.Flux2KleinWorkflowParams;

        /// <summary>
        /// Reads inputs 0 to 11 by position, then builds the dictionary and serialises it. Each
        /// local's initial value survives only when GetData finds no data for its index.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string posPrompt = "", negPrompt = "";
            DA.GetData(0, ref posPrompt);
            DA.GetData(1, ref negPrompt);

            string inputImage = "", inputImage2 = "", outputPath = "";
            DA.GetData(2, ref inputImage);
            DA.GetData(3, ref inputImage2);
            DA.GetData(4, ref outputPath);

            int seed = -1, steps = 4;
            double cfgScale = 1.0;
            string samplerName = "";
            DA.GetData(5, ref seed);
            DA.GetData(6, ref steps);
            DA.GetData(7, ref cfgScale);
            DA.GetData(8, ref samplerName);

            string unetModel = "", clipModel = "", vaeModel = "";
            DA.GetData(9, ref unetModel);
            DA.GetData(10, ref clipModel);
            DA.GetData(11, ref vaeModel);

            var paramDict = new Dictionary<string, object>();

            // Blank or whitespace-only text counts as unset, and its key is omitted rather than
            // written empty.
            if (!string.IsNullOrWhiteSpace(posPrompt)) paramDict["positive_prompt"] = posPrompt;
            if (!string.IsNullOrWhiteSpace(negPrompt)) paramDict["negative_prompt"] = negPrompt;
            if (!string.IsNullOrWhiteSpace(inputImage)) paramDict["input_image"] = inputImage;
            if (!string.IsNullOrWhiteSpace(inputImage2)) paramDict["input_image_2"] = inputImage2;
            if (!string.IsNullOrWhiteSpace(outputPath)) paramDict["output_path"] = outputPath;

            // Seed -1 becomes Random.Shared.Next(), a non-negative int, each time the component
            // solves. An explicit seed such as 42 stays 42.
            paramDict["seed"] = seed == -1 ? Random.Shared.Next() : seed;
            paramDict["steps"] = steps;
            paramDict["cfg_scale"] = cfgScale;
            // The sampler key is always present, even if the text is blank.
            paramDict["sampler"] = samplerName;

            // Model filename keys are optional: with all three blank, the JSON holds no model keys
            // at all.
            if (!string.IsNullOrWhiteSpace(unetModel)) paramDict["unet_model"] = unetModel;
            if (!string.IsNullOrWhiteSpace(clipModel)) paramDict["clip_model"] = clipModel;
            if (!string.IsNullOrWhiteSpace(vaeModel)) paramDict["vae_model"] = vaeModel;

            // WriteIndented gives multi-line JSON. Ints and doubles serialise as JSON numbers and
            // text as JSON strings.
            DA.SetData(0, JsonSerializer.Serialize(paramDict,
                                  new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Fixed GUID that identifies this component in saved Grasshopper documents; changing it
        /// breaks definitions that already reference it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("0A545028-4BE1-4D53-9639-F4C7C0E0A784");
    }
}
