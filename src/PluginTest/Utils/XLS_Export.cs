/*
 * Writes a header list and a tree of text rows to an .xlsx workbook with ClosedXML, only on solves
 * started by the component's Export button. The click calls FunctionToRunOnClick to expire the
 * solution. SolveInstance then checks and clears the button's click flag, reads the inputs,
 * normalizes the extension and fills one worksheet. It saves the workbook and reports success or
 * the exception message on Status.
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
using ClosedXML.Excel;
using System.Collections.Generic;

namespace PluginTest.Utils
{
    public class XLS_Export : GH_Component
    {
        public XLS_Export()
          : base("XLS Export", "XLS Export",
              "Export as XLS File",
              "OPlan", "Table")
        {
        }

        public override void CreateAttributes()
        {
            m_attributes = new ButtonUIAttributes(this, "Export", FunctionToRunOnClick, "Activate");
        }

        public void FunctionToRunOnClick()
        {
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Headers", "Head", "Column headers for XLS", GH_ParamAccess.list);
            pManager.AddTextParameter("Data Tree", "Data", "Data to export as a tree", GH_ParamAccess.tree);
            pManager.AddTextParameter("File Path", "File", "File path to export", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Status", "Stat", "Export status message", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var button = this.m_attributes as ButtonUIAttributes;
            // Attributes that are not the button type are handled like an unclicked button: only
            // the prompt is written.
            if (button == null || !button.WasClicked)
            {
                DA.SetData(0, "Click Export button to generate Excel file");
                return;
            }
            // The flag is cleared before inputs are read, so a failed input read uses up the
            // click.
            button.ResetClick();

            List<string> headers = new List<string>();
            GH_Structure<GH_String> dataTree = new GH_Structure<GH_String>();
            string filePath = string.Empty;

            if (!DA.GetDataList(0, headers)) return;
            if (!DA.GetDataTree(1, out dataTree)) return;
            if (!DA.GetData(2, ref filePath)) return;

            if (string.IsNullOrEmpty(filePath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid file path");
                DA.SetData(0, "Error: Invalid file path");
                return;
            }

            if (!filePath.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                // Only the suffix is checked. "plan" becomes "plan.xlsx" and "plan.XLSX" is kept,
                // but "plan.xls" becomes "plan.xls.xlsx".
                filePath += ".xlsx";
            }

            try
            {
                // Create new workbook
                using var workbook = new XLWorkbook();
                var worksheet = workbook.Worksheets.Add("Export");

                // Write headers
                for (int i = 0; i < headers.Count; i++)
                {
                    // ClosedXML cells are 1-based, so headers fill row 1 starting at column A.
                    worksheet.Cell(1, i + 1).Value = headers[i];
                }

                // Write data rows
                for (int row = 0; row < dataTree.Branches.Count; row++)
                {
                    var branch = dataTree.Branches[row];
                    for (int col = 0; col < branch.Count; col++)
                    {
                        worksheet.Cell(row + 2, col + 1).Value = branch[col].Value;
                    }
                }

                // Save workbook
                workbook.SaveAs(filePath);

                // Reached only after SaveAs returns, so this message means the file was written.
                DA.SetData(0, $"Excel exported successfully to: {filePath}");
            }
            catch (Exception ex)
            {
                // Any failure while building or saving the workbook, such as a path that cannot be
                // written, appears both as a runtime error and on Status.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                DA.SetData(0, $"Export failed: {ex.Message}");
            }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                using MemoryStream ms = new MemoryStream(Resources.U_Export_XLS);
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
            get { return new Guid("D76DE380-0D93-4BBD-BA1F-C3A293EEAFF5"); }
        }
    }
}
