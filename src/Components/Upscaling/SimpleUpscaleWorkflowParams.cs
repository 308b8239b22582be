/*
 * Packs three optional text inputs (the image path, the output prefix and the upscale model
 * filename) into an indented JSON object for a model-based upscale. SolveInstance reads them by
 * their registered index and writes only those with non-whitespace content. With every input
 * blank, the output is the empty object {}.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Grasshopper.Kernel;

namespace DorteTor.Components.Upscaling
{
    /// <summary>
    /// Generates a JSON parameter block for the simple ComfyUI model-based upscale
    /// (ESRGAN) workflow.
    /// </summary>
    public class SimpleUpscaleWorkflowParams : GH_Component
    {
        public SimpleUpscaleWorkflowParams() : base(
            "Simple Upscale Parameters", "Simple Upscale Params",
            "Adjust ComfyUI simple model-based upscale workflow parameters",
            "DorteTor", "Upscaling") { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Input Image", "Img", "Path to the image to upscale", GH_ParamAccess.item, "");
            p.AddTextParameter("Output Path", "Out", "Output filename prefix", GH_ParamAccess.item, "");
            // This default filename differs from the hires-fix component's RealESRGAN_x4.pth, so
            // the two components do not share a default model.
            p.AddTextParameter("Upscale Model", "Model", "UpscaleModelLoader filename", GH_ParamAccess.item, "RealESRGAN_x4plus.safetensors");

            for (int i = 0; i < p.ParamCount; i++)
                p[i].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("JSON Params", "JSON", "Serialised parameter dictionary", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var parameters = new Dictionary<string, object>();

            string img = "", outp = "", upModel = "";

            DA.GetData(0, ref img);
            DA.GetData(1, ref outp);
            DA.GetData(2, ref upModel);

            // There are no seed or numeric keys, so every key in the JSON comes from a non-blank
            // input. For example, setting only Img to a path gives a single input_image entry.
            if (!string.IsNullOrWhiteSpace(img)) parameters["input_image"] = img;
            if (!string.IsNullOrWhiteSpace(outp)) parameters["output_path"] = outp;
            if (!string.IsNullOrWhiteSpace(upModel)) parameters["upscale_model"] = upModel;

            DA.SetData(0, JsonSerializer.Serialize(parameters, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>
        /// Saved documents find this component by its GUID, so the value must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("8B9C0D1E-2F3A-4567-1289-012345678C08");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.SimpleUpscaleWorkflowParams;
    }
}
