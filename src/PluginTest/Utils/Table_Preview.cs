/*
 * Renders a header list and a tree of text rows as one fixed-width text table for previewing. Each
 * branch is read as a row, and each column is as wide as its longest header or cell plus two
 * characters. The header line, an underscore separator and the rows are right-padded to those
 * widths. A first row identical to the headers is skipped so it is not printed twice.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using CustomUI;
using System;
using System.IO;
using MiveRix.Properties;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using System.Linq;
using System.Collections.Generic;

namespace PluginTest.Utils
{
    public class Table_Preview : GH_Component
    {
        public Table_Preview()
          : base("Table Preview", "Table Preview",
              "Preview CSV or XLS File",
              "OPlan", "Table")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Headers", "Head", "List of CSV headers", GH_ParamAccess.list);
            pManager.AddTextParameter("Data Tree", "Data", "Data tree containing CSV rows and columns", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Formatted Preview", "Prev", "Formatted CSV preview with padding", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get CSV headers as a list
            List<string> headers = new List<string>();
            if (!DA.GetDataList(0, headers))
                return;

            // Retrieve the data tree
            GH_Structure<GH_String> dataTree = new GH_Structure<GH_String>();
            if (!DA.GetDataTree(1, out dataTree))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid data tree. Expected GH_String.");
                return;
            }

            // Convert data tree to a list of row arrays
            List<string[]> dataRows = new List<string[]>();
            // Rows follow the tree's path order, one branch per row.
            List<GH_Path> paths = dataTree.Paths.ToList();

            for (int i = 0; i < paths.Count; i++)
            {
                string[] row = dataTree.get_Branch(paths[i])
                    .Cast<GH_String>()
                    .ToList()
                    .Select(ghStr => ghStr.Value)
                    .ToArray();

                dataRows.Add(row);
            }

            // Determine column widths
            int[] colWidths = new int[Math.Max(headers.Count, dataRows.Select(r => r.Length).DefaultIfEmpty(0).Max())];

            // Initialize colWidths with header lengths
            for (int j = 0; j < headers.Count; j++)
            {
                colWidths[j] = headers[j].Length;
            }

            // Update colWidths based on data rows
            for (int i = 0; i < dataRows.Count; i++)
            {
                for (int j = 0; j < dataRows[i].Length; j++)
                {
                    // Widths grow to the longest entry in each column. Header "Name" with cells
                    // "Bolt" and "Washer" gives width 6.
                    if (dataRows[i][j].Length > colWidths[j])
                    {
                        colWidths[j] = dataRows[i][j].Length;
                    }
                }
            }


            // Build the output string with proper padding
            string output = "";

            // Add headers
            for (int j = 0; j < headers.Count; j++)
            {
                // Each column takes its width plus 2. With widths [6,3], "Name" is followed by 4
                // spaces and "Qty" by 2.
                output += headers[j].PadRight(colWidths[j] + 2);
            }
            output += Environment.NewLine;

            // Add a separator line
            for (int j = 0; j < headers.Count; j++)
            {
                // The separator spans only header columns, so columns past the headers appear in
                // rows but not under the line.
                output += new string('_', colWidths[j] + 2);
            }
            output += Environment.NewLine;

            // Add rows
            for (int i = dataRows.Count > 0 && dataRows[0].Length == headers.Count && dataRows[0].SequenceEqual(headers) ? 1 : 0; i < dataRows.Count; i++)
            {
                for (int j = 0; j < dataRows[i].Length; j++)
                {
                    output += dataRows[i][j].PadRight(colWidths[j] + 2);
                }
                output += Environment.NewLine;
            }

            // The whole table goes out as one string, with a line break after each line.
            DA.SetData(0, output);
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.primary;
            }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                using MemoryStream ms = new MemoryStream(Resources.U_Table_Preview);
                using Bitmap originalBmp = new Bitmap(ms);
                Bitmap resizedBmp = new Bitmap(25, 25);
                using (Graphics g = Graphics.FromImage(resizedBmp))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(originalBmp, 0, 0, 25, 25);
                }
                return resizedBmp;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("D62D5A18-C402-4B1F-B7C3-5FBBC4A9CD5B"); }
        }
    }
}
