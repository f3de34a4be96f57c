using System;
using System.Drawing;
using System.IO;
using System.Linq;
using MiveRix.Properties;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;


namespace PluginTest.Utils
{
        /// <summary>
        /// Grasshopper component that loads a CSV file only when its Import button is clicked,
        /// emitting the header row and one tree branch per line.
        /// </summary>
        public class CSV_Import : GH_Component
    {

        /// <summary>
        /// Initializes a new instance of the CSV_Import class.
        /// </summary>
        public CSV_Import()
            : base("CSV Import", "CSV Import",
                  "Import CSV File",
                  "OPlan", "Table")
        {
        }


        public override void  CreateAttributes()
        {
            // The button attributes record the click, and SolveInstance reads that flag to decide
            // whether to load the file at all.
            m_attributes = new CustomUI.ButtonUIAttributes(this, "Import", new Action(FunctionToRunOnClick), "Activate");
        }

        // Action to run when the custom UI button is clicked
        public void FunctionToRunOnClick()
        {
            // Force recomputation to trigger the file loading
            ExpireSolution(true);
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("File Path", "File", "Path to the CSV file", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Headers", "Head", "Headers as a list", GH_ParamAccess.list);
            pManager.AddTextParameter("Data Tree", "Data", "CSV data organized as a tree (columns as branches)", GH_ParamAccess.tree);

        }
        
        /// <summary>
        /// Runs on every solve, but reads the file only on a solve that follows a button click.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Check if button was clicked first
            CustomUI.ButtonUIAttributes customAttributes = m_attributes as CustomUI.ButtonUIAttributes;
            if (customAttributes == null || !customAttributes.WasClicked)
            {
                // Button not clicked, output instruction message
                DA.SetData(0, "Click Import button to import CSV");
                return;
            }
            

            // The flag is cleared before the path is read, so one click loads the file at most
            // once even if later steps bail out.
            customAttributes.ResetClick();
            
            string path = string.Empty;
            if (!DA.GetData(0, ref path))
                return;
            
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid file path.");
                return;
            }

            // The whole file is read into memory at once, and an empty file simply produces an
            // empty tree and no headers.
            string[] lines = File.ReadAllLines(path);
            GH_Structure<GH_String> tree = new GH_Structure<GH_String>();

            for (int i = 0; i < lines.Length; i++)
            {
                // A plain comma split ignores quoting, so a quoted field containing a comma
                // becomes two values.
                string[] values = lines[i].Split(',');
                for (int j = 0; j < values.Length; j++)
                {
                    // Each branch holds one line of the file, so the header is branch {0} and data
                    // rows begin at {1}.
                    GH_Path p = new GH_Path(i);
                tree.Append(new GH_String(values[j]), p);
                }
            }

            DA.SetDataTree(1, tree);
            // Get the headers
            string[] columns = lines.Length > 0 ? lines[0].Split(',') : new string[0];
            DA.SetDataList(0, columns);
        } 

            public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }
        
        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                using (var ms = new MemoryStream(Resources.U_Import_CSV))
                using (var bmp = new Bitmap(ms))
                {
                    var resized = new Bitmap(25, 25);
                    using (var g = Graphics.FromImage(resized))
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.DrawImage(bmp, 0, 0, 25, 25);
                    }
                    return resized;
                }
            }
        }
        

            /// <summary>
            /// Gets the unique ID for this component. Do not change this ID after release.
            /// </summary>
            public override Guid ComponentGuid
        {
            get { return new Guid("A74AEA28-0AAF-47D7-9EA4-65DB9749D9DA"); }
        }
    }
}
