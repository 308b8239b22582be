/*
 * Outputs the text of one of three bundled workflow JSON files, chosen from the component's
 * right-click menu rather than through an input. A menu item sets selectedWorkflow and expires the
 * solution. SolveInstance maps that name to an embedded resource file, which LoadWorkflow reads.
 * Write and Read keep the choice in the saved document. The names in the switch and in the menu
 * must stay identical, since a name the switch lacks throws.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.Kernel;
using DorteTor.Properties;

namespace DorteTor.Components.ImageTo3D
{
public class IT3DWorkflowSelector : GH_Component
{
    /// <summary>
    /// Bold font of the menu headings, made once and shared by every menu opened.
    /// </summary>
    private static Font? headingFont;

    /// <summary>
    /// The selection, written to the document. A new component starts at this default.
    /// </summary>
    private string selectedWorkflow = "Hunyuan3D v2.1";

    public IT3DWorkflowSelector()
        : base("IT3D Workflow Selector",
              "IT3D WF Selector",
              "Select an Image to 3D workflow JSON",
               "DorteTor",
               "ImageTo3D"){}
    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override void RegisterInputParams(
        GH_Component.GH_InputParamManager pManager)
    {
    }

    protected override void RegisterOutputParams(
        GH_Component.GH_OutputParamManager pManager)
    {
        pManager.AddTextParameter(
            "Workflow JSON",
            "JSON",
            "Selected workflow JSON",
            GH_ParamAccess.item);

        pManager.AddTextParameter(
            "Workflow Name",
            "Name",
            "Selected workflow name",
            GH_ParamAccess.item);
    }


    /// <summary>
    /// Looks the file up under a fixed resource-name prefix, so fileName must match the embedded
    /// file's name exactly, case included; a missing resource throws here and fails the solution.
    /// </summary>
    private static string LoadWorkflow(
        string fileName)
    {
        var asm =
            typeof(IT3DWorkflowSelector)
            .Assembly;

        string fullName =
            "DorteTor.Versions.V2.Workflows.IT3D."
            + fileName;

        using(var stream =
            asm.GetManifestResourceStream(
                fullName))
        {
            if(stream == null)
            {
                throw new Exception(
                    "Resource not found: " +
                    fullName);
            }

            using(var reader =
                   new System.IO.StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }


    protected override void SolveInstance(
        IGH_DataAccess DA)
    {
        (string Json,string Name) result;

        // Each case pairs a file with the display name that is also output as Workflow Name.
        switch(selectedWorkflow)
        {
            case "Hunyuan3D v2.1":

                result = (
                    LoadWorkflow(
                        "3d_hunyuan3d_image_to_model.json"),
                    selectedWorkflow
                );

                break;

            case "TripoSR Simple Workflow":

                result = (
                    LoadWorkflow(
                        "tripo_SR_workflow_simple.json"),
                    selectedWorkflow
                );

                break;

            case "TripoSR Remove Background Workflow":

                result = (
                    LoadWorkflow(
                        "tripo_SR_workflow_rembg.json"),
                    selectedWorkflow
                );

                break;

            default:
                // Reached only when selectedWorkflow holds a name no case lists, such as one read
                // back from a document; the exception fails the solution.
                throw new ArgumentException(
                    "Unknown workflow: " +
                    selectedWorkflow);
        }

        DA.SetData(0, result.Json);
        DA.SetData(1, result.Name);
    }


    protected override void AppendAdditionalComponentMenuItems(
        ToolStripDropDown menu)
    {
        // Headings and items are appended after Grasshopper's standard entries.
        base.AppendAdditionalComponentMenuItems(
            menu);

        AddHeader(menu, "Hunyuan3D v2.1");
        AddItem(menu,
            "Hunyuan3D v2.1");

        AddHeader(menu, "TripoSR");

        AddItem(menu,
            "TripoSR Simple Workflow");

        AddItem(menu,
            "TripoSR Remove Background Workflow");
    }


    void AddItem(
        ToolStripDropDown menu,
        string name)
    {
        // The checkmark shows the current choice; a click stores the name and expires the solution
        // with a recompute, so the new JSON flows downstream at once.
        Menu_AppendItem(
            menu,
            name,
            (s, e) =>
            {
                selectedWorkflow =
                    name;

                ExpireSolution(true);
            },
            true,
            selectedWorkflow == name);
    }


    void AddHeader(
        ToolStripDropDown menu,
        string text)
    {
        Menu_AppendSeparator(menu);

        // A disabled item acts as a non-clickable heading, with a separator placed before it.
        var item =
            new ToolStripMenuItem(text);

        item.Enabled = false;

        // The bold font is built from the first heading's font once and then reused, so later
        // menus create no new Font objects.
        item.Font =
            headingFont ??= new Font(
                item.Font,
                FontStyle.Bold);

        menu.Items.Add(item);
    }


    /// <summary>
    /// The chosen workflow is saved with the document and restored when it is reopened.
    /// </summary>
    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
        writer.SetString("SelectedWorkflow", selectedWorkflow);
        return base.Write(writer);
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
        // When the key is absent, TryGetString leaves the default selection in place.
        reader.TryGetString("SelectedWorkflow", ref selectedWorkflow);
        return base.Read(reader);
    }

    public override Guid ComponentGuid =>
        new Guid(
            "{F6E62C29-B48C-4F98-9B29-981D71E3F42F}");

    protected override Bitmap Icon =>
        Resources.IT3DWorkflowSelector;
}
}
