// Stand-in for Grasshopper (the host's SDK, not served by any registry): data paths and trees.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>The address of a branch in a tree: a list of integers, written "{0;1}".</summary>
    public class GH_Path : IComparable<GH_Path>, IEquatable<GH_Path>
    {
        private readonly int[] _indices;

        public GH_Path(params int[] indices) { _indices = (int[])(indices ?? new int[0]).Clone(); }
        public GH_Path(GH_Path other) : this(other._indices) { }


        /// <summary>A new path with one more element at the end; this path is left as it is.</summary>
        public GH_Path AppendElement(int element) => new GH_Path(_indices.Concat(new[] { element }).ToArray());

        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(_indices.Length, other._indices.Length); i++)
                if (_indices[i] != other._indices[i]) return _indices[i].CompareTo(other._indices[i]);
            return _indices.Length.CompareTo(other._indices.Length);
        }

        public bool Equals(GH_Path other) => other is object && _indices.SequenceEqual(other._indices);
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() => _indices.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", _indices) + "}";
    }

    /// <summary>What every tree offers without knowing its item type.</summary>
    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        int PathCount { get; }
        int DataCount { get; }
        bool IsEmpty { get; }
        IList get_Branch(GH_Path path);
    }

    /// <summary>A tree of goo: branches kept in path order.</summary>
    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly SortedList<GH_Path, List<T>> _branches = new SortedList<GH_Path, List<T>>();

        public IList<GH_Path> Paths => _branches.Keys;
        public IList<List<T>> Branches => _branches.Values;
        public int PathCount => _branches.Count;
        public int DataCount => _branches.Values.Sum(b => b.Count);
        public bool IsEmpty => DataCount == 0;

        public bool PathExists(GH_Path path) => _branches.ContainsKey(path);
        public GH_Path get_Path(int index) => _branches.Keys[index];

        /// <summary>The branch at the path, or null when the tree has no such path.</summary>
        public IList get_Branch(GH_Path path) => _branches.TryGetValue(path, out var b) ? b : null;

        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        public List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var branch))
                _branches.Add(path, branch = new List<T>());
            return branch;
        }

        /// <summary>Every item, branch after branch; nulls left out unless asked for.</summary>
        public IEnumerable<T> AllData(bool skipNulls) =>
            _branches.Values.SelectMany(b => b).Where(x => !skipNulls || x != null);
    }
}

namespace Grasshopper
{
    using Grasshopper.Kernel.Data;

    /// <summary>A tree of plain values (not goo), as scripts and components build them.</summary>
    public class DataTree<T> : IGH_Structure
    {
        private readonly SortedList<GH_Path, List<T>> _branches = new SortedList<GH_Path, List<T>>();

        public IList<GH_Path> Paths => _branches.Keys;
        public int PathCount => _branches.Count;
        public int DataCount => _branches.Values.Sum(b => b.Count);
        public bool IsEmpty => DataCount == 0;
        public List<T> Branch(GH_Path path) => _branches.TryGetValue(path, out var b) ? b : null;
        IList IGH_Structure.get_Branch(GH_Path path) => Branch(path);

        public void Add(T data, GH_Path path) => EnsurePath(path).Add(data);
        /// <summary>Adds the items to the branch (made, even when there are none).</summary>
        public void AddRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        public List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var branch))
                _branches.Add(path, branch = new List<T>());
            return branch;
        }

        /// <summary>Gives the branches, in their order, the paths {0}, {1}, {2}...</summary>
        public void RenumberPaths()
        {
            var branches = _branches.Values.ToList();
            _branches.Clear();
            for (int i = 0; i < branches.Count; i++) _branches.Add(new GH_Path(i), branches[i]);
        }
    }
}
