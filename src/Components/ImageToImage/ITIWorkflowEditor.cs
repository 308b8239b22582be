/*
 * Applies a flat set of named values to a ComfyUI workflow, given as a JSON object keyed by node
 * id, and outputs the edited JSON with a readable list of every input it wrote. SolveInstance
 * parses both inputs and first ranks the nodes of several classes by numeric id, so the first and
 * second node of a kind can take different parameters. It then walks every node, picks a branch by
 * class_type, copies the node's inputs into a mutable dictionary, writes the values whose
 * normalized names match, and logs each write through a local helper. Each node that has a
 * class_type is replaced in the shared workflow dictionary by Rebuild, and the whole dictionary is
 * serialized at the end. Any exception inside the parse-and-edit block is reported on the Success
 * and Status outputs instead of escaping the component.
 */
using System;
using System.Text.Json;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel;

namespace DorteTor.Components.ImageToImage
{
    /// <summary>
    /// Holds no fields, so each solve depends only on the two text inputs and keeps nothing from
    /// earlier runs.
    /// </summary>
    public class ITIWorkflowEditor : GH_Component
    {
        /// <summary>
        /// Name, nickname, description, then the tab and the panel where Grasshopper lists the
        /// component.
        /// </summary>
        public ITIWorkflowEditor()
            : base(
                "ITI Workflow Editor",
                "ITIEditor",
                "Universal ComfyUI workflow JSON editor",
                "DorteTor",
                "ImageToImage")
        {
        }

        /// <summary>
        /// Puts the component in the first, always-visible section of its panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            // Must hold a JSON object whose values are node objects; a value that is not an object
            // makes TryGetProperty throw in the solve, and the catch reports it as a failure.
            p.AddTextParameter("Workflow JSON", "JSON", "", GH_ParamAccess.item);
            // A flat JSON object such as {"Seed": 42, "Positive Prompt": "a cat"}; the empty
            // default lets the input stay unwired, in which case no values are applied and nodes
            // are only rebuilt.
            p.AddTextParameter("JSON Params", "Params", "", GH_ParamAccess.item, "");
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            // SolveInstance writes these outputs by index, so this order (0 JSON, 1 Debug, 2
            // Success, 3 Status, 4 Changed) must stay in step with the SetData calls.
            p.AddTextParameter("Workflow JSON", "JSON", "", GH_ParamAccess.item);
            p.AddTextParameter("Debug", "Debug", "", GH_ParamAccess.list);
            p.AddBooleanParameter("Success", "OK", "", GH_ParamAccess.item);
            p.AddTextParameter("Status", "Status", "", GH_ParamAccess.item);
            p.AddTextParameter("Changed Parameters", "Changed", "", GH_ParamAccess.list);       
        }

        // --------------------------------------------------------
        // NORMALIZE & SIMILARITY
        // --------------------------------------------------------

        private static string Normalize(string? s)
        {
            // Folds case and drops underscores, spaces and dashes, so "Input_Image 2",
            // "input-image2" and "INPUTIMAGE2" all become "inputimage2"; null turns into "". Trim
            // then removes any other whitespace, such as tabs, at the ends.
            return (s ?? "")
                .ToLowerInvariant()
                .Replace("_", "")
                .Replace(" ", "")
                .Replace("-", "")
                .Trim();
        }

        /// <summary>
        /// Normalizes both sides, so callers may pass either raw parameter keys or already
        /// normalized ones; normalizing twice gives the same result.
        /// </summary>
        private static bool IsAny(string value, params string[] names)
        {
            var n = Normalize(value);
            // True when any alias equals the value after folding. This is an exact comparison, not
            // a substring test: "cn2" does not match the alias "cn".
            return names.Any(x => Normalize(x) == n);
        }

        // --------------------------------------------------------
        // LINK DETECTION
        // --------------------------------------------------------

        private static bool IsNodeLink(JsonElement el)
        {
            // Recognizes the way one node's input refers to another node's output, a two-element
            // array of node id string and output index, for example ["4", 0].
            if (el.ValueKind != JsonValueKind.Array)
                return false;

            var arr = el.EnumerateArray().ToList();

            // Only this exact shape counts as a link: an array of three elements, or [4, 0] with a
            // numeric first item, is treated as an ordinary value.
            if (arr.Count == 2)
            {
                if (arr[0].ValueKind == JsonValueKind.String &&
                    arr[1].ValueKind == JsonValueKind.Number)
                    return true;
            }

            return false;
        }

