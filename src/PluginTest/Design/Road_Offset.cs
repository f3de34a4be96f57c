/*
 * Turns centre-line curves into closed road outlines. Each curve in the Curves tree is offset by
 * half its width to both sides in the world XY plane. A ruled surface is built between the two
 * offsets, and its wireframe curves are joined into closed loops. All loops are then merged by a
 * boolean union. Widths are matched to curves branch by branch through equal paths. The Widths
 * output is one flat list across all branches, holding the width of each curve that offset on both
 * sides.
 */
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Buffers;
using System.Drawing.Imaging;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Drawing.Drawing2D;

namespace PluginTest.Design
{
    public class Road_Offset : GH_Component
    {
        public Road_Offset() : base("Road Offset Tool", "Offset Tool", "Offset curve based on categorized width", "OPlan", "Design")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "Crv", "Input curve to offset", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Widths", "Wd", "Offset widths for each curve", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Union Result", "U", "Union all offset curves", GH_ParamAccess.list);
            pManager.AddCurveParameter("Offset Curves", "O", "Offset curves", GH_ParamAccess.list);
            pManager.AddNumberParameter("Widths", "Wd", "Widths for each offset curve", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Curve> curvesTree = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Number> widthsTree = new GH_Structure<GH_Number>();

            // Both trees are required; if either is missing nothing is output.
            if (!DA.GetDataTree(0, out curvesTree)) return;
            if (!DA.GetDataTree(1, out widthsTree)) return;

            GH_Structure<GH_Curve> outerOffsetTree = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> innerOffsetTree = new GH_Structure<GH_Curve>();
            List<double> outWidths = new List<double>(); // 단일 리스트로 유지

            // Offset 처리
            foreach (GH_Path path in curvesTree.Paths)
            {
                var curveList = curvesTree.get_Branch(path).Cast<GH_Curve>().ToList();
                // A curve branch with no width branch at the same path gets an empty list and
                // triggers the warning below; an empty curve branch is passed through silently.
                var widthList = widthsTree.PathExists(path) ? widthsTree.get_Branch(path).Cast<GH_Number>().ToList() : new List<GH_Number>();
                if (curveList.Count > 0 && widthList.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"No widths for the curves in branch {path}; they are skipped.");
                    continue;
                }

                // 너비는 curve 1:1 대응
                List<double> widths = new List<double>();
                // When the counts differ, widths are reused cyclically: 5 curves with widths {6,
                // 8} get 6, 8, 6, 8, 6.
                if (curveList.Count != widthList.Count)
                {
                    for (int i = 0; i < curveList.Count; i++)
                    {
                        int widthIndex = i % widthList.Count;
                        widths.Add(widthList[widthIndex].Value);
                    }
                }
                else
                {
                    // Equal counts pair widths with curves by index.
                    widths = widthList.Select(x => x.Value).ToList();
                }

                List<GH_Curve> outerOffsets = new List<GH_Curve>();
                List<GH_Curve> innerOffsets = new List<GH_Curve>();

                for (int i = 0; i < curveList.Count; i++)
                {
                    // A skipped curve, or one whose offset fails on either side, leaves no entry in
                    // either offset list or the widths, so the later index pairing stays aligned.
                    if (curveList[i] == null || curveList[i].Value == null) continue;

                    // widths always has curveList.Count entries, so this index is in range.
                    double width = widths[i];
                    Curve srcCurve = curveList[i].Value;

                    // 외곽선
                    Curve[] outer = srcCurve.Offset(Plane.WorldXY, width / 2, 0.1, CurveOffsetCornerStyle.Round);
                    // 내곽선
                    Curve[] inner = srcCurve.Offset(Plane.WorldXY, -width / 2, 0.1, CurveOffsetCornerStyle.Round);
                    // Offsets of ±width/2 give a total road width of width, for example 4 to each
                    // side for width 8. The tolerance is 0.1 with round corners, and only the
                    // first piece of each result is kept.
                    if (outer != null && outer.Length > 0 && inner != null && inner.Length > 0)
                    {
                        var nurbsOuter = outer[0].ToNurbsCurve();
                        outerOffsets.Add(new GH_Curve(nurbsOuter));
                        var nurbsInner = inner[0].ToNurbsCurve();
                        innerOffsets.Add(new GH_Curve(nurbsInner));
                        outWidths.Add(width);
                    }
                }

                // Offsets keep the source path so the second pass can pair outer and inner by path
                // and index.
                outerOffsetTree.AppendRange(outerOffsets, path);
                innerOffsetTree.AppendRange(innerOffsets, path);
            }

