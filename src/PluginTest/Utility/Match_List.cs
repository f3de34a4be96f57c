/*
 * Flags which text items in a tree exactly equal one of the mask strings, and emits for each item
 * either a paired value or an empty string. SolveInstance walks every path of the text tree and
 * looks up the branch at the same path in the values tree, or in the text tree itself when the
 * third input is empty or unconnected. It appends one boolean and one string per text item, so
 * both outputs keep the text tree's paths and branch lengths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace PluginTest.Utility
{
    public class Match_List : GH_Component
    {
        public Match_List()
          : base("Match List Text", "Match List Text",
              "Filters and dispatches text values based on mask matching",
              "OPlan", "Utility")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text Tree", "Text", "Tree of input text", GH_ParamAccess.tree);
            pManager.AddTextParameter("Mask List", "Mask", "List of match mask strings", GH_ParamAccess.list);
            pManager.AddTextParameter("Matches List", "M", "Optional: a parallel tree to pull values from on a match, instead of the Text Tree value itself. Leave unconnected to just filter Text Tree.", GH_ParamAccess.tree);
            // Marking input 2 optional lets the component solve with it unconnected; GetDataTree
            // then fails, and the fallback below reuses the text tree.
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("Boolean Tree", "Bool", "Tree of boolean result", GH_ParamAccess.tree);
            pManager.AddTextParameter("Matched Tree Result", "Matched Values", "Tree of dispatched items based on match list", GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_String> textStructure = new GH_Structure<GH_String>();
            List<string> masks = new List<string>();
            GH_Structure<GH_String> valuesStructure = new GH_Structure<GH_String>();

            // A failed read returns before either output is set, so both outputs stay empty for
            // that solve.
            if (!DA.GetDataTree(0, out textStructure))
            {
                return;
            }

            if (!DA.GetDataList(1, masks))
            {
                return;
            }

            // Values is optional: falls back to the text tree when nothing is
            // connected or the connected tree is empty.
            if (!DA.GetDataTree(2, out valuesStructure) || valuesStructure.IsEmpty)
                valuesStructure = textStructure;

            GH_Structure<GH_Boolean> boolStructure = new GH_Structure<GH_Boolean>();
            GH_Structure<GH_String> outputTree = new GH_Structure<GH_String>();

            for (int i = 0; i < textStructure.PathCount; i++)
            {
                GH_Path path = textStructure.Paths[i];
                List<GH_String> textBranch  = textStructure.get_Branch(path).Cast<GH_String>().ToList();
                // The value branch is found by the same path as the text branch, not by index; a
                // path missing from the values tree yields an empty list, so every item there gets
                // an empty string.
                List<GH_String> valueBranch = (valuesStructure.get_Branch(path) ?? new List<GH_String>()).Cast<GH_String>().ToList();

                for (int j = 0; j < textBranch.Count; j++)
                {
                    string textVal = textBranch[j]?.Value ?? "";
                    // List.Contains uses ordinal, case-sensitive equality, so with masks ["B"]
                    // neither "b" nor " B" matches; a null text item is compared as the empty
                    // string.
                    bool match = masks.Contains(textVal);

                    boolStructure.Append(new GH_Boolean(match), path);

                    // Example: text ["A","B","C"], masks ["B"] and values ["x","y"] give Bool
                    // false,true,false and Matched "","y",""; a match whose index lies past the
                    // end of the value branch also yields an empty string.
                    if (match && j < valueBranch.Count)
                    {
                        GH_String val = valueBranch[j];
                        if (val != null)
                            outputTree.Append(val.Duplicate() as GH_String, path);
                        else
                            outputTree.Append(new GH_String(""), path);
                    }
                    else
                    {
                        // Unmatched items still get an empty string, so each output item lines up
                        // with the text item at the same index.
                        outputTree.Append(new GH_String(""), path);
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
                // Decodes the embedded image and redraws it at 25x25 with bicubic resampling; a
                // new bitmap is built on every read of the property.
                using (var ms = new System.IO.MemoryStream(MiveRix.Properties.Resources.U_Match_List_Text))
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
        public override Guid ComponentGuid => new Guid("FF422EF6-0BC3-44DE-80C1-622D9C03708C");
    }
}
