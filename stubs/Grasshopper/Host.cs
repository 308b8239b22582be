// Stand-in for Grasshopper's host (component server, document, canvas and attributes): not the
// real SDK. It loads a plug-in assembly as Grasshopper does, holds components in a document that
// wires outputs to inputs and solves them, and lays out and renders attributes onto a bitmap.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();
    }
}

namespace Grasshopper.Kernel
{
    /// <summary>
    /// Keeps the tabs' short names, symbols and icons and the objects of every loaded plug-in.
    /// </summary>
    public class GH_ComponentServer
    {
        public Dictionary<string, string> CategoryShortNames { get; } = new Dictionary<string, string>();
        public Dictionary<string, char> CategorySymbols { get; } = new Dictionary<string, char>();
        public Dictionary<string, Bitmap> CategoryIcons { get; } = new Dictionary<string, Bitmap>();
        /// <summary>Host side: the GH_AssemblyInfo of every loaded plug-in.</summary>
        public List<GH_AssemblyInfo> Libraries { get; } = new List<GH_AssemblyInfo>();
        /// <summary>Host side: one instance of every object type the plug-ins offer.</summary>
        public List<GH_DocumentObject> Objects { get; } = new List<GH_DocumentObject>();

        public void AddCategoryShortName(string category, string shortName) => CategoryShortNames[category] = shortName;
        public void AddCategorySymbolName(string category, char symbol) => CategorySymbols[category] = symbol;
        public void AddCategoryIcon(string category, Bitmap icon) => CategoryIcons[category] = icon;

        /// <summary>
        /// Host side: loads a plug-in as Grasshopper does. Every GH_AssemblyPriority runs first and
        /// loading stops unless each says Proceed; then the GH_AssemblyInfo is read and every public
        /// component and persistent parameter type is created.
        /// </summary>
        public bool LoadAssembly(Assembly assembly)
        {
            var types = assembly.GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract).ToList();
            foreach (var type in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t)))
            {
                if (((GH_AssemblyPriority)Activator.CreateInstance(type)).PriorityLoad() != GH_LoadingInstruction.Proceed)
                    return false;
            }
            foreach (var type in types.Where(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)))
                Libraries.Add((GH_AssemblyInfo)Activator.CreateInstance(type));
            foreach (var type in types.Where(IsObjectType))
            {
                var obj = (GH_DocumentObject)Activator.CreateInstance(type);
                obj.CreateAttributes();
                Objects.Add(obj);
            }
            return true;
        }

        /// <summary>
        /// Host side: the loaded objects grouped by category, then subcategory.
        /// </summary>
        public ILookup<string, IGrouping<string, GH_DocumentObject>> ObjectsByCategory()
            => Objects.GroupBy(o => o.SubCategory).ToLookup(g => g.First().Category);

        private static bool IsObjectType(Type type)
        {
            if (typeof(GH_Component).IsAssignableFrom(type))
                return type.GetConstructor(Type.EmptyTypes) != null;
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(GH_PersistentParam<>))
                    return type.GetConstructor(Type.EmptyTypes) != null;
            }
            return false;
        }
    }

    /// <summary>
    /// Host side: a definition. Holds components, wires outputs to inputs, and solves what is
    /// expired in upstream-first order.
    /// </summary>
    public class GH_Document
    {
        private readonly List<GH_DocumentObject> objects = new List<GH_DocumentObject>();
        private readonly HashSet<GH_Component> expired = new HashSet<GH_Component>();
        private bool solving;

        public IReadOnlyList<GH_DocumentObject> Objects => objects;

        /// <summary>
        /// Adds an object; as on the canvas, its attributes are created once it exists.
        /// </summary>
        public T AddObject<T>(T obj) where T : GH_DocumentObject
        {
            obj.Document = this;
            obj.CreateAttributes();
            objects.Add(obj);
            if (obj is GH_Component component)
                expired.Add(component);
            return obj;
        }

        /// <summary>Wires output <paramref name="output"/> of one component into input <paramref name="input"/> of another.</summary>
        public void Wire(GH_Component from, int output, GH_Component to, int input)
        {
            ((GH_Param)to.Params.Input[input]).Sources.Add((GH_Param)from.Params.Output[output]);
            ExpireDownstream(to);
        }

        /// <summary>Sets the values of an input, as typing into it would; null clears them.</summary>
        public void SetValue(GH_Component component, int input, params object[] values)
        {
            var param = (GH_Param)component.Params.Input[input];
            param.PersistentData.Clear();
            param.PersistentData.AddRange((values ?? new object[0]).Where(v => v != null));
            ExpireDownstream(component);
        }

        /// <summary>Inserts a variable input the way the canvas's zoomable UI does.</summary>
        public bool InsertInput(GH_Component component, int index)
        {
            if (!(component is IGH_VariableParameterComponent variable) || !variable.CanInsertParameter(GH_ParameterSide.Input, index))
                return false;
            var param = (GH_Param)variable.CreateParameter(GH_ParameterSide.Input, index);
            param.Owner = component;
            component.Params.Input.Insert(index, param);
            variable.VariableParameterMaintenance();
            ExpireDownstream(component);
            return true;
        }

        /// <summary>Solves every expired component.</summary>
        public void NewSolution()
        {
            if (solving)
                return;
            solving = true;
            try
            {
                while (expired.Count > 0)
                {
                    var next = expired.First(c => !Upstream(c).Any(expired.Contains));
                    expired.Remove(next);
                    next.ComputeData();
                }
            }
            finally
            {
                solving = false;
            }
        }

        /// <summary>Expires an object and what is wired downstream, then solves.</summary>
        internal void Expire(GH_DocumentObject obj)
        {
            if (obj is GH_Component component)
                ExpireDownstream(component);
            NewSolution();
        }

        /// <summary>
        /// Builds the context menu of an object, as a right click does, and returns it.
        /// </summary>
        public static ContextMenuStrip BuildMenu(GH_DocumentObject obj)
        {
            var menu = new ContextMenuStrip();
            obj.AppendMenuItems(menu);
            return menu;
        }

        /// <summary>Clicks the enabled menu item with this text, in the menu or a submenu.</summary>
        public static void ClickMenuItem(GH_DocumentObject obj, string text)
        {
            IEnumerable<ToolStripMenuItem> All(ToolStripItemCollection items)
                => items.OfType<ToolStripMenuItem>().SelectMany(i => new[] { i }.Concat(All(i.DropDownItems)));
            All(BuildMenu(obj).Items).First(i => i.Text == text && i.Enabled).PerformClick();
        }

        private void ExpireDownstream(GH_Component component)
        {
            expired.Add(component);
            foreach (var other in objects.OfType<GH_Component>())
            {
                if (other != component && Upstream(other).Contains(component) && !expired.Contains(other))
                    ExpireDownstream(other);
            }
        }

        private static IEnumerable<GH_Component> Upstream(GH_Component component)
            => component.Params.Input.Cast<GH_Param>().SelectMany(p => p.Sources).Select(s => s.Owner).Where(o => o != null);
    }
}

