// Stand-in for the ComfyUI server: it runs no model and is not the real ComfyUI.
// It answers the calls DorteTor's Generate component makes (POST /prompt, GET /queue,
// GET /history, GET /view) and writes placeholder files computed from the submitted graph.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace ComfyUIStandIn
{
    /// <summary>One accepted prompt, kept as raw JSON so each response can build fresh nodes from it.</summary>
    internal sealed class Job(int number, string promptJson, string? clientId, List<string> outputs)
    {
        public readonly string Id = Guid.NewGuid().ToString();
        public readonly int Number = number;
        public readonly string PromptJson = promptJson;
        public readonly List<string> Outputs = outputs;

        /// <summary>The entry as /queue and /history show it: [number, id, prompt, extra data, output ids].</summary>
        public JsonArray Entry()
        {
            var extra = new JsonObject();
            if (clientId != null) extra["client_id"] = clientId;
            return new JsonArray(Number, Id, JsonNode.Parse(PromptJson), extra, new JsonArray(Outputs.Select(o => (JsonNode?)o).ToArray()));
        }
    }

    /// <summary>The HTTP server, the prompt queue with its single worker thread, and graph helpers.</summary>
    internal static class Program
    {
        /// <summary>Node types that produce files, and so count as outputs of a prompt.</summary>
        public static readonly HashSet<string> OutputTypes = new HashSet<string> { "SaveImage", "SaveVideo", "SaveAnimatedWEBP", "SaveGLB", "TripoSRViewer" };
        private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>
        {
            [".png"] = "image/png", [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".webp"] = "image/webp",
            [".gif"] = "image/gif", [".mp4"] = "video/mp4", [".glb"] = "model/gltf-binary", [".obj"] = "model/obj",
        };
        private static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly object gate = new object();
        private static readonly List<Job> pending = new List<Job>();
        private static readonly Dictionary<string, string> history = new Dictionary<string, string>();
        private static readonly List<string> historyOrder = new List<string>();
        private static Job? running;
        private static int nextNumber;
        private static string inputDir = "", outputDir = "";

        private static int Main(string[] args)
        {
            int port = 8188;
            string input = "input", output = "output";
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("--", StringComparison.Ordinal);
                if (arg == "--listen") { if (hasValue) i++; continue; } // always 127.0.0.1
                if (!new[] { "--port", "--input", "--input-directory", "--output", "--output-directory" }.Contains(arg))
                { Console.Error.WriteLine($"Unknown argument {arg}"); return 2; }
                if (!hasValue) { Console.Error.WriteLine($"{arg} needs a value"); return 2; }
                if (arg == "--port") port = int.Parse(args[++i]);
                else if (arg.StartsWith("--input", StringComparison.Ordinal)) input = args[++i];
                else output = args[++i];
            }
            inputDir = Path.GetFullPath(input);
            outputDir = Path.GetFullPath(output);
            Directory.CreateDirectory(inputDir);
            Directory.CreateDirectory(outputDir);

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Prefixes.Add($"http://localhost:{port}/"); // same socket; Mono matches prefixes by the Host header
            listener.Start();
            new Thread(Worker) { IsBackground = true, Name = "queue" }.Start();
            Console.WriteLine($"ComfyUI stand-in listening on http://127.0.0.1:{port}");
            Console.Out.Flush();
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        /// <summary>Routes one request; any failure becomes a 500 JSON answer.</summary>
        private static void Handle(HttpListenerContext ctx)
        {
            try
            {
                string method = ctx.Request.HttpMethod, path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
                if (method == "POST" && path == "/prompt") PostPrompt(ctx);
                else if (method == "GET" && path == "/queue") Reply(ctx, 200, QueueJson());
                else if (method == "GET" && path == "/history") Reply(ctx, 200, HistoryJson(null));
                else if (method == "GET" && path.StartsWith("/history/", StringComparison.Ordinal))
                    Reply(ctx, 200, HistoryJson(Uri.UnescapeDataString(path.Substring("/history/".Length))));
                else if (method == "GET" && path == "/view") View(ctx);
                else Reply(ctx, 404, new JsonObject { ["error"] = $"Not found: {method} {path}" });
            }
            catch (Exception ex)
            {
                try { Reply(ctx, 500, new JsonObject { ["error"] = ex.Message }); } catch { }
            }
        }

        /// <summary>Validates the graph, then queues it or answers 400 with the faults.</summary>
        private static void PostPrompt(HttpListenerContext ctx)
        {
            using var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
            JsonNode? root;
            try { root = JsonNode.Parse(reader.ReadToEnd()); }
            catch (JsonException ex) { Reply(ctx, 400, ErrorBody("invalid_prompt", "Invalid JSON", ex.Message)); return; }
            if (!(root is JsonObject request) || !(request["prompt"] is JsonObject prompt))
            {
                Reply(ctx, 400, ErrorBody("invalid_prompt", "No prompt provided", "\"prompt\" must be an object of nodes"));
                return;
            }

            var nodeErrors = Validate(prompt, out var outputs);
            if (nodeErrors.Count > 0)
            {
                string details = string.Join("; ", nodeErrors.Select(e =>
                    $"{e.Key}: " + string.Join(", ", e.Value!["errors"]!.AsArray().Select(x => Str(x!["message"])))));
                Reply(ctx, 400, ErrorBody("prompt_outputs_failed_validation", "Prompt outputs failed validation", details, nodeErrors));
            }
            else if (outputs.Count == 0)
            {
                Reply(ctx, 400, ErrorBody("prompt_no_outputs", "Prompt has no outputs", "The graph needs one of: " + string.Join(", ", OutputTypes)));
            }
            else
            {
                Job job;
                lock (gate)
                {
                    pending.Add(job = new Job(nextNumber++, prompt.ToJsonString(), Str(request["client_id"]), outputs));
                    Monitor.Pulse(gate);
                }
                Reply(ctx, 200, new JsonObject { ["prompt_id"] = job.Id, ["number"] = job.Number, ["node_errors"] = new JsonObject() });
            }
        }

        /// <summary>
        /// Checks every node: an object with a string class_type and an inputs object, links that
        /// name nodes of the graph, and LoadImage files that exist. Collects the output node ids.
        /// </summary>
        private static JsonObject Validate(JsonObject prompt, out List<string> outputs)
        {
            var nodeErrors = new JsonObject();
            outputs = new List<string>();
            foreach (var pair in prompt)
            {
                var errors = new JsonArray();
                void Add(string type, string message, string details) =>
                    errors.Add(new JsonObject { ["type"] = type, ["message"] = message, ["details"] = details, ["extra_info"] = new JsonObject() });

                var node = pair.Value as JsonObject;
                string? classType = Str(node?["class_type"]);
                var inputs = Inputs(node);
                if (node == null) Add("invalid_node", "Node is not an object", $"Node {pair.Key}");
                else if (classType == null) Add("missing_class_type", "Node has no class_type", $"Node {pair.Key} needs a string class_type");
                if (node != null && inputs == null) Add("missing_inputs", "Node has no inputs", $"Node {pair.Key} needs an inputs object");
                foreach (var input in inputs ?? new JsonObject())
                {
                    if (IsLink(input.Value, out string from) && !prompt.ContainsKey(from))
                        Add("bad_linked_input", $"Bad linked input: {input.Key}", $"Input '{input.Key}' link {input.Value!.ToJsonString()} names missing node {from}");
                }
                if (classType == "LoadImage" && inputs != null)
                {
                    var image = inputs["image"];
                    string name = Str(image) ?? image?.ToJsonString() ?? "";
                    if (image == null) Add("required_input_missing", "Required input is missing: image", "image");
                    else if (Str(image) == null || ResolveInput(name) == null) Add("custom_validation_failed", $"Invalid image file: {name}", $"image: {name}");
                }

                if (errors.Count > 0)
                    nodeErrors[pair.Key] = new JsonObject { ["errors"] = errors, ["dependent_outputs"] = new JsonArray(), ["class_type"] = classType ?? "" };
                else if (classType != null && OutputTypes.Contains(classType))
                    outputs.Add(pair.Key);
            }
            return nodeErrors;
        }

        /// <summary>
        /// An input image as an absolute path, or as a name inside the input folder (an annotation
        /// like " [input]" is dropped). Null when the file does not exist or escapes the folder.
        /// </summary>
        public static string? ResolveInput(string name)
        {
            if (name.EndsWith(" [input]", StringComparison.Ordinal)) name = name.Substring(0, name.Length - 8);
            if (name.Length == 0) return null;
            if (Path.IsPathRooted(name)) return File.Exists(name) ? name : null;
            string full = Path.GetFullPath(Path.Combine(inputDir, name));
            return Inside(inputDir, full) && File.Exists(full) ? full : null;
        }

        /// <summary>Runs queued prompts one at a time, for ever.</summary>
        private static void Worker()
        {
            while (true)
            {
                Job job;
                lock (gate)
                {
                    while (pending.Count == 0) Monitor.Wait(gate);
                    running = job = pending[0];
                    pending.RemoveAt(0);
                }
                Thread.Sleep(200); // lets /queue show the prompt running
                string entry = Execute(job).ToJsonString();
                lock (gate)
                {
                    history[job.Id] = entry;
                    historyOrder.Add(job.Id);
                    running = null;
                }
            }
        }

        /// <summary>Writes one file per output node and builds the history entry.</summary>
        private static JsonObject Execute(Job job)
        {
            var prompt = JsonNode.Parse(job.PromptJson)!.AsObject();
            var outputs = new JsonObject();
            var messages = new JsonArray();
            foreach (string id in job.Outputs)
            {
                try
                {
                    string file = Render.Write(prompt, id, outputDir, out string subfolder);
                    var image = new JsonObject { ["filename"] = file, ["subfolder"] = subfolder, ["type"] = "output" };
                    outputs[id] = new JsonObject { ["images"] = new JsonArray(image) };
                }
                catch (Exception ex)
                {
                    var details = new JsonObject { ["prompt_id"] = job.Id, ["node_id"] = id, ["exception_message"] = ex.Message };
                    messages.Add(new JsonArray("execution_error", details));
                    Console.Error.WriteLine($"Prompt {job.Id} node {id}: {ex}");
                }
            }
            bool ok = messages.Count == 0;
            var status = new JsonObject { ["status_str"] = ok ? "success" : "error", ["completed"] = ok, ["messages"] = messages };
            return new JsonObject { ["prompt"] = job.Entry(), ["outputs"] = outputs, ["status"] = status };
        }

        /// <summary>The running and pending prompts as they stand.</summary>
        private static JsonObject QueueJson()
        {
            lock (gate)
            {
                var run = running == null ? new JsonArray() : new JsonArray(running.Entry());
                return new JsonObject { ["queue_running"] = run, ["queue_pending"] = new JsonArray(pending.Select(j => (JsonNode?)j.Entry()).ToArray()) };
            }
        }

        /// <summary>All finished prompts, or just one ({} until it is done).</summary>
        private static JsonObject HistoryJson(string? id)
        {
            var result = new JsonObject();
            lock (gate)
            {
                foreach (string key in historyOrder.Where(k => id == null || k == id)) result[key] = JsonNode.Parse(history[key]);
            }
            return result;
        }

        /// <summary>Serves a file of the output or input folder; refuses paths that leave it.</summary>
        private static void View(HttpListenerContext ctx)
        {
            var query = ctx.Request.QueryString;
            string name = query["filename"] ?? "", sub = query["subfolder"] ?? "", type = query["type"] ?? "output";
            string? root = type == "input" ? inputDir : type == "output" || type == "" ? outputDir : null;
            string full = root == null ? "" : Path.GetFullPath(Path.Combine(root, sub, name));
            if (root == null) Reply(ctx, 404, new JsonObject { ["error"] = $"Unknown type {type}" });
            else if (name.Length == 0 || Path.IsPathRooted(name) || Path.IsPathRooted(sub) || !Inside(root, full))
                Reply(ctx, 403, new JsonObject { ["error"] = "Path outside the folder" });
            else if (!File.Exists(full)) Reply(ctx, 404, new JsonObject { ["error"] = $"No such file: {name}" });
            else
            {
                ContentTypes.TryGetValue(Path.GetExtension(full).ToLowerInvariant(), out string? contentType);
                Send(ctx, 200, contentType ?? "application/octet-stream", File.ReadAllBytes(full));
            }
        }

        /// <summary>An error body shaped like ComfyUI's answer to a rejected prompt.</summary>
        private static JsonObject ErrorBody(string type, string message, string details, JsonObject? nodeErrors = null) => new JsonObject
        {
            ["error"] = new JsonObject { ["type"] = type, ["message"] = message, ["details"] = details, ["extra_info"] = new JsonObject() },
            ["node_errors"] = nodeErrors ?? new JsonObject(),
        };

        private static void Reply(HttpListenerContext ctx, int status, JsonNode body) =>
            Send(ctx, status, "application/json", Encoding.UTF8.GetBytes(body.ToJsonString(JsonOut)));

        private static void Send(HttpListenerContext ctx, int status, string contentType, byte[] bytes)
        {
            var response = ctx.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        /// <summary>The value as a string, or null when it is not a JSON string.</summary>
        public static string? Str(JsonNode? node) =>
            node is JsonValue v && v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : null;

        /// <summary>True when the value is a JSON integer that fits a long.</summary>
        public static bool TryInt(JsonNode? node, out long value)
        {
            value = 0;
            return node is JsonValue v && v.GetValueKind() == JsonValueKind.Number && v.TryGetValue(out value);
        }

        /// <summary>True when the value is a link: an array of exactly [string node id, integer index].</summary>
        public static bool IsLink(JsonNode? node, out string from)
        {
            from = node is JsonArray a && a.Count == 2 && TryInt(a[1], out _) ? Str(a[0]) ?? "" : "";
            return from.Length > 0;
        }

        /// <summary>The inputs object of a node, or null.</summary>
        public static JsonObject? Inputs(JsonNode? node) => node is JsonObject o ? o["inputs"] as JsonObject : null;

        /// <summary>True when the full path lies inside the folder (not the folder itself).</summary>
        public static bool Inside(string folder, string fullPath) =>
            fullPath.StartsWith(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal);
    }
}
