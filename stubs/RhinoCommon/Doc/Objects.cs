// Stand-in for RhinoCommon (the host's SDK, not served by any registry): document objects, their
// attributes and the document's object table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    /// <summary>Where an object's display colour comes from.</summary>
    public enum ObjectColorSource
    {
        ColorFromLayer = 0,
        ColorFromObject = 1,
    }

    /// <summary>
    /// An object's attributes: its layer, its own colour and where its display colour comes from,
    /// and its user strings (key/value text, kept in the order the keys were first set).
    /// </summary>
    public class ObjectAttributes
    {
        private readonly NameValueCollection _userStrings = new NameValueCollection(StringComparer.Ordinal);

        public int LayerIndex { get; set; }

        public Color ObjectColor { get; set; } = Color.Black;

        /// <summary>The colour comes from the layer unless this says it is the object's own.</summary>
        public ObjectColorSource ColorSource { get; set; } = ObjectColorSource.ColorFromLayer;

        /// <summary>Sets the value of a key, replacing any value it had.</summary>
        public bool SetUserString(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
                return false;
            _userStrings.Set(key, value);
            return true;
        }

        /// <summary>A copy of the user strings.</summary>
        public NameValueCollection GetUserStrings()
        {
            var copy = new NameValueCollection(StringComparer.Ordinal);
            copy.Add(_userStrings);
            return copy;
        }

        /// <summary>
        /// The colour the object is drawn in: its own colour when ColorSource says so, otherwise
        /// the colour of its layer in the document (black when the layer is missing).
        /// </summary>
        public Color DrawColor(RhinoDoc document)
        {
            if (ColorSource == ObjectColorSource.ColorFromObject)
                return ObjectColor;
            Layer layer = document?.Layers.FindIndex(LayerIndex);
            return layer != null ? layer.Color : Color.Black;
        }

        public ObjectAttributes Duplicate()
        {
            var copy = new ObjectAttributes
            {
                LayerIndex = LayerIndex,
                ObjectColor = ObjectColor,
                ColorSource = ColorSource,
            };
            copy._userStrings.Add(_userStrings);
            return copy;
        }
    }

    /// <summary>An object in the document: its id, its geometry and its attributes.</summary>
    public class RhinoObject
    {
        internal RhinoObject(Guid id, GeometryBase geometry, ObjectAttributes attributes)
        {
            Id = id;
            Geometry = geometry;
            Attributes = attributes;
        }

        public Guid Id { get; }

        public GeometryBase Geometry { get; }

        public ObjectAttributes Attributes { get; internal set; }
    }
}

namespace Rhino.DocObjects.Tables
{
    /// <summary>The document's objects, in the order they were added.</summary>
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly RhinoDoc _doc;
        private readonly List<RhinoObject> _objects = new List<RhinoObject>();

        internal ObjectTable(RhinoDoc doc)
        {
            _doc = doc;
        }

        public int Count => _objects.Count;

        /// <summary>
        /// Adds a copy of the geometry with a copy of the attributes (default attributes when
        /// null) and returns the new object's id; Guid.Empty when there is no geometry or the
        /// attributes name a layer the document lacks.
        /// </summary>
        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            attributes = attributes?.Duplicate() ?? new ObjectAttributes();
            if (geometry == null || _doc.Layers.FindIndex(attributes.LayerIndex) == null)
                return Guid.Empty;
            var obj = new RhinoObject(Guid.NewGuid(), geometry.Duplicate(), attributes);
            _objects.Add(obj);
            return obj.Id;
        }

        /// <summary>The object with the id, or null.</summary>
        public RhinoObject Find(Guid objectId)
        {
            return objectId == Guid.Empty ? null : _objects.Find(o => o.Id == objectId);
        }

        /// <summary>The objects on the layer (not on its sublayers), in table order.</summary>
        public RhinoObject[] FindByLayer(Layer layer)
        {
            return _objects.FindAll(o => o.Attributes.LayerIndex == layer.Index).ToArray();
        }

        /// <summary>
        /// Gives the object a copy of the new attributes; false when there is no such object or the
        /// attributes name a layer the document lacks. Nothing is reported here, quiet or not.
        /// </summary>
        public bool ModifyAttributes(Guid objectId, ObjectAttributes newAttributes, bool quiet)
        {
            RhinoObject obj = Find(objectId);
            if (obj == null || newAttributes == null || _doc.Layers.FindIndex(newAttributes.LayerIndex) == null)
                return false;
            obj.Attributes = newAttributes.Duplicate();
            return true;
        }

        public IEnumerator<RhinoObject> GetEnumerator() => _objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
