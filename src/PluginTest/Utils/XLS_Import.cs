/*
 * Reads the first worksheet of a spreadsheet file with ExcelDataReader, and only when the Import
 * button has been clicked. It outputs the column names and a tree with one branch per data row.
 * The click expires the solution through FunctionToRunOnClick. SolveInstance checks and clears the
 * button's flag, then reads the path, opens the file and converts the sheet's DataTable to text.
 */
using ClosedXML.Excel;
using CustomUI;
using ExcelDataReader;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using MiveRix.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;

namespace PluginTest.Utils
{
    public class XLS_Import : GH_Component
    {
        public XLS_Import()
          : base("XLS Import", "XLS Import",
              "Import XLS File",
              "OPlan", "Table")
        {
        }

        public override void CreateAttributes()
        {
            m_attributes = new ButtonUIAttributes(this, "Import", FunctionToRunOnClick, "Activate");
        }

        public void FunctionToRunOnClick()
        {
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("File Path", "File", "Path to the XLS file", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Headers", "Head", "Headers as a list", GH_ParamAccess.list);
            pManager.AddTextParameter("Data Tree", "Data", "CSV data organized as a tree (columns as branches)", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Registers the code-page encodings that .NET Core lacks by default, which
            // ExcelDataReader needs for older binary formats. It runs on every solve, before the
            // click check.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            var button = this.m_attributes as ButtonUIAttributes;
            if (button == null || !button.WasClicked)
            {
                // Index 0 is the Headers output, so the prompt appears as its only item.
                DA.SetData(0, "Click Import button to import CSV");
                return;
            }
            button.ResetClick();

            string xlsFilePath = string.Empty;
            if (!DA.GetData(0, ref xlsFilePath)) return;
            if (!File.Exists(xlsFilePath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "File path is invalid or file not found.");
                return;
            }

            var headers = new List<string>();
            var dataTree = new GH_Structure<GH_String>();

            try
            {
                // FileShare.ReadWrite lets the file be read while another program still has it
                // open for writing.
                using var stream = File.Open(xlsFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // The stream and reader are disposed when the try block ends, including on an
                // exception.
                using var reader = ExcelReaderFactory.CreateReader(stream);

                // UseHeaderRow makes the sheet's first row the column names, so that row is not
                // among table.Rows.
                var dataSet = reader.AsDataSet(new ExcelDataSetConfiguration()
                {
                    ConfigureDataTable = _ => new ExcelDataTableConfiguration()
                    {
                        UseHeaderRow = true
                    }
                });

                // Only the first worksheet is read; any further sheets are ignored.
                DataTable table = dataSet.Tables[0];

                // Get headers
                foreach (DataColumn column in table.Columns)
                {
                    headers.Add(column.ColumnName);
                }

                // Get data rows
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    // Each data row gets its own path {i} counted from 0, so the first row below
                    // the header is {0}.
                    var path = new GH_Path(i);
                    foreach (var item in table.Rows[i].ItemArray)
                    {
                        // A null cell becomes an empty string, so every branch holds one item per
                        // column.
                        string cell = item?.ToString() ?? "";
                        dataTree.Append(new GH_String(cell), path);
                    }
                }

                // Outputs are set only after the whole sheet converts, so a failure leaves both
                // empty.
                DA.SetDataList(0, headers);
                DA.SetDataTree(1, dataTree);
            }
            catch (Exception ex)
            {
                // A file the reader cannot parse or open ends here with only the error message.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Excel reading failed: " + ex.Message);
            }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.primary; }
        }

        protected override Bitmap Icon
        {
            get
            {
                using MemoryStream ms = new MemoryStream(Resources.U_Import_XLS);
                using Bitmap originalBmp = new Bitmap(ms);
                Bitmap resizedBmp = new Bitmap(25, 25);
                using Graphics g = Graphics.FromImage(resizedBmp);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.DrawImage(originalBmp, 0, 0, 25, 25);
                return resizedBmp;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("15C9589B-8A26-408A-8C8F-2CB858686A59"); }
        }
    }
}
