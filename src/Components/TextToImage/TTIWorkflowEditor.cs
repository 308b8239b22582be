/*
 * Rewrites a ComfyUI API-format workflow, a JSON object of nodes keyed by id, by copying values
 * from a flat parameters object into node inputs. SolveInstance walks the nodes that have an
 * inputs object and picks target inputs from each node's class_type and, for some types, its _meta
 * title. Matching parameters are written through the local Apply helper, and each write is logged
 * to a debug list and a readable change list. The node is then rebuilt and stored back into the
 * root. Unrecognised, untitled nodes fall through to a loose name match built on Normalize and
 * Match, and any exception clears the success flag and reports its message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.Json;
using Grasshopper.Kernel;

namespace DorteTor.Components.TextToImage
{
    public class TTIWorkflowEditor : GH_Component
    {
        public TTIWorkflowEditor()
            : base(
                "TTI Workflow Editor",
                "TTI Editor",
                "Edit ComfyUI workflow from TTIWorkflowSelector JSON using parameters from TTI WorkflowParameters components",
                "DorteTor",
                "TextToImage"
            )
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// SolveInstance reads inputs by index: 0 is the workflow and 1 the parameters. The
        /// parameters input defaults to an empty string, so the component runs with nothing
        /// connected there.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Workflow JSON", "JSON", "ComfyUI workflow JSON", GH_ParamAccess.item);
            p.AddTextParameter("JSON Params", "Params", "Parameters JSON", GH_ParamAccess.item, "");
        }

        /// <summary>
        /// SolveInstance sets outputs by index 0 to 4 in this order, so reordering them here breaks
        /// every DA.SetData call.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("Workflow JSON", "JSON", "Updated workflow JSON", GH_ParamAccess.item);
            p.AddTextParameter("Debug", "Debug", "Mapping debug info", GH_ParamAccess.list);
            p.AddBooleanParameter("Success", "OK", "Success flag", GH_ParamAccess.item);
            p.AddTextParameter("Status", "Status", "Status message", GH_ParamAccess.item);
            p.AddTextParameter("Changed Parameters", "Changed", "", GH_ParamAccess.list);
        }

        /// <summary>
        /// Lower-cases the text and strips underscores and spaces, so "CFG_Scale" and "cfg scale"
        /// both become "cfgscale"; null becomes an empty string.
        /// </summary>
        private static string Normalize(string s) =>
            s?.ToLower().Replace("_", "").Replace(" ", "") ?? "";

        /// <summary>
        /// Loose name test: the names match when they are equal after normalising or when either
        /// contains the other. For example, "seed" matches "noise_seed" because "noiseseed"
        /// contains "seed".
        /// </summary>
        private static bool Match(string param, string input) =>
            Normalize(param) == Normalize(input) ||
            Normalize(input).Contains(Normalize(param)) ||
            Normalize(param).Contains(Normalize(input));

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string workflowJson = "";
            string paramsJson = "";

            DA.GetData(0, ref workflowJson);
            DA.GetData(1, ref paramsJson);

            // Without a workflow only the flag and the status are set; the JSON, debug and change
            // outputs stay empty.
            if (string.IsNullOrWhiteSpace(workflowJson))
            {
                DA.SetData(2, false);
                DA.SetData(3, "No workflow JSON provided");
                return;
            }

            try
            {
                // The top level is read as node id to raw element, so each node can be inspected
                // and later replaced without a typed model.
                var root = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(workflowJson);

                // A blank parameters string yields an empty dictionary, so every node is still
                // rebuilt but no input changes.
                var parameters = string.IsNullOrWhiteSpace(paramsJson)
                    ? new Dictionary<string, JsonElement>()
                    : JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(paramsJson);

                var debug = new List<string>();
                var changedParameters = new List<string>();

                // Formats one change line from the node's title, or from its class_type when the
                // title is blank, e.g. "KSampler : seed = 42". JsonElement.ToString gives string
                // values without quotes and other kinds as raw JSON.
                void RecordChange(string title, string classType, string inputName, JsonElement value) 
                {
                    var what = string.IsNullOrWhiteSpace(title) ? classType : title;
                    changedParameters.Add($"{what} : {inputName} = {value}");
                }

                // Loops over a copied list of entries, because each rebuilt node is assigned back
                // into root inside the loop. Nodes without an inputs property are left untouched.
                // A node value that is not a JSON object makes TryGetProperty throw, which ends in
                // the catch.
                foreach (var node in root.ToList())
                {
                    if (!node.Value.TryGetProperty("inputs", out var inputsElement))
                        continue;

                    string title = "";
                    if (node.Value.TryGetProperty("_meta", out var meta) &&
                        meta.TryGetProperty("title", out var titleElement))
                        title = titleElement.GetString() ?? "";

                    string classType = "";
                    if (node.Value.TryGetProperty("class_type", out var classTypeElement))
                        classType = classTypeElement.GetString() ?? "";

                    var titleLower = title.ToLower();
                    // Inputs are copied into a mutable dictionary that Apply and the fallback
                    // edit; this dictionary replaces the node's inputs when the node is rebuilt.
                    var dict = inputsElement.EnumerateObject().ToDictionary(p => p.Name, p => p.Value);

                    // Writes one parameter into one input only if the parameter key exists,
                    // matched case-sensitively. The input is set whether or not the node already
                    // had it, so a missing input is added. Every write adds one debug line and one
                    // change line, so the final status counts writes, not distinct parameters.
                    void Apply(string paramKey, string inputKey)
                    {
                        if (!parameters.TryGetValue(paramKey, out var val))
                            return;

                        dict[inputKey] = val;
                        debug.Add($"{paramKey} → {inputKey} ({title})");
                        RecordChange(title, classType, inputKey, val);
                    }

                    switch (classType)
                    {
                        // ---------------- LOADERS ----------------
                        case "CheckpointLoaderSimple":
                            // A checkpoint loader whose title mentions refiner takes
                            // checkpoint_refiner; every other checkpoint loader takes checkpoint.
                            if (titleLower.Contains("refiner"))
                            {
                                Apply("checkpoint_refiner", "ckpt_name");
                            }
                            else
                            {
                                Apply("checkpoint", "ckpt_name");
                            }
                            break;

                        case "UNETLoader":
                            Apply("unet_model", "unet_name");
                            break;

                        case "VAELoader":
                            Apply("vae_model", "vae_name");
                            break;

                        case "CLIPLoader":
                            Apply("clip_model", "clip_name");
                            break;

                        case "DualCLIPLoader":
                            // clip_model feeds both the single CLIPLoader and the first slot here,
                            // so one parameter sets both node kinds.
                            Apply("clip_model", "clip_name1");
                            Apply("clip_model_2", "clip_name2");
                            break;

                        case "ModelPatchLoader":
                            Apply("model_patch", "name");
                            break;

                        // ---------------- LORA ----------------
                        case "LoraLoader":
                        // Both LoRA loader kinds share one mapping, so the same lora,
                        // lora_strength and lora_strength_clip parameters drive either kind.
                        case "LoraLoaderModelOnly":
                            Apply("lora", "lora_name");
                            Apply("lora_strength", "strength_model");
                            Apply("lora_strength_clip", "strength_clip");
                            break;

                        case "UpscaleModelLoader":
                            Apply("upscale_model", "model_name");
                            break;

                        // ---------------- SAMPLERS ----------------
                        case "KSampler":
                            // The flat parameter names differ from the ComfyUI input names; for
                            // example, cfg_scale goes to cfg and sampler goes to sampler_name.
                            Apply("seed", "seed");
                            Apply("steps", "steps");
                            Apply("cfg_scale", "cfg");
                            Apply("sampler", "sampler_name");
                            Apply("scheduler", "scheduler");
                            Apply("denoise", "denoise");
                            break;

                        case "KSamplerAdvanced":
                            Apply("steps", "steps");
                            Apply("cfg_scale", "cfg");
                            Apply("sampler", "sampler_name");
                            Apply("scheduler", "scheduler");
                            // Shared settings go to every advanced sampler, while the seed and the
                            // step split depend on the title. With refiner_start_step 20, a
                            // base-titled node stops at step 20 and a refiner-titled node starts
                            // at step 20. A title holding both words takes only the base branch,
                            // and a title with neither word gets no seed.
                            if (titleLower.Contains("base"))
                            {
                                Apply("seed", "noise_seed");
                                Apply("refiner_start_step", "end_at_step");
                            }
                            else if (titleLower.Contains("refiner"))
                            {
                                Apply("refiner_start_step", "start_at_step");
                            }
                            break;


                        case "RandomNoise":
                            Apply("seed", "noise_seed");
                            break;

                        case "Flux2Scheduler":
                            Apply("steps", "steps");
                            break;

                        case "CFGGuider":
                            Apply("cfg_scale", "cfg");
                            break;

                        case "KSamplerSelect":
                            Apply("sampler", "sampler_name");
                            break;

                        // ---------------- LATENT ----------------
                        case "EmptyLatentImage":
                        case "EmptySD3LatentImage":
                        case "EmptyFlux2LatentImage":
                            // Only literal numbers are replaced. A linked input is stored as a
                            // JSON array, so a width fed from another node keeps its link.
                            if (dict.ContainsKey("width") && dict["width"].ValueKind == JsonValueKind.Number)
                                Apply("width", "width");

                            if (dict.ContainsKey("height") && dict["height"].ValueKind == JsonValueKind.Number)
                                Apply("height", "height");
                            break;

                        case "PrimitiveInt":
                            // Exact title match after lower-casing, so only primitives named width
                            // or height are set, through their value input.
                            if (titleLower == "width") Apply("width", "value");
                            else if (titleLower == "height") Apply("height", "value");
                            break;

                        // ---------------- PROMPTS ----------------
                        case "PrimitiveStringMultiline":
                            // Titles containing prompt are split on neg: "Negative Prompt" goes to
                            // negative_prompt and "Positive Prompt" to positive_prompt, while a
                            // title without prompt is left alone.
                            if (titleLower.Contains("prompt") && !titleLower.Contains("neg"))
                                Apply("positive_prompt", "value");
                            else if (titleLower.Contains("prompt") && titleLower.Contains("neg"))
                                Apply("negative_prompt", "value");
                            break;

                        case "SaveImage":
                            Apply("output_path", "filename_prefix");
                            break;

                        case "FluxGuidance":
                            Apply("flux_guidance", "guidance");
                            break;

                        // ---------------- UPSCALE ----------------
                        case "ImageResizeKJv2":
                            // Unlike the latent nodes, width and height are written here without a
                            // number check, so a linked size input is replaced by the parameter.
                            Apply("width", "width");
                            Apply("height", "height");
                            break;
                        case "IPAdapterUnifiedLoader":
                            Apply("IP_adapter_preset", "preset");
                            break;

                        // ---------------- DEFAULT ----------------
                        default:
                            // Nodes of other types are routed by title. Prompt-titled nodes get
                            // the prompt under both text and prompt, and Apply adds whichever of
                            // the two the node lacked.
                            if (titleLower.Contains("prompt") && !titleLower.Contains("neg"))
                            {
                                Apply("positive_prompt", "text");
                                Apply("positive_prompt", "prompt");
                        
                            }
                            else if (titleLower.Contains("prompt") && titleLower.Contains("neg"))
                            {
                                Apply("negative_prompt", "text");
                                Apply("negative_prompt", "prompt");
                            }
                            else if (titleLower == "load image")
                            {
                                Apply("input_image", "image");
                            }
                            else if (titleLower == "load image 2")
                            {
                                // When Reference_image is supplied, it takes precedence over
                                // input_image_2 for the second image loader.
                                if (parameters.ContainsKey("Reference_image"))
                                    Apply("Reference_image", "image");
                                else
                                    Apply("input_image_2", "image");
                            }
                            else if (titleLower == "load controlnet model")
                            {
                                // The numbered titles, such as load controlnet model 2, let a
                                // workflow with two ControlNet chains receive separate model,
                                // strength and preprocessor parameters.
                                Apply("controlnet_model", "control_net_name");
                            }
                            else if (titleLower == "load controlnet model 2")
                            {
                                Apply("controlnet_model_2", "control_net_name");
                            }
                            else if (titleLower == "apply controlnet")
                            {
                                Apply("controlnet_strength", "strength");
                            }
                            else if (titleLower == "apply controlnet 2")
                            {
                                Apply("controlnet_strength_2", "strength");
                            }
                            else if (titleLower == "aio aux preprocessor")
                            {
                                Apply("controlnet_preprocessor", "preprocessor");
                            }
                            else if (titleLower == "aio aux preprocessor 2")
                            {
                                Apply("controlnet_preprocessor_2", "preprocessor");
                            }
                            else
                            {
                                // Fallback for untitled or unknown nodes: every parameter is
                                // written to every literal input it loosely matches; links
                                // [id, n] are left alone. One input can be overwritten by several
                                // parameters, and the last one in parameter order wins.
                                foreach (var param in parameters)
                                {
                                    // The keys are copied first because the loop assigns into dict
                                    // while going through them.
                                    foreach (var input in dict.Keys.ToList())
                                    {
                                        // Array values are skipped so that links survive. For
                                        // example, a parameter named seed overwrites a literal
                                        // noise_seed input on an untitled node.
                                        if (Match(param.Key, input) && dict[input].ValueKind != JsonValueKind.Array)
                                        {
                                            dict[input] = param.Value;
                                            debug.Add($"{param.Key} → {input} ({title})");
                                            RecordChange(title, classType, input, param.Value);
                                        }
                                    }
                                }
                            }
                            break;
                    }

                    // The rebuilt node keeps only class_type, inputs and _meta; any other property
                    // of the original node is dropped.
                    var newNode = new Dictionary<string, object>
                    {
                        ["class_type"] = classType,
                        ["inputs"] = dict
                    };
                    if (node.Value.TryGetProperty("_meta", out var metaElement))
                        newNode["_meta"] = JsonSerializer.Deserialize<object>(metaElement.GetRawText());

                    // Serialising and parsing again turns the mixed dictionary back into a
                    // JsonElement, which is the value type root holds.
                    root[node.Key] = JsonSerializer.Deserialize<JsonElement>(
                        JsonSerializer.Serialize(newNode));
                }

                DA.SetData(0, JsonSerializer.Serialize(root, new JsonSerializerOptions { WriteIndented = true }));
                DA.SetDataList(1, debug);
                DA.SetData(2, true);
                // The count is of writes, so a prompt applied to both text and prompt counts
                // twice.
                DA.SetData(3, $"Updated {debug.Count} inputs");
                DA.SetDataList(4, changedParameters);
            }
            catch (Exception ex)
            {
                // On any failure only the flag and the status change; the JSON, debug and change
                // outputs are not set.
                DA.SetData(2, false);
                DA.SetData(3, $"Error: {ex.Message}");
            }
        }

        public override Guid ComponentGuid => new Guid("4D5E6F7A-8B9C-0123-DE45-678901234004");
        protected override Bitmap Icon => Properties.Resources.TTIWorkflowEditor;
    }
}