            // 외곽선과 내곽선 사이의 닫힌 경계 생성
            List<Curve> allPatchCurves = new List<Curve>();
            List<Curve> finalCurves = new List<Curve>();

            foreach (GH_Path path in outerOffsetTree.Paths)
            {
                var outers = outerOffsetTree.get_Branch(path).Cast<GH_Curve>().ToList();
                var inners = innerOffsetTree.PathExists(path) ? innerOffsetTree.get_Branch(path).Cast<GH_Curve>().ToList() : new List<GH_Curve>();

                // Both lists are filled together, so their counts match and index i refers to the
                // same source curve in each.
                for (int i = 0; i < Math.Min(outers.Count, inners.Count); i++)
                {
                    if (outers[i] != null && outers[i].Value != null &&
                        inners[i] != null && inners[i].Value != null)
                    {
                        Curve outerC = outers[i].Value.ToNurbsCurve();
                        Curve innerC = inners[i].Value.ToNurbsCurve();

                        if (outerC.IsValid && innerC.IsValid)
                        {
                            // The ruled surface spans the outer and inner offset, so its boundary
                            // traces the road's outline.
                            var loft = NurbsSurface.CreateRuledSurface(outerC, innerC);
                            if (loft != null)
                            {
                                Curve[] segments = loft.ToBrep().GetWireframe(-1);
                                if (segments != null)
                                {
                                    Curve[] joined = Curve.JoinCurves(segments);
                                    if (joined != null)
                                    {
                                        // Only closed joined curves are kept, since the boolean
                                        // union needs closed regions.
                                        allPatchCurves.AddRange(joined.Where(c => c != null && c.IsClosed));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Union
            if (allPatchCurves.Count > 0)
            {
                // Union tolerance comes from the active Rhino document rather than the 0.1 used
                // for offsetting.
                double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                // When the union fails it returns null and Union Result stays empty, while the
                // loops are still output.
                var booleanUnion = Curve.CreateBooleanUnion(allPatchCurves, tol);
                if (booleanUnion != null)
                {
                    finalCurves.AddRange(booleanUnion);
                }
            }

            // 출력
            DA.SetDataList(0, finalCurves);
            // The Offset Curves output carries the closed loops before union, not the raw offset
            // curves.
            DA.SetDataList(1, allPatchCurves);
            // Widths count successful curve pairs, so their count need not match the number of
            // loops output.
            DA.SetDataList(2, outWidths);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Decodes the embedded image and redraws it at 25×25 with bicubic scaling; a new bitmap is
        /// returned on each access.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                #region Icon Image
                using (MemoryStream ms = new MemoryStream(MiveRix.Properties.Resources.D_Offset_Road))
                {
                    using (Bitmap bm = new Bitmap(ms))
                    {
                        Bitmap icon = new Bitmap(25, 25);
                        using (var graphics = Graphics.FromImage(icon))
                        {
                            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            graphics.DrawImage(bm, 0, 0, 25, 25);
                        }
                        return icon;
                    }
                }
                #endregion
            }
        }
        /// <summary>
        /// Fixed identifier that saved definitions use to find this component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("02727513-CFE3-435D-81D3-75B1221EAA5A");
    }
}
