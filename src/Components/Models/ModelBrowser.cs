/*
 * Lists AI model files under a chosen folder for Grasshopper. It looks only inside a fixed set of
 * named subfolders and keeps files with known extensions. It then filters them by type and by
 * name, and sorts them. SolveInstance reads the inputs and checks the folder. ScanAllModelTypes
 * turns each matching file into a ModelInfo record, and ApplyFilters narrows and orders those
 * records. The result is unpacked into four index-aligned lists plus a status text. Nothing is
 * cached between solves, so every solve scans the disk again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;

namespace DorteTor.Components.Models
{
    public class ModelBrowser : GH_Component
    {
        public ModelBrowser()
          : base("Model Browser", "Model Browser", "Model browser with filtering and search capabilities", "DorteTor", "Models")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Models Folder", "Folder", "Path to models folder (parent folder containing checkpoints, loras, etc.)", GH_ParamAccess.item);
            // The default "all" turns type filtering off, and so does an empty string. Only that
            // exact lowercase spelling has this effect, because the comparison is case-sensitive.
            pManager.AddTextParameter("Model Type Filter", "Filter", "Filter by model type (all, checkpoints, loras, vae, controlnet, embeddings, upscale_models)", GH_ParamAccess.item, "all");
            pManager.AddTextParameter("Name Filter", "NameFilter", "Filter models by name (partial match, case insensitive)", GH_ParamAccess.item, "");
            // True sorts by type and then by file name. False sorts by file name alone.
            pManager.AddBooleanParameter("Group by Type", "Group", "Group results by model type", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Refresh", "Refresh", "Refresh the model list", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Outputs 0 to 3 are parallel lists, so the same index in each one describes the same
            // file.
            pManager.AddTextParameter("Filtered Models", "Models", "Filtered list of model names with extensions", GH_ParamAccess.list);
            pManager.AddTextParameter("Model Types", "Types", "Model types for each model", GH_ParamAccess.list);
            pManager.AddTextParameter("Full Paths", "Paths", "Full paths to model files", GH_ParamAccess.list);
            pManager.AddTextParameter("Relative Paths", "RelPaths", "Relative paths from models folder", GH_ParamAccess.list);
            pManager.AddTextParameter("Browse Status", "Status", "Browser status and statistics", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string baseFolder = "";
            string typeFilter = "all";
            string nameFilter = "";
            bool groupByType = true;
            bool refresh = false;

            // The folder is the only required input. If it has no data, the solve stops before any
            // output is set.
            if (!DA.GetData(0, ref baseFolder)) return;
            DA.GetData(1, ref typeFilter);
            DA.GetData(2, ref nameFilter);
            DA.GetData(3, ref groupByType);
            DA.GetData(4, ref refresh);

            try
            {
                // On a missing folder, all four lists are still set (to empty), so they stay
                // aligned with each other and the status explains why.
                if (!Directory.Exists(baseFolder))
                {
                    DA.SetDataList(0, new List<string>());
                    DA.SetDataList(1, new List<string>());
                    DA.SetDataList(2, new List<string>());
                    DA.SetDataList(3, new List<string>());
                    DA.SetData(4, "Models folder not found: " + baseFolder);
                    return;
                }

                // Scan all model types recursively
                var modelData = ScanAllModelTypes(baseFolder);

                // Apply filters
                var filteredModels = ApplyFilters(modelData, typeFilter, nameFilter, groupByType);

                // Prepare output lists
                var modelNames = new List<string>();
                var modelTypes = new List<string>();
                var fullPaths = new List<string>();
                var relativePaths = new List<string>();

                // All four lists are filled from the same record in one pass, which is what keeps
                // their indexes aligned.
                foreach (var model in filteredModels)
                {
                    modelNames.Add(model.Name);
                    modelTypes.Add(model.Type);
                    fullPaths.Add(model.FullPath);
                    relativePaths.Add(model.RelativePath);
                }

                // An empty name filter is shown as "none", so the status never shows a blank
                // filter value.
                string status = $"Found {filteredModels.Count} models matching criteria\n" +
                               $"Base folder: {baseFolder}\n" +
                               $"Type filter: {typeFilter}\n" +
                               $"Name filter: {(string.IsNullOrEmpty(nameFilter) ? "none" : nameFilter)}";

                DA.SetDataList(0, modelNames);
                DA.SetDataList(1, modelTypes);
                DA.SetDataList(2, fullPaths);
                DA.SetDataList(3, relativePaths);
                DA.SetData(4, status);
            }
            catch (Exception ex)
            {
                // Any exception thrown while scanning or filtering ends up here, for example a
                // directory enumeration that is denied. The outputs are emptied the same way as
                // for a missing folder, and the exception message goes into the status.
                DA.SetDataList(0, new List<string>());
                DA.SetDataList(1, new List<string>());
                DA.SetDataList(2, new List<string>());
                DA.SetDataList(3, new List<string>());
                DA.SetData(4, "Error browsing models: " + ex.Message);
            }
        }

        /// <summary>
        /// Scans only the subfolders named by the dictionary keys. The key of the subfolder where a
        /// file is found becomes that file's Type. Files sitting directly in the base folder, or in
        /// subfolders with other names, are never listed. The ".yaml" extension counts only under
        /// controlnet.
        /// </summary>
        private List<ModelInfo> ScanAllModelTypes(string baseFolder)
        {
            var result = new List<ModelInfo>();
            var modelTypes = new Dictionary<string, string[]>
            {
                ["checkpoints"] = new[] { ".safetensors", ".ckpt", ".pt", ".pth" },
                ["loras"] = new[] { ".safetensors", ".ckpt", ".pt", ".pth" },
                ["vae"] = new[] { ".safetensors", ".ckpt", ".pt", ".pth" },
                ["controlnet"] = new[] { ".safetensors", ".ckpt", ".pt", ".pth", ".yaml" },
                ["embeddings"] = new[] { ".safetensors", ".pt", ".pth", ".ckpt" },
                ["upscale_models"] = new[] { ".safetensors", ".pth", ".pt", ".ckpt" },
                ["clip"] = new[] { ".safetensors", ".pth", ".pt", ".ckpt" },
                ["clip_vision"] = new[] { ".safetensors", ".pth", ".pt", ".ckpt" },
                ["ipadapter"] = new[] { ".safetensors", ".pth", ".pt", ".ckpt" },
                ["rembg"] = new[] { ".safetensors", ".pth", ".pt", ".ckpt" },
                ["sams"] = new[] { ".safetensors", ".pth", ".pt", ".ckpt" },
                ["text_encoders"] = new[] { ".safetensors", ".pth", ".pt", ".ckpt" },
                ["unet"] = new[] { ".safetensors", ".pth", ".pt", ".ckpt" },
                ["diffusion_models"] = new[] { ".safetensors", ".pth", ".pt", ".ckpt" }
            };

            foreach (var modelType in modelTypes)
            {
                // Each type folder is a direct child of the base folder. A type whose folder is
                // absent is skipped without any error.
                string typeFolder = Path.Combine(baseFolder, modelType.Key);
                if (!Directory.Exists(typeFolder))
                    continue;

                // The "*.*" pattern with AllDirectories includes files in nested subfolders.
                // Extensions are checked as case-insensitive suffixes, so "model.SafeTensors"
                // matches ".safetensors".
                var files = Directory.GetFiles(typeFolder, "*.*", SearchOption.AllDirectories)
                    .Where(f => modelType.Value.Any(ext => f.EndsWith(ext, StringComparison.OrdinalIgnoreCase)));

                foreach (var file in files)
                {
                    // A trailing separator is forced onto the base folder so that Uri treats it as
                    // a directory. For example, base C:\models and file C:\models\loras\my lora.pt
                    // give "loras/my%20lora.pt". Unescaping and replacing the slashes then gives
                    // loras\my lora.pt. The path is relative to the base folder, so it starts with
                    // the type folder's name.
                    string relativePath = Uri.UnescapeDataString(new Uri(baseFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar)
                        .MakeRelativeUri(new Uri(file)).ToString()
                        .Replace('/', Path.DirectorySeparatorChar));

                    result.Add(new ModelInfo
                    {
                        Name = Path.GetFileName(file),
                        Type = modelType.Key,
                        FullPath = file,
                        RelativePath = relativePath
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the filters lazily and runs them once, in the ToList call, before sorting.
        /// </summary>
        private static List<ModelInfo> ApplyFilters(List<ModelInfo> modelData, string typeFilter, string nameFilter, bool groupByType)
        {
            var filtered = modelData.AsEnumerable();

            // Apply type filter
            if (typeFilter != "all" && !string.IsNullOrEmpty(typeFilter))
            {
                // The type must equal the folder key exactly, ignoring case. A partial text such
                // as "lora" matches nothing.
                filtered = filtered.Where(m => m.Type.Equals(typeFilter, StringComparison.OrdinalIgnoreCase));
            }

            // Apply name filter
            if (!string.IsNullOrEmpty(nameFilter))
            {
                // Matches a substring anywhere in the file name, including the extension. For
                // example, "xl" matches "sdxl_base.safetensors".
                filtered = filtered.Where(m => m.Name.Contains(nameFilter, StringComparison.OrdinalIgnoreCase));
            }

            var result = filtered.ToList();

            // Group results if requested
            if (groupByType)
            {
                // Types sort alphabetically by folder key, so "checkpoints" comes before "loras".
                // Names sort within each type.
                result = result.OrderBy(m => m.Type).ThenBy(m => m.Name).ToList();
            }
            else
            {
                result = result.OrderBy(m => m.Name).ToList();
            }

            return result;
        }

        /// <summary>
        /// Grasshopper uses this GUID to identify the component in saved definitions, so it must
        /// stay the same.
        /// </summary>
        public override Guid ComponentGuid => new Guid("94FF2B1C-5007-472F-920B-609D56A7CA9C");

        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.AIModelsBrowser;

        /// <summary>
        /// One scanned file. Every property defaults to an empty string rather than null.
        /// </summary>
        private class ModelInfo
        {
            public string Name { get; set; } = "";
            public string Type { get; set; } = "";
            public string FullPath { get; set; } = "";
            public string RelativePath { get; set; } = "";
        }
    }
}
