/*
 * For each closed input curve, builds a planar surface and takes its area. It then picks a label
 * point: among the face centres of a render mesh of that surface, the one that lies inside the
 * curve and farthest from it. When no face centre qualifies, it uses the area centroid instead.
 * Open, null or non-planar curves, and curves whose surface or mass properties can't be computed,
 * add nothing. So the Centroids and Area outputs stay paired with each other but not with input
 * indices.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;

namespace PluginTest.Analysis
{
    public class Centroid : GH_Component
    {
        /// <summary>
        /// Arguments are name, nickname, description, tab and subcategory.
        /// </summary>
        public Centroid() : base("Centroid", "Centroid", "Analyze centroid each closed curve", "OPlan", "Analysis")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Closed curves to analyze", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Centroids", "Ct", "Center points", GH_ParamAccess.list);
            pManager.AddNumberParameter("Area", "A", "Area of closed curves", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> curves = new List<Curve>();
            // When the input has no data, GetDataList returns false and both outputs stay empty.
            if (!DA.GetDataList(0, curves)) return;

            List<Point3d> centroids = new List<Point3d>();
            List<double> areas = new List<double>();

            foreach (var crv in curves)
            {
                if (crv != null && crv.IsClosed)
                {
                    // Wraps the single curve in a list; the helper returns null when no planar
                    // surface can be made, which skips the curve.
                    var breps = CreateBrepFromCurves(new List<Curve> { crv });
                    if (breps != null && breps.Count > 0)
                    {
                        // Area and fallback centroid come from the first brep only, though the
                        // meshing below covers every brep returned.
                        var amp = AreaMassProperties.Compute(breps[0]);
                        if (amp != null)
                        {
                            double area = amp.Area;
                            Point3d originalCentroid = amp.Centroid;

                            // 다중 샘플링으로 최적 점 찾기
                            var candidateMeshes = new List<Mesh>();

                            foreach (var brep in breps)
                            {
                                // FastRenderMesh is coarse; its face centres are the only
                                // candidates, so mesh density decides how finely the interior is
                                // searched.
                                var meshes = Mesh.CreateFromBrep(brep, MeshingParameters.FastRenderMesh);
                                if (meshes != null)
                                {
                                    candidateMeshes.AddRange(meshes);
                                }
                            }

                            var validCandidates = new List<Point3d>();
                            foreach (var mesh in candidateMeshes)
                            {
                                if (mesh != null && mesh.IsValid)
                                {
                                    for (int i = 0; i < mesh.Faces.Count; i++)
                                    {
                                        Point3d faceCenter = mesh.Faces.GetFaceCenter(i);
                                        // Containment is tested in the world XY plane with
                                        // tolerance 0.01; only strictly Inside points count, so
                                        // centres on or outside the boundary are dropped.
                                        if (crv.Contains(faceCenter, Plane.WorldXY, 0.01) == PointContainment.Inside)
                                        {
                                            validCandidates.Add(faceCenter);
                                        }
                                    }
                                }
                            }

                            // 경계로부터 가장 먼 후보점 선택
                            double maxDistanceToBoundary = 0;
                            // Unset reports IsValid false, so bestPoint stays invalid unless some
                            // candidate has a clearance above zero.
                            Point3d bestPoint = Point3d.Unset;

                            foreach (var candidate in validCandidates)
                            {
                                double closestParameter;
                                // Clearance is the distance to the closest point on the curve. In
                                // a rectangle from (0,0) to (10,4), centre (5,2) has clearance 2
                                // and (1,2) has 1. Because the test below is strictly greater, the
                                // first candidate found wins ties.
                                bool foundClosest = crv.ClosestPoint(candidate, out closestParameter);

                                if (foundClosest)
                                {
                                    Point3d closestBoundaryPoint = crv.PointAt(closestParameter);
                                    double actualDistance = candidate.DistanceTo(closestBoundaryPoint);

                                    if (actualDistance > maxDistanceToBoundary)
                                    {
                                        maxDistanceToBoundary = actualDistance;
                                        bestPoint = candidate;
                                    }
                                }
                            }

                            // 최적 점이 없으면 원래 중심 사용
                            if (!bestPoint.IsValid)
                            {
                                // Reached when the mesh produced no face centre inside the curve.
                                bestPoint = originalCentroid;
                            }

                            centroids.Add(bestPoint);
                            areas.Add(area);
                        }
                    }
                }
            }

            DA.SetDataList(0, centroids);
            DA.SetDataList(1, areas);
        }

        private List<Brep> CreateBrepFromCurves(List<Curve> crvs)
        {
            // An empty or null list yields null, which the caller treats as no surface.
            if (crvs == null || crvs.Count == 0) return null;

            // Planar tolerance is 0.01; several breps may come back for one curve.
            Brep[] breps = Brep.CreatePlanarBreps(crvs, 0.01);
            if (breps != null && breps.Length > 0)
            {
                return new List<Brep>(breps);
            }

            return null;
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        /// <summary>
        /// Decodes the embedded image and redraws it at 25×25 with bicubic scaling; each access
        /// returns a new bitmap, while the stream and source bitmap are disposed here.
        /// </summary>
        protected override Bitmap Icon
        {
            get
            {
                #region Icon Image
                using (MemoryStream ms = new MemoryStream(MiveRix.Properties.Resources.A_Centroid))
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
        /// Fixed identifier that saved definitions use to find this component, so it must not
        /// change.
        /// </summary>
        public override Guid ComponentGuid => new Guid("FCD441E8-FCF6-4337-86DD-59DCDACA4D3F");
    }
}
