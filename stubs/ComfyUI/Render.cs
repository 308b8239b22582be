// Stand-in for the ComfyUI server: it runs no model and is not the real ComfyUI.
// This file writes the placeholder outputs: PNG images, a binary glTF box and an OBJ box,
// all computed from the submitted graph alone.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ComfyUIStandIn
{
    /// <summary>Writes the file of one output node into the output folder, named ComfyUI style.</summary>
    internal static class Render
    {
        /// <summary>Box triangles, counter-clockwise seen from outside; vertex i has x, y, z = bits 0, 1, 2.</summary>
        private static readonly uint[] BoxIndices = { 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6 };

        /// <summary>Writes the node's file and returns its name; the subfolder comes from filename_prefix.</summary>
        public static string Write(JsonObject prompt, string nodeId, string outputDir, out string subfolder)
        {
            var inputs = Program.Inputs(prompt[nodeId])!;
            string type = Program.Str(prompt[nodeId]!["class_type"])!;
            string ext = type == "SaveGLB" ? "glb" : type == "TripoSRViewer" ? "obj" : "png";
            string fallback = type == "TripoSRViewer" ? "meshsave" : "ComfyUI";
            SplitPrefix(Program.Str(inputs["filename_prefix"]) ?? fallback, fallback, out subfolder, out string name);

            string dir = Path.Combine(outputDir, subfolder);
            Directory.CreateDirectory(dir);
            string file = $"{name}_{NextCounter(dir, name):00000}_.{ext}";
            string path = Path.Combine(dir, file);

            var upstream = Upstream(prompt, nodeId);
            string? imagePath = upstream.Concat(prompt.Select(p => p.Key))
                .Where(id => Program.Str(prompt[id]?["class_type"]) == "LoadImage")
                .Select(id => Program.Str(Program.Inputs(prompt[id])?["image"]))
                .Select(n => n == null ? null : Program.ResolveInput(n))
                .FirstOrDefault(p => p != null);

            using var source = imagePath == null ? null : LoadBitmap(imagePath);
            Size size = source?.Size ?? new Size(512, 512);
            foreach (string id in upstream)
            {
                var i = Program.Inputs(prompt[id]);
                if (Program.TryInt(i?["width"], out long w) && Program.TryInt(i?["height"], out long h))
                {
                    size = new Size((int)Math.Max(1, Math.Min(4096, w)), (int)Math.Max(1, Math.Min(4096, h)));
                    break;
                }
            }

            if (ext == "png") WritePng(path, size, source, Seed(prompt));
            else
            {
                // Width and height normalised so the larger is 1; depth a fixed half of the smaller.
                float max = Math.Max(size.Width, size.Height);
                float sx = size.Width / max, sy = size.Height / max, sz = 0.5f * Math.Min(sx, sy);
                var vertices = Enumerable.Range(0, 8).Select(v => new[]
                {
                    (v & 1) == 0 ? -sx / 2 : sx / 2, (v & 2) == 0 ? -sy / 2 : sy / 2, (v & 4) == 0 ? -sz / 2 : sz / 2,
                }).ToArray();
                if (ext == "glb") WriteGlb(path, vertices);
                else WriteObj(path, vertices);
            }
            return file;
        }

        /// <summary>
        /// Splits "a/b/name" into subfolder "a/b" and "name", dropping empty, "." and ".." parts
        /// and characters unsafe in file names, so the result always stays inside the output folder.
        /// </summary>
        private static void SplitPrefix(string prefix, string fallback, out string subfolder, out string name)
        {
            var unsafeChars = new HashSet<char>(Path.GetInvalidFileNameChars().Concat(":*?\"<>|"));
            var parts = prefix.Replace('\\', '/').Split('/')
                .Select(p => new string(p.Where(c => !unsafeChars.Contains(c) && !char.IsControl(c)).ToArray()).Trim())
                .Where(p => p.Trim('.').Length > 0)
                .ToList();
            name = parts.Count > 0 ? parts[parts.Count - 1] : fallback;
            subfolder = string.Join("/", parts.Take(Math.Max(0, parts.Count - 1)));
        }

        /// <summary>One more than the highest counter among files named "{name}_{counter}_.*" in the folder.</summary>
        private static int NextCounter(string dir, string name)
        {
            var pattern = new Regex("^" + Regex.Escape(name) + @"_(\d+)_\.");
            return Directory.GetFiles(dir).Select(f => pattern.Match(Path.GetFileName(f))).Where(m => m.Success)
                .Select(m => int.TryParse(m.Groups[1].Value, out int n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>The node and the nodes it draws from, breadth-first along the links.</summary>
        private static List<string> Upstream(JsonObject prompt, string start)
        {
            var order = new List<string> { start };
            for (int i = 0; i < order.Count; i++)
            {
                var inputs = Program.Inputs(prompt[order[i]]);
                if (inputs == null) continue;
                foreach (var input in inputs)
                    if (Program.IsLink(input.Value, out string from) && prompt.ContainsKey(from) && !order.Contains(from))
                        order.Add(from);
            }
            return order;
        }

        /// <summary>The graph's first integer seed or noise_seed input, or 0.</summary>
        private static long Seed(JsonObject prompt)
        {
            foreach (var node in prompt)
            {
                var inputs = Program.Inputs(node.Value);
                if (Program.TryInt(inputs?["seed"], out long seed) || Program.TryInt(inputs?["noise_seed"], out seed))
                    return seed;
            }
            return 0;
        }

        /// <summary>Loads an image into memory so the file is not kept open.</summary>
        private static Bitmap LoadBitmap(string path)
        {
            using var image = Image.FromFile(path);
            return new Bitmap(image);
        }

        /// <summary>The loaded image scaled to the size, or a flat colour whose hue comes from the seed.</summary>
        private static void WritePng(string path, Size size, Bitmap? source, long seed)
        {
            using var bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bitmap))
            {
                if (source != null)
                {
                    // Mirrored edges keep the bicubic filter from blending in transparent border pixels.
                    using var edges = new ImageAttributes();
                    edges.SetWrapMode(WrapMode.TileFlipXY);
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(source, new Rectangle(0, 0, size.Width, size.Height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, edges);
                }
                else
                {
                    g.Clear(FromHue((int)(((seed % 360) + 360) % 360)));
                }
            }
            bitmap.Save(path, ImageFormat.Png);
        }

        /// <summary>A colour of the given hue (degrees) at saturation 0.6 and value 0.85.</summary>
        private static Color FromHue(int hue)
        {
            double h = hue / 60.0;
            int Channel(int n) { double k = (n + h) % 6; return (int)(255 * 0.85 * (1 - 0.6 * Math.Max(0, Math.Min(1, Math.Min(k, 4 - k))))); }
            return Color.FromArgb(Channel(5), Channel(3), Channel(1));
        }

        /// <summary>A binary glTF 2.0 file with one mesh: the box, positions as float VEC3, indices as uint.</summary>
        private static void WriteGlb(string path, float[][] vertices)
        {
            var bin = new MemoryStream();
            using (var w = new BinaryWriter(bin, Encoding.UTF8, leaveOpen: true))
            {
                foreach (var v in vertices) foreach (float f in v) w.Write(f);
                foreach (uint i in BoxIndices) w.Write(i);
            }
            int positionBytes = vertices.Length * 12, indexBytes = BoxIndices.Length * 4;
            JsonArray Bound(Func<IEnumerable<float>, float> pick) =>
                new JsonArray(Enumerable.Range(0, 3).Select(k => (JsonNode?)pick(vertices.Select(v => v[k]))).ToArray());

            var gltf = new JsonObject
            {
                ["asset"] = new JsonObject { ["version"] = "2.0", ["generator"] = "ComfyUI stand-in (no model)" },
                ["scene"] = 0,
                ["scenes"] = new JsonArray(new JsonObject { ["nodes"] = new JsonArray(0) }),
                ["nodes"] = new JsonArray(new JsonObject { ["mesh"] = 0 }),
                ["meshes"] = new JsonArray(new JsonObject { ["primitives"] = new JsonArray(
                    new JsonObject { ["attributes"] = new JsonObject { ["POSITION"] = 0 }, ["indices"] = 1, ["mode"] = 4 }) }),
                ["accessors"] = new JsonArray(
                    new JsonObject { ["bufferView"] = 0, ["componentType"] = 5126, ["count"] = vertices.Length, ["type"] = "VEC3", ["min"] = Bound(Enumerable.Min), ["max"] = Bound(Enumerable.Max) },
                    new JsonObject { ["bufferView"] = 1, ["componentType"] = 5125, ["count"] = BoxIndices.Length, ["type"] = "SCALAR" }),
                ["bufferViews"] = new JsonArray(
                    new JsonObject { ["buffer"] = 0, ["byteOffset"] = 0, ["byteLength"] = positionBytes, ["target"] = 34962 },
                    new JsonObject { ["buffer"] = 0, ["byteOffset"] = positionBytes, ["byteLength"] = indexBytes, ["target"] = 34963 }),
                ["buffers"] = new JsonArray(new JsonObject { ["byteLength"] = positionBytes + indexBytes }),
            };

            byte[] json = Pad(Encoding.UTF8.GetBytes(gltf.ToJsonString()), (byte)' ');
            byte[] data = Pad(bin.ToArray(), 0);
            using var file = new BinaryWriter(File.Create(path));
            file.Write(0x46546C67u);                                   // "glTF"
            file.Write(2u);                                            // version
            file.Write((uint)(12 + 8 + json.Length + 8 + data.Length)); // total length
            file.Write((uint)json.Length);
            file.Write(0x4E4F534Au);                                   // "JSON"
            file.Write(json);
            file.Write((uint)data.Length);
            file.Write(0x004E4942u);                                   // "BIN\0"
            file.Write(data);
        }

        /// <summary>The bytes padded with the filler to a multiple of 4.</summary>
        private static byte[] Pad(byte[] bytes, byte filler)
        {
            var padded = new byte[(bytes.Length + 3) / 4 * 4];
            Array.Copy(bytes, padded, bytes.Length);
            for (int i = bytes.Length; i < padded.Length; i++) padded[i] = filler;
            return padded;
        }

        /// <summary>The box as OBJ text: "v x y z" lines, then 1-based "f a b c" triangles.</summary>
        private static void WriteObj(string path, float[][] vertices)
        {
            var text = new StringBuilder("# ComfyUI stand-in box (no model)\n");
            foreach (var v in vertices)
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", v[0], v[1], v[2]));
            for (int i = 0; i < BoxIndices.Length; i += 3)
                text.AppendLine($"f {BoxIndices[i] + 1} {BoxIndices[i + 1] + 1} {BoxIndices[i + 2] + 1}");
            File.WriteAllText(path, text.ToString().Replace("\r\n", "\n"));
        }
    }
}
