/*
 * Drops named columns from a table held as a header list plus a text tree, in which each branch is
 * a row and item i belongs to header i. Header names are turned into column indices once. The same
 * index set is then removed from the header list and from every branch, and each branch keeps its
 * path. Names not found in the header list raise a warning and are skipped.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PluginTest.Utils
{
    public class Column_Remove : GH_Component
    {
        public Column_Remove() : base("Column Remove", "Column Remove", "Remove column in data tree", "OPlan", "Table") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Headers", "Head", "List of CSV headers", GH_ParamAccess.list);
            pManager.AddTextParameter("Data Tree", "Data", "CSV data organized as a tree (columns as branches)", GH_ParamAccess.tree);
            // List access lets several columns be removed in one solve.
            pManager.AddTextParameter("Header to Remove", "Rh", "Header of the column to remove", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Updated Headers", "Uh", "Updated headers", GH_ParamAccess.list);
            pManager.AddTextParameter("Updated Data Tree", "Ud", "Updated CSV data as a tree", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get CSV data tree
            GH_Structure<GH_String> csvDataTree = new GH_Structure<GH_String>();
            if (!DA.GetDataTree(1, out csvDataTree))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid data tree");
                return;
            }

            // Get headers
            List<string> csvHeaders = new List<string>();
            if (!DA.GetDataList(0, csvHeaders))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid headers");
                return;
            }

            // Get headers to remove
            List<string> headersToRemove = new List<string>();
            if (!DA.GetDataList(2, headersToRemove))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid header to remove");
                return;
            }

            // Find indices of headers to remove
            List<int> indicesToRemove = new List<int>();
            foreach (string header in headersToRemove)
            {
                // IndexOf returns only the first header with that name, so when header names
                // repeat, each request removes only that first column.
                int index = csvHeaders.IndexOf(header);
                if (index == -1)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Header '{header} not found");
                    continue;
                }
                // Skipping repeated indices stops a name requested twice from causing a second
                // RemoveAt that would delete an unrelated header.
                if (!indicesToRemove.Contains(index)) indicesToRemove.Add(index);
            }

            // Sort indices in descending order for safe removal
            indicesToRemove.Sort((a, b) => b.CompareTo(a));

            // Create a copy of headers and remove specified ones
            List<string> updatedHeaders = new List<string>(csvHeaders);
            foreach (int index in indicesToRemove)
            {
                updatedHeaders.RemoveAt(index);
            }

            // Create a new GH_Structure to store updated CSV data
            GH_Structure<GH_String> updatedCsvDataTree = new GH_Structure<GH_String>();

            // Each branch is filtered by item position, so a branch shorter than the header list
            // just has fewer items to drop, and items past the header count are always kept, since
            // every index comes from the header list.
            foreach (GH_Path path in csvDataTree.Paths)
            {
                // Get the branch data
                List<GH_String> rowData = csvDataTree.get_Branch(path).Cast<GH_String>().ToList();

                // Create updated data by filtering out removed columns
                List<string> updatedData = new List<string>();
                for (int i = 0; i < rowData.Count; i++)
                {
                    // Each row is read by index rather than edited in place, so the order of
                    // indicesToRemove does not matter here.
                    if (!indicesToRemove.Contains(i))
                    {
                        updatedData.Add(rowData[i].Value);
                    }
                }

                // Append to updated data tree with correct path
                updatedCsvDataTree.AppendRange(
                    updatedData.Select(val => new GH_String(val)),
                    path
                );
            }

            // Output updated headers
            DA.SetDataList(0, updatedHeaders);

            // Output updated CSV data tree
            DA.SetDataTree(1, updatedCsvDataTree);
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Redraws the embedded image at 25x25 with bicubic resampling, building a new
                // bitmap on every read.
                using (var ms = new System.IO.MemoryStream(MiveRix.Properties.Resources.U_Remove_Column))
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
        public override Guid ComponentGuid => new Guid("C5462746-5EA6-4796-BCF5-5A3386B87F01");
    }
}
