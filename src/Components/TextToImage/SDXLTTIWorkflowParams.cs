/*
 * Produces the JSON parameter set for an SDXL base-plus-refiner text-to-image workflow. Sixteen
 * inputs are read by position into locals seeded with the input defaults, with both prompts
 * required and the rest optional. Non-blank names become keys: prompts, base and refiner
 * checkpoints, output prefix, and a LoRA with its two strengths. Size, seed, steps, CFG, sampler,
 * scheduler and the refiner hand-over step are then always added, and the dictionary is serialised
 * with indentation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using DorteTor.Properties;
using Grasshopper.Kernel;

namespace DorteTor.Components.TextToImage
{
    public class SDXLTTIWorkflowParams : GH_Component
    {
        public SDXLTTIWorkflowParams()
            : base("SDXL TTI Parameters", "SDXL TTI Params",
                   "Adjust ComfyUI SDXL Text-to-Image (base + refiner) workflow parameters",
                   "DorteTor", "TextToImage") { }

        /// <summary>
        /// Shares the second ribbon group with the SD 1.5 component.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Positive Prompt", "Positive", "Positive text prompt (used for both base and refiner)", GH_ParamAccess.item, "");
            p.AddTextParameter("Negative Prompt", "Negative", "Negative text prompt (used for both base and refiner)", GH_ParamAccess.item, "");
            p.AddTextParameter("Checkpoint",      "Checkpoint", "SDXL base checkpoint filename",          GH_ParamAccess.item, "");
            // A blank refiner name omits "checkpoint_refiner" but not "refiner_start_step", which
            // is written unconditionally.
            p.AddTextParameter("Checkpoint Refiner", "Refiner",   "SDXL refiner checkpoint filename",     GH_ParamAccess.item, "");
            p.AddTextParameter("LoRA",            "LoRA",       "LoRA filename applied to base model (empty = skip)", GH_ParamAccess.item, "");
            p.AddNumberParameter("LoRA Strength",      "LoRAStr",     "LoRA model + clip strength", GH_ParamAccess.item, 0.8);
            p.AddNumberParameter("LoRA Clip Strength", "LoRAClipStr", "LoRA clip strength",         GH_ParamAccess.item, 0.6);
            p.AddTextParameter("Output Path", "Out", "Output filename prefix", GH_ParamAccess.item, "");
            p.AddIntegerParameter("Width",  "W",    "Latent width  (SDXL native = 1024)",     GH_ParamAccess.item, 1024);
            p.AddIntegerParameter("Height", "H",    "Latent height (SDXL native = 1024)",     GH_ParamAccess.item, 1024);
            p.AddIntegerParameter("Seed",   "Seed", "Random seed (-1 = random)",               GH_ParamAccess.item, -1);
            // Steps is the combined count. With the defaults, 25 steps and a refiner start of 20,
            // the split described on the RefStart input gives the base steps 0 to 20 and the
            // refiner the last 5.
            p.AddIntegerParameter("Steps",  "Steps",      "Total sampling steps (base + refiner combined)", GH_ParamAccess.item, 25);
            p.AddNumberParameter("CFG",     "CFG",        "CFG scale",                       GH_ParamAccess.item, 7.0);
            p.AddTextParameter("Sampler",   "Sampler",    "Sampler name",                    GH_ParamAccess.item, "dpmpp_2m");
            p.AddTextParameter("Scheduler", "Scheduler",  "Scheduler name",                  GH_ParamAccess.item, "karras");
            // Added last, so it is read at index 15. Any new input placed before it shifts that
            // index.
            p.AddIntegerParameter("Refiner Start Step", "RefStart", "Step at which the refiner takes over (end_at_step for base, start_at_step for refiner)", GH_ParamAccess.item, 20);
            // Indices 0 and 1, the two prompts, stay required. Everything from the checkpoint
            // onward is optional.
            for (int i = 2; i < p.ParamCount; i++) p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "Serialised parameter dictionary", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var pm = new Dictionary<string, object>();
            // Sampler and scheduler begin empty instead of "dpmpp_2m" and "karras", and whatever
            // they hold after reading is serialised.
            string positivePrompt = "", negativePrompt = "", checkpoint = "", refiner = "", lora = "", outputPath = "", sampler = "", scheduler = "";
            double loraStrength = 0.8, loraClip = 0.6, cfg = 7.0;
            int width = 1024, height = 1024,
                seed = -1, steps = 25, refinerStart = 20;

            // The GetData indices follow registration order. Refiner sits at 3, which pushes LoRA
            // to 4 and the outputs prefix to 7, one later than in the SD 1.5 component.
            DA.GetData(0, ref positivePrompt);
            DA.GetData(1, ref negativePrompt);
            DA.GetData(2, ref checkpoint);
            DA.GetData(3, ref refiner);
            DA.GetData(4, ref lora);
            DA.GetData(5, ref loraStrength);
            DA.GetData(6, ref loraClip);
            DA.GetData(7,  ref outputPath);
            DA.GetData(8,  ref width);
            DA.GetData(9,  ref height);
            DA.GetData(10, ref seed);
            DA.GetData(11, ref steps);
            DA.GetData(12, ref cfg);
            DA.GetData(13, ref sampler);
            DA.GetData(14, ref scheduler);
            DA.GetData(15, ref refinerStart);

            if (!string.IsNullOrWhiteSpace(positivePrompt)) pm["positive_prompt"]    = positivePrompt;
            if (!string.IsNullOrWhiteSpace(negativePrompt)) pm["negative_prompt"]    = negativePrompt;
            if (!string.IsNullOrWhiteSpace(checkpoint))     pm["checkpoint"]         = checkpoint;
            // Stored as "checkpoint_refiner", separate from the base "checkpoint" key.
            if (!string.IsNullOrWhiteSpace(refiner))        pm["checkpoint_refiner"] = refiner;
            // The LoRA block is all or nothing: the name and both strengths appear together or not
            // at all.
            if (!string.IsNullOrWhiteSpace(lora))
            {
                pm["lora"] = lora;
                pm["lora_strength"]      = loraStrength;
                pm["lora_strength_clip"] = loraClip;
            }
            if (!string.IsNullOrWhiteSpace(outputPath)) pm["output_path"] = outputPath;

            pm["width"]              = width;
            pm["height"]             = height;
            // -1 is the sole random-seed sentinel. Random.Shared.Next() returns a value from 0 up
            // to int.MaxValue - 1, so the emitted seed is never negative in that case.
            pm["seed"]               = seed == -1 ? Random.Shared.Next() : seed;
            pm["steps"]              = steps;
            pm["cfg_scale"]          = cfg;
            pm["sampler"]            = sampler;
            pm["scheduler"]          = scheduler;
            // Written as received, with no comparison against steps, so a refiner start of 30 with
            // 25 steps reaches the JSON unchanged.
            pm["refiner_start_step"] = refinerStart;

            // Serialising Dictionary<string, object> writes each value by its runtime type, so
            // refiner_start_step comes out as a JSON integer.
            DA.SetData(0, JsonSerializer.Serialize(pm, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Saved definitions reference this GUID, so it has to remain constant.
        /// </summary>
        public override Guid ComponentGuid => new Guid("7A8B9C0D-1E2F-3456-0178-901234567B07");
        protected override Bitmap Icon => Resources.SDXLTTIWorkflowParams;
    }
}
