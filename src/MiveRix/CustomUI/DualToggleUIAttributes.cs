/*
 * Draws two push toggles, optionally under a captioned divider, below a Grasshopper component's
 * normal body, and turns left clicks on them into flipped boolean states. Layout widens the body
 * to fit the longest label, records rectangles for the divider and both buttons beneath it, then
 * grows Bounds to include them. Render and the mouse handlers reuse those rectangles. A press on a
 * button captures the mouse, and the matching release flips that button's state, sets the
 * WasToggled latch and calls the handler with both states. The nested ButtonColours class supplies
 * the blended colours and brushes used for drawing.
 */
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MiveRix.CustomUI
{
  public class DualToggleUIAttributes : GH_ComponentAttributes
  {
    private readonly string _toggle1OnText;
    private readonly string _toggle1OffText;
    private readonly string _toggle2OnText;
    private readonly string _toggle2OffText;
    /// <summary>
    /// Caption of the divider drawn above the buttons; an empty string means no divider and no
    /// space reserved for it.
    /// </summary>
    private readonly string SpacerTxt;
    /// <summary>
    /// Canvas rectangles set by Layout and read by Render and the mouse handlers for hit tests.
    /// </summary>
    private RectangleF _toggle1Bounds;
    private RectangleF _toggle2Bounds;
    private RectangleF _spacerBounds;

    /// <summary>
    /// Called after either button flips, with the current states of button one and button two in
    /// that order; it may be null.
    /// </summary>
    private readonly Action<bool, bool> _toggleHandler;
    private bool _mouseOverToggle1;
    private bool _mouseOverToggle2;
    /// <summary>
    /// Set on a left press inside a button and cleared on the next left release, whether or not
    /// that release lands inside the button.
    /// </summary>
    private bool _mouseDownToggle1;
    private bool _mouseDownToggle2;

    public bool IsToggle1On { get; private set; }
    public bool IsToggle2On { get; private set; }
    /// <summary>
    /// Latch set on every flip and cleared only by ResetToggle, so the owner can poll whether a
    /// click happened since its last reset.
    /// </summary>
    public bool WasToggled { get; private set; }

    public DualToggleUIAttributes(GH_Component owner, string toggle1OnText, string toggle1OffText,
                                string toggle2OnText, string toggle2OffText,
                                Action<bool, bool> toggleHandler, string spacerText = "")
      : base(owner)
    {
      _toggle1OnText = toggle1OnText;
      _toggle1OffText = toggle1OffText;
      _toggle2OnText = toggle2OnText;
      _toggle2OffText = toggle2OffText;
      _toggleHandler = toggleHandler;
      SpacerTxt = spacerText;
    }

    public void ResetToggle()
    {
      WasToggled = false;
    }

    protected override void Layout()
    {
      // The base layout sizes the body first; everything below is placed relative to its Bottom
      // before Bounds is enlarged.
      base.Layout();

      // Calculate total width needed using the larger of both toggle states
      float contentWidth = Math.Max(
          Math.Max(
              GH_FontServer.StringWidth(_toggle1OnText, GH_FontServer.Standard),
              GH_FontServer.StringWidth(_toggle1OffText, GH_FontServer.Standard)
          ),
          Math.Max(
              GH_FontServer.StringWidth(_toggle2OnText, GH_FontServer.Standard),
              GH_FontServer.StringWidth(_toggle2OffText, GH_FontServer.Standard)
          )
      );

      float spacerWidth = string.IsNullOrEmpty(SpacerTxt) ? 0 : GH_FontServer.StringWidth(SpacerTxt, GH_FontServer.Small);
      // Adds 20 to the wider of the labels and the divider caption, so labels of 62 and a caption
      // of 70 give a minimum of 90.
      float minWidth = Math.Max(contentWidth, spacerWidth) + 20;

      FixLayout(minWidth);

      int padding = 2;
      int spacerHeight = 0;
      // Layout spacer if exists
      if (!string.IsNullOrEmpty(SpacerTxt))
      {
        // Integer padding / 2 is 1, so the divider strip starts one unit below the body and is 10
        // high.
        spacerHeight = 10;
        _spacerBounds = new RectangleF(
            Bounds.X,
            Bounds.Bottom + padding / 2,
            Bounds.Width,
            spacerHeight
        );
      }

      int toggleHeight = 20;
      int toggleSpacing = 3; // Space between toggles

      // Layout both toggles
      _toggle1Bounds = new RectangleF(
          Bounds.X + 2 * padding,
          Bounds.Bottom + spacerHeight + 2 * padding,
          Bounds.Width - 4 * padding,
          toggleHeight
      );

      _toggle2Bounds = new RectangleF(
          Bounds.X + 2 * padding,
          Bounds.Bottom + spacerHeight + 2 * padding + toggleHeight + toggleSpacing,
          Bounds.Width - 4 * padding,
          toggleHeight
      );

      // The height grows by divider + 2*20 + 3 + 8, which is 61 with a divider and 51 without, so
      // the component's outline encloses both buttons.
      Bounds = new RectangleF(
          Bounds.X,
          Bounds.Y,
          Bounds.Width,
          Bounds.Height + spacerHeight + 2 * toggleHeight + toggleSpacing + 4 * padding
      );
    }

    protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
      base.Render(canvas, graphics, channel);

      // Buttons and divider are drawn only during the Objects channel pass, over the body; other
      // channels get only the base drawing.
      if (channel == GH_CanvasChannel.Objects)
      {
        // Font sizes are divided by GH_GraphicsUtil.UiScale, as MaxTextWidth also does, so
        // measured and drawn text use the same size.
        using var font = new Font(GH_FontServer.Standard.FontFamily, GH_FontServer.Standard.Size / GH_GraphicsUtil.UiScale, FontStyle.Regular);
        using var spacerFont = new Font(GH_FontServer.Small.FontFamily, GH_FontServer.Small.Size / GH_GraphicsUtil.UiScale, FontStyle.Regular);

        // Draw spacer if exists
        if (!string.IsNullOrEmpty(SpacerTxt))
        {
          using (var pen = new Pen(ButtonColours.SpacerColour))
          {
            graphics.DrawString(SpacerTxt, spacerFont, ButtonColours.AnnotationTextDark, _spacerBounds, GH_TextRenderingConstants.CenterCenter);

            float txtWidth = GH_FontServer.StringWidth(SpacerTxt, spacerFont);
            // Leaves a 4-unit gap on each side of the centred caption. With a width of 100 and a
            // caption of 40, each line is 26 long: the left line runs from X to X+26, and the
            // right line from X+74 to X+100.
            float lineWidth = (_spacerBounds.Width - txtWidth) / 2 - 4;

            graphics.DrawLine(pen,
                _spacerBounds.X, _spacerBounds.Y + _spacerBounds.Height / 2,
                _spacerBounds.X + lineWidth, _spacerBounds.Y + _spacerBounds.Height / 2);

            graphics.DrawLine(pen,
                _spacerBounds.X + lineWidth + txtWidth + 8, _spacerBounds.Y + _spacerBounds.Height / 2,
                _spacerBounds.X + _spacerBounds.Width, _spacerBounds.Y + _spacerBounds.Height / 2);
          }
        }

        // Draw first toggle
        DrawToggleButton(graphics, font, _toggle1Bounds,
                        IsToggle1On ? _toggle1OnText : _toggle1OffText,
                        IsToggle1On, _mouseOverToggle1, _mouseDownToggle1);

        // Draw second toggle
        DrawToggleButton(graphics, font, _toggle2Bounds,
                        IsToggle2On ? _toggle2OnText : _toggle2OffText,
                        IsToggle2On, _mouseOverToggle2, _mouseDownToggle2);
      }
    }

    private void DrawToggleButton(Graphics graphics, Font font, RectangleF bounds,
                                string text, bool isOn, bool mouseOver, bool mouseDown)
    {
      // The colour and pen width are chosen by priority: pressed, then hover, then idle.
      using (GraphicsPath path = RoundedRect(bounds, 2))
      {
        // Every ButtonColours brush chosen here is a new SolidBrush, so disposing it is this
        // method's job.
        using var buttonColor = mouseDown ? ButtonColours.ClickedButtonColour :
                             mouseOver ? ButtonColours.HoverButtonColour :
                             ButtonColours.ButtonColor;

        var borderColor = mouseDown ? ButtonColours.ClickedBorderColour :
                            mouseOver ? ButtonColours.HoverBorderColour :
                            ButtonColours.BorderColour;

        graphics.FillPath(buttonColor, path);

        using (var pen = new Pen(borderColor, mouseDown ? 0.8f : 0.5f))
        {
          graphics.DrawPath(pen, path);
        }

        // Adds a white strip across the top of the button. Its alpha is 60 when idle, 40 on hover
        // and 0 when pressed, so the sheen disappears while the button is held.
        using (var overlayPath = RoundedRect(bounds, 2, true))
        {
          int alpha = mouseDown ? 0 : (mouseOver ? 40 : 60);
          using (var overlayBrush = new SolidBrush(Color.FromArgb(alpha, 255, 255, 255)))
          {
            graphics.FillPath(overlayBrush, overlayPath);
          }
        }

        graphics.DrawString(text, font,
            ButtonColours.AnnotationTextBright,
            bounds,
            GH_TextRenderingConstants.CenterCenter);
      }
    }

    /// <summary>
    /// Widens Bounds to minWidth while keeping its centre fixed, and moves the parameter grips to
    /// match. With a width of 80 and a minimum of 90, diff is 10: X moves left by 5, outputs shift
    /// right by 5 and inputs shift left by 5.
    /// </summary>
    private void FixLayout(float minWidth)
    {
      float width = Bounds.Width;
      // A body that is already wide enough is left untouched.
      if (minWidth <= width) return;

      float diff = minWidth - width;
      Bounds = new RectangleF(
          Bounds.X - diff / 2,
          Bounds.Y,
          minWidth,
          Bounds.Height
      );

      foreach (IGH_Param output in Owner.Params.Output)
      {
        output.Attributes.Pivot = new PointF(
            output.Attributes.Pivot.X + diff / 2,
            output.Attributes.Pivot.Y
        );
        output.Attributes.Bounds = new RectangleF(
            output.Attributes.Bounds.X + diff / 2,
            output.Attributes.Bounds.Y,
            output.Attributes.Bounds.Width,
            output.Attributes.Bounds.Height
        );
      }

      foreach (IGH_Param input in Owner.Params.Input)
      {
        input.Attributes.Pivot = new PointF(
            input.Attributes.Pivot.X - diff / 2,
            input.Attributes.Pivot.Y
        );
        input.Attributes.Bounds = new RectangleF(
            input.Attributes.Bounds.X - diff / 2,
            input.Attributes.Bounds.Y,
            input.Attributes.Bounds.Width,
            input.Attributes.Bounds.Height
        );
      }
    }

    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      if (e.Button == System.Windows.Forms.MouseButtons.Left)
      {
        // Button one is tested first, so if the rectangles ever overlapped, button one would win
        // the press.
        if (_toggle1Bounds.Contains(e.CanvasLocation))
        {
          _mouseDownToggle1 = true;
          Owner.OnDisplayExpired(false);
          // Capturing the mouse routes the following release here even if the pointer has left the
          // component.
          return GH_ObjectResponse.Capture;
        }
        if (_toggle2Bounds.Contains(e.CanvasLocation))
        {
          _mouseDownToggle2 = true;
          Owner.OnDisplayExpired(false);
          return GH_ObjectResponse.Capture;
        }
      }
      return base.RespondToMouseDown(sender, e);
    }

    public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      if (e.Button == System.Windows.Forms.MouseButtons.Left)
      {
        if (_mouseDownToggle1)
        {
          _mouseDownToggle1 = false;
          // The state flips only if the release lands inside the same button that was pressed;
          // releasing elsewhere cancels the click but still redraws it as unpressed.
          if (_toggle1Bounds.Contains(e.CanvasLocation))
          {
            IsToggle1On = !IsToggle1On;
            WasToggled = true;
            // The handler runs after the state change, so it sees the new value of the clicked
            // button and the unchanged value of the other.
            _toggleHandler?.Invoke(IsToggle1On, IsToggle2On);
            Owner.OnDisplayExpired(true);
          }
          Owner.OnDisplayExpired(false);
          Instances.CursorServer.ResetCursor(sender);
          return GH_ObjectResponse.Release;
        }
        if (_mouseDownToggle2)
        {
          _mouseDownToggle2 = false;
          if (_toggle2Bounds.Contains(e.CanvasLocation))
          {
            IsToggle2On = !IsToggle2On;
            WasToggled = true;
            _toggleHandler?.Invoke(IsToggle1On, IsToggle2On);
            Owner.OnDisplayExpired(true);
          }
          Owner.OnDisplayExpired(false);
          Instances.CursorServer.ResetCursor(sender);
          return GH_ObjectResponse.Release;
        }
      }
      return base.RespondToMouseUp(sender, e);
    }

    public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      // Hover flags are recomputed on each move, and a repaint is requested only when one of them
      // changes.
      bool overToggle1 = _toggle1Bounds.Contains(e.CanvasLocation);
      bool overToggle2 = _toggle2Bounds.Contains(e.CanvasLocation);
      bool prevOverAny = _mouseOverToggle1 || _mouseOverToggle2;
      bool overAny = overToggle1 || overToggle2;

      if (overToggle1 != _mouseOverToggle1 || overToggle2 != _mouseOverToggle2)
      {
        _mouseOverToggle1 = overToggle1;
        _mouseOverToggle2 = overToggle2;

        Owner.OnDisplayExpired(false);

        // Capture starts when the pointer enters either button from outside both, and ends when it
        // leaves both. Moving directly from one button to the other updates the hover flags but
        // falls through to the base handler.
        if (overAny && !prevOverAny)
        {
          sender.Cursor = System.Windows.Forms.Cursors.Hand;
          return GH_ObjectResponse.Capture;
        }
        else if (!overAny && prevOverAny)
        {
          Instances.CursorServer.ResetCursor(sender);
          return GH_ObjectResponse.Release;
        }
      }

      return base.RespondToMouseMove(sender, e);
    }

    /// <summary>
    /// Builds a rectangle with corners rounded by radius. A radius of 0 gives a plain rectangle.
    /// </summary>
    private static GraphicsPath RoundedRect(RectangleF bounds, int radius, bool overlay = false)
    {
      var diameter = radius * 2;
      var size = new Size(diameter, diameter);
      var arc = new RectangleF(bounds.Location, size);
      var path = new GraphicsPath();

      // In overlay mode the height is cut to one diameter (4 for radius 2), and the bottom edge
      // becomes a straight line under the two top arcs, which forms the highlight strip.
      if (overlay)
      {
        bounds.Height = diameter;
      }

      if (radius == 0)
      {
        path.AddRectangle(bounds);
        return path;
      }

      // The arcs are traced clockwise from the top-left corner: top-left, top-right, bottom-right,
      // bottom-left. CloseFigure then joins the last arc back to the first.
      path.AddArc(arc, 180, 90);
      arc.X = bounds.Right - diameter;
      path.AddArc(arc, 270, 90);

      if (!overlay)
      {
        arc.Y = bounds.Bottom - diameter;
        path.AddArc(arc, 0, 90);

        arc.X = bounds.Left;
        path.AddArc(arc, 90, 90);
      }
      else
      {
        path.AddLine(new PointF(bounds.X + bounds.Width, bounds.Y + bounds.Height), new PointF(bounds.X, bounds.Y + bounds.Height));
      }

      path.CloseFigure();
      return path;
    }

    /// <summary>
    /// Returns the widest text plus 8, measured with the same UiScale-adjusted font that Render
    /// uses. An empty list returns 0. Only the scaled copy of the font is disposed; the caller's
    /// font is not.
    /// </summary>
    public static float MaxTextWidth(List<string> spacerTxts, Font font)
    {
      float maxWidth = 0;

      font = new Font(font.FontFamily, font.Size / GH_GraphicsUtil.UiScale, FontStyle.Regular);

      foreach (string txt in spacerTxts)
      {
        if (GH_FontServer.StringWidth(txt, font) + 8 > maxWidth)
        {
          maxWidth = GH_FontServer.StringWidth(txt, font) + 8;
        }
      }
      font.Dispose();
      return maxWidth;
    }

    /// <summary>
    /// Clears every pressed and hover flag so that no button is drawn highlighted, and resets the
    /// cursor on the active canvas. Any exception raised while doing so is discarded.
    /// </summary>
    public void Cleanup()
    {
      try
      {
        _mouseDownToggle1 = false;
        _mouseDownToggle2 = false;
        _mouseOverToggle1 = false;
        _mouseOverToggle2 = false;

        var canvas = Instances.ActiveCanvas;
        if (canvas != null)
        {
          Instances.CursorServer.ResetCursor(canvas);
        }
      }
      catch { }
    }

    public class ButtonColours
    {
      public static readonly Color Primary = Color.FromArgb(255, 0x37, 0x47, 0x4F);
      /// <summary>
      /// Derived once from Primary: the light shade mixes in 32% white, and the dark shade mixes in
      /// 32% black.
      /// </summary>
      private static readonly Color Primary_light = WhiteOverlay(Primary, 0.32);
      private static readonly Color Primary_dark = Overlay(Primary, Color.Black, 0.32);

      // Button colors
      public static Brush ButtonColor => new SolidBrush(Primary);
      /// <summary>
      /// Each Brush property built from SolidBrush returns a new instance on every read, which the
      /// caller must dispose. AnnotationTextDark and AnnotationTextBright return the shared system
      /// Brushes instead.
      /// </summary>
      public static Brush ClickedButtonColor => new SolidBrush(Primary_light);
      public static Color BorderColour => Primary_dark;
      public static Color ClickedBorderColour => Primary;
      public static Color SpacerColour => Color.DarkGray;

      // Text colors
      public static Brush AnnotationTextDark => Brushes.Black;
      public static Brush AnnotationTextBright => Brushes.White;

      // Overlay colors
      public static Brush ClickedButtonColour => new SolidBrush(Primary_light);
      public static Brush HoverButtonColour => new SolidBrush(Overlay(Primary, Color.Black, 0.04));
      public static Color HoverBorderColour => WhiteOverlay(Primary, 0.86);

      /// <summary>
      /// Linear blend of each channel toward white, with alpha forced to 255. For example, a
      /// channel of 100 at ratio 0.32 gives 0.32*255 + 0.68*100 = 149.6, which the cast truncates
      /// to 149.
      /// </summary>
      public static Color WhiteOverlay(Color original, double ratio)
      {
        var overlay = Color.White;
        return Color.FromArgb(255,
            (int)(ratio * overlay.R + (1 - ratio) * original.R),
            (int)(ratio * overlay.G + (1 - ratio) * original.G),
            (int)(ratio * overlay.B + (1 - ratio) * original.B));
      }

      /// <summary>
      /// The same blend toward any colour. The overlay colour's alpha is ignored, and a ratio of 0
      /// returns the original colour with full opacity.
      /// </summary>
      public static Color Overlay(Color original, Color overlay, double ratio)
      {
        return Color.FromArgb(255,
            (int)(ratio * overlay.R + (1 - ratio) * original.R),
            (int)(ratio * overlay.G + (1 - ratio) * original.G),
            (int)(ratio * overlay.B + (1 - ratio) * original.B));
      }
    }
  }
}