namespace Grasshopper.Kernel.Attributes
{
    public interface IGH_Attributes
    {
        RectangleF Bounds { get; set; }
        /// <summary>Host side: computes Bounds.</summary>
        void PerformLayout();
        /// <summary>Host side: draws one channel.</summary>
        void RenderToCanvas(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel);
    }

    /// <summary>
    /// A component's box on the canvas: its size from the parameter count and its drawing.
    /// </summary>
    public class GH_ComponentAttributes : IGH_Attributes
    {
        public GH_ComponentAttributes(GH_DocumentObject owner) => Owner = owner;

        public GH_DocumentObject Owner { get; }
        public RectangleF Bounds { get; set; }

        public void PerformLayout() => Layout();
        public void RenderToCanvas(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) => Render(canvas, graphics, channel);

        protected virtual void Layout()
        {
            int rows = Owner is GH_Component c ? Math.Max(Math.Max(c.Params.Input.Count, c.Params.Output.Count), 1) : 1;
            Bounds = new RectangleF(10, 10, 220, 20 * rows + 10);
        }

        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            using (var fill = new SolidBrush(Color.FromArgb(200, 200, 200)))
                graphics.FillRectangle(fill, Bounds);
            graphics.DrawRectangle(Pens.Black, Rectangle.Round(Bounds));
            using (var font = new Font(FontFamily.GenericSansSerif, 8))
                graphics.DrawString(Owner.NickName, font, Brushes.Black, Bounds.X + 4, Bounds.Y + 4);
        }
    }
}

namespace Grasshopper.GUI.Canvas
{
    public enum GH_CanvasChannel { Objects }

    /// <summary>
    /// The drawing surface: here it renders one object onto a bitmap.
    /// </summary>
    public class GH_Canvas
    {
        /// <summary>Host side: lays out the object's attributes and renders them onto a bitmap.</summary>
        public Bitmap Draw(GH_DocumentObject obj)
        {
            var attributes = obj.Attributes;
            attributes.PerformLayout();
            var bounds = attributes.Bounds;
            var bitmap = new Bitmap((int)Math.Ceiling(bounds.Right) + 10, (int)Math.Ceiling(bounds.Bottom) + 10);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                attributes.RenderToCanvas(this, graphics, GH_CanvasChannel.Objects);
            }
            return bitmap;
        }
    }
}

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetString(string key, string value);
        void SetString(string key, int index, string value);
        void SetInt32(string key, int value);
    }

    public interface GH_IReader
    {
        bool TryGetString(string key, ref string value);
        bool TryGetString(string key, int index, ref string value);
        bool TryGetInt32(string key, ref int value);
    }

    /// <summary>
    /// An in-memory chunk of saved state, written and read by key (and index).
    /// </summary>
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, object> items = new Dictionary<string, object>();

        public void SetString(string key, string value) => items[key] = value;
        public void SetString(string key, int index, string value) => items[$"{key}[{index}]"] = value;
        public void SetInt32(string key, int value) => items[key] = value;

        public bool TryGetString(string key, ref string value) => TryGet(key, ref value);
        public bool TryGetString(string key, int index, ref string value) => TryGet($"{key}[{index}]", ref value);
        public bool TryGetInt32(string key, ref int value) => TryGet(key, ref value);

        private bool TryGet<T>(string key, ref T value)
        {
            if (!items.TryGetValue(key, out var item) || !(item is T typed))
                return false;
            value = typed;
            return true;
        }
    }
}
