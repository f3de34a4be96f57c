/*
 * Writes Rhino points, curves and Breps to a GeoJSON FeatureCollection on disk, but only on a
 * solve that follows a press of the component's Export button. The button's action expires the
 * solution, and SolveInstance checks the button attributes' click flag before reading any input,
 * then clears the flag so that later recomputes stay idle. Each geometry list is turned into
 * features by its own Create method. All three share one flat list of property strings, indexed
 * across points, then curves, then polygons. The JSON is serialized with indentation, written to
 * the file, and also returned as text with the resolved path and the number of features.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MiveRix.Properties;
using Rhino;
using Rhino.Geometry;

namespace PluginTest.Utils
{
    public class Export_GEOJSON : GH_Component
    
    {

        /// <summary>
        /// The last two strings put the component in the OPlan tab under the Table panel.
        /// </summary>
        public Export_GEOJSON()
          : base("GEOJSON Export", "GEOJSON Export", "Convert Rhino geometry and export as a GeoJSON file", "OPlan", "Table")
                  {
        }

        // Override CreateAttributes to add custom UI button
        public override void CreateAttributes()
        {
            // The button attributes receive FunctionToRunOnClick as the callback for a press;
            // SolveInstance later reads their WasClicked flag.
            m_attributes = new CustomUI.ButtonUIAttributes(this, "Export", new System.Action(FunctionToRunOnClick), "Activate");
        }

        // Action to run when the custom UI button is clicked
        public void FunctionToRunOnClick()
        {
            // Force recomputation to trigger the export
            ExpireSolution(true);
        }

        /// <summary>
        /// Register inputs:
        /// 0 - points: Point3d list
        /// 1 - curves: Curve list
        /// 2 - polygons: Brep list (closed surfaces as polygons)
        /// 3 - file path
        /// 4 - EPSG code (optional)
        /// 5 - properties JSON (optional)
        /// </summary>
        
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Inputs 0 to 2 use list access, so each solve gets every point, curve and Brep at
            // once and builds a single file from them.
            pManager.AddPointParameter("Points", "Pts", "Points to export as Point features", GH_ParamAccess.list);
            pManager.AddCurveParameter("Curves", "Crv", "Curves to export as LineString features", GH_ParamAccess.list);
            pManager.AddBrepParameter("Polygons", "Poly", "Polygons to export as Polygon features", GH_ParamAccess.list);
            pManager.AddTextParameter("Output File", "File", "Full path to output GeoJSON file", GH_ParamAccess.item);
            // Defaults to "4326", which is the one value for which SolveInstance writes no "crs"
            // member.
            pManager.AddTextParameter("CRS/EPSG", "EPSG", "EPSG code (e.g., 4326 for WGS84, 3857 for Web Mercator)", GH_ParamAccess.item, "4326");
            pManager.AddTextParameter("Properties", "Props", "JSON properties for each feature (optional, one per feature)", GH_ParamAccess.list);
            
            // Indices 0, 1, 2 and 5 are optional, so any geometry list may be empty. The output
            // path at index 3 is not optional, and the EPSG input has a default.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[5].Optional = true;
        }

       /// <summary>
        /// Register outputs:
        /// 0 - GeoJSON string
        /// 1 - File path (if saved)
        /// 2 - Feature count
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("GeoJSON String", "GJ", "Exported GeoJSON as string", GH_ParamAccess.item);
            pManager.AddTextParameter("File Path", "Path", "Path to exported file", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Feature Count", "Count", "Number of features exported", GH_ParamAccess.item);
        }

      /// <summary>
        /// Main execution method
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Check if button was clicked first
            CustomUI.ButtonUIAttributes customAttributes = m_attributes as CustomUI.ButtonUIAttributes;
            // Without a press, or when the attributes are not ButtonUIAttributes, the solve only
            // posts a hint and leaves every output empty.
            if (customAttributes == null || !customAttributes.WasClicked)
            {
                // Button not clicked, output instruction message
                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, "Click Export button to write the GeoJSON file");
                // Nothing is read or written on this path, so editing inputs alone never rewrites
                // the file.
                return;
            }

            // Reset click state for next time
            customAttributes.ResetClick();

            // Get inputs
            List<Rhino.Geometry.Point3d> points = new List<Rhino.Geometry.Point3d>();
            List<Rhino.Geometry.Curve> curves = new List<Rhino.Geometry.Curve>();
            List<Rhino.Geometry.Brep> polygons = new List<Rhino.Geometry.Brep>();
            string outputFile = string.Empty;
            string epsg = "4326";
            List<string> properties = new List<string>();

            // The list results are not checked, so a missing optional input just leaves its list
            // empty.
            DA.GetDataList(0, points);
            DA.GetDataList(1, curves);
            DA.GetDataList(2, polygons);
            // GetData returns false when no path value arrives, and the solve then ends with no
            // file and no outputs.
            if (!DA.GetData(3, ref outputFile)) return;
            DA.GetData(4, ref epsg);
            DA.GetDataList(5, properties);

            // Validate output file
            if (string.IsNullOrWhiteSpace(outputFile))
            {
                // Catches a path made only of whitespace, which GetData can still deliver
                // successfully.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Output file path is required");
                return;
            }

            // Every failure from building, serializing, creating the directory or writing the file
            // ends in the catch below. The outputs are then left unset.
            try
            {
                // Create GeoJSON FeatureCollection
                JObject geoJson = new JObject();
                // The root object takes "type" first and "features" last, and Newtonsoft keeps
                // that insertion order in the text.
                geoJson["type"] = "FeatureCollection";

                // Add CRS if EPSG is specified
                if (epsg != "4326")
                {
                    // Builds a named CRS member. For example, EPSG "3857" becomes
                    // {"type":"name","properties":{"name":"urn:ogc:def:crs:EPSG::3857"}}.
                    JObject crs = new JObject();
                    crs["type"] = "name";
                    JObject crsProps = new JObject();
                    crsProps["name"] = "urn:ogc:def:crs:EPSG::" + epsg;
                    crs["properties"] = crsProps;
                    geoJson["crs"] = crs;
                }

                JArray features = new JArray();
                // Counts only the features that were actually added, because null curve or Brep
                // results are skipped.
                int featureCount = 0;

                // Process points
                for (int i = 0; i < points.Count; i++)
                {
                    // Points come first, so point i uses property i. A Point feature is always
                    // produced.
                    JObject feature = CreatePointFeature(points[i], epsg, GetPropertyForIndex(properties, i));
                    features.Add(feature);
                    featureCount++;
                }

                // Process curves
                for (int i = 0; i < curves.Count; i++)
                {
                    // The property index follows on after the points. With 3 points, curve 1 reads
                    // property 3 + 1 = 4.
                    JObject feature = CreateLineStringFeature(curves[i], epsg, GetPropertyForIndex(properties, points.Count + i));
                    if (feature != null)
                    {
                        features.Add(feature);
                        featureCount++;
                    }
                }

                // Process polygons
                for (int i = 0; i < polygons.Count; i++)
                {
                    // The index follows on after points and curves. With 3 points and 2 curves,
                    // polygon 0 reads property 5.
                    JObject feature = CreatePolygonFeature(polygons[i], epsg, GetPropertyForIndex(properties, points.Count + curves.Count + i));
                    if (feature != null)
                    {
                        features.Add(feature);
                        featureCount++;
                    }
                }

                geoJson["features"] = features;

                // Serialize to JSON string
                string geoJsonString = JsonConvert.SerializeObject(geoJson, Formatting.Indented);

                // Save to file
                string directory = Path.GetDirectoryName(outputFile);
                // GetDirectoryName gives an empty string for a bare file name. The file is then
                // written relative to the current working directory, and no directory is created.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                File.WriteAllText(outputFile, geoJsonString);

                // Set outputs
                DA.SetData(0, geoJsonString);
                // GetFullPath reports the absolute location, which matters when the input was a
                // relative path.
                DA.SetData(1, Path.GetFullPath(outputFile));
                DA.SetData(2, featureCount);

                AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, $"Exported {featureCount} features to {outputFile}");
            }
            catch (Exception ex)
            {
                // Only the exception message is shown; no stack trace is kept.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Export error: " + ex.Message);
            }
        }

        /// <summary>
        /// Create a Point feature
        /// </summary>
        private JObject CreatePointFeature(Rhino.Geometry.Point3d point, string epsg, JObject properties)
        {
            // The epsg argument is not read here; the coordinates are written as X, Y, Z exactly
            // as given.
            JObject feature = new JObject();
            feature["type"] = "Feature";

            JObject geometry = new JObject();
            geometry["type"] = "Point";
            geometry["coordinates"] = new JArray(point.X, point.Y, point.Z);

            feature["geometry"] = geometry;

            // A property object with no members, such as one parsed from "{}", is replaced by a
            // new empty object, so "properties" is always present.
            if (properties != null && properties.HasValues)
            {
                feature["properties"] = properties;
            }
            else
            {
                feature["properties"] = new JObject();
            }

            return feature;
        }


        /// <summary>
        /// Create a LineString feature from a curve
        /// </summary>
        private JObject CreateLineStringFeature(Rhino.Geometry.Curve curve, string epsg, JObject properties)
        {
            // Null curve entries return null, and the caller then skips them without counting.
            if (curve == null) return null;

            List<Rhino.Geometry.Point3d> vertices = new List<Rhino.Geometry.Point3d>();

            // Extract vertices by sampling the curve
            if (curve is PolylineCurve polyline)
            {
                // A PolylineCurve keeps its exact vertex list, so straight segments are not
                // resampled.
                for (int i = 0; i < polyline.PointCount; i++)
                {
                    vertices.Add(polyline.Point(i));
                }
            }
            else
            {
                // Sample curve at regular intervals
                double[] parameters = curve.DivideByCount(50, true);
                // Any other curve is split into 50 equal-length segments with both ends included.
                // A null result from DivideByCount leaves the list empty, and the check below then
                // rejects the curve.
                foreach (double t in parameters ?? new double[0])
                {
                    vertices.Add(curve.PointAt(t));
                }
            }

            // A LineString needs at least two positions, so curves that yield fewer are dropped as
            // null.
            if (vertices.Count < 2) return null;

            JObject feature = new JObject();
            feature["type"] = "Feature";

            JObject geometry = new JObject();
            geometry["type"] = "LineString";

            JArray coordinates = new JArray();
            foreach (var vertex in vertices)
            {
                // Each position is an [x, y, z] array, so elevation is kept.
                coordinates.Add(new JArray(vertex.X, vertex.Y, vertex.Z));
            }
            geometry["coordinates"] = coordinates;
            feature["geometry"] = geometry;

            if (properties != null && properties.HasValues)
            {
                feature["properties"] = properties;
            }
            else
            {
                feature["properties"] = new JObject();
            }

            return feature;
        }



        /// <summary>
        /// Create a Polygon feature from a Brep surface
        /// </summary>
        private JObject CreatePolygonFeature(Rhino.Geometry.Brep brep, string epsg, JObject properties)
        {
            // Null Breps return null and are skipped by the caller.
            if (brep == null) return null;

            JObject feature = new JObject();
            feature["type"] = "Feature";

            JObject geometry = new JObject();
            geometry["type"] = "Polygon";

            JArray rings = new JArray();

            // Get outer boundary from Brep edges
            try
            {
                // Try to get the outer boundary edges
                var edgeCount = brep.Edges.Count;
                // The edge path runs first. The face-sampling fallback below runs only if this
                // block throws.
                if (edgeCount > 0)
                {
                    // Collect boundary curves
                    List<Curve> boundaryCurves = new List<Curve>();
                    for (int i = 0; i < edgeCount; i++)
                    {
                        var edge = brep.Edges[i];
                        if (edge != null)
                        {
                            // DuplicateCurve copies each edge, so the joined curves do not modify
                            // the Brep's own edges.
                            var curve = edge.DuplicateCurve();
                            if (curve != null)
                            {
                                boundaryCurves.Add(curve);
                            }
                        }
                    }

                    // Try to join boundary curves into a closed polygon
                    if (boundaryCurves.Count > 0)
                    {
                        // Edges whose ends meet within 0.001 are joined into loops, and every
                        // closed loop becomes its own ring. The order of the rings follows the
                        // order of the joined curves.
                        var joined = Rhino.Geometry.Curve.JoinCurves(boundaryCurves, 0.001);
                        foreach (var curve in joined)
                        {
                            if (curve != null && curve.IsClosed)
                            {
                                List<Rhino.Geometry.Point3d> vertices = new List<Rhino.Geometry.Point3d>();
                                // Each loop is split into 100 segments with both ends included.
                                double[] parameters = curve.DivideByCount(100, true);
                                foreach (double t in parameters)
                                {
                                    vertices.Add(curve.PointAt(t));
                                }

                                // Ensure ring is closed
                                if (vertices.Count > 0)
                                {
                                    // On a closed loop, the last sample usually lands on the first
                                    // one. A copy of the start is added only when the two are more
                                    // than 0.001 apart.
                                    if (vertices[0].DistanceTo(vertices[vertices.Count - 1]) > 0.001)
                                    {
                                        vertices.Add(vertices[0]);
                                    }
                                }

                                // A ring needs at least three distinct positions plus the repeated
                                // first one, so shorter rings are dropped.
                                if (vertices.Count >= 4) // Need at least 3 points + closing point
                                {
                                    JArray ring = new JArray();
                                    foreach (var v in vertices)
                                    {
                                        ring.Add(new JArray(v.X, v.Y, v.Z));
                                    }
                                    rings.Add(ring);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // If joining fails, try alternative: extract faces directly
                try
                {
                    // Only the first face is sampled, and any further faces are ignored in this
                    // fallback.
                    if (brep.Faces.Count > 0)
                    {
                        var face = brep.Faces[0];
                        // Create a sample polygon from face bounds
                        List<Rhino.Geometry.Point3d> vertices = new List<Rhino.Geometry.Point3d>();
                        
                        // Sample the face boundary of its parameter domain
                        var domainU = face.Domain(0);
                        // The walk follows the edges of the face's parameter rectangle. PointAt
                        // evaluates the underlying surface, so trim curves do not shape this ring.
                        var domainV = face.Domain(1);
                        int samples = 50;
                        
                        // The four edges are walked in turn: bottom at V min, right at U max, top
                        // reversed and left reversed. Each pass skips the corner already taken,
                        // giving 51 + 50 + 50 + 49 = 200 points.
                        for (int i = 0; i <= samples; i++)
                        {
                            double u = domainU.Min + (domainU.Max - domainU.Min) * i / samples;
                            vertices.Add(face.PointAt(u, domainV.Min));
                        }
                        for (int j = 1; j <= samples; j++)
                        {
                            double v = domainV.Min + (domainV.Max - domainV.Min) * j / samples;
                            vertices.Add(face.PointAt(domainU.Max, v));
                        }
                        for (int i = samples - 1; i >= 0; i--)
                        {
                            double u = domainU.Min + (domainU.Max - domainU.Min) * i / samples;
                            vertices.Add(face.PointAt(u, domainV.Max));
                        }
                        // This side stops at j = 1, so the corner at (U min, V min) is not sampled
                        // a second time.
                        for (int j = samples - 1; j > 0; j--)
                        {
                            double v = domainV.Min + (domainV.Max - domainV.Min) * j / samples;
                            vertices.Add(face.PointAt(domainU.Min, v));
                        }

                        // Ensure closing point
                        if (vertices.Count > 0)
                        {
                            // The last sample sits one step above the start on the left edge. The
                            // start is normally appended here, which makes 201 points.
                            if (vertices[0].DistanceTo(vertices[vertices.Count - 1]) > 0.001)
                            {
                                vertices.Add(vertices[0]);
                            }
                        }

                        if (vertices.Count >= 4)
                        {
                            JArray ring = new JArray();
                            foreach (var v in vertices)
                            {
                                ring.Add(new JArray(v.X, v.Y, v.Z));
                            }
                            rings.Add(ring);
                        }
                    }
                }
                catch
                {
                    // If both methods fail, keep the rings collected so far
                }
            }

            // Even when no ring was collected, the feature is returned with an empty coordinates
            // array and is still counted.
            geometry["coordinates"] = rings;
            feature["geometry"] = geometry;

            if (properties != null && properties.HasValues)
            {
                feature["properties"] = properties;
            }
            else
            {
                feature["properties"] = new JObject();
            }

            return feature;
        }

        /// <summary>
        /// Get property at index or create empty properties
        /// </summary>
        private JObject GetPropertyForIndex(List<string> properties, int index)
        {
            // A missing or empty property list gives every feature null, which the Create methods
            // turn into an empty object.
            if (properties == null || properties.Count == 0)
                return null;

            JObject props;
            // An index past the end of the list or a blank entry also gives null, so a short list
            // only covers the first features.
            if (index < properties.Count && !string.IsNullOrWhiteSpace(properties[index]))
            {
                try
                {
                    // JObject.Parse accepts only a JSON object. Text such as "5" or "[1,2]" throws
                    // and falls through to the wrapper below.
                    props = JObject.Parse(properties[index]);
                }
                catch
                {
                    // If parsing fails, treat as a plain value
                    props = JObject.FromObject(new { value = properties[index] });
                }
            } else
            {
                // Null here lets each Create method fill in an empty "properties" object.
                return null;
            }
            return props;
        }




        /// <summary>
        /// Secondary exposure places the component in the second group of its panel.
        /// </summary>
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.secondary; }
        }
        
        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // The embedded image bytes are decoded and redrawn at 25 by 25 pixels. A new
                // bitmap is made on every get.
                using (var ms = new MemoryStream(Resources.U_Export_GeoJSON))
                using (var bmp = new Bitmap(ms))
                {
                    var resized = new Bitmap(25, 25);
                    using (var g = Graphics.FromImage(resized))
                    {
                        // Bicubic resampling keeps the downscaled icon smooth.
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.DrawImage(bmp, 0, 0, 25, 25);
                    }
                    return resized;
                }
            }
        }


        /// <summary>
        /// Grasshopper identifies this component by this Guid in saved definitions. Changing it
        /// stops existing files from matching the component.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("C8E837AE-7F5F-46FA-811E-1467ECF6C79A"); }
        }
    }
}
