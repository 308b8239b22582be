/*
 * Rewrites a ComfyUI workflow, given as a JSON object mapping node id to a node with class_type,
 * inputs and _meta.title, by pushing values from a flat parameter JSON object into node inputs.
 * SolveInstance parses both and maps each CLIPTextEncode node to a prompt role from its title. It
 * then visits every node that has inputs: LoadImage and CLIP nodes take image paths and prompt
 * text, listed class types take fixed parameter-to-input pairs, and other nodes take any parameter
 * whose key loosely matches an input name. CanOverwrite guards each replacement, and RebuildNode
 * writes the edited inputs back as a new node.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace DorteTor.Components.Upscaling
{
    public class UpscalingWorkflowEditor : GH_Component
    {
        public UpscalingWorkflowEditor()
            : base(
                "Upscaling Workflow Editor",
                "Upscaling Editor",
                "Edit ComfyUI upscaling workflow JSON using parameters from Upscale WorkflowParameters components",
                "DorteTor",
                "Upscaling")
        { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            // This input is required. The params input below defaults to an empty string, which
            // SolveInstance treats as no parameters.
            p.AddTextParameter("Workflow JSON", "JSON", "ComfyUI workflow JSON", GH_ParamAccess.item);
            p.AddTextParameter("JSON Params", "Params", "Parameters JSON", GH_ParamAccess.item, "");
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddTextParameter("Workflow JSON", "JSON", "Updated workflow JSON", GH_ParamAccess.item);
            p.AddTextParameter("Debug", "Debug", "Mapping debug info", GH_ParamAccess.list);
            p.AddBooleanParameter("Success", "OK", "Success flag", GH_ParamAccess.item);
            p.AddTextParameter("Status", "Status", "Status message", GH_ParamAccess.item);
            // Holds one line per written input in the form 'title : input = value', with the class
            // type used when the title is blank.
            p.AddTextParameter("Changed Parameters", "Changed", "", GH_ParamAccess.list);
        }

        // ---------------- Utils ----------------

        private static string Normalize(string s) =>
            s?.ToLower().Replace("_", "").Replace(" ", "") ?? "";

        /// <summary>
        /// Keys are lowercased and stripped of underscores and spaces. They then match if they are
        /// equal or if either contains the other, so seed matches noise_seed and CFG_Scale matches
        /// cfg_scale. A key that normalizes to an empty string is contained in every input name and
        /// so matches all of them.
        /// </summary>
        private static bool KeysMatch(string paramKey, string inputKey)
        {
            var p = Normalize(paramKey);
            var i = Normalize(inputKey);
            return p == i || i.Contains(p) || p.Contains(i);
        }

        // ---------------- Link-aware writing ----------------

        private static bool IsNodeLink(JsonElement el) =>
            el.ValueKind == JsonValueKind.Array &&
            el.EnumerateArray().ToList() is var a &&
            a.Count == 2 &&
            a[0].ValueKind == JsonValueKind.String &&
            a[1].ValueKind == JsonValueKind.Number;

        /// <summary>
        /// A link is a two-element array of a string followed by a number, as IsNodeLink checks.
        /// When the input is absent, existing is default(JsonElement) with kind Undefined, which
        /// counts as a non-link, so a primitive may add a new input. Arrays that are not links,
        /// objects and JSON null are never accepted as incoming values.
        /// </summary>
        private static bool CanOverwrite(string inputKey, JsonElement existing, JsonElement incoming)
        {
            // If the existing input is a link, only allow replacing with another link
            if (IsNodeLink(existing))
                return IsNodeLink(incoming);

            // Never replace any *_image input with a literal string/number
            // (these should either be preserved or wired via links)
            if (inputKey.ToLower().Contains("image"))
                return false;

            // Otherwise allow replacing primitives with primitives
            return
                incoming.ValueKind == JsonValueKind.String ||
                incoming.ValueKind == JsonValueKind.Number ||
                incoming.ValueKind == JsonValueKind.True ||
                incoming.ValueKind == JsonValueKind.False;
        }

        // ---------------- Main ----------------

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string jsonInput = "";
            string paramsJson = "";

            DA.GetData(0, ref jsonInput);
            DA.GetData(1, ref paramsJson);

            // Only the success flag and status are set on this path. The JSON, debug and change
            // outputs are left empty.
            if (string.IsNullOrWhiteSpace(jsonInput))
            {
                DA.SetData(2, false);
                DA.SetData(3, "No workflow JSON provided");
                return;
            }

            try
            {
                // Each node stays a read-only JsonElement. Edits are collected separately and
                // written back through RebuildNode.
                var workflow = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(jsonInput);
                // A blank params input yields an empty dictionary, so the walk below still
                // rebuilds nodes but changes no values.
                var parameters = string.IsNullOrWhiteSpace(paramsJson)
                    ? new Dictionary<string, JsonElement>()
                    : JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(paramsJson);

                var debug = new List<string>();
                var changedParameters = new List<string>();

                // JsonElement's ToString gives a string's contents without quotes and other kinds
                // as raw JSON text, e.g. 'Save Image : filename_prefix = out/run'.
                void RecordChange(string nodeTitle, string classType, string inputName, JsonElement value)
                {
                    var nodeSig = string.IsNullOrWhiteSpace(nodeTitle) ? classType : nodeTitle;
                    changedParameters.Add($"{nodeSig} : {inputName} = {value}");
                }

                // ---------------- Build CLIP → role map ----------------
                var clipRoles = new Dictionary<string, string>();
                foreach (var node in workflow)
                {
                    // Only CLIPTextEncode nodes whose text is a literal string get a role. A node
                    // whose text is wired from another node (an array) is left out here and later
                    // goes through the generic matching.
                    if (!node.Value.TryGetProperty("class_type", out var t) || t.GetString() != "CLIPTextEncode") continue;
                    if (!node.Value.TryGetProperty("inputs", out var ins) ||
                        !ins.TryGetProperty("text", out var txt) ||
                        txt.ValueKind != JsonValueKind.String) continue;

                    var title = "";
                    if (node.Value.TryGetProperty("_meta", out var meta) &&
                        meta.TryGetProperty("title", out var titleEl))
                        title = titleEl.GetString() ?? "";

                    var lower = title.ToLower();
                    var idStr = "";
                    // Only the first digit in the title counts, so 'Positive 2' gives positive2
                    // and 'Prompt 12' gives positive1.
                    foreach (var ch in lower)
                        if (char.IsDigit(ch)) { idStr = ch.ToString(); break; }

                    // A title containing neg wins over any digit, so 'Negative 2' is just
                    // negative. A missing title gives positive.
                    string role = lower.Contains("neg")
                        ? "negative"
                        : string.IsNullOrEmpty(idStr) ? "positive" : "positive" + idStr;

                    if (!clipRoles.ContainsKey(node.Key))
                        clipRoles[node.Key] = role;
                }
                debug.Add("CLIP nodes: " + string.Join(", ", clipRoles.Select(k => k.Key + "=" + k.Value)));

                // Returns the first string-valued parameter whose normalized key contains, or is
                // contained in, the role, so "positive" also matches "positive_prompt"; a key equal
                // to the role comes first, then dictionary order decides ties.
                string FindPromptParam(string role)
                {
                    // Worked case: role positive2 with only positive_prompt supplied finds
                    // nothing, because positiveprompt and positive2 contain neither each other. A
                    // plain positive key would match by containment.
                    var wanted = Normalize(role);
                    foreach (var k in parameters.Keys.OrderBy(k => Normalize(k) != wanted))
                    {
                        var nk = Normalize(k);
                        if (nk == wanted || nk.Contains(wanted) || wanted.Contains(nk))
                        {
                            if (parameters[k].ValueKind == JsonValueKind.String)
                                return k;
                        }
                    }
                    return null;
                }

                // The ids are copied first because the loop replaces entries of workflow as it
                // goes.
                var nodeIds = workflow.Keys.ToList();
                foreach (var id in nodeIds)
                {
                    // Nodes without an inputs object are neither edited nor rebuilt.
                    if (!workflow[id].TryGetProperty("inputs", out var inputsProp))
                        continue;

                    var classType = workflow[id].TryGetProperty("class_type", out var ct) ? ct.GetString() ?? "" : "";
                    var title =
                        workflow[id].TryGetProperty("_meta", out var metaProp) &&
                        metaProp.TryGetProperty("title", out var titleProp)
                        ? titleProp.GetString() ?? ""
                        : "";
                    var titleLower = title.ToLower();

                    // This is a mutable copy of the inputs. Every branch below edits this copy and
                    // then passes it to RebuildNode.
                    var newInputs = inputsProp.EnumerateObject()
                        .ToDictionary(p => p.Name, p => p.Value);

                    // Writes one named parameter to one named input if the parameter exists and
                    // CanOverwrite allows it. A refusal here is silent and adds no SKIPPED debug
                    // line.
                    void ApplyScalar(string paramKey, string inputKey)
                    {
                        if (!parameters.TryGetValue(paramKey, out var val)) return;
                        if (!CanOverwrite(inputKey, newInputs.GetValueOrDefault(inputKey), val)) return;

                        newInputs[inputKey] = val;
                        debug.Add($"{paramKey} → {inputKey} ({title})");
                        RecordChange(title, classType, inputKey, val);
                    }

                    // ----- LoadImage — image_1 / image_2 -----
                    if (classType == "LoadImage")
                    {
                        // Choose source by node title: "Load Image 2" → input_image_2, else input_image
                        var paramKey = titleLower.Contains("2") ? "input_image_2" : "input_image";
                        // This path writes image directly without CanOverwrite, so it replaces
                        // even a linked image input, but only with a string value. Any 2 in the
                        // title counts, so 'Image 12' also reads input_image_2.
                        if (parameters.TryGetValue(paramKey, out var imgPath) &&
                            imgPath.ValueKind == JsonValueKind.String)
                        {
                            newInputs["image"] = imgPath;
                            debug.Add($"{paramKey} → image ({title})");
                            RecordChange(title, classType, "image", imgPath);
                        }
                        // The node is rebuilt even when nothing changed, so every LoadImage node
                        // ends up in the rebuilt shape.
                        RebuildNode(workflow, id, classType, workflow[id], newInputs);
                    }
                    // ----- CLIP — prompt text (shared logic) -----
                    else if (classType == "CLIPTextEncode" && clipRoles.TryGetValue(id, out var role))
                    {
                        var matchingKey = FindPromptParam(role);
                        if (matchingKey != null)
                        {
                            // Like the LoadImage path, this skips CanOverwrite. FindPromptParam
                            // has already ensured that the value is a string.
                            newInputs["text"] = parameters[matchingKey];
                            debug.Add($"{matchingKey} → text ({title}) [CLIP {role}]");
                            RecordChange(title, classType, "text", parameters[matchingKey]);
                        }
                        else
                        {
                            debug.Add($"No prompt param for CLIP role '{role}' ({title})");
                        }
                        RebuildNode(workflow, id, classType, workflow[id], newInputs);
                    }
                    // ----- Specific mappings -----
                    else
                    {
                        bool handled = true;
                        switch (classType)
                        {
                            case "CheckpointLoaderSimple":
                                ApplyScalar("checkpoint", "ckpt_name");
                                break;

                            case "UpscaleModelLoader":
                                ApplyScalar("upscale_model", "model_name");
                                break;

                            case "SeedVR2LoadDiTModel":
                                ApplyScalar("seedvr2_dit_model", "model");
                                break;

                            case "SeedVR2LoadVAEModel":
                                ApplyScalar("seedvr2_vae_model", "model");
                                break;

                            case "SeedVR2VideoUpscaler":
                                // SeedVR2VideoUpscaler and the samplers read the same seed
                                // parameter, so one seed value reaches both.
                                ApplyScalar("seed", "seed");
                                ApplyScalar("seedvr2_resolution", "resolution");
                                ApplyScalar("seedvr2_max_resolution", "max_resolution");
                                break;

                            case "KSampler":
                            case "KSamplerAdvanced":
                                // KSamplerAdvanced reads its seed as noise_seed and has no denoise.
                                ApplyScalar("seed", classType == "KSampler" ? "seed" : "noise_seed");
                                ApplyScalar("steps", "steps");
                                ApplyScalar("cfg_scale", "cfg");
                                ApplyScalar("sampler", "sampler_name");
                                ApplyScalar("scheduler", "scheduler");
                                if (classType == "KSampler")
                                    ApplyScalar("denoise", "denoise");
                                break;

                            case "SaveImage":
                                ApplyScalar("output_path", "filename_prefix");
                                break;

                            default:
                                handled = false;
                                break;
                        }

                        // Listed class types get only their fixed pairs. The generic matching
                        // below never runs for them, so extra parameters do not reach these nodes.
                        if (handled)
                        {
                            RebuildNode(workflow, id, classType, workflow[id], newInputs);
                        }
                        else
                        {
                            // ----- Generic public parameters -----
                            foreach (var p in parameters)
                            {
                                // The keys are copied because values are assigned inside the loop.
                                // Every parameter is tried against every input, so one parameter
                                // can fill several inputs. When two parameters match the same
                                // input, the later one in parameters wins.
                                foreach (var inputKey in newInputs.Keys.ToList())
                                {
                                    if (!KeysMatch(p.Key, inputKey))
                                        continue;

                                    // Refusals here are logged with a SKIPPED prefix, which is
                                    // what the status line counts as skipped.
                                    if (!CanOverwrite(inputKey, newInputs[inputKey], p.Value))
                                    {
                                        debug.Add(
                                            $"SKIPPED {p.Key} → {inputKey} ({title})" +
                                            $" [existing={newInputs[inputKey].ValueKind}, incoming={p.Value.ValueKind}]");
                                        continue;
                                    }

                                    newInputs[inputKey] = p.Value;
                                    debug.Add($"{p.Key} → {inputKey} ({title})");
                                    RecordChange(title, classType, inputKey, p.Value);
                                }
                            }

                            RebuildNode(workflow, id, classType, workflow[id], newInputs);
                        }
                    }
                }

                // applied counts every arrow line that is not SKIPPED, covering LoadImage, CLIP,
                // ApplyScalar and generic writes. The CLIP summary and 'No prompt param' lines
                // have no arrow and are not counted.
                int applied = debug.Count(d => d.Contains("→") && !d.StartsWith("SKIPPED"));
                int skipped = debug.Count(d => d.StartsWith("SKIPPED"));

                DA.SetData(0, JsonSerializer.Serialize(workflow, new JsonSerializerOptions { WriteIndented = true }));
                DA.SetDataList(1, debug);
                DA.SetData(2, true);
                DA.SetData(3, $"Applied {applied} inputs, skipped {skipped} type-unsafe");
                DA.SetDataList(4, changedParameters);
            }
            catch (Exception ex)
            {
                // Any parse or shape error, such as a node value that is not an object, lands here
                // with only the flag and status set.
                DA.SetData(2, false);
                DA.SetData(3, "Error: " + ex.Message);
            }
        }

        // ---------------- Rebuild helper ----------------

        private static void RebuildNode(
            Dictionary<string, JsonElement> workflow,
            string nodeId,
            string classType,
            JsonElement original,
            Dictionary<string, JsonElement> newInputs)
        {
            // Only class_type, inputs and, when present, _meta are carried over, so any other
            // property of the original node is dropped. A node without class_type gets an empty
            // string.
            var rebuilt = new Dictionary<string, object>
            {
                ["class_type"] = classType,
                ["inputs"] = newInputs
            };

            // _meta is round-tripped through object so that it serializes unchanged alongside the
            // new inputs.
            if (original.TryGetProperty("_meta", out var meta))
                rebuilt["_meta"] = JsonSerializer.Deserialize<object>(meta.GetRawText());

            // Serializing and parsing again turns the mixed dictionary back into a JsonElement,
            // the value type that the workflow dictionary holds.
            workflow[nodeId] = JsonSerializer.Deserialize<JsonElement>(
                JsonSerializer.Serialize(rebuilt)
            );
        }

        public override Guid ComponentGuid => new Guid("1E2F3A4B-5C6D-7890-4512-345678901F11");
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.UpscaleWorkflowEditor;
    }
}
