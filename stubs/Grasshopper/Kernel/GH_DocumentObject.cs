// Stand-in for Grasshopper (the host's SDK, not served by any registry): what every object on the
// canvas has (names, icon, attributes, document), and the attributes interface.
using System;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel
{
    /// <summary>The canvas side of an object: where it sits, its layout, drawing and mouse handling.</summary>
    public interface IGH_Attributes
    {
        PointF Pivot { get; set; }
        RectangleF Bounds { get; set; }
        /// <summary>Marks the layout as stale; the next PerformLayout lays out again.</summary>
        void ExpireLayout();
        /// <summary>Lays out (Bounds, and the params' Pivot and Bounds) if the layout is stale.</summary>
        void PerformLayout();
        /// <summary>Lays out if needed, then draws one channel on canvas.Graphics.</summary>
        void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel);
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e);
    }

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
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public Guid InstanceGuid { get; } = Guid.NewGuid();
        public virtual GH_Exposure Exposure => GH_Exposure.primary;

        protected virtual Bitmap Icon => null;
        /// <summary>The toolbar and canvas icon, as the object draws it.</summary>
        public Bitmap Icon_24x24 => Icon;

        /// <summary>The attributes, made by CreateAttributes the first time they are asked for.</summary>
        public IGH_Attributes Attributes
        {
            get
            {
                if (m_attributes == null) CreateAttributes();
                return m_attributes;
            }
            set => m_attributes = value;
        }

        public abstract void CreateAttributes();

        /// <summary>The document the object is in, or null.</summary>
        public virtual GH_Document OnPingDocument() => m_document;
        internal GH_Document m_document;

        public virtual void AddedToDocument(GH_Document document) { }
        public virtual void RemovedFromDocument(GH_Document document) { }

        public override string ToString() => $"{Name} ({NickName})";
    }
}
