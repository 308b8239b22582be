/*
 * Collects the settings for the Wan 2.2 14B Image-to-Video workflow from seventeen inputs and
 * packs them into one indented JSON object. The tooltips tie each input to a node number in that
 * workflow, but the JSON carries only keys, not node numbers. SolveInstance reads the inputs by
 * index in registration order. Blank text inputs are left out, numeric and boolean ones are always
 * written, and a seed of -1 becomes a random value on each solve. Timing is sent as duration and
 * fps instead of a frame count.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Grasshopper.Kernel;

namespace DorteTor.Components.ImageToVideo
{
    // ----------------------------------------------------------------
    /// <summary>
    /// Reads the parameter inputs and serialises them into a JSON
    /// dictionary that the ComfyUI workflow-patcher reads.
    ///
    /// Output port "JSON Params" should connect to the workflow-patcher
    /// input of the same name.
    /// </summary>
    public class WanITV14BWorkflowParams : GH_Component
    {
        /// <summary>
        /// Uses the same tab and panel as the other Image-to-Video components, and the description
        /// names the 14B workflow specifically.
        /// </summary>
        public WanITV14BWorkflowParams() : base(
            "Wan ITV 14B Parameters",
            "Wan ITV 14B",
            "Adjust ComfyUI Wan 2.2 Image-to-Video workflow parameters (14B)",
            "DorteTor",
            "ImageToVideo") { }

        // ----------------------------------------------------------------
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        // ----------------------------------------------------------------
        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            // --- Text inputs ---
            p.AddTextParameter(
                "Positive Prompt", "Pos",
                "Motion / generation prompt for the video.\n" +
                "  Node 171 → CLIPTextEncode (Prompt).text",
                GH_ParamAccess.item, "");

            // The default is empty, so unless text is supplied no negative_prompt key is written.
            p.AddTextParameter(
                "Negative Prompt", "Neg",
                "Negative prompt. Leave empty to keep the workflow default\n" +
                "(ships with a Chinese-language default negative).\n" +
                "  Node 168 → CLIPTextEncode (Prompt Neg).text",
                GH_ParamAccess.item, "");

            p.AddTextParameter(
                "Input Image", "Img",
                "Filename of the source image for LoadImage.\n" +
                "  Default: video_wan2_2_14B_i2v_input_image.jpg\n" +
                "  Node 97 → LoadImage.image",
                GH_ParamAccess.item, "");

            p.AddTextParameter(
                "Output Path", "Out",
                "Filename prefix for SaveVideo output.\n" +
                "  Default: video/Wan2.2_i2v\n" +
                "  Node 108 → SaveVideo.filename_prefix",
                GH_ParamAccess.item, "");

            // --- Numeric inputs ---
            p.AddIntegerParameter(
                "Width", "W",
                "Latent / video width in pixels.\n" +
                "  Default: 640\n" +
                "  Node 165 → WanImageToVideo.width",
                GH_ParamAccess.item, 640);

            p.AddIntegerParameter(
                "Height", "H",
                "Latent / video height in pixels.\n" +
                "  Default: 640\n" +
                "  Node 165 → WanImageToVideo.height",
                GH_ParamAccess.item, 640);

            p.AddNumberParameter(
                "FPS", "FPS",
                "Frames per second for video output.\n" +
                "  Default: 16\n" +
                "  Node 193 → PrimitiveFloat (Float (FPS)).value",
                GH_ParamAccess.item, 16.0);

            // With the defaults and the formula in the tooltip, 5 s at 16 fps gives floor(5 × 16 +
            // 1) = 81 frames. The frame count itself is never sent; only duration and fps are.
            p.AddNumberParameter(
                "Duration (s)", "Dur",
                "Video duration in seconds.\n" +
                "Frame count is computed by ComfyUI as: floor(duration × fps + 1)\n" +
                "  Default: 5\n" +
                "  Node 192 → PrimitiveFloat (Float (Duration)).value",
                GH_ParamAccess.item, 5.0);

            p.AddIntegerParameter(
                "Seed", "Seed",
                "Random seed. -1 = randomise each run.\n" +
                "  Node 181 → KSamplerAdvanced (high-noise).noise_seed",
                GH_ParamAccess.item, -1);

            // Steps and CFG are written even when the 4-step switch is on. The tooltip on that
            // switch states that the workflow then overrides them to 4 and 1.
            p.AddIntegerParameter(
                "Steps", "Steps",
                "Sampling steps (normal / non-4-step mode).\n" +
                "  Default: 20\n" +
                "  Node 169 → PrimitiveInt (Int (Steps)).value",
                GH_ParamAccess.item, 20);

            p.AddNumberParameter(
                "CFG", "CFG",
                "CFG scale (normal / non-4-step mode).\n" +
                "  Default: 3.5\n" +
                "  Node 178 → PrimitiveFloat (Float (CFG)).value",
                GH_ParamAccess.item, 3.5);

            // One shift value feeds both ModelSamplingSD3 nodes named in the tooltip, so the
            // high-noise and low-noise branches cannot be given different shifts here.
            p.AddNumberParameter(
                "Sampling Shift", "Shift",
                "ModelSamplingSD3 shift value (applied to both ModelSamplingSD3 nodes).\n" +
                "  Default: 5\n" +
                "  Node 167 → ModelSamplingSD3 (high-noise).shift\n" +
                "  Node 190 → ModelSamplingSD3 (low-noise).shift",
                GH_ParamAccess.item, 5.0);

            // False is both the registered default and the local fallback, and the flag is written
            // whether it is true or false.
            p.AddBooleanParameter(
                "Enable 4-Step LoRA", "4Step",
                "Enable the LightX2V 4-step LoRA switch.\n" +
                "When true: Steps → 4, CFG → 1, split_step → 2 (auto-switched).\n" +
                "  Default: false\n" +
                "  Node 172 → PrimitiveBoolean (Enable 4steps LoRA?).value",
                GH_ParamAccess.item, false);

            // --- Model overrides ---
            p.AddTextParameter(
                "UNet Low-Noise", "UNetLN",
                "Low-noise branch UNet filename.\n" +
                "  Default: wan2.2_i2v_low_noise_14B_fp8_scaled.safetensors\n" +
                "  Node 175 → UNETLoader (low-noise).unet_name\n" +
                "Leave empty to keep the workflow default.",
                GH_ParamAccess.item, "");

            // The high-noise and low-noise UNet inputs are stored under differently named keys, as
            // shown in the model overrides step of SolveInstance.
            p.AddTextParameter(
                "UNet High-Noise", "UNetHN",
                "High-noise branch UNet filename.\n" +
                "  Default: wan2.2_i2v_high_noise_14B_fp8_scaled.safetensors\n" +
                "  Node 176 → UNETLoader (high-noise).unet_name\n" +
                "Leave empty to keep the workflow default.",
                GH_ParamAccess.item, "");

            p.AddTextParameter(
                "CLIP Model", "CLIP",
                "CLIP / text-encoder filename.\n" +
                "  Default: umt5_xxl_fp8_e4m3fn_scaled.safetensors\n" +
                "  Node 174 → CLIPLoader.clip_name\n" +
                "Leave empty to keep the workflow default.",
                GH_ParamAccess.item, "");

            p.AddTextParameter(
                "VAE Model", "VAE",
                "VAE filename.\n" +
                "  Default: wan_2.1_vae.safetensors\n" +
                "  Node 173 → VAELoader.vae_name\n" +
                "Leave empty to keep the workflow default.",
                GH_ParamAccess.item, "");

            // Mark every input after the first as optional.
            for (int i = 1; i < p.ParamCount; i++)
                p[i].Optional = true;
        }

        // ----------------------------------------------------------------
        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            // This is the only output, at index 0.
            p.AddTextParameter(
                "JSON Params", "JSON",
                "Serialised parameter dictionary for the 14B workflow patcher.",
                GH_ParamAccess.item);
        }

        // ----------------------------------------------------------------
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Values are boxed as object so ints, doubles, bools and strings can share one
            // dictionary, and each is serialised by its runtime type.
            var param = new Dictionary<string, object>();

            // ---- text inputs ----
            string pos = "", neg = "", img = "", outP = "";

            // A GetData call that yields nothing returns false and leaves the local unchanged, so
            // the initial values act as fallbacks that match the registered defaults.
            DA.GetData(0, ref pos);
            DA.GetData(1, ref neg);
            DA.GetData(2, ref img);
            DA.GetData(3, ref outP);

            // Whitespace-only text counts as unset, so no empty key is written.
            if (!string.IsNullOrWhiteSpace(pos))  param["positive_prompt"] = pos;
            if (!string.IsNullOrWhiteSpace(neg))  param["negative_prompt"] = neg;
            if (!string.IsNullOrWhiteSpace(img))  param["input_image"]     = img;
            if (!string.IsNullOrWhiteSpace(outP)) param["output_path"]     = outP;

            // ---- dimensions & timing ----
            int width  = 640, height = 640;
            double fps = 16.0, duration = 5.0;

            // Indices 6 and 7 are FPS and then Duration, both read into doubles, matching their
            // number-type registration.
            DA.GetData(4, ref width);
            DA.GetData(5, ref height);
            DA.GetData(6, ref fps);
            DA.GetData(7, ref duration);

            param["width"]        = width;
            param["height"]       = height;
            param["fps"]          = fps;
            // Duration goes under the Wan-specific key wan_duration, while width, height and fps
            // use the same keys as the LTX component.
            param["wan_duration"] = duration;

            // ---- sampler ----
            int seed    = -1;
            int steps   = 20;
            double cfg  = 3.5;
            double shift = 5.0;
            bool use4StepLora = false;

            DA.GetData(8,  ref seed);
            DA.GetData(9,  ref steps);
            DA.GetData(10, ref cfg);
            DA.GetData(11, ref shift);
            DA.GetData(12, ref use4StepLora);

            // Only exactly -1 is replaced, with a non-negative Random.Shared.Next() value that
            // differs on each solve; any other value, including other negatives, is sent
            // unchanged.
            param["seed"]               = seed == -1 ? Random.Shared.Next() : seed;
            param["steps"]              = steps;
            param["cfg_scale"]          = cfg;
            param["wan_sampling_shift"] = shift;
            // The flag is serialised as the JSON literal true or false.
            param["wan_enable_4step_lora"] = use4StepLora;

            // ---- model overrides ----
            string unetLN  = "";  // Low-Noise UNet
            string unetHN  = "";  // High-Noise UNet
            string clip    = "";
            string vae     = "";

            // Indices 13 to 16 are the four model override inputs, which are the last inputs
            // registered.
            DA.GetData(13, ref unetLN);
            DA.GetData(14, ref unetHN);
            DA.GetData(15, ref clip);
            DA.GetData(16, ref vae);

            // The low-noise UNet goes under the generic unet_model key and the high-noise one
            // under wan_unet_high_noise. Each is left out when blank, so either can be overridden
            // on its own.
            if (!string.IsNullOrWhiteSpace(unetLN))
                param["unet_model"] = unetLN;
            if (!string.IsNullOrWhiteSpace(unetHN))
                param["wan_unet_high_noise"] = unetHN;
            if (!string.IsNullOrWhiteSpace(clip))
                param["clip_model"] = clip;
            if (!string.IsNullOrWhiteSpace(vae))
                param["vae_model"] = vae;

            // The indented JSON is the only output and is rebuilt in full on every solve.
            DA.SetData(0, JsonSerializer.Serialize(param,
                new JsonSerializerOptions { WriteIndented = true }));
        }

        // ----------------------------------------------------------------
        
        public override Guid ComponentGuid => new Guid("27025FCA-44FA-4BD6-AEE7-BF37FD4075E6");
        /// <summary>
        /// The toolbar icon comes from the project resources. The GUID above must stay fixed so
        /// that saved documents can reload this component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.WAN2214BWorkflowParams;

    }
}