        private static bool CanOverwrite(JsonElement existing)
        {
            // Only the generic input match consults this check; the named handlers below write
            // their inputs whether or not the input currently holds a link.
            return !IsNodeLink(existing);
        }

        // --------------------------------------------------------
        // NODE UTILS
        // --------------------------------------------------------

        private static Dictionary<string, JsonElement> Inputs(JsonElement node)
        {
            // Returns a fresh copy, so edits never touch the parsed element. A node with no inputs
            // gives an empty dictionary and is later rebuilt with an empty inputs object.
            if (!node.TryGetProperty("inputs", out var inputs))
                return new Dictionary<string, JsonElement>();

            // If inputs is not a JSON object, EnumerateObject throws; duplicate property names
            // inside it make ToDictionary throw. Both end in the catch of the solve.
            return inputs
                .EnumerateObject()
                .ToDictionary(x => x.Name, x => x.Value);
        }

        private static string Title(JsonElement node)
        {
            // Reads _meta.title when both properties exist; a JSON null title becomes "", and a
            // non-string title makes GetString throw.
            if (node.TryGetProperty("_meta", out var meta) &&
                meta.TryGetProperty("title", out var title))
                return title.GetString() ?? "";

            return "";
        }

        /// <summary>
        /// Replaces one node in the shared workflow with a new element built from its class type,
        /// the edited inputs and the original _meta.
        /// </summary>
        private static void Rebuild(
            Dictionary<string, JsonElement> workflow,
            string nodeId,
            string classType,
            JsonElement original,
            Dictionary<string, JsonElement> inputs)
        {
            // Only these three properties are written, so any other top-level property of the
            // original node is absent from the output.
            var rebuilt = new Dictionary<string, object>();
            rebuilt["class_type"] = classType;
            rebuilt["inputs"] = inputs;

            // _meta is copied unchanged by round-tripping its raw text, so titles and other
            // metadata survive the rebuild.
            if (original.TryGetProperty("_meta", out var meta))
                rebuilt["_meta"] = JsonSerializer.Deserialize<object>(meta.GetRawText());

            // Serializing the mixed dictionary and parsing it back yields a JsonElement, which
            // keeps workflow typed as Dictionary<string, JsonElement>. The key stays the same, so
            // the ordinal lists built before the loop still find the node.
            workflow[nodeId] = JsonSerializer.Deserialize<JsonElement>(
                JsonSerializer.Serialize(rebuilt)
            );
        }

        // --------------------------------------------------------
        // ORDER DETECTION
        // --------------------------------------------------------

        private static int NumericId(string id)
        {
            // Ids that parse as integers sort by value, so "9" comes before "10", unlike plain
            // string order.
            if (int.TryParse(id, out int n))
                return n;

            // Non-numeric ids such as "a1" all get the largest value, so they sort after every
            // numeric id.
            return int.MaxValue;
        }

        private static List<string> OrderedNodes(
            Dictionary<string, JsonElement> workflow,
            params string[] classes)
        {
            // Keeps nodes whose class_type is one of the given names and orders them by numeric
            // id. OrderBy is stable, so non-numeric ids keep their dictionary enumeration order
            // among themselves. A class_type that is not a string makes GetString throw.
            return workflow
                .Where(x => x.Value.TryGetProperty("class_type", out var ct) &&
                            classes.Contains(ct.GetString()))
                .OrderBy(x => NumericId(x.Key))
                .Select(x => x.Key)
                .ToList();
        }

        // --------------------------------------------------------
        // SOLVE
        // --------------------------------------------------------

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // GetData leaves the variable untouched when no data arrives, so both strings start as
            // "" and the empty check below covers an unwired or blank workflow.
            string json = "";
            string paramsJson = "";

            DA.GetData(0, ref json);
            DA.GetData(1, ref paramsJson);

            // Only Success and Status are set on this early exit; the JSON and list outputs
            // receive no data.
            if (string.IsNullOrWhiteSpace(json))
            {
                DA.SetData(2, false);
                DA.SetData(3, "Workflow JSON is empty");
                return;
            }

            try
            {
                // The null-forgiving operator hides the case of the literal text null, which
                // deserializes to null; the first use of workflow then throws inside the try and
                // is reported by the catch.
                var workflow =
                    JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json)!;

                // Blank params give an empty dictionary rather than a parse error. Values stay
                // JsonElement, so a number, string or boolean is written into the node with its
                // JSON type intact.
                var values = string.IsNullOrWhiteSpace(paramsJson)
                    ? new Dictionary<string, JsonElement>()
                    : JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(paramsJson)!;

