using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using static Grasshopper.Instances;

namespace CustomUI {
    /// <summary>
    /// Adds a clickable push button + text and optional spacer label to the bottom of a component.
    /// </summary>
    public class ButtonUIAttributes : GH_ComponentAttributes {
        private readonly string _buttonText;
        private readonly string SpacerTxt;

        private RectangleF _buttonBounds;
        private RectangleF _spacerBounds;

        private readonly Action _clickHandler;
        private bool _mouseOver;
        private bool _mouseDown;

        /// <summary>
        /// Creates button UI elements on the component's attributes.
        /// </summary>
        /// <param name="owner">Component owning these attributes.</param>
        /// <param name="buttonText">Text shown on the button.</param>
        /// <param name="clickHandler">Action invoked when the button is clicked.</param>
        /// <param name="spacerText">Optional label above the button.</param>
        public ButtonUIAttributes(GH_Component owner, string buttonText, Action clickHandler, string spacerText = "") : base(owner) {
            _buttonText = buttonText;
            _clickHandler = clickHandler;
            SpacerTxt = spacerText;
        }

        /// <summary>True if the button was clicked since the last reset.</summary>
        public bool WasClicked { get; private set; }

        /// <summary>Resets the <see cref="WasClicked"/> flag.</summary>
        public void ResetClick() => WasClicked = false;

        /// <summary>
        /// Expands the component bounds to fit button and spacer, shifting ports.
        /// </summary>
        protected override void Layout() {
            base.Layout();

            // Width is the wider of the button text and the optional spacer label, plus 20 units.
            float resizedBoxWidth = MathF.Max(
                GH_FontServer.StringWidth(_buttonText, GH_FontServer.Standard),
                string.IsNullOrEmpty(SpacerTxt) ? 0 : GH_FontServer.StringWidth(SpacerTxt, GH_FontServer.Small)
            ) + 20;
            FixLayout(resizedBoxWidth);

            int button_box_margin = 2;

            int spacer_height = 0;
            if (!string.IsNullOrEmpty(SpacerTxt)) {
                spacer_height = 10;
                _spacerBounds = new RectangleF(Bounds.X, Bounds.Bottom + button_box_margin / 2, Bounds.Width, spacer_height);
            }

            int button_height = 20;
            _buttonBounds = new RectangleF(
                Bounds.X + button_box_margin * 2,
                Bounds.Bottom + spacer_height + button_box_margin * 2,
                Bounds.Width - button_box_margin * 4,
                button_height
            );

            Bounds = new RectangleF(
                Bounds.X,
                Bounds.Y,
                Bounds.Width,
                Bounds.Height + spacer_height + button_height + button_box_margin * 4
            );
        }

        /// <summary>
        /// Draws spacer text, button background, border, and label on the component canvas.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) {
            base.Render(canvas, graphics, channel);
            if (channel != GH_CanvasChannel.Objects) return;

            using Font sf_std = new Font(GH_FontServer.Standard.FontFamily, GH_FontServer.Standard.Size / GH_GraphicsUtil.UiScale, FontStyle.Regular);
            using Font sf_sml = new Font(GH_FontServer.Small.FontFamily, GH_FontServer.Small.Size / GH_GraphicsUtil.UiScale, FontStyle.Regular);

            if (!string.IsNullOrEmpty(SpacerTxt)) {
                using var spacerPen = new Pen(ButtonColours.SpacerColour);
                graphics.DrawString(SpacerTxt, sf_sml, ButtonColours.AnnotationTextDark, _spacerBounds, GH_TextRenderingConstants.CenterCenter);

                // Divider lines from each edge toward the centred label, 4 units clear of the text.
                float textWidth = GH_FontServer.StringWidth(SpacerTxt, sf_sml);
                float lineDist = (_spacerBounds.Width - textWidth) / 2 - 4;
                float midY = _spacerBounds.Y + _spacerBounds.Height / 2;
                graphics.DrawLine(spacerPen, _spacerBounds.X, midY, _spacerBounds.X + lineDist, midY);
                graphics.DrawLine(spacerPen, _spacerBounds.X + lineDist + textWidth + 8, midY, _spacerBounds.Right, midY);
            }

