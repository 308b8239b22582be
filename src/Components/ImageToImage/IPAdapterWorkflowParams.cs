/*
 * Builds an indented JSON settings object for a ComfyUI IP-Adapter workflow from nineteen
 * Grasshopper inputs. These cover prompts, a checkpoint, a structure image, a style reference
 * image, sampling values, an IP-Adapter preset, up to two ControlNets and a denoise value.
 * SolveInstance reads the inputs in the index order fixed by RegisterInputParams. Blank text
 * inputs are left out, and each ControlNet strength is written only alongside its model name, with
 * the two ControlNet slots handled independently. Numeric sampling values and denoise are always
 * present, and a seed of -1 becomes a fresh random value on each solve.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Grasshopper.Kernel;

namespace DorteTor.Components.ImageToImage
{
    public class IPAdapterWorkflowParams : GH_Component
    {
        public IPAdapterWorkflowParams()
            : base("IP Adapter ITI Parameters", "IPAdapter ITI Params",
                   "Adjust ComfyUI IP-Adapter workflow parameters",
                   "DorteTor", "ImageToImage")
        { }

        /// <summary>
        /// Fifth group of the ImageToImage panel, below the Flux parameter components.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.quinary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Required
            pManager.AddTextParameter("Positive Prompt", "Positive", "Positive text prompt", GH_ParamAccess.item, "");
            // The negative prompt comes second, and the loop below keeps it required together with
            // the positive prompt.
            pManager.AddTextParameter("Negative Prompt", "Negative", "Negative text prompt", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Checkpoint", "Checkpoint", "SD 1.5 checkpoint filename", GH_ParamAccess.item, "");

            // Image inputs
            pManager.AddTextParameter("Input Image", "Img1", "Primary image (render/structure source)", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Style/Reference Image", "Img2", "Style reference image for IP-Adapter", GH_ParamAccess.item, "");

            // Output
            pManager.AddTextParameter("Output Path", "Out", "Output filename prefix", GH_ParamAccess.item, "");

            // Sampler
            pManager.AddIntegerParameter("Seed", "Seed", "Random seed (-1 = random)", GH_ParamAccess.item, -1);
            pManager.AddIntegerParameter("Steps", "Steps", "Sampling steps", GH_ParamAccess.item, 20);
            // The defaults here (CFG 8, dpmpp_2m with karras, 20 steps) differ from the Flux
            // components' CFG of 1 and euler with simple.
            pManager.AddNumberParameter("CFG", "CFG", "CFG scale", GH_ParamAccess.item, 8.0);
            pManager.AddTextParameter("Sampler", "Sampler", "Sampler name", GH_ParamAccess.item, "dpmpp_2m");
            pManager.AddTextParameter("Scheduler", "Scheduler", "Scheduler name", GH_ParamAccess.item, "karras");

            // IPAdapter preset
            pManager.AddTextParameter("IP Adapter Preset", "IPPreset", "IPAdapterUnifiedLoader preset string",
                                      GH_ParamAccess.item, "PLUS (high strength)");
            //ControlNet 1
            pManager.AddTextParameter("ControlNet Model", "CN1", "First ControlNet model filename", GH_ParamAccess.item, "");
            pManager.AddTextParameter("ControlNet Pre", "CNPre1", "First AIO preprocessor name", GH_ParamAccess.item, "");
            // Strength defaults of 1.0 are only used when the matching ControlNet model name is
            // non-blank.
            pManager.AddNumberParameter("ControlNet Strength", "CNStr1", "First ControlNet strength", GH_ParamAccess.item, 1.0);

            // Optional second ControlNet
            pManager.AddTextParameter("ControlNet Model 2", "CN2", "Second ControlNet model filename", GH_ParamAccess.item, "");
            pManager.AddTextParameter("ControlNet Pre 2", "CNPre2", "Second AIO preprocessor name", GH_ParamAccess.item, "");
            pManager.AddNumberParameter("ControlNet Strength 2", "CNStr2", "Second ControlNet strength", GH_ParamAccess.item, 1.0);

            // Denoise
            pManager.AddNumberParameter("Denoise", "Denoise", "", GH_ParamAccess.item, 1.0);

            // The loop starts at 2, so the positive and negative prompts keep the default required
            // flag, and every input from the checkpoint onwards is optional.
            for (int i = 2; i < pManager.ParamCount; i++)
                pManager[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("JSON Params", "JSON", "Serialised parameter dictionary", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var parameters = new Dictionary<string, object>();

            // Starting values match the registered defaults, because GetData leaves a variable
            // unchanged when no data arrives.
            string positive = "", negative = "", checkpoint = "", input = "", referenceImage = "", output = "";
            string sampler = "", scheduler = "", ipPreset = "";
            string cn = "", cnPre = "", cn2 = "", cnPre2 = "";
            double cfg = 8.0, cnStr = 1.0, cnStr2 = 1.0, denoise = 1.0;
            int seed = -1, steps = 20;

            // Each index matches the registration order above, from 0 for the positive prompt to
            // 18 for denoise.
            DA.GetData(0, ref positive);
            DA.GetData(1, ref negative);
            DA.GetData(2, ref checkpoint);
            DA.GetData(3, ref input);
            DA.GetData(4, ref referenceImage);
            DA.GetData(5, ref output);
            DA.GetData(6, ref seed);
            DA.GetData(7, ref steps);
            DA.GetData(8, ref cfg);
            DA.GetData(9, ref sampler);
            DA.GetData(10, ref scheduler);
            DA.GetData(11, ref ipPreset);
            DA.GetData(12, ref cn);
            DA.GetData(13, ref cnPre);
            DA.GetData(14, ref cnStr);
            DA.GetData(15, ref cn2);
            DA.GetData(16, ref cnPre2);
            DA.GetData(17, ref cnStr2);
            DA.GetData(18, ref denoise);

            if (!string.IsNullOrWhiteSpace(positive)) parameters["positive_prompt"] = positive;
            if (!string.IsNullOrWhiteSpace(negative)) parameters["negative_prompt"] = negative;
            if (!string.IsNullOrWhiteSpace(checkpoint)) parameters["checkpoint"] = checkpoint;
            if (!string.IsNullOrWhiteSpace(input)) parameters["input_image"] = input;
            // These two keys use capitals, Reference_image and IP_adapter_preset, unlike the other
            // lower-case keys; the names are written exactly as spelled here.
            if (!string.IsNullOrWhiteSpace(referenceImage)) parameters["Reference_image"] = referenceImage;
            if (!string.IsNullOrWhiteSpace(output)) parameters["output_path"] = output;
            // Only exactly -1 is replaced, with a non-negative random int drawn anew on each
            // solve; other values pass through.
            parameters["seed"] = seed == -1 ? Random.Shared.Next() : seed;
            parameters["steps"] = steps;
            parameters["cfg_scale"] = cfg;
            parameters["sampler"] = sampler;
            parameters["scheduler"] = scheduler;
            // Denoise is always written and is not range-checked, so a value such as 1.5 is passed
            // on unchanged.
            parameters["denoise"] = denoise;
            // The preset is dropped when blank, even though its registered default is a non-empty
            // preset name.
            if (!string.IsNullOrWhiteSpace(ipPreset)) parameters["IP_adapter_preset"] = ipPreset;
            // The first ControlNet's strength is written only with its model; for example, CN1
            // blank and CNStr1 0.5 produce neither key.
            if (!string.IsNullOrWhiteSpace(cn))
            {
                parameters["controlnet_model"] = cn;
                parameters["controlnet_strength"] = cnStr;
            }
            // The preprocessor is written on its own, so it can appear without a ControlNet model.
            if (!string.IsNullOrWhiteSpace(cnPre)) parameters["controlnet_preprocessor"] = cnPre;
            // The second ControlNet is checked separately from the first, so it can be set while
            // CN1 is blank, under keys ending in _2.
            if (!string.IsNullOrWhiteSpace(cn2))
            {
                parameters["controlnet_model_2"] = cn2;
                parameters["controlnet_strength_2"] = cnStr2;
            }
            if (!string.IsNullOrWhiteSpace(cnPre2)) parameters["controlnet_preprocessor_2"] = cnPre2;

            // The indented JSON text is sent to the single output.
            DA.SetData(0, JsonSerializer.Serialize(parameters, new JsonSerializerOptions
            {
                WriteIndented = true
            }));
        }
        /// <summary>
        /// Grasshopper uses this GUID to restore the component in saved definitions, so it must
        /// stay fixed and unique.
        /// </summary>
        public override Guid ComponentGuid => new Guid("9DE15C3B-F144-4848-85CA-7180FB5F451B");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.IPAdapterParams;
    }
}
