/*
 * Collects the inputs of a Grasshopper component into an indented JSON object of settings for a
 * ComfyUI Flux ControlNet workflow with an optional LoRA. SolveInstance reads eighteen inputs by
 * the index order set in RegisterInputParams, then writes keys in groups. A LoRA name brings its
 * two strengths with it, and a ControlNet model name brings its strength, union type and end
 * percent. Without the name, those dependent values are dropped even if they were wired in. A seed
 * of -1 is replaced by a new random number on each solve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using Grasshopper.Kernel;

namespace DorteTor.Components.ImageToImage
{
    // ──────────────────────────────────────────────────────────
    //  PARAM  –  FLUX CONTROLNET    (ComfyUI workflow)
    // ──────────────────────────────────────────────────────────
    public class FluxWorkflowParams : GH_Component
    {
        public FluxWorkflowParams()
            : base("Flux ITI Parameters", "Flux ITI Params",
                   "Adjust ComfyUI Flux ControlNet workflow parameters",
                   "DorteTor", "ImageToImage") { }

        /// <summary>
        /// Third group of the ImageToImage panel, the same group as the Flux Kontext parameters
        /// component.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Positive Prompt", "Positive", "Positive text prompt", GH_ParamAccess.item, "");
            p.AddTextParameter("Checkpoint", "Checkpoint", "Flux checkpoint filename - Supports Flux Compact Version", GH_ParamAccess.item, "");
            p.AddTextParameter("LoRA", "LoRA", "LoRA filename (leave empty to skip)", GH_ParamAccess.item, "");
            p.AddNumberParameter("LoRA Strength", "LoRAStr", "LoRA model strength", GH_ParamAccess.item, 0.6);
            p.AddNumberParameter("LoRA Clip Strength", "LoRAClipStr", "LoRA clip strength", GH_ParamAccess.item, 0.6);
            p.AddTextParameter("Input Image", "Img", "Path to input image", GH_ParamAccess.item, "");
            p.AddTextParameter("Output Path", "Out", "Output filename prefix", GH_ParamAccess.item, "");
            p.AddIntegerParameter("Seed", "Seed", "Random seed (-1 = random)", GH_ParamAccess.item, -1);
            p.AddIntegerParameter("Steps", "Steps", "Sampling steps", GH_ParamAccess.item, 35);
            p.AddNumberParameter("CFG", "CFG", "CFG scale (Flux usually 1)", GH_ParamAccess.item, 1.0);
            p.AddTextParameter("Sampler", "Sampler", "Sampler name", GH_ParamAccess.item, "euler");
            p.AddTextParameter("Scheduler", "Scheduler", "Scheduler name", GH_ParamAccess.item, "simple");
            p.AddNumberParameter("Flux Guidance", "Guidance", "FluxGuidance node guidance value", GH_ParamAccess.item, 3.5);
            p.AddTextParameter("ControlNet Model", "CN", "ControlNet model filename", GH_ParamAccess.item, "");
            p.AddTextParameter("ControlNet Pre", "CNPre", "AIO preprocessor name", GH_ParamAccess.item, "");
            p.AddNumberParameter("ControlNet Strength", "CNStr", "ControlNet strength", GH_ParamAccess.item, 0.7);
            p.AddTextParameter("ControlNet Union Type", "CNTyp", "ControlNet Union Type", GH_ParamAccess.item, "auto");
            p.AddNumberParameter("ControlNet End Percent", "CNEP", "ControlNet End Percent", GH_ParamAccess.item, 0.8);

            // Starting at index 1 marks every input optional except the positive prompt.
            for (int i = 1; i < p.ParamCount; i++)
                p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "Serialised parameter dictionary", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var parameters = new Dictionary<string, object>();

            // "cnPre" holds the preprocessor name from input 14, whatever preprocessor is chosen,
            // and "cnEnd" holds the ControlNet end percent.
            string positive = "", checkpoint = "", lora = "", input = "", output = "",
                   sampler = "", scheduler = "", cn = "", cnPre = "", cnType = "";
            // Initial values equal the registered defaults and survive when GetData finds no data
            // for that input.
            double loraStr = 0.6, loraClip = 0.6, cfg = 1.0,
                   guidance = 3.5, cnStr = 0.7,cnEnd=0.8;
            int seed = -1, steps = 35;

            // These indices follow the registration order exactly; reordering inputs requires
            // renumbering every call below.
            DA.GetData(0, ref positive);
            DA.GetData(1, ref checkpoint);
            DA.GetData(2, ref lora);
            DA.GetData(3, ref loraStr);
            DA.GetData(4, ref loraClip);
            DA.GetData(5, ref input);
            DA.GetData(6, ref output);
            DA.GetData(7, ref seed);
            DA.GetData(8, ref steps);
            DA.GetData(9, ref cfg);
            DA.GetData(10, ref sampler);
            DA.GetData(11, ref scheduler);
            DA.GetData(12, ref guidance);
            DA.GetData(13, ref cn);
            DA.GetData(14, ref cnPre);
            DA.GetData(15, ref cnStr);
            DA.GetData(16, ref cnType);
            DA.GetData(17, ref cnEnd);

            if (!string.IsNullOrWhiteSpace(positive)) parameters["positive_prompt"] = positive;
            if (!string.IsNullOrWhiteSpace(checkpoint)) parameters["checkpoint"] = checkpoint;
            // The LoRA strengths only mean something with a LoRA file, so both are written only
            // inside this block. For example, with LoRA empty and LoRAStr set to 0.9, no lora key
            // appears at all.
            if (!string.IsNullOrWhiteSpace(lora))
            {
                parameters["lora"] = lora;
                parameters["lora_strength"] = loraStr;
                parameters["lora_strength_clip"] = loraClip;
            }
            if (!string.IsNullOrWhiteSpace(input)) parameters["input_image"] = input;
            if (!string.IsNullOrWhiteSpace(output)) parameters["output_path"] = output;
            // Exactly -1 becomes a random non-negative int from Random.Shared.Next(), new on every
            // solve; any other seed, negative or not, is kept as given.
            parameters["seed"] = seed == -1 ? Random.Shared.Next() : seed;
            parameters["steps"] = steps;
            parameters["cfg_scale"] = cfg;
            // Sampler and scheduler are written even when blank, unlike the other text inputs.
            parameters["sampler"] = sampler;
            parameters["scheduler"] = scheduler;
            parameters["flux_guidance"] = guidance;
            // The strength, union type and end percent follow the ControlNet model: with CN blank
            // none of the four keys appear, even if CNStr or CNEP were changed.
            if (!string.IsNullOrWhiteSpace(cn))
            {
                parameters["controlnet_model"] = cn;
                parameters["controlnet_strength"] = cnStr;
                // The union type is written as given, even blank, once a model is set; its default
                // is "auto".
                parameters["controlnet_union_type"] = cnType;
                parameters["controlnet_end_percent"] = cnEnd;
            }
            // The preprocessor key does not depend on the ControlNet model, so it can appear with
            // no controlnet_model key.
            if (!string.IsNullOrWhiteSpace(cnPre)) parameters["controlnet_preprocessor"] = cnPre;

            // The indented dictionary text is the only output; ints and doubles come out as JSON
            // numbers.
            DA.SetData(0, JsonSerializer.Serialize(parameters, new JsonSerializerOptions
            {
                WriteIndented = true
            }));
        }

        /// <summary>
        /// Grasshopper uses this GUID to find the component type in saved definitions, so changing
        /// it breaks existing files that use it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("7C4615AE-EA42-40F9-A88F-9B175C37CB86");

        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.FluxWorkflowParams;

    }

}
