// Stand-in for RhinoCommon (the host's SDK, not served by any registry): reading a .3dm file.
// The plug-in's .3dm symbols are blank placeholders, so only an empty file can be read here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Rhino.Geometry;

namespace Rhino.FileIO
{
    /// <summary>The contents of a .3dm file: its objects.</summary>
    public class File3dm : IDisposable
    {
        public File3dmObjectTable Objects { get; } = new File3dmObjectTable();

        /// <summary>Rhino frees the file's native memory here; this stand-in holds none.</summary>
        public void Dispose() { }

        /// <summary>
        /// Reads the file. An empty file holds no model and gives no objects; the openNURBS
        /// format of a real model cannot be read by this stand-in, which throws
        /// NotSupportedException. A missing file throws FileNotFoundException.
        /// </summary>
        public static File3dm Read(string path)
        {
            if (new FileInfo(path).Length == 0)
                return new File3dm();
            throw new NotSupportedException("Reading a .3dm model is not supported by this RhinoCommon stand-in: " + path);
        }
    }

    /// <summary>An object of a .3dm file.</summary>
    public class File3dmObject
    {
        public GeometryBase Geometry { get; internal set; }
    }

    /// <summary>The objects of a .3dm file.</summary>
    public class File3dmObjectTable : IEnumerable<File3dmObject>
    {
        private readonly List<File3dmObject> _objects = new List<File3dmObject>();

        public int Count => _objects.Count;

        public IEnumerator<File3dmObject> GetEnumerator() => _objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
