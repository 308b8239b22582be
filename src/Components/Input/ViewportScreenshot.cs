/*
 * Saves a PNG capture of a Rhino view on demand and remembers the outcome between solves. Three
 * fields hold the last path, success flag and status, and every exit from SolveInstance writes
 * them to the three outputs. When Capture is false, the previous result is therefore shown again.
 * On capture, FindViewport resolves the requested name against the active document's views in up
 * to three passes. GetAvailableViewports builds the list shown when none match, and the bitmap is
 * written as the filename plus ".png" in the save directory.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Display;

namespace DorteTor.Components.Input
{
    public class ViewportScreenshot : GH_Component
    {
        /// <summary>
        /// Cached results kept in memory for the component's lifetime and changed only by a capture
        /// attempt. lastImagePath keeps the last successful path even after a later failure.
        /// </summary>
        private bool lastSuccess = false;
        private string lastImagePath = "";
        private string lastStatus = "Ready to capture";

        public ViewportScreenshot()
          : base("Viewport Screenshot", "Screenshot",
                 "Capture screenshot from Rhino viewport",
                 "DorteTor", "Input")
        { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Viewport Name", "Viewport", "Name of the viewport to capture (e.g., 'Perspective', 'Top', 'Front', 'Right')", GH_ParamAccess.item, "Perspective");
            pManager.AddIntegerParameter("Width", "Width", "Image width in pixels", GH_ParamAccess.item, 512);
            pManager.AddIntegerParameter("Height", "Height", "Image height in pixels", GH_ParamAccess.item, 512);
            pManager.AddTextParameter("Save Path", "Path", "Directory to save the screenshot", GH_ParamAccess.item);
            pManager.AddTextParameter("Filename", "Filename", "Filename (without extension)", GH_ParamAccess.item, "viewport_capture");
            pManager.AddBooleanParameter("Capture", "Capture", "Trigger screenshot capture", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Image Path", "Path", "Full path to saved image", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Success", "Success", "Whether capture was successful", GH_ParamAccess.item);
            pManager.AddTextParameter("Status", "Status", "Capture status message", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string viewportName = "Perspective";
            int width = 512;
            int height = 512;
            string savePath = "";
            string filename = "viewport_capture";
            bool triggerCapture = false;

            DA.GetData(0, ref viewportName);
            DA.GetData(1, ref width);
            DA.GetData(2, ref height);
            DA.GetData(3, ref savePath);
            DA.GetData(4, ref filename);
            DA.GetData(5, ref triggerCapture);

            // Only capture when the capture boolean is true
            if (!triggerCapture)
            {
                // Output previous results without re-capturing
                DA.SetData(0, lastImagePath);
                DA.SetData(1, lastSuccess);
                DA.SetData(2, lastStatus);
                return;
            }

            // While Capture stays true, every solve captures again and overwrites the same file,
            // since the name does not change between runs.
            try
            {
                // Ensure save directory exists
                if (!Directory.Exists(savePath))
                {
                    // CreateDirectory also builds any missing parent folders. An empty or invalid
                    // path makes it throw, and the outer catch turns that into an "Error:" status.
                    Directory.CreateDirectory(savePath);
                }

                // Find the specified viewport
                var viewport = FindViewport(viewportName);
                if (viewport == null)
                {
                    // The message lists every view name of the active document so the input can be
                    // corrected.
                    lastStatus = $"Viewport '{viewportName}' not found. Available viewports: {GetAvailableViewports()}";
                    lastSuccess = false;
                    DA.SetData(0, lastImagePath);
                    DA.SetData(1, lastSuccess);
                    DA.SetData(2, lastStatus);
                    return;
                }

                // Capture the viewport to a bitmap
                var bitmap = viewport.CaptureToBitmap(new System.Drawing.Size(width, height), 
                    showGrid: true, 
                    showAxes: true, 
                    showWorldAxes: false);

                // A null bitmap ends as a failure with the cached path unchanged; a directory
                // created above stays in place.
                if (bitmap == null)
                {
                    lastStatus = "Failed to capture viewport - bitmap is null";
                    lastSuccess = false;
                    DA.SetData(0, lastImagePath);
                    DA.SetData(1, lastSuccess);
                    DA.SetData(2, lastStatus);
                    return;
                }

                // Save the bitmap
                string fullPath = Path.Combine(savePath, filename + ".png");
                try
                {
                    // The finally releases the bitmap even when Save throws. That exception then
                    // reaches the outer catch, and the cached path keeps its previous value.
                    bitmap.Save(fullPath, ImageFormat.Png);
                }
                finally
                {
                    bitmap.Dispose();
                }

                // The cache fields change only after the file is written, so a failed save never
                // records the new path.
                lastImagePath = fullPath;
                lastSuccess = true;
                lastStatus = $"Successfully captured {viewportName} viewport ({width}x{height})";

                DA.SetData(0, lastImagePath);
                DA.SetData(1, lastSuccess);
                DA.SetData(2, lastStatus);
            }
            catch (Exception ex)
            {
                lastStatus = $"Error: {ex.Message}";
                lastSuccess = false;
                DA.SetData(0, lastImagePath);
                DA.SetData(1, lastSuccess);
                DA.SetData(2, lastStatus);
            }
        }

        /// <summary>
        /// Makes up to three passes over the active document's views, each returning the first hit
        /// in view order. The first compares exact names ignoring case. The second tries a
        /// case-insensitive substring, so "pers" finds "Perspective". The third tries the mapped
        /// alias. Returns null when none match.
        /// </summary>
        private RhinoView FindViewport(string viewportName)
        {
            // Try exact match first
            foreach (var view in RhinoDoc.ActiveDoc.Views)
            {
                if (view.ActiveViewport.Name.Equals(viewportName, StringComparison.OrdinalIgnoreCase))
                    return view;
            }

            // Try partial match
            foreach (var view in RhinoDoc.ActiveDoc.Views)
            {
                if (view.ActiveViewport.Name.Contains(viewportName, StringComparison.OrdinalIgnoreCase))
                    return view;
            }

            // Try mapping common viewport names
            string mappedName = MapViewportName(viewportName);
            // The third pass runs only when the alias differs beyond letter case. Among the listed
            // cases that is only "persp", since "top" maps to "Top", which compares equal here.
            if (!mappedName.Equals(viewportName, StringComparison.OrdinalIgnoreCase))
            {
                foreach (var view in RhinoDoc.ActiveDoc.Views)
                {
                    if (view.ActiveViewport.Name.Contains(mappedName, StringComparison.OrdinalIgnoreCase))
                        return view;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlisted names are returned unchanged, which makes the caller skip its third pass.
        /// </summary>
        private string MapViewportName(string viewportName)
        {
            // Map common viewport name variations
            switch (viewportName.ToLower())
            {
                case "persp": return "Perspective";
                case "top": return "Top";
                case "front": return "Front";
                case "right": return "Right";
                case "left": return "Left";
                case "back": return "Back";
                case "bottom": return "Bottom";
                default: return viewportName;
            }
        }

        /// <summary>
        /// Joins the active document's view names with commas for the not-found status.
        /// </summary>
        private string GetAvailableViewports()
        {
            var viewportNames = new List<string>();
            foreach (var view in RhinoDoc.ActiveDoc.Views)
            {
                viewportNames.Add(view.ActiveViewport.Name);
            }
            return string.Join(", ", viewportNames);
        }

        public override Guid ComponentGuid => new Guid("B2205EEC-B454-4B0E-9E67-F9CDD7EDBE2D");

        protected override Bitmap Icon => Properties.Resources.ViewportScreenshot;
    }
}
