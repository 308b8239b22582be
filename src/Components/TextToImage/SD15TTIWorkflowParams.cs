/*
 * Gathers SD 1.5 text-to-image settings into a dictionary and outputs it as indented JSON. The
 * positive and negative prompts are the two required inputs. The remaining twelve inputs are
 * optional and fall back to their local initializers when not read. Text fields appear only when
 * non-blank, LoRA strengths only alongside a LoRA name, and size, seed, steps, CFG, sampler and
 * scheduler always appear, with a seed of -1 replaced by a random non-negative value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using DorteTor.Properties;
using Grasshopper.Kernel;

namespace DorteTor.Components.TextToImage
{
    public class SD15TTIWorkflowParams : GH_Component
    {
        public SD15TTIWorkflowParams()
            : base("SD 1.5 TTI Parameters", "SD15 TTI Params",
                   "Adjust ComfyUI SD 1.5 Text-to-Image workflow parameters",
                   "DorteTor", "TextToImage") { }

        /// <summary>
        /// Secondary exposure groups this with the SDXL component in the panel's second section.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Positive Prompt", "Positive", "Positive text prompt", GH_ParamAccess.item, "");
            // Unlike the Flux variants, a negative prompt input exists here and is written as
            // "negative_prompt".
            p.AddTextParameter("Negative Prompt", "Negative", "Negative text prompt", GH_ParamAccess.item, "");
            p.AddTextParameter("Checkpoint",  "Checkpoint", "SD 1.5 checkpoint filename",          GH_ParamAccess.item, "");
            p.AddTextParameter("LoRA",        "LoRA",       "LoRA filename (empty = no LoRA)",     GH_ParamAccess.item, "");
            // The local initializers reuse these defaults, 1.0 and 0.6, so an unread strength
            // still emits the registered default.
            p.AddNumberParameter("LoRA Strength",      "LoRAStr",     "LoRA model + clip strength", GH_ParamAccess.item, 1.0);
            p.AddNumberParameter("LoRA Clip Strength", "LoRAClipStr", "LoRA clip strength",         GH_ParamAccess.item, 0.6);
            p.AddTextParameter("Output Path", "Out", "Output filename prefix", GH_ParamAccess.item, "");
            p.AddIntegerParameter("Width",   "W",    "Latent width",                          GH_ParamAccess.item, 512);
            p.AddIntegerParameter("Height",  "H",    "Latent height",                         GH_ParamAccess.item, 512);
            p.AddIntegerParameter("Seed",    "Seed", "Random seed (-1 = random)",             GH_ParamAccess.item, -1);
            p.AddIntegerParameter("Steps",   "Steps",      "Sampling steps",                  GH_ParamAccess.item, 20);
            p.AddNumberParameter("CFG",      "CFG",        "CFG scale",                       GH_ParamAccess.item, 7.0);
            p.AddTextParameter("Sampler",    "Sampler",    "Sampler name",                    GH_ParamAccess.item, "dpmpp_2m");
            p.AddTextParameter("Scheduler",  "Scheduler",  "Scheduler name",                  GH_ParamAccess.item, "karras");
            // The loop starts at 2, so both prompts stay required and inputs 2 to 13 are optional.
            for (int i = 2; i < p.ParamCount; i++) p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "Serialised parameter dictionary", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var pm = new Dictionary<string, object>();
            // Sampler and scheduler start as empty strings here, while the registered defaults are
            // "dpmpp_2m" and "karras", and the key is written either way.
            string positivePrompt = "", negativePrompt = "", checkpoint = "", lora = "", outputPath = "", sampler = "", scheduler = "";
            double loraStrength = 1.0, loraClip = 0.6, cfg = 7.0;
            int width = 512, height = 512,
                seed = -1, steps = 20;

            // Each index matches its AddXParameter position: 3 is LoRA, 4 and 5 are its strengths,
            // 7 and 8 are width and height.
            DA.GetData(0, ref positivePrompt);
            DA.GetData(1, ref negativePrompt);
            DA.GetData(2, ref checkpoint);
            DA.GetData(3, ref lora);
            DA.GetData(4, ref loraStrength);
            DA.GetData(5, ref loraClip);
            DA.GetData(6, ref outputPath);
            DA.GetData(7,  ref width);
            DA.GetData(8,  ref height);
            DA.GetData(9,  ref seed);
            DA.GetData(10, ref steps);
            DA.GetData(11, ref cfg);
            DA.GetData(12, ref sampler);
            DA.GetData(13, ref scheduler);

            // Whitespace-only prompts count as blank, so a negative prompt of a single space
            // produces no negative_prompt key.
            if (!string.IsNullOrWhiteSpace(positivePrompt)) pm["positive_prompt"] = positivePrompt;
            if (!string.IsNullOrWhiteSpace(negativePrompt)) pm["negative_prompt"] = negativePrompt;
            if (!string.IsNullOrWhiteSpace(checkpoint))     pm["checkpoint"]      = checkpoint;
            // A LoRA name pulls both strengths into the output. Without one, the strength inputs
            // are read but discarded.
            if (!string.IsNullOrWhiteSpace(lora))
            {
                pm["lora"] = lora;
                pm["lora_strength"]      = loraStrength;
                pm["lora_strength_clip"] = loraClip;
            }
            if (!string.IsNullOrWhiteSpace(outputPath)) pm["output_path"] = outputPath;

            pm["width"]     = width;
            pm["height"]    = height;
            // A seed of 42 is written as 42. A seed of -1 becomes Random.Shared.Next(), so the
            // JSON differs on each recompute.
            pm["seed"]      = seed == -1 ? Random.Shared.Next() : seed;
            pm["steps"]     = steps;
            // The output key is "cfg_scale" even though the input is named CFG.
            pm["cfg_scale"] = cfg;
            pm["sampler"]   = sampler;
            pm["scheduler"] = scheduler;

            DA.SetData(0, JsonSerializer.Serialize(pm, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Grasshopper matches saved components to this GUID, so it must not change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("6F7A8B9C-0D1E-2345-F067-890123456A06");
        protected override Bitmap Icon => Resources.SD15TTIWorkflowParams;
    }
}
