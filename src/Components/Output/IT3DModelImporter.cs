/*
 * Imports GLB and OBJ files named by upstream paths into the active Rhino document as mesh
 * objects, but only while Import is true. SolveInstance keeps paths to existing files with a
 * supported extension and can first delete earlier imports, found by a user-string tag. It then
 * passes each file to ImportGlb or ImportObj and adds every returned mesh with that tag. ImportGlb
 * reads the binary container itself, bounding reads with FitsInChunk and decoding triangles with
 * ReadIndex. ImportObj runs Rhino's own Import command. A failing file becomes a warning in Status
 * while the others still import.
 */
using DorteTor.Properties;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace DorteTor.Components.Output
{
    public class IT3DModelImporter : GH_Component
    {
        /// <summary>
        /// Compared ignoring case, so ".GLB" and ".Obj" pass the filter too.
        /// </summary>
        private static readonly HashSet<string> SupportedExtensions = new(StringComparer.OrdinalIgnoreCase)
        {
            ".glb", ".obj"
        };

        /// <summary>
        /// Clear deletes every object whose user string under this key is "true", including objects
        /// added by other instances of this component.
        /// </summary>
        private const string ImportTag = "DorteTor_IT3D_Import";

        public IT3DModelImporter() : base("IT3D Model Importer", "IT3D Import",
            "Import generated 3D model (GLB/OBJ) from ComfyUI into Rhino as mesh objects",
            "DorteTor", "Output") { }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            p.AddTextParameter("Media Paths", "Media",
                "Output Media paths from Generate Media component",
                GH_ParamAccess.list);
            p.AddBooleanParameter("Import", "Import",
                "Trigger import into Rhino",
                GH_ParamAccess.item, false);
            p.AddBooleanParameter("Clear Previous", "Clear",
                "Remove previously imported meshes before importing new ones",
                GH_ParamAccess.item, true);
            // Only the paths are optional, so with nothing connected the component still solves
            // and reports its idle or empty state.
            p[0].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            p.AddMeshParameter("Meshes", "Meshes",
                "Imported mesh geometry",
                GH_ParamAccess.list);
            p.AddTextParameter("Imported Files", "Files",
                "Paths of successfully imported files",
                GH_ParamAccess.list);
            p.AddBooleanParameter("Success", "OK",
                "True if at least one model was imported",
                GH_ParamAccess.item);
            p.AddTextParameter("Status", "Status",
                "Import status message",
                GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var mediaPaths = new List<string>();
            var doImport = false;
            var clearPrevious = true;

            DA.GetDataList(0, mediaPaths);
            DA.GetData(1, ref doImport);
            DA.GetData(2, ref clearPrevious);

            // The trigger is checked first, so the document is untouched while Import is false;
            // every early return leaves the mesh and file outputs empty.
            if (!doImport)
            {
                DA.SetData(2, false);
                DA.SetData(3, "Ready — set Import to true to bring models into Rhino");
                return;
            }

            if (mediaPaths == null || mediaPaths.Count == 0)
            {
                DA.SetData(2, false);
                DA.SetData(3, "No media paths received from Generate Media");
                return;
            }

            // Filter to supported 3D files that actually exist on disk
            var modelPaths = mediaPaths
                .Where(p => !string.IsNullOrWhiteSpace(p)
                         && File.Exists(p)
                         && SupportedExtensions.Contains(Path.GetExtension(p)))
                .ToList();

            // Non-model paths drop out above, and the status counts what arrived: three PNG paths
            // give "No GLB or OBJ files found among 3 media path(s)".
            if (modelPaths.Count == 0)
            {
                DA.SetData(2, false);
                DA.SetData(3, $"No GLB or OBJ files found among {mediaPaths.Count} media path(s)." +
                              " Ensure the workflow uses SaveGLB or equivalent.");
                return;
            }

            var doc = RhinoDoc.ActiveDoc;
            if (doc == null)
            {
                DA.SetData(2, false);
                DA.SetData(3, "No active Rhino document found");
                return;
            }

            // Deleting happens before importing, so with Clear on, running twice on the same file
            // leaves one copy rather than two.
            if (clearPrevious)
            {
                // IDs are collected into a list first, so deletion does not change the table while
                // it is being enumerated.
                var toDelete = doc.Objects
                    .Where(o => o.Attributes.GetUserString(ImportTag) == "true")
                    .Select(o => o.Id)
                    .ToList();
                foreach (var id in toDelete)
                    doc.Objects.Delete(id, quiet: true);
                if (toDelete.Count > 0)
                    RhinoApp.WriteLine($"[DorteTor] Cleared {toDelete.Count} previously imported IT3D object(s)");
            }

            var importedMeshes = new List<Mesh>();
            var importedFiles = new List<string>();
            var warnings = new List<string>();

            foreach (var path in modelPaths)
            {
                try
                {
                    // After the case-insensitive filter, anything whose lowercased extension is
                    // not ".glb" goes to the OBJ importer.
                    var meshes = Path.GetExtension(path).ToLower() == ".glb"
                        ? ImportGlb(path, doc)
                        : ImportObj(path, doc);

                    if (meshes.Count == 0)
                    {
                        warnings.Add("No meshes extracted from: " + Path.GetFileName(path));
                        continue;
                    }

                    foreach (var mesh in meshes)
                    {
                        // Each mesh gets fresh attributes carrying the tag and the file's base
                        // name, e.g. "chair" for "out/chair.glb", so Clear can find it later.
                        var attrs = new ObjectAttributes();
                        attrs.SetUserString(ImportTag, "true");
                        attrs.Name = Path.GetFileNameWithoutExtension(path);
                        doc.Objects.AddMesh(mesh, attrs);
                        importedMeshes.Add(mesh);
                    }
                    importedFiles.Add(path);
                    RhinoApp.WriteLine($"[DorteTor] Imported {meshes.Count} mesh(es) from {Path.GetFileName(path)}");
                }
                catch (Exception ex)
                {
                    // An exception from either importer is recorded for that file only and the
                    // loop continues with the next.
                    warnings.Add(Path.GetFileName(path) + ": " + ex.Message);
                }
            }

            doc.Views.Redraw();

            DA.SetDataList(0, importedMeshes);
            DA.SetDataList(1, importedFiles);
            DA.SetData(2, importedMeshes.Count > 0);

            // Success counts meshes, not files: two files yielding one mesh each give "Imported 2
            // mesh(es) from 2 file(s)", with any warnings appended after a newline.
            string status = importedMeshes.Count > 0
                ? $"Imported {importedMeshes.Count} mesh(es) from {importedFiles.Count} file(s)"
                : "Import failed — no meshes loaded";
            if (warnings.Count > 0)
                status += "\nWarnings: " + string.Join("; ", warnings);

            DA.SetData(3, status);
        }

        // ── GLB importer ──────────────────────────────────────────────────────

        private static List<Mesh> ImportGlb(string path, RhinoDoc doc)
        {
            // Parses a binary glTF file directly. It reads a 12-byte header, a JSON chunk
            // describing meshes, accessors and buffer views, and a BIN chunk holding raw vertex
            // and index bytes. Each primitive with both a POSITION accessor and an indices
            // accessor becomes one Rhino mesh; others are skipped. Missing meshes, accessors or
            // bufferViews arrays yield an empty list, which the caller reports as a warning.
            var results = new List<Mesh>();
            var data = File.ReadAllBytes(path);

            // Twenty bytes is the 12-byte header plus the 8-byte JSON chunk header, the minimum
            // before the JSON length can be read.
            if (data.Length < 20)
                throw new Exception("Not a valid GLB file (file too short)");

            // GLB header (12 bytes): magic "glTF", version uint32, length uint32
            uint magic = BitConverter.ToUInt32(data, 0);
            if (magic != 0x46546C67) // "glTF" little-endian
                throw new Exception("Not a valid GLB file (bad magic number)");

            // JSON chunk: chunkLength uint32, chunkType uint32 (0x4E4F534A = "JSON"), data
            int jsonLen = BitConverter.ToInt32(data, 12);
            // The bound also reserves the 8-byte BIN chunk header: a 1000-byte file with jsonLen
            // 500 passes since 20 + 500 + 8 = 528, and BIN data starts at byte 528.
            if (jsonLen < 0 || 20L + jsonLen + 8 > data.Length)
                throw new Exception("Not a valid GLB file (JSON chunk length out of range)");
            string json = System.Text.Encoding.UTF8.GetString(data, 20, jsonLen);

            int binOffset = 20 + jsonLen;
            int binLen = BitConverter.ToInt32(data, binOffset);
            // chunk type ignored; data starts at binOffset + 8
            int binStart = binOffset + 8;
            // In that example binLen may be at most 1000 - 528 = 472; the long cast keeps the sum
            // from wrapping.
            if (binLen < 0 || (long)binStart + binLen > data.Length)
                throw new Exception("Not a valid GLB file (BIN chunk length out of range)");

            using var gltf = JsonDocument.Parse(json);
            var root = gltf.RootElement;

            if (!root.TryGetProperty("meshes", out var meshesArr)) return results;
            if (!root.TryGetProperty("accessors", out var accessors)) return results;
            if (!root.TryGetProperty("bufferViews", out var bufferViews)) return results;

            foreach (var glMesh in meshesArr.EnumerateArray())
            {
                if (!glMesh.TryGetProperty("primitives", out var primitives)) continue;

                foreach (var prim in primitives.EnumerateArray())
                {
                    var rMesh = new Mesh();

                    if (!prim.TryGetProperty("attributes", out var attrs)) continue;
                    if (!attrs.TryGetProperty("POSITION", out var posAccIdx)) continue;

                    // --- Vertices ---
                    var posAcc = accessors[posAccIdx.GetInt32()];
                    int vCount = posAcc.GetProperty("count").GetInt32();
                    var posBv = bufferViews[posAcc.GetProperty("bufferView").GetInt32()];

                    // Offsets are relative to the start of BIN data and add the buffer view's
                    // offset to the accessor's, each 0 when absent.
                    int posOffset = (posBv.TryGetProperty("byteOffset", out var posViewOffset) ? posViewOffset.GetInt32() : 0)
                                  + (posAcc.TryGetProperty("byteOffset", out var posAccessorOffset) ? posAccessorOffset.GetInt32() : 0);
                    // Without byteStride, positions are packed three 4-byte floats apart, hence
                    // 12.
                    int posStride = posBv.TryGetProperty("byteStride", out var posByteStride) ? posByteStride.GetInt32() : 12;

                    // The last vertex's 12 bytes must end within binLen before the loop reads any
                    // of them.
                    if (!FitsInChunk(posOffset, vCount, posStride, 12, binLen))
                        throw new Exception("Position accessor exceeds the BIN chunk");

                    for (int i = 0; i < vCount; i++)
                    {
                        // Vertices are added with axes remapped, so a glTF point (1, 2, 3) becomes
                        // Rhino (1, -3, 2).
                        int off = binStart + posOffset + i * posStride;
                        float x = BitConverter.ToSingle(data, off);
                        float y = BitConverter.ToSingle(data, off + 4);
                        float z = BitConverter.ToSingle(data, off + 8);
                        // GLB is Y-up right-handed; Rhino is Z-up — swap Y and Z with negation
                        rMesh.Vertices.Add(x, -z, y);
                    }

                    // --- Faces ---
                    if (!prim.TryGetProperty("indices", out var idxAccIdx)) continue;

                    var idxAcc = accessors[idxAccIdx.GetInt32()];
                    int indexCount = idxAcc.GetProperty("count").GetInt32();
                    var idxBv = bufferViews[idxAcc.GetProperty("bufferView").GetInt32()];

                    int idxOffset = (idxBv.TryGetProperty("byteOffset", out var idxViewOffset) ? idxViewOffset.GetInt32() : 0)
                                  + (idxAcc.TryGetProperty("byteOffset", out var idxAccessorOffset) ? idxAccessorOffset.GetInt32() : 0);

                    int componentType = idxAcc.GetProperty("componentType").GetInt32();
                    // Index width follows componentType: 5125 gives 4 bytes, 5123 gives 2, any
                    // other value 1.
                    int bytesPerIndex = componentType == 5125 ? 4 : componentType == 5123 ? 2 : 1;

                    // Indices are read as tightly packed, so stride equals element size: 6
                    // two-byte indices at offset 0 need 0 + 5*2 + 2 = 12 bytes.
                    if (!FitsInChunk(idxOffset, indexCount, bytesPerIndex, bytesPerIndex, binLen))
                        throw new Exception("Index accessor exceeds the BIN chunk");

                    // Indices are taken three at a time; with 7 indices, triangles start at 0 and
                    // 3, and the seventh is ignored.
                    for (int i = 0; i + 2 < indexCount; i += 3)
                    {
                        int off = binStart + idxOffset + i * bytesPerIndex;
                        int a = ReadIndex(data, off, componentType);
                        int b = ReadIndex(data, off + bytesPerIndex, componentType);
                        int c = ReadIndex(data, off + bytesPerIndex * 2, componentType);
                        // A triangle naming a missing vertex is dropped; an unsigned int index
                        // above int.MaxValue turns negative in ReadIndex and fails the same test.
                        if (a < 0 || b < 0 || c < 0 || a >= vCount || b >= vCount || c >= vCount)
                            continue;
                        rMesh.Faces.AddFace(a, b, c);
                    }

                    // Normals are computed from the faces, as none are read from the file; Compact
                    // removes unused vertices, and only meshes Rhino reports valid are kept.
                    rMesh.Normals.ComputeNormals();
                    rMesh.Compact();
                    if (rMesh.IsValid)
                        results.Add(rMesh);
                }
            }

            return results;
        }

        /// <summary>
        /// True when count elements of elementSize bytes, stride apart from offset, end inside
        /// chunkLength; long parameters keep the product from wrapping. Example: offset 24, count
        /// 3, stride 12, size 12 needs 24 + 24 + 12 = 60 bytes. Zero elements pass whenever offset
        /// and stride are non-negative.
        /// </summary>
        private static bool FitsInChunk(long offset, long count, long stride, long elementSize, int chunkLength) =>
            offset >= 0 && count >= 0 && stride >= 0
            && (count == 0 || offset + (count - 1) * stride + elementSize <= chunkLength);

        /// <summary>
        /// Decodes one index at offset in the width named by componentType; any other type yields
        /// 0.
        /// </summary>
        private static int ReadIndex(byte[] data, int offset, int componentType) =>
            componentType switch
            {
                5125 => (int)BitConverter.ToUInt32(data, offset), // UNSIGNED_INT
                5123 => BitConverter.ToUInt16(data, offset),       // UNSIGNED_SHORT
                5121 => data[offset],                               // UNSIGNED_BYTE
                _ => 0
            };

        // ── OBJ importer (via Rhino native importer) ──────────────────────────

        private static List<Mesh> ImportObj(string path, RhinoDoc doc)
        {
            // Runs Rhino's Import command, then finds what it added by comparing object IDs with a
            // snapshot taken just before. Meshes are copied, Breps are meshed with default
            // settings, and other geometry is ignored. Every added object is then deleted, so the
            // document keeps only what SolveInstance adds back with the tag. A path with a double
            // quote returns an empty list unimported.
            var results = new List<Mesh>();

            // A quote in the path would break out of the quoted script argument
            if (path.Contains('"')) return results;

            // Snapshot existing IDs so we can identify what the importer adds
            var before = new HashSet<Guid>(doc.Objects.Select(o => o.Id));

            // The leading hyphen runs the command without dialogs, and _Enter accepts its default
            // options.
            RhinoApp.RunScript($"-_Import \"{path}\" _Enter", echo: false);

            // Collect any new objects that appeared; the table is copied first, because objects
            // are deleted from it in the loop
            foreach (var obj in doc.Objects.ToList())
            {
                if (before.Contains(obj.Id)) continue;

                switch (obj.Geometry)
                {
                    case Mesh mesh:
                        // The copy stays usable after its document object is deleted below.
                        results.Add(mesh.DuplicateMesh());
                        break;
                    case Brep brep:
                        // CreateFromBrep may return null, or several meshes for one Brep, all of
                        // which are kept.
                        var meshes = Mesh.CreateFromBrep(brep, MeshingParameters.Default);
                        if (meshes != null) results.AddRange(meshes);
                        break;
                }

                doc.Objects.Delete(obj.Id, quiet: true);
            }

            return results;
        }

        public override Guid ComponentGuid => new("C3D14E5F-8A92-4B67-D501-7F2340A8B9C1");

        protected override Bitmap Icon => Resources.IT3DModelImporter;
    }
}
