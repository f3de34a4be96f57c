/*
 * Computes per-parcel building statistics for a Grasshopper definition by testing which building
 * centroids fall inside each closed planar parcel curve. A first pass stores each contained
 * building's footprint area, floor count and footprint×floors in intermediate trees, plus each
 * parcel's area in a dictionary, all keyed by one path per parcel curve. A second pass over those
 * trees sums footprint and GFA, takes the highest floor count, and divides by parcel area to get
 * coverage (BCR) and floor area ratio (FAR). Curves that cannot be measured and centroids outside
 * every parcel are reported as warnings.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PluginTest.Design
{
    public class Calculate_Parcel : GH_Component
    {
        public Calculate_Parcel()
          : base("Calculate Parcel", "Calculate Parcel",
              "Calculate parcels for areas, GFA, FAR, BCR, etc",
              "OPlan", "Design")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The three building lists are read in parallel by index, so the i-th centroid, area
            // and floor count must describe the same building.
            pManager.AddPointParameter("Building Centroids", "ctBld", "List of building footprint centroids", GH_ParamAccess.list);
            pManager.AddNumberParameter("Building Area", "areaBld", "List of building footprint area", GH_ParamAccess.list);
            pManager.AddNumberParameter("Building Floors", "floorBld", "List of building floors", GH_ParamAccess.list);
            // Tree access keeps the caller's branch grouping; each curve inside a branch is later
            // given its own output branch.
            pManager.AddCurveParameter("Parcels", "P", "Tree of parcel curves", GH_ParamAccess.tree);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Every output tree holds exactly one value per measurable parcel curve, on that
            // curve's path.
            pManager.AddNumberParameter("Footprint", "Fp", "Footprint area per parcel", GH_ParamAccess.tree);
            pManager.AddNumberParameter("BCR", "BCR", "Building Coverage Ratio", GH_ParamAccess.tree);
            pManager.AddNumberParameter("GFA", "GFA", "Gross Floor Area per parcel",GH_ParamAccess.tree);
            pManager.AddNumberParameter("FAR", "FAR", "Floor Area Ratio per parcel",GH_ParamAccess.tree);
            pManager.AddNumberParameter("Max Floor", "MaxF", "Maximum floors per parcel",GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var centroids = new List<Point3d>();
            var areas = new List<double>();
            var floors = new List<double>();
            GH_Structure<GH_Curve> parcelsStruct = new GH_Structure<GH_Curve>();

            // Fetch inputs
            if (!DA.GetDataList(0, centroids)) return;
            if (!DA.GetDataList(1, areas)) return;
            if (!DA.GetDataList(2, floors)) return;
            // Any input that fails to arrive stops the solve, leaving the outputs empty.
            if (!DA.GetDataTree(3, out parcelsStruct)) return;

            // The document's absolute tolerance lets a centroid lying within this distance of a
            // parcel edge count as Coincident and be included.
            double tol = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            // Output trees
            var totalAreaTree = new GH_Structure<GH_Number>();
            var floorsTree = new GH_Structure<GH_Number>();
            var totalGFATree = new GH_Structure<GH_Number>();

            // Track parcel areas and errors
            var parcelAreas = new Dictionary<GH_Path, double>();
            // Records each building index found in at least one parcel; a building inside two
            // overlapping parcels adds to both parcels' totals but is stored here once.
            var containedIndices = new HashSet<int>();
            int failedCurves = 0;

            // Process each parcel
            for (int p = 0; p < parcelsStruct.PathCount; p++)
            {
                var path = parcelsStruct.get_Path(p);
                var curves = parcelsStruct.get_Branch(path).Cast<GH_Curve>().ToList();

                for (int c = 0; c < curves.Count; c++)
                {
                    var curve = curves[c].Value;
                    // Open or non-planar curves get no branch in any output, so the outputs can
                    // have fewer branches than there are input curves.
                    if (!curve.IsClosed || !curve.IsPlanar())
                    {
                        failedCurves++;
                        continue;
                    }

                    var amp = AreaMassProperties.Compute(curve);
                    if (amp == null)
                    {
                        failedCurves++;
                        continue;
                    }

                    double parcelArea = amp.Area;
                    // The curve's index within its branch is appended, e.g. the third curve in
                    // branch {0;1} becomes {0;1;2}, so each curve gets a separate branch.
                    var parcelPath = new GH_Path(path.AppendElement(c));
                    parcelAreas[parcelPath] = parcelArea;

                    var localAreas = new List<double>();
                    var localFloors = new List<double>();
                    var localGFAs = new List<double>();

                    // Evaluate which points lie within the curve
                    for (int i = 0; i < centroids.Count; i++)
                    {
                        var pt = centroids[i];
                        double area = areas[i];
                        double flr = floors[i];
                        // A 200 m² footprint with 3 floors contributes 600 to the parcel's GFA.
                        double gfa = area * flr;

                        // Containment is tested against the world XY plane, so only the centroid's
                        // X and Y position decides membership.
                        var containment = curve.Contains(pt, Plane.WorldXY, tol);
                        if (containment == PointContainment.Inside || containment == PointContainment.Coincident)
                        {
                            localAreas.Add(area);
                            localFloors.Add(flr);
                            localGFAs.Add(gfa);
                            containedIndices.Add(i);
                        }
                    }

                    // An empty parcel still gets one zero entry, so its branch exists and its
                    // footprint, GFA, BCR, FAR and max floor all come out as 0.
                    if (localAreas.Count == 0)
                    {
                        localAreas.Add(0.0);
                        localFloors.Add(0.0);
                        localGFAs.Add(0.0);
                    }

                    // Sorting and then reversing leaves the floors in descending order, which lets
                    // the second pass take the maximum as the first item.
                    localFloors.Sort();
                    localFloors.Reverse();

                    totalAreaTree.AppendRange(localAreas.Select(x => new GH_Number(x)), parcelPath);
                    floorsTree.AppendRange(localFloors.Select(x => new GH_Number(x)), parcelPath);
                    totalGFATree.AppendRange(localGFAs.Select(x => new GH_Number(x)), parcelPath);
                }
            }

            // Runtime messages
            if (failedCurves > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"{failedCurves} parcel curve(s) were skipped because they are not closed/planar, or their area could not be computed.");
            }

            int droppedPoints = centroids.Count - containedIndices.Count;
            if (droppedPoints > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"{droppedPoints} building centroid(s) did not fall inside any parcel and were excluded from all totals.");
            }

            // Compute ratios
            var fpTree = new GH_Structure<GH_Number>();
            var bcrTree = new GH_Structure<GH_Number>();
            var gfaTree = new GH_Structure<GH_Number>();
            var farTree = new GH_Structure<GH_Number>();
            var maxFTree = new GH_Structure<GH_Number>();

            // The second pass reduces each parcel's branch to single values; every path here was
            // also written to parcelAreas in the first pass.
            foreach (var path in totalAreaTree.Paths)
            {
                var areaList = totalAreaTree.get_Branch(path).Cast<GH_Number>().Select(n => n.Value).ToList();
                var floorList = floorsTree.get_Branch(path).Cast<GH_Number>().Select(n => n.Value).ToList();
                var gfaList = totalGFATree.get_Branch(path).Cast<GH_Number>().Select(n => n.Value).ToList();

                double totalArea = areaList.Sum();
                double totalGFA = gfaList.Sum();
                double maxF = floorList.FirstOrDefault(); // because it's sorted

                double parcelArea = parcelAreas.ContainsKey(path) ? parcelAreas[path] : 1e-6;

                // Example: parcel area 1000 with buildings of 200×3 and 150×5 gives footprint 350,
                // GFA 1350, BCR 0.35, FAR 1.35 and max floor 5.
                double bcr = Math.Round(totalArea / parcelArea, 2);   // 2 decimal place
                double far = Math.Round(totalGFA / parcelArea, 2);    // 2 decimal place

                fpTree.Append(new GH_Number(totalArea), path);
                bcrTree.Append(new GH_Number(bcr), path);
                gfaTree.Append(new GH_Number(totalGFA), path);
                farTree.Append(new GH_Number(far), path);
                maxFTree.Append(new GH_Number(maxF), path);
            }

            // Set outputs
            DA.SetDataTree(0, fpTree);
            DA.SetDataTree(1, bcrTree);
            DA.SetDataTree(2, gfaTree);
            DA.SetDataTree(3, farTree);
            DA.SetDataTree(4, maxFTree);
        }

        

        /// <summary>
        /// Places the component in the second group of its tab's panel.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Decodes the embedded image and scales it to 25×25 on every call; the streams and source
        /// bitmap are disposed, but the returned bitmap belongs to the caller.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Using a 'using' block to automatically dispose of the resources after usage
                using (var memoryStream = new System.IO.MemoryStream(MiveRix.Properties.Resources.D_Calculate_Parcel))
                {
                    using (var originalIcon = new System.Drawing.Bitmap(memoryStream))
                    {
                        // Create a new bitmap for resizing
                        var resizedIcon = new System.Drawing.Bitmap(25, 25);

                        // Use Graphics to resize the image
                        using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(resizedIcon))
                        {
                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            g.DrawImage(originalIcon, 0, 0, 25, 25); // Resize the image
                        }

                        return resizedIcon;
                    }
                }
            }
        }


        /// <summary>
        /// A fixed identifier lets saved definitions find this component again, so it must never
        /// change.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("B336B9DB-CD93-438A-B08E-77D96001CDE3"); }
        }
    }
}
