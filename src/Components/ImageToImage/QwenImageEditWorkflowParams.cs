/*
 * Collects the inputs of an image-edit workflow into a dictionary and outputs it as indented JSON
 * text. SolveInstance reads the fifteen inputs by index, in the same order RegisterInputParams
 * adds them. Sampler settings are always written, while text values are written only when they
 * contain non-whitespace characters, so blank text inputs produce no key at all. A seed of -1 is
 * replaced by a random number at each solve.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Grasshopper.Kernel;
using DorteTor.Properties;

namespace DorteTor.Components.ImageToImage
{
    public class QwenImageEditWorkflowParams : GH_Component
    {
        public QwenImageEditWorkflowParams()
            : base("Qwen Image Edit ITI Parameters",
                   "Qwen ITI Params",
                   "Adjust ComfyUI Qwen Image-Edit workflow parameters",
                   "DorteTor",
                   "ImageToImage")
        { }

        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            // Prompts
            p.AddTextParameter("Positive Prompt", "Positive", "Edit instruction / positive prompt", GH_ParamAccess.item, "");
            p.AddTextParameter("Negative Prompt", "Negative", "Negative prompt (empty = no change)", GH_ParamAccess.item, "");

            // Paths
            p.AddTextParameter("Input Image", "Img", "Path to the source image to edit", GH_ParamAccess.item, "");
            p.AddTextParameter("Output Path", "Out", "Output filename prefix", GH_ParamAccess.item, "");

            // Sampler
            p.AddIntegerParameter("Seed", "Seed", "Random seed (-1 = random)", GH_ParamAccess.item, -1);
            // Registration order fixes the index that SolveInstance reads each value from: seed is
            // 4, steps is 5, and so on up to the patch at 14. Inserting a parameter shifts every
            // later index.
            p.AddIntegerParameter("Steps", "Steps", "Sampling steps (4 = fast/distilled)", GH_ParamAccess.item, 4);
            p.AddNumberParameter("CFG", "CFG", "CFG scale", GH_ParamAccess.item, 1.0);
            p.AddTextParameter("Sampler", "Sampler", "Sampler name", GH_ParamAccess.item, "euler");
            p.AddTextParameter("Scheduler", "Scheduler", "Scheduler name", GH_ParamAccess.item, "simple");
            // The toggle is always written to the JSON, false included, so the key is present in
            // every output.
            p.AddBooleanParameter("Enable 4-Step LoRA", "Use4StepLoRA", "Boolean Value to enable the 4-step lightning LoRA switch (image_qwen_image_edit workflow only)", GH_ParamAccess.item, false);

            // ── GLOBAL MODEL OVERRIDES ────────────────────────────────────
            p.AddTextParameter("UNet Model", "UNet",
                "UNet/Diffusion model filename (e.g. qwen_image_edit_fp8_e4m3fn.safetensors). " +
                "Leave empty to keep workflow default.",
                GH_ParamAccess.item, "");
            // This value is written under the key lora rather than lora_model, unlike the other
            // model overrides.
            p.AddTextParameter("LoRA Model", "LoRA",
                "LoRA model filename (e.g. Qwen-Image-Edit-Lightning-4steps-V1.0-bf16.safetensors). " +
                "Leave empty to keep workflow default.",
                GH_ParamAccess.item, "");
            p.AddTextParameter("CLIP Model", "CLIP",
                "CLIP model filename (e.g. qwen_2.5_vl_7b_fp8_scaled.safetensors). " +
                "Leave empty to keep workflow default.",
                GH_ParamAccess.item, "");
            p.AddTextParameter("VAE Model", "VAE",
                "VAE model filename (e.g. qwen_image_vae.safetensors). " +
                "Leave empty to keep workflow default.",
                GH_ParamAccess.item, "");

            // ── MODEL PATCH (canny variants only) ─────────────────────────
            p.AddTextParameter("ControlNet Patch", "CNPatch",
                "ControlNet patch model filename (e.g. qwen_image_canny_diffsynth_controlnet.safetensors). " +
                "Only used in canny variants.",
                GH_ParamAccess.item, "");

            // Make everything except the positive prompt optional
            for (int i = 1; i < p.ParamCount; i++)
                p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "Serialised parameter dictionary", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These initial values are kept only when GetData finds nothing to read. With the
            // registered defaults, the sampler normally arrives as euler and the scheduler as
            // simple, not as the empty strings set here.
            string positivePrompt  = "";
            string negativePrompt  = "";
            string inputImage      = "";
            string outputPath      = "";
            int    seed            = -1;
            int    steps           = 4;
            double cfgScale        = 1.0;
            string sampler         = "";
            string scheduler       = "";
            bool   enable4StepLora = false;

            // Global overrides
            string unetModel   = "";
            string loraModel   = "";
            string clipModel   = "";
            string vaeModel    = "";
            string modelPatch  = ""; // CN Patch

            // Indices mirror the registration order exactly; GetData returns false and leaves the
            // local untouched when an input yields no value.
            DA.GetData(0, ref positivePrompt);
            DA.GetData(1, ref negativePrompt);
            DA.GetData(2, ref inputImage);
            DA.GetData(3, ref outputPath);
            DA.GetData(4, ref seed);
            DA.GetData(5, ref steps);
            DA.GetData(6, ref cfgScale);
            DA.GetData(7, ref sampler);
            DA.GetData(8, ref scheduler);
            DA.GetData(9, ref enable4StepLora);

            DA.GetData(10, ref unetModel);
            DA.GetData(11, ref loraModel);
            DA.GetData(12, ref clipModel);
            DA.GetData(13, ref vaeModel);
            DA.GetData(14, ref modelPatch);

            // Values are boxed as object so that strings, ints, doubles and bools can share one
            // dictionary and keep their own JSON types when serialised.
            var dict = new Dictionary<string, object>();

            // Whitespace-only text counts as empty, so a prompt of three spaces is left out just
            // like an empty one.
            if (!string.IsNullOrWhiteSpace(positivePrompt)) dict["positive_prompt"]  = positivePrompt;
            if (!string.IsNullOrWhiteSpace(negativePrompt)) dict["negative_prompt"]  = negativePrompt;
            if (!string.IsNullOrWhiteSpace(inputImage))     dict["input_image"]      = inputImage;
            if (!string.IsNullOrWhiteSpace(outputPath))     dict["output_path"]      = outputPath;

            // A seed of -1 becomes Random.Shared.Next(), a non-negative int below int.MaxValue,
            // chosen anew at each solve. Any other value, including other negatives such as -5, is
            // passed through unchanged.
            dict["seed"]                = seed == -1 ? Random.Shared.Next() : seed;
            dict["steps"]               = steps;
            dict["cfg_scale"]           = cfgScale;
            // Sampler and scheduler are written even when blank, unlike the text inputs above.
            dict["sampler"]             = sampler;
            dict["scheduler"]           = scheduler;
            dict["enable_4steps_lora"]  = enable4StepLora;

            // Only emit global overrides when the user typed something,
            // so the workflow keeps its own default values otherwise.
            if (!string.IsNullOrWhiteSpace(unetModel))  dict["unet_model"]  = unetModel;
            if (!string.IsNullOrWhiteSpace(loraModel))  dict["lora"]        = loraModel;
            if (!string.IsNullOrWhiteSpace(clipModel))  dict["clip_model"]  = clipModel;
            if (!string.IsNullOrWhiteSpace(vaeModel))   dict["vae_model"]   = vaeModel;
            if (!string.IsNullOrWhiteSpace(modelPatch)) dict["model_patch"] = modelPatch;  // CN Patch

            // For example, with only the prompt set and all other inputs at their defaults, the
            // output holds positive_prompt, a random seed, steps 4, cfg_scale, sampler euler,
            // scheduler simple and enable_4steps_lora false, and no model keys.
            DA.SetData(0, JsonSerializer.Serialize(dict, new JsonSerializerOptions { WriteIndented = true }));
        }

        public override Guid ComponentGuid => new Guid("44E34F2E-EB25-43AE-8644-B4069B6A85DB");
        protected override System.Drawing.Bitmap Icon => Resources.QwenImageEditWorkflowParams;
    }
}
