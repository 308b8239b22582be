// Stand-in for the Grasshopper SDK (Grasshopper.Kernel): not the real SDK. It holds only the
// members DorteTor calls, written from those calls, plus the host's side that the example and the
// tests drive (parameters, data access, menus, attributes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// This stub offers only item and list access; Grasshopper also has tree access.
    /// </summary>
    public enum GH_ParamAccess { item, list }
    /// <summary>
    /// Grasshopper's exposure enum goes on past quinary, to senary, septenary, hidden and obscure;
    /// this stub stops at quinary.
    /// </summary>
    public enum GH_Exposure { primary, secondary, tertiary, quarternary, quinary }
    /// <summary>
    /// Only Warning and Error exist in this stub; Grasshopper also has Blank and Remark levels.
    /// </summary>
    public enum GH_RuntimeMessageLevel { Warning, Error }
    public enum GH_GetterResult { cancel }
    /// <summary>
    /// Only the input side exists in this stub, unlike Grasshopper, which also has Output, so
    /// variable outputs cannot be asked for here.
    /// </summary>
    public enum GH_ParameterSide { Input }
    public enum GH_LoadingInstruction { Proceed, Abort }

    /// <summary>
    /// Assembly metadata the host reads when it loads a plug-in.
    /// </summary>
    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => "";
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string AssemblyVersion => "";
    }

    /// <summary>
    /// Runs before the host creates an assembly's components.
    /// </summary>
    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    /// <summary>
    /// Any object that can sit on the canvas: identity, menus, state, attributes and expiry.
    /// </summary>
    public abstract class GH_DocumentObject
    {
        protected IGH_Attributes m_attributes;

        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; }
        public string SubCategory { get; }
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        /// <summary>Host side: the icon the toolbar shows.</summary>
        public Bitmap Icon_24x24 => Icon;

        /// <summary>Host side: the document holding this object, if any.</summary>
        public GH_Document Document { get; internal set; }

        /// <summary>Host side: runtime messages of the last solve.</summary>
        public List<(GH_RuntimeMessageLevel Level, string Text)> RuntimeMessages { get; } = new List<(GH_RuntimeMessageLevel, string)>();

        public IGH_Attributes Attributes
        {
            get => m_attributes;
            set => m_attributes = value;
        }

        public virtual void CreateAttributes()
        {
            m_attributes = new GH_ComponentAttributes(this);
        }

        /// <summary>
        /// In this stub the base Write and Read store and restore nothing and just return true,
        /// unlike Grasshopper, whose base methods save and load the object's name, nickname,
        /// description and instance id.
        /// </summary>
        public virtual bool Write(GH_IWriter writer) => true;
        public virtual bool Read(GH_IReader reader) => true;

        /// <summary>
        /// Fills the context menu; the host shows it when this returns true.
        /// </summary>
        public virtual bool AppendMenuItems(ToolStripDropDown menu) => true;

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled)
            => Menu_AppendItem(menu, text, click, enabled, false);

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
            if (click != null)
                item.Click += click;
            menu.Items.Add(item);
            return item;
        }

        public static void Menu_AppendSeparator(ToolStrip menu) => menu.Items.Add(new ToolStripSeparator());

        /// <summary>
        /// With recompute, solves this object again and then everything wired downstream.
        /// </summary>
        public virtual void ExpireSolution(bool recompute)
        {
            // With recompute false this stub does nothing, unlike Grasshopper, which still clears
            // the object's data and expires everything downstream and only skips starting a new
            // solution.
            if (recompute)
                Document?.Expire(this);
        }

        /// <summary>The canvas draws on request (GH_Canvas.Draw), so there is nothing to redraw here.</summary>
        public virtual void OnDisplayExpired(bool redraw) { }
    }

    public interface IGH_Param
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        bool Optional { get; set; }
        GH_ParamAccess Access { get; set; }
    }

    /// <summary>
    /// A parameter: the values it holds after a solve, its wires and its own (persistent) values.
    /// </summary>
    public abstract class GH_Param : GH_DocumentObject, IGH_Param
    {
        protected GH_Param(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public bool Optional { get; set; }
        public GH_ParamAccess Access { get; set; }
        /// <summary>Host side: the type values are converted to; object passes them unchanged.</summary>
        public virtual Type DataType => typeof(object);
        /// <summary>Host side: the component whose input or output this is.</summary>
        public GH_Component Owner { get; internal set; }
        /// <summary>Host side: the outputs wired into this input.</summary>
        public List<GH_Param> Sources { get; } = new List<GH_Param>();
        /// <summary>Host side: values held by an unwired input (the registered default or one set).</summary>
        public List<object> PersistentData { get; } = new List<object>();
        /// <summary>Host side: the values of the last solve.</summary>
        public List<object> VolatileData { get; } = new List<object>();

        /// <summary>
        /// Host side: the values this input reads, from its wires or else its own values,
        /// converted to its type.
        /// </summary>
        internal List<object> Collect()
        {
            var raw = Sources.Count > 0 ? Sources.SelectMany(s => s.VolatileData).ToList() : PersistentData.ToList();
            var result = new List<object>();
            foreach (var value in raw)
            {
                // A value that fails to convert is dropped silently in this stub, whereas
                // Grasshopper reports a conversion failure as a runtime message on the component.
                if (GH_Convert.TryConvert(value, DataType, out var converted) && converted != null)
                    result.Add(converted);
            }
            return result;
        }
    }

    /// <summary>
    /// The host's value conversion: goo through CastTo, plain values through their type.
    /// </summary>
    internal static class GH_Convert
    {
        public static bool TryConvert(object value, Type target, out object result)
        {
            result = value;
            if (value == null)
                return false;
            if (target.IsInstanceOfType(value))
                return true;
            if (value is IGH_Goo goo)
            {
                var cast = typeof(IGH_Goo).GetMethod(nameof(IGH_Goo.CastTo)).MakeGenericMethod(target);
                var args = new object[] { target.IsValueType ? Activator.CreateInstance(target) : null };
                if ((bool)cast.Invoke(goo, args))
                {
                    result = args[0];
                    return true;
                }
                return false;
            }
            if (typeof(IGH_Goo).IsAssignableFrom(target) && !target.IsAbstract)
            {
                var wrapped = (IGH_Goo)Activator.CreateInstance(target);
                result = wrapped;
                return wrapped.CastFrom(value);
            }
            try
            {
                if (target == typeof(string))
                    result = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                else if (target == typeof(int) && value is double d)
                    result = (int)Math.Round(d);
                else
                    result = Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A parameter that converts what it receives to T.
    /// </summary>
    internal class GH_TypedParam<T> : GH_Param
    {
        public GH_TypedParam(string name, string nickname, string description)
            : base(name, nickname, description, "Params", "Primitive") { }

        public override Type DataType => typeof(T);
        public override Guid ComponentGuid => Guid.Empty;
    }

    public abstract class GH_PersistentParam<T> : GH_Param where T : class, IGH_Goo
    {
        protected GH_PersistentParam(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        public override Type DataType => typeof(T);
        protected abstract GH_GetterResult Prompt_Singular(ref T value);
        protected abstract GH_GetterResult Prompt_Plural(ref List<T> values);
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
        bool SetData(string name, object data);
        bool SetDataList(int index, IEnumerable data);
    }

    /// <summary>
    /// Hands a component its collected inputs and takes its outputs during one solve.
    /// </summary>
    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component owner;
        private readonly List<List<object>> inputs;

        public GH_DataAccess(GH_Component owner, List<List<object>> inputs)
        {
            this.owner = owner;
            this.inputs = inputs;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            // This stub calls SolveInstance once per solve and GetData always reads the first
            // collected value. Grasshopper instead calls SolveInstance once for each item of an
            // item-access input and matches the lists, so a multi-value input gives one result per
            // item there but only one result here.
            if (index < 0 || index >= inputs.Count || inputs[index].Count == 0)
                return false;
            if (!GH_Convert.TryConvert(inputs[index][0], typeof(T), out var value))
                return false;
            destination = (T)value;
            return true;
        }

        public bool GetData<T>(string name, ref T destination) => GetData(IndexOf(owner.Params.Input, name), ref destination);

        public bool GetDataList<T>(int index, List<T> list)
        {
            if (index < 0 || index >= inputs.Count || inputs[index].Count == 0)
                return false;
            foreach (var item in inputs[index])
            {
                if (GH_Convert.TryConvert(item, typeof(T), out var value))
                    list.Add((T)value);
            }
            return true;
        }

        public bool SetData(int index, object data)
        {
            var output = (GH_Param)owner.Params.Output[index];
            output.VolatileData.Clear();
            if (data != null)
                output.VolatileData.Add(data);
            return true;
        }

        public bool SetData(string name, object data) => SetData(IndexOf(owner.Params.Output, name), data);

        public bool SetDataList(int index, IEnumerable data)
        {
            var output = (GH_Param)owner.Params.Output[index];
            output.VolatileData.Clear();
            if (data != null)
                output.VolatileData.AddRange(data.Cast<object>().Where(v => v != null));
            return true;
        }

        private static int IndexOf(List<IGH_Param> list, string name)
        {
            int index = list.FindIndex(p => p.Name == name);
            return index >= 0 ? index : list.FindIndex(p => p.NickName == name);
        }
    }

    /// <summary>
    /// A component's inputs and outputs, in registration order.
    /// </summary>
    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public abstract class GH_Component : GH_DocumentObject
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            Params = new GH_ComponentParamServer();
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }

        public GH_ComponentParamServer Params { get; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

        /// <summary>
        /// The host's standard items (named "host"; here they do nothing) around the component's own.
        /// </summary>
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Preview", null, true).Name = "host";
            Menu_AppendItem(menu, "Enable", null, true).Name = "host";
            AppendAdditionalComponentMenuItems(menu);
            Menu_AppendItem(menu, "Help", null, true).Name = "host";
            return true;
        }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => RuntimeMessages.Add((level, text));

        /// <summary>
        /// Host side: one solve. A required input without data leaves the component unsolved with
        /// its outputs cleared; an exception from SolveInstance becomes an Error message.
        /// </summary>
        public void ComputeData()
        {
            RuntimeMessages.Clear();
            foreach (GH_Param output in Params.Output)
                output.VolatileData.Clear();
            var inputs = Params.Input.Cast<GH_Param>().Select(p => p.Collect()).ToList();
            for (int i = 0; i < inputs.Count; i++)
            {
                if (inputs[i].Count == 0 && !Params.Input[i].Optional)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {Params.Input[i].NickName} failed to collect data");
                    return;
                }
            }
            try
            {
                SolveInstance(new GH_DataAccess(this, inputs));
            }
            catch (Exception ex)
            {
                foreach (GH_Param output in Params.Output)
                    output.VolatileData.Clear();
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, (ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex).Message);
            }
        }

        /// <summary>
        /// Registers a component's inputs, so that indexes and counts are right while registering.
        /// </summary>
        public class GH_InputParamManager
        {
            protected readonly GH_Component owner;

            internal GH_InputParamManager(GH_Component owner) => this.owner = owner;

            protected virtual List<IGH_Param> List => owner.Params.Input;
            public int ParamCount => List.Count;
            public IGH_Param this[int index] => List[index];

            internal int Add(GH_Param param, GH_ParamAccess access, object defaultValue)
            {
                param.Access = access;
                param.Owner = owner;
                if (defaultValue != null)
                    param.PersistentData.Add(defaultValue);
                List.Add(param);
                return List.Count - 1;
            }

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(new GH_TypedParam<string>(name, nickname, description), access, null);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default)
                => Add(new GH_TypedParam<string>(name, nickname, description), access, @default);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(new Param_Integer { Name = name, NickName = nickname, Description = description }, access, null);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default)
                => Add(new Param_Integer { Name = name, NickName = nickname, Description = description }, access, @default);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(new GH_TypedParam<double>(name, nickname, description), access, null);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default)
                => Add(new GH_TypedParam<double>(name, nickname, description), access, @default);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(new GH_TypedParam<bool>(name, nickname, description), access, null);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default)
                => Add(new GH_TypedParam<bool>(name, nickname, description), access, @default);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(new Param_GenericObject { Name = name, NickName = nickname, Description = description }, access, null);
        }

        /// <summary>
        /// Registers a component's outputs.
        /// </summary>
        public class GH_OutputParamManager : GH_InputParamManager
        {
            internal GH_OutputParamManager(GH_Component owner) : base(owner) { }

            protected override List<IGH_Param> List => owner.Params.Output;

            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(new GH_TypedParam<Rhino.Geometry.Mesh>(name, nickname, description), access, null);
        }
    }

    public interface IGH_VariableParameterComponent
    {
        bool CanInsertParameter(GH_ParameterSide side, int index);
        bool CanRemoveParameter(GH_ParameterSide side, int index);
        IGH_Param CreateParameter(GH_ParameterSide side, int index);
        bool DestroyParameter(GH_ParameterSide side, int index);
        void VariableParameterMaintenance();
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_GenericObject : GH_Param
    {
        public Param_GenericObject() : base("Generic Data", "Generic", "Contains a collection of generic data", "Params", "Primitive") { }

        public override Guid ComponentGuid => new Guid("8ec86459-bf01-4409-baee-174d0d2b13d0");
    }

    public class Param_Integer : GH_Param
    {
        public Param_Integer() : base("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive") { }

        public override Guid ComponentGuid => new Guid("2e3ab970-8545-46bb-836c-1c11e5610bce");
        public override Type DataType => typeof(int);
        public bool MutableNickName { get; set; } = true;
        /// <summary>Host side: the named values shown on the input's menu.</summary>
        public List<KeyValuePair<string, int>> NamedValues { get; } = new List<KeyValuePair<string, int>>();

        public void AddNamedValue(string name, int value) => NamedValues.Add(new KeyValuePair<string, int>(name, value));
    }
}

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        bool CastFrom(object source);
        bool CastTo<Q>(ref Q target);
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected GH_Goo() { }
        protected GH_Goo(T value) => Value = value;

        public virtual T Value { get; set; }
        public abstract bool IsValid { get; }
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();
        public virtual bool CastFrom(object source) => false;
        public virtual bool CastTo<Q>(ref Q target) => false;
    }
}
