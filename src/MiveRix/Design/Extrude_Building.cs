/*
 * Turns footprint curves into stacked per-floor solids for a Grasshopper component. SolveInstance
 * reads three trees matched by branch path and item index, plus one floor height. It then makes
 * two passes over the curve tree. The first extrudes every "landed" item from its curve's own
 * plane and records its footprint and total height. The second extrudes every "tower" item and
 * lifts its first floor to the tallest recorded landed height whose footprint touches or overlaps
 * it. CreateCappedBox builds each floor as its own capped Brep, which goes to both the combined
 * output and its type's output under the input path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Drawing;
using System.IO;
using MiveRix.Properties;

namespace MiveRix.Design
{
    public class Extrude_Building : GH_Component
    {
        public Extrude_Building()
            : base("Extrude Building", "Extrude Building", "Extrude building curves based on types and floors", "OPlan", "Design")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curves", "C", "Footprint curves", GH_ParamAccess.tree);
            // Text is lower-cased and then compared exactly with "landed" or "tower", so "Tower"
            // matches but any other text, including added spaces, leaves the item out of every
            // output.
            pManager.AddTextParameter("Types", "T", "Building types: landed or tower", GH_ParamAccess.tree);
            pManager.AddIntegerParameter("Floors", "F", "Floor count for each item", GH_ParamAccess.tree);
            // The 3.5 default is used when nothing is connected to this input.
            pManager.AddNumberParameter("Floor Height", "H", "Height of one floor", GH_ParamAccess.item, 3.5);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter("All Extrusions", "All", "All extruded volumes", GH_ParamAccess.tree);
            pManager.AddBrepParameter("Landed Extrusions", "Landed", "Extrusions for landed buildings", GH_ParamAccess.tree);
            pManager.AddBrepParameter("Tower Extrusions", "Tower", "Extrusions for tower buildings", GH_ParamAccess.tree);
        }

        /// <summary>
        /// Trees are matched by path and items by index; a type or floor entry missing or null at
        /// that index counts as "" or 0 and the curve is skipped.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Structure<GH_Curve> curvesTree = new GH_Structure<GH_Curve>();
            GH_Structure<GH_String> typesTree = new GH_Structure<GH_String>();
            GH_Structure<GH_Integer> floorsTree = new GH_Structure<GH_Integer>();
            double floorHeight = 3.5;

            // Get inputs
            if (!DA.GetDataTree(0, out curvesTree)) return;
            // If reading any input fails, the solve stops with no outputs set.
            if (!DA.GetDataTree(1, out typesTree)) return;
            if (!DA.GetDataTree(2, out floorsTree)) return;
            if (!DA.GetData(3, ref floorHeight)) return;

            // Prepare outputs
            GH_Structure<GH_Brep> allBreps = new GH_Structure<GH_Brep>();
            GH_Structure<GH_Brep> landedBreps = new GH_Structure<GH_Brep>();
            GH_Structure<GH_Brep> towerBreps = new GH_Structure<GH_Brep>();

            // Keep landed curves for footprint-relationship check
            List<Curve> landedCurves = new List<Curve>();
            // Runs parallel to landedCurves: entry k is the total height of the landed item whose
            // footprint is landedCurves[k], for example 3 floors × 3.5 = 10.5.
            List<double> landedMaxHeights = new List<double>();  // max Z for each landed item


            // === FIRST PASS: Extrude Landed ===
            for (int i = 0; i < curvesTree.PathCount; i++)
            {
                GH_Path path = curvesTree.Paths[i];
                List<GH_Curve> curves = curvesTree.get_Branch(path).Cast<GH_Curve>().ToList();
                // A path that is absent from the types or floors tree gives an empty list, so
                // every curve on that path reads as type "" or 0 floors and is skipped.
                List<GH_String> types = typesTree.PathExists(path) ? typesTree.get_Branch(path).Cast<GH_String>().ToList() : new List<GH_String>();
                List<GH_Integer> floors = floorsTree.PathExists(path) ? floorsTree.get_Branch(path).Cast<GH_Integer>().ToList() : new List<GH_Integer>();

                for (int j = 0; j < curves.Count; j++)
                {
                    Curve crv = curves[j]?.Value;
                    string type = j < types.Count ? types[j]?.Value?.ToLower() ?? "" : "";
                    int floorCount = j < floors.Count ? floors[j]?.Value ?? 0 : 0;

                    if (crv == null || floorCount <= 0 || type != "landed" ) continue;

                    // Floor f spans from f×h to (f+1)×h above the curve; with h = 3.5, floor 2
                    // starts at 7.0.
                    for (int f = 0; f < floorCount; f++)
                    {
                        double zOffset = f * floorHeight;
                        Brep brep = CreateCappedBox(crv, zOffset, floorHeight);
                        if (brep != null)
                        {
                            allBreps.Append(new GH_Brep(brep), path);
                            landedBreps.Append(new GH_Brep(brep), path);
                        }
                    }

                    // The footprint and height are recorded even if some floors failed to build,
                    // so the stored height is always floorCount × floorHeight.
                    landedCurves.Add(crv.DuplicateCurve());
                    landedMaxHeights.Add(floorCount * floorHeight);
                }
            }

            // === SECOND PASS: Extrude Towers above landedBreps ===
            for (int i = 0; i < curvesTree.PathCount; i++)
            {
                GH_Path path = curvesTree.Paths[i];
                List<GH_Curve> curves = curvesTree.get_Branch(path).Cast<GH_Curve>().ToList();
                List<GH_String> types = typesTree.PathExists(path) ? typesTree.get_Branch(path).Cast<GH_String>().ToList() : new List<GH_String>();
                List<GH_Integer> floors = floorsTree.PathExists(path) ? floorsTree.get_Branch(path).Cast<GH_Integer>().ToList() : new List<GH_Integer>();

                for (int j = 0; j < curves.Count; j++)
                {
                    Curve crv = curves[j]?.Value;
                    string type = j < types.Count ? types[j]?.Value?.ToLower() ?? "" : "";
                    int floorCount = j < floors.Count ? floors[j]?.Value ?? 0 : 0;

                    if (crv == null || floorCount <= 0 || type != "tower") continue;

                    // Determine base Z-offset: max height from landed bases within this footprint
                    double baseZ = 0;
                    // Scans landed footprints from every path and keeps the largest height among
                    // those that touch, so over landed items of 7.0 and 10.5 the tower starts at
                    // 10.5.
                    for (int k = 0; k < landedCurves.Count; k++)
                    {
                        Curve landedCrv = landedCurves[k];
                        if (landedCrv == null) continue;

                        // Compares both curves in the world XY plane with tolerance 0.01; any
                        // result other than Disjoint, whether overlap or containment either way,
                        // lifts the base.
                        RegionContainment rel = Curve.PlanarClosedCurveRelationship(crv, landedCrv, Plane.WorldXY, 0.01);
                        if (rel != RegionContainment.Disjoint)
                        {
                            baseZ = Math.Max(baseZ, landedMaxHeights[k]);
                        }
                    }

                    // Extrude tower above this base height
                    for (int f = 0; f < floorCount; f++)
                    {
                        // With baseZ = 10.5 and h = 3.5, floors start at 10.5, 14.0, 17.5 and so
                        // on, offset from the tower curve's own elevation.
                        double zOffset = baseZ + f * floorHeight;
                        Brep brep = CreateCappedBox(crv, zOffset, floorHeight);
                        if (brep != null)
                        {
                            allBreps.Append(new GH_Brep(brep), path);
                            towerBreps.Append(new GH_Brep(brep), path);
                        }
                    }
                }
            }

            // Set outputs
            DA.SetDataTree(0, allBreps);
            DA.SetDataTree(1, landedBreps);
            DA.SetDataTree(2, towerBreps);
        }

        /// <summary>
        /// Copies the base curve so the caller's curve is not moved, lifts the copy by zOffset, and
        /// extrudes it by height as a capped solid. A null result means Extrusion.Create failed,
        /// and the caller then drops that floor.
        /// </summary>
        Brep CreateCappedBox(Curve baseCrv, double zOffset, double height)
        {
            Curve offsetCurve = baseCrv.DuplicateCurve();
            offsetCurve.Translate(Vector3d.ZAxis * zOffset);
            Surface srf = Extrusion.Create(offsetCurve, height, cap: true);
            return srf?.ToBrep();
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // Decodes the embedded image bytes and redraws them at 25×25 with bicubic
                // filtering; the stream and source image are disposed, and only the resized bitmap
                // is returned.
                using (var ms = new MemoryStream(Resources.D_Extrude_Building))
                {
                    using (var original = new Bitmap(ms))
                    {
                        var resized = new Bitmap(25, 25);
                        using (var g = Graphics.FromImage(resized))
                        {
                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            g.DrawImage(original, 0, 0, 25, 25);
                        }
                        return resized;
                    }
                }
            }
        }

        /// <summary>
        /// This value identifies the component in saved definitions, so changing it breaks existing
        /// files that use the component.
        /// </summary>
        public override Guid ComponentGuid => new Guid("CF6B4A25-243B-4BA3-AA83-2D5DD00792EE");
    }
}
