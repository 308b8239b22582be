/*
 * Collects prompt, model, image-path, sampling and ControlNet settings from Grasshopper inputs and
 * turns them into one indented JSON object for a ComfyUI ControlNet image-to-image workflow.
 * Grasshopper calls RegisterInputParams to fix the input order, and SolveInstance then reads each
 * input by that same position, so the two lists must change together. Text settings are added only
 * when they are non-blank, while width, height, seed, steps, CFG, sampler, scheduler and denoise
 * are always written. A seed of -1 is replaced by a random one on each solve, so the JSON carries
 * the seed that is actually used.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace DorteTor.Components.ImageToImage
{
    /// <summary>
    /// Grasshopper component whose only output is the JSON string, rebuilt on every solve.
    /// </summary>
    public class ControlNetParameters : GH_Component
    {
        public ControlNetParameters()
          : base("ControlNet ITI Parameters",
                 "CN ITI Params",
                 "Adjust ComfyUI controlnet workflow parameters",
                 "DorteTor", "ImageToImage")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Positive Prompt", "Positive", "", GH_ParamAccess.item, "");
            p.AddTextParameter("Negative Prompt", "Negative", "", GH_ParamAccess.item, "");
            p.AddTextParameter("Checkpoint", "Checkpoint", "", GH_ParamAccess.item, "");
            p.AddTextParameter("LoRA", "LoRA", "", GH_ParamAccess.item, "");
            p.AddNumberParameter("LoRA Strength", "LoRAStr", "", GH_ParamAccess.item, 1.0);
            p.AddTextParameter("Input Image", "Img1", "", GH_ParamAccess.item, "");
            p.AddTextParameter("Output Path", "Out", "", GH_ParamAccess.item, "");


            p.AddIntegerParameter("Width", "W", "", GH_ParamAccess.item, 512);
            p.AddIntegerParameter("Height", "H", "", GH_ParamAccess.item, 512);
            // -1 is the signal for a random seed, which is resolved in SolveInstance rather than
            // here.
            p.AddIntegerParameter("Seed", "Seed", "", GH_ParamAccess.item, -1);
            p.AddIntegerParameter("Steps", "Steps", "", GH_ParamAccess.item, 20);
            p.AddNumberParameter("CFG", "CFG", "", GH_ParamAccess.item, 7.0);
            p.AddTextParameter("Sampler", "Sampler", "", GH_ParamAccess.item, "euler");
            p.AddTextParameter("Scheduler", "Scheduler", "", GH_ParamAccess.item, "normal");

            p.AddTextParameter("ControlNet Model", "CN", "", GH_ParamAccess.item, "");
            p.AddTextParameter("ControlNet Pre", "CNPre", "", GH_ParamAccess.item, "");
            p.AddNumberParameter("ControlNet Strength", "CNStr", "", GH_ParamAccess.item, 1.0);
            // The union type reaches the JSON only when a ControlNet model name is also given.
            p.AddTextParameter("ControlNet Union Type", "CNTyp", "ControlNet Union Type", GH_ParamAccess.item, "auto");
            p.AddNumberParameter("Denoise", "Denoise", "", GH_ParamAccess.item, 1.0);



            // Indices 0 and 1, the two prompts, stay non-optional. Every input from Checkpoint
            // onward is optional and falls back to its registered default when left unconnected.
            for (int i = 2; i < p.ParamCount; i++)
                p[i].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "", GH_ParamAccess.item);
        }

        protected override System.Drawing.Bitmap Icon
               => Properties.Resources.ControlNetWorkflowParams;

        /// <summary>
        /// Reads inputs 0 to 18 by position, drops blank text, resolves the seed and writes one
        /// JSON string to output 0. Inserting an input means renumbering every later GetData call.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var paramDict = new Dictionary<string, object>();

            string posPrompt = "", negPrompt = "";
            string checkpoint = "", lora = "";
            string inputImage = "", outputPath = "", cnModel = "", cnPreprocessor = "", cnTyp = "";
            string sampler = "", scheduler = "";

            double loraStrength = 1.0, cfgScale = 7.0, cnStrength = 1.0, denoise = 1.0;
            int width = 1024, height = 768, seed = -1, steps = 20;


            DA.GetData(0, ref posPrompt);
            DA.GetData(1, ref negPrompt);
            DA.GetData(2, ref checkpoint);
            DA.GetData(3, ref lora);
            DA.GetData(4, ref loraStrength);
            DA.GetData(5, ref inputImage);
            DA.GetData(6, ref outputPath);
            DA.GetData(7, ref width);
            DA.GetData(8, ref height);
            DA.GetData(9, ref seed);
            DA.GetData(10, ref steps);
            DA.GetData(11, ref cfgScale);
            DA.GetData(12, ref sampler);
            DA.GetData(13, ref scheduler);
            DA.GetData(14, ref cnModel);
            DA.GetData(15, ref cnPreprocessor);
            DA.GetData(16, ref cnStrength);
            DA.GetData(17, ref cnTyp);
            DA.GetData(18, ref denoise);


            // Only add non-empty, relevant parameters
            if (!string.IsNullOrWhiteSpace(posPrompt)) paramDict["positive_prompt"] = posPrompt;
            if (!string.IsNullOrWhiteSpace(negPrompt)) paramDict["negative_prompt"] = negPrompt;
            if (!string.IsNullOrWhiteSpace(checkpoint)) paramDict["checkpoint"] = checkpoint;
            if (!string.IsNullOrWhiteSpace(lora))
            {
                paramDict["lora"] = lora;
            }
            if (!string.IsNullOrWhiteSpace(loraStrength.ToString()))
                paramDict["lora_strength"] = loraStrength;
            if (!string.IsNullOrWhiteSpace(inputImage)) paramDict["input_image"] = inputImage;
            if (!string.IsNullOrWhiteSpace(outputPath)) paramDict["output_path"] = outputPath;



            paramDict["width"] = width;
            paramDict["height"] = height;
            // Random.Shared.Next() returns a non-negative int, so -1 becomes a fresh value on each
            // solve. Any other seed, including other negatives, is passed through as given, so 42
            // stays 42.
            paramDict["seed"] = seed == -1 ? Random.Shared.Next() : seed;
            paramDict["steps"] = steps;
            paramDict["cfg_scale"] = cfgScale;
            // Sampler and scheduler are written even when blank, unlike the text settings above.
            paramDict["sampler"] = sampler;
            paramDict["scheduler"] = scheduler;
            paramDict["denoise"] = denoise;

            // Model, strength and union type go in together. With a blank model none of the three
            // keys appear, even if a strength or type is set.
            if (!string.IsNullOrWhiteSpace(cnModel))
            {
                paramDict["controlnet_model"] = cnModel;
                paramDict["controlnet_strength"] = cnStrength;
                paramDict["controlnet_union_type"] = cnTyp;
            }
            // The preprocessor is checked independently of the model, so a preprocessor alone
            // yields controlnet_preprocessor with no controlnet_model key.
            if (!string.IsNullOrWhiteSpace(cnPreprocessor))
                paramDict["controlnet_preprocessor"] = cnPreprocessor;


            // The dictionary holds boxed values, so System.Text.Json writes each one by its
            // runtime type: ints and doubles become JSON numbers and strings become JSON strings.
            DA.SetData(0, JsonSerializer.Serialize(paramDict, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Fixed GUID that identifies this component in saved Grasshopper documents; changing it
        /// breaks definitions that already use the component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("84ECA13A-C44F-4EC3-A65D-9AD068A77CBA");
    }
}
