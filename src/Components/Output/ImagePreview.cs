/*
 * Loads an image file named by its input, keeps a scaled-down copy and draws it inside the
 * component's box on the canvas, alongside text outputs describing the file. SolveInstance reloads
 * only when the path differs from the last successful load or Refresh is true. LoadImage replaces
 * the held thumbnail, which is then passed to ImagePreviewAttributes; its Layout enlarges the box
 * and its Render draws the picture at the bottom. Component and attributes share the bitmap by
 * reference, so after each replacement or disposal the attributes must receive the new value.
 */
using DorteTor.Properties;
using Grasshopper.Kernel;
using System;
using System.Drawing;
using System.IO;

namespace DorteTor.Components.Output
{
    public class ImagePreview : GH_Component, IDisposable
    {
        /// <summary>
        /// Null until a load succeeds; LoadImage sets it back to null before each load and on
        /// failure.
        /// </summary>
        private Bitmap previewImage = null!;
        /// <summary>
        /// Path of the last load that returned; SolveInstance compares against it to skip reloading
        /// an unchanged file.
        /// </summary>
        private string currentImagePath = "";
        /// <summary>
        /// Format of the loaded file; the thumbnail itself is an in-memory bitmap.
        /// </summary>
        private System.Drawing.Imaging.ImageFormat? imageFormat;
        private bool disposed = false;

        public ImagePreview() : base("Image Preview", "Preview",
            "Preview generated images from ComfyUI", "DorteTor", "Output") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Image Path", "Path", "Path to image file to preview", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Preview Width", "Width", "Preview image width", GH_ParamAccess.item, 200);
            pManager.AddIntegerParameter("Preview Height", "Height", "Preview image height", GH_ParamAccess.item, 200);
            pManager.AddBooleanParameter("Refresh", "Refresh", "Refresh the preview", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Image Info", "Info", "Image information", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Image Loaded", "Loaded", "Whether image is loaded", GH_ParamAccess.item);
            pManager.AddTextParameter("Status", "Status", "Preview status", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string imagePath = "";
            int previewWidth = 200;
            int previewHeight = 200;
            bool refresh = false;

            // A missing Path input ends the solve with no outputs set; an empty string gets the
            // messages below.
            if (!DA.GetData(0, ref imagePath)) return;
            DA.GetData(1, ref previewWidth);
            DA.GetData(2, ref previewHeight);
            DA.GetData(3, ref refresh);

            if (string.IsNullOrEmpty(imagePath))
            {
                DA.SetData(0, "No image path provided");
                DA.SetData(1, false);
                DA.SetData(2, "No image to preview");
                return;
            }

            try
            {
                // Width and Height take effect only on a reload, so changing them alone keeps the
                // old thumbnail until the path changes or Refresh is true.
                if (imagePath != currentImagePath || refresh)
                {
                    LoadImage(imagePath, previewWidth, previewHeight);
                    // Set only after LoadImage returns, so a load that throws leaves the earlier
                    // path and the next solve retries.
                    currentImagePath = imagePath;

                    // Update the custom attributes to show the preview
                    if (Attributes is ImagePreviewAttributes attributes)
                    {
                        attributes.SetPreviewImage(previewImage);
                    }

                    // Force a redraw of the component
                    OnDisplayExpired(true);
                }

                // A missing file leaves previewImage null and lands in the else branch, as does a
                // file deleted after it was loaded.
                if (previewImage != null && File.Exists(imagePath))
                {
                    var fileInfo = new FileInfo(imagePath);
                    // File size uses integer division, so a 1,500-byte file shows "1 KB"; Size
                    // reports the thumbnail's pixels, not the original's.
                    string info = $"File: {Path.GetFileName(imagePath)}\n" +
                                  $"Size: {previewImage.Width}x{previewImage.Height}\n" +
                                  $"Format: {imageFormat}\n" +
                                  $"File Size: {fileInfo.Length / 1024} KB\n" +
                                  $"Modified: {fileInfo.LastWriteTime}";

                    DA.SetData(0, info);
                    DA.SetData(1, true);
                    DA.SetData(2, "Image loaded successfully");
                }
                else
                {
                    DA.SetData(0, "Image file not found");
                    DA.SetData(1, false);
                    DA.SetData(2, "Failed to load image");
                }
            }
            catch (Exception ex)
            {
                // The failed load left no thumbnail; the attributes drop the disposed one.
                (Attributes as ImagePreviewAttributes)?.SetPreviewImage(previewImage);
                DA.SetData(0, "Error: " + ex.Message);
                DA.SetData(1, false);
                DA.SetData(2, "Preview error: " + ex.Message);
            }
        }

