/*
 * Drives the viewport screenshot and image preview components through a document. Inputs are set
 * by name, NewSolution runs the components, and outputs are read by index: 0 is path or info, 1 is
 * the success flag, 2 is the status. A PNG is written only once Capture is true. The preview loads
 * a file, scales it to a thumbnail and draws it through its own attributes, which the tests check
 * by pixel colour. The last test feeds the screenshot's path output straight into the preview.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using DorteTor.Components.Input;
using DorteTor.Components.Output;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Xunit;

namespace DorteTor.Tests
{
    /// <summary>
    /// Viewport Screenshot against the stand-in Rhino views, and Image Preview's outputs and its
    /// drawing on the canvas.
    /// </summary>
    public class ScreenshotPreviewTests
    {
        /// <summary>
        /// A 320x200 capture named 'shot' into the given folder, with Capture left unset so nothing
        /// is written until a test sets it.
        /// </summary>
        private static GH_Component Screenshot(GH_Document doc, string dir, string viewport)
        {
            var shot = doc.AddObject(new ViewportScreenshot());
            doc.Set(shot, "Viewport Name", viewport);
            doc.Set(shot, "Width", 320);
            doc.Set(shot, "Height", 200);
            doc.Set(shot, "Save Path", dir);
            doc.Set(shot, "Filename", "shot");
            return shot;
        }

        [Theory]
        [InlineData("TOP")]
        [InlineData("persp")]
        public void CaptureWritesTheViewportToPng(string viewport)
        {
            var doc = new GH_Document();
            string dir = Path.Combine(TestHost.TempDir(), "shots");
            var shot = Screenshot(doc, dir, viewport);
            doc.NewSolution();
            Assert.Equal(("", false, "Ready to capture"), (shot.Out<string>(0), shot.Out<bool>(1), shot.Out<string>(2)));
            // Before Capture the save folder is not even created.
            Assert.False(Directory.Exists(dir));

            // Turning Capture on creates the folder and writes shot.png at exactly the requested
            // size.
            doc.Set(shot, "Capture", true);
            doc.NewSolution();
            string path = Path.Combine(dir, "shot.png");
            Assert.Equal((path, true), (shot.Out<string>(0), shot.Out<bool>(1)));
            Assert.Equal($"Successfully captured {viewport} viewport (320x200)", shot.Out<string>(2));
            using (var png = new Bitmap(path))
                Assert.Equal(new Size(320, 200), png.Size);
        }

        [Fact]
        public void UnknownViewportListsTheAvailableOnes()
        {
            var doc = new GH_Document();
            var shot = Screenshot(doc, TestHost.TempDir(), "Side");
            doc.Set(shot, "Capture", true);
            doc.NewSolution();
            Assert.False(shot.Out<bool>(1));
            Assert.Equal("Viewport 'Side' not found. Available viewports: Perspective, Top, Front, Right", shot.Out<string>(2));
        }

        [Fact]
        public void ScreenshotWithoutSavePathIsNotSolved()
        {
            var doc = new GH_Document();
            // Without Save Path the component is not solved at all: outputs stay empty instead of
            // reporting an error status.
            var shot = doc.AddObject(new ViewportScreenshot());
            doc.Set(shot, "Capture", true);
            doc.NewSolution();
            Assert.Empty(shot.Out(0));
            Assert.Empty(shot.Out(2));
        }

        [Fact]
        public void PreviewLoadsAThumbnailAndDrawsItInTheComponent()
        {
            var color = Color.FromArgb(255, 20, 140, 220);
            // A single-colour 400x200 PNG; at the default preview width it becomes a 200x100
            // thumbnail, keeping the 2:1 aspect.
            string png = TestHost.WritePng(TestHost.TempDir(), "wide.png", 400, 200, color);
            var doc = new GH_Document();
            var preview = doc.AddObject(new ImagePreview());
            doc.Set(preview, "Image Path", png);
            doc.NewSolution();
            Assert.True(preview.Out<bool>(1));
            Assert.StartsWith("File: wide.png\nSize: 200x100\n", preview.Out<string>(0));
            Assert.Equal("Image loaded successfully", preview.Out<string>(2));
            Assert.Equal(new Size(200, 100), preview.GetPreviewImage().Size);

            Assert.IsType<ImagePreviewAttributes>(preview.Attributes);
            using (var drawn = new GH_Canvas().Draw(preview))
            {
                var bounds = preview.Attributes.Bounds;
                // The point is taken as the centre of the 100-pixel-high thumbnail drawn 5 pixels
                // above the bottom edge. The next check keeps it below the top 100 pixels, and its
                // pixel must match the image colour.
                var centre = new PointF(bounds.X + bounds.Width / 2, bounds.Bottom - 5 - 50);
                Assert.True(bounds.Contains(centre) && centre.Y > bounds.Top + 100);
                Assert.Equal(color.ToArgb(), drawn.GetPixel((int)centre.X, (int)centre.Y).ToArgb());
            }
        }

        [Fact]
        public void CanvasKeepsTheThumbnailsAspectAndOutlivesAFileThatFailsToDecode()
        {
            var color = Color.FromArgb(255, 200, 60, 30);
            string dir = TestHost.TempDir();
            var doc = new GH_Document();
            var preview = doc.AddObject(new ImagePreview());
            doc.Set(preview, "Image Path", TestHost.WritePng(dir, "wide.png", 400, 200, color));
            // Preview Width 400 keeps the thumbnail at the full 400x200.
            doc.Set(preview, "Preview Width", 400);
            doc.NewSolution();
            Assert.Equal(new Size(400, 200), preview.GetPreviewImage().Size);
            using (var drawn = new GH_Canvas().Draw(preview))
            {
                int x = (int)(preview.Attributes.Bounds.X + preview.Attributes.Bounds.Width / 2);
                // The centre column shows the colour on about 100 rows, 96 to 100 allowing for
                // edges, so the canvas scales the thumbnail down while keeping its aspect.
                Assert.InRange(Enumerable.Range(0, drawn.Height).Count(y => drawn.GetPixel(x, y).ToArgb() == color.ToArgb()), 96, 100);
            }

            // A text file named .png fails to decode. The status carries the error, and drawing
            // afterwards must not throw.
            File.WriteAllText(Path.Combine(dir, "broken.png"), "not an image");
            doc.Set(preview, "Image Path", Path.Combine(dir, "broken.png"));
            doc.NewSolution();
            Assert.StartsWith("Preview error: Failed to load image", preview.Out<string>(2));
            Assert.Null(Record.Exception(() => new GH_Canvas().Draw(preview).Dispose()));
        }

        [Theory]
        [InlineData("", "No image path provided", "No image to preview")]
        [InlineData("missing.png", "Image file not found", "Failed to load image")]
        public void PreviewReportsAMissingImage(string name, string info, string status)
        {
            var doc = new GH_Document();
            var preview = doc.AddObject(new ImagePreview());
            // An empty string is passed as is; otherwise the path names a file absent from a fresh
            // temp folder.
            doc.Set(preview, "Image Path", name == "" ? "" : Path.Combine(TestHost.TempDir(), name));
            doc.NewSolution();
            Assert.Equal((info, false, status), (preview.Out<string>(0), preview.Out<bool>(1), preview.Out<string>(2)));
        }

        [Fact]
        public void PreviewShowsTheScreenshotWiredIntoIt()
        {
            var doc = new GH_Document();
            var shot = Screenshot(doc, TestHost.TempDir(), "Front");
            var preview = doc.AddObject(new ImagePreview());
            doc.Wire(shot, 0, preview, 0);
            doc.NewSolution();
            // Before capture the screenshot's path output is empty, which the preview reports like
            // an empty path.
            Assert.Equal("No image path provided", preview.Out<string>(0));

            doc.Set(shot, "Capture", true);
            doc.NewSolution();
            Assert.True(preview.Out<bool>(1));
            // The 320x200 capture scales to a thumbnail 200 wide and 200*200/320 = 125 high.
            Assert.StartsWith("File: shot.png\nSize: 200x125\n", preview.Out<string>(0));
        }
    }
}
