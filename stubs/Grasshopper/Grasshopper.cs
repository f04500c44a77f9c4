// Stand-in for Grasshopper, the host program (not served): only the members that GhostBat calls, and the
// few that a host (example/) and the tests use to put data on inputs, solve, and read outputs and runtime
// messages. There is no canvas, document or solution schedule: ExpireSolution(true) solves at once, and
// every parameter holds one branch of data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }

    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }

    public class GH_Document { }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => null;
        public virtual string Version => null;
        public virtual string AuthorName => null;
        public virtual string AuthorContact => null;
        public virtual string Description => null;
    }

    public abstract class GH_ActiveObject
    {
        private readonly List<Tuple<GH_RuntimeMessageLevel, string>> messages = new List<Tuple<GH_RuntimeMessageLevel, string>>();

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
        }

        public string Name { get; }
        public string NickName { get; }
        public string Description { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => messages.Add(Tuple.Create(level, text));

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => messages.Where(m => m.Item1 == level).Select(m => m.Item2).ToList();

        public virtual void ClearData() => messages.Clear();

        public abstract void ExpireSolution(bool recompute);

        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        public virtual void RemovedFromDocument(GH_Document document) { }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
    }

    public abstract class GH_Param<T> : GH_ActiveObject where T : class, IGH_Goo
    {
        protected GH_Param(string name, string nickname, string description, string category, string subCategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subCategory)
        {
            Access = access;
        }

        public GH_ParamAccess Access { get; }
        public GH_Structure<T> VolatileData { get; } = new GH_Structure<T>();

        /// <summary>Puts data at an index of the parameter's one branch; data that is not a T is wrapped.</summary>
        public void AddVolatileData(GH_Path path, int index, object data) => VolatileData.Insert(data as T ?? (T)(IGH_Goo)new GH_ObjectWrapper(data), index);

        /// <summary>Puts a list on the parameter's one branch; an empty list leaves an empty branch.</summary>
        public void AddVolatileDataList(GH_Path path, IEnumerable list)
        {
            // The path argument is ignored here and in AddVolatileData, whereas Grasshopper files
            // data under the branch each path names.
            VolatileData.EnsurePath(path);
            foreach (var data in list)
                AddVolatileData(path, VolatileData.DataCount, data);
        }

        public override void ClearData()
        {
            base.ClearData();
            VolatileData.Clear();
        }

        /// <summary>With no sources, a parameter collects the data it holds.</summary>
        public override void ExpireSolution(bool recompute)
        {
            if (recompute)
                CollectVolatileData_Custom();
        }

        protected virtual void CollectVolatileData_Custom() { }
    }

    public class GH_ComponentParamServer
    {
        public List<Param_GenericObject> Input { get; } = new List<Param_GenericObject>();
        public List<Param_GenericObject> Output { get; } = new List<Param_GenericObject>();
    }

    public abstract class GH_Component : GH_ActiveObject
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public override void ClearData()
        {
            base.ClearData();
            Params.Output.ForEach(p => p.ClearData());
        }

        /// <summary>Solves the component once on the data its inputs hold (or their defaults).</summary>
        public override void ExpireSolution(bool recompute)
        {
            ClearData();
            if (recompute)
                SolveInstance(new DataAccess(this));
        }

        public class GH_InputParamManager
        {
            private readonly List<Param_GenericObject> inputs;

            internal GH_InputParamManager(List<Param_GenericObject> inputs) => this.inputs = inputs;

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Number", name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double value) => Add("Number", name, nickname, description, access, value);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int value) => Add("Integer", name, nickname, description, access, value);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Text", name, nickname, description, access);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string value) => Add("Text", name, nickname, description, access, value);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Boolean", name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool value) => Add("Boolean", name, nickname, description, access, value);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Mesh", name, nickname, description, access);
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Geometry", name, nickname, description, access);

            private int Add(string typeName, string name, string nickname, string description, GH_ParamAccess access, params object[] persistentData)
            {
                inputs.Add(new Param_GenericObject(typeName, name, nickname, description, access, persistentData));
                return inputs.Count - 1;
            }
        }

        public class GH_OutputParamManager
        {
            private readonly List<Param_GenericObject> outputs;

            internal GH_OutputParamManager(List<Param_GenericObject> outputs) => this.outputs = outputs;

            public void AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Number", name, nickname, description, access);
            public void AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Text", name, nickname, description, access);
            public void AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Curve", name, nickname, description, access);
            public void AddSurfaceParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Surface", name, nickname, description, access);
            public void AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Mesh", name, nickname, description, access);
            public void AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Geometry", name, nickname, description, access);

            private void Add(string typeName, string name, string nickname, string description, GH_ParamAccess access) =>
                outputs.Add(new Param_GenericObject(typeName, name, nickname, description, access));
        }

        private class DataAccess : IGH_DataAccess
        {
            private readonly GH_Component component;

            public DataAccess(GH_Component component) => this.component = component;

            // An input without data gives its default, if it has one, else null; an empty branch gives no items.
            private List<object> Items(int index)
            {
                var input = component.Params.Input[index];
                if (input.VolatileData.PathCount == 0)
                    return input.PersistentData.Count > 0 ? input.PersistentData.ToList() : null;
                return input.VolatileData.AllData(true).Select(goo => goo.ScriptVariable()).ToList();
            }

            private static T Cast<T>(object value) =>
                value is T t ? t : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);

            public bool GetData<T>(int index, ref T destination)
            {
                var items = Items(index);
                if (items == null || items.Count == 0)
                    return false;
                // Only the first item is read and the component solves once, while Grasshopper
                // calls SolveInstance once per item of an item-access input.
                destination = Cast<T>(items[0]);
                return true;
            }

            public bool GetDataList<T>(int index, List<T> list)
            {
                var items = Items(index);
                if (items == null)
                    return false;
                list.AddRange(items.Select(Cast<T>));
                return true;
            }

            public bool SetData(int index, object data) => SetDataList(index, new[] { data });

            public bool SetDataList(int index, IEnumerable data)
            {
                component.Params.Output[index].ClearData();
                component.Params.Output[index].AddVolatileDataList(new GH_Path(0), data);
                return true;
            }
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    /// <summary>The one parameter kind of this stand-in: TypeName tells which Grasshopper parameter it stands for.</summary>
    public class Param_GenericObject : GH_Param<IGH_Goo>
    {
        public Param_GenericObject(string typeName, string name, string nickname, string description, GH_ParamAccess access, params object[] persistentData)
            : base(name, nickname, description, "Params", "Primitive", access)
        {
            TypeName = typeName;
            PersistentData = persistentData;
        }

        public string TypeName { get; }
        public IReadOnlyList<object> PersistentData { get; }
        /// <summary>
        /// This stub gives Guid.Empty, while Grasshopper's own parameter has a fixed, non-empty id.
        /// </summary>
        public override Guid ComponentGuid => Guid.Empty;
    }
}

