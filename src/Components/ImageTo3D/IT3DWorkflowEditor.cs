/*
 * Rewrites a ComfyUI workflow JSON object, keyed by node ID with each node holding class_type,
 * inputs and optional _meta, using a flat JSON dictionary of parameter values. SolveInstance
 * parses both inputs, visits every node and picks a branch by class_type. Named branches map known
 * parameter keys and their aliases onto fixed input names. Any other class falls back to matching
 * parameter keys against the node's own input names. Keys are compared after Normalize, so
 * "Input_Image" and "input image" both match "inputimage". Each visited node is rebuilt through
 * Rebuild and each write goes to Changed Parameters, while only the generic fallback writes the
 * Debug lines that the status counts come from.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using System.Text.Json;
using Grasshopper.Kernel;
using DorteTor.Properties;

namespace DorteTor.Components.ImageTo3D
{
public class IT3DWorkflowEditor : GH_Component
{
    public IT3DWorkflowEditor()
        : base("IT3D Workflow Editor",
            "IT3D Editor",
            "Professional ComfyUI Image-to-3D workflow editor with smart auto-mapping",
            "DorteTor",
            "ImageTo3D")
    {
    }

    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override void RegisterInputParams(
        GH_Component.GH_InputParamManager p)
    {
        p.AddTextParameter("Workflow JSON", "JSON",
            "ComfyUI workflow JSON", GH_ParamAccess.item);

        p.AddTextParameter("JSON Params", "Params",
            "Parameters JSON generated from workflow components",
            GH_ParamAccess.item, "");

        p[1].Optional = true;
    }

    protected override void RegisterOutputParams(
        GH_Component.GH_OutputParamManager p)
    {
        p.AddTextParameter("Workflow JSON", "JSON",
            "Updated workflow JSON", GH_ParamAccess.item);

        p.AddTextParameter("Debug", "Debug",
            "Mapping debug report", GH_ParamAccess.list);

        p.AddBooleanParameter("Success", "OK",
            "Success flag", GH_ParamAccess.item);

        p.AddTextParameter("Status", "Status",
            "Status message", GH_ParamAccess.item);

        p.AddTextParameter("Changed Parameters", "Changed",
            "", GH_ParamAccess.list);
    }


    // =========================
    // Helpers
    // =========================

    static string Normalize(string s)
    {
        // Null becomes empty, and lowercasing plus stripping underscores, spaces and hyphens turns
        // "Seed_Value", "seed value" and "SEED-VALUE" all into "seedvalue"; Trim then only removes
        // other whitespace, such as tabs or newlines, left at the ends.
        return (s ?? "")
            .ToLowerInvariant()
            .Replace("_", "")
            .Replace(" ", "")
            .Replace("-", "")
            .Trim();
    }

    /// <summary>
    /// True when value equals any of names after both are normalized; an empty names list gives
    /// false. Callers that pass an already normalized key get the same result, since normalizing
    /// twice changes nothing.
    /// </summary>
    static bool IsAny(string value, params string[] names)
    {
        string n = Normalize(value);

        return names.Any(x =>
            Normalize(x) == n);
    }

    /// <summary>
    /// A two-element array of a string and a number, e.g. ["4", 0], is the shape this code treats
    /// as a connection to another node's output; literal values such as 42 or "robot.png" are not
    /// arrays and give false.
    /// </summary>
    static bool IsNodeLink(JsonElement el)
    {
        if(el.ValueKind != JsonValueKind.Array)
            return false;

        var a = el.EnumerateArray().ToList();

        return a.Count==2 &&
               a[0].ValueKind==JsonValueKind.String &&
               a[1].ValueKind==JsonValueKind.Number;
    }

    /// <summary>
    /// Only the generic fallback consults this, so there a parameter value never replaces a linked
    /// input.
    /// </summary>
    static bool CanOverwrite(JsonElement existing)
    {
        return !IsNodeLink(existing);
    }

    /// <summary>
    /// Copies the node's inputs object into a mutable dictionary so branches can replace or add
    /// entries before Rebuild writes them back; a node without inputs yields an empty dictionary.
    /// Repeated property names inside inputs make ToDictionary throw, and the solver's catch
    /// reports that.
    /// </summary>
    static Dictionary<string,JsonElement> Inputs(
        JsonElement node)
    {
        if(!node.TryGetProperty("inputs",out var inputs))
            return new Dictionary<string,JsonElement>();

        return inputs.EnumerateObject()
                     .ToDictionary(
                        x=>x.Name,
                        x=>x.Value);
    }

    /// <summary>
    /// Needs both _meta and its title; a JSON null title becomes empty, while a title that is not a
    /// string makes GetString throw.
    /// </summary>
    static string Title(JsonElement node)
    {
        if(node.TryGetProperty("_meta",out var meta) &&
           meta.TryGetProperty("title",out var title))
        {
            return title.GetString() ?? "";
        }

        return "";
    }

    /// <summary>
    /// Replaces the node under nodeId with a new object holding class_type, the edited inputs and a
    /// copy of _meta; any other property of the original node is not carried over. The dictionary
    /// is serialized and parsed back so the stored value is again a JsonElement like every other
    /// workflow entry.
    /// </summary>
    static void Rebuild(
        Dictionary<string,JsonElement> workflow,
        string nodeId,
        string classType,
        JsonElement original,
        Dictionary<string,JsonElement> inputs)
    {
        var clone = new Dictionary<string,object>();

        clone["class_type"] = classType;
        clone["inputs"]     = inputs;

        if(original.TryGetProperty("_meta",out var meta))
        {
            clone["_meta"] =
                JsonSerializer.Deserialize<object>(
                    meta.GetRawText());
        }

        workflow[nodeId] =
            JsonSerializer.Deserialize<JsonElement>(
                JsonSerializer.Serialize(clone));
    }

    /// <summary>
    /// Numeric IDs sort by value, so "10" comes after "9" rather than after "1"; an ID that does
    /// not parse as int, e.g. "a3", maps to int.MaxValue and sorts after all numeric ones.
    /// </summary>
    static int NumericId(string id)
    {
        return int.TryParse(id,out int v)
               ? v
               : int.MaxValue;
    }

    /// <summary>
    /// Returns the IDs of nodes whose class_type exactly equals one of classes, in NumericId order;
    /// nodes without class_type are left out.
    /// </summary>
    static List<string> OrderedNodes(
        Dictionary<string,JsonElement> workflow,
        params string[] classes)
    {
        return workflow
            .Where(x =>
                x.Value.TryGetProperty(
                    "class_type",out var ct) &&
                classes.Contains(
                    ct.GetString()))
            .OrderBy(x=>NumericId(x.Key))
            .Select(x=>x.Key)
            .ToList();
    }


    // =========================
    // Solver
    // =========================

    protected override void SolveInstance(
        IGH_DataAccess DA)
    {
        string jsonIn="";
        string paramsJson="";

        // Return values are not checked: a missing input keeps its empty starting value, and empty
        // Params leaves the parameter dictionary empty, so nodes are only rebuilt, not changed.
        DA.GetData(0,ref jsonIn);
        DA.GetData(1,ref paramsJson);

        // Only Success and Status are set on this path; the other outputs stay empty.
        if(string.IsNullOrWhiteSpace(jsonIn))
        {
            DA.SetData(2,false);
            DA.SetData(3,"No workflow JSON supplied.");
            return;
        }

        try
        {
            // The top level must be a JSON object; a parse failure goes to the catch at the end
            // and its message becomes Status.
            var workflow=
                JsonSerializer
                .Deserialize<
                    Dictionary<string,JsonElement>>(jsonIn);

            // Parameter values stay JsonElements, so each keeps its JSON kind when copied into a
            // node: 8192 stays a number and "robot.png" a string.
            var parameters=
                string.IsNullOrWhiteSpace(paramsJson)
                ? new Dictionary<string,JsonElement>()
                : JsonSerializer
                    .Deserialize<
                        Dictionary<string,JsonElement>>(
                            paramsJson);

            var debug=new List<string>();

            var changedParameters = new List<string>();

            // Adds one Changed Parameters entry, labelled by the node title or by the class type
            // when the title is blank; an untitled KSampler given seed 42 yields "KSampler : seed
            // = 42".
            Action<string,string,string,JsonElement> RecordChange =
                (title, classType, inputName, value) =>
            {
                string label =
                    string.IsNullOrWhiteSpace(title)
                        ? classType
                        : title;

                changedParameters.Add(
                    $"{label} : {inputName} = {value}");
            };

            // The loop walks a snapshot taken before any node is rebuilt, so replacing entries
            // through Rebuild does not change which nodes are visited.
            foreach(var kv in workflow.ToList())
            {
                string nodeId=kv.Key;
                var node=kv.Value;

                // Entries without class_type are left exactly as they were and are not rebuilt.
                if(!node.TryGetProperty(
                    "class_type",
                    out var classTypeElement))
                    continue;

                string classType=
                    classTypeElement.GetString();

                // Branches that test the title use this normalized form, e.g. "Negative Prompt"
                // becomes "negativeprompt".
                string title=Title(node);
                string normalizedTitle=Normalize(title);

                var inputs=Inputs(node);

                // -------------------------
                // LoadImage
                // -------------------------
                if(classType=="LoadImage")
                {
                    // Parameter keys input_image, img or img1 set the image input; if several are
                    // present each is written in turn, the last one enumerated stays, and every
                    // write is recorded.
                    foreach(var p in parameters)
                    {
                        if(IsAny(
                            Normalize(p.Key),
                            "inputimage",
                            "img",
                            "img1"))
                        {
                            inputs["image"]=p.Value;

                            RecordChange(
                                title,
                                classType,
                                "image",
                                p.Value);
                        }
                    }

                    // Every branch ends with Rebuild even when no parameter matched, so each node
                    // that has a class_type is written back in rebuilt form.
                    Rebuild(
                        workflow,
                        nodeId,
                        classType,
                        node,
                        inputs);
                }

                // -------------------------
                // CLIPTextEncode
                // -------------------------
                else if(
                    classType=="CLIPTextEncode")
                {
                    // A title containing "neg" marks a negative prompt node; every other
                    // CLIPTextEncode node, untitled ones included, counts as positive.
                    bool neg=
                        normalizedTitle.Contains("neg");

                    foreach(var p in parameters)
                    {
                        string key=
                            Normalize(p.Key);

                        // The neg flag makes the two tests exclusive: positive keys reach only
                        // positive nodes and negative keys only negative ones, though both write
                        // the same text input.
                        if(!neg &&
                           IsAny(
                             key,
                             "positiveprompt",
                             "positive"))
                        {
                            inputs["text"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "text",
                                p.Value);
                        }

                        if(neg &&
                           IsAny(
                             key,
                             "negativeprompt",
                             "negative"))
                        {
                            inputs["text"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "text",
                                p.Value);
                        }
                    }

                    Rebuild(
                        workflow,
                        nodeId,
                        classType,
                        node,
                        inputs);
                }

                // -------------------------
                // Samplers (TripoSRSampler passes on to its own branch below)
                // -------------------------
                else if(
                    classType.Contains("Sampler") && classType!="TripoSRSampler")
                {
                    // The branch takes any class name containing "Sampler", case-sensitively, such
                    // as KSampler or KSamplerAdvanced; TripoSRSampler is excluded here because
                    // this branch comes first and would otherwise take it. A title containing
                    // "refiner" selects the refiner side of the step split below.
                    bool refiner=
                        normalizedTitle.Contains("refiner");

                    foreach(var p in parameters)
                    {
                        string key=
                            Normalize(p.Key);

                        if(IsAny(
                            key,
                            "seed"))
                        {
                            // seed is written only to inputs the node already has, seed and/or
                            // noise_seed, so one seed parameter reaches both sampler kinds without
                            // adding a foreign input.
                            if(inputs.ContainsKey("seed"))
                            {
                                inputs["seed"]=
                                    p.Value;

                                RecordChange(
                                    title,
                                    classType,
                                    "seed",
                                    p.Value);
                            }

                            if(inputs.ContainsKey("noise_seed"))
                            {
                                inputs["noise_seed"]=
                                    p.Value;

                                RecordChange(
                                    title,
                                    classType,
                                    "noise_seed",
                                    p.Value);
                            }
                        }

                        if(IsAny(
                            key,
                            "steps"))
                        {
                            // Unlike seed and denoise, steps, cfg, sampler_name and scheduler are
                            // written whether or not the node has them, adding the input when
                            // missing.
                            inputs["steps"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "steps",
                                p.Value);
                        }

                        if(IsAny(
                            key,
                            "cfg",
                            "cfgscale"))
                        {
                            inputs["cfg"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "cfg",
                                p.Value);
                        }

                        if(IsAny(
                            key,
                            "sampler"))
                        {
                            inputs[
                             "sampler_name"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "sampler_name",
                                p.Value);
                        }

                        if(IsAny(
                            key,
                            "scheduler"))
                        {
                            inputs[
                             "scheduler"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "scheduler",
                                p.Value);
                        }

                        if(IsAny(
                            key,
                            "denoise"))
                        {
                            if(inputs.ContainsKey(
                                "denoise"))
                            {
                                inputs["denoise"]=
                                    p.Value;

                                RecordChange(
                                    title,
                                    classType,
                                    "denoise",
                                    p.Value);
                            }
                        }

                        if(IsAny(
                            key,
                            "refinerstartstep"))
                        {
                            // One refiner_start_step value splits the run: refiner samplers start
                            // at it and all other samplers end at it, so 20 gives end_at_step 20
                            // on the base sampler and start_at_step 20 on the refiner.
                            if(refiner)
                            {
                                inputs[
                                 "start_at_step"]=
                                    p.Value;

                                RecordChange(
                                    title,
                                    classType,
                                    "start_at_step",
                                    p.Value);
                            }
                            else
                            {
                                inputs[
                                 "end_at_step"]=
                                    p.Value;

                                RecordChange(
                                    title,
                                    classType,
                                    "end_at_step",
                                    p.Value);
                            }
                        }
                    }

                    Rebuild(
                        workflow,
                        nodeId,
                        classType,
                        node,
                        inputs);
                }

                // -------------------------
                // Save nodes
                // -------------------------
                else if(
                    classType=="SaveGLB" ||
                    classType=="SaveImage")
                {
                    // Keys output_path or out set filename_prefix on both SaveGLB and SaveImage
                    // nodes, so one value names every saved image and mesh.
                    foreach(var p in parameters)
                    {
                        if(IsAny(
                            Normalize(p.Key),
                            "outputpath",
                            "out"))
                        {
                            inputs[
                              "filename_prefix"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "filename_prefix",
                                p.Value);
                        }
                    }

                    Rebuild(
                        workflow,
                        nodeId,
                        classType,
                        node,
                        inputs);
                }

                // -------------------------
                // Checkpoint
                // -------------------------
                else if(
                    classType==
                    "ImageOnlyCheckpointLoader")
                {
                    // checkpoint or ckpt sets ckpt_name; other checkpoint loader classes go to the
                    // generic fallback instead.
                    foreach(var p in parameters)
                    {
                        if(IsAny(
                            Normalize(p.Key),
                            "checkpoint",
                            "ckpt"))
                        {
                            inputs[
                              "ckpt_name"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "ckpt_name",
                                p.Value);
                        }
                    }

                    Rebuild(
                        workflow,
                        nodeId,
                        classType,
                        node,
                        inputs);
                }

                else if(
                    classType==
                    "VAEDecodeHunyuan3D")
                {
                    // The alias chunks also feeds chunk_size in the TripoSRModelLoader branch, so
                    // one chunks parameter sets both kinds of node.
                    foreach(var p in parameters)
                    {
                        string key=
                            Normalize(p.Key);

                        if(IsAny(
                            key,
                            "numchunks",
                            "chunks"))
                        {
                            inputs[
                             "num_chunks"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "num_chunks",
                                p.Value);
                        }

                        if(IsAny(
                            key,
                            "octreeresolution",
                            "octree"))
                        {
                            inputs[
                              "octree_resolution"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "octree_resolution",
                                p.Value);
                        }
                    }

                    Rebuild(
                        workflow,
                        nodeId,
                        classType,
                        node,
                        inputs);
                }

                else if(
                    classType==
                    "EmptyLatentHunyuan3Dv2")
                {
                    foreach(var p in parameters)
                    {
                        if(IsAny(
                            Normalize(p.Key),
                            "latentresolution",
                            "latent"))
                        {
                            inputs[
                              "resolution"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "resolution",
                                p.Value);
                        }
                    }

                    Rebuild(
                        workflow,
                        nodeId,
                        classType,
                        node,
                        inputs);
                }

                else if(
                    classType==
                    "VoxelToMesh")
                {
                    foreach(var p in parameters)
                    {
                        string key=
                            Normalize(p.Key);

                        if(IsAny(
                            key,
                            "meshalgorithm",
                            "meshalgo"))
                        {
                            inputs[
                             "algorithm"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "algorithm",
                                p.Value);
                        }

                        if(IsAny(
                            key,
                            "meshthreshold",
                            "threshold"))
                        {
                            inputs[
                              "threshold"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "threshold",
                                p.Value);
                        }
                    }

                    Rebuild(
                        workflow,
                        nodeId,
                        classType,
                        node,
                        inputs);
                }

                else if(
                    classType==
                    "TripoSRModelLoader")
                {
                    // The key triposr_model, as TripoSRWorkflowParams emits it, or plain model
                    // sets model; chunk_size or chunks sets chunk_size.
                    foreach(var p in parameters)
                    {
                        string key=
                            Normalize(p.Key);

                        if(IsAny(
                            key,
                            "triposrmodel",
                            "model"))
                        {
                            inputs[
                              "model"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "model",
                                p.Value);
                        }

                        if(IsAny(
                            key,
                            "chunksize",
                            "chunks"))
                        {
                            inputs[
                              "chunk_size"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "chunk_size",
                                p.Value);
                        }
                    }

                    Rebuild(
                        workflow,
                        nodeId,
                        classType,
                        node,
                        inputs);
                }

                else if(
                    classType==
                    "TripoSRSampler")
                {
                    // mc_resolution and foreground_ratio are copied unchanged, so the fraction
                    // produced by TripoSRWorkflowParams, 0.25 for 25 percent, is what the node
                    // receives.
                    foreach(var p in parameters)
                    {
                        string key=
                            Normalize(p.Key);

                        if(IsAny(
                            key,
                            "mcresolution",
                            "mcres"))
                        {
                            inputs[
                              "mc_resolution"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "mc_resolution",
                                p.Value);
                        }

                        if(IsAny(
                            key,
                            "foregroundratio",
                            "fgratio"))
                        {
                            inputs[
                              "foreground_ratio"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "foreground_ratio",
                                p.Value);
                        }
                    }

                    Rebuild(
                        workflow,
                        nodeId,
                        classType,
                        node,
                        inputs);
                }

                else if(
                    classType==
                    "RemBGSession+")
                {
                    // The class name includes the plus sign and must match exactly; rembg_model or
                    // rembg sets model, and rembg_device or device sets device.
                    foreach(var p in parameters)
                    {
                        string key=
                            Normalize(p.Key);

                        if(IsAny(
                            key,
                            "rembgmodel",
                            "rembg"))
                        {
                            inputs[
                              "model"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "model",
                                p.Value);
                        }

                        if(IsAny(
                            key,
                            "rembgdevice",
                            "device"))
                        {
                            inputs[
                              "device"]=
                                p.Value;

                            RecordChange(
                                title,
                                classType,
                                "device",
                                p.Value);
                        }
                    }

                    Rebuild(
                        workflow,
                        nodeId,
                        classType,
                        node,
                        inputs);
                }

                // -------------------------
                // Generic fallback
                // -------------------------
                else
                {
                    // Each parameter is compared with every existing input name, so only inputs
                    // the node already has can change and none are added; a key "Steps" matches an
                    // input "steps".
                    foreach(var p in parameters)
                    {
                        string key=
                            Normalize(p.Key);

                        foreach(
                            var existing in
                            inputs.Keys.ToList())
                        {
                            if(Normalize(existing)!=
                               key)
                                continue;

                            // Linked inputs are left alone and logged with a SKIPPED prefix, which
                            // the skipped count below relies on.
                            if(!CanOverwrite(
                                inputs[existing]))
                            {
                                debug.Add(
                                  $"SKIPPED {p.Key} → {existing} ({title}/{classType}) [link, not overwritable]");

                                continue;
                            }

                            // Only this branch writes Debug lines, so Debug and the status counts
                            // cover generic-fallback mappings alone, while Changed Parameters
                            // covers every branch.
                            inputs[existing]=
                                p.Value;

                            debug.Add(
                              $"{p.Key} → {existing} ({title}/{classType})");

                            RecordChange(
                                title,
                                classType,
                                existing,
                                p.Value);
                        }
                    }

                    Rebuild(
                        workflow,
                        nodeId,
                        classType,
                        node,
                        inputs);
                }
            }

            // The output is the whole workflow, indented, with rebuilt nodes in place of the
            // originals.
            string output=
                JsonSerializer.Serialize(
                    workflow,
                    new JsonSerializerOptions
                    {
                        WriteIndented=true
                    });

            // applied counts arrow lines without the SKIPPED prefix and skipped counts those with
            // it; three mappings and one link give "Applied 3 mappings, skipped 1".
            int applied=
                debug.Count(
                  x=>x.Contains("→") &&
                     !x.StartsWith("SKIPPED"));

            int skipped=
                debug.Count(
                  x=>x.StartsWith("SKIPPED"));

            DA.SetData(0,output);
            DA.SetDataList(1,debug);
            // Success is true whenever parsing and the rewrite finish, even if no parameter
            // matched any node.
            DA.SetData(2,true);

            DA.SetData(
                3,
                $"Applied {applied} mappings, skipped {skipped}");

            DA.SetDataList(4,changedParameters);
        }
        catch(Exception ex)
        {
            // On failure, Workflow JSON, Debug and Changed Parameters get no data; only Success
            // and Status are set.
            DA.SetData(2,false);
            DA.SetData(3,ex.Message);
        }
    }

    public override Guid ComponentGuid =>
        new Guid("B099F1D7-FFF3-497D-9BA9-B23437F306C2");

    protected override Bitmap Icon =>
        Resources.IT3DWorkflowEditor;

}
}
