/*
 * Flags text items that exactly equal a mask string and passes through, item for item, the object
 * at the same path and index of a second, required generic tree when its text matched. Both
 * outputs follow the text tree's paths and branch lengths. Every text item yields one boolean and
 * one output slot, which holds a duplicate of the paired object on a match and null otherwise.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace PluginTest.Utility
{
    public class Match_List_Geo : GH_Component
    {
        public Match_List_Geo()
          : base("Match List Geometry", "Match List Geo",
              "Filter tree items based on text matching a mask list",
              "OPlan", "Utility")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Use Text parameter for string comparison
            pManager.AddTextParameter("Text Tree", "Text", "Tree of input text", GH_ParamAccess.tree);
            pManager.AddTextParameter("Mask List", "Mask", "List of match mask strings", GH_ParamAccess.list);
            // This input is required here, unlike in Match List Text, so an unconnected tree ends
            // the solve before any output is set.
            pManager.AddGenericParameter("Matches List", "M", "Tree to dispatch using masking results", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Boolean Tree", "Bool", "Tree of boolean result", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Matched Tree Result", "Matched Values", "Tree of dispatched items based on match list", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_String> textStructure = new GH_Structure<GH_String>();
            List<string> masks = new List<string>();
            GH_Structure<IGH_Goo> matchesStructure = new GH_Structure<IGH_Goo>();

            if (!DA.GetDataTree(0, out textStructure))
            {
                return;
            }

            if (!DA.GetDataList(1, masks))
            {
                return;
            }

            if (!DA.GetDataTree(2, out matchesStructure))
            {
                return;
            }

            GH_Structure<GH_Boolean> boolStructure = new GH_Structure<GH_Boolean>();
            GH_Structure<IGH_Goo> outputTree = new GH_Structure<IGH_Goo>();

            for (int i = 0; i < textStructure.PathCount; i++)
            {
                GH_Path path = textStructure.Paths[i];
                System.Collections.IList textBranch = textStructure.get_Branch(path);
                // Branches are paired by path; get_Branch returns null when the matches tree has
                // no such path, and the check below turns that into null output items.
                System.Collections.IList matchesBranch = matchesStructure.get_Branch(path);

                for (int j = 0; j < textBranch.Count; j++)
                {
                    // Items that are null or not GH_String compare as the empty string, which
                    // matches only if an empty mask is present; the comparison is exact and
                    // case-sensitive.
                    string textVal = (textBranch[j] as GH_String)?.Value ?? "";
                    bool match = masks.Contains(textVal);

                    boolStructure.Append(new GH_Boolean(match), path);

                    if (matchesBranch != null && j < matchesBranch.Count)
                    {
                        var src = matchesBranch[j] as IGH_Goo;
                        // Example: text ["A","B"], masks ["A"] and matches [p1,p2] give Bool
                        // true,false and output a copy of p1, then null; the null slots keep
                        // indices aligned with the text tree.
                        outputTree.Append(match && src != null ? src.Duplicate() : null, path);
                    }
                    else
                    {
                        // Text items past the end of the matches branch, or under a path with no
                        // branch, get null whatever the match result, while the boolean still
                        // reports the match.
                        outputTree.Append(null, path);
                    }
                }
            }

            DA.SetDataTree(0, boolStructure);
            DA.SetDataTree(1, outputTree);
        }

        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Redraws the embedded image at 25x25 with bicubic resampling, building a new
                // bitmap on every read.
                using (var ms = new System.IO.MemoryStream(MiveRix.Properties.Resources.U_Match_List_Geometry))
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

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("94957A64-5F75-4E9D-8048-20FADDC53EC6");
    }
}
