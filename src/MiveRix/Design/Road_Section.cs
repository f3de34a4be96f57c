/*
 * Builds a symmetric road cross-section as a Grasshopper component. The section runs left to
 * right: pedestrian paths, a curb, headways, an optional island, more headways, a curb and more
 * pedestrian paths. Each part is drawn twice, once as an elevation rectangle standing on y = 0 and
 * once as a plan rectangle in a strip below it. SolveInstance reads eight inputs and loads curve
 * sets from embedded .3dm resources. It then walks two running left edges, one per row, calling
 * local helpers that place copied curves, tick marks and queued labels at the current edge. The
 * queued labels are turned into text curves after every part is placed.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace MiveRix.Design
{
    public class Road_Section : GH_Component
    {
        /// <summary>
        /// Label text, centre point and text height queued during one solve and turned into curves
        /// at its end.
        /// </summary>
        private List<(string Label, Point3d Position, double Height)> _annotations = new();
        public Road_Section()
      : base("Road Section", "Road Section", "Create road section", "OPlan", "Design")
        {
        }

        /// <summary>
        /// SolveInstance reads these by index 0 to 7 in exactly this order, so reordering or
        /// inserting inputs means changing its GetData indices too.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Headway Count", "Hc", "Number of headways per side", GH_ParamAccess.item, 2);
            pManager.AddNumberParameter("Headway Width", "Hw", "Width of each headway", GH_ParamAccess.item, 3.5);
            pManager.AddIntegerParameter("Ped Count", "Pc", "Number of pedestrian paths per side", GH_ParamAccess.item, 1);
            pManager.AddNumberParameter("Ped Width", "Pw", "Width of each pedestrian path", GH_ParamAccess.item, 1.5);
            pManager.AddNumberParameter("Curb Width", "Cw", "Width of curbs", GH_ParamAccess.item, 0.5);
            pManager.AddNumberParameter("Island Width", "Iw", "Width of center island", GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Lane Height", "H", "Height of section rectangles", GH_ParamAccess.item, 0.2);
            pManager.AddNumberParameter("Text Height", "T", "Height of font", GH_ParamAccess.item, 0.2);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Section Rectangles", "Rects", "Closed rectangles for each section part", GH_ParamAccess.list);
            pManager.AddGeometryParameter("Embedded Geometry", "Geo", "Embedded car/tree geometry placed on suitable sections", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int headwayCount = 0;
            int pedCount = 0;
            double headwayWidth = 0;
            double pedWidth = 0;
            double curbWidth = 0;
            double islandWidth = 0;
            double height = 0;
            double txtheight = 0;

            // If any input fails to resolve, the solve returns with no output set.
            if (!DA.GetData(0, ref headwayCount)) return;
            if (!DA.GetData(1, ref headwayWidth)) return;
            if (!DA.GetData(2, ref pedCount)) return;
            if (!DA.GetData(3, ref pedWidth)) return;
            if (!DA.GetData(4, ref curbWidth)) return;
            if (!DA.GetData(5, ref islandWidth)) return;
            if (!DA.GetData(6, ref height)) return;
            if (!DA.GetData(7, ref txtheight)) return;

            var rects = new List<Curve>();
            var embeddedGeo = new List<GeometryBase>();

            // The list is a field, so without this clear the labels of every earlier solve would
            // be drawn again.
            _annotations.Clear();

            // A missing or unreadable resource gives an empty list, and the placement helpers then
            // skip that geometry instead of failing.
            var carA = LoadAllCurvesFromEmbedded3dm("MiveRix.Resources.D_Car_Section_A.3dm");
            var carB = LoadAllCurvesFromEmbedded3dm("MiveRix.Resources.D_Car_Section_B.3dm");
            var carC = LoadAllCurvesFromEmbedded3dm("MiveRix.Resources.D_Car_Section_C.3dm");
            var carD = LoadAllCurvesFromEmbedded3dm("MiveRix.Resources.D_Car_Section_D.3dm");
            var tree = LoadAllCurvesFromEmbedded3dm("MiveRix.Resources.D_Tree_Section.3dm");
            var treeTopPlan = LoadAllCurvesFromEmbedded3dm("MiveRix.Resources.D_Tree_Top.3dm");

            // x is the left edge of the next part in the elevation row, and xPos the same edge in
            // the plan row; each section's paired loops must add the same widths to both, or the
            // rows drift apart.
            double x = 0;
            double xPos = 0;
            // Headways stand lower than the other parts; with the default height of 0.2 they are
            // 0.14 tall.
            double reducedHeight = height * 0.7;
            double tickSize = 0.3;


            // Captures x and embeddedGeo, so it must run before x is advanced past the part.
            // Copies are centred on the part at y = height (this parameter shadows the outer
            // height). Parts narrower than 1.5 get no geometry. Duplicating keeps the loaded
            // source curves at the origin for reuse.
            void TryPlaceGeometry(List<Curve> sourceCurves, double width, double height)
            {
                if (sourceCurves == null || sourceCurves.Count == 0 || width < 1.5 ) return;

                Transform t = Transform.Translation(new Point3d(x + width / 2, height, 0) - Point3d.Origin);
                foreach (var curve in sourceCurves)
                {
                    var c = curve.DuplicateCurve();
                    c.Transform(t);
                    embeddedGeo.Add(c);
                }
            }
            // Plan-row counterpart: centres copies on the part at xPos and puts them at a fixed y
            // of -5.5, within the plan strip, whatever height is passed.
            void TryPlaceGeoTop(List<Curve> sourceCurves, double width, double height)
            {
                if (sourceCurves == null || sourceCurves.Count == 0 || width < 1.5 ) return;

                Transform t = Transform.Translation(new Point3d(xPos+width/2, -5.5, 0) - Point3d.Origin);
                foreach (var curve in sourceCurves)
                {
                    var c = curve.DuplicateCurve();
                    c.Transform(t);
                    embeddedGeo.Add(c);
                }
            }
            // With tickSize 0.3, draws ticks from y -0.15 to -0.3 at x and at x + width, and a
            // dimension line between them at y -0.25.
            void AddSectionTicks(double width)
            {
                var tickStart = new Point3d(x, -(tickSize / 2), 0);
                var tickEnd = new Point3d(x, -tickSize, 0);
                var tickStart2 = new Point3d(x + width, -(tickSize / 2), 0);
                var tickEnd2 = new Point3d(x + width, -tickSize, 0);

                embeddedGeo.Add(new LineCurve(tickStart, tickEnd));
                embeddedGeo.Add(new LineCurve(tickStart2, tickEnd2));
                embeddedGeo.Add(new LineCurve(new Point3d(x, -(tickSize / 2) - 0.1, 0), new Point3d(x + width, -(tickSize / 2) - 0.1, 0)));
            }
            // Centres the label under the part at y = -1 using the Text Height input; width only
            // locates the centre.
            void AddLabel(string label, double width, double height)
            {
                Point3d textPosition = new Point3d(x + width / 2, -1, 0);

                _annotations.Add((label, textPosition, txtheight));
            }
            // The width label sits at y = -0.5, above the name label, at 70% of the text height.
            void AddWidthLabel(string label, double width, double height)
            {
                Point3d textPosition = new Point3d(x + width / 2, -0.5, 0);

                _annotations.Add((label, textPosition, txtheight * 0.7));
            }

            // Top edge of the plan strip; every CreateLowerRect call uses a height of -6, so plan
            // rectangles span y -2 to -8.
            double lowArrYPos = -2;

            // PEDESTRIAN + ped embedded
            for (int i = 0; i < pedCount; i++)
            {
                rects.Add(MakeRect(x, pedWidth, height));
                TryPlaceGeometry(tree, pedWidth, height);
                // The span includes the curb, so with the last path the dimension reaches the
                // curb's far edge.
                AddSectionTicks(pedWidth + curbWidth);
                AddLabel("Pedestrian", pedWidth, txtheight);
                // Matches the tick span: 1.5 + 0.5 prints as "2m", because the 0.## format drops
                // trailing zeros.
                AddWidthLabel($"{pedWidth+curbWidth:0.##}m", pedWidth, txtheight);
                x += pedWidth;
            }
            for (int i = 0; i < pedCount; i++)
            {
                rects.Add(CreateLowerRect(xPos, pedWidth, lowArrYPos, -6));
                TryPlaceGeoTop(treeTopPlan, pedWidth, -2.5);
                xPos += pedWidth;

            }

            // Curb A
            rects.Add(MakeRect(x, curbWidth, height));
            // The curb has no ticks or labels of its own; when pedCount is at least one, the last
            // path's span already covers it.
            x += curbWidth;

            rects.Add(CreateLowerRect(xPos, curbWidth, lowArrYPos, -6));
            xPos += curbWidth;

            // HEADWAY A + carA embedded
            for (int i = 0; i < headwayCount; i++)
            {
                // Headway rectangles and their car geometry both use the reduced height.
                rects.Add(MakeRect(x, headwayWidth, reducedHeight));
                TryPlaceGeometry(carA, headwayWidth, reducedHeight);
                AddSectionTicks(headwayWidth);
                AddLabel("Headway", headwayWidth, txtheight);
                AddWidthLabel($"{headwayWidth:0.##}m", headwayWidth, txtheight);
                x += headwayWidth;
            }
            for (int i = 0; i < headwayCount; i++)
            {

                rects.Add(CreateLowerRect(xPos, headwayWidth, lowArrYPos, -6));
                // Plan cars use a separate resource from the elevation cars.
                TryPlaceGeoTop(carC, headwayWidth, height);
                xPos += headwayWidth;
            }

            // Island + tree embedded
            if (islandWidth > 0.01)
            {
                // Widths of 0.01 or less drop the island from both rows; the same test guards the
                // plan block, so the two rows stay aligned.
                rects.Add(MakeRect(x, islandWidth, height));
                TryPlaceGeometry(tree, islandWidth, height);
                AddSectionTicks(islandWidth);
                AddLabel("Island", islandWidth, txtheight);
                AddWidthLabel($"{islandWidth:0.##}m", islandWidth, txtheight);
                x += islandWidth;
            }

            if (islandWidth > 0.01)
            {

                rects.Add(CreateLowerRect(xPos, islandWidth, lowArrYPos, -6));
                TryPlaceGeoTop(treeTopPlan, islandWidth, height);
                xPos += islandWidth;
            }

            // HEADWAY B + carB embedded
            for (int i = 0; i < headwayCount; i++)
            {
                rects.Add(MakeRect(x, headwayWidth, reducedHeight));
                TryPlaceGeometry(carB, headwayWidth, reducedHeight);
                AddSectionTicks(headwayWidth);
                AddLabel("Headway", headwayWidth, txtheight);
                AddWidthLabel($"{headwayWidth:0.##}m", headwayWidth, txtheight);
                x += headwayWidth;
            }
            for (int i = 0; i < headwayCount; i++)
            {

                rects.Add(CreateLowerRect(xPos, headwayWidth, lowArrYPos, -6));
                TryPlaceGeoTop(carD, headwayWidth, height);
                xPos += headwayWidth;
            }

            // Curb B
            rects.Add(MakeRect(x, curbWidth, height));
            // The ticks run from the curb's left edge over curb plus path width, giving the right
            // side the same combined dimension as the left; the right path loop draws no ticks.
            AddSectionTicks(curbWidth + pedWidth);

            x += curbWidth;
            rects.Add(CreateLowerRect(xPos, curbWidth, lowArrYPos, -6));
            xPos += curbWidth;

            // PEDESTRIAN B + tree embedded
            for (int i = 0; i < pedCount; i++)
            {
                rects.Add(MakeRect(x, pedWidth, height));
                TryPlaceGeometry(tree, pedWidth, height);
                AddLabel("Pedestrian", pedWidth, txtheight);
                // Reports path plus curb width to match the tick span drawn at the curb.
                AddWidthLabel($"{pedWidth + curbWidth:0.##}m", pedWidth, txtheight);
                x += pedWidth;
            }
            for (int i = 0; i < pedCount; i++)
            {
                rects.Add(CreateLowerRect(xPos, pedWidth, lowArrYPos, -6));
                TryPlaceGeoTop(treeTopPlan, pedWidth, -2.5);
                xPos += pedWidth;

            }

            var doc = Rhino.RhinoDoc.ActiveDoc;
            var style = doc.DimStyles.Current;

            // Each queued label becomes a horizontal, middle-centred text entity on the XY plane
            // at its point. The entity is exploded into curves and appended to the geometry
            // output; a null result is skipped.
            foreach (var (label, position, textheight) in _annotations)
            {
                var plane = new Plane(position, Vector3d.ZAxis);
                var textEntity = new TextEntity
                {
                    Plane = plane,
                    PlainText = label,
                    TextHeight = textheight,
                    Justification = TextJustification.MiddleCenter

                };

                var crvs = textEntity.Explode();
                if (crvs != null) embeddedGeo.AddRange(crvs);
            }

            DA.SetDataList(0, rects);
            DA.SetDataList(1, embeddedGeo);
        }
        /// <summary>
        /// Copies the resource to a temporary file because File3dm.Read works from a path. It keeps
        /// duplicates of curve objects only, dropping other geometry. A missing stream, an empty
        /// model or any exception returns the curves gathered so far, possibly none.
        /// </summary>
        private List<Curve> LoadAllCurvesFromEmbedded3dm(string resourceName)
        {
            var curves = new List<Curve>();

            try
            {
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        return curves;
                    }

                    string tempPath = Path.GetTempFileName();
                    using (var fileStream = File.Create(tempPath))
                    {
                        stream.CopyTo(fileStream);
                    }

                    using var file = Rhino.FileIO.File3dm.Read(tempPath);
                    // The model is already in memory, so the temporary copy can go straight away.
                    File.Delete(tempPath);

                    if (file?.Objects == null || file.Objects.Count == 0)
                    {
                        return curves;
                    }

                    foreach (var obj in file.Objects)
                    {
                        if (obj.Geometry is Curve crv)
                        {
                            curves.Add(crv.DuplicateCurve());
                        }
                    }
                }
            }
            catch
            {
                // silent fail, return what we have
            }

            return curves;
        }


        /// <summary>
        /// Closed four-sided rectangle from y = 0 up to height, returned as a NURBS curve so both
        /// rectangle kinds share the Curve output.
        /// </summary>
        Curve MakeRect(double xStart, double width, double height)
        {
            var pt1 = new Point3d(xStart, 0, 0);
            var pt2 = new Point3d(xStart + width, 0, 0);
            var pt3 = new Point3d(xStart + width, height, 0);
            var pt4 = new Point3d(xStart, height, 0);

            return new Polyline(new List<Point3d> { pt1, pt2, pt3, pt4, pt1 }).ToNurbsCurve();
        }
        /// <summary>
        /// Height is signed: with yStart -2 and height -6, the rectangle covers y -2 to -8.
        /// </summary>
        Curve CreateLowerRect(double xStart, double width, double yStart, double height)
        {
            var p1 = new Point3d(xStart, yStart, 0);
            var p2 = new Point3d(xStart + width, yStart, 0);
            var p3 = new Point3d(xStart + width, yStart + height, 0);
            var p4 = new Point3d(xStart, yStart + height, 0);


            return new Polyline(new[] { p1, p2, p3, p4, p1 }).ToNurbsCurve();
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>
        /// Decodes the embedded bitmap and scales it to 25 by 25 with bicubic filtering each time
        /// the icon is requested.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                using (var ms = new System.IO.MemoryStream(Properties.Resources.D_Road_Section))
                using (var original = new System.Drawing.Bitmap(ms))
                {
                    var resized = new System.Drawing.Bitmap(25, 25);
                    using (var g = System.Drawing.Graphics.FromImage(resized))
                    {
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.DrawImage(original, 0, 0, 25, 25);
                    }
                    return resized;
                }
            }
        }
        /// <summary>
        /// Grasshopper identifies the component by this GUID in saved definitions, so changing it
        /// breaks those references.
        /// </summary>
        public override Guid ComponentGuid => new Guid("ED20D6B0-6DFA-4607-9716-10DF87EC7BD3");
    }
}
