/*
 * Gathers the Hunyuan3D image-to-3D settings from Grasshopper inputs and emits them as one
 * indented JSON string on a single text output. Inputs are registered under names that
 * SolveInstance reads back with the same strings, so renaming an input means renaming it in both
 * places. Blank text settings are left out of the JSON. Numeric and sampler settings are always
 * written. A seed of -1 is replaced by a fresh random value on every solve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using Grasshopper.Kernel;

namespace DorteTor.Components.ImageTo3D
{
    /// <summary>
    /// Holds no fields, so each solve rebuilds the dictionary from the current inputs and nothing
    /// carries over between runs.
    /// </summary>
    public class Hunyuan3DWorkflowParams : GH_Component
    {
        public Hunyuan3DWorkflowParams() : base(
            name: "Hunyuan3D IT3D Parameters",
            nickname: "HY3D Params",
            description: "Adjust ComfyUI Hunyuan3D v2 Image-to-3D workflow parameters",
            category: "DorteTor",
            subCategory: "ImageTo3D")
        { }

        /// <summary>
        /// Puts the component in the secondary exposure band of its ImageTo3D panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            // Input Image and Output Path default to empty strings, which SolveInstance treats as
            // a signal to omit their keys.
            p.AddTextParameter("Input Image",        "Img",      "Filename of the source image loaded by ComfyUI's LoadImage node.\n  Example: front.jpg",                              GH_ParamAccess.item, "");
            p.AddTextParameter("Output Path",        "Out",      "Filename prefix for SaveGLB output.\n  Default: mesh/ComfyUI",                                                                GH_ParamAccess.item, "");
            p.AddIntegerParameter("Seed",            "Seed",     "Random seed for KSampler. -1 = randomise each run.",
                                                                                                                                                               GH_ParamAccess.item, -1);
            p.AddIntegerParameter("Steps",           "Steps",    "Diffusion sampling steps.\n  Default: 20",                                                                       GH_ParamAccess.item, 20);
            p.AddNumberParameter("CFG",              "CFG",      "Classifier-Free Guidance scale.\n  Default: 8.0",                                                                 GH_ParamAccess.item, 8.0);
            p.AddTextParameter("Sampler",            "Sampler",  "KSampler sampler name.\n  Default: euler",                                                                     GH_ParamAccess.item, "euler");
            p.AddTextParameter("Scheduler",          "Scheduler","KSampler scheduler name.\n  Default: normal",                                                                 GH_ParamAccess.item, "normal");
            p.AddIntegerParameter("Num Chunks",      "Chunks",   "num_chunks for VAEDecodeHunyuan3D (memory/speed trade-off).\n  Default: 8000",                                  GH_ParamAccess.item, 8000);
            p.AddIntegerParameter("Octree Resolution","Octree",  "Octree resolution for VAEDecodeHunyuan3D.\n  Default: 256  |  Higher = finer surface detail",             GH_ParamAccess.item, 256);
            p.AddIntegerParameter("Latent Resolution","Latent",  "Resolution for EmptyLatentHunyuan3Dv2.\n  Default: 3072",                                                     GH_ParamAccess.item, 3072);
            p.AddTextParameter("Mesh Algorithm",     "MeshAlgo", "Mesh extraction algorithm for VoxelToMesh.\n  Default: surface net\n  Options: surface net, marching cubes",  GH_ParamAccess.item, "surface net");
            p.AddNumberParameter("Mesh Threshold",   "Threshold","Iso-surface threshold for VoxelToMesh.\n  Default: 0.6",                                                               GH_ParamAccess.item, 0.6);
            p.AddTextParameter("Checkpoint",         "Ckpt",     "Checkpoint filename for ImageOnlyCheckpointLoader.\n  Default: hunyuan3d-dit-v2_fp16.safetensors\nLeave empty to keep the workflow default.",   GH_ParamAccess.item, "");

            // The loop starts at index 1, so the first input, Input Image, is never marked
            // optional and every later input is.
            for (int i = 1; i < p.ParamCount; i++)
                p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "Serialised parameter dictionary", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Built fresh on each solve; its keys become the JSON property names, for example
            // cfg_scale rather than the CFG input name.
            var result = new Dictionary<string, object>();

            string inputImage = "", outputPath = "";
            DA.GetData("Input Image",  ref inputImage);
            DA.GetData("Output Path",  ref outputPath);

            // These initial values match the registered defaults and stay in place if GetData
            // finds no item for an input.
            int seed = -1; int steps = 20; double cfg = 8.0;
            string sampler = "euler", scheduler = "normal";
            DA.GetData("Seed",      ref seed);
            DA.GetData("Steps",     ref steps);
            DA.GetData("CFG",       ref cfg);
            DA.GetData("Sampler",   ref sampler);
            DA.GetData("Scheduler", ref scheduler);

            int numChunks = 8000, octreeRes = 256, latentRes = 3072;
            string meshAlgo = "surface net"; double meshThreshold = 0.6;
            DA.GetData("Num Chunks",       ref numChunks);
            DA.GetData("Octree Resolution",ref octreeRes);
            DA.GetData("Latent Resolution",ref latentRes);
            DA.GetData("Mesh Algorithm",   ref meshAlgo);
            DA.GetData("Mesh Threshold",   ref meshThreshold);

            string checkpoint = "";
            DA.GetData("Checkpoint",  ref checkpoint);

            // Blank or whitespace-only paths are dropped rather than written as empty strings.
            if (!string.IsNullOrWhiteSpace(inputImage))  result["input_image"]       = inputImage;
            if (!string.IsNullOrWhiteSpace(outputPath))  result["output_path"]       = outputPath;
            // -1 becomes Random.Shared.Next(), a non-negative int below int.MaxValue, so every
            // recompute gets a new seed. Any other value, including other negatives such as -5, is
            // written unchanged.
            result["seed"]               = seed == -1 ? Random.Shared.Next() : seed;
            result["steps"]              = steps;
            result["cfg_scale"]          = cfg;
            result["sampler"]            = sampler;
            result["scheduler"]          = scheduler;
            result["num_chunks"]         = numChunks;
            result["octree_resolution"]  = octreeRes;
            result["latent_resolution"]  = latentRes;
            result["mesh_algorithm"]     = meshAlgo;
            result["mesh_threshold"]     = meshThreshold;
            // The checkpoint is written only when non-blank; otherwise the JSON has no checkpoint
            // key at all.
            if (!string.IsNullOrWhiteSpace(checkpoint)) result["checkpoint"] = checkpoint;

            // Values serialise by their runtime types, so integers stay JSON integers and a double
            // such as 0.6 stays a JSON number; WriteIndented adds line breaks and indentation.
            DA.SetData("JSON Params", JsonSerializer.Serialize(result, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Grasshopper identifies saved instances of the component by this GUID, so changing it
        /// stops existing definitions from resolving to this class.
        /// </summary>
        public override Guid ComponentGuid => new Guid("E7F8A9B0-C1D2-3456-EF78-90ABCDEF1234");

        protected override Bitmap Icon => Properties.Resources.Hunyuan3DV2WorkflowParams;
    }
}