namespace Grasshopper.Kernel.Data
{
    public class GH_Path
    {
        public GH_Path(params int[] indices) => Indices = indices;

        public int[] Indices { get; }
    }

    /// <summary>A data tree of one branch at most.</summary>
    public class GH_Structure<T> where T : class, IGH_Goo
    {
        private List<T> branch;

        public int PathCount => branch == null ? 0 : 1;
        public int DataCount => branch?.Count ?? 0;

        public IEnumerable<IGH_Goo> AllData(bool skipNulls) => (branch ?? new List<T>()).Where(item => !skipNulls || item != null);

        public void EnsurePath(GH_Path path) => branch = branch ?? new List<T>();

        internal void Insert(T item, int index)
        {
            EnsurePath(null);
            while (branch.Count <= index)
                branch.Add(null);
            branch[index] = item;
        }

        internal void Clear() => branch = null;
    }
}

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        object ScriptVariable();
    }

    public class GH_String : IGH_Goo
    {
        public GH_String(string value) => Value = value;

        public string Value { get; }
        public object ScriptVariable() => Value;
        public override string ToString() => Value;
    }

    public class GH_ObjectWrapper : IGH_Goo
    {
        public GH_ObjectWrapper(object value) => Value = value;

        public object Value { get; }
        public object ScriptVariable() => Value;
        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);
    }
}
