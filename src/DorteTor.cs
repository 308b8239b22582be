/*
 * Declares two data holders whose properties start as empty strings, zero or an empty list, and
 * the GH_AssemblyInfo subclass that Grasshopper reads for the plugin's name, icon, description, id
 * and version.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using static DorteTor.Properties.Resources;

namespace DorteTor
{
    /// <summary>
    /// All four properties default to "", so reading one that was never set gives an empty string,
    /// not null.
    /// </summary>
    public class ModelInfo
    {
        public string Name { get; set; } = "";
        public string Type { get; set; } = "";
        public string FullPath { get; set; } = "";
        public string RelativePath { get; set; } = "";
    }

    public class ExecutionResult
    {
        public double Progress { get; set; } = 0.0;
        public string Status { get; set; } = "";
        public string PromptId { get; set; } = "";
        public List<string> OutputImages { get; set; } = new List<string>();
        public string Log { get; set; } = "";
    }

    public class DorteTorInfo : GH_AssemblyInfo
    {
        public override string Name => "DorteTor";
        public override System.Drawing.Bitmap Icon => DorteTor.Properties.Resources.About;
        public override string Description => "This plugin contains tools for image generation using ComfyUI workflows in Grasshopper.";
        public override Guid Id => new Guid("7f6bafc5-753e-4abd-897f-5d893ed2311f");

        public override string AuthorName => "Sample Author";
        public override string AuthorContact => "author@mail.example";

        /// <summary>
        /// Read from the loaded assembly's metadata on each access, so it follows the build's
        /// version instead of a written-out string.
        /// </summary>
        public override string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
    }
}
