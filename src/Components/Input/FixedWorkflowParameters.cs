/*
 * Collects image-generation settings from the canvas and serializes them as one indented JSON
 * object. Its keys are the ones the workflow loader looks up, such as positive_prompt, checkpoint
 * and controlnet_model. Optional text settings are written only when non-blank, while size, seed,
 * steps, CFG, sampler and scheduler are always written. In the loader, fixed-title nodes take the
 * named keys, and other nodes pick up keys like width or cfg_scale by loose name matching.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using Grasshopper.Kernel;

namespace DorteTor.Components.Input
{
    public class FixedWorkflowParameters : GH_Component
    {
        public FixedWorkflowParameters()
          : base("Workflow Parameters", "WorkflowParams",
              "Adjust ComfyUI workflow parameters",
              "DorteTor", "Input")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Input order fixes the indices 0 to 20 read in SolveInstance, so adding or moving an
        /// input means renumbering every GetData call after it.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Positive Prompt", "Positive", "", GH_ParamAccess.item, "");
            p.AddTextParameter("Negative Prompt", "Negative", "", GH_ParamAccess.item, "");
            p.AddTextParameter("Checkpoint", "Checkpoint", "", GH_ParamAccess.item, "");
            p.AddTextParameter("LoRA", "LoRA", "", GH_ParamAccess.item, "");
            p.AddNumberParameter("LoRA Strength", "LoRAStr", "", GH_ParamAccess.item, 1.0);

            p.AddTextParameter("Input Image", "Img1", "", GH_ParamAccess.item, "");
            p.AddTextParameter("Reference Image", "Img2", "", GH_ParamAccess.item, "");

            p.AddTextParameter("Output Path", "Out", "", GH_ParamAccess.item, "");

            p.AddIntegerParameter("Width", "W", "", GH_ParamAccess.item, 512);
            p.AddIntegerParameter("Height", "H", "", GH_ParamAccess.item, 512);
            p.AddIntegerParameter("Seed", "Seed", "", GH_ParamAccess.item, -1);
            p.AddIntegerParameter("Steps", "Steps", "", GH_ParamAccess.item, 20);
            p.AddNumberParameter("CFG", "CFG", "", GH_ParamAccess.item, 7.0);

            p.AddTextParameter("Sampler", "Sampler", "", GH_ParamAccess.item, "euler");
            p.AddTextParameter("Scheduler", "Scheduler", "", GH_ParamAccess.item, "normal");

            // CN1
            p.AddTextParameter("ControlNet Model", "CN", "", GH_ParamAccess.item, "");
            p.AddTextParameter("ControlNet Pre", "CNPre", "", GH_ParamAccess.item, "");
            p.AddNumberParameter("ControlNet Strength", "CNStr", "", GH_ParamAccess.item, 1.0);

            // CN2
            p.AddTextParameter("ControlNet Model 2", "CN2", "", GH_ParamAccess.item, "");
            p.AddTextParameter("ControlNet Pre 2", "CNPre2", "", GH_ParamAccess.item, "");
            p.AddNumberParameter("ControlNet Strength 2", "CNStr2", "", GH_ParamAccess.item, 1.0);

            // Make optional
            for (int i = 2; i < p.ParamCount; i++)
                p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Values are held as object so that strings serialize as JSON strings and ints and
            // doubles as JSON numbers.
            var data = new Dictionary<string, object>();

            string pos = "", neg = "", ckpt = "", lora = "", img1 = "", img2 = "", outPath = "";
            string sampler = "", scheduler = "";
            string cnModel = "", cnPre = "", cnModel2 = "", cnPre2 = "";

            // These starting values equal the registered defaults and stay in place when GetData
            // yields nothing.
            double loraStr = 1, cfg = 7, cnStr = 1, cnStr2 = 1;
            int w = 512, h = 512, seed = -1, steps = 20;

            DA.GetData(0, ref pos);
            DA.GetData(1, ref neg);
            DA.GetData(2, ref ckpt);
            DA.GetData(3, ref lora);
            DA.GetData(4, ref loraStr);
            DA.GetData(5, ref img1);
            DA.GetData(6, ref img2);
            DA.GetData(7, ref outPath);
            DA.GetData(8, ref w);
            DA.GetData(9, ref h);
            DA.GetData(10, ref seed);
            DA.GetData(11, ref steps);
            DA.GetData(12, ref cfg);

            DA.GetData(13, ref sampler);
            DA.GetData(14, ref scheduler);

            DA.GetData(15, ref cnModel);
            DA.GetData(16, ref cnPre);
            DA.GetData(17, ref cnStr);

            DA.GetData(18, ref cnModel2);
            DA.GetData(19, ref cnPre2);
            DA.GetData(20, ref cnStr2);

            // Strings
            if (!string.IsNullOrWhiteSpace(pos)) data["positive_prompt"] = pos;
            if (!string.IsNullOrWhiteSpace(neg)) data["negative_prompt"] = neg;
            if (!string.IsNullOrWhiteSpace(ckpt)) data["checkpoint"] = ckpt;

            // lora_strength is written only together with a LoRA name, so with no LoRA the
            // loader's lora node keeps its own strengths.
            if (!string.IsNullOrWhiteSpace(lora))
            {
                data["lora"] = lora;
                data["lora_strength"] = loraStr;
            }

            if (!string.IsNullOrWhiteSpace(img1)) data["input_image"] = img1;
            if (!string.IsNullOrWhiteSpace(img2)) data["input_image_2"] = img2;

            if (!string.IsNullOrWhiteSpace(outPath)) data["output_path"] = outPath;

            // Size, step, CFG, sampler and scheduler entries are always written, even a blank
            // sampler or scheduler, so they override whatever workflow inputs the loader matches
            // to them.
            data["width"] = w;
            data["height"] = h;
            // A seed of -1 means random: Random.Shared.Next() gives a non-negative int below
            // int.MaxValue, drawn anew on every solve, so each recompute yields a different seed.
            // Any other value, including other negatives, passes through unchanged.
            data["seed"] = seed == -1 ? Random.Shared.Next() : seed;
            data["steps"] = steps;
            data["cfg_scale"] = cfg;

            data["sampler"] = sampler;
            data["scheduler"] = scheduler;

            // A ControlNet group is emitted only when its model is named; the preprocessor and
            // strength then come along, even if the preprocessor is blank.
            if (!string.IsNullOrWhiteSpace(cnModel))
            {
                data["controlnet_model"] = cnModel;
                data["controlnet_preprocessor"] = cnPre;
                data["controlnet_strength"] = cnStr;
            }

            if (!string.IsNullOrWhiteSpace(cnModel2))
            {
                data["controlnet_model_2"] = cnModel2;
                data["controlnet_preprocessor_2"] = cnPre2;
                data["controlnet_strength_2"] = cnStr2;
            }

            DA.SetData(0, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
        }

        public override Guid ComponentGuid => new Guid("58DE8BCE-57D8-4711-BC55-571E8368A3C2");

        protected override Bitmap Icon => Properties.Resources.WorkflowParameters;
    }
}
