// Stand-in for RhinoCommon (the host's SDK, not served by any registry): layers and the
// document's layer table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Rhino.DocObjects.Tables;

namespace Rhino.DocObjects
{
    /// <summary>
    /// A document layer. Id is fixed when the layer is made; Index is set when it is added to a
    /// layer table (-1 before).
    /// </summary>
    public class Layer
    {
        internal LayerTable Table;

        public Guid Id { get; } = Guid.NewGuid();

        public int Index { get; internal set; } = -1;

        public string Name { get; set; } = string.Empty;

        /// <summary>Guid.Empty for a top-level layer.</summary>
        public Guid ParentLayerId { get; set; } = Guid.Empty;

        public Color Color { get; set; } = Color.Black;

        /// <summary>The names from the top-level ancestor down to this layer, joined by "::".</summary>
        public string FullPath
        {
            get
            {
                string path = Name;
                Layer parent = Table?.FindId(ParentLayerId);
                while (parent != null)
                {
                    path = parent.Name + "::" + path;
                    parent = Table.FindId(parent.ParentLayerId);
                }
                return path;
            }
        }
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>The document's layers in index order; index 0 is the "Default" layer.</summary>
    public class LayerTable : IEnumerable<Layer>
    {
        private readonly List<Layer> _layers = new List<Layer>();

        internal LayerTable()
        {
            Add(new Layer { Name = "Default" });
        }

        /// <summary>Adds the layer at the end of the table and returns its index.</summary>
        public int Add(Layer layer)
        {
            layer.Index = _layers.Count;
            layer.Table = this;
            _layers.Add(layer);
            return layer.Index;
        }

        /// <summary>The first layer whose Name is the given name, or null.</summary>
        public Layer FindName(string layerName)
        {
            return _layers.Find(l => l.Name == layerName);
        }

        /// <summary>The layer at the index, or null when there is none.</summary>
        public Layer FindIndex(int index)
        {
            return index >= 0 && index < _layers.Count ? _layers[index] : null;
        }

        /// <summary>The layer with the id, or null (always null for Guid.Empty).</summary>
        public Layer FindId(Guid layerId)
        {
            return layerId == Guid.Empty ? null : _layers.Find(l => l.Id == layerId);
        }

        public IEnumerator<Layer> GetEnumerator() => _layers.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
