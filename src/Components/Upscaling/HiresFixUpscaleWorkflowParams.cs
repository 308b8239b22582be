/*
 * Turns the inputs of one Grasshopper component into an indented JSON object of settings for an
 * ESRGAN upscale followed by a re-diffusion pass. Grasshopper calls RegisterInputParams and
 * RegisterOutputParams to build twelve inputs and one text output. It then calls SolveInstance on
 * each solve. That method reads the inputs by position, leaves out blank text values, replaces a
 * seed of -1 with a random one and writes the serialised dictionary to the output. The indices in
 * SolveInstance must stay in the same order as the inputs are registered.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Grasshopper.Kernel;

namespace DorteTor.Components.Upscaling
{
    /// <summary>
    /// Generates a JSON parameter block for the ComfyUI upscale-with-hires-fix
    /// (ESRGAN + re-diffusion) workflow.
    /// </summary>
    public class HiresFixUpscaleWorkflowParams : GH_Component
    {
        public HiresFixUpscaleWorkflowParams() : base(
            "Esergan Upscale Parameters", "Esergan Upscale Params",
            "Adjust ComfyUI ESRGAN + hires-fix upscale workflow parameters",
            "DorteTor", "Upscaling") { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Positive Prompt", "Positive", "Positive prompt for re-diffusion pass", GH_ParamAccess.item, "");
            p.AddTextParameter("Negative Prompt", "Negative", "Negative prompt for re-diffusion pass", GH_ParamAccess.item, "");
            p.AddTextParameter("Checkpoint", "Checkpoint", "SD checkpoint used for re-diffusion", GH_ParamAccess.item, "");
            p.AddTextParameter("Upscale Model", "Model", "UpscaleModelLoader filename (ESRGAN model)", GH_ParamAccess.item, "RealESRGAN_x4.pth");
            p.AddTextParameter("Input Image", "Img", "Path to the image to upscale", GH_ParamAccess.item, "");
            p.AddTextParameter("Output Path", "Out", "Output filename prefix", GH_ParamAccess.item, "");
            p.AddIntegerParameter("Seed", "Seed", "Random seed (-1 = random)", GH_ParamAccess.item, -1);
            p.AddIntegerParameter("Steps", "Steps", "Re-diffusion steps", GH_ParamAccess.item, 14);
            p.AddNumberParameter("CFG", "CFG", "CFG scale", GH_ParamAccess.item, 8.0);
            p.AddTextParameter("Sampler", "Sampler", "Sampler name", GH_ParamAccess.item, "uni_pc_bh2");
            p.AddTextParameter("Scheduler", "Scheduler", "Scheduler name", GH_ParamAccess.item, "normal");
            p.AddNumberParameter("Denoise", "Denoise", "Re-diffusion denoise strength (0–1)", GH_ParamAccess.item, 0.5);

            // The loop starts at 2, so the positive and negative prompts stay required and every
            // later input is marked optional.
            for (int i = 2; i < p.ParamCount; i++)
                p[i].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "Serialised parameter dictionary", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var parameters = new Dictionary<string, object>();

            // GetData returns false and leaves a local untouched when its input has no data, so
            // these initial values are the fallbacks. They match the registered defaults, except
            // that sampler and scheduler fall back to empty strings rather than uni_pc_bh2 and
            // normal.
            string pos = "", neg = "", ckpt = "", upModel = "", img = "", outp = "",
                   sampler = "", scheduler = "";
            double cfgScale = 8.0, denoise = 0.5;
            int seed = -1, steps = 14;

            DA.GetData(0, ref pos);
            DA.GetData(1, ref neg);
            DA.GetData(2, ref ckpt);
            DA.GetData(3, ref upModel);
            DA.GetData(4, ref img);
            DA.GetData(5, ref outp);
            DA.GetData(6, ref seed);
            DA.GetData(7, ref steps);
            DA.GetData(8, ref cfgScale);
            DA.GetData(9, ref sampler);
            DA.GetData(10, ref scheduler);
            DA.GetData(11, ref denoise);

            // A text key is added only when its value has a non-whitespace character. A blank
            // prompt, checkpoint or path therefore leaves the key out of the JSON rather than
            // writing an empty string.
            if (!string.IsNullOrWhiteSpace(pos)) parameters["positive_prompt"] = pos;
            if (!string.IsNullOrWhiteSpace(neg)) parameters["negative_prompt"] = neg;
            if (!string.IsNullOrWhiteSpace(ckpt)) parameters["checkpoint"] = ckpt;
            if (!string.IsNullOrWhiteSpace(upModel)) parameters["upscale_model"] = upModel;
            if (!string.IsNullOrWhiteSpace(img)) parameters["input_image"] = img;
            if (!string.IsNullOrWhiteSpace(outp)) parameters["output_path"] = outp;
            // A seed of -1 is swapped for a fresh Random.Shared.Next() value, which is
            // non-negative, so the JSON never carries -1 and each solve with -1 yields a different
            // seed. Any other value, including other negatives, passes through as given.
            parameters["seed"] = seed == -1 ? Random.Shared.Next() : seed;
            parameters["steps"] = steps;
            parameters["cfg_scale"] = cfgScale;
            // Unlike the text keys above, sampler and scheduler are written even when empty, so an
            // empty input appears in the JSON as an empty string.
            parameters["sampler"] = sampler;
            parameters["scheduler"] = scheduler;
            parameters["denoise"] = denoise;

            // Values are typed object and are serialised by their runtime type. Seed, steps,
            // cfg_scale and denoise therefore come out as JSON numbers rather than strings, each
            // key on its own indented line.
            DA.SetData(0, JsonSerializer.Serialize(parameters, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Grasshopper identifies the component in saved documents by this GUID, so changing it
        /// stops existing definitions from finding it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("9C0D1E2F-3A4B-5678-2390-123456789D09");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.HiresFixUpscaleWorkflowParams;
    }
}
