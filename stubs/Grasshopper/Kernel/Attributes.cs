// Stand-in for Grasshopper (the host's SDK, not served by any registry): attributes, the canvas
// side of components and their parameters (layout, drawing, mouse).
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel
{
    public abstract class GH_Attributes<T> : IGH_Attributes where T : class
    {
        private PointF _pivot;
        private bool _layoutExpired = true;

        protected GH_Attributes(T owner) { Owner = owner; }

        public T Owner { get; }

        /// <summary>Where the object sits on the canvas; moving it expires the layout.</summary>
        public virtual PointF Pivot
        {
            get => _pivot;
            set { _pivot = value; _layoutExpired = true; }
        }

        public virtual RectangleF Bounds { get; set; }

        public void ExpireLayout() => _layoutExpired = true;

        public void PerformLayout()
        {
            if (!_layoutExpired) return;
            _layoutExpired = false;
            Layout();
        }

        protected virtual void Layout() { }

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel)
        {
            PerformLayout();
            if (canvas?.Graphics != null) Render(canvas, canvas.Graphics, channel);
        }

        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    }
}

namespace Grasshopper.Kernel.Attributes
{
    /// <summary>
    /// A component's box: a column of input names on the left, the nickname in the middle and a
    /// column of output names on the right; Pivot is its top left corner.
    /// </summary>
    public class GH_ComponentAttributes : GH_Attributes<GH_Component>
    {
        private const float ParamHeight = 20;
        private const float BodyWidth = 24;

        public GH_ComponentAttributes(GH_Component owner) : base(owner) { }

        /// <summary>
        /// Sizes the box from the params (each column as wide as its widest name, each param 20
        /// high, the body tall enough for the nickname) and gives every param its Bounds and
        /// Pivot: inputs on the left edge, outputs on the right edge.
        /// </summary>
        protected override void Layout()
        {
            var inputs = Owner.Params.Input;
            var outputs = Owner.Params.Output;
            float inWidth = ColumnWidth(inputs.Select(p => p.NickName));
            float outWidth = ColumnWidth(outputs.Select(p => p.NickName));
            float height = System.Math.Max(System.Math.Max(inputs.Count, outputs.Count) * ParamHeight,
                GH_FontServer.StringWidth(Owner.NickName, GH_FontServer.Standard) + 12);

            var box = new RectangleF(Pivot.X, Pivot.Y, inWidth + BodyWidth + outWidth, height);
            Bounds = box;
            for (int i = 0; i < inputs.Count; i++)
            {
                float h = height / inputs.Count;
                var bounds = new RectangleF(box.X, box.Y + i * h, inWidth, h);
                inputs[i].Attributes.Bounds = bounds;
                inputs[i].Attributes.Pivot = new PointF(bounds.Left, bounds.Y + h / 2);
            }
            for (int i = 0; i < outputs.Count; i++)
            {
                float h = height / outputs.Count;
                var bounds = new RectangleF(box.Right - outWidth, box.Y + i * h, outWidth, h);
                outputs[i].Attributes.Bounds = bounds;
                outputs[i].Attributes.Pivot = new PointF(bounds.Right, bounds.Y + h / 2);
            }
        }

        private static float ColumnWidth(System.Collections.Generic.IEnumerable<string> names) =>
            names.Select(n => GH_FontServer.StringWidth(n, GH_FontServer.Standard) + 10f).DefaultIfEmpty(0f).Max();

        /// <summary>Wires: a curve from each source output into each input. Objects: the box and its names.</summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            var inputs = Owner.Params.Input;
            var outputs = Owner.Params.Output;
            if (channel == GH_CanvasChannel.Wires)
            {
                using (var pen = new Pen(Color.FromArgb(90, 90, 90), 2f))
                    foreach (var input in inputs)
                        foreach (var source in input.Sources)
                        {
                            var from = source.Attributes.Bounds;
                            var to = input.Attributes.Bounds;
                            var a = new PointF(from.Right, from.Y + from.Height / 2);
                            var b = new PointF(to.Left, to.Y + to.Height / 2);
                            float dx = System.Math.Max(20f, System.Math.Abs(b.X - a.X) / 2);
                            graphics.DrawBezier(pen, a, new PointF(a.X + dx, a.Y), new PointF(b.X - dx, b.Y), b);
                        }
                return;
            }
            if (channel != GH_CanvasChannel.Objects) return;

            var fill = Owner.Locked ? Color.FromArgb(190, 190, 190)
                : Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error ? Color.FromArgb(200, 80, 60)
                : Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning ? Color.FromArgb(240, 160, 40)
                : Color.FromArgb(160, 160, 160);
            using (var brush = new SolidBrush(fill))
                graphics.FillRectangle(brush, Bounds);
            graphics.DrawRectangle(Pens.Black, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);

            using (var left = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center })
            using (var right = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center })
            {
                foreach (var p in inputs)
                    graphics.DrawString(p.NickName, GH_FontServer.Standard, Brushes.Black, Inset(p.Attributes.Bounds), left);
                foreach (var p in outputs)
                    graphics.DrawString(p.NickName, GH_FontServer.Standard, Brushes.Black, Inset(p.Attributes.Bounds), right);
            }

            // The body: between the two columns, as high as the params (or the whole box).
            float bodyLeft = inputs.Count > 0 ? inputs.Max(p => p.Attributes.Bounds.Right) : Bounds.Left;
            float bodyRight = outputs.Count > 0 ? outputs.Min(p => p.Attributes.Bounds.Left) : Bounds.Right;
            float bodyBottom = inputs.Concat(outputs).Select(p => p.Attributes.Bounds.Bottom).DefaultIfEmpty(Bounds.Bottom).Max();
            var body = new RectangleF(bodyLeft, Bounds.Y, bodyRight - bodyLeft, bodyBottom - Bounds.Y);
            using (var brush = new SolidBrush(Color.FromArgb(60, 60, 60)))
                graphics.FillRectangle(brush, body);
            var state = graphics.Save();
            graphics.TranslateTransform(body.X + body.Width / 2, body.Y + body.Height / 2);
            graphics.RotateTransform(-90);
            graphics.DrawString(Owner.NickName, GH_FontServer.Standard, Brushes.White, PointF.Empty, GH_TextRenderingConstants.CenterCenter);
            graphics.Restore(state);
        }

        private static RectangleF Inset(RectangleF r) => new RectangleF(r.X + 4, r.Y, r.Width - 8, r.Height);
    }

    /// <summary>A component parameter's place on the canvas; its component lays it out.</summary>
    public class GH_LinkedParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_LinkedParamAttributes(IGH_Param owner) : base(owner) { }
    }
}
