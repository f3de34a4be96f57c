// Stand-in for Grasshopper (the host's SDK, not served by any registry): how SolveInstance reads
// its inputs and writes its outputs. A component runs once per iteration of its inputs, as
// Grasshopper runs it: a tree input is read whole in every run (a component of tree inputs alone
// runs once); otherwise it runs over the branches of its item and list inputs (as many as the
// most, the last branch of a shorter input repeating), and within a branch once per item of its
// item inputs (as many as the longest, the last item repeating), a list input reading its whole
// branch in every run. The path P of an iteration is that of the branch taken from the input with
// the most branches: SetData appends to P, SetDataList fills P (P;k when the branch runs more
// than once), SetDataTree adds its tree's branches.
using System;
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
        private readonly List<object>[] _taken;
        private readonly int _run;
        private readonly GH_Path _path;
        private readonly GH_Path _listPath;

        private GH_DataAccess(GH_Component component, List<object>[] taken, int run, GH_Path path, GH_Path listPath)
        {
            _component = component;
            _taken = taken;
            _run = run;
            _path = path;
            _listPath = listPath;
        }

        /// <summary>One data access per run of the component, in the order Grasshopper runs them.</summary>
        public static IEnumerable<GH_DataAccess> Iterations(GH_Component component)
        {
            var inputs = component.Params.Input;
            var iterated = inputs.Where(p => p.Access != GH_ParamAccess.tree).ToList();
            int branches = iterated.Select(p => p.VolatileData.PathCount).DefaultIfEmpty(0).Max();
            var lead = iterated.FirstOrDefault(p => p.VolatileData.PathCount == branches);
            var trees = inputs.Select(p => p.Access == GH_ParamAccess.tree ? Items(p.VolatileData).ToList() : null).ToArray();
            for (int b = 0; b < Math.Max(branches, 1); b++)
            {
                var taken = inputs.Select((p, i) => trees[i] ?? Branch(p.VolatileData, b)).ToArray();
                int runs = Math.Max(1, inputs.Select((p, i) => p.Access == GH_ParamAccess.item ? taken[i].Count : 0).DefaultIfEmpty(0).Max());
                var path = branches > 0 ? lead.VolatileData.Paths[b] : new GH_Path(0);
                for (int k = 0; k < runs; k++)
                    yield return new GH_DataAccess(component, taken, k, path, runs > 1 ? path.AppendElement(k) : path);
            }
        }

        /// <summary>Branch min(b, count - 1) of the data (empty when there is none).</summary>
        private static List<object> Branch(IGH_Structure data, int b) =>
            data.PathCount == 0 ? new List<object>() : data.get_Branch(data.Paths[Math.Min(b, data.PathCount - 1)]).Cast<object>().ToList();

        private GH_Param Input(int index) =>
            index >= 0 && index < _component.Params.Input.Count ? (GH_Param)_component.Params.Input[index] : null;
        private GH_Param Output(int index) =>
            index >= 0 && index < _component.Params.Output.Count ? (GH_Param)_component.Params.Output[index] : null;

        private static IEnumerable<object> Items(IGH_Structure data) =>
            data.Paths.SelectMany(p => data.get_Branch(p).Cast<object>());

        private void ConversionFailed(GH_Param param, object item, System.Type type) =>
            _component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                $"Input parameter {param.NickName}: {(item as IGH_Goo)?.TypeName ?? item.GetType().Name} does not convert to {type.Name}");

        /// <summary>This run's item; false when there is none, it is null, or it does not convert.</summary>
        public bool GetData<T>(int index, ref T destination)
        {
            var param = Input(index);
            if (param == null) return false;
            var items = _taken[index];
            var item = items.Count == 0 ? null : items[Math.Min(_run, items.Count - 1)];
            if (item == null) return false;
            if (!GH_Convert.TryConvert(item, typeof(T), out var result))
            {
                ConversionFailed(param, item, typeof(T));
                return false;
            }
            destination = (T)result;
            return true;
        }

        /// <summary>Replaces the list's contents with the branch's items (nulls only for reference types).</summary>
        public bool GetDataList<T>(int index, List<T> list)
        {
            var param = Input(index);
            if (param == null || list == null) return false;
            list.Clear();
            foreach (var item in _taken[index])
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
            param.AddToBranch(_path, new[] { data });
            return true;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            var param = Output(index);
            if (param == null || data == null) return false;
            param.AddToBranch(_listPath, data);
            return true;
        }

        public bool SetDataTree(int index, IGH_Structure tree)
        {
            var param = Output(index);
            if (param == null || tree == null) return false;
            foreach (var path in tree.Paths) param.AddToBranch(path, tree.get_Branch(path));
            return true;
        }
    }
}
