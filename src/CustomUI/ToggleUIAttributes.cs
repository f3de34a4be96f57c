/*
 * Adds a clickable on/off button, with an optional centred caption flanked by lines, below a
 * Grasshopper component's normal body. Layout first widens the body to fit the longest label,
 * moving the input and output ports outward to match. It then stacks the caption strip and the
 * button under the body and grows Bounds to cover them. Render and the mouse handlers both read
 * the rectangles that Layout stores, so hit-testing matches what is drawn. A completed click flips
 * IsOn, sets WasToggled, calls the supplied handler and redraws. Colours come from the nested
 * ButtonColours palette.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using static Grasshopper.Instances;

namespace CustomUI {
    /// <summary>
    /// Adds a clickable toggle button + text and optional spacer label to the bottom of a component.
    /// </summary>
    public class ToggleUIAttributes : GH_ComponentAttributes {
        /// <summary>
        /// Labels drawn on the button when IsOn is true or false; both are also measured in Layout
        /// to set the minimum width.
        /// </summary>
        private readonly string _onText;
        private readonly string _offText;
        /// <summary>
        /// Caption for the strip above the button; a null or empty value removes the strip and its
        /// height entirely.
        /// </summary>
        private readonly string SpacerTxt;

        /// <summary>
        /// Set by Layout and read by Render and every mouse handler, so hit-testing always uses the
        /// last layout pass.
        /// </summary>
        private RectangleF _toggleBounds;
        private RectangleF _spacerBounds;

        private readonly Action<bool> _toggleHandler;
        /// <summary>
        /// Hover and pressed state pick the fill, border and highlight strength in Render; Cleanup
        /// clears both.
        /// </summary>
        private bool _mouseOver;
        private bool _mouseDown;

        /// <summary>
        /// Creates toggle UI elements on the component's attributes.
        /// </summary>
        /// <param name="owner">Component owning these attributes.</param>
        /// <param name="onText">Text shown when toggle is ON.</param>
        /// <param name="offText">Text shown when toggle is OFF.</param>
        /// <param name="toggleHandler">Action invoked with new toggle state.</param>
        /// <param name="spacerText">Optional label above the toggle.</param>
        public ToggleUIAttributes(
            GH_Component owner,
            string onText, string offText,
            Action<bool> toggleHandler,
            string spacerText = ""
        ) : base(owner) {
            // IsOn starts false, so the off text is shown until the first click.
            _onText = onText;
            _offText = offText;
            _toggleHandler = toggleHandler;
            SpacerTxt = spacerText; 
        }

        /// <summary>Indicates whether the toggle is currently ON.</summary>
        public bool IsOn { get; private set; }

        /// <summary>True if the toggle was flipped since the last reset.</summary>
        public bool WasToggled { get; private set; }

        /// <summary>Resets the <see cref="WasToggled"/> flag.</summary>
        public void ResetToggle() => WasToggled = false;

        /// <summary>
        /// Expands the component bounds to fit toggle and spacer, shifting ports.
        /// </summary>
        protected override void Layout() {
            // The base layout runs first so FixLayout and the steps below measure and extend the
            // body and port positions it has just placed.
            base.Layout();

            // Width is the widest of the two button labels and the caption (caption measured in
            // the small font), plus 20 units of padding; for example, widths 30, 40 and 50 give a
            // minimum of 70.
            float resizedBoxWidth = MathF.Max(
                MathF.Max(
                    GH_FontServer.StringWidth(_onText, GH_FontServer.Standard),
                    GH_FontServer.StringWidth(_offText, GH_FontServer.Standard)
                     ),
                string.IsNullOrEmpty(SpacerTxt) ? 0 : GH_FontServer.StringWidth(SpacerTxt, GH_FontServer.Small)
            ) + 20;
            FixLayout(resizedBoxWidth);

            int toggle_box_margin = 2;

            int spacer_height = 0;
            if (!string.IsNullOrEmpty(SpacerTxt) ) {
                // The caption strip is 10 units tall and starts 1 unit below the body, since 2 / 2
                // is integer division.
                spacer_height = 10;

                _spacerBounds = new RectangleF(
                    Bounds.X,
                    Bounds.Bottom + toggle_box_margin / 2,
                    Bounds.Width,
                    spacer_height
                );
            }

            int toggle_height = 20;
            // The button is inset 4 units on the left and right and sits 4 units below the strip,
            // or below the body when there is no caption; with a body 100 wide it is 92 wide and
            // 20 tall.
            _toggleBounds = new RectangleF(
                Bounds.X + toggle_box_margin * 2,
                Bounds.Bottom + spacer_height + toggle_box_margin * 2,
                Bounds.Width - toggle_box_margin * 4,
                toggle_height
            );

            // The height grows by strip + button + 8 of margins, which is 38 with a caption and 28
            // without, so the canvas treats the added area as part of the component.
            Bounds = new RectangleF(
                Bounds.X,
                Bounds.Y,
                Bounds.Width,
                Bounds.Height + spacer_height + toggle_height + toggle_box_margin * 4
            );
        }

        /// <summary>
        /// Draws spacer text, toggle background, border, and label on the component canvas.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) {
            base.Render(canvas, graphics, channel);
            // Custom parts are painted only on the Objects channel; on other channels only the
            // base drawing runs.
            if (channel != GH_CanvasChannel.Objects) return;

            using Font sf_std = new Font(GH_FontServer.Standard.FontFamily, GH_FontServer.Standard.Size / GH_GraphicsUtil.UiScale, FontStyle.Regular);
            using Font sf_sml = new Font(GH_FontServer.Small.FontFamily, GH_FontServer.Small.Size / GH_GraphicsUtil.UiScale, FontStyle.Regular);

            if (!string.IsNullOrEmpty(SpacerTxt) ) {
                using var spacerPen = new Pen(ButtonColours.SpacerColour);
                graphics.DrawString(" ", sf_sml, ButtonColours.AnnotationTextDark,
                    new RectangleF(_spacerBounds.X, _spacerBounds.Y - 15, _spacerBounds.Width, 15),
                    new StringFormat { Alignment = StringAlignment.Center }
                );

                graphics.DrawString(SpacerTxt, sf_sml, ButtonColours.AnnotationTextDark,
                    _spacerBounds,
                    GH_TextRenderingConstants.CenterCenter
                );
                
                float textWidth = GH_FontServer.StringWidth(SpacerTxt, sf_sml);
                // Each side line stops 4 units short of the text: with a width of 100 and text 40
                // wide, lineDist is 26, the left line spans 0–26 and the right line spans 74–100.
                float lineDist = (_spacerBounds.Width - textWidth) / 2 - 4;

                graphics.DrawLine(spacerPen,
                _spacerBounds.X, _spacerBounds.Y + _spacerBounds.Height / 2,
                    _spacerBounds.X + lineDist, _spacerBounds.Y + _spacerBounds.Height / 2);

                graphics.DrawLine(spacerPen,
                    _spacerBounds.X + lineDist + textWidth + 8, _spacerBounds.Y + _spacerBounds.Height / 2,
                    _spacerBounds.X + _spacerBounds.Width, _spacerBounds.Y + _spacerBounds.Height / 2);
            }

            using var path = RoundedRect(_toggleBounds, toggle_radius: 2);
            // Every ButtonColours brush getter returns a new SolidBrush, so disposing it here is
            // required and does not affect later calls. Pressed takes priority over hover.
            using var fillBrush = _mouseDown ? ButtonColours.ClickedButtonColour :
                            (_mouseOver ? ButtonColours.HoverButtonColour : ButtonColours.ButtonColor);
            var borderColor = _mouseDown ? ButtonColours.ClickedBorderColour :
                              (_mouseOver ? ButtonColours.HoverBorderColour : ButtonColours.BorderColour);


            graphics.FillPath(fillBrush, path);
            using (var borderPen = new Pen(borderColor, _mouseDown ? 0.8f : 0.5f)) {
                graphics.DrawPath(borderPen, path);
            }
            // The overlay path is only the top 4 units of the button, with rounded top corners. It
            // is filled with translucent white (alpha 60 when idle, 40 when hovered, none when
            // pressed) to give a highlight.
            using (var overlayPath = RoundedRect(_toggleBounds, toggle_radius: 2, true)) {
                int alpha = _mouseDown ? 0 :
                                 (_mouseOver ? 40 : 60);
                using var overlayBrush = new SolidBrush(Color.FromArgb(alpha, 255, 255, 255));
                graphics.FillPath(overlayBrush, overlayPath);
            }
            string txt = IsOn ? _onText : _offText;
            graphics.DrawString(txt, sf_std, ButtonColours.AnnotationTextBright, _toggleBounds, GH_TextRenderingConstants.CenterCenter);
        }

        /// <summary>
        /// Ensures the component has a minimum <paramref name="minWidth"/> by resizing and shifting ports.
        /// </summary>
        private void FixLayout(float minWidth) {
            var old_width = Bounds.Width;
            // FixLayout only ever widens the body; a body already wide enough is left as is.
            if (minWidth <= old_width) return;

            var delta = minWidth - old_width;

            // The body grows by half the extra width on each side, so it stays centred on its old
            // position.
            Bounds = new RectangleF(
                Bounds.X - delta / 2,
                Bounds.Y,
                minWidth,
                Bounds.Height
            );

            // Outputs move right and inputs move left by delta / 2 so they stay attached to the
            // widened edges; for example, widening from 50 to 70 moves each side by 10.
            foreach (var param in base.Owner.Params.Output) {
                var pivot = param.Attributes.Pivot;
                var bounds = param.Attributes.Bounds;
                param.Attributes.Pivot = new PointF(
                    pivot.X + delta / 2, pivot.Y
                );
                param.Attributes.Bounds = new RectangleF(
                    bounds.X + delta / 2, bounds.Y, bounds.Width, bounds.Height
                );
            }

            foreach (var param in base.Owner.Params.Input) {
                var pivot = param.Attributes.Pivot;
                var bounds = param.Attributes.Bounds;
                param.Attributes.Pivot = new PointF(
                    pivot.X - delta / 2, pivot.Y
                );
                param.Attributes.Bounds = new RectangleF(
                    bounds.X - delta / 2, bounds.Y, bounds.Width, bounds.Height
                );
            }
        }

        /// <summary>
        /// Handles mouse down events for toggle interaction.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) {
            // Only a left press inside the button is captured; any other press goes to the base
            // behaviour such as selecting or dragging.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && _toggleBounds.Contains(e.CanvasLocation)) {
                _mouseDown = true;
                Owner.OnDisplayExpired(false);
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseDown(sender, e);
        }

        /// <summary>
        /// Handles mouse-up to flip the toggle and invoke callback.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) {
            // The toggle flips only if the press started on the button and the release also lands
            // on it, so dragging off before releasing cancels the click.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && _mouseDown) {
                _mouseDown = false;
                if (_toggleBounds.Contains(e.CanvasLocation)) {
                    IsOn = !IsOn;
                    // WasToggled stays true until ResetToggle is called, so the owner can poll it
                    // during a later solve.
                    WasToggled = true;
                    _toggleHandler?.Invoke(IsOn);
                    Owner.OnDisplayExpired(true);
                }
                Owner.OnDisplayExpired(false);
                CursorServer.ResetCursor(sender);
                // Release ends the mouse interaction begun by Handled in RespondToMouseDown.
                return GH_ObjectResponse.Release;
            }
            return base.RespondToMouseUp(sender, e);
        }

        /// <summary>
        /// Handles mouse-move for hover highlighting.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) {
            bool over = _toggleBounds.Contains(e.CanvasLocation);
            // Only changes between hovering and not hovering cause a redraw and a cursor change;
            // moves that keep the same state go to the base handler.
            if (over != _mouseOver) {
                _mouseOver = over;
                Owner.OnDisplayExpired(false);
                if (_mouseOver) {
                    sender.Cursor = Cursors.Hand;
                    return GH_ObjectResponse.Handled;
                } else {
                    CursorServer.ResetCursor(sender);
                    return GH_ObjectResponse.Release;
                }
            }
            return base.RespondToMouseMove(sender, e);
        }

        /// <summary>
        /// Generates a rounded-rectangle path for drawing.
        /// </summary>
        private static GraphicsPath RoundedRect(RectangleF bounds, int toggle_radius, bool overlay = false) {
            // Arcs are placed on a square of side 2 × radius, moved corner to corner clockwise
            // from the top-left corner (180°).
            var diameter = toggle_radius * 2;
            var size = new Size(diameter, diameter);
            var arc = new RectangleF(bounds.Location, size);
            GraphicsPath path = new GraphicsPath();

            if (overlay) {
                // In overlay mode the path is cut to the height of one corner square, and its
                // straight bottom edge is added below instead of the lower arcs.
                bounds.Height = diameter;
            }

            // A radius of 0 gives a plain rectangle, since zero-size arcs are not usable.
            if (toggle_radius == 0) {
                path.AddRectangle(bounds);
                return path;
            }

            path.AddArc(arc, 180, 90);

            arc.X = bounds.Right - diameter;
            path.AddArc(arc, 270, 90);

            if (!overlay) {
                arc.Y = bounds.Bottom - diameter;
                path.AddArc(arc, 0, 90);

                arc.X = bounds.Left;
                path.AddArc(arc, 90, 90);
            } else {
                path.AddLine(
                    new PointF(bounds.X + bounds.Width, bounds.Y + bounds.Height),
                    new PointF(bounds.X, bounds.Y + bounds.Height)
                );
            }

            path.CloseFigure();

            return path;
        }

        /// <summary>
        /// Measures the widest string from a list, using the provided Font for measurement.
        /// </summary>
        public static float MaxTextWidth(List<string> spacerTxts, Font font) {
            float max = 0;
            // Measures with a copy of the font scaled by UiScale, in the same way as Render. Each
            // width includes 8 units of padding, and an empty list returns 0.
            font = new Font(font.FontFamily, font.Size / GH_GraphicsUtil.UiScale, FontStyle.Regular);

            foreach (var str in spacerTxts) { 
                if (GH_FontServer.StringWidth(str, font) + 8 > max) max = GH_FontServer.StringWidth(str, font) + 8;
            }
            font.Dispose();

            return max;
        }

        /// <summary>
        /// Public cleanup hook: clears hover/down state and resets the cursor
        /// so nothing lingers on recompute or document clear.
        /// </summary>
        public void Cleanup() {
            // Both flags are cleared before the canvas is touched, so the reset happens even when
            // there is no active canvas; any exception from resetting the cursor is caught and
            // ignored.
            try {
                _mouseDown = false;
                _mouseOver = false;
                var canvas = Instances.ActiveCanvas;
                if (canvas != null) {
                    CursorServer.ResetCursor(canvas);
                }
            } catch { }
        }

        /// <summary>
        /// Color and brush definitions for drawing buttons, including hover and clicked states, based on a primary color
        /// </summary>
        public class ButtonColours {

            /// <summary>
            /// Base colour for the palette; every other shade is derived from it by linear
            /// blending.
            /// </summary>
            private static readonly Color Primary = Color.FromArgb(255, 55, 71, 79);
            /// <summary>
            /// With a ratio of 0.32, the channels 55, 71 and 79 blend toward white to 119, 129 and
            /// 135, and toward black to 37, 48 and 53; the int casts truncate.
            /// </summary>
            private static readonly Color Primary_light = WhiteOverlay(Primary, 0.32);
            private static readonly Color Primary_dark = Overlay(Primary, Color.Black, 0.32);

            /// <summary>
            /// Each access creates a new brush that the caller must dispose; Color values need no
            /// disposal.
            /// </summary>
            public static Brush ButtonColor => new SolidBrush(Primary);
            public static Brush ClickedButtonColor => new SolidBrush(Primary_light);

            public static Color BorderColour => Primary_dark;
            public static Color ClickedBorderColour => Primary;

            public static Color SpacerColour => Color.DarkGray;

            public static Brush AnnotationTextDark => Brushes.Black;
            public static Brush AnnotationTextBright => Brushes.White;

            public static Brush ClickedButtonColour => new SolidBrush(Primary_light);
            public static Brush HoverButtonColour => new SolidBrush(Overlay(Primary, Color.Black, 0.04));

            public static Color HoverBorderColour => WhiteOverlay(Primary, 0.86);
            /// <summary>
            /// Each channel is ratio × overlay + (1 − ratio) × original, with alpha forced to 255.
            /// The ratio is meant to lie in 0–1, because values outside that range can give
            /// channels outside 0–255, which Color.FromArgb rejects.
            /// </summary>
            public static Color WhiteOverlay(Color original, double ratio) {
                Color overlay = Color.White;

                return Color.FromArgb(255,
                    (int)(ratio * overlay.R + (1 - ratio) * original.R),
                    (int)(ratio * overlay.G + (1 - ratio) * original.G),
                    (int)(ratio * overlay.B + (1 - ratio) * original.B));
            }
            public static Color Overlay(Color original, Color overlay, double ratio) {
                return Color.FromArgb(255,
                    (int)(ratio * overlay.R + (1 - ratio) * original.R),
                    (int)(ratio * overlay.G + (1 - ratio) * original.G),
                    (int)(ratio * overlay.B + (1 - ratio) * original.B));
            }
        }
    }
}
