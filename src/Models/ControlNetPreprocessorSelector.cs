/*
 * Offers a fixed list of ComfyUI ControlNet preprocessor names through the component's right-click
 * menu, and outputs the chosen name together with the full list. The preprocessors list is the
 * only source of indices. The menu shows the same names in a different order, grouped under
 * disabled bold headings, and each click maps its name back to a list index with IndexOf. The
 * click stores that index in selectedIndex and triggers a new solve. SolveInstance reads the name
 * at that index, and Write and Read carry the index across save and reopen, so reordering list
 * entries changes which name an older document selects.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DorteTor.Models
{
    /// <summary>
    /// The component has no inputs, and its only per-instance state is selectedIndex.
    /// </summary>
    public class ControlNetPreprocessorSelector : GH_Component
    {
        /// <summary>
        /// Bold font of the menu headings, made once and shared by every menu opened.
        /// </summary>
        private static System.Drawing.Font? headingFont;

        /// <summary>
        /// Index into preprocessors; 0 selects the first entry. It is set from menu clicks and
        /// saved with the document.
        /// </summary>
        private int selectedIndex = 0;

        /// <summary>
        /// Order matters here because selectedIndex and the saved value point into this list; for
        /// example, index 13 is CannyEdgePreprocessor. Each name passed to AddPreprocessor must
        /// match an entry exactly, since IndexOf compares whole strings.
        /// </summary>
        private readonly List<string> preprocessors = new()
        {
            "DepthAnythingPreprocessor",
            "DepthAnythingV2Preprocessor",
            "MiDaS-DepthMapPreprocessor",
            "Zoe-DepthMapPreprocessor",
            "Zoe_DepthAnythingPreprocessor",
            "LeReS-DepthMapPreprocessor",
            "MeshGraphormer-DepthMapPreprocessor",
            "Metric3D-DepthMapPreprocessor",
            "BAE-NormalMapPreprocessor",
            "MiDaS-NormalMapPreprocessor",
            "DSINE-NormalMapPreprocessor",
            "Metric3D-NormalMapPreprocessor",
            "LineArtPreprocessor",
            "CannyEdgePreprocessor",
            "PyraCannyPreprocessor",
            "HEDPreprocessor",
            "TEEDPreprocessor",
            "PiDiNetPreprocessor",
            "LineartStandardPreprocessor",
            "AnyLineArtPreprocessor_aux",
            "Manga2Anime_LineArt_Preprocessor",
            "AnimeLineArtPreprocessor",
            "M-LSDPreprocessor",
            "ScribblePreprocessor",
            "FakeScribblePreprocessor",
            "Scribble_XDoG_Preprocessor",
            "Scribble_PiDiNet_Preprocessor",
            "SemSegPreprocessor",
            "OneFormer-COCO-SemSegPreprocessor",
            "OneFormer-ADE20K-SemSegPreprocessor",
            "UniFormer-SemSegPreprocessor",
            "AnimeFace_SemSegPreprocessor",
            "OpenposePreprocessor",
            "AnimalPosePreprocessor",
            "DensePosePreprocessor",
            "MediaPipe-FaceMeshPreprocessor",
            "SAMPreprocessor",
            "ShufflePreprocessor",
            "BinaryPreprocessor",
            "ImageLuminanceDetector",
            "ImageIntensityDetector",
            "ColorPreprocessor",
            "TilePreprocessor",
            "TTPlanet_TileGF_Preprocessor",
            "TTPlanet_TileSimple_Preprocessor"
        };

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public ControlNetPreprocessorSelector()
            : base("ControlNet Preprocessor", "CN Preprocessor",
                  "Select a ComfyUI ControlNet preprocessor",
                  "DorteTor", "Models")
        {
        }
        /// <summary>
        /// No inputs are registered, so the selection comes only from menu clicks and from the
        /// value restored on document load.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Selected Preprocessor",
                                      "Preprocessor",
                                      "Selected ControlNet preprocessor",
                                      GH_ParamAccess.item);

            pManager.AddTextParameter("All Preprocessors",
                                      "All",
                                      "All available preprocessors",
                                      GH_ParamAccess.list);
        }

        /// <summary>
        /// Output 0 is the name at selectedIndex, and output 1 is the whole list in list order, not
        /// menu order. The default index 0 gives DepthAnythingPreprocessor.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            DA.SetData(0, preprocessors[selectedIndex]);
            DA.SetDataList(1, preprocessors);
        }

        /// <summary>
        /// Grasshopper builds this menu each time it opens, so the check marks are recomputed from
        /// selectedIndex on every opening.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            // Headings are disabled items, so clicking them does nothing. The bold font is built
            // from the first menu's font and then reused for every later menu through the static
            // field.
            void AddSection(string text)
            {
                var item = new ToolStripMenuItem(text)
                {
                    Enabled = false,
                    Font = headingFont ??= new System.Drawing.Font(
                        menu.Font,
                        System.Drawing.FontStyle.Bold)
                };

                menu.Items.Add(item);
            }

            void AddPreprocessor(string name)
            {
                // An item is checked when its name's list index equals selectedIndex. Each list
                // name appears once in the menu, so only that one item shows a check.
                var item = new ToolStripMenuItem(name)
                {
                    Checked = preprocessors.IndexOf(name) == selectedIndex
                };

                // The handler captures the name rather than a position and resolves the index
                // through IndexOf at click time. For example, clicking CannyEdgePreprocessor, the
                // second Edges entry, sets selectedIndex to 13.
                item.Click += (s, e) =>
                {
                    selectedIndex = preprocessors.IndexOf(name);
                    // Passing true expires the component and asks for a new solve right away, so
                    // the outputs update as soon as the user clicks.
                    ExpireSolution(true);
                };

                menu.Items.Add(item);
            }

            AddSection("Depth");
            AddPreprocessor("DepthAnythingPreprocessor");
            AddPreprocessor("DepthAnythingV2Preprocessor");
            AddPreprocessor("MiDaS-DepthMapPreprocessor");
            AddPreprocessor("Zoe-DepthMapPreprocessor");
            AddPreprocessor("Zoe_DepthAnythingPreprocessor");
            AddPreprocessor("LeReS-DepthMapPreprocessor");
            AddPreprocessor("MeshGraphormer-DepthMapPreprocessor");
            AddPreprocessor("Metric3D-DepthMapPreprocessor");

            // Separators and headings are only visual and carry no index, so they never change
            // selectedIndex.
            menu.Items.Add(new ToolStripSeparator());

            AddSection("Edges / LineArt");
            AddPreprocessor("LineArtPreprocessor");
            AddPreprocessor("CannyEdgePreprocessor");
            AddPreprocessor("PyraCannyPreprocessor");
            AddPreprocessor("HEDPreprocessor");
            AddPreprocessor("TEEDPreprocessor");
            AddPreprocessor("PiDiNetPreprocessor");
            AddPreprocessor("LineartStandardPreprocessor");
            AddPreprocessor("AnyLineArtPreprocessor_aux");
            AddPreprocessor("Manga2Anime_LineArt_Preprocessor");
            AddPreprocessor("AnimeLineArtPreprocessor");
            AddPreprocessor("M-LSDPreprocessor");

            menu.Items.Add(new ToolStripSeparator());

            AddSection("Scribble");
            AddPreprocessor("ScribblePreprocessor");
            AddPreprocessor("FakeScribblePreprocessor");
            AddPreprocessor("Scribble_XDoG_Preprocessor");
            AddPreprocessor("Scribble_PiDiNet_Preprocessor");

            menu.Items.Add(new ToolStripSeparator());

            AddSection("Segmentation");
            AddPreprocessor("SemSegPreprocessor");
            AddPreprocessor("OneFormer-COCO-SemSegPreprocessor");
            AddPreprocessor("OneFormer-ADE20K-SemSegPreprocessor");
            AddPreprocessor("UniFormer-SemSegPreprocessor");
            AddPreprocessor("AnimeFace_SemSegPreprocessor");

            menu.Items.Add(new ToolStripSeparator());

            // Normals comes after Segmentation in the menu, although in the list its names follow
            // the depth names directly; display order does not need to follow the list.
            AddSection("Normals");
            AddPreprocessor("BAE-NormalMapPreprocessor");
            AddPreprocessor("MiDaS-NormalMapPreprocessor");
            AddPreprocessor("DSINE-NormalMapPreprocessor");
            AddPreprocessor("Metric3D-NormalMapPreprocessor");

            menu.Items.Add(new ToolStripSeparator());

            AddSection("Pose / Face");
            AddPreprocessor("OpenposePreprocessor");
            AddPreprocessor("AnimalPosePreprocessor");
            AddPreprocessor("DensePosePreprocessor");
            AddPreprocessor("MediaPipe-FaceMeshPreprocessor");

            menu.Items.Add(new ToolStripSeparator());

            AddSection("Masks / Structure");
            AddPreprocessor("SAMPreprocessor");
            AddPreprocessor("ShufflePreprocessor");
            AddPreprocessor("BinaryPreprocessor");

            menu.Items.Add(new ToolStripSeparator());

            AddSection("Color / Intensity");
            AddPreprocessor("ImageLuminanceDetector");
            AddPreprocessor("ImageIntensityDetector");
            AddPreprocessor("ColorPreprocessor");

            menu.Items.Add(new ToolStripSeparator());

            AddSection("Tile / Detail");
            AddPreprocessor("TilePreprocessor");
            AddPreprocessor("TTPlanet_TileGF_Preprocessor");
            AddPreprocessor("TTPlanet_TileSimple_Preprocessor");
        }

        /// <summary>
        /// The chosen index is saved with the document and restored when it is reopened.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // The key SelectedIndex must match the one Read looks for. base.Write still runs so
            // that the component's standard data is saved as well.
            writer.SetInt32("SelectedIndex", selectedIndex);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // TryGetInt32 leaves selectedIndex as it is when the key is absent, so a document
            // saved without the key opens on index 0.
            reader.TryGetInt32("SelectedIndex", ref selectedIndex);
            return base.Read(reader);
        }

        /// <summary>
        /// Saved documents find this component by its GUID, so the value must stay fixed.
        /// </summary>
        public override Guid ComponentGuid => new Guid("120EECF2-7358-45FB-9B64-CEB112A885FC");

        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.ControlNetSelector;
    }
}
