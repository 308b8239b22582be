/*
 * Reads a ComfyUI workflow JSON file, which maps node ids to node objects, and writes values from
 * a second JSON parameter object into the nodes' inputs. Each node is routed by its lowercased
 * _meta title. Known titles take fixed parameter keys through the local Apply helper. Prompt nodes
 * are split into positive and negative using sampler links collected beforehand. All other nodes
 * fall back to loose key matching through Match and Normalize. Every rewritten node keeps only
 * class_type and inputs, and the results go to four outputs: merged JSON, a mapping log, a success
 * flag and a status line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using Grasshopper.Kernel;

namespace DorteTor.Components.Input
{
    public class FixedWorkflowLoader : GH_Component
    {
        public FixedWorkflowLoader()
          : base("Workflow Loader", "LoadWorkflow",
              "Load ComfyUI workflow from JSON file and merge with parameters",
              "DorteTor", "Input") { }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Workflow File", "File", "Path to ComfyUI workflow JSON", GH_ParamAccess.item);
            p.AddBooleanParameter("Reload", "Reload", "Force reload file", GH_ParamAccess.item, false);
            p.AddTextParameter("JSON Params", "Params", "Parameters JSON", GH_ParamAccess.item, "");
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("Workflow JSON", "JSON", "Final workflow", GH_ParamAccess.item);
            p.AddTextParameter("Node Info", "Nodes", "Node summary", GH_ParamAccess.list);
            p.AddBooleanParameter("Success", "OK", "Success flag", GH_ParamAccess.item);
            p.AddTextParameter("Status", "Status", "Status message", GH_ParamAccess.item);
        }

        /// <summary>
        /// Lowercases and strips underscores and spaces, so "cfg_scale", "CFG Scale" and "cfgscale"
        /// all become "cfgscale"; null becomes an empty string.
        /// </summary>
        private string Normalize(string s) =>
            s?.ToLower().Replace("_", "").Replace(" ", "") ?? "";

        /// <summary>
        /// Two keys match when either normalized form contains the other. For example, parameter
        /// "sampler" matches input "sampler_name" because "samplername" contains "sampler", and
        /// "seed" matches "noise_seed".
        /// </summary>
        private bool Match(string a, string b)
        {
            var normalizedA = Normalize(a); var normalizedB = Normalize(b);
            return normalizedA == normalizedB || normalizedA.Contains(normalizedB) || normalizedB.Contains(normalizedA);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string path = "", paramsJson = "";
            bool reload = false;

            DA.GetData(0, ref path);
            DA.GetData(1, ref reload);
            DA.GetData(2, ref paramsJson);

            // A blank or nonexistent path stops here with only the flag and status outputs set;
            // the JSON and node outputs stay unset for this solve.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                DA.SetData(2, false);
                DA.SetData(3, "Invalid workflow file");
                return;
            }

            try
            {
                // Parse errors in either JSON text, a node without class_type and similar failures
                // all land in the catch below, which reports the exception message as the status.
                var nodes = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(
                    File.ReadAllText(path));

                // An empty params string gives an empty map, so titled nodes keep their inputs and
                // the fallback loop has nothing to write.
                var parameters = string.IsNullOrWhiteSpace(paramsJson)
                    ? new Dictionary<string, JsonElement>()
                    : JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(paramsJson);

                var debug = new List<string>();

                // Nodes wired into a sampler's negative input; a prompt node among them takes
                // the negative prompt even when its title is the same as the positive one's.
                var negativeIds = new HashSet<string>(nodes.Values
                    .Where(n => n.TryGetProperty("inputs", out var i) && i.TryGetProperty("negative", out var link) && link.ValueKind == JsonValueKind.Array)
                    .Select(n => n.GetProperty("inputs").GetProperty("negative")[0].ToString()));

                // Iterates a ToList snapshot because each pass replaces this node's entry in the
                // same dictionary, which a live enumerator would not allow. Nodes without an
                // inputs object are left as they are.
                foreach (var node in nodes.ToList())
                {
                    if (!node.Value.TryGetProperty("inputs", out var inputs)) continue;

                    string title = "";
                    if (node.Value.TryGetProperty("_meta", out var meta) &&
                        meta.TryGetProperty("title", out var t))
                        title = t.GetString() ?? "";

                    // Titles are compared lowercased, so "Load Image" and "LOAD IMAGE" hit the
                    // same branch. A node without _meta.title gets an empty key and reaches the
                    // fallback.
                    string tKey = title.ToLower();

                    // Inputs are copied into a mutable dictionary because JsonElement is
                    // read-only; values that are not overwritten are carried over unchanged.
                    var dict = inputs.EnumerateObject()
                        .ToDictionary(p => p.Name, p => p.Value);

                    // Fixed node mapping
                    void Apply(string paramKey, string inputKey)
                    {
                        // Writes only when the parameter is present, so an absent key keeps the
                        // workflow's own value; each write is logged with the node title.
                        if (parameters.TryGetValue(paramKey, out var val))
                        {
                            dict[inputKey] = val;
                            debug.Add($"{paramKey} → {inputKey} ({title})");
                        }
                    }

                    // Branch order matters here. The exact image titles are tested first, and any
                    // title containing "prompt" is claimed before the later titles are checked. A
                    // prompt title containing "neg", or a node whose id is a negative link target,
                    // takes negative_prompt. For example, two nodes both titled "CLIP Text Encode
                    // (Prompt)" get positive and negative according to their wiring.
                    if (tKey == "load image") Apply("input_image", "image");
                    else if (tKey == "load image 2") Apply("input_image_2", "image");
                    else if (tKey.Contains("prompt") && !tKey.Contains("neg") && !negativeIds.Contains(node.Key))
                        Apply("positive_prompt", "text");
                    else if (tKey.Contains("prompt"))
                        Apply("negative_prompt", "text");

                    else if (tKey == "load controlnet model")
                        Apply("controlnet_model", "control_net_name");

                    else if (tKey == "apply controlnet")
                        Apply("controlnet_strength", "strength");

                    else if (tKey == "aio aux preprocessor")
                        Apply("controlnet_preprocessor", "preprocessor");

                    else if (tKey == "load controlnet model 2")
                        Apply("controlnet_model_2", "control_net_name");

                    else if (tKey == "apply controlnet 2")
                        Apply("controlnet_strength_2", "strength");

                    else if (tKey == "aio aux preprocessor 2")
                        Apply("controlnet_preprocessor_2", "preprocessor");

                    else if (tKey == "load checkpoint")
                        Apply("checkpoint", "ckpt_name");

                    else if (tKey == "load lora")
                    {
                        // One lora_strength value feeds both the model strength and the clip
                        // strength.
                        Apply("lora", "lora_name");
                        Apply("lora_strength", "strength_model");
                        Apply("lora_strength", "strength_clip");
                    }

                    else if (tKey == "save image")
                        Apply("output_path", "filename_prefix");

                    else
                    {
                        // Fallback for untitled or unrecognized nodes: every parameter is offered
                        // to every input key except links ([id, n]), which are left alone, and
                        // several parameters matching one key overwrite it in parameter order.
                        foreach (var p in parameters)
                            foreach (var key in dict.Keys.ToList())
                                if (Match(p.Key, key) && dict[key].ValueKind != JsonValueKind.Array)
                                {
                                    dict[key] = p.Value;
                                    debug.Add($"{p.Key} → {key} ({title})");
                                }
                    }

                    // The node is rebuilt from class_type and the edited inputs only, so _meta and
                    // any other top-level fields are dropped from the output. The
                    // Serialize/Deserialize round trip turns the anonymous object back into a
                    // JsonElement for the dictionary.
                    nodes[node.Key] = JsonSerializer.Deserialize<JsonElement>(
                        JsonSerializer.Serialize(new
                        {
                            class_type = node.Value.GetProperty("class_type").GetString(),
                            inputs = dict
                        }));
                }

                DA.SetData(0, JsonSerializer.Serialize(nodes, new JsonSerializerOptions { WriteIndented = true }));
                DA.SetDataList(1, debug);
                DA.SetData(2, true);
                // The count covers all nodes, including those skipped or left unedited.
                DA.SetData(3, $"Loaded {nodes.Count} nodes");
            }
            catch (Exception ex)
            {
                DA.SetData(2, false);
                DA.SetData(3, ex.Message);
            }
        }

        public override Guid ComponentGuid => new Guid("0E557E01-E6D6-47F9-A84B-576D36E1D484");

        protected override Bitmap Icon => Properties.Resources.WorkflowLoader;
    }
}
