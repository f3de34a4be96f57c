/*
 * Writes a header row and one comma-joined row per data-tree branch to a file, but only in the
 * solve triggered by the custom button. The button attributes call FunctionToRunOnClick, which
 * expires the solution. SolveInstance then sees the attribute's clicked flag, clears it, reads the
 * inputs, writes the file and reports the result on the status output. A solve without the flag
 * set, such as one caused by an input change, only posts the prompt message.
 */
using CustomUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.IO;

namespace PluginTest.Utils
{
    public class CSV_Export : GH_Component
    {
        public CSV_Export() : base("CSV Export", "CSV Export", "Export as CSV File", "OPlan", "Table") { }

        /// <summary>
        /// Create the custom attributes with a button
        /// </summary>
        public override void CreateAttributes()
        {
            // Replacing the default attributes with the button attributes is what supplies the
            // WasClicked flag that SolveInstance reads.
            m_attributes = new ButtonUIAttributes(this, "Export", FunctionToRunOnClick, "Activate");
        }

        /// <summary>
        /// Function to run when the button is clicked
        /// </summary>
        public void FunctionToRunOnClick()
        {
            // Expiring with recompute set to true runs SolveInstance again, so it can see the
            // click.
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Headers", "Head", "Column headers for CSV", GH_ParamAccess.list);
            pManager.AddTextParameter("Data Tree", "Data", "Data to export as a tree", GH_ParamAccess.tree);
            pManager.AddTextParameter("File Path", "File", "File path to export", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Status", "Stat", "Export status message", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Check if button was clicked
            var myAttributes = m_attributes as ButtonUIAttributes;
            if (myAttributes == null || !myAttributes.WasClicked)
            {
                // Only set output if button hasn't been clicked
                DA.SetData(0, "Click Export button to generate CSV");
                return;
            }

            // Reset click state immediately to prevent multiple triggers
            myAttributes.ResetClick();

            // Perform export logic
            List<string> csvHeaders = new List<string>();
            GH_Structure<GH_String> dataTree = new GH_Structure<GH_String>();
            string filePath = String.Empty;

            if (!DA.GetDataList(0, csvHeaders)) return;
            if (!DA.GetDataTree(1, out dataTree)) return;
            if (!DA.GetData(2, ref filePath)) return;

            // Validate file path
            if (String.IsNullOrEmpty(filePath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid file path");
                DA.SetData(0, "Error: Invalid file path");
                return;
            }

            // Create CSV string
            List<string> csvLines = new List<string>();
            // Headers and cells are joined with plain commas and written without quoting.
            csvLines.Add(String.Join(",", csvHeaders));

            // Rows follow the tree's branch order, and each branch's item count sets that row's
            // column count, independent of the header count; e.g. branches {0}:[1,2] and {1}:[3]
            // give the lines "1,2" and "3".
            foreach (var branch in dataTree.Branches)
            {
                List<string> rowValues = new List<string>();
                foreach (var cell in branch)
                {
                    rowValues.Add(cell.Value);
                }
                csvLines.Add(String.Join(",", rowValues));
            }

            try
            {
                // WriteAllLines creates or overwrites the file; I/O errors such as a missing
                // folder land in the catch and appear as both a runtime error and the status text.
                File.WriteAllLines(filePath, csvLines);
                DA.SetData(0, $"CSV exported successfully to: {filePath}");
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                DA.SetData(0, $"Export failed: {ex.Message}");
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                using (var ms = new System.IO.MemoryStream(MiveRix.Properties.Resources.U_Export_CSV))
                {
                    using (var original = new System.Drawing.Bitmap(ms))
                    {
                        // Create a higher-resolution version
                        var hiResIcon = new System.Drawing.Bitmap(25, 25);
                        using (var graphics = System.Drawing.Graphics.FromImage(hiResIcon))
                        {
                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            graphics.DrawImage(original, 0, 0, 25, 25);
                        }
                        return hiResIcon;
                    }
                }
            }
        }
        public override Guid ComponentGuid => new Guid("B809271C-D934-4A62-8DCC-79FEB410276D");
    }
}
