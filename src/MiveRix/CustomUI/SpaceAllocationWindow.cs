/*
 * Shows an Eto Forms window with one slider row per function and a bar chart of how much area each
 * function is given. The lists _required, _names, _barColors and _allocated are read by the same
 * index. When a slider moves, its handler writes the new value into _allocated, refreshes the
 * total labels, repaints the canvas and raises ValuesChanged. The constructor fills the lists,
 * builds the controls and only then fills the total labels, because those labels are created in
 * BuildUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;

namespace MiveRix.CustomUI
{

    public class SpaceAllocationWindow : Form
    {
        /// <summary>
        /// One slider per function, in the same order as _required.
        /// </summary>
        private List<Slider> _sliders;
        /// <summary>
        /// Fixed target areas; sliders never change them.
        /// </summary>
        private List<double> _required;
        /// <summary>
        /// Current areas, rewritten by the slider handlers and read by the totals and the chart.
        /// </summary>
        private List<double> _allocated;
        private List<string> _names;
        private List<Color> _barColors; // Eto colors
        private Drawable _canvas;
        private Label _totalReqLabel;
        private Label _totalUseLabel;
        private Label _varianceLabel;

        // Event to notify parent
        public event EventHandler ValuesChanged;

        // Properties for parent access
        public List<double> AllocatedAreas => _allocated;
        public double TotalRequired => _required.Sum();
        public double TotalUsed => _allocated.Sum();
        public double Variance => TotalUsed - TotalRequired;

        public SpaceAllocationWindow(
        List<double> requiredAreas = null,
        List<string> functionNames = null,
        List<System.Drawing.Color> colors = null)
        {
            // With no arguments the window shows four sample functions, so it can be opened on its
            // own.
            _required = requiredAreas ?? new List<double> { 10, 16, 18, 15 };
            _names = functionNames ?? new List<string> { "Function 01", "Function 02", "Function 03", "Function 04" };
            // Each allocation starts equal to its required area.
            _allocated = new List<double>(_required);
            _sliders = new List<Slider>();

            // Assign bar colors with transparency
            _barColors = new List<Color>();
            // Custom colours are used only when there is at least one for each function; otherwise
            // the four built-in colours are used.
            if (colors != null && colors.Count >= _required.Count)
            {
                // Converts each System.Drawing colour to an Eto colour through its packed ARGB
                // value, so alpha carries over.
                foreach (var c in colors)
                    _barColors.Add(Color.FromArgb(c.ToArgb()));
            }
            else
            {
                _barColors.Add(Color.FromArgb(180, 255, 220, 255));
                _barColors.Add(Color.FromArgb(200, 180, 230, 255));
                _barColors.Add(Color.FromArgb(230, 180, 200, 255));
                _barColors.Add(Color.FromArgb(210, 170, 140, 255));
            }
            // Pads with grey so OnPaint can index a colour for every function. For example, six
            // functions with no colours passed get the four defaults plus two grey entries.
            while (_barColors.Count < _required.Count)
                _barColors.Add(Color.FromArgb(200, 200, 200, 255));

            // BuildUI must run first, because UpdateTotals writes to labels that BuildUI creates.
            BuildUI();
            UpdateTotals();
        }

        private void BuildUI()
        {
            Title = "Space Allocation Analysis";
            ClientSize = new Size(900, 650);
            Padding = new Padding(20);
            Resizable = true;

            var layout = new DynamicLayout { Spacing = new Size(10, 10) };

            // Title
            layout.AddRow(new Label
            {
                Text = "SPACE ALLOCATION DIAGRAM",
                Font = new Font(FontFamilies.Sans, 16, FontStyle.Bold),
                TextAlignment = TextAlignment.Center
            });

            layout.AddRow(null); // spacer

            // Sliders for each function
            for (int i = 0; i < _required.Count; i++)
            {
                // Copies the loop variable so each handler updates its own row; otherwise every
                // closure would share the final value of i.
                int idx = i;

                var nameLabel = new Label
                {
                    Text = _names[i] + ": ",
                    VerticalAlignment = VerticalAlignment.Center,
                    Font = new Font(FontFamilies.Sans, 10, FontStyle.Bold),
                    Width = 120
                };
                var reqLabel = new Label
                {
                    Text = $"Required: {_required[i]:F0} m²",
                    VerticalAlignment = VerticalAlignment.Center,
                    Font = new Font(FontFamilies.Sans, 9, FontStyle.None),
                    Width = 110
                };

                // The slider holds whole numbers from 0 to 50, so the cast drops any fraction,
                // e.g. a required 15.7 starts the slider at 15.
                var slider = new Slider
                {
                    MinValue = 0,
                    MaxValue = 50,
                    Value = (int)_required[i],
                    SnapToTick = true,
                    TickFrequency = 1,
                    Width = 350
                };

                var valueLabel = new Label
                {
                    Text = $"{slider.Value} m²",
                    VerticalAlignment = VerticalAlignment.Center,
                    Font = new Font(FontFamilies.Sans, 10, FontStyle.None),
                    Width = 60
                };

                // Attached after Value is set in the initializer, so building the row does not
                // fire it.
                slider.ValueChanged += (s, e) =>
                {
                    _allocated[idx] = slider.Value;
                    valueLabel.Text = $"{slider.Value} m²";
                    UpdateTotals();
                    // The null check covers the canvas not existing yet, since it is created after
                    // the slider rows.
                    _canvas?.Invalidate();
                    OnValuesChanged();
                };

                _sliders.Add(slider);

                var row = new StackLayout
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 10,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Items = { nameLabel, reqLabel, slider, valueLabel }
                };

                layout.AddRow(row);
            }

            layout.AddRow(null);

            // Totals - store references as member variables
            _totalReqLabel = new Label { Font = new Font(FontFamilies.Sans, 11, FontStyle.Bold) };
            // Kept as fields so UpdateTotals can rewrite their text on every slider change.
            _totalUseLabel = new Label { Font = new Font(FontFamilies.Sans, 11, FontStyle.Bold) };
            _varianceLabel = new Label { Font = new Font(FontFamilies.Sans, 11, FontStyle.Bold) };

            var totals = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 30,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Items = {
            _totalReqLabel,  // Use the member variable
            _totalUseLabel,  // Use the member variable
            _varianceLabel   // Use the member variable
        }
            };
            layout.AddRow(totals);

            layout.AddRow(null);

            // Drawing canvas
            _canvas = new Drawable
            {
                Size = new Size(850, 320)
            };
            _canvas.Paint += OnPaint;
            layout.AddRow(_canvas);

            Content = layout;
        }

        /// <summary>
        /// Reads the computed properties once, then formats them with no decimals.
        /// </summary>
        private void UpdateTotals()
        {
            double totalReq = TotalRequired;
            double totalUse = TotalUsed;
            double variance = Variance;

            _totalReqLabel.Text = $"TOTAL REQUIRED: {totalReq:F0} m²";
            _totalUseLabel.Text = $"TOTAL USED: {totalUse:F0} m²";
            // A zero variance counts as non-negative, so it shows as "+0" in green. Example:
            // required 59 and used 62 gives "+3"; used 57 gives "-2" in red.
            string varText = variance >= 0 ? $"+{variance:F0}" : $"{variance:F0}";
            _varianceLabel.Text = "VARIANCE: " + varText + " m²";
            _varianceLabel.TextColor = variance >= 0 ? Colors.Green : Colors.Red;
        }

        private void OnPaint(object sender, PaintEventArgs e)
        {
            var g = e.Graphics;
            g.AntiAlias = true;

            float barHeight = 35;
            float barSpacing = 12;
            float startY = 20;
            float maxBarWidth = 650;
            float textOffsetX = 10;
            float barStartX = 200;

            // Bars are scaled against the largest single value or either total. With the defaults
            // (total 59), an 18 m² bar is about 18/59 × 650 ≈ 198 px wide, and no bar is wider
            // than 650 px.
            double maxValue = Math.Max(_required.Max(), _allocated.Max());
            maxValue = Math.Max(maxValue, Math.Max(TotalRequired, TotalUsed));

            // Draw function bars
            for (int i = 0; i < _allocated.Count; i++)
            {
                // Each row moves down by bar height plus spacing (47 px), so row 2 starts at y =
                // 114.
                float y = startY + i * (barHeight + barSpacing);
                float barWidth = (float)(_allocated[i] / maxValue * maxBarWidth);

                // Draw function name
                using var nameFont = new Font(FontFamilies.Sans, 9, FontStyle.None);
                // The label shows the required area, while the bar and its end text show the
                // allocated area.
                g.DrawText(nameFont, Colors.Black, textOffsetX, y + 8, $"{_names[i]}: {_required[i]:F0} m²");

                // Bar
                var rect = new RectangleF(barStartX, y, barWidth, barHeight);
                g.FillRectangle(_barColors[i], rect);
                g.DrawRectangle(Colors.Gray, rect);

                // Value at end of bar
                using var valueFont = new Font(FontFamilies.Sans, 12, FontStyle.Bold);
                g.DrawText(valueFont, Colors.Black, barStartX + barWidth + 10, y + 10,
                         $"{_allocated[i]:F0} m²");
            }

            // Total bar
            float totalY = startY + _allocated.Count * (barHeight + barSpacing) + 20;
            float totalWidth = (float)(TotalUsed / maxValue * maxBarWidth);

            var totalRect = new RectangleF(barStartX, totalY, totalWidth, barHeight);
            g.FillRectangle(Colors.DarkGray, totalRect);
            g.DrawRectangle(Colors.Black, totalRect);

            // Total used text inside bar
            using var totalUsedFont = new Font(FontFamilies.Sans, 9, FontStyle.Bold);
            g.DrawText(totalUsedFont, Colors.White, barStartX + 10, totalY + 8,
                     $"TOTAL USED: {TotalUsed:F0} m²");

            // Total required value at end
            using var totalReqFont = new Font(FontFamilies.Sans, 12, FontStyle.Bold);
            // Drawn to the right of the total-used bar, so its position moves as allocations
            // change.
            g.DrawText(totalReqFont, Colors.Black, barStartX + totalWidth + 10, totalY + 10,
                     $"TOTAL REQUIRED: {TotalRequired:F0} m²");
        }

        // Event handler method
        protected virtual void OnValuesChanged()
        {
            // Firing with no subscribers does nothing. Being protected virtual, the method can be
            // overridden by subclasses.
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }
    }

}
