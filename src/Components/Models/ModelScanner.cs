/*
 * Scans up to fifteen named model folders and any number of custom folders, returning a list of
 * matching model files per category, one combined list with a category tag on each name, and a
 * text summary. SolveInstance reads the inputs by index and calls ScanModelFolder once per folder,
 * which asks GetSupportedExtensions for the file endings that folder's label accepts. Results
 * collect in a ModelScanResults object plus one shared list of status lines. Inputs and outputs
 * are positional, so their registration order and the indices used in SolveInstance must change
 * together.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DorteTor.Components.Models
{
    /// <summary>
    /// Holds no state of its own; every solve rescans the disk from scratch, so each run reflects
    /// the folders' contents at that moment.
    /// </summary>
    public class ModelScanner : GH_Component
    {
        /// <summary>
        /// The "DorteTor" / "Models" strings set the ribbon tab and panel where the component
        /// appears.
        /// </summary>
        public ModelScanner() : base("Model Scanner", "ScanModels", "Scan multiple model folders and return available model files",
            "DorteTor", "Models")
        {
        }

        /// <summary>
        /// Primary exposure places the component in the first group of its ribbon panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Registers eighteen inputs whose order fixes the indices 0 to 17 read in SolveInstance:
        /// fifteen category folders, the custom list and two switches. Every text item defaults to
        /// an empty string, which ScanModelFolder treats as not set and skips without a status
        /// line.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Optional inputs for each model type - themselves complete paths
            pManager.AddTextParameter("Checkpoints Folder", "Checkpoints", "Path to checkpoints/models folder", GH_ParamAccess.item, "");
            pManager.AddTextParameter("LoRAs Folder", "LoRAs", "Path to LoRAs folder", GH_ParamAccess.item, "");
            pManager.AddTextParameter("VAEs Folder", "VAEs", "Path to VAEs folder", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Clip Folder", "Clip", "Path to Clip folder", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Clip Vision Folder", "ClipVision", "Path to Clip Vision folder", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Text Encoders Folder", "TE", "Path to Text Encoders folder", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Diffusion Models Folder", "Diff", "Path to Diffusion Models folder", GH_ParamAccess.item, "");
            pManager.AddTextParameter("UNet Folder", "Unets", "Path to Unets folder", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Model Patches Folder", "Patches", "Path to Model Patches folder", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Latent Upscale Folder", "Latent Upscale", "Path to Latent Upscale folder", GH_ParamAccess.item, "");
            pManager.AddTextParameter("ControlNet Folder", "ControlNet", "Path to ControlNet models folder", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Embeddings Folder", "Embeddings", "Path to embeddings/textual_inversion folder", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Upscale Models Folder", "Upscale", "Path to upscale models folder", GH_ParamAccess.item, "");
            pManager.AddTextParameter("IPAdapter Models Folder", "IPAdapter", "Path to IPAdapter models folder", GH_ParamAccess.item, "");
            pManager.AddTextParameter("Remove Background Models Folder", "Rembg", "Path to Remove Background models folder", GH_ParamAccess.item, "");
            // List access, so each item in the list is treated as a separate folder; entries that
            // are blank after trimming are skipped in SolveInstance.
            pManager.AddTextParameter("Custom Folders", "Custom", "Additional custom folder paths (one per line)", GH_ParamAccess.list);

            // Passed to every scan, named and custom alike, and decides both whether nested
            // folders are searched and whether names carry their relative folder.
            pManager.AddBooleanParameter("Include Subfolders", "Subfolders", "Include files in subfolders", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("Refresh", "Refresh", "Refresh the model lists", GH_ParamAccess.item, false);

            // Make all parameters optional
            for (int i = 0; i < pManager.ParamCount; i++)
            {
                // Marking all inputs optional lets the component solve with nothing connected; an
                // input without data makes GetData return false and leaves the local default from
                // SolveInstance in place.
                pManager[i].Optional = true;
            }
        }

        /// <summary>
        /// Eighteen outputs: indices 0 to 15 mirror the category inputs and the custom list one for
        /// one, 16 is the tagged combined list and 17 the summary text, matching the SetData calls
        /// in SolveInstance.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Checkpoint Names", "Checkpoints", "List of checkpoint model names", GH_ParamAccess.list);
            pManager.AddTextParameter("LoRA Names", "LoRAs", "List of LoRA model names", GH_ParamAccess.list);
            pManager.AddTextParameter("VAE Names", "VAEs", "List of VAE model names", GH_ParamAccess.list);
            pManager.AddTextParameter("Clip Names", "Clip", "List of Clip model names", GH_ParamAccess.list);
            pManager.AddTextParameter("Clip Vision Names", "ClipVision", "List of Clip Vision model names", GH_ParamAccess.list);
            pManager.AddTextParameter("Text Encoder Names", "TE", "List of Text Encoder model names", GH_ParamAccess.list);
            pManager.AddTextParameter("Diffusion Model Names", "Diff", "List of Diffusion model names", GH_ParamAccess.list);
            pManager.AddTextParameter("UNet Names", "Unets", "List of UNet model names", GH_ParamAccess.list);
            pManager.AddTextParameter("Model Patch Names", "Patches", "List of Model Patch names", GH_ParamAccess.list);
            pManager.AddTextParameter("Latent Upscale Names", "LatentUpscale", "List of Latent Upscale model names", GH_ParamAccess.list);
            pManager.AddTextParameter("ControlNet Names", "ControlNet", "List of ControlNet model names", GH_ParamAccess.list);
            pManager.AddTextParameter("Embedding Names", "Embeddings", "List of embedding names", GH_ParamAccess.list);
            pManager.AddTextParameter("Upscale Names", "Upscale", "List of upscale model names", GH_ParamAccess.list);
            pManager.AddTextParameter("IPAdapter Names", "IPAdapter", "List of IPAdapter model names", GH_ParamAccess.list);
            pManager.AddTextParameter("Remove Background Names", "Rembg", "List of Remove Background model names", GH_ParamAccess.list);
            pManager.AddTextParameter("Custom Names", "Custom", "List of custom model names", GH_ParamAccess.list);
            pManager.AddTextParameter("All Models", "AllModels", "Combined list of all model names with prefixes", GH_ParamAccess.list);
            // Single text item holding the block of counts followed by one line per scanned,
            // missing or failed folder.
            pManager.AddTextParameter("Scan Status", "Status", "Scanning status and summary", GH_ParamAccess.item);
        }


        /// <summary>
        /// Reads the inputs, scans each folder in a fixed order, then builds the combined list, the
        /// total and the summary before writing all outputs; status lines appear in the same order
        /// the scans run.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get all inputs
            string checkpointsFolder = "";
            string lorasFolder = "";
            string vaesFolder = "";
            string clipFolder = "";
            string clipVisionFolder = "";
            string textEncodersFolder = "";
            string diffusionsFolder = "";
            string unetsFolder = "";
            string patchesFolder = "";
            string latentUpscaleFolder = "";
            string controlnetFolder = "";
            string embeddingsFolder = "";
            string upscaleFolder = "";
            string ipAdapterFolder = "";
            string rembgFolder = "";
            List<string> customFolders = new List<string>();
            bool includeSubfolders = true;
            bool refresh = false;
            // These indices follow the registration order in RegisterInputParams; moving an input
            // there without updating these calls would feed a path into the wrong category.
            DA.GetData(0, ref checkpointsFolder);
            DA.GetData(1, ref lorasFolder);
            DA.GetData(2, ref vaesFolder);
            DA.GetData(3, ref clipFolder);
            DA.GetData(4, ref clipVisionFolder);
            DA.GetData(5, ref textEncodersFolder);
            DA.GetData(6, ref diffusionsFolder);
            DA.GetData(7, ref unetsFolder);
            DA.GetData(8, ref patchesFolder);
            DA.GetData(9, ref latentUpscaleFolder);
            DA.GetData(10, ref controlnetFolder);
            DA.GetData(11, ref embeddingsFolder);
            DA.GetData(12, ref upscaleFolder);
            DA.GetData(13, ref ipAdapterFolder);
            DA.GetData(14, ref rembgFolder);
            // Stays empty when nothing is connected, so the custom loop below does nothing and
            // Custom remains an empty list.
            DA.GetDataList(15, customFolders);
            DA.GetData(16, ref includeSubfolders);
            DA.GetData(17, ref refresh);
            try
            {
                // Initialize results structure
                var scanResults = new ModelScanResults();
                // Shared by every ScanModelFolder call, which appends one line per folder that was
                // found, missing or failed; folders left blank add nothing.
                var statusMessages = new List<string>();

                // Process individual folder paths directly
                scanResults.Checkpoints = ScanModelFolder(checkpointsFolder, "Checkpoints", includeSubfolders, statusMessages);
                scanResults.LoRAs = ScanModelFolder(lorasFolder, "LoRAs", includeSubfolders, statusMessages);
                scanResults.VAEs = ScanModelFolder(vaesFolder, "VAEs", includeSubfolders, statusMessages);
                scanResults.Clips = ScanModelFolder(clipFolder, "Clip", includeSubfolders, statusMessages);
                scanResults.ClipVisions = ScanModelFolder(clipVisionFolder, "Clip Vision", includeSubfolders, statusMessages);
                scanResults.TextEncoders = ScanModelFolder(textEncodersFolder, "Text Encoders", includeSubfolders, statusMessages);
                scanResults.DiffModels = ScanModelFolder(diffusionsFolder, "Diffusion Models", includeSubfolders, statusMessages);
                scanResults.UNets = ScanModelFolder(unetsFolder, "UNets", includeSubfolders, statusMessages);
                scanResults.Patches = ScanModelFolder(patchesFolder, "Model Patches", includeSubfolders, statusMessages);
                scanResults.LatentUpscales = ScanModelFolder(latentUpscaleFolder, "Latent Upscale", includeSubfolders, statusMessages);
                scanResults.ControlNets = ScanModelFolder(controlnetFolder, "ControlNet", includeSubfolders, statusMessages);
                scanResults.Embeddings = ScanModelFolder(embeddingsFolder, "Embeddings", includeSubfolders, statusMessages);
                scanResults.Upscales = ScanModelFolder(upscaleFolder, "Upscale Models", includeSubfolders, statusMessages);
                scanResults.IPAdapters = ScanModelFolder(ipAdapterFolder, "IPAdapter", includeSubfolders, statusMessages);
                scanResults.Rembg = ScanModelFolder(rembgFolder, "Rembg", includeSubfolders, statusMessages);

                // Process custom folders
                foreach (string customPath in customFolders)
                {
                    // Blank or whitespace-only entries are skipped, and the trimmed path is what
                    // gets scanned, so stray spaces around a pasted path do not make it look
                    // missing.
                    if (!string.IsNullOrEmpty(customPath.Trim()))
                    {
                        // Each custom folder's result is sorted on its own and appended, so Custom
                        // is grouped by folder in input order rather than sorted overall, and a
                        // file found in two folders appears twice.
                        scanResults.Custom.AddRange(ScanModelFolder(customPath.Trim(), "Custom", includeSubfolders, statusMessages));
                    }
                }

                // Build combined list with type prefixes
                var allModels = new List<string>();
                // Tags keep each name's category visible in the single list; entries follow
                // category order and, within a category, the order returned by the scan. Example:
                // "sd/a.safetensors" among LoRAs becomes "[LORA] sd/a.safetensors".
                allModels.AddRange(scanResults.Checkpoints.Select(m => $"[CKPT] {m}"));
                allModels.AddRange(scanResults.LoRAs.Select(m => $"[LORA] {m}"));
                allModels.AddRange(scanResults.VAEs.Select(m => $"[VAE] {m}"));
                allModels.AddRange(scanResults.Clips.Select(m => $"[CLIP] {m}"));
                allModels.AddRange(scanResults.ClipVisions.Select(m => $"[CLIPVISION] {m}"));
                allModels.AddRange(scanResults.TextEncoders.Select(m => $"[TE] {m}"));
                allModels.AddRange(scanResults.DiffModels.Select(m => $"[DIFF] {m}"));
                allModels.AddRange(scanResults.UNets.Select(m => $"[UNET] {m}"));
                allModels.AddRange(scanResults.Patches.Select(m => $"[PATCH] {m}"));
                allModels.AddRange(scanResults.LatentUpscales.Select(m => $"[LATUP] {m}"));
                allModels.AddRange(scanResults.ControlNets.Select(m => $"[CN] {m}"));
                allModels.AddRange(scanResults.Embeddings.Select(m => $"[EMB] {m}"));
                allModels.AddRange(scanResults.Upscales.Select(m => $"[UP] {m}"));
                allModels.AddRange(scanResults.IPAdapters.Select(m => $"[IPA] {m}"));
                allModels.AddRange(scanResults.Rembg.Select(m => $"[REMBG] {m}"));
                // Custom entries come last; after this line allModels holds one entry per counted
                // model, so the total computed next equals its length.
                allModels.AddRange(scanResults.Custom.Select(m => $"[CUSTOM] {m}"));

                // Calculate total count
                int totalCount = scanResults.Checkpoints.Count + scanResults.LoRAs.Count + scanResults.VAEs.Count +
                                 scanResults.Clips.Count + scanResults.ClipVisions.Count + scanResults.TextEncoders.Count +
                                 scanResults.DiffModels.Count + scanResults.UNets.Count + scanResults.Patches.Count +
                                 scanResults.LatentUpscales.Count + scanResults.ControlNets.Count + scanResults.Embeddings.Count +
                                 scanResults.Upscales.Count + scanResults.IPAdapters.Count + scanResults.Rembg.Count +
                                 scanResults.Custom.Count;

                // Create status summary
                string statusSummary = $"Model Scan Complete - Total: {totalCount} models found\n" +
                                     $"Checkpoints: {scanResults.Checkpoints.Count}\n" +
                                     $"LoRAs: {scanResults.LoRAs.Count}\n" +
                                     $"VAEs: {scanResults.VAEs.Count}\n" +
                                     $"Clip: {scanResults.Clips.Count}\n" +
                                     $"Clip Vision: {scanResults.ClipVisions.Count}\n" +
                                     $"Text Encoders: {scanResults.TextEncoders.Count}\n" +
                                     $"Diffusion Models: {scanResults.DiffModels.Count}\n" +
                                     $"UNets: {scanResults.UNets.Count}\n" +
                                     $"Model Patches: {scanResults.Patches.Count}\n" +
                                     $"Latent Upscale: {scanResults.LatentUpscales.Count}\n" +
                                     $"ControlNet: {scanResults.ControlNets.Count}\n" +
                                     $"Embeddings: {scanResults.Embeddings.Count}\n" +
                                     $"Upscale: {scanResults.Upscales.Count}\n" +
                                     $"IPAdapter: {scanResults.IPAdapters.Count}\n" +
                                     $"Rembg: {scanResults.Rembg.Count}\n" +
                                     $"Custom: {scanResults.Custom.Count}\n\n" +
                                     string.Join("\n", statusMessages);

                // Set outputs
                DA.SetDataList(0, scanResults.Checkpoints);
                DA.SetDataList(1, scanResults.LoRAs);
                DA.SetDataList(2, scanResults.VAEs);
                DA.SetDataList(3, scanResults.Clips);
                DA.SetDataList(4, scanResults.ClipVisions);
                DA.SetDataList(5, scanResults.TextEncoders);
                DA.SetDataList(6, scanResults.DiffModels);
                DA.SetDataList(7, scanResults.UNets);
                DA.SetDataList(8, scanResults.Patches);
                DA.SetDataList(9, scanResults.LatentUpscales);
                DA.SetDataList(10, scanResults.ControlNets);
                DA.SetDataList(11, scanResults.Embeddings);
                DA.SetDataList(12, scanResults.Upscales);
                DA.SetDataList(13, scanResults.IPAdapters);
                DA.SetDataList(14, scanResults.Rembg);
                DA.SetDataList(15, scanResults.Custom);
                // Index 16 carries the tagged list and 17 the summary, which puts all counts
                // first, then a blank line, then the status lines in scan order.
                DA.SetDataList(16, allModels);
                DA.SetData(17, statusSummary);


            }
            catch (Exception ex)
            {
                // On error, set empty outputs and error message
                for (int i = 0; i <= 16; i++)
                {
                    // Folder-level failures are caught inside ScanModelFolder and reported as
                    // status lines, so this handler is reached only by errors outside the folder
                    // scans; list outputs are overwritten with empty lists.
                    DA.SetDataList(i, new List<string>());
                }
                DA.SetDataList(15, new List<string>());
                // The summary output receives only the exception message, without the per-folder
                // status lines gathered before the failure.
                DA.SetData(17, $"Error scanning models: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns the matching files under one folder as names relative to it and records at most
        /// one status line; it does not propagate exceptions, since a missing folder returns an
        /// empty list and any error during the search becomes a status line.
        /// </summary>
        private List<string> ScanModelFolder(string folderPath, string folderType, bool includeSubfolders, List<string> statusMessages)
        {
            var models = new List<string>();

            // An empty path and a path that does not exist both return an empty list, but only the
            // second is reported, so inputs left blank stay out of the summary.
            if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
            {
                if (!string.IsNullOrEmpty(folderPath))
                {
                    statusMessages.Add($"{folderType}: Folder not found - {folderPath}");
                }
                return models;
            }

            try
            {
                // Looked up once per folder from the category label; matching below is by file
                // ending, ignoring case, so "A.SAFETENSORS" is accepted.
                var supportedExtensions = GetSupportedExtensions(folderType);
                // With subfolders enabled, a file deep in the tree is returned under its path
                // relative to the folder, the name ComfyUI's loaders know it by.
                var searchOption = includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

                // The "*.*" pattern gathers every file and the extension filter does the real
                // selection; the list is fully built here, so an exception from the search lands
                // in the catch below before any name is added.
                var files = Directory.GetFiles(folderPath, "*.*", searchOption)
                    .Where(file => supportedExtensions.Any(ext => file.EndsWith(ext, StringComparison.OrdinalIgnoreCase)))
                    .ToList();

                foreach (string file in files)
                {
                    // Without subfolders the name is only the file name, for example "C:\m\a.pt"
                    // gives "a.pt".
                    string fileName = Path.GetFileName(file);

                    // If including subfolders, work out the folder of the file relative to the scanned folder
                    if (includeSubfolders)
                    {
                        // GetFiles returns each path under the folder path as given, so what
                        // follows it is the relative path. Example: folder "C:\m", file
                        // "C:\m\sd\a.pt" gives "sd\a.pt", so relativeDir "sd", and a file at
                        // the top level gives an empty string.
                        var relativeDir = Path.GetDirectoryName(file.Substring(folderPath.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

                        // Build a prefixed name when the file sits in a subfolder
                        if (!string.IsNullOrEmpty(relativeDir) && relativeDir != ".")
                        {
                            // A forward slash joins the relative folder to the file name, so
                            // "C:\m\sd\a.pt" scanned from "C:\m" becomes "sd/a.pt"; top-level
                            // files keep their bare name because relativeDir is empty for them.
                            fileName = $"{relativeDir}/{fileName}";
                        }
                    }

                    models.Add(fileName);
                }

                // Sort the models list
                models.Sort();

                // The reported count is the number of files kept after filtering; the sort just
                // before uses the default string ordering, so prefixed names sort among top-level
                // names by their full text.
                statusMessages.Add($"{folderType}: Found {models.Count} models in {folderPath}");
            }
            catch (Exception ex)
            {
                // The message goes to the summary while the method still returns normally, which
                // keeps one failing folder from emptying every other output.
                statusMessages.Add($"{folderType}: Error scanning folder - {ex.Message}");
            }

            // Callers always receive a non-null list, which the counting and tagging in
            // SolveInstance rely on.
            return models;
        }

        /// <summary>
        /// Maps a category label to the file endings accepted for it; the label is lowercased
        /// first, so any casing works, and any label not listed falls through to the widest set.
        /// </summary>
        private static List<string> GetSupportedExtensions(string folderType)
        {
            switch (folderType.ToLower())
            {
                case "checkpoints":
                case "loras":
                case "vaes":
                case "clip":
                case "clip vision":
                case "text encoders":
                case "diffusion models":
                case "unets":
                case "model patches":
                case "latent upscale":
                case "ipadapter":
                case "rembg":
                    // Common weight-file endings shared by most categories.
                    return new List<string> { ".safetensors", ".ckpt", ".pt", ".pth", ".bin" };

                case "controlnet":
                    // Adds ".yaml" and ".yml" to the common set, so configuration files next to
                    // ControlNet weights are listed as well.
                    return new List<string> { ".safetensors", ".ckpt", ".pt", ".pth", ".bin", ".yaml", ".yml" };

                case "embeddings":
                    // Same endings as the common set in a different order; order has no effect,
                    // since matching only asks whether any ending fits.
                    return new List<string> { ".safetensors", ".pt", ".pth", ".bin", ".ckpt" };

                case "upscale models":
                    // Also equal to the common set as far as matching goes.
                    return new List<string> { ".safetensors", ".pth", ".pt", ".ckpt", ".bin" };

                case "custom":
                default:
                    // "custom" and every unrecognised label accept the common set plus ".yaml",
                    // ".yml" and ".json".
                    return new List<string> { ".safetensors", ".ckpt", ".pt", ".pth", ".bin", ".yaml", ".yml", ".json" };
            }
        }

        /// <summary>
        /// Grasshopper identifies the component in saved documents by this value, so changing it
        /// stops existing files from finding the component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("{5C5A2658-9850-4AC0-9C8F-BB0D5ADCA9F1}");

        /// <summary>
        /// The icon bitmap comes from the project's embedded resources.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ModelScanner;
    }

    // Enhanced supporting data structure for organized model scan results
    public class ModelScanResults
    {
        /// <summary>
        /// Every list starts empty rather than null, so Custom can be extended with AddRange and a
        /// category with no files still reports a count of zero.
        /// </summary>
        public List<string> Checkpoints { get; set; } = new List<string>();
        public List<string> LoRAs { get; set; } = new List<string>();
        public List<string> VAEs { get; set; } = new List<string>();
        public List<string> Clips { get; set; } = new List<string>();
        public List<string> ClipVisions { get; set; } = new List<string>();
        public List<string> TextEncoders { get; set; } = new List<string>();
        public List<string> DiffModels { get; set; } = new List<string>();
        public List<string> UNets { get; set; } = new List<string>();
        public List<string> Patches { get; set; } = new List<string>();
        public List<string> LatentUpscales { get; set; } = new List<string>();
        public List<string> ControlNets { get; set; } = new List<string>();
        public List<string> Embeddings { get; set; } = new List<string>();
        public List<string> Upscales { get; set; } = new List<string>();
        public List<string> IPAdapters { get; set; } = new List<string>();
        public List<string> Rembg { get; set; } = new List<string>();
        public List<string> Custom { get; set; } = new List<string>();
    }
}
