/*
 * Appends extra columns to a table held as a header list plus a text tree whose branches are rows.
 * Headers are concatenated base first, then new. Each base branch is extended with the items of
 * the new tree's branch at the same position in path order, not at the same path. Output branches
 * are renumbered {0}, {1}, ... in base order, so the result has exactly as many rows as the base
 * tree.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PluginTest.Utils
{
    public class Column_Add : GH_Component
    {
        public Column_Add() : base("Column Add", "Column Add", "Add new column in data tree", "OPlan", "Table") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Base Headers", "Bh", "Headers of the base CSV", GH_ParamAccess.list);
            pManager.AddTextParameter("Base Data Tree", "Bd", "Data tree of the base CSV", GH_ParamAccess.tree);
            pManager.AddTextParameter("New Headers", "Nh", "Headers of the new columns", GH_ParamAccess.list);
            pManager.AddTextParameter("New Data Tree", "Nd", "Data tree of the new columns", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Updated Headers", "Uh", "Combined headers of the updated CSV", GH_ParamAccess.list);
            pManager.AddTextParameter("Updated Data Tree", "Ud", "Updated CSV data as a tree", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Get base and new headers
            List<string> baseHeaders = new List<string>();
            // Each input is required; a failed read ends the solve with no output set.
            if (!DA.GetDataList(0, baseHeaders)) return;

            GH_Structure<GH_String> baseDataTree = new GH_Structure<GH_String>();
            if (!DA.GetDataTree(1, out baseDataTree))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid base data tree. Expected GH_String.");
                return;
            }

            List<string> newHeaders = new List<string>();
            if (!DA.GetDataList(2, newHeaders)) return;

            GH_Structure<GH_String> newDataTree = new GH_Structure<GH_String>();
            if (!DA.GetDataTree(3, out newDataTree))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid new data tree. Expected GH_String.");
                return;
            }

            // Combine headers
            List<string> updatedHeaders = new List<string>(baseHeaders);
            updatedHeaders.AddRange(newHeaders);

            // Combine data trees
            GH_Structure<GH_String> updatedDataTree = new GH_Structure<GH_String>();
            // The paths are listed once so the two trees can be paired by index i rather than by
            // equal GH_Path values.
            List<GH_Path> basePaths = baseDataTree.Paths.ToList();
            List<GH_Path> newPaths = newDataTree.Paths.ToList();

            for (int i = 0; i < basePaths.Count; i++)
            {
                // Get base branch and convert ghString to rhString
                List<string> combinedBranch = baseDataTree.get_Branch(basePaths[i])
                    .Cast<GH_String>()
                    .ToList()
                    .Select(ghStr => ghStr.Value)
                    .ToList();

                // New branches beyond the base branch count are dropped, since the loop runs only
                // over base paths.
                if (i < newPaths.Count)
                {
                    // Extend new branch and convert ghString to rhString
                    List<GH_String> newBranch = newDataTree.get_Branch(newPaths[i]).Cast<GH_String>().ToList();
                    combinedBranch.AddRange(
                        newBranch.Select(ghStr => ghStr.Value)
                    );
                }
                else
                {
                    // If there's no corresponding new tree, add empty strings
                    combinedBranch.AddRange(Enumerable.Repeat("", newHeaders.Count));
                }

                // Append updated branch to the data tree
                var path = new GH_Path(i);
                updatedDataTree.AppendRange(combinedBranch.Select(val => new GH_String(val)), path);
            }

            // Output updated headers and data tree
            DA.SetDataList(0, updatedHeaders);
            DA.SetDataTree(1, updatedDataTree);
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Redraws the embedded image at 25x25 with bicubic resampling, building a new
                // bitmap on every read.
                using (var ms = new System.IO.MemoryStream(MiveRix.Properties.Resources.U_Add_Column))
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
        public override Guid ComponentGuid => new Guid("B999E3B4-308F-4D47-A770-A62187B04BCC");
    }
}
