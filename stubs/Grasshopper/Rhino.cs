// Stand-in for RhinoCommon (Rhino, Rhino.DocObjects, Rhino.Geometry, Rhino.Display): not the real
// SDK. A document with an object table and Rhino's four usual views, meshes, a UI-thread queue the
// host pumps, and the one script the plug-in sends (-_Import of an OBJ file). Views are drawn by no
// renderer: a capture is a plain bitmap with the grid and axes drawn as asked.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino
{
    public static class RhinoApp
    {
        private static readonly ConcurrentQueue<(Delegate Method, object[] Args)> uiQueue = new ConcurrentQueue<(Delegate, object[])>();

        /// <summary>Queues a call for the UI thread; the host runs it when it pumps the queue.</summary>
        public static void InvokeOnUiThread(Delegate method, params object[] args) => uiQueue.Enqueue((method, args));

        /// <summary>Host side: runs the queued UI calls on the calling thread; returns how many ran.</summary>
        public static int PumpUiQueue()
        {
            int count = 0;
            while (uiQueue.TryDequeue(out var call))
            {
                call.Method.DynamicInvoke(call.Args);
                count++;
            }
            return count;
        }

        public static void WriteLine(string message) => Console.WriteLine(message);

        /// <summary>
        /// Runs a command script. Only -_Import of an OBJ file is known: its mesh is added to the
        /// active document before this returns.
        /// </summary>
        public static bool RunScript(string script, bool echo)
        {
            // Only this one script shape is recognised and the echo argument is ignored; any other
            // script, or a missing file, returns false without running anything, unlike Rhino,
            // which runs any command text.
            var match = Regex.Match(script, "^-_Import \"([^\"]+)\" _Enter$");
            if (!match.Success || !File.Exists(match.Groups[1].Value))
                return false;
            var mesh = new Mesh();
            foreach (var line in File.ReadAllLines(match.Groups[1].Value))
            {
                var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 4 && parts[0] == "v")
                    mesh.Vertices.Add(Parse(parts[1]), Parse(parts[2]), Parse(parts[3]));
                else if (parts.Length >= 4 && parts[0] == "f")
                {
                    var idx = parts.Skip(1).Select(p => int.Parse(p.Split('/')[0], CultureInfo.InvariantCulture) - 1).ToArray();
                    // Each face with more than three corners is split into triangles that share
                    // its first corner, whereas Rhino's OBJ import keeps quads as quad faces.
                    for (int i = 1; i + 1 < idx.Length; i++)
                        mesh.Faces.AddFace(idx[0], idx[i], idx[i + 1]);
                }
            }
            if (!mesh.IsValid)
                return false;
            RhinoDoc.ActiveDoc.Objects.AddMesh(mesh, new ObjectAttributes { Name = Path.GetFileNameWithoutExtension(match.Groups[1].Value) });
            return true;
        }

        private static double Parse(string text) => double.Parse(text, CultureInfo.InvariantCulture);
    }

    public class RhinoDoc
    {
        /// <summary>The open document; the host starts with one.</summary>
        public static RhinoDoc ActiveDoc { get; set; } = new RhinoDoc();

        public ObjectTable Objects { get; } = new ObjectTable();
        public ViewTable Views { get; } = new ViewTable();
    }

    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> objects = new List<RhinoObject>();

        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes)
        {
            var obj = new RhinoObject(mesh, attributes ?? new ObjectAttributes());
            objects.Add(obj);
            return obj.Id;
        }

        /// <summary>
        /// The quiet argument is ignored here.
        /// </summary>
        public bool Delete(Guid objectId, bool quiet) => objects.RemoveAll(o => o.Id == objectId) > 0;

        /// <summary>Enumerates a snapshot, so deleting while enumerating works.</summary>
        public IEnumerator<RhinoObject> GetEnumerator() => objects.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ViewTable : IEnumerable<RhinoView>
    {
        private readonly List<RhinoView> views = new[] { "Perspective", "Top", "Front", "Right" }
            .Select(name => new RhinoView(name)).ToList();

        /// <summary>Views are captured on request (CaptureToBitmap), so there is nothing to redraw here.</summary>
        public void Redraw() { }

        public IEnumerator<RhinoView> GetEnumerator() => views.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.Display
{
    public class RhinoViewport
    {
        public RhinoViewport(string name) => Name = name;

        public string Name { get; }
    }

    public class RhinoView
    {
        public RhinoView(string name) => ActiveViewport = new RhinoViewport(name);

        public RhinoViewport ActiveViewport { get; }

        /// <summary>
        /// A plain grey view of the asked size, with the grid and the axes drawn when asked.
        /// </summary>
        public Bitmap CaptureToBitmap(Size size, bool showGrid, bool showAxes, bool showWorldAxes)
        {
            // Objects in the document are never drawn into the capture, unlike Rhino, which
            // renders the scene shown in the view.
            var bitmap = new Bitmap(size.Width, size.Height);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.FromArgb(160, 160, 160));
                int cx = size.Width / 2, cy = size.Height / 2;
                if (showGrid)
                {
                    for (int x = cx % 20; x < size.Width; x += 20)
                        g.DrawLine(Pens.DimGray, x, 0, x, size.Height);
                    for (int y = cy % 20; y < size.Height; y += 20)
                        g.DrawLine(Pens.DimGray, 0, y, size.Width, y);
                }
                if (showAxes)
                {
                    g.DrawLine(Pens.Red, cx, cy, size.Width, cy);
                    g.DrawLine(Pens.Green, cx, cy, cx, 0);
                }
                if (showWorldAxes)
                    g.DrawLine(Pens.Blue, 5, size.Height - 5, 25, size.Height - 5);
            }
            return bitmap;
        }
    }
}