                var debug = new List<string>();
                var changedParameters = new List<string>();

                // Shared by every branch to add one line per write. Writing the same input twice,
                // or writing an input with its old value, still adds a line each time.
                void RecordChange(
                    string title,
                    string classType,
                    string inputName,
                    JsonElement value)
                {
                    // Prefers the node's title and falls back to its class type when the title is
                    // blank or missing.
                    string friendlyName =
                        string.IsNullOrWhiteSpace(title)
                            ? classType
                            : title;

                    // JsonElement.ToString gives a string's text without quotes and the raw JSON
                    // of other values, so an untitled KSampler whose seed becomes 42 is logged as
                    // "KSampler : seed = 42".
                    changedParameters.Add(
                        $"{friendlyName} : {inputName} = {value}"
                    );
                }

                // Ordered nodes
                var loras =
                    OrderedNodes(
                        workflow,
                        "LoraLoader",
                        "LoraLoaderModelOnly");

                // These lists, like the LoRA list above, are built once from the unedited
                // workflow. A node's index in its list is its ordinal, which decides whether it
                // takes the first set of parameter names, the second set, or none. The LoRA list
                // mixes both loader classes, so a LoraLoaderModelOnly with id "5" comes before a
                // LoraLoader with id "12".
                var cnLoaders =
                    OrderedNodes(
                        workflow,
                        "ControlNetLoader");

                var cnApplies =
                    OrderedNodes(
                        workflow,
                        "ControlNetApplyAdvanced");

                var cnTypes =
                    OrderedNodes(
                        workflow,
                        "SetUnionControlNetType");

                var aioPre =
                    OrderedNodes(
                        workflow,
                        "AIO_Preprocessor");

                var imageLoaders =
                    OrderedNodes(
                        workflow,
                        "LoadImage");

                var imageSavers =
                    OrderedNodes(
                        workflow,
                        "SaveImage");

                // --------------------------------------------------------
                // Process nodes
                // --------------------------------------------------------

