/*
 * Collects the settings for the LTX Image-to-Video workflows from twenty-four inputs and packs
 * them into one indented JSON object with snake_case keys. SolveInstance reads the inputs by index
 * in the order RegisterInputParams adds them, so adding or moving an input means renumbering every
 * GetData call after it. Text inputs that are empty or whitespace are left out of the dictionary.
 * Every numeric input is always written, including those the tooltips mark as legacy-only or
 * LTX2+-only. A seed of -1 becomes a fresh random value on each solve.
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
    /// Covers all LTX Image-to-Video workflow variants.
    ///
    /// Output port "JSON Params" connects to the workflow-patcher component.
    /// </summary>
    public class LTXVITVWorkflowParams : GH_Component
    {
        /// <summary>
        /// The base arguments are the display name, nickname, description, tab and panel, which are
        /// the same tab and panel as the workflow selector. Secondary exposure places it in a later
        /// group than the primary selector.
        /// </summary>
        public LTXVITVWorkflowParams() : base(
            "LTXV I2V Parameters",
            "LTXV I2V Params",
            "Adjust ComfyUI LTX-Video Image-to-Video workflow parameters (all variants)",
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
                "Motion / generation prompt for the video.",
                GH_ParamAccess.item, "");

            // All text inputs default to an empty string, which SolveInstance treats as not set
            // and leaves out of the JSON.
            p.AddTextParameter(
                "Negative Prompt", "Neg",
                "Negative prompt.\n" +
                "  Default legacy: low quality, worst quality, deformed...\n" +
                "Leave empty to keep the workflow default.",
                GH_ParamAccess.item, "");

            // Only the name is passed on as text, for example island.jpg; the file itself is not
            // opened or read here.
            p.AddTextParameter(
                "Input Image", "Img",
                "Filename for the LoadImage node.\n" +
                "  Example: island.jpg",
                GH_ParamAccess.item, "");

            p.AddTextParameter(
                "Output Path", "Out",
                "Filename prefix for SaveVideo / SaveAnimatedWEBP.\n" +
                "  Default: ComfyUI  or  video/LTX_*",
                GH_ParamAccess.item, "");

            // --- Dimensions & frame rate ---
            p.AddIntegerParameter(
                "Width", "W",
                "Output width in pixels.\n" +
                "  Default legacy: 768   Default LTX2+: 1280",
                GH_ParamAccess.item, 1280);

            // The registered defaults follow the LTX2+ values (1280 × 720, 121 frames) rather than
            // the legacy ones listed in the tooltips, so the legacy sizes have to be entered
            // explicitly.
            p.AddIntegerParameter(
                "Height", "H",
                "Output height in pixels.\n" +
                "  Default legacy: 512   Default LTX2+: 720",
                GH_ParamAccess.item, 720);

            // At the default 25 fps, 121 frames last 121 / 25 = 4.84 seconds.
            p.AddIntegerParameter(
                "Length", "Len",
                "Number of frames.\n" +
                "  Default legacy: 97   Default LTX2+: 121",
                GH_ParamAccess.item, 121);

            // FPS is a double, while Frame Rate (cond) is a separate integer. Both are sent, so
            // changing one leaves the other as it is.
            p.AddNumberParameter(
                "FPS", "FPS",
                "Output frames per second.\n" +
                "  Default: 24–25 depending on variant",
                GH_ParamAccess.item, 25.0);

            p.AddIntegerParameter(
                "Frame Rate (cond)", "FR",
                "Frame rate written into LTXVConditioning / PrimitiveInt 'Frame Rate'.\n" +
                "  Default: 25",
                GH_ParamAccess.item, 25);

            // --- Sampler settings ---
            p.AddIntegerParameter(
                "Seed", "Seed",
                "Random seed for SamplerCustom / RandomNoise. -1 = randomise.",
                GH_ParamAccess.item, -1);

            // Steps, Sampler, Img Strength and both shift values are marked legacy in their
            // tooltips, but SolveInstance writes them for every variant.
            p.AddIntegerParameter(
                "Steps", "Steps",
                "Sampling steps — used by LTXVScheduler in the legacy workflow.\n" +
                "  Default: 30",
                GH_ParamAccess.item, 30);

            p.AddNumberParameter(
                "CFG", "CFG",
                "CFG scale for SamplerCustom / CFGGuider.\n" +
                "  Default: 3.0",
                GH_ParamAccess.item, 3.0);

            p.AddTextParameter(
                "Sampler", "Sampler",
                "Sampler name for KSamplerSelect (legacy).\n" +
                "  Default: euler",
                GH_ParamAccess.item, "euler");

            // --- LTXV-specific ---
            p.AddNumberParameter(
                "Img Strength", "Strength",
                "Image conditioning strength for LTXVImgToVideo (legacy).\n" +
                "  Default: 0.15",
                GH_ParamAccess.item, 0.15);

            p.AddIntegerParameter(
                "Img Compression", "Compress",
                "LTXVPreprocess img_compression (LTX2+).\n" +
                "  Default: 33",
                GH_ParamAccess.item, 33);

            p.AddNumberParameter(
                "Max Shift", "MaxShift",
                "LTXVScheduler max_shift (legacy).\n" +
                "  Default: 2.05",
                GH_ParamAccess.item, 2.05);

            p.AddNumberParameter(
                "Base Shift", "BaseShift",
                "LTXVScheduler base_shift (legacy).\n" +
                "  Default: 0.95",
                GH_ParamAccess.item, 0.95);

            p.AddIntegerParameter(
                "Resize Longer Edge", "LongEdge",
                "ResizeImagesByLongerEdge longer_edge (LTX2+).\n" +
                "  Default: 1536",
                GH_ParamAccess.item, 1536);

            // --- LoRA (camera-control variant) ---
            p.AddTextParameter(
                "LoRA Name", "LoRA",
                "Camera control or distilled LoRA filename for LoraLoaderModelOnly.\n" +
                "  Camera: ltx-2-19b-lora-camera-control-*.safetensors\n" +
                "  Distilled: ltx-2.3-22b-distilled-lora-384.safetensors\n" +
                "Leave empty to keep the workflow default.",
                GH_ParamAccess.item, "");

            // The registered 1.0 differs from the 0.5 noted for LTX2.3, so with that variant a
            // matching strength has to be entered by hand.
            p.AddNumberParameter(
                "LoRA Strength", "LoRAStr",
                "LoRA strength_model.\n" +
                "  Default: 1.0  (LTX2.3 default: 0.5)",
                GH_ParamAccess.item, 1.0);

            // --- Model overrides ---
            p.AddTextParameter(
                "Checkpoint", "Ckpt",
                "CheckpointLoaderSimple / LTXAVTextEncoderLoader ckpt_name.\n" +
                "  Default legacy: ltx-video-2b-v0.9.safetensors\n" +
                "  Default LTX2:   ltx-2-19b-distilled.safetensors\n" +
                "  Default LTX2.3: ltx-2.3-22b-dev-fp8.safetensors\n" +
                "Leave empty to keep the workflow default.",
                GH_ParamAccess.item, "");

            p.AddTextParameter(
                "Text Encoder", "TEnc",
                "LTXAVTextEncoderLoader text_encoder (LTX2+).\n" +
                "  Default: gemma_3_12B_it_fp4_mixed.safetensors\n" +
                "Leave empty to keep the workflow default.",
                GH_ParamAccess.item, "");

            p.AddTextParameter(
                "Audio VAE", "AudioVAE",
                "LTXVAudioVAELoader ckpt_name (LTX2+).\n" +
                "  Default LTX2:   ltx-2-19b-distilled.safetensors\n" +
                "  Default LTX2.3: ltx-2.3-22b-dev-fp8.safetensors\n" +
                "Leave empty to keep the workflow default.",
                GH_ParamAccess.item, "");

            p.AddTextParameter(
                "Upscale Model", "Upscale",
                "LatentUpscaleModelLoader model_name (LTX2+).\n" +
                "  Default LTX2:   ltx-2-spatial-upscaler-x2-1.0.safetensors\n" +
                "  Default LTX2.3: ltx-2.3-spatial-upscaler-x2-1.0.safetensors\n" +
                "Leave empty to keep the workflow default.",
                GH_ParamAccess.item, "");

            // Mark every input after the first as optional.
            for (int i = 1; i < p.ParamCount; i++)
                p[i].Optional = true;
        }

        // ----------------------------------------------------------------
        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            // This is the only output, at index 0, and holds the serialised dictionary.
            p.AddTextParameter(
                "JSON Params", "JSON",
                "Serialised parameter dictionary",
                GH_ParamAccess.item);
        }

        // ----------------------------------------------------------------
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Values are boxed as object so ints, doubles and strings can share one dictionary.
            // System.Text.Json serialises each by its runtime type, giving JSON numbers for the
            // numeric entries and strings for the text.
            var param = new Dictionary<string, object>();

            // ---- text inputs (only add if non-empty) ----
            string pos   = "";
            string neg   = "";
            string img   = "";
            string outP  = "";

            // When GetData yields nothing it returns false and leaves the local untouched, so each
            // initial value acts as a fallback. These fallbacks match the registered defaults, so
            // the outcome is the same either way.
            DA.GetData(0, ref pos);
            DA.GetData(1, ref neg);
            DA.GetData(2, ref img);
            DA.GetData(3, ref outP);

            // IsNullOrWhiteSpace also treats a value such as three spaces as unset, so
            // whitespace-only text never reaches the JSON and no empty key is written.
            if (!string.IsNullOrWhiteSpace(pos))  param["positive_prompt"] = pos;
            if (!string.IsNullOrWhiteSpace(neg))  param["negative_prompt"] = neg;
            if (!string.IsNullOrWhiteSpace(img))  param["input_image"]     = img;
            if (!string.IsNullOrWhiteSpace(outP)) param["output_path"]     = outP;

            // ---- dimensions & frame rate ----
            int width   = 1280;
            int height  = 720;
            int length  = 121;
            double fps  = 25.0;
            int frameRate = 25;

            DA.GetData(4, ref width);
            DA.GetData(5, ref height);
            DA.GetData(6, ref length);
            DA.GetData(7, ref fps);
            DA.GetData(8, ref frameRate);

            // Numeric entries are written as received, with no range check; for example, a width
            // of 0 is sent as 0.
            param["width"]      = width;
            param["height"]     = height;
            param["length"]     = length;
            param["fps"]        = fps;
            param["frame_rate"] = frameRate;

            // ---- sampler ----
            int seed       = -1;
            int steps      = 30;
            double cfg     = 3.0;
            string sampler = "euler";

            DA.GetData(9,  ref seed);
            DA.GetData(10, ref steps);
            DA.GetData(11, ref cfg);
            DA.GetData(12, ref sampler);

            // Only exactly -1 triggers randomisation. Random.Shared.Next() gives a non-negative
            // int below int.MaxValue that differs on each solve, so the JSON changes with every
            // recompute. Any other negative value, such as -5, is sent as it is.
            param["seed"]      = seed == -1 ? Random.Shared.Next() : seed;
            param["steps"]     = steps;
            param["cfg_scale"] = cfg;
            // The sampler is written without the blank check used for the prompts and models, so
            // an empty string connected here is sent as an empty string.
            param["sampler"]   = sampler;

            // ---- LTXV-specific ----
            double strength  = 0.15;
            double maxShift  = 2.05;
            double baseShift = 0.95;
            double loraStr   = 1.0;
            int compression  = 33;
            int longEdge     = 1536;

            DA.GetData(13, ref strength);
            // The reads follow input index, not the order of the locals above: 14 is Img
            // Compression and 17 is Resize Longer Edge, as in registration order.
            DA.GetData(14, ref compression);
            DA.GetData(15, ref maxShift);
            DA.GetData(16, ref baseShift);
            DA.GetData(17, ref longEdge);

            param["ltx_img_strength"]         = strength;
            param["ltx_img_compression"]      = compression;
            param["ltx_max_shift"]            = maxShift;
            param["ltx_base_shift"]           = baseShift;
            param["ltx_resize_longer_edge"]   = longEdge;

            // ---- LoRA overrides ----
            string loraName = "";
            DA.GetData(18, ref loraName);
            DA.GetData(19, ref loraStr);

            // A blank LoRA name leaves the lora key out, but lora_strength is always written, so
            // the dictionary can hold a strength with no name.
            if (!string.IsNullOrWhiteSpace(loraName)) param["lora"] = loraName;
            param["lora_strength"] = loraStr;

            // ---- Model overrides (only add if non-empty) ----
            string ckpt   = "";
            string tEnc   = "";
            string audio  = "";
            string ups    = "";

            // Indices 20 to 23 are the last four inputs, and the loop at the end of
            // RegisterInputParams makes all of them optional.
            DA.GetData(20, ref ckpt);
            DA.GetData(21, ref tEnc);
            DA.GetData(22, ref audio);
            DA.GetData(23, ref ups);

            if (!string.IsNullOrWhiteSpace(ckpt))  param["checkpoint"]    = ckpt;
            if (!string.IsNullOrWhiteSpace(tEnc))  param["text_encoder"]  = tEnc;
            // The Audio VAE input is stored under audio_vae_model, a key that differs from the
            // input's name.
            if (!string.IsNullOrWhiteSpace(audio)) param["audio_vae_model"] = audio;
            if (!string.IsNullOrWhiteSpace(ups))   param["upscale_model"] = ups;

            // WriteIndented produces multi-line JSON. The dictionary is rebuilt from scratch on
            // every solve, so nothing carries over between runs.
            DA.SetData(0, JsonSerializer.Serialize(param,
                new JsonSerializerOptions { WriteIndented = true }));
        }

        // ----------------------------------------------------------------
        
        public override Guid ComponentGuid => new Guid("7D3C6AEF-240D-48C3-A6B2-0A0A4ED9D60B");
        /// <summary>
        /// The toolbar icon comes from the project resources. The GUID above must stay fixed so
        /// that saved documents can reload this component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.LTXVWorkflowParams;

    }
}
