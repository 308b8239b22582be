/*
 * Rewrites a ComfyUI workflow in API format by copying values from a flat parameters JSON object
 * into matching node inputs, inside a Grasshopper component. SolveInstance parses both JSON texts
 * and ranks sampler, LoRA, shift, prompt and UNET nodes by numeric id, so that a node's position
 * can choose between plain and "2"-suffixed keys. It also decides which prompt nodes are negative.
 * It then visits every node, matches normalized parameter keys against rules chosen by the node's
 * class_type (with a generic key-equals-input fallback), and rebuilds each node from its edited
 * inputs. Every write is logged, and the rewritten workflow is emitted as indented JSON with a
 * success flag and a status holding the write count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.Json;
using Grasshopper.Kernel;

namespace DorteTor.Components.ImageToVideo
{
    /// <summary>
    /// Grasshopper component with no fields, so each call to SolveInstance works only on the two
    /// input strings it reads in that solution.
    /// </summary>
    public class ITVWorkflowEditor : GH_Component
    {
        /// <summary>
        /// Registers the component under the DorteTor tab and ImageToVideo panel; the first two
        /// strings are the full name and the nickname shown on the canvas.
        /// </summary>
        public ITVWorkflowEditor()
            : base(
                "ITV Workflow Editor",
                "ITV Editor",
                "Professional ComfyUI Image-to-Video workflow editor with smart auto-mapping",
                "DorteTor",
                "ImageToVideo")
        { }

        /// <summary>
        /// Places the component in the first group of its panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Input order fixes the indices read in SolveInstance: 0 is the workflow, 1 the
        /// parameters.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Workflow JSON", "JSON", "ComfyUI workflow JSON", GH_ParamAccess.item);
            // Defaults to an empty string, which SolveInstance treats as having no parameters
            // rather than as an error.
            p.AddTextParameter("JSON Params", "Params", "Parameters JSON generated from workflow components", GH_ParamAccess.item, "");
            // Marked optional so the component still solves when nothing is wired into Params.
            p[1].Optional = true;
        }

        /// <summary>
        /// Output indices 0 to 4 are all set on success; on the early return and in the catch block
        /// only 2 and 3 receive data.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("Workflow JSON", "JSON", "Updated workflow JSON", GH_ParamAccess.item);
            // Holds every logged write, plus one SKIPPED line for each sampler input left alone
            // because it is wired to another node.
            p.AddTextParameter("Debug", "Debug", "Mapping debug report", GH_ParamAccess.list);
            p.AddBooleanParameter("Success", "OK", "Success flag", GH_ParamAccess.item);
            p.AddTextParameter("Status", "Status", "Status message", GH_ParamAccess.item);
            // Receives the same write messages as Debug, without the SKIPPED lines.
            p.AddTextParameter("Changed Parameters", "Changed", "", GH_ParamAccess.list);
        }

        /// <summary>
        /// Reduces a key to a comparable form: lower case with underscores, spaces and hyphens
        /// removed, so "Positive_Prompt", "positive prompt" and "positive-prompt" all become
        /// "positiveprompt". Null becomes the empty string. Trim runs last, so it only strips other
        /// whitespace, such as tabs or newlines, left at the ends.
        /// </summary>
        private static string Normalize(string s)
        {
            return (s ?? "")
                .ToLowerInvariant()
                .Replace("_", "")
                .Replace(" ", "")
                .Replace("-", "")
                .Trim();
        }

        /// <summary>
        /// Returns true when value matches any candidate once both sides are normalized; for
        /// example, IsAny("CFG_Scale", "cfgscale") is true. With no names it returns false. Callers
        /// often pass an already normalized key, and normalizing it again leaves it unchanged.
        /// </summary>
        private static bool IsAny(string value, params string[] names)
        {
            string n = Normalize(value);
            return names.Any(x => Normalize(x) == n);
        }

        /// <summary>
        /// Case-insensitive substring test on node titles; title must not be null, which Title
        /// guarantees by returning an empty string. Because it tests substrings, "neg" also matches
        /// "Negative Prompt".
        /// </summary>
        private static bool TitleContains(string title, string fragment)
        {
            return title.IndexOf(fragment, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Recognizes the API-format form of a connection: a two-element array holding a source
        /// node id string and an output index number, such as ["4", 0]. Any other value, including
        /// arrays of other shapes, counts as a literal.
        /// </summary>
        private static bool IsNodeLink(JsonElement el)
        {
            if (el.ValueKind != JsonValueKind.Array)
                return false;

            // The array is materialized so its length and the kinds of both elements can be
            // checked.
            var a = el.EnumerateArray().ToList();
            return a.Count == 2 &&
                   a[0].ValueKind == JsonValueKind.String &&
                   a[1].ValueKind == JsonValueKind.Number;
        }

        /// <summary>
        /// Only literal values may be replaced, because writing over a linked input would cut its
        /// connection to the upstream node. The sampler cases, the guider case and the default case
        /// consult this; the other cases do not.
        /// </summary>
        private static bool CanOverwrite(JsonElement existing)
        {
            return !IsNodeLink(existing);
        }

        /// <summary>
        /// Copies a node's inputs into a mutable dictionary keyed by input name, so cases can
        /// replace or add entries. A node without an inputs property yields an empty dictionary,
        /// which Rebuild writes back as an empty inputs object. ToDictionary throws on repeated
        /// property names, which ends in the catch block of SolveInstance.
        /// </summary>
        private static Dictionary<string, JsonElement> Inputs(JsonElement node)
        {
            return node.TryGetProperty("inputs", out var inp)
                ? inp.EnumerateObject().ToDictionary(x => x.Name, x => x.Value)
                : new Dictionary<string, JsonElement>();
        }

        /// <summary>
        /// Reads _meta.title and returns an empty string when either level is missing or the title
        /// is JSON null, so callers can test titles without null checks.
        /// </summary>
        private static string Title(JsonElement node)
        {
            return node.TryGetProperty("_meta", out var m) &&
                   m.TryGetProperty("title", out var t)
                ? t.GetString() ?? ""
                : "";
        }

        /// <summary>
        /// Replaces the node entry in workflow with a fresh JsonElement holding class_type, the
        /// edited inputs and, when the original had one, a copy of _meta; only these three
        /// properties are carried over. The dictionary is serialized to text and parsed back
        /// because JsonElement values cannot be edited in place.
        /// </summary>
        private static void Rebuild(
            Dictionary<string, JsonElement> workflow,
            string nodeId,
            string classType,
            JsonElement original,
            Dictionary<string, JsonElement> inputs)
        {
            var dict = new Dictionary<string, object>
            {
                ["class_type"] = classType,
                ["inputs"] = inputs
            };

            // _meta is round-tripped through object so it serializes back as its original JSON,
            // which keeps the titles that the title-based rules rely on.
            if (original.TryGetProperty("_meta", out var meta))
                dict["_meta"] = JsonSerializer.Deserialize<object>(meta.GetRawText());

            // Assigning to an existing key replaces the node in place; the caller iterates a
            // snapshot of workflow, so this write does not disturb its loop.
            workflow[nodeId] =
                JsonSerializer.Deserialize<JsonElement>(
                    JsonSerializer.Serialize(dict));
        }

        /// <summary>
        /// Sort key for node ids. Numeric ids sort by value, so "9" comes before "10", while any id
        /// that is not an integer sorts after all of them as int.MaxValue.
        /// </summary>
        private static int NumericId(string id)
        {
            return int.TryParse(id, out int v) ? v : int.MaxValue;
        }

        /// <summary>
        /// Returns the ids of nodes whose class_type is one of classes, in numeric id order.
        /// OrderBy is stable, so ids with the same key keep their workflow order. The sampler,
        /// shift, LoRA and UNET cases use an id's index in this list to pick suffixed keys. Nodes
        /// without class_type are ignored.
        /// </summary>
        private static List<string> OrderedNodes(
            Dictionary<string, JsonElement> workflow,
            params string[] classes)
        {
            return workflow
                .Where(x =>
                    x.Value.TryGetProperty("class_type", out var ct) &&
                    classes.Contains(ct.GetString()))
                .OrderBy(x => NumericId(x.Key))
                .Select(x => x.Key)
                .ToList();
        }

        /// <summary>
        /// Runs once per solution: check input, parse, classify prompt nodes, apply per-class rules
        /// to every node, then emit outputs. Any exception after the empty check, including JSON
        /// parse errors, is caught and reported through OK and Status.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Empty defaults keep the whitespace checks below valid when GetData supplies nothing.
            string json = "";
            string paramsJson = "";

            DA.GetData(0, ref json);
            DA.GetData(1, ref paramsJson);

            // Nothing else can run without a workflow, so only the flag and status are set and the
            // other outputs stay empty.
            if (string.IsNullOrWhiteSpace(json))
            {
                DA.SetData(2, false);
                DA.SetData(3, "No workflow JSON supplied.");
                return;
            }

            try
            {
                // Top-level keys are node ids and values are node objects; text that is not a JSON
                // object throws and lands in the catch block.
                var workflow =
                    JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json);

                // Values stay as raw JsonElements, so each parameter keeps its JSON type when
                // copied: a number stays a number, and a quoted "20" stays a string.
                var uiValues =
                    string.IsNullOrWhiteSpace(paramsJson)
                        ? new Dictionary<string, JsonElement>()
                        : JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(paramsJson);

                // debug collects every write and every skip; changed collects writes only, and its
                // count becomes the number in the status.
                var debug = new List<string>();
                var changed = new List<string>();

                // These rankings are computed before the main loop, because a node's rank among
                // its peers decides which keys it answers to.
                var loraNodes = OrderedNodes(workflow, "LoraLoader", "LoraLoaderModelOnly");
                // All four sampler classes share one ranking, although only KSampler and
                // KSamplerAdvanced use it. With a SamplerCustom node "2" and a KSampler node "5",
                // the KSampler sits at index 1 and reads seed2, steps2 and the other suffixed
                // keys.
                var samplerNodes = OrderedNodes(
                    workflow,
                    "KSampler",
                    "KSamplerAdvanced",
                    "SamplerCustom",
                    "SamplerCustomAdvanced");

                var shiftNodes = OrderedNodes(workflow, "ModelSamplingSD3");
                var clipNodes = OrderedNodes(workflow, "CLIPTextEncode");

                // UNET loaders are ranked so that the first takes the low-noise keys and the
                // second the high-noise ones.
                var unetNodes = OrderedNodes(workflow, "UNETLoader");

                // Records one write in both lists, labelled by the node title or, when the title
                // is empty, by class type. The value is printed through JsonElement's text, so a
                // number appears as written and a string appears without quotes, as in "KSampler :
                // steps = 20".
                void Log(
                    string title,
                    string classType,
                    string inputName,
                    JsonElement value)
                {
                    string label = string.IsNullOrWhiteSpace(title) ? classType : title;
                    string msg = $"{label} : {inputName} = {value}";
                    changed.Add(msg);
                    debug.Add(msg);
                }

                // A prompt node counts as explicit when its title names its role with neg or
                // positive.
                bool IsExplicitClip(string nodeId)
                {
                    string clipTitle = Title(workflow[nodeId]);
                    return TitleContains(clipTitle, "neg") ||
                           TitleContains(clipTitle, "positive");
                }

                var negativeClip = new Dictionary<string, bool>();
                // Decided once before the loop, because a single named prompt node switches every
                // unnamed one from the order rule to positive.
                bool hasExplicitClip = clipNodes.Any(IsExplicitClip);

                // Fills negativeClip for every CLIPTextEncode node, and the CLIPTextEncode case
                // reads it. Under the order rule, unnamed nodes "6" and "7" make "7" negative and
                // "6" positive; with three unnamed nodes, only the last is negative.
                foreach (string nodeId in clipNodes)
                {
                    string title = Title(workflow[nodeId]);

                    // Explicit titles win over order assumptions.
                    if (TitleContains(title, "neg"))
                    {
                        // The neg test runs first, so a title containing both words is treated as
                        // negative.
                        negativeClip[nodeId] = true;
                    }
                    else if (TitleContains(title, "positive"))
                    {
                        negativeClip[nodeId] = false;
                    }
                    else if (!hasExplicitClip)
                    {
                        // Only fall back to order if no node is explicitly titled. A lone
                        // prompt node is the positive one.
                        negativeClip[nodeId] = clipNodes.Count > 1 && clipNodes.IndexOf(nodeId) == clipNodes.Count - 1;
                    }
                    else
                    {
                        // Once some prompt node is named, the unnamed ones are treated as positive
                        // instead of being guessed from their order.
                        negativeClip[nodeId] = false;
                    }
                }

                // Iterates a snapshot because Rebuild writes back into workflow during the loop.
                foreach (var nodePair in workflow.ToList())
                {
                    string id = nodePair.Key;
                    var node = nodePair.Value;

                    // Nodes without class_type are left exactly as parsed and are not rebuilt.
                    if (!node.TryGetProperty("class_type", out var ct))
                        continue;

                    string classType = ct.GetString();
                    string title = Title(node);

                    // Every case edits this copy; the node itself is replaced only by Rebuild
                    // after the switch.
                    var inputs = Inputs(node);

                    // Each case scans all parameters, so later matching keys overwrite earlier
                    // ones and every match is logged. For example, {"cfg": 7, "cfg_scale": 5} on a
                    // KSampler leaves cfg at 5 and counts two mappings. Classes not listed fall
                    // through to the default rule.
                    switch (classType)
                    {
                        case "LoadImage":
                        {
                            foreach (var p in uiValues)
                            {
                                // Three key names are accepted for the image; when more than one
                                // is present, each writes in turn and the last one wins. The image
                                // input is added even if the node lacked it.
                                if (IsAny(Normalize(p.Key), "inputimage", "img", "img1"))
                                {
                                    inputs["image"] = p.Value;
                                    Log(title, classType, "image", p.Value);
                                }
                            }
                            break;
                        }

                        case "RandomNoise":
                        {
                            foreach (var p in uiValues)
                            {
                                // The plain seed key maps to noise_seed without checking whether
                                // that input exists or is linked.
                                if (IsAny(Normalize(p.Key), "seed"))
                                {
                                    inputs["noise_seed"] = p.Value;
                                    Log(title, classType, "noise_seed", p.Value);
                                }
                            }
                            break;
                        }

                        case "CLIPTextEncode":
                        {
                            // A node without a classification entry counts as positive.
                            bool isNeg = negativeClip.TryGetValue(id, out bool n) && n;

                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                // A positive node also accepts the generic key prompt, while a
                                // negative node answers only to negative or negative_prompt. Since
                                // isNeg selects one branch, a node takes keys from only one of the
                                // two sets.
                                if (!isNeg && IsAny(nk, "positiveprompt", "positive", "prompt"))
                                {
                                    inputs["text"] = p.Value;
                                    Log(title, classType, "text", p.Value);
                                }

                                if (isNeg && IsAny(nk, "negativeprompt", "negative"))
                                {
                                    inputs["text"] = p.Value;
                                    Log(title, classType, "text", p.Value);
                                }
                            }
                            break;
                        }

                        case "KSampler":
                        case "KSamplerAdvanced":
                        {
                            // Only the second node in the shared sampler ranking reads keys ending
                            // in 2; the first node, and any after the second, read the plain keys.
                            // With KSampler ids "3", "10" and "12", "10" takes seed2 while "3" and
                            // "12" both take seed.
                            string suffix =
                                samplerNodes.IndexOf(id) == 1 ? "2" : "";
                            // KSampler names its seed input "seed", KSamplerAdvanced "noise_seed".
                            string seedInput = classType == "KSampler" ? "seed" : "noise_seed";

                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                // Writes only when the node already has this input and it holds a
                                // literal. A linked seed is left alone and noted as SKIPPED, which
                                // appears in Debug but not in the changed list.
                                if (IsAny(nk, "seed" + suffix) && inputs.ContainsKey(seedInput))
                                {
                                    if (CanOverwrite(inputs[seedInput]))
                                    {
                                        inputs[seedInput] = p.Value;
                                        Log(title, classType, seedInput, p.Value);
                                    }
                                    else
                                    {
                                        debug.Add($"SKIPPED {p.Key} → {seedInput} ({title}) [link]");
                                    }
                                }

                                // Steps uses the same guarded pattern, and so do the remaining
                                // sampler inputs below.
                                if (IsAny(nk, "steps" + suffix) && inputs.ContainsKey("steps"))
                                {
                                    if (CanOverwrite(inputs["steps"]))
                                    {
                                        inputs["steps"] = p.Value;
                                        Log(title, classType, "steps", p.Value);
                                    }
                                    else
                                    {
                                        debug.Add($"SKIPPED {p.Key} → steps ({title}) [link]");
                                    }
                                }

                                // cfg and cfg_scale are accepted alike, each carrying the same
                                // suffix.
                                if (IsAny(nk, "cfg" + suffix, "cfgscale" + suffix) && inputs.ContainsKey("cfg"))
                                {
                                    if (CanOverwrite(inputs["cfg"]))
                                    {
                                        inputs["cfg"] = p.Value;
                                        Log(title, classType, "cfg", p.Value);
                                    }
                                    else
                                    {
                                        debug.Add($"SKIPPED {p.Key} → cfg ({title}) [link]");
                                    }
                                }

                                // The key sampler maps to the input sampler_name.
                                if (IsAny(nk, "sampler" + suffix) && inputs.ContainsKey("sampler_name"))
                                {
                                    if (CanOverwrite(inputs["sampler_name"]))
                                    {
                                        inputs["sampler_name"] = p.Value;
                                        Log(title, classType, "sampler_name", p.Value);
                                    }
                                    else
                                    {
                                        debug.Add($"SKIPPED {p.Key} → sampler_name ({title}) [link]");
                                    }
                                }

                                if (IsAny(nk, "scheduler" + suffix) && inputs.ContainsKey("scheduler"))
                                {
                                    if (CanOverwrite(inputs["scheduler"]))
                                    {
                                        inputs["scheduler"] = p.Value;
                                        Log(title, classType, "scheduler", p.Value);
                                    }
                                    else
                                    {
                                        debug.Add($"SKIPPED {p.Key} → scheduler ({title}) [link]");
                                    }
                                }
                            }
                            break;
                        }

                        // Custom samplers get no suffix, so every SamplerCustom node reads the
                        // plain seed and cfg keys. Writes require the input to exist and to be a
                        // literal.
                        case "SamplerCustom":
                        case "SamplerCustomAdvanced":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (IsAny(nk, "seed"))
                                {
                                    if (inputs.ContainsKey("noise_seed"))
                                    {
                                        if (CanOverwrite(inputs["noise_seed"]))
                                        {
                                            inputs["noise_seed"] = p.Value;
                                            Log(title, classType, "noise_seed", p.Value);
                                        }
                                        else
                                        {
                                            debug.Add($"SKIPPED {p.Key} → noise_seed ({title}) [link]");
                                        }
                                    }
                                }

                                if (IsAny(nk, "cfg", "cfgscale"))
                                {
                                    if (inputs.ContainsKey("cfg"))
                                    {
                                        if (CanOverwrite(inputs["cfg"]))
                                        {
                                            inputs["cfg"] = p.Value;
                                            Log(title, classType, "cfg", p.Value);
                                        }
                                        else
                                        {
                                            debug.Add($"SKIPPED {p.Key} → cfg ({title}) [link]");
                                        }
                                    }
                                }
                            }
                            break;
                        }

                        // Guider nodes take the plain cfg keys with the same presence and link
                        // guard as the samplers.
                        case "CFGGuider":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (IsAny(nk, "cfg", "cfgscale"))
                                {
                                    if (inputs.ContainsKey("cfg"))
                                    {
                                        if (CanOverwrite(inputs["cfg"]))
                                        {
                                            inputs["cfg"] = p.Value;
                                            Log(title, classType, "cfg", p.Value);
                                        }
                                        else
                                        {
                                            debug.Add($"SKIPPED {p.Key} → cfg ({title}) [link]");
                                        }
                                    }
                                }
                            }
                            break;
                        }

                        // Scheduler inputs are written whether or not the node already has them
                        // and whether or not they are linked.
                        case "LTXVScheduler":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (IsAny(nk, "steps"))
                                {
                                    inputs["steps"] = p.Value;
                                    Log(title, classType, "steps", p.Value);
                                }

                                // ltx_max_shift and max_shift both normalize onto the accepted
                                // names.
                                if (IsAny(nk, "maxshift", "ltxmaxshift"))
                                {
                                    inputs["max_shift"] = p.Value;
                                    Log(title, classType, "max_shift", p.Value);
                                }

                                if (IsAny(nk, "baseshift", "ltxbaseshift"))
                                {
                                    inputs["base_shift"] = p.Value;
                                    Log(title, classType, "base_shift", p.Value);
                                }

                                if (IsAny(nk, "terminal"))
                                {
                                    inputs["terminal"] = p.Value;
                                    Log(title, classType, "terminal", p.Value);
                                }
                            }
                            break;
                        }

                        // Either an fps or a frame_rate key sets frame_rate; the same fps key also
                        // feeds output nodes and frame-rate primitives.
                        case "LTXVConditioning":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (IsAny(nk, "fps", "framerate"))
                                {
                                    inputs["frame_rate"] = p.Value;
                                    Log(title, classType, "frame_rate", p.Value);
                                }
                            }
                            break;
                        }

                        // img_compression keys are accepted with or without the ltx prefix.
                        case "LTXVPreprocess":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (IsAny(nk, "ltximgcompression", "imgcompression"))
                                {
                                    inputs["img_compression"] = p.Value;
                                    Log(title, classType, "img_compression", p.Value);
                                }
                            }
                            break;
                        }

                        // Unlike the neighbouring LTX cases, strength is written only when the
                        // node already has that input; links are not checked.
                        case "LTXVImgToVideoInplace":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (inputs.ContainsKey("strength") &&
                                    IsAny(nk, "ltximgstrength", "strength"))
                                {
                                    inputs["strength"] = p.Value;
                                    Log(title, classType, "strength", p.Value);
                                }
                            }
                            break;
                        }

                        // checkpoint or ckpt sets ckpt_name, and text_encoder sets text_encoder.
                        // The same checkpoint key also feeds CheckpointLoaderSimple and the audio
                        // VAE loader.
                        case "LTXAVTextEncoderLoader":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (IsAny(nk, "checkpoint", "ckpt"))
                                {
                                    inputs["ckpt_name"] = p.Value;
                                    Log(title, classType, "ckpt_name", p.Value);
                                }

                                if (IsAny(nk, "textencoder"))
                                {
                                    inputs["text_encoder"] = p.Value;
                                    Log(title, classType, "text_encoder", p.Value);
                                }
                            }
                            break;
                        }

                        case "LTXVAudioVAELoader":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                // audio_vae_model follows checkpoint in the params, so it wins
                                // when both are given.
                                if (IsAny(nk, "checkpoint", "ckpt", "audiovaemodel"))
                                {
                                    inputs["ckpt_name"] = p.Value;
                                    Log(title, classType, "ckpt_name", p.Value);
                                }
                            }
                            break;
                        }

                        // Only the key ltx_resize_longer_edge is accepted; a bare longer_edge key
                        // does not match here.
                        case "ResizeImagesByLongerEdge":
                        {
                            foreach (var p in uiValues)
                            {
                                if (IsAny(Normalize(p.Key), "ltxresizelongeredge"))
                                {
                                    inputs["longer_edge"] = p.Value;
                                    Log(title, classType, "longer_edge", p.Value);
                                }
                            }
                            break;
                        }

                        // The sampler key sets sampler_name here too, so one sampler value can
                        // feed both this node and the first KSampler.
                        case "KSamplerSelect":
                        {
                            foreach (var p in uiValues)
                            {
                                if (IsAny(Normalize(p.Key), "sampler"))
                                {
                                    inputs["sampler_name"] = p.Value;
                                    Log(title, classType, "sampler_name", p.Value);
                                }
                            }
                            break;
                        }

                        // upscale_model sets model_name.
                        case "LatentUpscaleModelLoader":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (IsAny(nk, "upscalemodel"))
                                {
                                    inputs["model_name"] = p.Value;
                                    Log(title, classType, "model_name", p.Value);
                                }
                            }
                            break;
                        }

                        // Width, height, length and strength are written only into inputs the node
                        // already has. batch_size is written regardless, so it is added to any of
                        // these nodes that lacks it.
                        case "LTXVImgToVideo":
                        case "WanImageToVideo":
                        case "Wan22ImageToVideoLatent":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (inputs.ContainsKey("width") && IsAny(nk, "width"))
                                {
                                    inputs["width"] = p.Value;
                                    Log(title, classType, "width", p.Value);
                                }

                                if (inputs.ContainsKey("height") && IsAny(nk, "height"))
                                {
                                    inputs["height"] = p.Value;
                                    Log(title, classType, "height", p.Value);
                                }

                                if (inputs.ContainsKey("length") && IsAny(nk, "length"))
                                {
                                    inputs["length"] = p.Value;
                                    Log(title, classType, "length", p.Value);
                                }

                                if (inputs.ContainsKey("strength") && IsAny(nk, "strength", "ltximgstrength"))
                                {
                                    inputs["strength"] = p.Value;
                                    Log(title, classType, "strength", p.Value);
                                }

                                if (IsAny(nk, "batchsize"))
                                {
                                    inputs["batch_size"] = p.Value;
                                    Log(title, classType, "batch_size", p.Value);
                                }
                            }
                            break;
                        }

                        // The second ModelSamplingSD3 node by id reads sampling_shift2, shift2 or
                        // wan_sampling_shift2; every other one reads the unsuffixed forms.
                        case "ModelSamplingSD3":
                        {
                            string suffix =
                                shiftNodes.IndexOf(id) == 1 ? "2" : "";

                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (IsAny(nk,
                                    "samplingshift" + suffix,
                                    "shift" + suffix,
                                    "wansamplingshift" + suffix))
                                {
                                    inputs["shift"] = p.Value;
                                    Log(title, classType, "shift", p.Value);
                                }
                            }
                            break;
                        }

                        // Output nodes take the file prefix from output_path or out. Only fps is
                        // guarded by presence; format, codec, lossless, quality and method are
                        // added whenever their keys appear, even to node types that did not have
                        // them.
                        case "SaveVideo":
                        case "CreateVideo":
                        case "SaveAnimatedWEBP":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (IsAny(nk, "outputpath", "out"))
                                {
                                    inputs["filename_prefix"] = p.Value;
                                    Log(title, classType, "filename_prefix", p.Value);
                                }

                                if (IsAny(nk, "fps"))
                                {
                                    if (inputs.ContainsKey("fps"))
                                    {
                                        inputs["fps"] = p.Value;
                                        Log(title, classType, "fps", p.Value);
                                    }
                                }

                                if (IsAny(nk, "format"))
                                {
                                    inputs["format"] = p.Value;
                                    Log(title, classType, "format", p.Value);
                                }

                                if (IsAny(nk, "codec"))
                                {
                                    inputs["codec"] = p.Value;
                                    Log(title, classType, "codec", p.Value);
                                }

                                if (IsAny(nk, "lossless"))
                                {
                                    inputs["lossless"] = p.Value;
                                    Log(title, classType, "lossless", p.Value);
                                }

                                if (IsAny(nk, "quality"))
                                {
                                    inputs["quality"] = p.Value;
                                    Log(title, classType, "quality", p.Value);
                                }

                                if (IsAny(nk, "method"))
                                {
                                    inputs["method"] = p.Value;
                                    Log(title, classType, "method", p.Value);
                                }
                            }
                            break;
                        }

                        // Integer primitives are told apart only by their titles: a node titled
                        // "Video Width" takes width, and one titled "Steps" takes steps. A title
                        // that matches several words lets several keys write value, and the last
                        // match in the parameters wins.
                        case "PrimitiveInt":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (TitleContains(title, "steps") &&
                                    IsAny(nk, "steps"))
                                {
                                    inputs["value"] = p.Value;
                                    Log(title, classType, "value", p.Value);
                                }

                                if (TitleContains(title, "split") &&
                                    IsAny(nk, "splitstep", "split", "wansplitstep"))
                                {
                                    inputs["value"] = p.Value;
                                    Log(title, classType, "value", p.Value);
                                }

                                if (TitleContains(title, "width") &&
                                    IsAny(nk, "width"))
                                {
                                    inputs["value"] = p.Value;
                                    Log(title, classType, "value", p.Value);
                                }

                                if (TitleContains(title, "height") &&
                                    IsAny(nk, "height"))
                                {
                                    inputs["value"] = p.Value;
                                    Log(title, classType, "value", p.Value);
                                }

                                if (TitleContains(title, "length") &&
                                    IsAny(nk, "length"))
                                {
                                    inputs["value"] = p.Value;
                                    Log(title, classType, "value", p.Value);
                                }

                                // Both spellings of the title are tested because TitleContains
                                // keeps spaces, while Normalize removes them only from keys.
                                if (TitleContains(title, "frame rate") ||
                                    TitleContains(title, "framerate"))
                                {
                                    if (IsAny(nk, "framerate", "fps"))
                                    {
                                        inputs["value"] = p.Value;
                                        Log(title, classType, "value", p.Value);
                                    }
                                }
                            }
                            break;
                        }

                        // Float primitives likewise pick their key by title words: cfg, duration,
                        // fps or shift.
                        case "PrimitiveFloat":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (TitleContains(title, "cfg") &&
                                    IsAny(nk, "cfg", "cfgscale"))
                                {
                                    inputs["value"] = p.Value;
                                    Log(title, classType, "value", p.Value);
                                }

                                if (TitleContains(title, "duration") &&
                                    IsAny(nk, "duration", "videoduration", "wanduration"))
                                {
                                    inputs["value"] = p.Value;
                                    Log(title, classType, "value", p.Value);
                                }

                                if (TitleContains(title, "fps") &&
                                    IsAny(nk, "fps"))
                                {
                                    inputs["value"] = p.Value;
                                    Log(title, classType, "value", p.Value);
                                }

                                // The unsuffixed shift keys here also feed the first
                                // ModelSamplingSD3 node, so one shift value can set both.
                                if (TitleContains(title, "shift") &&
                                    IsAny(nk, "samplingshift", "shift", "wansamplingshift"))
                                {
                                    inputs["value"] = p.Value;
                                    Log(title, classType, "value", p.Value);
                                }
                            }
                            break;
                        }

                        // The title must contain 4steps with no space; the boolean value is copied
                        // as given.
                        case "PrimitiveBoolean":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (TitleContains(title, "4steps") &&
                                    IsAny(nk, "enable4stepslora", "4stepslora", "wanenable4steplora"))
                                {
                                    inputs["value"] = p.Value;
                                    Log(title, classType, "value", p.Value);
                                }
                            }
                            break;
                        }

                        // Duration goes into the input literally named values.a, a flat key with a
                        // dot in it rather than a nested object.
                        case "ComfyMathExpression":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (IsAny(nk, "duration", "videoduration"))
                                {
                                    inputs["values.a"] = p.Value;
                                    Log(title, classType, "values.a", p.Value);
                                }
                            }
                            break;
                        }

                        // Every switch whose title mentions model, steps, split or cfg follows the
                        // same enable flag, so one boolean can flip several switches at once.
                        case "ComfySwitchNode":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if ((TitleContains(title, "model") ||
                                     TitleContains(title, "steps") ||
                                     TitleContains(title, "split") ||
                                     TitleContains(title, "cfg")) &&
                                    IsAny(nk, "enable4stepslora", "wanenable4steplora"))
                                {
                                    inputs["switch"] = p.Value;
                                    Log(title, classType, "switch", p.Value);
                                }
                            }
                            break;
                        }

                        // checkpoint or ckpt sets ckpt_name.
                        case "CheckpointLoaderSimple":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (IsAny(nk, "checkpoint", "ckpt"))
                                {
                                    inputs["ckpt_name"] = p.Value;
                                    Log(title, classType, "ckpt_name", p.Value);
                                }
                            }
                            break;
                        }

                        case "VAELoader":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                // vae and vae_model set vae_name.
                                if (IsAny(nk, "vae", "vaemodel"))
                                {
                                    inputs["vae_name"] = p.Value;
                                    Log(title, classType, "vae_name", p.Value);
                                }
                            }
                            break;
                        }

                        // The bare keys type and device are accepted, so a generic type or device
                        // parameter also sets this loader.
                        case "CLIPLoader":
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (IsAny(nk, "clip", "clipmodel"))
                                {
                                    inputs["clip_name"] = p.Value;
                                    Log(title, classType, "clip_name", p.Value);
                                }

                                if (IsAny(nk, "cliptype", "type"))
                                {
                                    inputs["type"] = p.Value;
                                    Log(title, classType, "type", p.Value);
                                }

                                if (IsAny(nk, "clipdevice", "device"))
                                {
                                    inputs["device"] = p.Value;
                                    Log(title, classType, "device", p.Value);
                                }
                            }
                            break;
                        }

                        case "UNETLoader":
                        {
                            // Rank among UNET loaders picks the key set. Position 0 takes unet,
                            // unet_model or the low-noise names plus weight_dtype; position 1
                            // takes unet2 or the high-noise names plus batch_size. Loaders beyond
                            // the second are left unchanged.
                            int pos = unetNodes.IndexOf(id);

                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (pos == 0 &&
                                    IsAny(nk,
                                          "unet",
                                          "unetmodel",
                                          "unetlownoise",
                                          "wanunetlownoise"))
                                {
                                    inputs["unet_name"] = p.Value;
                                    Log(title, classType, "unet_name", p.Value);
                                }

                                if (pos == 1 &&
                                    IsAny(nk,
                                          "unet2",
                                          "unethighnoise",
                                          "wanunethighnoise"))
                                {
                                    inputs["unet_name"] = p.Value;
                                    Log(title, classType, "unet_name", p.Value);
                                }

                                if (pos == 0 && IsAny(nk, "weightdtype"))
                                {
                                    inputs["weight_dtype"] = p.Value;
                                    Log(title, classType, "weight_dtype", p.Value);
                                }

                                if (pos == 1 && IsAny(nk, "batchsize"))
                                {
                                    inputs["batch_size"] = p.Value;
                                    Log(title, classType, "batch_size", p.Value);
                                }
                            }

                            break;
                        }

                        case "LoraLoaderModelOnly":
                        case "LoraLoader":
                        {
                            // LoRA nodes of both classes share one ranking: the second reads lora2
                            // and lora_strength2, and the rest read the plain keys.
                            string suffix =
                                loraNodes.IndexOf(id) == 1 ? "2" : "";

                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                if (IsAny(nk, "lora" + suffix))
                                {
                                    inputs["lora_name"] = p.Value;
                                    Log(title, classType, "lora_name", p.Value);
                                }

                                // Strength goes only into strength_model, so a LoraLoader's clip
                                // strength keeps its value.
                                if (IsAny(nk,
                                    "lorastr" + suffix,
                                    "lorastrength" + suffix))
                                {
                                    inputs["strength_model"] = p.Value;
                                    Log(title, classType, "strength_model", p.Value);
                                }
                            }
                            break;
                        }

                        // Generic rule for every other class: a parameter whose normalized key
                        // equals a normalized input name replaces that input unless it is linked.
                        // For example, a key Denoise sets an input named denoise.
                        default:
                        {
                            foreach (var p in uiValues)
                            {
                                string nk = Normalize(p.Key);

                                // Keys are snapshotted so that writing to inputs does not disturb
                                // this inner loop.
                                foreach (var k in inputs.Keys.ToList())
                                {
                                    if (Normalize(k) == nk &&
                                        CanOverwrite(inputs[k]))
                                    {
                                        inputs[k] = p.Value;
                                        Log(title, classType, k, p.Value);
                                    }
                                }
                            }
                            break;
                        }
                    }

                    // Every node with a class_type is rebuilt, even when no parameter matched it.
                    Rebuild(workflow, id, classType, node, inputs);
                }

                // Serializes with indentation; node order follows the dictionary's enumeration.
                var output = JsonSerializer.Serialize(
                    workflow,
                    new JsonSerializerOptions { WriteIndented = true });

                // Counts logged writes, not distinct inputs, so repeated matches on one input add
                // up.
                int count = changed.Count;

                DA.SetData(0, output);
                DA.SetDataList(1, debug);
                DA.SetData(2, true);
                DA.SetData(3, $"Applied {count} mapping(s)");
                DA.SetDataList(4, changed);
            }
            catch (Exception ex)
            {
                // Parse errors, GetString calls on non-string values and similar failures end
                // here. Only OK and Status are set, so the other outputs stay empty for this
                // solution.
                DA.SetData(2, false);
                DA.SetData(3, ex.Message);
            }
        }

        /// <summary>
        /// Grasshopper identifies saved instances of the component by this id, so it must stay the
        /// same for existing definitions to load it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A49800CF-2B08-47F9-B8C4-8F678D003B42");

        /// <summary>
        /// The icon is read from the assembly's embedded resources.
        /// </summary>
        protected override Bitmap Icon
        {
            get
            {
                return DorteTor.Properties.Resources.ITVWorkflowEditor;
            }
        }
    }
}
