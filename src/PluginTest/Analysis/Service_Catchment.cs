/*
 * For each origin point, measures how much of the curve network lies within Search Radius. Each
 * curve whose closest point falls inside the radius is trimmed to the stretch around that closest
 * point that stays inside. The trimmed pieces and their summed length are collected. Lengths come
 * out as one list in point order, and the pieces as a tree with one branch {i} per point index i.
 */
using Grasshopper.Kernel;
using Rhino.Geometry; // 기하학 관련 라이브러리
using System;
using System.Collections.Generic; // List 컬렉션
using System.Drawing;
using System.IO;
using System.Linq; // LINQ 메서드
using Grasshopper;
using Grasshopper.Kernel.Data;

namespace PluginTest.Analysis
{
    public class Service_Catchment : GH_Component
    {
        public Service_Catchment() : base("Service Catchment", "Service Catchment", "Analyzes road service coverage based on search radius", "OPlan", "Analysis")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Origin points to analyze", GH_ParamAccess.list);
            pManager.AddCurveParameter("Network Curves", "C", "Network curves to analyze", GH_ParamAccess.list);
            pManager.AddNumberParameter("Search Radius", "R", "Catchment radius from origin points", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Network Lengths", "L", "Total length of catchment within the search radius", GH_ParamAccess.list);
            pManager.AddCurveParameter("Network Boundaries", "B", "Boundaries within the catchment radius", GH_ParamAccess.tree);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> points = new List<Point3d>();
            List<Curve> networkCurves = new List<Curve>();
            double searchRadius = 0.0;

            if (!DA.GetDataList(0, points)) return;
            if (!DA.GetDataList(1, networkCurves)) return;
            // All three inputs are required; if any is missing both outputs stay empty.
            if (!DA.GetData(2, ref searchRadius)) return;

            List<double> totalLengthList = new List<double>();
            DataTree<Curve> resultBoundariesTree = new DataTree<Curve>();
            
            
            for (int i = 0; i < points.Count; i++)
            {
                Point3d point = points[i];
                double totalLength = 0.0;
                List<Curve> roadSegments = new List<Curve>();

                foreach (var road in networkCurves)
                {
                    // Only the parameter is used here; the returned flag is not checked.
                    road.ClosestPoint(point, out double t);
                    Point3d closestPoint = road.PointAt(t);

                    // Cheap filter: a curve whose nearest point is already beyond the radius can
                    // contribute nothing.
                    if (point.DistanceTo(closestPoint) <= searchRadius)
                    {
                        Curve segment = GetRoadSegmentWithinRadius(road, point, searchRadius);
                        if (segment != null)
                        {
                            roadSegments.Add(segment);
                            // A point with no curve in range still gets a 0 entry, keeping the
                            // list aligned with the points.
                            totalLength += segment.GetLength();
                        }
                    }
                }

                totalLengthList.Add(totalLength);
                // Branch {i} holds the pieces for points[i].
                var path = new Grasshopper.Kernel.Data.GH_Path(i);
                resultBoundariesTree.AddRange(roadSegments, path);
            }
            DA.SetDataList(0, totalLengthList);
            DA.SetDataTree(1, resultBoundariesTree);
        }

        /// <summary>
        /// Walks outward from the closest parameter in steps of 0.01 in curve parameter space, not
        /// in distance, until the next step moves outside the radius or the domain ends. The step's
        /// real length therefore depends on how the curve is parameterised.
        /// </summary>
        private Curve GetRoadSegmentWithinRadius(Curve road, Point3d point, double searchRadius)
        {
            // The walk starts from the nearest parameter on both sides, so only the contiguous
            // stretch around it is kept; a later part of the curve that re-enters the radius is
            // not included.
            if (road.ClosestPoint(point, out double t))
            {
                double startT = t, endT = t;

                // 점에서 가장 가까운 파라미터를 기준으로 간격 확장
                while (startT > road.Domain.Min && point.DistanceTo(road.PointAt(Math.Max(startT - 0.01, road.Domain.Min))) <= searchRadius)
                {
                    // Each loop stops on the last parameter inside the radius, and at the domain
                    // limit at the most.
                    startT = Math.Max(startT - 0.01, road.Domain.Min); // 더 세밀한 탐색을 위해 간격을 줄임
                }

                // Mirror of the backward walk, toward Domain.Max. On a straight line parameterised
                // by length, with the point 4 from it and radius 10, each side grows about 9.17
                // and the piece is about 18.3 long.
                while (endT < road.Domain.Max && point.DistanceTo(road.PointAt(Math.Min(endT + 0.01, road.Domain.Max))) <= searchRadius)
                {
                    endT = Math.Min(endT + 0.01, road.Domain.Max);
                }
                // 비정상적인 경계 방지
                if (startT < endT)
                {
                    // If neither walk moved, startT equals endT and null is returned, so the curve
                    // adds nothing.
                    return road.Trim(startT, endT);
                }
            }
            return null;
        }
                

        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override Bitmap Icon
        {
            get
            {
                #region Icon Image
                using (MemoryStream ms = new MemoryStream(MiveRix.Properties.Resources.A_Service_Catchment))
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
        public override Guid ComponentGuid => new Guid("8B14AC9B-5118-4403-85D9-BAC717A454B2");
    }
}