            using var path = RoundedRect(_buttonBounds, 2);
            using var fillBrush = _mouseDown ? ButtonColours.ClickedButtonColour :
                            (_mouseOver ? ButtonColours.HoverButtonColour : ButtonColours.ButtonColor);
            var borderColor = _mouseDown ? ButtonColours.ClickedBorderColour :
                              (_mouseOver ? ButtonColours.HoverBorderColour : ButtonColours.BorderColour);
            graphics.FillPath(fillBrush, path);
            using (var borderPen = new Pen(borderColor, _mouseDown ? 0.8f : 0.5f)) {
                graphics.DrawPath(borderPen, path);
            }
            graphics.DrawString(_buttonText, sf_std, ButtonColours.AnnotationTextBright, _buttonBounds, GH_TextRenderingConstants.CenterCenter);
        }

        /// <summary>
        /// Widens the component to <paramref name="minWidth"/>, keeping it centred and its ports on its edges.
        /// </summary>
        private void FixLayout(float minWidth) {
            if (minWidth <= Bounds.Width) return;
            var delta = minWidth - Bounds.Width;
            Bounds = new RectangleF(Bounds.X - delta / 2, Bounds.Y, minWidth, Bounds.Height);

            foreach (var param in Owner.Params.Output) {
                var pivot = param.Attributes.Pivot;
                param.Attributes.Pivot = new PointF(pivot.X + delta / 2, pivot.Y);
                param.Attributes.Bounds = param.Attributes.Bounds with { X = param.Attributes.Bounds.X + delta / 2 };
            }

            foreach (var param in Owner.Params.Input) {
                var pivot = param.Attributes.Pivot;
                param.Attributes.Pivot = new PointF(pivot.X - delta / 2, pivot.Y);
                param.Attributes.Bounds = param.Attributes.Bounds with { X = param.Attributes.Bounds.X - delta / 2 };
            }
        }

        /// <summary>
        /// Handles mouse down events on the button.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) {
            if (e.Button == MouseButtons.Left && _buttonBounds.Contains(e.CanvasLocation)) {
                _mouseDown = true;
                Owner.OnDisplayExpired(false);
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseDown(sender, e);
        }

        /// <summary>
        /// Handles mouse-up: a press and release inside the button is a click.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) {
            if (e.Button == MouseButtons.Left && _mouseDown) {
                _mouseDown = false;
                Owner.OnDisplayExpired(false);
                if (_buttonBounds.Contains(e.CanvasLocation)) {
                    WasClicked = true;
                    _clickHandler?.Invoke();
                }
                CursorServer.ResetCursor(sender);
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseUp(sender, e);
        }

        /// <summary>
        /// Handles mouse-move for hover highlighting.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) {
            bool over = _buttonBounds.Contains(e.CanvasLocation);
            if (over != _mouseOver) {
                _mouseOver = over;
                Owner.OnDisplayExpired(false);
                if (_mouseOver) {
                    sender.Cursor = Cursors.Hand;
                    return GH_ObjectResponse.Handled;
                }
                CursorServer.ResetCursor(sender);
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseMove(sender, e);
        }

        /// <summary>
        /// Generates a rounded-rectangle path for drawing.
        /// </summary>
        private static GraphicsPath RoundedRect(RectangleF bounds, int radius) {
            var diameter = radius * 2;
            var arc = new RectangleF(bounds.Location, new Size(diameter, diameter));
            GraphicsPath path = new GraphicsPath();
            path.AddArc(arc, 180, 90);
            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270, 90);
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0, 90);
            arc.X = bounds.Left;
            path.AddArc(arc, 90, 90);
            path.CloseFigure();
            return path;
        }
    }
}
