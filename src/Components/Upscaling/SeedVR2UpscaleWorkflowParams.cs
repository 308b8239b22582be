/*
 * Builds an indented JSON object of SeedVR2 image-upscale settings from seven optional Grasshopper
 * inputs. SolveInstance reads the inputs back by the indices they were registered at and drops
 * blank text values. It replaces a seed of -1 with a random one and always writes the two
 * resolution integers.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Grasshopper.Kernel;

namespace DorteTor.Components.Upscaling
{
    /// <summary>
    /// Generates a JSON parameter block for the unified ComfyUI SeedVR2 image
    /// upscale workflow.
    /// </summary>
    public class SeedVR2UpscaleWorkflowParams : GH_Component
    {
        public SeedVR2UpscaleWorkflowParams() : base(
            "SeedVR2 Upscale Parameters", "SeedVR2 Params",
            "Adjust ComfyUI SeedVR2 image upscale workflow parameters",
            "DorteTor", "Upscaling") { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("DiT Model", "DiT", "SeedVR2LoadDiTModel filename\n(simple: seedvr2_ema_3b_fp8_e4m3fn.safetensors\n4K: seedvr2_ema_7b_sharp_fp16.safetensors)", GH_ParamAccess.item, "");
            p.AddTextParameter("VAE Model", "VAE", "SeedVR2LoadVAEModel filename  (e.g. ema_vae_fp16.safetensors)", GH_ParamAccess.item, "");
            p.AddTextParameter("Input Image", "Img", "Path to the image to upscale", GH_ParamAccess.item, "");
            p.AddTextParameter("Output Path", "Out", "Output filename prefix", GH_ParamAccess.item, "");
            p.AddIntegerParameter("Seed", "Seed", "Random seed (-1 = random)", GH_ParamAccess.item, -1);
            p.AddIntegerParameter("Resolution", "Res", "Target long-edge resolution in pixels\n(e.g. 1080 or 4096)", GH_ParamAccess.item, 1080);
            p.AddIntegerParameter("Max Resolution", "MaxRes", "Hard resolution cap; 0 = no cap\n(set equal to Resolution for the 4K variant)", GH_ParamAccess.item, 0);

            // Every input here is optional, the model filenames included. With nothing connected
            // the component still solves, and it emits only seed, seedvr2_resolution and
            // seedvr2_max_resolution.
            for (int i = 0; i < p.ParamCount; i++)
                p[i].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "Serialised parameter dictionary", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var parameters = new Dictionary<string, object>();

            string ditModel = "", vaeModel = "", img = "", outp = "";
            // These fallbacks mirror the registered defaults, so an input without data yields seed
            // -1, resolution 1080 and max resolution 0.
            int seed = -1, resolution = 1080, maxRes = 0;

            DA.GetData(0, ref ditModel);
            DA.GetData(1, ref vaeModel);
            DA.GetData(2, ref img);
            DA.GetData(3, ref outp);
            DA.GetData(4, ref seed);
            DA.GetData(5, ref resolution);
            DA.GetData(6, ref maxRes);

            // The model filenames are written under seedvr2_-prefixed keys, while the image and
            // output keys share their names with the other upscale components.
            if (!string.IsNullOrWhiteSpace(ditModel)) parameters["seedvr2_dit_model"] = ditModel;
            if (!string.IsNullOrWhiteSpace(vaeModel)) parameters["seedvr2_vae_model"] = vaeModel;
            if (!string.IsNullOrWhiteSpace(img)) parameters["input_image"] = img;
            if (!string.IsNullOrWhiteSpace(outp)) parameters["output_path"] = outp;
            // Seed 42 is written as 42, while -1 becomes a non-negative value from
            // Random.Shared.Next() that changes on every solve.
            parameters["seed"] = seed == -1 ? Random.Shared.Next() : seed;
            parameters["seedvr2_resolution"] = resolution;
            // Both resolution values are passed through unchanged, including a 0 cap, and nothing
            // compares them here. A 4K run would send 4096 for both, as the input description
            // suggests.
            parameters["seedvr2_max_resolution"] = maxRes;

            DA.SetData(0, JsonSerializer.Serialize(parameters, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Saved documents find this component by its GUID, so the value must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("0D1E2F3A-4B5C-6789-3401-234567890E10");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.SeedVR2UpscaleWorkflowParams;
    }
}
