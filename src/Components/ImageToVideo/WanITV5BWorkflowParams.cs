/*
 * Gathers prompt, image, video size, timing, sampler and model settings from Grasshopper and emits
 * them as one indented JSON object for a ComfyUI Wan 2.2 image-to-video workflow. SolveInstance
 * reads its seventeen inputs by the index order set in RegisterInputParams, so adding or moving an
 * input means renumbering the later GetData calls. Text settings are included only when non-blank.
 * Width, height, length, fps, seed, steps, CFG, sampler, scheduler and shift are always written. A
 * seed of -1 is replaced by a new random value on each solve, so the JSON records the seed
 * actually used.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;

namespace DorteTor.Components.ImageToVideo
{
    /// <summary>
    /// Grasshopper component whose only output is the JSON string.
    /// </summary>
    public class WanITV5BWorkflowParams : GH_Component
    {
        public WanITV5BWorkflowParams()
          : base("Wan ITV 5B Parameters",
                 "Wan ITV 5B",
                 "Adjust ComfyUI Wan 2.2 Image-to-Video workflow parameters (5B)",
                 "DorteTor", "ImageToVideo")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            // The node numbers in these tooltips are guidance for the user. The code itself emits
            // only key names such as positive_prompt, never node ids.
            p.AddTextParameter(
                "Positive Prompt", "Pos",
                "Motion / generation prompt for the video.\n" +
                "  Node 6 → CLIPTextEncode (Prompt).text",
                GH_ParamAccess.item, ""
            );
            p.AddTextParameter(
                "Negative Prompt", "Neg",
                "Negative prompt. Leave empty to keep the workflow default\n" +
                "(ships with a Chinese-language default negative).\n" +
                "  Node 7 → CLIPTextEncode (Prompt Neg).text",
                GH_ParamAccess.item, ""
            );
            p.AddTextParameter(
                "Input Image", "Img",
                "Filename of the source image for LoadImage.\n" +
                "  Default: example.png\n" +
                "  Node 56 → LoadImage.image",
                GH_ParamAccess.item, ""
            );
            p.AddTextParameter(
                "Output Path", "Out",
                "Filename prefix for SaveVideo output.\n" +
                "  Default: video/ComfyUI\n" +
                "  Node 58 → SaveVideo.filename_prefix",
                GH_ParamAccess.item, ""
            );
            p.AddIntegerParameter(
                "Width", "W",
                "Latent / video width in pixels.\n" +
                "  Default: 1280\n" +
                "  Node 55 → Wan22ImageToVideoLatent.width",
                GH_ParamAccess.item, 1280
            );
            p.AddIntegerParameter(
                "Height", "H",
                "Latent / video height in pixels.\n" +
                "  Default: 704\n" +
                "  Node 55 → Wan22ImageToVideoLatent.height",
                GH_ParamAccess.item, 704
            );
            // Length counts frames. With the defaults, 121 frames at 24 FPS gives about 5.04
            // seconds of video.
            p.AddIntegerParameter(
                "Length", "Len",
                "Number of frames.\n" +
                "  Default: 121  (≈5 s @ 24 fps)\n" +
                "  Node 55 → Wan22ImageToVideoLatent.length",
                GH_ParamAccess.item, 121
            );
            // FPS is a number input, so a fractional rate such as 23.976 passes through as a
            // double.
            p.AddNumberParameter(
                "FPS", "FPS",
                "Frames per second for video output.\n" +
                "  Default: 24\n" +
                "  Node 57 → CreateVideo.fps",
                GH_ParamAccess.item, 24.0
            );
            p.AddIntegerParameter(
                "Seed", "Seed",
                "Random seed. -1 = randomise each run.\n" +
                "  Node 3 → KSampler.seed",
                GH_ParamAccess.item, -1
            );
            p.AddIntegerParameter(
                "Steps", "Steps",
                "Sampling steps.\n" +
                "  Default: 20\n" +
                "  Node 3 → KSampler.steps",
                GH_ParamAccess.item, 20
            );
            p.AddNumberParameter(
                "CFG", "CFG",
                "CFG scale.\n" +
                "  Default: 5.0\n" +
                "  Node 3 → KSampler.cfg",
                GH_ParamAccess.item, 5.0
            );
            p.AddTextParameter(
                "Sampler", "Sampler",
                "Sampler name.\n" +
                "  Default: uni_pc\n" +
                "  Node 3 → KSampler.sampler_name",
                GH_ParamAccess.item, "uni_pc"
            );
            p.AddTextParameter(
                "Scheduler", "Sched",
                "Scheduler name.\n" +
                "  Default: simple\n" +
                "  Node 3 → KSampler.scheduler",
                GH_ParamAccess.item, "simple"
            );
            // Registered after Scheduler, so the shift is input 13, and SolveInstance reads it at
            // that index after sampler and scheduler.
            p.AddNumberParameter(
                "Sampling Shift", "Shift",
                "ModelSamplingSD3 shift value.\n" +
                "  Default: 8\n" +
                "  Node 48 → ModelSamplingSD3.shift",
                GH_ParamAccess.item, 8.0
            );
            p.AddTextParameter(
                "UNet Model", "UNet",
                "UNet / diffusion model filename.\n" +
                "  Default: wan2.2_ti2v_5B_fp16.safetensors\n" +
                "  Node 37 → UNETLoader.unet_name\n" +
                "Leave empty to keep the workflow default.",
                GH_ParamAccess.item, ""
            );
            p.AddTextParameter(
                "CLIP Model", "CLIP",
                "CLIP / text-encoder filename.\n" +
                "  Default: umt5_xxl_fp8_e4m3fn_scaled.safetensors\n" +
                "  Node 38 → CLIPLoader.clip_name\n" +
                "Leave empty to keep the workflow default.",
                GH_ParamAccess.item, ""
            );
            p.AddTextParameter(
                "VAE Model", "VAE",
                "VAE filename.\n" +
                "  Default: wan2.2_vae.safetensors\n" +
                "  Node 39 → VAELoader.vae_name\n" +
                "Leave empty to keep the workflow default.",
                GH_ParamAccess.item, ""
            );

            // Only the positive prompt (index 0) is non-optional. Every other input, including the
            // negative prompt, may be left unconnected.
            for (int i = 1; i < p.ParamCount; i++)
                p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON",
                "Serialised parameter dictionary for the 5B workflow patcher.",
                GH_ParamAccess.item);
        }

        protected override System.Drawing.Bitmap Icon
               => Properties.Resources.WAN225BWorkflowParams;

        /// <summary>
        /// Reads inputs 0 to 16 by position, turns them into dictionary entries and writes the JSON
        /// to output 0. The locals' initial values match the registered defaults and apply only
        /// when GetData finds no data.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var paramDict = new Dictionary<string, object>();

            string posPrompt = "";
            string negPrompt = "";
            DA.GetData(0, ref posPrompt);
            DA.GetData(1, ref negPrompt);

            string inputImage = "";
            string outputPath = "";
            DA.GetData(2, ref inputImage);
            DA.GetData(3, ref outputPath);

            int width = 1280;
            int height = 704;
            int length = 121;
            DA.GetData(4, ref width);
            DA.GetData(5, ref height);
            DA.GetData(6, ref length);

            double fps = 24.0;
            DA.GetData(7, ref fps);

            int seed = -1;
            int steps = 20;
            double cfgScale = 5.0;
            double wanShift = 8.0;
            string samplerName = "uni_pc";
            string scheduler = "simple";
            DA.GetData(8, ref seed);
            DA.GetData(9, ref steps);
            DA.GetData(10, ref cfgScale);
            DA.GetData(11, ref samplerName);
            DA.GetData(12, ref scheduler);
            DA.GetData(13, ref wanShift);

            string unetModel = "";
            string clipModel = "";
            string vaeModel = "";
            DA.GetData(14, ref unetModel);
            DA.GetData(15, ref clipModel);
            DA.GetData(16, ref vaeModel);

            // Whitespace-only text counts as blank, so its key is left out rather than written
            // empty.
            if (!string.IsNullOrWhiteSpace(posPrompt)) paramDict["positive_prompt"] = posPrompt;
            if (!string.IsNullOrWhiteSpace(negPrompt)) paramDict["negative_prompt"] = negPrompt;
            if (!string.IsNullOrWhiteSpace(inputImage)) paramDict["input_image"] = inputImage;
            if (!string.IsNullOrWhiteSpace(outputPath)) paramDict["output_path"] = outputPath;

            // Size, length and fps are written unconditionally and as given. For example, W 1280,
            // H 704, Len 121 and FPS 24 appear as exactly those four numbers.
            paramDict["width"] = width;
            paramDict["height"] = height;
            paramDict["length"] = length;
            paramDict["fps"] = fps;
            // -1 becomes Random.Shared.Next(), which is non-negative, on each solve. Any other
            // seed, including other negatives, is kept.
            paramDict["seed"] = seed == -1 ? Random.Shared.Next() : seed;
            paramDict["steps"] = steps;
            paramDict["cfg_scale"] = cfgScale;
            // Sampler and scheduler are always written, even when blank.
            paramDict["sampler"] = samplerName;
            paramDict["scheduler"] = scheduler;
            // The shift goes under wan_sampling_shift; none of the other components here write
            // this key.
            paramDict["wan_sampling_shift"] = wanShift;

            // Model keys appear only when a filename is given. With all three blank, none of
            // unet_model, clip_model or vae_model is present.
            if (!string.IsNullOrWhiteSpace(unetModel)) paramDict["unet_model"] = unetModel;
            if (!string.IsNullOrWhiteSpace(clipModel)) paramDict["clip_model"] = clipModel;
            if (!string.IsNullOrWhiteSpace(vaeModel)) paramDict["vae_model"] = vaeModel;

            // System.Text.Json serialises the boxed values by runtime type, so width and length
            // become JSON integers and fps becomes a JSON number.
            DA.SetData(0, JsonSerializer.Serialize(paramDict,
                new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Fixed GUID that identifies this component in saved Grasshopper documents; changing it
        /// breaks existing definitions that reference it.
        /// </summary>
        public override Guid ComponentGuid => new("271DF052-D83C-4A62-AFAA-BD410A5F057B");
    }
}