namespace Rhino.DocObjects
{
    public class ObjectAttributes
    {
        private readonly Dictionary<string, string> userStrings = new Dictionary<string, string>();

        public string Name { get; set; } = "";

        public string GetUserString(string key) => userStrings.TryGetValue(key, out var value) ? value : null;

        public bool SetUserString(string key, string value)
        {
            userStrings[key] = value;
            return true;
        }
    }

    public class RhinoObject
    {
        public RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public ObjectAttributes Attributes { get; }
        public GeometryBase Geometry { get; }
    }
}

namespace Rhino.Geometry
{
    public abstract class GeometryBase { }

    public class Brep : GeometryBase { }

    public class MeshingParameters
    {
        public static MeshingParameters Default { get; } = new MeshingParameters();
    }

    public class Mesh : GeometryBase
    {
        public MeshVertexList Vertices { get; } = new MeshVertexList();
        public MeshFaceList Faces { get; } = new MeshFaceList();
        public MeshVertexNormalList Normals { get; }

        public Mesh() => Normals = new MeshVertexNormalList(this);

        /// <summary>At least one face, and every face names an existing vertex.</summary>
        public bool IsValid => Faces.Count > 0 && Faces.All(f => f.All(i => i >= 0 && i < Vertices.Count));

        /// <summary>Drops vertices that no face uses.</summary>
        public bool Compact()
        {
            var used = Faces.SelectMany(f => f).Distinct().OrderBy(i => i).ToList();
            var map = used.Select((old, index) => (old, index)).ToDictionary(p => p.old, p => p.index);
            var kept = used.Select(i => Vertices[i]).ToList();
            Vertices.Reset(kept);
            Faces.Remap(map);
            return true;
        }

        public Mesh DuplicateMesh()
        {
            // Only vertices and faces are copied, so computed normals are lost and the copy's
            // Normals list starts empty, whereas Rhino's DuplicateMesh keeps the normals.
            var copy = new Mesh();
            foreach (var v in Vertices)
                copy.Vertices.Add(v.X, v.Y, v.Z);
            foreach (var f in Faces)
                copy.Faces.AddFace(f[0], f[1], f[2]);
            return copy;
        }

        /// <summary>No Brep geometry exists in this stand-in, so there is nothing to mesh.</summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters) => new Mesh[0];
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class MeshVertexList : IEnumerable<Point3d>
    {
        private List<Point3d> points = new List<Point3d>();

        public int Count => points.Count;
        public Point3d this[int index] => points[index];

        public int Add(double x, double y, double z)
        {
            points.Add(new Point3d(x, y, z));
            return points.Count - 1;
        }

        internal void Reset(List<Point3d> kept) => points = kept;

        public IEnumerator<Point3d> GetEnumerator() => points.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshFaceList : IEnumerable<int[]>
    {
        private readonly List<int[]> faces = new List<int[]>();

        public int Count => faces.Count;

        public int AddFace(int a, int b, int c)
        {
            faces.Add(new[] { a, b, c });
            return faces.Count - 1;
        }

        internal void Remap(Dictionary<int, int> map)
        {
            foreach (var face in faces)
                for (int i = 0; i < face.Length; i++)
                    face[i] = map[face[i]];
        }

        public IEnumerator<int[]> GetEnumerator() => faces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshVertexNormalList
    {
        private readonly Mesh mesh;
        private readonly List<Point3d> normals = new List<Point3d>();

        internal MeshVertexNormalList(Mesh mesh) => this.mesh = mesh;

        public int Count => normals.Count;

        /// <summary>One unit normal per vertex: the sum of its faces' normals.</summary>
        public bool ComputeNormals()
        {
            var sums = new double[mesh.Vertices.Count, 3];
            foreach (var f in mesh.Faces)
            {
                Point3d a = mesh.Vertices[f[0]], b = mesh.Vertices[f[1]], c = mesh.Vertices[f[2]];
                double ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z, vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
                double[] n = { uy * vz - uz * vy, uz * vx - ux * vz, ux * vy - uy * vx };
                foreach (var i in f)
                    for (int k = 0; k < 3; k++)
                        sums[i, k] += n[k];
            }
            normals.Clear();
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                double length = Math.Sqrt(sums[i, 0] * sums[i, 0] + sums[i, 1] * sums[i, 1] + sums[i, 2] * sums[i, 2]);
                normals.Add(length > 0 ? new Point3d(sums[i, 0] / length, sums[i, 1] / length, sums[i, 2] / length) : new Point3d(0, 0, 1));
            }
            return true;
        }
    }
}
