/*
 * Builds the parameter set for a Flux text-to-image workflow and emits it as indented JSON text.
 * Fourteen inputs are read by index into locals that start at the same values as the input
 * defaults. Blank text inputs are dropped from the dictionary. The LoRA name gates its two
 * strength values, and the sampling numbers, Flux guidance and a resolved seed are always
 * included.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using DorteTor.Properties;
using Grasshopper.Kernel;

namespace DorteTor.Components.TextToImage
{
    public class FluxTTIWorkflowParams : GH_Component
    {
        public FluxTTIWorkflowParams()
            : base("Flux TTI Parameters", "Flux TTI Params",
                   "Adjust ComfyUI Flux Text-to-Image workflow parameters",
                   "DorteTor", "TextToImage") { }

        /// <summary>
        /// The third ribbon group places this component beside the Flux Krea one, which also uses
        /// tertiary.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Positive Prompt", "Positive", "Positive text prompt", GH_ParamAccess.item, "");
            // The checkpoint key written here is "checkpoint", not the separate UNET, VAE and CLIP
            // names used by the Krea variant.
            p.AddTextParameter("Checkpoint", "Checkpoint", "Flux compact checkpoint filename", GH_ParamAccess.item, "");
            // An empty or whitespace name suppresses the LoRA name and both strengths in the
            // output.
            p.AddTextParameter("LoRA", "LoRA", "LoRA filename (empty = skip / without-LoRA)", GH_ParamAccess.item, "");
            p.AddNumberParameter("LoRA Strength",      "LoRAStr",     "LoRA model + clip strength", GH_ParamAccess.item, 0.6);
            p.AddNumberParameter("LoRA Clip Strength", "LoRAClipStr", "LoRA clip strength",         GH_ParamAccess.item, 0.6);
            p.AddTextParameter("Output Path", "Out", "Output filename prefix", GH_ParamAccess.item, "");
            p.AddIntegerParameter("Width",   "W",    "Latent width  (EmptySD3LatentImage)",  GH_ParamAccess.item, 1344);
            p.AddIntegerParameter("Height",  "H",    "Latent height (EmptySD3LatentImage)",  GH_ParamAccess.item, 768);
            p.AddIntegerParameter("Seed",    "Seed", "Random seed (-1 = random)",            GH_ParamAccess.item, -1);
            p.AddIntegerParameter("Steps",         "Steps",    "Sampling steps",                GH_ParamAccess.item, 35);
            p.AddNumberParameter("CFG",            "CFG",      "CFG scale (Flux default 1)",    GH_ParamAccess.item, 1.0);
            p.AddTextParameter("Sampler",          "Sampler",  "Sampler name",                  GH_ParamAccess.item, "euler");
            p.AddTextParameter("Scheduler",        "Scheduler", "Scheduler name",               GH_ParamAccess.item, "simple");
            p.AddNumberParameter("Flux Guidance",  "Guidance", "FluxGuidance node value",       GH_ParamAccess.item, 3.5);
            // Only input 0, the positive prompt, remains required.
            for (int i = 1; i < p.ParamCount; i++) p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "Serialised parameter dictionary", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var pm = new Dictionary<string, object>();
            // Sampler and scheduler locals start empty, and that empty value is serialised if
            // GetData does not assign them.
            string positivePrompt = "", checkpoint = "", lora = "", outputPath = "", sampler = "", scheduler = "";
            double loraStrength = 0.6,
                   loraClip = 0.6,
                   cfg = 1.0,
                   fluxGuidance = 3.5;
            int width = 1344, height = 768,
                seed = -1, steps = 35;

            // The indices must line up with the registration order above: for example, 13 is Flux
            // Guidance because it was added last.
            DA.GetData(0, ref positivePrompt);
            DA.GetData(1, ref checkpoint);
            DA.GetData(2, ref lora);
            DA.GetData(3, ref loraStrength);
            DA.GetData(4, ref loraClip);
            DA.GetData(5, ref outputPath);
            DA.GetData(6,  ref width);
            DA.GetData(7,  ref height);
            DA.GetData(8,  ref seed);
            DA.GetData(9, ref steps);
            DA.GetData(10, ref cfg);
            DA.GetData(11, ref sampler);
            DA.GetData(12, ref scheduler);
            DA.GetData(13, ref fluxGuidance);

            if (!string.IsNullOrWhiteSpace(positivePrompt)) pm["positive_prompt"] = positivePrompt;
            if (!string.IsNullOrWhiteSpace(checkpoint)) pm["checkpoint"] = checkpoint;
            // The strengths are tied to the name. With LoRA left blank and LoRA Strength set to
            // 0.9, none of lora, lora_strength or lora_strength_clip appears.
            if (!string.IsNullOrWhiteSpace(lora))
            {
                pm["lora"] = lora;
                pm["lora_strength"]      = loraStrength;
                pm["lora_strength_clip"] = loraClip;
            }
            if (!string.IsNullOrWhiteSpace(outputPath)) pm["output_path"] = outputPath;

            pm["width"]         = width;
            pm["height"]        = height;
            // Only the sentinel -1 triggers Random.Shared.Next(); a seed of 0 or -7 is emitted as
            // given.
            pm["seed"]          = seed == -1 ? Random.Shared.Next() : seed;
            pm["steps"]         = steps;
            pm["cfg_scale"]     = cfg;
            pm["sampler"]       = sampler;
            pm["scheduler"]     = scheduler;
            // flux_guidance is always present, defaulting to 3.5, independent of cfg_scale, which
            // defaults to 1.
            pm["flux_guidance"] = fluxGuidance;

            // The options object is created on every solve; WriteIndented only affects whitespace,
            // not the keys or values produced.
            DA.SetData(0, JsonSerializer.Serialize(pm, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// This GUID identifies the component inside saved definitions and must stay fixed.
        /// </summary>
        public override Guid ComponentGuid    => new Guid("1A2B3C4D-5E6F-7890-AB12-34567890CD01");
        protected override Bitmap Icon        => Resources.FluxTTIWorkflowParams;
    }
}
