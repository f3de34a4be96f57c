/*
 * Takes a list of numbers and a segment count, finds the smallest and largest values, and splits
 * that range into equal-width intervals. It outputs the maximum, the minimum and one "low-high"
 * text label per interval. Missing, empty or invalid input produces a warning or error message and
 * no outputs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;

namespace PluginTest.Utility {
    /// <summary>
    /// Classifies real numbers into equal-width intervals and reports min/max.
    /// </summary>
    public class Interval_Classifier : GH_Component {

        public Interval_Classifier() : base( "Interval Classifier", "Interval Classifier", "Divides numeric data into equal-width intervals", "OPlan", "Table" ) { }

        /// <summary>
        /// Registers plugin inputs.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) {
            pManager.AddNumberParameter("Numbers", "N", "List of values to classify", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Interval Segments", "n", "Number of interval division", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers plugin outputs.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) {
            pManager.AddNumberParameter("Max Value", "Max", "Maximum value in list", GH_ParamAccess.list);
            pManager.AddNumberParameter("Min Value", "Min", "Minimum value in list", GH_ParamAccess.list);
            pManager.AddTextParameter("Intervals", "I", "List of numeric interval strings", GH_ParamAccess.list);
        }

        /// <summary>
        /// Computes data range and splits into equal-width intervals.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA) {
            var InputNumbers = new List<double>();
            // The default of 1 is replaced by the connected input; a value below 1 stops the solve
            // with an error.
            int segmentCount = 1;

            if (!DA.GetDataList(0, InputNumbers) || InputNumbers.Count == 0) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No input numbers provided.");
                return;
            }

            if (!DA.GetData(1, ref segmentCount) || segmentCount < 1) {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Number of segments must be greater than 0.");
                return;
            }

            double min = InputNumbers.Min();
            double max = InputNumbers.Max();
            // For example, values from 0 to 10 with 4 segments give a width of 2.5. If all values
            // are equal, the width is 0 and every label repeats the same value.
            double segLen = (max - min) / segmentCount;

            List<string> segments = new();

            for (int i = 0; i < segmentCount; i++) {
                double intervalMin = min + i * segLen;
                // The last interval ends exactly at max instead of adding up widths, so rounding
                // in i × segLen cannot leave the top value outside the last label.
                double intervalMax = i == segmentCount - 1 ? max : intervalMin + segLen;
                // Bounds are formatted to one decimal place in the current culture, so the 0–10
                // example produces "0.0-2.5" through "7.5-10.0".
                string label = $"{intervalMin:F1}-{intervalMax:F1}";
                segments.Add(label);
            }

            // Output
            DA.SetData(0, max);
            DA.SetData(1, min);
            DA.SetDataList(2, segments);
        }

        /// <summary>Component exposure settings in GH.</summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        /// <summary>Custom icon from embedded resource.</summary>
        protected override Bitmap Icon {
            // Each access decodes the embedded image and redraws it at 25×25 with bicubic scaling
            // into a new bitmap; the stream and the source image are disposed, and the resized
            // copy is returned to the caller.
            get {
                using (var ms = new System.IO.MemoryStream(MiveRix.Properties.Resources.U_Interval_Classifier)) {
                    using (var original = new System.Drawing.Bitmap(ms)) {
                        Bitmap resized = new Bitmap(25, 25);
                        using (Graphics g = Graphics.FromImage(resized)) {
                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            g.DrawImage(original, 0, 0, 25, 25);
                        }
                        return resized;
                    }
                }
            }
        }
        /// <summary>Unique component GUID.</summary>
        public override Guid ComponentGuid => new Guid("5B5A65C2-833C-4D0F-9960-A4A8A54BB89E");
    }
}
