// Stand-in for Grasshopper (the host's SDK, not served by any registry): how SolveInstance reads
// its inputs and writes its outputs. A component runs once a solution with its data as given: an
// item input reads the first item, a list input all items (branch after branch), a tree input the
// whole tree; SetData and SetDataList fill branch {0}, SetDataTree the whole tree.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_Structure tree);
    }

    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _component;

        public GH_DataAccess(GH_Component component) { _component = component; }

        private GH_Param Input(int index) =>
            index >= 0 && index < _component.Params.Input.Count ? (GH_Param)_component.Params.Input[index] : null;
        private GH_Param Output(int index) =>
            index >= 0 && index < _component.Params.Output.Count ? (GH_Param)_component.Params.Output[index] : null;

        private static IEnumerable<object> Items(IGH_Structure data) =>
            data.Paths.SelectMany(p => data.get_Branch(p).Cast<object>());

        private void ConversionFailed(GH_Param param, object item, System.Type type) =>
            _component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                $"Input parameter {param.NickName}: {(item as IGH_Goo)?.TypeName ?? item.GetType().Name} does not convert to {type.Name}");

        /// <summary>The first item; false when there is none, it is null, or it does not convert.</summary>
        public bool GetData<T>(int index, ref T destination)
        {
            var param = Input(index);
            if (param == null) return false;
            var item = Items(param.VolatileData).FirstOrDefault();
            if (item == null) return false;
            if (!GH_Convert.TryConvert(item, typeof(T), out var result))
            {
                ConversionFailed(param, item, typeof(T));
                return false;
            }
            destination = (T)result;
            return true;
        }

        /// <summary>Replaces the list's contents with every item (nulls only for reference types).</summary>
        public bool GetDataList<T>(int index, List<T> list)
        {
            var param = Input(index);
            if (param == null || list == null) return false;
            list.Clear();
            foreach (var item in Items(param.VolatileData))
            {
                if (item == null)
                {
                    if (!typeof(T).IsValueType) list.Add(default);
                    continue;
                }
                if (GH_Convert.TryConvert(item, typeof(T), out var result)) list.Add((T)result);
                else ConversionFailed(param, item, typeof(T));
            }
            return true;
        }

        /// <summary>The whole tree, each item as T (an unconverted item becomes null).</summary>
        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            var param = Input(index);
            if (param == null) return false;
            var data = param.VolatileData;
            foreach (var path in data.Paths)
            {
                var branch = tree.EnsurePath(path);
                foreach (var item in data.get_Branch(path))
                {
                    if (item != null && GH_Convert.TryConvert(item, typeof(T), out var result)) branch.Add((T)result);
                    else
                    {
                        if (item != null) ConversionFailed(param, item, typeof(T));
                        branch.Add(default);
                    }
                }
            }
            return true;
        }

        public bool SetData(int index, object data)
        {
            var param = Output(index);
            if (param == null) return false;
            param.SetBranch(new GH_Path(0), new[] { data });
            return true;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            var param = Output(index);
            if (param == null || data == null) return false;
            param.SetBranch(new GH_Path(0), data);
            return true;
        }

        public bool SetDataTree(int index, IGH_Structure tree)
        {
            var param = Output(index);
            if (param == null || tree == null) return false;
            param.ClearData();
            foreach (var path in tree.Paths) param.SetBranch(path, tree.get_Branch(path));
            return true;
        }
    }
}
