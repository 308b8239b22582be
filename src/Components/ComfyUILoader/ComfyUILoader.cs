/*
 * Checks a ComfyUI portable folder, derives its models and output folder paths, and, when Run is
 * true, starts one of the folder's launcher batch files. SolveInstance reads the folder and the
 * Run flag. It sets Valid from whether the directory exists. Status reports the launch result or
 * the caught error message. The derived paths are built from the folder string alone and are not
 * checked on disk.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using System.Diagnostics;
using System.IO;
using DorteTor.Properties;

namespace DorteTor.Components.ComfyUILoader
{
    public class ComfyUILoader : GH_Component
    {
        public ComfyUILoader()
            : base(
              "Load ComfyUI",
              "Load ComfyUI",
              "Launches ComfyUI from its portable folder and provides useful paths.",
              "DorteTor",
              "Load ComfyUI")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("ComfyUI Folder", "F", "Path to the ComfyUI_windows_portable folder", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Run", "R", "Run ComfyUI", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Status", "S", "Launch status", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Valid", "V", "Whether the folder path is valid", GH_ParamAccess.item);
            pManager.AddTextParameter("Models Path", "M", "Path to models folder", GH_ParamAccess.item);
            pManager.AddTextParameter("Output Path", "O", "Path to output folder", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string folder = null;
            bool run = false;

            // If either input has no data, the solve ends here and no output is set at all.
            if (!DA.GetData(0, ref folder)) return;
            if (!DA.GetData(1, ref run)) return;

            string status = "";
            bool valid = false;
            string modelsPath = "";
            string outputPath = "";

            // Valid needs a non-empty string naming an existing directory; otherwise every output
            // but Status keeps its empty or false starting value.
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                valid = true;

                // Example: folder C:\CUI gives C:\CUI\ComfyUI\models and C:\CUI\ComfyUI\output,
                // whether or not those folders exist.
                modelsPath = Path.Combine(folder, "ComfyUI", "models");
                outputPath = Path.Combine(folder, "ComfyUI", "output");

                // Each solution that runs with Run true starts the launcher again; nothing records
                // that one was already started.
                if (run)
                {
                    try
                    {
                        // The GPU launcher is tried first and the CPU launcher only when the GPU
                        // one is absent; if neither exists, the throw lands in the catch below and
                        // its message becomes the Status text.
                        string batPath = Path.Combine(folder, "run_nvidia_gpu.bat");

                        if (!File.Exists(batPath))
                        {
                            batPath = Path.Combine(folder, "run_cpu.bat");
                        }

                        if (!File.Exists(batPath))
                        {
                            throw new FileNotFoundException("Could not find run_nvidia_gpu.bat or run_cpu.bat");
                        }

                        // Shell execution lets Windows run the .bat file directly, and the working
                        // directory is set to the portable folder so relative paths inside the
                        // batch file resolve against it.
                        var psi = new ProcessStartInfo
                        {
                            FileName = batPath,
                            WorkingDirectory = folder,
                            UseShellExecute = true
                        };

                        // The launcher runs on; only this handle to it is released.
                        Process.Start(psi)?.Dispose();
                        status = "ComfyUI launched successfully.";
                    }
                    catch (Exception ex)
                    {
                        status = "Error: " + ex.Message;
                    }
                }
                else
                {
                    status = "Ready. Waiting for Run = true.";
                }
            }
            else
            {
                status = "Invalid ComfyUI folder path.";
            }

            DA.SetData(0, status);
            DA.SetData(1, valid);
            DA.SetData(2, modelsPath);
            DA.SetData(3, outputPath);
        }

        public override Guid ComponentGuid =>
            new Guid("0AC9A38F-9C99-4864-AD4F-88EAA009801C");

        protected override Bitmap Icon =>
            Resources.ComfyUILoader;
    }
}
