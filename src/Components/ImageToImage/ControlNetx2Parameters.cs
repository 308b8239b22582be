/*
 * Builds the JSON parameter object for a ComfyUI image-to-image workflow that uses two
 * ControlNets, from 23 Grasshopper inputs. SolveInstance reads the inputs strictly by the position
 * fixed in RegisterInputParams, so any change to one list has to be mirrored in the other. Each
 * ControlNet block is emitted only when its model name is non-blank, and the second block uses
 * keys with a _2 suffix. The preprocessors are checked separately from the models. Other blank
 * text settings are dropped, while size, seed, steps, CFG, sampler, scheduler and denoise are
 * always written, with a seed of -1 replaced by a random value.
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
    /// Grasshopper component with one output, the JSON string, recomputed on each solve.
    /// </summary>
    public class ControlNetx2Parameters : GH_Component
    {
        public ControlNetx2Parameters()
          : base("ControlNet x2 ITI Parameters",
                 "CN x2 ITI Params",
                 "Adjust ComfyUI 2x controlnets workflow parameters",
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
            p.AddIntegerParameter("Seed", "Seed", "", GH_ParamAccess.item, -1);
            p.AddIntegerParameter("Steps", "Steps", "", GH_ParamAccess.item, 20);
            p.AddNumberParameter("CFG", "CFG", "", GH_ParamAccess.item, 7.0);
            p.AddTextParameter("Sampler", "Sampler", "", GH_ParamAccess.item, "euler");
            p.AddTextParameter("Scheduler", "Scheduler", "", GH_ParamAccess.item, "normal");

            p.AddTextParameter("ControlNet Model", "CN", "", GH_ParamAccess.item, "");
            p.AddTextParameter("ControlNet Pre", "CNPre", "", GH_ParamAccess.item, "");
            p.AddNumberParameter("ControlNet Strength", "CNStr", "", GH_ParamAccess.item, 1.0);

            // The second ControlNet block has the same three inputs as the first and feeds the
            // keys ending in _2.
            p.AddTextParameter("ControlNet Model 2", "CN2", "", GH_ParamAccess.item, "");
            p.AddTextParameter("ControlNet Pre 2", "CNPre2", "", GH_ParamAccess.item, "");
            p.AddNumberParameter("ControlNet Strength 2", "CNStr2", "", GH_ParamAccess.item, 1.0);

            // Both union types are registered after the two ControlNet blocks rather than beside
            // their models. That is why SolveInstance reads them at indices 20 and 21 and denoise
            // at 22.
            p.AddTextParameter("ControlNet Union Type", "CNTyp", "ControlNet Union Type", GH_ParamAccess.item, "auto");
            p.AddTextParameter("ControlNet Union Type 2", "CNTyp 2", "ControlNet Union 2 Type", GH_ParamAccess.item, "auto");
            p.AddNumberParameter("Denoise", "Denoise", "", GH_ParamAccess.item, 1.0);

            // Inputs 0 and 1, the prompts, stay non-optional. From Checkpoint on, each input is
            // optional and supplies its registered default when unconnected.
            for (int i = 2; i < p.ParamCount; i++)
                p[i].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "", GH_ParamAccess.item);
        }

        protected override System.Drawing.Bitmap Icon
               => Properties.Resources.ControlNetx2WorkflowParams;

        /// <summary>
        /// Reads inputs 0 to 22 by position, filters them into the dictionary, then writes indented
        /// JSON to output 0. For example, a blank ControlNet Model 2 with ControlNet Pre 2 set
        /// produces controlnet_preprocessor_2, but none of controlnet_model_2,
        /// controlnet_strength_2 or controlnet_union_type_2.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var paramDict = new Dictionary<string, object>();

            string posPrompt = "", negPrompt = "";
            string checkpoint = "", lora = "";
            string inputImage = "", outputPath = "", cnModel = "", cnPreprocessor = "", cnTyp = "";
            string sampler = "", scheduler = "";


            // Second-ControlNet counterparts of cnModel, cnPreprocessor and cnTyp.
            string cnModel2 = "", cnPreprocessor2 = "", cnTyp2 = "";

            double loraStrength = 1.0, cfgScale = 7.0, cnStrength = 1.0, denoise = 1.0;
            double cnStrength2 = 1.0;

            int width = 512, height = 512, seed = -1, steps = 20;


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
            DA.GetData(17, ref cnModel2);
            DA.GetData(18, ref cnPreprocessor2);
            DA.GetData(19, ref cnStrength2);
            // The union types and denoise are read last to match their registration order, not
            // their logical grouping.
            DA.GetData(20, ref cnTyp);
            DA.GetData(21, ref cnTyp2);
            DA.GetData(22, ref denoise);


            // Only add non-empty, relevant parameters
            if (!string.IsNullOrWhiteSpace(posPrompt)) paramDict["positive_prompt"] = posPrompt;
            if (!string.IsNullOrWhiteSpace(negPrompt)) paramDict["negative_prompt"] = negPrompt;
            if (!string.IsNullOrWhiteSpace(checkpoint)) paramDict["checkpoint"] = checkpoint;
            // LoRA strength is emitted only alongside a LoRA name, so a blank LoRA drops both
            // keys.
            if (!string.IsNullOrWhiteSpace(lora))
            {
                paramDict["lora"] = lora;
                paramDict["lora_strength"] = loraStrength;
            }
            if (!string.IsNullOrWhiteSpace(inputImage)) paramDict["input_image"] = inputImage;
            if (!string.IsNullOrWhiteSpace(outputPath)) paramDict["output_path"] = outputPath;

            paramDict["width"] = width;
            paramDict["height"] = height;
            // -1 becomes Random.Shared.Next(), a non-negative int, on every solve. Any other
            // value, including other negatives, is passed on as given.
            paramDict["seed"] = seed == -1 ? Random.Shared.Next() : seed;
            paramDict["steps"] = steps;
            paramDict["cfg_scale"] = cfgScale;
            // Sampler and scheduler are written even when blank.
            paramDict["sampler"] = sampler;
            paramDict["scheduler"] = scheduler;
            paramDict["denoise"] = denoise;


            // First ControlNet: model, strength and union type are written together or not at all.
            if (!string.IsNullOrWhiteSpace(cnModel))
            {
                paramDict["controlnet_model"] = cnModel;
                paramDict["controlnet_strength"] = cnStrength;
                paramDict["controlnet_union_type"] = cnTyp;
            }
            if (!string.IsNullOrWhiteSpace(cnPreprocessor))
                paramDict["controlnet_preprocessor"] = cnPreprocessor;
            // The second ControlNet mirrors the first with _2 keys, and either block can appear
            // without the other.
            if (!string.IsNullOrWhiteSpace(cnModel2))
            {
                paramDict["controlnet_model_2"] = cnModel2;
                paramDict["controlnet_strength_2"] = cnStrength2;
                paramDict["controlnet_union_type_2"] = cnTyp2;
            }
            if (!string.IsNullOrWhiteSpace(cnPreprocessor2))
                paramDict["controlnet_preprocessor_2"] = cnPreprocessor2;


            // Values are boxed objects, so System.Text.Json writes each one by its runtime type
            // and numbers stay numeric in the output.
            DA.SetData(0, JsonSerializer.Serialize(paramDict, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Fixed GUID that identifies this component in saved Grasshopper documents; changing it
        /// breaks existing definitions that use it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A2C62890-40D9-4B93-A183-2C97043CDED2");
    }
}