        private void LoadImage(string imagePath, int previewWidth, int previewHeight)
        {
            // Disposes the old thumbnail, then, if the file exists, records its format and draws a
            // resized copy into a new bitmap; the original is released when the using block ends.
            // Any failure leaves previewImage null and is rethrown with a prefixed message for
            // SolveInstance's catch.
            try
            {
                // Dispose previous image
                previewImage?.Dispose();
                previewImage = null;

                if (File.Exists(imagePath))
                {
                    using (var originalImage = new Bitmap(imagePath))
                    {
                        imageFormat = originalImage.RawFormat;
                        // Calculate thumbnail size maintaining aspect ratio
                        float aspectRatio = (float)originalImage.Width / originalImage.Height;
                        // The longer side gets the requested size: 1024x512 has ratio 2 and gives
                        // 200x100 at the defaults, and 512x1024 gives 100x200. A square image
                        // takes the else branch, so only Height applies.
                        int thumbWidth, thumbHeight;

                        if (aspectRatio > 1)
                        {
                            thumbWidth = previewWidth;
                            thumbHeight = (int)(previewWidth / aspectRatio);
                        }
                        else
                        {
                            thumbHeight = previewHeight;
                            thumbWidth = (int)(previewHeight * aspectRatio);
                        }

                        // Create thumbnail
                        previewImage = new Bitmap(originalImage, thumbWidth, thumbHeight);
                    }
                }
            }
            catch (Exception ex)
            {
                previewImage?.Dispose();
                previewImage = null;
                throw new Exception($"Failed to load image: {ex.Message}");
            }
        }

        // Custom attributes to show image preview in component
        public override void CreateAttributes()
        {
            base.CreateAttributes();
            // Replacing m_attributes after the base call makes the canvas lay out and draw this
            // component with ImagePreviewAttributes.
            m_attributes = new ImagePreviewAttributes(this);
        }

        // Get preview image for custom rendering
        public Bitmap GetPreviewImage()
        {
            return previewImage;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose frees the bitmap; the finalizer passes false and skips it, and
        /// the flag makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    previewImage?.Dispose();
                    previewImage = null;
                }
                disposed = true;
            }
        }

        ~ImagePreview()
        {
            Dispose(false);
        }

        public override Guid ComponentGuid => new("A6CCCABC-8291-41C5-8A36-F45156BF065F");

        protected override Bitmap Icon => Resources.ImagePreview;
    }

    // Custom attributes class to show image preview within the component
    public class ImagePreviewAttributes : Grasshopper.Kernel.Attributes.GH_ComponentAttributes
    {
        private Bitmap? previewImage;

        public ImagePreviewAttributes(GH_Component owner) : base(owner) { }

        public void SetPreviewImage(Bitmap? image)
        {
            // Only the reference is stored; the component keeps ownership and disposal.
            previewImage = image;
        }

        protected override void Layout()
        {
            base.Layout();

            // Expand component bounds to accommodate image preview
            if (previewImage != null)
            {
                // Grows the box by the thumbnail height, scaled down with its width so that neither
                // exceeds 200, plus a 10 pixel margin, matching the size used in Render.
                int imageHeight = (int)(previewImage.Height * Math.Min(1f, 200f / Math.Max(previewImage.Width, previewImage.Height)));
                // The growth matches Render: a 100x200 thumbnail has scale 1 and adds 210 pixels,
                // while a 400x300 one scales by 0.5 and adds 160.
                var bounds = Bounds;
                bounds.Height += imageHeight + 10; // Add space for image
                Bounds = bounds;
            }
        }

        protected override void Render(Grasshopper.GUI.Canvas.GH_Canvas canvas, Graphics graphics, Grasshopper.GUI.Canvas.GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);

            if (channel == Grasshopper.GUI.Canvas.GH_CanvasChannel.Objects && previewImage != null)
            {
                // Calculate image size, scaled down to fit 200 by 200 keeping the aspect ratio, and position
                float scale = Math.Min(1f, 200f / Math.Max(previewImage.Width, previewImage.Height));
                int imageWidth = (int)(previewImage.Width * scale);
                int imageHeight = (int)(previewImage.Height * scale);

                // Centred horizontally, 5 pixels above the bottom edge, which leaves the other 5
                // of Layout's 10 between the picture and the standard body.
                float imageX = Bounds.X + (Bounds.Width - imageWidth) / 2;
                float imageY = Bounds.Bottom - imageHeight - 5;

                var imageRect = new RectangleF(imageX, imageY, imageWidth, imageHeight);

                try
                {
                    // Draw the preview image
                    graphics.DrawImage(previewImage, imageRect);

                    // Draw border around image
                    using (var borderPen = new Pen(Color.Gray, 1))
                    {
                        graphics.DrawRectangle(borderPen, Rectangle.Round(imageRect));
                    }
                }
                catch (Exception ex)
                {
                    // If image drawing fails, show error text
                    using (var font = new Font("Arial", 8))
                    using (var brush = new SolidBrush(Color.Red))
                    {
                        // A drawing failure is written in red in the image area instead of
                        // escaping from Render.
                        graphics.DrawString("Image Error: " + ex.Message, font, brush, imageRect);
                    }
                }
            }
        }
    }
}
