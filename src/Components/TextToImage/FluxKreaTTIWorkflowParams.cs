/*
 * Collects the Flux Krea text-to-image settings from Grasshopper inputs and outputs them as one
 * indented JSON object. SolveInstance reads every input by its registration index into locals that
 * start at the declared defaults. It copies the model and text fields into a dictionary only when
 * they are non-blank. It always writes the size and sampling fields, and it turns a seed of -1
 * into a random one before serialising with System.Text.Json.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using DorteTor.Properties;
using Grasshopper.Kernel;

namespace DorteTor.Components.TextToImage
{
    public class FluxKreaTTIWorkflowParams : GH_Component
    {
        /// <summary>
        /// Category "DorteTor" and subcategory "TextToImage" decide the tab and panel where
        /// Grasshopper lists the component.
        /// </summary>
        public FluxKreaTTIWorkflowParams()
            : base("Flux Krea TTI Parameters", "FluxKrea TTI Params",
                   "Adjust ComfyUI Flux Krea Text-to-Image workflow parameters",
                   "DorteTor", "TextToImage") { }

        /// <summary>
        /// Tertiary exposure puts the component in the panel's third group.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            // SolveInstance reads inputs by position, so this registration order fixes indices 0
            // to 13, and inserting or reordering a parameter means updating every GetData index.
            p.AddTextParameter("Positive Prompt", "Positive", "Positive text prompt", GH_ParamAccess.item, "");
            p.AddTextParameter("UNET Model",    "UNET",    "UNETLoader filename  (e.g. flux1-krea-dev_fp8_scaled.safetensors)", GH_ParamAccess.item, "");
            p.AddTextParameter("VAE Model",     "VAE",     "VAELoader filename   (e.g. flux krea vae.safetensors)", GH_ParamAccess.item, "");
            p.AddTextParameter("CLIP Model",    "CLIP",    "DualCLIPLoader clip_name1  (e.g. clip_l.safetensors)", GH_ParamAccess.item, "");
            p.AddTextParameter("CLIP Model 2",  "CLIP2",   "DualCLIPLoader clip_name2  (e.g. t5xxl_fp16.safetensors)", GH_ParamAccess.item, "");
            p.AddTextParameter("Upscale Model", "Upscale", "UpscaleModelLoader filename (with-Upscaling variant only)", GH_ParamAccess.item, "");
            p.AddTextParameter("Output Path", "Out", "Output filename prefix", GH_ParamAccess.item, "");
            p.AddIntegerParameter("Width",   "W",    "Latent width  (EmptySD3LatentImage)",  GH_ParamAccess.item, 768);
            p.AddIntegerParameter("Height",  "H",    "Latent height (EmptySD3LatentImage)",  GH_ParamAccess.item, 1024);
            // A seed of -1 is the only value swapped for a random seed; any other number,
            // including other negatives, is passed through.
            p.AddIntegerParameter("Seed",    "Seed", "Random seed (-1 = random)",            GH_ParamAccess.item, -1);
            p.AddIntegerParameter("Steps",   "Steps",      "Sampling steps",                GH_ParamAccess.item, 20);
            p.AddNumberParameter("CFG",      "CFG",      "CFG scale (default 1)",           GH_ParamAccess.item, 1.0);
            p.AddTextParameter("Sampler",    "Sampler",    "Sampler name",                  GH_ParamAccess.item, "euler");
            p.AddTextParameter("Scheduler",  "Scheduler",  "Scheduler name",                GH_ParamAccess.item, "simple");
            // Starting at 1 makes every input optional except the positive prompt at index 0.
            for (int i = 1; i < p.ParamCount; i++) p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "Serialised parameter dictionary", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var pm = new Dictionary<string, object>();
            // When GetData leaves a local unassigned, its initial value here is what gets written.
            // For sampler and scheduler that initial value is an empty string, not the registered
            // "euler" or "simple".
            string positivePrompt = "", unet = "", vae = "", clip = "", clip2 = "", upscale = "", outputPath = "", sampler = "", scheduler = "";
            double cfg = 1.0;
            int width = 768, height = 1024,
                seed = -1, steps = 20;

            // Return values are ignored, so a failed read silently keeps the initializer.
            DA.GetData(0, ref positivePrompt);
            DA.GetData(1, ref unet);
            DA.GetData(2, ref vae);
            DA.GetData(3, ref clip);
            DA.GetData(4, ref clip2);
            DA.GetData(5, ref upscale);
            DA.GetData(6, ref outputPath);
            DA.GetData(7,  ref width);
            DA.GetData(8,  ref height);
            DA.GetData(9,  ref seed);
            DA.GetData(10, ref steps);
            DA.GetData(11, ref cfg);
            DA.GetData(12, ref sampler);
            DA.GetData(13, ref scheduler);

            // Blank or whitespace-only strings are left out, so the key is absent from the JSON
            // rather than present and empty.
            if (!string.IsNullOrWhiteSpace(positivePrompt)) pm["positive_prompt"] = positivePrompt;
            if (!string.IsNullOrWhiteSpace(unet)) pm["unet_model"] = unet;
            if (!string.IsNullOrWhiteSpace(vae)) pm["vae_model"] = vae;
            if (!string.IsNullOrWhiteSpace(clip)) pm["clip_model"] = clip;
            if (!string.IsNullOrWhiteSpace(clip2)) pm["clip_model_2"] = clip2;
            if (!string.IsNullOrWhiteSpace(upscale)) pm["upscale_model"] = upscale;
            if (!string.IsNullOrWhiteSpace(outputPath)) pm["output_path"] = outputPath;

            // Numbers, sampler and scheduler are written every time, whether or not the input was
            // connected.
            pm["width"]      = width;
            pm["height"]     = height;
            // Random.Shared.Next() gives a non-negative int. Every solve with seed -1 therefore
            // emits a new seed and a different JSON string.
            pm["seed"]       = seed == -1 ? Random.Shared.Next() : seed;
            pm["steps"]      = steps;
            pm["cfg_scale"]  = cfg;
            pm["sampler"]    = sampler;
            pm["scheduler"]  = scheduler;

            // Values are stored as object, so the serializer writes each one by its runtime type:
            // ints and doubles become JSON numbers and strings become JSON strings.
            DA.SetData(0, JsonSerializer.Serialize(pm, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Saved Grasshopper definitions find the component by this GUID, so changing it breaks
        /// existing files.
        /// </summary>
        public override Guid ComponentGuid => new Guid("2B3C4D5E-6F7A-8901-BC23-456789012E02");
        protected override Bitmap Icon => Resources.FluxKreaTTIWorkflowParams;
    }
}
