/*
 * Collects Flux-2 Klein text-to-image settings from Grasshopper inputs and emits them as one
 * indented JSON object for a workflow editor to consume. RegisterInputParams fixes the input
 * order, and SolveInstance reads each input by that same index, so the two lists must be changed
 * together. Text settings are written only when non-blank. Size, seed, steps, CFG and sampler are
 * always written.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace DorteTor.Components.TextToImage
{
    public class Flux2KleinTTIWorkflowParams : GH_Component
    {
        public Flux2KleinTTIWorkflowParams()
            : base(
                "Flux 2 Klein TTI Parameters",
                "Flux2 TTI Params",
                "Adjust ComfyUI Flux-2 Klein Text-to-Image workflow parameters",
                "DorteTor",
                "TextToImage"
            )
        { }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            p.AddTextParameter("Positive Prompt",  "Positive", "Positive text prompt",                                                    GH_ParamAccess.item, "");
            p.AddTextParameter("Negative Prompt",  "Negative", "Negative text prompt",                                                    GH_ParamAccess.item, "");
            p.AddTextParameter("UNET Model",        "UNET",     "UNETLoader filename  (e.g. flux-2-klein-base-9b-fp8.safetensors)",        GH_ParamAccess.item, "");
            p.AddTextParameter("VAE Model",         "VAE",      "VAELoader filename   (e.g. flux2-vae.safetensors)",                       GH_ParamAccess.item, "");
            p.AddTextParameter("CLIP Model",        "CLIP",     "CLIPLoader filename  (e.g. qwen_3_8b_fp8mixed.safetensors)",              GH_ParamAccess.item, "");
            p.AddTextParameter("Output Path",       "Out",      "Output filename prefix",                                                  GH_ParamAccess.item, "");
            p.AddIntegerParameter("Width",          "W",        "Image width  (PrimitiveInt 'Width' node)",                                GH_ParamAccess.item, 1024);
            p.AddIntegerParameter("Height",         "H",        "Image height (PrimitiveInt 'Height' node)",                               GH_ParamAccess.item, 1024);
            // A value of -1 is replaced by a fresh random seed in SolveInstance. Any other value,
            // negative ones included, is passed through as given.
            p.AddIntegerParameter("Seed",           "Seed",     "Random seed (-1 = random)",                                               GH_ParamAccess.item, -1);
            p.AddIntegerParameter("Steps",          "Steps",    "Sampling steps",                                                           GH_ParamAccess.item, 20);
            p.AddNumberParameter("CFG",            "CFG",      "CFG scale",                                                               GH_ParamAccess.item, 5.0);
            p.AddTextParameter("Sampler",          "Sampler",  "Sampler name",                                                            GH_ParamAccess.item, "euler");
            // Starting at 1 keeps the positive prompt (input 0) required. Every later input falls
            // back to its registered default when left unconnected.
            for (var i = 1; i < p.ParamCount; i++) p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "Serialised parameter dictionary", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Holds only the keys that end up in the JSON. A string key whose input is blank is
            // left out entirely rather than written as an empty string.
            var dict = new Dictionary<string, object>();

            // These starting values remain only when GetData returns false for an input, since a
            // read that succeeds overwrites them.
            string positive       = "";
            string negative       = "";
            string unet           = "";
            string vae            = "";
            string clip           = "";
            string outputPath     = "";
            double cfg            = 5.0;
            int width             = 1024;
            int height            = 1024;
            int seed              = -1;
            int steps             = 20;
            string sampler        = "";


            // The indices follow the registration order in RegisterInputParams: 0–5 are text, 6–9
            // are integers, 10 is the CFG number and 11 is the sampler.
            DA.GetData(0, ref positive);
            DA.GetData(1, ref negative);
            DA.GetData(2, ref unet);
            DA.GetData(3, ref vae);
            DA.GetData(4, ref clip);
            DA.GetData(5, ref outputPath);
            DA.GetData(6, ref width);
            DA.GetData(7, ref height);
            DA.GetData(8, ref seed);
            DA.GetData(9, ref steps);
            DA.GetData(10, ref cfg);
            DA.GetData(11, ref sampler);


            // IsNullOrWhiteSpace also drops a prompt made only of spaces, so no key is emitted for
            // it at all.
            if (!string.IsNullOrWhiteSpace(positive)) dict["positive_prompt"]   = positive;
            if (!string.IsNullOrWhiteSpace(negative)) dict["negative_prompt"]   = negative;
            if (!string.IsNullOrWhiteSpace(unet))     dict["unet_model"]         = unet;
            if (!string.IsNullOrWhiteSpace(vae))      dict["vae_model"]          = vae;
            if (!string.IsNullOrWhiteSpace(clip))     dict["clip_model"]         = clip;
            if (!string.IsNullOrWhiteSpace(outputPath)) dict["output_path"]      = outputPath;
            // These keys are written unconditionally. The names seed, steps, cfg_scale, sampler
            // and output_path are the same ones the upscaling editor's KSampler and SaveImage
            // mappings look up.
            dict["width"]         = width;
            dict["height"]        = height;
            // Random.Shared.Next() returns a non-negative int below int.MaxValue, so each solve
            // with seed -1 yields a different seed, while an input of 42 stays 42.
            dict["seed"]          = seed == -1 ? Random.Shared.Next() : seed;
            dict["steps"]         = steps;
            dict["cfg_scale"]     = cfg;
            // Unlike the text keys above, sampler is written even when it is blank.
            dict["sampler"]       = sampler;

            // Indented output is for readability only. The boxed int and double values serialize
            // as JSON numbers.
            DA.SetData(0, JsonSerializer.Serialize(dict, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Grasshopper uses this GUID to identify the component in saved documents, so changing it
        /// detaches existing instances.
        /// </summary>
        public override Guid ComponentGuid => new Guid("7CD4FFE4-D7BC-4F42-8C7D-3B2B68EB7346");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.Flux2KleinTTIWorkflowParams;
    }
}
