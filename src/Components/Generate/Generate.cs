/*
 * Runs a ComfyUI workflow from Grasshopper. SolveInstance reads the server URL, workflow JSON, Run
 * toggle and timeout, then uses a key and the toggle's previous value to choose between starting a
 * run and replaying the stored result. A run leaves the solver thread through Task.Run and goes
 * into ExecuteWorkflow, which rewrites sampler seeds, posts the workflow to /prompt, polls
 * /history and /queue until the prompt finishes, then fetches each reported image through /view
 * into a temp folder. The result comes back on the Rhino UI thread, is stored in lastResult, and a
 * new solve is scheduled so the outputs show it. The fields isExecuting, lastExecuteState,
 * lastExecutionKey, lastResult and runCount are shared between each solve and that UI-thread
 * callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Grasshopper.Kernel;

namespace DorteTor.Components.Generate
{
    /// <summary>
    /// A run that is still in flight when a newer one is dispatched keeps polling and downloading
    /// to the end, but its result is discarded by the runCount check in the callback.
    /// </summary>
    public class Generate : GH_Component
    {
        // Shared HTTP client for all requests
        private static readonly HttpClient httpClient = new HttpClient()
        {
            Timeout = TimeSpan.FromMinutes(30) // Long timeout for generation
        };
        
        // State
        private ExecutionResult? lastResult;
        /// <summary>
        /// Set when a run is dispatched and cleared only by the callback of the latest run. A
        /// superseded run's callback returns before reaching the line that clears it, because the
        /// newer run is still going.
        /// </summary>
        private bool isExecuting = false;
        /// <summary>
        /// Holds the Run value from the previous solve. Comparing it with the current value detects
        /// the toggle switching on, which starts a run even when the key has not changed.
        /// </summary>
        private bool lastExecuteState = false;
        /// <summary>
        /// Holds the key of the last dispatched run. It starts empty, so the first solve with Run
        /// true never matches it.
        /// </summary>
        private string lastExecutionKey = "";
        /// <summary>
        /// Counts submitted runs. Only the latest run reports back; one still in flight when a
        /// newer one starts is dropped when it finishes.
        /// </summary>
        private int runCount = 0;
        
        // Cache
        private class ExecutionResult
        {
            /// <summary>
            /// After ExecuteWorkflow returns, Status is "Completed", "Error" or "Timeout". The
            /// replay branch in SolveInstance tests for exactly these three strings.
            /// </summary>
            public string Status { get; set; } = "";
            public string PromptId { get; set; } = "";
            /// <summary>
            /// These are paths to local files in the temp folder, not server URLs.
            /// </summary>
            public List<string> OutputImages { get; set; } = new List<string>();
            public string Log { get; set; } = "";
            /// <summary>
            /// Ranges from 0 to 1. Values set during polling reach only the log, because the result
            /// object is published only when the run ends.
            /// </summary>
            public double Progress { get; set; } = 0.0;
        }

        public Generate()
          : base("Generate Media", "Generate",
              "Run ComfyUI workflow with parameters",
              "DorteTor", "Generate")
        {
        }

        #region --- SETTINGS ---

        /// <summary>
        /// Inputs get indices 0 to 3 in this order (URL, workflow, Run, timeout), and SolveInstance
        /// reads them by those indices.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Server URL", "URL",
                "ComfyUI server URL. Default: http://127.0.0.1:8188",
                GH_ParamAccess.item, "http://127.0.0.1:8188");
            
            p.AddTextParameter("Workflow JSON", "Workflow",
                "ComfyUI workflow JSON",
                GH_ParamAccess.item);
            
            p.AddBooleanParameter("Generate", "Run",
                "Generate Media",
                GH_ParamAccess.item, false);
            
            p.AddIntegerParameter("Timeout", "Timeout",
                "Timeout in minutes",
                GH_ParamAccess.item, 10);
                
            // Run defaults to false, so leaving it unconnected keeps the component in its idle
            // branch.
            p[2].Optional = true;
        }

        /// <summary>
        /// Outputs get indices 0 to 4 in this order, which is the order WriteOutputs sets them.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddTextParameter("Status", "Status",
                "Execution status",
                GH_ParamAccess.item);
            
            p.AddTextParameter("Prompt ID", "ID",
                "Generated prompt ID",
                GH_ParamAccess.item);
            
            p.AddTextParameter("Output Media", "Media",
                "Paths to generated media",
                GH_ParamAccess.list);
            
            p.AddTextParameter("Execution Log", "Log",
                "Detailed execution log",
                GH_ParamAccess.item);
                
            p.AddNumberParameter("Progress", "Progress",
                "Execution progress (0-1)",
                GH_ParamAccess.item);
        }

        #endregion

        /// <summary>
        /// The checks run in a fixed order: Run off, then echo while running, then replay of a
        /// finished result, and only after that a new dispatch. Each earlier branch returns, so the
        /// solve that a finishing run schedules never starts another run.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess da)
        {
            string serverUrl = "";
            string workflowJson = "";
            bool execute = false;
            int timeoutMinutes = 10;

            da.GetData(0, ref serverUrl);
            // Without workflow text the solve returns before setting any output.
            if (!da.GetData(1, ref workflowJson))
            {
                return;
            }
            da.GetData(2, ref execute);
            // A negative timeout makes the CancellationTokenSource constructor in ExecuteWorkflow
            // throw outside its try block, so the Task.Run catch reports it as an Error result
            // with the text "Execution failed".
            da.GetData(3, ref timeoutMinutes);

            // Changing the URL, the workflow text or the timeout gives a new key. A new key while
            // Run is still true starts a new run.
            string key = $"{serverUrl}_{workflowJson.GetHashCode()}_{timeoutMinutes}";
            // stateChanged must be computed before lastExecuteState is overwritten on the next
            // line; in the other order it would always be false.
            bool stateChanged = (execute != lastExecuteState);
            lastExecuteState = execute;

            // Switching Run off does not cancel a run in flight. Its result still arrives, and
            // this branch shows it on the solve that the run's callback schedules.
            if (!execute)
            {
                if(lastResult != null)
                {
                    WriteOutputs(da, lastResult.Status, lastResult.PromptId, lastResult.OutputImages, lastResult.Log, lastResult.Progress);
                }
                else
                {
                    WriteOutputs(da, "Ready", "", new List<string>(), "Waiting for execution trigger", 0.0);
                }
                return;
            }

            // Example: Run switches from false to true with an unchanged workflow, so stateChanged
            // is true and a run starts. When that run's callback triggers a new solve with Run
            // still true, stateChanged is false and the key matches, so the run is not repeated.
            bool shouldExecute = stateChanged || (key != lastExecutionKey);
            
            // While a run is pending, lastResult is null because it was cleared at dispatch, so
            // this branch normally shows the placeholder with progress 0.1.
            if (isExecuting && !shouldExecute)
            {
                if (lastResult != null)
                {
                    WriteOutputs(da, lastResult.Status, lastResult.PromptId, lastResult.OutputImages, 
                        lastResult.Log, lastResult.Progress);
                }
                else
                {
                    WriteOutputs(da, "Executing...", "", new List<string>(), 
                        "Execution in progress...", 0.1);
                }
                return;
            }

            // Reached on the solve that a finished run schedules. All three terminal statuses
            // count, so a failed or timed-out run is not retried until the key changes or Run is
            // switched off and on again.
            if (!isExecuting && lastResult != null && !shouldExecute)
            {
                if (lastResult.Status == "Completed" || lastResult.Status == "Error" || lastResult.Status == "Timeout")
                {
                    WriteOutputs(da, lastResult.Status, lastResult.PromptId, lastResult.OutputImages, 
                        lastResult.Log, lastResult.Progress);
                    return;
                }
            }

            // These fields must be set before Task.Run. Any solve triggered while the task
            // runs then takes the echo branch above, and the stale result is not shown as current.
            isExecuting = true;
            lastExecutionKey = key;
            lastResult = null;
            // run captures this dispatch's number. The callback compares it with runCount to tell
            // whether a later dispatch has superseded this one.
            int run = ++runCount;

            // Start execution
            Task.Run(async () =>
            {
                ExecutionResult? result = null;
                try
                {
                    // serverUrl, workflowJson and timeoutMinutes are locals of this solve captured
                    // by the lambda, so later solves cannot change the values this run uses.
                    result = await ExecuteWorkflow(serverUrl, workflowJson, timeoutMinutes)
                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Only exceptions that escape ExecuteWorkflow's own handlers land here, such
                    // as a throw from the timeout constructor. They become an Error result with an
                    // empty media list.
                    result = new ExecutionResult
                    {
                        Status = "Error",
                        PromptId = "",
                        OutputImages = new List<string>(),
                        Log = $"Execution failed: {ex.Message}",
                        Progress = 0.0
                    };
                }
                finally
                {
                    // Update component display
                    Rhino.RhinoApp.InvokeOnUiThread(() =>
                    {
                        // A newer run has started since this one: its result is not shown.
                        if (run != runCount)
                            return;
                        // Set on the UI thread, just before ExpireSolution(true) schedules a
                        // new solve. That solve sees isExecuting false and the same key, so it
                        // lands in the replay branch and shows lastResult.
                        lastResult = result;
                        isExecuting = false;
                        ExpireSolution(true);
                    });
                }
            });

            // Show initial state
            WriteOutputs(da, "Starting...", "", new List<string>(), 
                "Initializing workflow execution...", 0.0);
                
            // lastResult was nulled just above and is set again only on the UI thread, so this
            // only overwrites "Starting..." if the run has already reported back.
            if (lastResult != null)
            {
                WriteOutputs(da, lastResult.Status, lastResult.PromptId, lastResult.OutputImages, 
                    lastResult.Log, lastResult.Progress);
            }
        }

        /// <summary>
        /// WriteOutputs sets all five outputs on every call, so every branch of SolveInstance fills
        /// the whole output set.
        /// </summary>
        private void WriteOutputs(IGH_DataAccess da, string status, string promptId, 
            List<string> images, string log, double progress)
        {
            da.SetData(0, status);
            da.SetData(1, promptId);
            // A null list is replaced with an empty one, so SetDataList always receives a list.
            da.SetDataList(2, images ?? new List<string>());
            da.SetData(3, log);
            da.SetData(4, progress);
        }

        /// <summary>
        /// The try block covers parsing, seeding, submit, polling and download. Any
        /// OperationCanceledException, whether from the token, the HttpClient timeout or the
        /// polling loop, becomes Timeout, and any other exception becomes Error. Every path sets
        /// Status and Log before the method returns.
        /// </summary>
        private async Task<ExecutionResult> ExecuteWorkflow(string serverUrl, string workflowJson, int timeoutMinutes)
        {
            var result = new ExecutionResult();
            var log = new System.Text.StringBuilder();
            
            // One token is shared by the submit, every poll and every download, so the timeout
            // input limits the whole run. The client's 30-minute Timeout applies separately to
            // each request.
            using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromMinutes(timeoutMinutes));
            
            try
            {
                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, WriteIndented = true };
                
                // The workflow must be a JSON object keyed by node id. An array or other value
                // type makes Deserialize throw, and a JSON null gives null, which is rejected just
                // below; both end up as Error.
                var workflowObj = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(workflowJson, options);
                if (workflowObj == null)
                    throw new Exception("Invalid workflow JSON");

                // Runs before serialization so the rewritten seeds are what ComfyUI receives. Its
                // failures are only logged and never stop the submit.
                EnsureUniqueExecution(workflowObj, log); // Ensure unique execution

                // A new client_id is generated for each run.
                string clientId = Guid.NewGuid().ToString();
                
                // Submit workflow
                var submitPayload = new Dictionary<string, object>
                {
                    ["prompt"] = workflowObj,
                    ["client_id"] = clientId,
                    ["bypass_validation"] = true
                };
                
                // WriteIndented affects only the posted text, and PropertyNameCaseInsensitive has
                // no effect when writing.
                var content = new StringContent(JsonSerializer.Serialize(submitPayload, options), System.Text.Encoding.UTF8, "application/json");
                
                log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Submitting workflow to ComfyUI...");
                
                // TrimEnd prevents a double slash when the URL input ends with '/'.
                using var submitResponse = await httpClient.PostAsync($"{serverUrl.TrimEnd('/')}/prompt", content, cts.Token).ConfigureAwait(false);
                
                if (!submitResponse.IsSuccessStatusCode)
                {
                    // The response body goes into the exception message so the server's reason
                    // appears in the log.
                    var error = await submitResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new Exception($"Submit failed: {submitResponse.StatusCode} - {error}");
                }

                var submitResult = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(await submitResponse.Content.ReadAsStringAsync().ConfigureAwait(false), options) ?? new Dictionary<string, JsonElement>();
                // prompt_id is looked up by exact key. A non-string value makes GetString throw,
                // which ends in the Error catch.
                result.PromptId = submitResult.TryGetValue("prompt_id", out var pidEl) ? pidEl.GetString() ?? "" : "";
                
                if (string.IsNullOrWhiteSpace(result.PromptId))
                    throw new Exception("Missing prompt_id in response");
                
                log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Workflow queued with ID: {result.PromptId}");
                // 0.1 marks the prompt as queued, and MonitorProgress only ever raises the value
                // from here.
                result.Progress = 0.1;

                // Monitor execution
                await MonitorProgress(serverUrl, result.PromptId, result, log, cts.Token).ConfigureAwait(false);
                
                // Get execution results
                result.OutputImages = await DownloadOutputs(serverUrl, result.PromptId, log, cts.Token).ConfigureAwait(false);
                
                // Reached only if monitoring returned normally. DownloadOutputs swallows its own
                // non-cancel errors, so a run can be Completed with zero images.
                result.Status = "Completed";
                result.Progress = 1.0;
                log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Execution completed successfully. Generated {result.OutputImages.Count} images.");
            }
            catch (OperationCanceledException)
            {
                // Any partly gathered paths are lost, because OutputImages is assigned only after
                // DownloadOutputs returns.
                result.Status = "Timeout";
                log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Execution timed out after {timeoutMinutes} minutes");
                result.Progress = 0.0;
            }
            catch (Exception ex)
            {
                result.Status = "Error";
                log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Error: {ex.Message}");
                if (ex.InnerException != null)
                    log.AppendLine($"Inner exception: {ex.InnerException.Message}");
                result.Progress = 0.0;
            }
            
            result.Log = log.ToString();
            return result;
        }

        /// <summary>
        /// Only KSampler, KSamplerAdvanced and SamplerCustom get a seed forced in, under the input
        /// each reads: seed on KSampler, noise_seed on the other two. Nodes whose type
        /// contains "Noise" are changed only if they already have a seed or noise_seed input.
        /// </summary>
        private void EnsureUniqueExecution(Dictionary<string, JsonElement> workflow, System.Text.StringBuilder log)
        {
            // Any failure is logged as a warning, and the workflow is posted with whichever nodes
            // were already rewritten.
            try
            {
                var random = new Random();
                var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                
                // Find ANY sampling nodes that might be using fixed seeds
                foreach (var key in workflow.Keys.ToList())
                {
                    // The loop walks a copy of the keys (ToList) because workflow[key] is
                    // reassigned inside it, which would otherwise invalidate enumeration of the
                    // dictionary.
                    var node = workflow[key];
                    // Entries that are not JSON objects, or that lack class_type, are left
                    // untouched.
                    if (node.ValueKind == JsonValueKind.Object && node.TryGetProperty("class_type", out var classType))
                    {
                        var type = classType.GetString() ?? "";
                        
                        // Set unique seed for ANY sampling node
                        if (type == "KSampler" || type == "KSamplerAdvanced" || type == "SamplerCustom")
                        {
                            if (node.TryGetProperty("inputs", out var inputs) && inputs.ValueKind == JsonValueKind.Object)
                            {
                                // Values deserialized as object come back as boxed JsonElement, so
                                // serializing them again writes their original JSON unchanged.
                                var inputsDict = JsonSerializer.Deserialize<Dictionary<string, object>>(inputs.GetRawText()) ?? new Dictionary<string, object>();
                                
                                // Always set a unique seed to ensure re-execution
                                int uniqueSeed = (int)((timestamp + random.Next(1000, 9999)) % int.MaxValue);
                                // The seed is (Unix milliseconds + a random 1000..9998) mod
                                // int.MaxValue, so it fits in an int and is never negative.
                                // Example: 4,294,967,300 + 1000 = 4,294,968,300, and subtracting 2
                                // × 2,147,483,647 leaves 1006.
                                inputsDict[type == "KSampler" ? "seed" : "noise_seed"] = uniqueSeed;
                                
                                log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Set unique seed {uniqueSeed} for {type} node {key}");
                                
                                // Update the node with new inputs
                                var updatedNode = new Dictionary<string, object>();
                                // JsonElement is read-only, so the node is rebuilt as a dictionary
                                // of its properties, given the new inputs, and round-tripped
                                // through JSON into a fresh JsonElement.
                                foreach (var prop in node.EnumerateObject())
                                {
                                    updatedNode[prop.Name] = JsonSerializer.Deserialize<object>(prop.Value.GetRawText());
                                }
                                updatedNode["inputs"] = inputsDict;
                                // The new element replaces the entry in workflow, which is the
                                // object ExecuteWorkflow serializes later.
                                workflow[key] = JsonSerializer.Deserialize<JsonElement>(JsonSerializer.Serialize(updatedNode));
                            }
                        }
                        // Also set seeds for noise nodes that have seed parameters
                        else if (type.Contains("Noise", StringComparison.OrdinalIgnoreCase))
                        {
                            // The Contains check ignores case, so any class_type containing
                            // "noise" comes here unless it is one of the three sampler types
                            // handled above.
                            if (node.TryGetProperty("inputs", out var inputs) && inputs.ValueKind == JsonValueKind.Object)
                            {
                                var inputsDict = JsonSerializer.Deserialize<Dictionary<string, object>>(inputs.GetRawText()) ?? new Dictionary<string, object>();
                                
                                // RandomNoise, which feeds SamplerCustomAdvanced, names it noise_seed.
                                string seedKey = inputsDict.ContainsKey("noise_seed") ? "noise_seed" : "seed";
                                // Nodes with neither key are skipped, so no seed input is ever
                                // added to a noise node that does not already have one.
                                if (inputsDict.ContainsKey(seedKey))
                                {
                                    // Uses the same formula with a separate random draw, so two
                                    // nodes in one run usually get different seeds.
                                    int uniqueSeed = (int)((timestamp + random.Next(1000, 9999)) % int.MaxValue);
                                    inputsDict[seedKey] = uniqueSeed;
                                    
                                    log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Set unique seed {uniqueSeed} for {type} node {key}");
                                    
                                    var updatedNode = new Dictionary<string, object>();
                                    foreach (var prop in node.EnumerateObject())
                                    {
                                        updatedNode[prop.Name] = JsonSerializer.Deserialize<object>(prop.Value.GetRawText());
                                    }
                                    updatedNode["inputs"] = inputsDict;
                                    workflow[key] = JsonSerializer.Deserialize<JsonElement>(JsonSerializer.Serialize(updatedNode));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Warning: Failed to ensure unique execution: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns normally only when /history lists the prompt id. Every other path keeps looping
        /// until the token is cancelled, then throws OperationCanceledException, which
        /// ExecuteWorkflow reports as Timeout.
        /// </summary>
        private async Task MonitorProgress(string serverUrl, string promptId, ExecutionResult result, System.Text.StringBuilder log, System.Threading.CancellationToken token)
        {
            // start marks when polling began, not when the server began running the prompt.
            var start = DateTime.UtcNow;
            
            log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Starting progress monitoring for prompt {promptId}");
            
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Check history to see if execution completed
                    using var historyResp = await httpClient.GetAsync(
                            $"{serverUrl.TrimEnd('/')}/history/{promptId}", token)
                        .ConfigureAwait(false);
                        
                    if (historyResp.IsSuccessStatusCode)
                    {
                        var historyJson = await historyResp.Content
                            .ReadAsStringAsync()
                            .ConfigureAwait(false);
                            
                        var history = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(historyJson, 
                            new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                        
                        // A successful response without the prompt id means the prompt has not
                        // finished, so the code goes on to the queue check.
                        if (history != null && history.ContainsKey(promptId))
                        {
                            log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Found completed execution in history");
                            result.Progress = 1.0;
                            return;
                        }
                    }

                    // Check queue status for progress updates
                    using var queueResp = await httpClient.GetAsync(
                            $"{serverUrl.TrimEnd('/')}/queue", token)
                        .ConfigureAwait(false);
                        
                    if (queueResp.IsSuccessStatusCode)
                    {
                        var queueJson = await queueResp.Content
                            .ReadAsStringAsync()
                            .ConfigureAwait(false);
                            
                        var queueResult = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(queueJson,
                            new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                        
                        // Check if prompt_id still exists in the queue
                        bool foundInQueue = false;
                        bool running = false;

                        if (queueResult != null)
                        {
                            if (queueResult.TryGetValue("queue_running", out var runningQueue) && runningQueue.ValueKind == JsonValueKind.Array)
                            {
                                foreach (var item in runningQueue.EnumerateArray())
                                {
                                    // Each queue entry is read as an array whose second element is
                                    // the prompt id. GetString on a non-string element throws, and
                                    // the general catch below logs it and retries.
                                    if (item.ValueKind == JsonValueKind.Array && item.GetArrayLength() >= 2)
                                    {
                                        // prompt_id is the second element
                                        var itemPromptId = item[1].GetString();
                                        if (itemPromptId == promptId)
                                        {
                                            foundInQueue = true;
                                            running = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // The pending list is searched only when the prompt was not found
                            // running.
                            if (!foundInQueue && queueResult.TryGetValue("queue_pending", out var pendingQueue) && pendingQueue.ValueKind == JsonValueKind.Array)
                            {
                                foreach (var item in pendingQueue.EnumerateArray())
                                {
                                    if (item.ValueKind == JsonValueKind.Array && item.GetArrayLength() >= 2)
                                    {
                                        // prompt_id is the second element
                                        var itemPromptId = item[1].GetString();
                                        if (itemPromptId == promptId)
                                        {
                                            foundInQueue = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // The prompt is in neither queue but not yet in history, so the loop
                        // re-checks history after a second. A prompt id the server never knew
                        // keeps looping here until the timeout.
                        if (!foundInQueue)
                        {
                            log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Prompt no longer in queue, checking history again...");
                            // The execution just finished, wait a sec and loop again to check history
                            await Task.Delay(1000, token).ConfigureAwait(false);
                            continue;
                        }
                        
                        if (running)
                        {
                            // Update progress based on elapsed time
                            double elapsed = (DateTime.UtcNow - start).TotalSeconds;
                            // Grows with the logarithm of elapsed seconds and is never lowered.
                            // For example, 9 s gives 0.1 + 0.2 × log10(10) = 0.3, 99 s gives 0.5,
                            // and the 0.95 cap is reached after about 17,800 s.
                            result.Progress = Math.Max(result.Progress, Math.Min(0.95, 0.1 + (Math.Log10(1 + elapsed) * 0.2)));
                            log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Execution running... Progress: {result.Progress:P1}");
                        }
                        else
                        {
                            // Pending prompts get at least 0.15, just above the 0.1 set when the
                            // prompt was queued.
                            result.Progress = Math.Max(result.Progress, 0.15);
                            log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Execution queued... Progress: {result.Progress:P1}");
                        }
                    }

                    // This two-second wait runs when the prompt is still queued or when either
                    // request returned a failure status.
                    await Task.Delay(2000, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is rethrown so it ends the loop instead of being logged as a
                    // check error.
                    throw;
                }
                catch (Exception ex)
                {
                    log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Progress check error: {ex.Message}");
                    // Other errors, including malformed JSON or network failures, are logged and
                    // retried after three seconds. This wait also honours the token.
                    await Task.Delay(3000, token).ConfigureAwait(false);
                }
            }
            
            // Reached when the loop condition sees cancellation without any call having thrown.
            throw new OperationCanceledException("Workflow execution timeout");
        }

        /// <summary>
        /// Fetches history once more and downloads every entry in each node's "images" array;
        /// outputs under other keys are not collected. Any non-cancel error returns the paths
        /// gathered up to that point.
        /// </summary>
        private async Task<List<string>> DownloadOutputs(string serverUrl, string promptId, 
            System.Text.StringBuilder log, System.Threading.CancellationToken token)
        {
            var outputPaths = new List<string>();
            
            try
            {
                log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Downloading outputs for prompt {promptId}");
                
                using var resp = await httpClient.GetAsync(
                        $"{serverUrl.TrimEnd('/')}/history/{promptId}", token)
                    .ConfigureAwait(false);

                // A failed history read returns an empty list instead of throwing, so the run can
                // still end as Completed.
                if (!resp.IsSuccessStatusCode)
                {
                    log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Failed to get history: {resp.StatusCode}");
                    return outputPaths;
                }

                var historyJson = await resp.Content
                    .ReadAsStringAsync()
                    .ConfigureAwait(false);
                    
                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var historyDict = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(historyJson, options);
                
                if (historyDict == null || !historyDict.TryGetValue(promptId, out var outputsEntry))
                {
                    log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Prompt {promptId} not found in history");
                    return outputPaths;
                }

                // TryGetProperty throws if the history entry is not an object, and the general
                // catch below turns that into a logged error.
                if (!outputsEntry.TryGetProperty("outputs", out var outputsJson))
                {
                    log.AppendLine($"[{DateTime.Now:HH:mm:ss}] No outputs found for prompt {promptId}");
                    return outputPaths;
                }

                var outputsDict = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(outputsJson.GetRawText(), options);
                if (outputsDict == null)
                {
                    log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Failed to deserialize outputs");
                    return outputPaths;
                }

                // Look for image outputs
                foreach (var item in outputsDict)
                {
                    var outputData = item.Value;
                    
                    if (outputData.ValueKind == JsonValueKind.Object && 
                        outputData.TryGetProperty("images", out var imagesArray) &&
                        imagesArray.ValueKind == JsonValueKind.Array)
                    {
                        foreach (var image in imagesArray.EnumerateArray())
                        {
                            if (image.ValueKind == JsonValueKind.Object)
                            {
                                // A missing or null filename, subfolder or type falls back to an
                                // empty string. Only the filename must be non-blank for a download
                                // to be tried.
                                var filename = image.TryGetProperty("filename", out var fnEl) ? fnEl.GetString() ?? "" : "";
                                var subfolder = image.TryGetProperty("subfolder", out var sfEl) ? sfEl.GetString() ?? "" : "";
                                var type = image.TryGetProperty("type", out var typeEl) ? typeEl.GetString() ?? "" : "";

                                if (!string.IsNullOrWhiteSpace(filename))
                                {
                                    // Construct download URL
                                    var downloadUrl = $"{serverUrl.TrimEnd('/')}/view?" +
                                                    $"filename={Uri.EscapeDataString(filename)}&" +
                                                    $"subfolder={Uri.EscapeDataString(subfolder)}&" +
                                                    $"type={Uri.EscapeDataString(type)}";

                                    // Each query value was escaped with Uri.EscapeDataString, so
                                    // spaces or '&' in a name do not split the query.
                                    using var imageResp = await httpClient.GetAsync(downloadUrl, token)
                                        .ConfigureAwait(false);
                                        
                                    // A failed image download is logged and skipped, and the
                                    // remaining images are still fetched.
                                    if (imageResp.IsSuccessStatusCode)
                                    {
                                        var imageBytes = await imageResp.Content
                                            .ReadAsByteArrayAsync()
                                            .ConfigureAwait(false);
                                            
                                        // Save to temp directory
                                        var tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ComfyUI_Output");
                                        // CreateDirectory does nothing if the folder already
                                        // exists.
                                        System.IO.Directory.CreateDirectory(tempDir);
                                        
                                        // Create unique filename with timestamp to avoid conflicts
                                        var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                                        var filenameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(filename);
                                        var extension = System.IO.Path.GetExtension(filename);
                                        // The local time to the second goes between the base name
                                        // and the extension, so name.png becomes
                                        // name_yyyyMMdd_HHmmss.png.
                                        var uniqueFilename = $"{filenameWithoutExt}_{timestamp}{extension}";
                                        
                                        var savePath = System.IO.Path.Combine(tempDir, uniqueFilename);
                                        
                                        await System.IO.File.WriteAllBytesAsync(savePath, imageBytes, token)
                                            .ConfigureAwait(false);
                                            
                                        // A path is added only after its file has been fully
                                        // written.
                                        outputPaths.Add(savePath);
                                        log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Downloaded: {uniqueFilename} ({imageBytes.Length} bytes)");
                                    }
                                    else
                                    {
                                        log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Failed to download image {filename}: {imageResp.StatusCode}");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates so ExecuteWorkflow reports Timeout instead of a partial
                // success.
                throw;
            }
            catch (Exception ex)
            {
                log.AppendLine($"[{DateTime.Now:HH:mm:ss}] Error downloading outputs: {ex.Message}");
            }
            
            return outputPaths;
        }

        /// <summary>
        /// Grasshopper uses this GUID to identify the component type in saved documents, so it must
        /// stay the same for those documents to load this class.
        /// </summary>
        public override Guid ComponentGuid => new Guid("0CEF4414-02BD-42F2-A99B-DF22F8FF896F");

        /// <summary>
        /// The icon is read from the project's embedded resources.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.GenerateMedia;
    }
}
