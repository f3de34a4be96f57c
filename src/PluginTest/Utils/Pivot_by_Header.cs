/*
 * Pivots a text table, held as a tree with one branch per row, into groups keyed by the cell in
 * one named column. SolveInstance reads the tree, the two column names and both toggles.
 * ConvertCsvTreeToDictionaryList takes the first branch as header names and turns each row into a
 * header-to-cell map. GroupDataByColumn collects the value column's cells under each distinct
 * pivot value and writes each group to its own branch {0}, {1} and so on, optionally deduplicated
 * by RemoveDuplicates. The group key itself is not written out.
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
    public class Pivot_by_Header : GH_Component
    {
        public Pivot_by_Header()
          : base("Pivot by Header", "Pivot by Header",
              "Pivot data by a specific column header",
              "OPlan", "Table")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Data", "Data", "Data as a tree", GH_ParamAccess.tree);
            pManager.AddTextParameter("Pivot Column", "Pivot", "Name of the header to use for pivoting", GH_ParamAccess.item);
            pManager.AddTextParameter("Value Column", "Val", "Name of the header to extract values from", GH_ParamAccess.item);
            // Defaults to false, so the header branch is treated as a data row unless this is set.
            pManager.AddBooleanParameter("Remove Header", "Head", "Remove header values in each group", GH_ParamAccess.item, false);
            pManager.AddBooleanParameter("Remove Duplicates", "Dups", "Remove duplicate values in each group", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Grouped Data", "Group", "Grouped data as a tree", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_String> csvDataTree = new GH_Structure<GH_String>();
            if (!DA.GetDataTree(0, out csvDataTree))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid CSV data tree.");
                return;
            }

            string groupByColumnName = string.Empty;
            if (!DA.GetData(1, ref groupByColumnName))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid group by column name.");
                return;
            }

            string valueColumnName = string.Empty;
            if (!DA.GetData(2, ref valueColumnName))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid value column name.");
                return;
            }

            bool removeHeader = false;
            if (!DA.GetData(3, ref removeHeader))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid remove header toggle.");
                return;
            }

            bool removeDuplicates = false;
            if (!DA.GetData(4, ref removeDuplicates))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid remove duplicates toggle.");
                return;
            }

            // Convert GH data tree to a usable dictionary list format
            List<Dictionary<string, string>> csvData = ConvertCsvTreeToDictionaryList(csvDataTree, removeHeader);

            // Perform the grouping
            GH_Structure<GH_String> groupedDataTree = GroupDataByColumn(csvData, groupByColumnName, valueColumnName, removeDuplicates);

            // The output holds only grouped values; which group landed on which path is not
            // recorded.
            DA.SetDataTree(0, groupedDataTree);
        }

        // Converts GH data tree into a list of dictionaries for easier manipulation
        private List<Dictionary<string, string>> ConvertCsvTreeToDictionaryList(GH_Structure<GH_String> csvDataTree, bool removeHeader)
        {
            // Header names come from the branch at the first path, and every row is matched to
            // them by position. The tree therefore needs at least one branch.
            List<string> headers = csvDataTree.get_Branch(csvDataTree.Paths[0]).Cast<GH_String>().Select(ghStr => ghStr.Value).ToList();
            List<Dictionary<string, string>> dataList = new List<Dictionary<string, string>>();

            // Rows are walked in Branches order, with the header branch at index 0. With
            // removeHeader false, that branch becomes a row mapping each header to itself. So
            // pivoting on "Zone" also yields a group keyed "Zone" whose value is the value
            // column's header text.
            for (int rowIndex = 0; rowIndex < csvDataTree.Branches.Count; rowIndex++)
            {
                // Skip the first row if removeHeader is true
                if (removeHeader && rowIndex == 0)
                    continue;

                List<string> rowData = csvDataTree.Branches[rowIndex].Cast<GH_String>().Select(ghStr => ghStr.Value).ToList();
                Dictionary<string, string> rowDict = new Dictionary<string, string>();
                // Only the first min(header count, cell count) positions are mapped. A row with 3
                // cells under 5 headers lacks the last 2 keys, and cells beyond the last header
                // are dropped. A repeated header name keeps the later column's cell.
                for (int i = 0; i < headers.Count && i < rowData.Count; i++)
                {
                    rowDict[headers[i]] = rowData[i];
                }
                dataList.Add(rowDict);
            }

            return dataList;
        }


        // Groups the data based on a specific column, and creates a data tree with a branch for each group
        private GH_Structure<GH_String> GroupDataByColumn(List<Dictionary<string, string>> csvData, string groupByColumn, string valueColumn, bool removeDuplicates)
        {
            GH_Structure<GH_String> groupedDataTree = new GH_Structure<GH_String>();

            Dictionary<string, List<string>> groupedData = new Dictionary<string, List<string>>();

            // Group values by the specified column
            foreach (var row in csvData)
            {
                // Every row must contain both the pivot and the value column names, since the
                // dictionary indexer throws on a missing key. Short rows from the conversion above
                // can lack them.
                string groupKey = row[groupByColumn];
                if (!groupedData.ContainsKey(groupKey))
                {
                    groupedData[groupKey] = new List<string>();
                }
                // Values keep row order within a group. Rows (A,1), (B,2), (A,3) give A → [1,3]
                // and B → [2].
                groupedData[groupKey].Add(row[valueColumn]);
            }

            // Convert the grouped data to GH tree format and remove duplicates if requested
            int branchIndex = 0;
            foreach (var group in groupedData.Keys)
            {
                List<string> groupValues = groupedData[group];

                if (removeDuplicates)
                {
                    groupValues = RemoveDuplicates(groupValues);
                }

                List<GH_String> ghValues = new List<GH_String>();
                foreach (string value in groupValues)
                {
                    ghValues.Add(new GH_String(value));
                }

                // Each group gets a single-index path in key enumeration order. In the example
                // above, A's values go to {0} and B's to {1} when the keys enumerate in that
                // order.
                groupedDataTree.AppendRange(ghValues, new GH_Path(branchIndex));
                branchIndex++;
            }

            return groupedDataTree;
        }

        // Removes duplicate values from a list and returns a new list with unique values
        private List<string> RemoveDuplicates(List<string> values)
        {
            // Keeps the first occurrence of each value in original order. The HashSet's default
            // comparison is ordinal and case-sensitive, so ["x","X","x"] becomes ["x","X"].
            List<string> uniqueValues = new List<string>();
            HashSet<string> seenValues = new HashSet<string>();

            foreach (string value in values)
            {
                if (!seenValues.Contains(value))
                {
                    seenValues.Add(value);
                    uniqueValues.Add(value);
                }
            }

            return uniqueValues;
        }

        /// <summary>
        /// Tertiary places the component in the third group of its subcategory panel.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.tertiary;
            }
        }

        /// <summary>
        /// Scales the embedded image to 25×25 as the other icons do; the returned bitmap is not
        /// disposed here.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                using MemoryStream ms = new MemoryStream(Resources.U_Pivot_by_Header);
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

        /// <summary>
        /// Must stay constant so saved definitions keep resolving to this component.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("655E59A1-E047-4EE0-8D25-2BD2C772B5C5"); }
        }
    }
}