                foreach (var pair in workflow.ToList())
                {
                    // The loop runs over a snapshot list, so Rebuild can replace entries of
                    // workflow while iterating. Here el is always the node as parsed, not any
                    // rebuilt form.
                    var id = pair.Key;
                    var el = pair.Value;

                    // Entries without class_type are neither edited nor rebuilt and go to the
                    // output as parsed.
                    if (!el.TryGetProperty("class_type", out var ctEl))
                        continue;

                    var classType = ctEl.GetString()!;
                    var title = Title(el);
                    // The normalized title drives the refiner and negative checks below, so
                    // "Refiner Sampler" and "refiner_sampler" behave alike.
                    var normTitle = Normalize(title);

                    // Every branch edits this copy and passes it to Rebuild; only the last branch
                    // also runs the generic input match.
                    var current = Inputs(el);

                    // ------------------------------------------------
                    // CHECKPOINTS
                    // ------------------------------------------------

                    if (classType == "CheckpointLoaderSimple")
                    {
                        foreach (var kv in values)
                        {
                            var pn = Normalize(kv.Key);

                            // Whether a checkpoint loader is the refiner depends only on its title
                            // containing "refiner" after normalization; the ordinal is not used
                            // here.
                            bool isRefiner = normTitle.Contains("refiner");

                            // Each matching key overwrites ckpt_name and logs a line. If two keys
                            // normalize alike, for example "Checkpoint" and "check_point", the one
                            // enumerated later wins and both writes are logged.
                            if (!isRefiner &&
                                IsAny(pn, "checkpoint"))
                            {
                                current["ckpt_name"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "ckpt_name",
                                    kv.Value);
                            }

                            // A refiner-titled loader ignores the plain "checkpoint" key and takes
                            // only the refiner aliases; a loader without that title never takes
                            // them.
                            if (isRefiner &&
                                IsAny(pn, "checkpointrefiner", "refinercheckpoint"))
                            {
                                current["ckpt_name"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "ckpt_name",
                                    kv.Value);
                            }
                        }

                        // The node is rebuilt even when nothing matched. Named branches never run
                        // the generic match, so any other input of this node cannot be set by
                        // name.
                        Rebuild(
                            workflow,
                            id,
                            classType,
                            el,
                            current);
                    }

                    // ------------------------------------------------
                    // LOAD IMAGES
                    // ------------------------------------------------

                    else if (classType == "LoadImage")
                    {
                        // The first LoadImage by numeric id is ordinal 0 and the second is ordinal
                        // 1; a third or later loader matches neither set of aliases and keeps its
                        // image.
                        int ordinal = imageLoaders.IndexOf(id);

                        foreach (var kv in values)
                        {
                            var pn = Normalize(kv.Key);

                            // For example, "img" reaches only the first loader and
                            // "reference_image" only the second, even in a workflow with one
                            // loader.
                            if (ordinal == 0 &&
                                IsAny(pn,
                                    "inputimage",
                                    "img",
                                    "img1"))
                            {
                                current["image"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "image",
                                    kv.Value);
                            }
                            else if (
                                ordinal == 1 &&
                                IsAny(pn,
                                    "inputimage2",
                                    "referenceimage",
                                    "img2"))
                            {
                                current["image"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "image",
                                    kv.Value);
                            }
                        }

                        Rebuild(
                            workflow,
                            id,
                            classType,
                            el,
                            current);
                    }

                    // ------------------------------------------------
                    // SAVE IMAGE
                    // ------------------------------------------------

                    else if (classType == "SaveImage")
                    {
                        // Only the lowest-id SaveImage takes the output path; any other saver
                        // keeps its filename_prefix.
                        int ordinal =
                            imageSavers.IndexOf(id);

                        foreach (var kv in values)
                        {
                            var pn = Normalize(kv.Key);

                            // The value replaces filename_prefix as a whole, so whatever prefix
                            // the workflow held is dropped.
                            if (ordinal == 0 &&
                                IsAny(pn,
                                    "outputpath",
                                    "output",
                                    "out"))
                            {
                                current["filename_prefix"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "filename_prefix",
                                    kv.Value);
                            }
                        }

                        Rebuild(
                            workflow,
                            id,
                            classType,
                            el,
                            current);
                    }

                    // ------------------------------------------------
                    // LORAS
                    // ------------------------------------------------

                    else if (classType == "LoraLoader" ||
                             classType == "LoraLoaderModelOnly")
                    {
                        // Ordinal counts across both LoRA loader classes together.
                        int ordinal = loras.IndexOf(id);
                        // Unlike checkpoints, the refiner LoRA is chosen by position: the second
                        // LoRA loader by numeric id is treated as the refiner whatever its title,
                        // and loaders after it take only the clip strength.
                        bool isRefiner = ordinal == 1;

                        foreach (var kv in values)
                        {
                            var pn = Normalize(kv.Key);

                            // The first loader takes "lora" for its file name; "lorastrength" or
                            // "lorastr" below sets strength_model.
                            if (ordinal == 0 &&
                                IsAny(pn, "lora"))
                            {
                                current["lora_name"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "lora_name",
                                    kv.Value);
                            }

                            // The second loader takes its own aliases, so one parameter set can
                            // hold base and refiner LoRAs side by side.
                            if (isRefiner &&
                                IsAny(pn,
                                    "lorarefiner",
                                    "loraref"))
                            {
                                current["lora_name"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "lora_name",
                                    kv.Value);
                            }

                            if (ordinal == 0 &&
                                IsAny(pn,
                                    "lorastrength",
                                    "lorastr"))
                            {
                                current["strength_model"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "strength_model",
                                    kv.Value);
                            }

                            // With a refiner, "lora_refiner_strength": 0.6 sets strength_model on
                            // the second loader only.
                            if (isRefiner &&
                                IsAny(pn,
                                    "lorarefinerstrength",
                                    "lorarefstr"))
                            {
                                current["strength_model"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "strength_model",
                                    kv.Value);
                            }

                            // The clip strength is written to every LoRA loader of any ordinal
                            // that already has a strength_clip input, so model-only loaders that
                            // lack it are left without one.
                            if (current.ContainsKey("strength_clip") &&
                                IsAny(pn,
                                    "lorastrengthclip",
                                    "loraclip"))
                            {
                                current["strength_clip"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "strength_clip",
                                    kv.Value);
                            }
                        }

                        Rebuild(
                            workflow,
                            id,
                            classType,
                            el,
                            current);
                    }

                    // ------------------------------------------------
                    // CONTROLNET LOADERS
                    // ------------------------------------------------

                    else if (classType == "ControlNetLoader")
                    {
                        // Same ordinal scheme as the image loaders: unsuffixed aliases for the
                        // first ControlNet loader, "2"-suffixed ones for the second, none for the
                        // rest.
                        int ordinal = cnLoaders.IndexOf(id);

                        foreach (var kv in values)
                        {
                            var pn = Normalize(kv.Key);

                            // "cn" matches only the whole folded key, so "cn_2" folds to "cn2" and
                            // goes to the second loader instead.
                            if (ordinal == 0 &&
                                IsAny(pn,
                                    "controlnetmodel",
                                    "cn"))
                            {
                                current["control_net_name"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "control_net_name",
                                    kv.Value);
                            }

                            if (ordinal == 1 &&
                                IsAny(pn,
                                    "controlnetmodel2",
                                    "cn2"))
                            {
                                current["control_net_name"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "control_net_name",
                                    kv.Value);
                            }
                        }

                        Rebuild(
                            workflow,
                            id,
                            classType,
                            el,
                            current);
                    }

                    // ------------------------------------------------
                    // CONTROLNET APPLY
                    // ------------------------------------------------

                    else if (classType == "ControlNetApplyAdvanced")
                    {
                        // Strength and end percent are paired with the apply nodes in numeric id
                        // order, which need not match the order of the loaders they are wired to.
                        int ordinal =
                            cnApplies.IndexOf(id);

                        foreach (var kv in values)
                        {
                            var pn = Normalize(kv.Key);

                            // The first apply node takes strength from
                            // "controlnetstrength"/"cnstr" and end_percent from
                            // "controlnetendpercent", "cnend" or "cnep".
                            if (ordinal == 0)
                            {
                                if (IsAny(pn,
                                    "controlnetstrength",
                                    "cnstr"))
                                {
                                    current["strength"] = kv.Value;
                                    RecordChange(
                                        title,
                                        classType,
                                        "strength",
                                        kv.Value);
                                }

                                if (IsAny(pn,
                                    "controlnetendpercent",
                                    "cnend",
                                    "cnep"))
                                {
                                    current["end_percent"] = kv.Value;
                                    RecordChange(
                                        title,
                                        classType,
                                        "end_percent",
                                        kv.Value);
                                }
                            }

                            // The second apply node takes strength from "controlnetstrength2" or
                            // "cnstr2", while its end_percent answers only to the alias
                            // "controlnetendpercent2".
                            if (ordinal == 1)
                            {
                                if (IsAny(pn,
                                    "controlnetstrength2",
                                    "cnstr2"))
                                {
                                    current["strength"] = kv.Value;
                                    RecordChange(
                                        title,
                                        classType,
                                        "strength",
                                        kv.Value);
                                }

                                if (IsAny(pn,
                                    "controlnetendpercent2"))
                                {
                                    current["end_percent"] = kv.Value;
                                    RecordChange(
                                        title,
                                        classType,
                                        "end_percent",
                                        kv.Value);
                                }
                            }
                        }

                        Rebuild(
                            workflow,
                            id,
                            classType,
                            el,
                            current);
                    }

                    // ------------------------------------------------
                    // UNION TYPE
                    // ------------------------------------------------

                    else if (classType ==
                             "SetUnionControlNetType")
                    {
                        // Sets the union type on the first and second SetUnionControlNetType nodes
                        // by numeric id; later ones are not touched.
                        int ordinal =
                            cnTypes.IndexOf(id);

                        foreach (var kv in values)
                        {
                            var pn = Normalize(kv.Key);

                            // Both spellings "cntyp" and "cntype" are accepted for the first node,
                            // with matching "2" forms for the second.
                            if (ordinal == 0 &&
                                IsAny(pn,
                                    "controlnetuniontype",
                                    "cntyp",
                                    "cntype"))
                            {
                                current["type"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "type",
                                    kv.Value);
                            }

                            if (ordinal == 1 &&
                                IsAny(pn,
                                    "controlnetuniontype2",
                                    "cntyp2",
                                    "cntype2"))
                            {
                                current["type"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "type",
                                    kv.Value);
                            }
                        }

                        Rebuild(
                            workflow,
                            id,
                            classType,
                            el,
                            current);
                    }

                    // ------------------------------------------------
                    // AIO PREPROCESSOR
                    // ------------------------------------------------

                    else if (classType ==
                             "AIO_Preprocessor")
                    {
                        // The first and second AIO_Preprocessor nodes by numeric id each take
                        // their own preprocessor name; later ones keep theirs.
                        int ordinal =
                            aioPre.IndexOf(id);

                        foreach (var kv in values)
                        {
                            var pn = Normalize(kv.Key);

                            if (ordinal == 0 &&
                                IsAny(pn,
                                    "controlnetpreprocessor",
                                    "controlnetpre",
                                    "cnpre"))
                            {
                                current["preprocessor"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "preprocessor",
                                    kv.Value);
                            }

                            if (ordinal == 1 &&
                                IsAny(pn,
                                    "controlnetpreprocessor2",
                                    "controlnetpre2",
                                    "cnpre2"))
                            {
                                current["preprocessor"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "preprocessor",
                                    kv.Value);
                            }
                        }

                        Rebuild(
                            workflow,
                            id,
                            classType,
                            el,
                            current);
                    }

                    // ------------------------------------------------
                    // SAMPLERS
                    // ------------------------------------------------

                    else if (classType.Contains("Sampler"))
                    {
                        // Any class type whose name contains "Sampler" with that capitalization
                        // lands here, such as KSampler or KSamplerAdvanced, and all such nodes
                        // share the same values except for the step split below.
                        bool isRefiner =
                            normTitle.Contains("refiner");

                        foreach (var kv in values)
                        {
                            var pn = Normalize(kv.Key);

                            // One "seed" key fills whichever of seed and noise_seed the node
                            // already has, so both plain and advanced samplers follow it without
                            // adding a seed input a node lacks.
                            if (IsAny(pn,
                                "seed"))
                            {
                                if (current.ContainsKey(
                                        "seed"))
                                {
                                    current["seed"] = kv.Value;
                                    RecordChange(
                                        title,
                                        classType,
                                        "seed",
                                        kv.Value);
                                }

                                if (current.ContainsKey(
                                        "noise_seed"))
                                {
                                    current["noise_seed"] = kv.Value;
                                    RecordChange(
                                        title,
                                        classType,
                                        "noise_seed",
                                        kv.Value);
                                }
                            }

                            // Steps, cfg, sampler_name and scheduler are written whenever a key
                            // matches, adding the input if the node did not have it before.
                            if (IsAny(pn,
                                "steps"))
                            {
                                current["steps"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "steps",
                                    kv.Value);
                            }

                            if (IsAny(pn,
                                "cfg",
                                "cfgscale"))
                            {
                                current["cfg"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "cfg",
                                    kv.Value);
                            }

                            // Matches only a key that folds to exactly "sampler", so
                            // "sampler_name" does not match here.
                            if (IsAny(pn,
                                "sampler"))
                            {
                                current["sampler_name"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "sampler_name",
                                    kv.Value);
                            }

                            if (IsAny(pn,
                                "scheduler"))
                            {
                                current["scheduler"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "scheduler",
                                    kv.Value);
                            }

                            // Denoise is only updated on nodes that already carry it, so samplers
                            // without a denoise input are left alone.
                            if (IsAny(pn,
                                "denoise") &&
                                current.ContainsKey(
                                    "denoise"))
                            {
                                current["denoise"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "denoise",
                                    kv.Value);
                            }

                            // One value sets the hand-off step for both samplers: with
                            // "refiner_start_step": 20, every non-refiner sampler gets end_at_step
                            // 20 and every sampler titled as refiner gets start_at_step 20.
                            if (IsAny(pn,
                               "refinerstartstep"))
                            {
                                if (isRefiner)
                                {
                                    current["start_at_step"] = kv.Value;
                                    RecordChange(
                                            title,
                                            classType,
                                            "start_at_step",
                                            kv.Value);
                                }
                                else
                                {
                                    // Any sampler whose title lacks "refiner" takes this branch,
                                    // so end_at_step is added even to samplers that did not have
                                    // it.
                                    current["end_at_step"] = kv.Value;
                                    RecordChange(
                                            title,
                                            classType,
                                            "end_at_step",
                                            kv.Value);
                                }
                            }


                        }

                        // Like the other named branches, sampler nodes skip the generic match, so
                        // inputs not listed above cannot be set by name.
                        Rebuild(
                            workflow,
                            id,
                            classType,
                            el,
                            current);
                    }

                    // ------------------------------------------------
                    // TEXT ENCODE
                    // ------------------------------------------------

                    else if (classType ==
                             "CLIPTextEncode")
                    {
                        // A text encoder counts as negative when its normalized title contains
                        // "neg"; an untitled encoder is treated as positive.
                        bool isNegative =
                            normTitle.Contains("neg");

                        foreach (var kv in values)
                        {
                            var pn = Normalize(kv.Key);

                            // Every positive encoder takes the same text, so a workflow with two
                            // positive encoders gets one prompt in both.
                            if (!isNegative &&
                                IsAny(pn,
                                    "positiveprompt",
                                    "positive"))
                            {
                                current["text"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "text",
                                    kv.Value);
                                
                                // The value is written under both text and prompt, adding prompt
                                // when the node had none, and each write is logged, so one match
                                // yields two lines in the changed list.
                                current["prompt"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "prompt",
                                    kv.Value);
                            }

                            // Only encoders whose title contains "neg" take the negative aliases.
                            if (isNegative &&
                                IsAny(pn,
                                    "negativeprompt",
                                    "negative"))
                            {
                                current["text"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "text",
                                    kv.Value);

                                current["prompt"] = kv.Value;
                                RecordChange(
                                    title,
                                    classType,
                                    "prompt",
                                    kv.Value);
                            }
                        }

                        Rebuild(
                            workflow,
                            id,
                            classType,
                            el,
                            current);
                    }

                    // ------------------------------------------------
                    // OTHER MODEL LOADERS
                    // ------------------------------------------------

                    else
                    {

                        // The loaders handled here then fall through to the generic match, so
                        // their inputs can also be set by exact name.
                        if (classType == "UNETLoader")
                        {
                            // For these single-value loaders the first key in enumeration order
                            // that matches wins and is logged once, unlike the loop branches where
                            // the later key wins.
                            if (values.Any(
                                    x => IsAny(
                                        x.Key,
                                        "unetmodel",
                                        "unet")))
                            {
                                // The same predicate is evaluated again to pick that first match;
                                // Any above guarantees First finds one.
                                var v =
                                    values.First(
                                        x =>
                                            IsAny(
                                                x.Key,
                                                "unetmodel",
                                                "unet")).Value;

                                current["unet_name"] = v;

                                RecordChange(
                                    title,
                                    classType,
                                    "unet_name",
                                    v);
                            }
                        }

                        // VAE loaders follow the same first-match rule with "vae" or "vaemodel".
                        if (classType == "VAELoader")
                        {
                            if (values.Any(
                                    x => IsAny(
                                        x.Key,
                                        "vaemodel",
                                        "vae")))
                            {
                                var v =
                                    values.First(
                                        x =>
                                            IsAny(
                                                x.Key,
                                                "vaemodel",
                                                "vae")).Value;

                                current["vae_name"] = v;

                                RecordChange(
                                    title,
                                    classType,
                                    "vae_name",
                                    v);
                            }
                        }

                        // Each CLIPLoader takes the same clip name; there is no ordinal for this
                        // class.
                        if (classType == "CLIPLoader")
                        {
                            if (values.Any(
                                    x => IsAny(
                                        x.Key,
                                        "clipmodel",
                                        "clip")))
                            {
                                var v =
                                    values.First(
                                        x =>
                                            IsAny(
                                                x.Key,
                                                "clipmodel",
                                                "clip")).Value;

                                current["clip_name"] = v;

                                RecordChange(
                                    title,
                                    classType,
                                    "clip_name",
                                    v);
                            }
                        }

                        // Each DualCLIPLoader takes "clip"/"clipmodel" as its first clip and
                        // "clip2"/"clipmodel2" as its second; here the later matching key wins.
                        if (classType == "DualCLIPLoader")
                        {
                            foreach (var kv in values)
                            {
                                if (IsAny(
                                    kv.Key,
                                    "clipmodel",
                                    "clip"))
                                {
                                    current[
                                        "clip_name1"] =
                                        kv.Value;

                                    RecordChange(
                                        title,
                                        classType,
                                        "clip_name1",
                                        kv.Value);
                                }

                                if (IsAny(
                                    kv.Key,
                                    "clipmodel2",
                                    "clip2"))
                                {
                                    current[
                                        "clip_name2"] =
                                        kv.Value;

                                    RecordChange(
                                        title,
                                        classType,
                                        "clip_name2",
                                        kv.Value);
                                }
                            }
                        }

                        // Three aliases all write the patch loader's name input, so a parameter
                        // set may use whichever name it prefers.
                        if (classType ==
                            "ModelPatchLoader")
                        {
                            foreach (var kv in values)
                            {
                                if (IsAny(
                                    kv.Key,
                                    "modelpatch",
                                    "cnpatch",
                                    "controlnetpatch"))
                                {
                                    current["name"] = kv.Value;

                                    RecordChange(
                                        title,
                                        classType,
                                        "name",
                                        kv.Value);
                                }
                            }
                        }

                        // Sets the preset of every IPAdapterUnifiedLoader in the workflow, since
                        // no ordinal is used.
                        if (classType ==
                            "IPAdapterUnifiedLoader")
                        {
                            foreach (var kv in values)
                            {
                                if (IsAny(
                                    kv.Key,
                                    "ipadapterpreset",
                                    "ippreset"))
                                {
                                    current["preset"] =
                                        kv.Value;

                                    RecordChange(
                                        title,
                                        classType,
                                        "preset",
                                        kv.Value);
                                }
                            }
                        }

                        // "guidance" is written here and, because the input is also called
                        // guidance, written again by the generic match, so the change is logged
                        // twice.
                        if (classType ==
                            "FluxGuidance")
                        {
                            foreach (var kv in values)
                            {
                                if (IsAny(
                                    kv.Key,
                                    "fluxguidance",
                                    "guidance"))
                                {
                                    current["guidance"] =
                                        kv.Value;

                                    RecordChange(
                                        title,
                                        classType,
                                        "guidance",
                                        kv.Value);
                                }
                            }
                        }

                        // Any PrimitiveBoolean node takes this single key, so every boolean
                        // primitive in the workflow gets the same value.
                        if (classType ==
                            "PrimitiveBoolean")
                        {
                            foreach (var kv in values)
                            {
                                if (IsAny(
                                    kv.Key,
                                    "enable4stepslora"))
                                {
                                    current["value"] =
                                        kv.Value;

                                    RecordChange(
                                        title,
                                        classType,
                                        "value",
                                        kv.Value);
                                }
                            }
                        }

                        // Sets the size input of each JWImageResizeByLongerSide node from the one
                        // key "resizelongerside".
                        if (classType == "JWImageResizeByLongerSide")
                        {
                            foreach (var kv in values)
                            {
                                if (IsAny(kv.Key, "resizelongerside"))
                                {
                                    current["size"] = kv.Value;
                                    RecordChange(title, classType, "size", kv.Value);
                                }
                            }
                        }

                        // ------------------------------------------------
                        // GENERIC INPUT MATCH
                        // ------------------------------------------------

                        foreach (var kv in values)
                        {
                            // Sets any input whose folded name equals a folded parameter key. For
                            // example, "Width": 1024 sets width on a node that has a width input.
                            // This runs after the class-specific handlers above, so both may write
                            // the same input.
                            var pn =
                                Normalize(kv.Key);

                            // A snapshot of the keys is taken so the dictionary can be written
                            // while looping. Only inputs that already exist are matched, so this
                            // step never adds a new input.
                            foreach (
                                var inputKey
                                in current.Keys.ToList())
                            {
                                var normInput =
                                    Normalize(
                                        inputKey);

                                // Inputs wired to another node keep their link: if width holds
                                // ["5", 0], the "Width" value is skipped and not logged.
                                if (normInput == pn &&
                                    CanOverwrite(
                                        current[
                                            inputKey]))
                                {
                                    current[inputKey] =
                                        kv.Value;

                                    RecordChange(
                                        title,
                                        classType,
                                        inputKey,
                                        kv.Value);
                                }
                            }
                        }

                        // ------------------------------------------------
                        // Rebuild
                        // ------------------------------------------------

                        Rebuild(
                            workflow,
                            id,
                            classType,
                            el,
                            current);
                    }
                }

