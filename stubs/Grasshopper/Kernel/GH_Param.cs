// Stand-in for Grasshopper (the host's SDK, not served by any registry): parameters, which hold a
// component's input and output data, convert it to their type and pass it along wires.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_Param
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        /// <summary>The name of the data type the parameter holds, e.g. "Text".</summary>
        string TypeName { get; }
        GH_ParamAccess Access { get; set; }
        /// <summary>An optional input lets its component solve without data.</summary>
        bool Optional { get; set; }
        /// <summary>The outputs wired into this input.</summary>
        IList<IGH_Param> Sources { get; }
        /// <summary>The inputs this output is wired into.</summary>
        IList<IGH_Param> Recipients { get; }
        /// <summary>Wires an output into this input (and expires its component).</summary>
        void AddSource(IGH_Param source);
        /// <summary>The data of the last solution, converted to this parameter's type.</summary>
        IGH_Structure VolatileData { get; }
        /// <summary>The data set on an unwired input (its default, or what the user typed).</summary>
        IGH_Structure PersistentData { get; }
        /// <summary>Sets the persistent data to these values, in branch {0}, converted to the type.</summary>
        void SetPersistentData(params object[] values);
        /// <summary>Sets the persistent data to the tree (plain values or goo), converted to the type.</summary>
        void SetPersistentData(IGH_Structure data);
        IGH_Attributes Attributes { get; set; }
    }

    /// <summary>The part of a parameter that does not depend on its goo type.</summary>
    public abstract class GH_Param : GH_DocumentObject, IGH_Param
    {
        protected GH_Param() : base("", "", "", "Params", "Primitive") { }

        public abstract string TypeName { get; }
        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }
        public IList<IGH_Param> Sources { get; } = new List<IGH_Param>();
        public IList<IGH_Param> Recipients { get; } = new List<IGH_Param>();
        public abstract IGH_Structure VolatileData { get; }
        public abstract IGH_Structure PersistentData { get; }

        /// <summary>The component that owns this parameter.</summary>
        internal GH_Component Owner { get; set; }

        public override GH_Document OnPingDocument() => Owner?.OnPingDocument();
        public override void CreateAttributes() => m_attributes = new GH_LinkedParamAttributes(this);

        public void AddSource(IGH_Param source)
        {
            Sources.Add(source);
            source.Recipients.Add(this);
            Owner?.ExpireDownstream();
        }

        public void SetPersistentData(params object[] values)
        {
            var tree = new GH_Structure<IGH_Goo>();
            tree.EnsurePath(new GH_Path(0));
            foreach (var v in values) tree.Append(GH_Convert.ToGoo(v), new GH_Path(0));
            SetPersistentData(tree);
        }

        public abstract void SetPersistentData(IGH_Structure data);

        internal abstract IEnumerable<IGH_Goo> VolatileGoo { get; }
        internal abstract void ClearData();
        /// <summary>Fills the volatile data from the sources, or from the persistent data when unwired.</summary>
        internal abstract void CollectData();
        /// <summary>Adds items to one branch of the volatile data, made even when there are none (an output's SetData, SetDataList, SetDataTree).</summary>
        internal abstract void AddToBranch(GH_Path path, IEnumerable items);
    }

    public abstract class GH_Param<T> : GH_Param where T : class, IGH_Goo
    {
        protected GH_Structure<T> m_data = new GH_Structure<T>();
        private GH_Structure<T> _persistent = new GH_Structure<T>();

        public override IGH_Structure VolatileData => m_data;
        public override IGH_Structure PersistentData => _persistent;
        internal override IEnumerable<IGH_Goo> VolatileGoo => m_data.AllData(true).Cast<IGH_Goo>();

        public override void SetPersistentData(IGH_Structure data)
        {
            var tree = new GH_Structure<T>();
            foreach (var path in data.Paths)
            {
                var branch = tree.EnsurePath(path);
                foreach (var item in data.get_Branch(path))
                {
                    if (item != null && !GH_Convert.TryConvert(item, typeof(T), out _))
                        throw new InvalidCastException($"{NickName}: {item} does not convert to {TypeName}.");
                    branch.Add(Convert(item));
                }
            }
            _persistent = tree;
            Owner?.ExpireDownstream();
        }

        internal override void ClearData() => m_data = new GH_Structure<T>();

        internal override void CollectData()
        {
            ClearData();
            if (Sources.Count == 0)
            {
                foreach (var path in _persistent.Paths)
                    m_data.AppendRange(_persistent.get_Branch(path).Cast<T>(), path);
                return;
            }
            foreach (var source in Sources)
                foreach (var path in source.VolatileData.Paths)
                {
                    var branch = m_data.EnsurePath(path);
                    foreach (var item in source.VolatileData.get_Branch(path)) branch.Add(Convert(item));
                }
        }

        internal override void AddToBranch(GH_Path path, IEnumerable items)
        {
            var branch = m_data.EnsurePath(path);
            foreach (var item in items) branch.Add(Convert(item));
        }

        /// <summary>The item as this parameter's goo; a failed conversion gives null and an error.</summary>
        protected T Convert(object item)
        {
            if (item == null) return null;
            if (GH_Convert.TryConvert(item, typeof(T), out var result)) return (T)result;
            var from = item is IGH_Goo goo ? goo.TypeName : item.GetType().Name;
            Owner?.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {from} to {TypeName}");
            return null;
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_String : GH_Param<GH_String> { public override string TypeName => "Text"; }
    public class Param_Number : GH_Param<GH_Number> { public override string TypeName => "Number"; }
    public class Param_Integer : GH_Param<GH_Integer> { public override string TypeName => "Integer"; }
    public class Param_Boolean : GH_Param<GH_Boolean> { public override string TypeName => "Boolean"; }
    public class Param_Colour : GH_Param<GH_Colour> { public override string TypeName => "Colour"; }
    public class Param_Point : GH_Param<GH_Point> { public override string TypeName => "Point"; }
    public class Param_Curve : GH_Param<GH_Curve> { public override string TypeName => "Curve"; }
    public class Param_Brep : GH_Param<GH_Brep> { public override string TypeName => "Brep"; }
    /// <summary>Any geometry: curves, breps, points and other Rhino geometry.</summary>
    public class Param_Geometry : GH_Param<IGH_GeometricGoo> { public override string TypeName => "Geometry"; }
    /// <summary>Any data at all.</summary>
    public class Param_GenericObject : GH_Param<IGH_Goo> { public override string TypeName => "Generic Data"; }
}
