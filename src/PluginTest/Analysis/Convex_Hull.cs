/*
 * Collects the start and end point of every valid input curve and computes their 2D convex hull in
 * the world XY projection by monotone chain. The points are sorted by X then Y, a lower and an
 * upper chain are built with the Cross turn test, and the two chains are joined into a closed
 * counterclockwise loop. The loop is output as points and as a polyline, together with its
 * enclosed area. Z values are carried along but play no part in the turn test.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace PluginTest.Analysis
{
    public class Convex_Hull : GH_Component
    {
        public Convex_Hull() : base("Convex Hull", "Convex Hull", "Create convex hull form points", "OPlan", "Analysis")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Curves to compute convex hull", GH_ParamAccess.list);
        }

        
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Convex Hull Points", "Pts", "Points of the convex hull", GH_ParamAccess.list);
            pManager.AddCurveParameter("Convex Hull", "Hull", "Convex hull as a closed polyline", GH_ParamAccess.item);
            pManager.AddNumberParameter("Area", "A", "Area of the convex hull", GH_ParamAccess.item);
        }
        

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> curves = new List<Curve>();
            if (!DA.GetDataList(0, curves)) return;

            // 모든 커브로부터 시작점과 끝점 수집
            List<Point3d> allPoints = new List<Point3d>();
            foreach (var crv in curves)
            {
                if (crv != null && crv.IsValid)
                {
                    // Only endpoints are used, so a curve bulging beyond the line between its ends
                    // does not widen the hull.
                    allPoints.Add(crv.PointAtStart);
                    allPoints.Add(crv.PointAtEnd);
                }
            }

            if (allPoints.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid curves found.");
                return;
            }

            // 2D Convex Hull 계산 (XY 평면에서만)
            allPoints = allPoints.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();

            List<Point3d> lowerHull = new List<Point3d>();
            List<Point3d> upperHull = new List<Point3d>();

            // 아랫쪽 Hull 계산
            foreach (var point in allPoints)
            {
                // A cross value of zero or less means a right turn or collinear points, so the
                // middle point is popped. With (0,0), (1,0), (2,0) the value is 0 and (1,0) is
                // removed, leaving only strict corners.
                while (lowerHull.Count >= 2 && Cross(lowerHull[lowerHull.Count - 2], lowerHull[lowerHull.Count - 1], point) <= 0)
                {
                    lowerHull.RemoveAt(lowerHull.Count - 1);
                }
                lowerHull.Add(point);
            }

            // 윗쪽 Hull 계산
            foreach (var point in allPoints.AsEnumerable().Reverse())
            {
                // Same rule walking right to left, which builds the upper chain.
                while (upperHull.Count >= 2 && Cross(upperHull[upperHull.Count - 2], upperHull[upperHull.Count - 1], point) <= 0)
                {
                    upperHull.RemoveAt(upperHull.Count - 1);
                }
                upperHull.Add(point);
            }

            // Hull 완성
            lowerHull.RemoveAt(lowerHull.Count - 1);
            // The last point of each chain is the first point of the other, so each is dropped
            // once to avoid duplicates at the joins.
            upperHull.RemoveAt(upperHull.Count - 1);

            // 출력할 포인트 생성
            var hullPoints = lowerHull.Concat(upperHull).ToList();
            // Repeating the first point makes the polyline closed, so the Points output lists that
            // point twice.
            hullPoints.Add(hullPoints[0]); // 폐곡선을 위한 루프 닫기

            // Polyline 생성
            Polyline hullPolyline = new Polyline(hullPoints);

            // 면적 계산
            double area = 0.0;
            if (hullPolyline.IsClosed)
            {
                // If mass properties can't be computed the area stays 0.
                var areaMassProperties = AreaMassProperties.Compute(hullPolyline.ToNurbsCurve(), 0.001);
                if (areaMassProperties != null)
                {
                    area = areaMassProperties.Area;
                }
            }

            // 결과 출력
            DA.SetDataList(0, hullPoints); // 포인트 리스트 출력
            DA.SetData(1, hullPolyline);  // Polyline 출력
            DA.SetData(2, area);          // 면적 출력
        }

        private static double Cross(Point3d O, Point3d A, Point3d B)
        {
            // Z component of (A−O)×(B−O); positive means O→A→B turns left. O(0,0), A(1,0), B(1,1)
            // gives 1·1−0·1 = 1.
            return (A.X - O.X) * (B.Y - O.Y) - (A.Y - O.Y) * (B.X - O.X);
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon
        {
            get
            {
                #region Icon Image
                using (MemoryStream ms = new MemoryStream(MiveRix.Properties.Resources.A_Covex_Hull))
                {
                    using (Bitmap bm = new Bitmap(ms))
                    {
                        Bitmap icon = new Bitmap(25, 25);
                        using (var graphics = Graphics.FromImage(icon))
                        {
                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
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
        public override Guid ComponentGuid => new Guid("7060490A-EC55-44F4-8E43-4B4180F061FC");
    }
}
