/*
 * Splits a site boundary into parcel outlines using road curves, and reports an area and a label
 * point for each outline. Closed planar roads are ranked by area, and only the largest is
 * subtracted from the site. The other roads are passed on unchanged, alongside the pieces that the
 * subtraction returns. Each closed candidate is filled as a planar surface and meshed; the mesh
 * face center farthest from its outline becomes the label point, with the area centroid as
 * fallback. The three outputs stay index-aligned.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Linq;
using System.Collections.Generic;

namespace PluginTest.Design
{
    public class Extract_Parcel : GH_Component
    {
        public Extract_Parcel()
          : base("Extract Parcel", "Extract Parcel", "Extract Parcel by subtracting designed road and site boundary",
              "OPlan", "Design")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Roads", "Rd", "List of closed road curves", GH_ParamAccess.list);
            pManager.AddCurveParameter("Site", "S", "Site boundary curve", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Parcels", "P", "Resulting parcel curves", GH_ParamAccess.list);
            pManager.AddPointParameter("Centroids", "Ct", "Center points", GH_ParamAccess.list);
            pManager.AddNumberParameter("Areas", "A", "Areas of each parcel", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> roads = new List<Curve>();
            Curve site = null;

            if (!DA.GetDataList(0, roads)) return;
            if (!DA.GetData(1, ref site)) return;

            var closedRoads = new List<Curve>();
            var roadAreas = new List<double>();

            // Only closed planar roads with a computable area are kept; the others are dropped.
            foreach (var rd in roads)
            {
                if (rd.IsClosed && rd.IsPlanar())
                {
                    var amp = AreaMassProperties.Compute(rd);
                    if (amp != null)
                    {
                        roadAreas.Add(amp.Area);
                        closedRoads.Add(rd);
                    }
                }
            }

            var sortedIndices = Enumerable.Range(0, roadAreas.Count).ToList();
            // Sorting indices by descending area keeps each area paired with its curve. Areas 10,
            // 40 and 25 give the order 1, 2, 0, so the road with area 40 comes first.
            sortedIndices.Sort((a, b) => roadAreas[b].CompareTo(roadAreas[a]));

            var rdsSorted = sortedIndices.Select(i => closedRoads[i]).ToList();
            var rdResult = new List<Curve>();
            // The boolean tolerance comes from the active Rhino document.
            double tolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            if (rdsSorted.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No closed planar road curves found in Roads.");
                return;
            }
            var siteParcels = Curve.CreateBooleanDifference(site, rdsSorted[0], tolerance);
            // A failed difference returns null, which leaves only the smaller roads as candidates.
            if (siteParcels != null) rdResult.AddRange(siteParcels);
            rdsSorted.RemoveAt(0);
            rdResult.AddRange(rdsSorted);

            var parcels = new List<Curve>();
            var centroids = new List<Point3d>();
            var areas = new List<double>();

            foreach (var crv in rdResult)
            {
                // Open curves cannot bound a region, so they are skipped.
                if (crv == null || !crv.IsClosed) continue;

                var breps = CreateBrepFromCurves(new List<Curve> { crv });
                if (breps == null || breps.Count == 0) continue;

                // Area and centroid come from the first planar surface only, while the meshing
                // below covers every surface built from the curve.
                var areaProps = AreaMassProperties.Compute(breps[0]);
                if (areaProps == null) continue;

                double area = areaProps.Area;
                var centroid = areaProps.Centroid;

                var meshes = new List<Mesh>();
                foreach (var brep in breps)
                {
                    // Coarse render meshes serve only to sample candidate label points. Their
                    // resolution trades speed against how close the chosen point is to the true
                    // farthest point.
                    var ms = Mesh.CreateFromBrep(brep, MeshingParameters.FastRenderMesh);
                    if (ms != null) meshes.AddRange(ms);
                }

                var insidePoints = new List<Point3d>();
                foreach (var mesh in meshes)
                {
                    if (mesh != null && mesh.IsValid)
                    {
                        for (int i = 0; i < mesh.Faces.Count; i++)
                        {
                            Point3d faceCenter = mesh.Faces.GetFaceCenter(i);
                            // Face centers are tested in the world XY plane with a 0.01 tolerance,
                            // so points on or near the outline are discarded.
                            if (crv.Contains(faceCenter, Plane.WorldXY, 0.01) == PointContainment.Inside)
                            {
                                insidePoints.Add(faceCenter);
                            }
                        }
                    }
                }

                // Because maxDist starts at zero and the comparison is strict, a point must lie
                // some distance from the curve to be chosen.
                double maxDist = 0.0;
                Point3d labelPt = Point3d.Unset;

                foreach (var pt in insidePoints)
                {
                    double tParam;
                    if (crv.ClosestPoint(pt, out tParam))
                    {
                        Point3d crvPt = crv.PointAt(tParam);
                        double dist = pt.DistanceTo(crvPt);
                        // Keeping the largest distance to the outline picks the sampled point
                        // deepest inside the region. That point stays inside even for concave
                        // parcels, where the centroid can fall outside.
                        if (dist > maxDist)
                        {
                            maxDist = dist;
                            labelPt = pt;
                        }
                    }
                }

                // labelPt stays invalid when no face center qualified, and the area centroid is
                // used instead.
                if (!labelPt.IsValid)
                    labelPt = centroid;

                // Curves skipped above are left out of all three outputs, so the lists stay aligned.
                parcels.Add(crv);
                centroids.Add(labelPt);
                areas.Add(area);
            }

            DA.SetDataList(0, parcels);
            DA.SetDataList(1, centroids);
            DA.SetDataList(2, areas);
        }

        private List<Brep> CreateBrepFromCurves(List<Curve> crvs)
        {
            if (crvs == null || crvs.Count == 0) return null;
            // Builds planar surfaces with a fixed 0.01 tolerance. It returns null rather than an
            // empty list, and the caller treats null as a skip.
            var breps = Brep.CreatePlanarBreps(crvs, 0.01);
            return breps != null && breps.Length > 0 ? new List<Brep>(breps) : null;
        }

        /// <summary>
        /// Places the component in the second group of its ribbon panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                using (var stream = new System.IO.MemoryStream(MiveRix.Properties.Resources.D_Extract_Parcel))
                using (var loaded = new System.Drawing.Bitmap(stream))
                {
                    var result = new System.Drawing.Bitmap(25, 25);
                    using (var graphics = System.Drawing.Graphics.FromImage(result))
                    {
                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        graphics.DrawImage(loaded, 0, 0, 25, 25);
                    }

                    return result;
                }
            }
        }
        public override Guid ComponentGuid => new Guid("ECED91B7-1F0A-4C3D-B7BC-CB52FAA7224E");
    }
}
