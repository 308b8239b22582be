/*
 * Gathers the TripoSR workflow settings from seven inputs into one indented JSON object. Its keys
 * normalize to the aliases the workflow editor matches, e.g. input_image to inputimage and
 * mc_resolution to mcresolution. Numeric settings are always emitted, text settings only when
 * non-blank, and the foreground percentage is turned into a fraction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using System.Text.Json;
using DorteTor.Properties;

namespace DorteTor.Components.ImageTo3D
{
    public class TripoSRWorkflowParams : GH_Component
    {
        public TripoSRWorkflowParams()
            : base("TripoSR IT3D Parameters",
                   "TripoSR Params",
                   "Adjust ComfyUI TripoSR Image-to-3D workflow parameters",
                   "DorteTor",
                   "ImageTo3D")
        { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            /* 0 */ p.AddTextParameter("Input Image", "Img",
                "Filename of the source image loaded by ComfyUI's LoadImage node.\n" +
                "  Example: robot.png",
                GH_ParamAccess.item, "");

            /* 1 */ p.AddTextParameter("Model", "Model",
                "TripoSR checkpoint filename loaded by TripoSRModelLoader.\n" +
                "  Default: model.ckpt\nLeave empty to keep the workflow default.",
                GH_ParamAccess.item, "");

            /* 2 */ p.AddIntegerParameter("Chunk Size", "Chunks",
                "Chunk size passed to TripoSRModelLoader (memory vs. quality trade-off).\n" +
                "  Default: 8192",
                GH_ParamAccess.item, 8192);

            /* 3 */ p.AddIntegerParameter("MC Resolution", "MCRes",
                "Marching-cubes resolution used by TripoSRSampler.\n" +
                "  Default: 256  |  Higher = more detail, slower",
                GH_ParamAccess.item, 256);

            /* 4 */ p.AddIntegerParameter("Foreground Ratio", "FGRatio",
                "Foreground crop ratio passed to TripoSRSampler (0-100 as percentage).\n" +
                "  Default: 25",
                GH_ParamAccess.item, 25);

            /* 5 */ p.AddTextParameter("RemBG Model", "RemBG",
                "Background-removal model for RemBGSession+.\n" +
                "  Default: u2net: general purpose\n" +
                "  Options: u2net, u2netp, u2net_human_seg, silueta, isnet-general-use\n" +
                "Leave empty to keep the workflow default.",
                GH_ParamAccess.item, "");

            /* 6 */ p.AddTextParameter("RemBG Device", "Device",
                "Compute device for RemBGSession+.\n" +
                "  Default: CPU  |  GPU also accepted",
                GH_ParamAccess.item, "CPU");

            // Only Input Image stays required; every later input may be left unconnected and then
            // supplies its registered default.
            for (int i = 1; i < p.ParamCount; i++)
                p[i].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON",
                "Serialised parameter dictionary",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var dict = new Dictionary<string, object>();

            // These starting values match the registered defaults and remain if an input yields no
            // data.
            string inputImage = "";
            string model = "";
            string rembgModel = "";
            string rembgDevice = "CPU";
            int chunkSize = 8192;
            int mcResolution = 256;
            int foregroundRatio = 25;

            // Return values are ignored, so an input that yields nothing simply keeps its starting
            // value.
            DA.GetData(0, ref inputImage);
            DA.GetData(1, ref model);
            DA.GetData(2, ref chunkSize);
            DA.GetData(3, ref mcResolution);
            DA.GetData(4, ref foregroundRatio);
            DA.GetData(5, ref rembgModel);
            DA.GetData(6, ref rembgDevice);

            // Only emit non-empty strings so the downstream editor
            // does not blindly overwrite workflow defaults with empty strings
            if (!string.IsNullOrWhiteSpace(inputImage))
                dict["input_image"] = inputImage;

            if (!string.IsNullOrWhiteSpace(model))
                dict["triposr_model"] = model;

            // The integers are always written, so they replace the workflow's values even when
            // left at their defaults, e.g. chunk_size 8192.
            dict["chunk_size"] = chunkSize;
            dict["mc_resolution"] = mcResolution;
            // The percentage reaches TripoSRSampler as a fraction: the default 25 is sent as 0.25.
            dict["foreground_ratio"] = foregroundRatio / 100.0;

            if (!string.IsNullOrWhiteSpace(rembgModel))
                dict["rembg_model"] = rembgModel;

            // Device starts as CPU, so it is usually sent; only a blank string leaves the
            // workflow's device untouched.
            if (!string.IsNullOrWhiteSpace(rembgDevice))
                dict["rembg_device"] = rembgDevice;

            // Values serialize by their runtime type: strings as JSON strings, ints as integers
            // and the ratio as a decimal such as 0.25.
            DA.SetData(0, JsonSerializer.Serialize(dict, new JsonSerializerOptions { WriteIndented = true }));
        }

        public override Guid ComponentGuid =>
            new Guid("D4E5F6A7-B8C9-0123-DEF0-123456789ABC");

        protected override Bitmap Icon =>
            Resources.TripoSRWorkflowParams;
    }
}