                // The indented output changes only the layout; nodes keep the dictionary's order.
                // Rebuilt nodes list class_type, inputs and _meta in that order.
                string result =
                    JsonSerializer.Serialize(
                        workflow,
                        new JsonSerializerOptions
                        {
                            WriteIndented = true
                        });

                // On success all five outputs are set; Debug gets the list as built during the
                // solve.
                DA.SetData(0, result);
                DA.SetDataList(1, debug);
                DA.SetData(2, true);
                DA.SetData(3, "Workflow updated successfully");
                // One line per write in processing order, so the same input can appear more than
                // once when several keys or steps touched it.
                DA.SetDataList(4, changedParameters);
            }
            catch (Exception ex)
            {
                DA.SetData(2, false);
                // The full exception text, including the stack trace, goes to Status. The JSON and
                // list outputs receive no data on this path.
                DA.SetData(3, ex.ToString());
            }
        }

        /// <summary>
        /// Grasshopper identifies the component by this id when it loads saved definitions, so
        /// changing it breaks files that already hold the component.
        /// </summary>
        public override Guid ComponentGuid =>
            new("B8FFAEF3-4067-4450-A46D-9515B3484DBB");

        /// <summary>
        /// Bitmap embedded in the project resources and shown on the canvas and toolbar.
        /// </summary>
        protected override Bitmap Icon =>
            Properties.Resources.ITIWorkflowEditor;
    }
}
