/*
 * Tests for the plugin's Grasshopper components that bake, edit and read user strings on Rhino
 * objects, select objects by colour or by layer, and import or export GeoJSON. Each test adds
 * objects to a fresh Rhino document, which the constructor makes active. It then adds components
 * to a new GH_Document and sets or wires their inputs. Next it runs a solution and, where the
 * component waits for one, clicks it before reading the outputs. The private helpers build layers,
 * objects, geometry and GeoJSON text, and flatten output trees into strings such as "{0}:1 {1}:2"
 * for comparison.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using MiveRix.SSED;
using Newtonsoft.Json.Linq;
using PluginTest.Utility;
using PluginTest.Utils;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace MiveRix.Tests
{
    /// <summary>The jobs that read and write the Rhino document, and the GeoJSON import and export.</summary>
    public class DocumentTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test starts from an empty
        /// document with a model absolute tolerance of 0.01.
        /// </summary>
        private readonly RhinoDoc _rhino = new RhinoDoc { ModelAbsoluteTolerance = 0.01 };

        /// <summary>
        /// Makes this test's document the active one, so code that looks up RhinoDoc.ActiveDoc sees
        /// the objects the test adds.
        /// </summary>
        public DocumentTests() => RhinoDoc.ActiveDoc = _rhino;

        private Layer AddLayer(string name, Layer parent = null, string colour = null)
        {
            // A null parent leaves ParentLayerId as Guid.Empty, which gives a top-level layer;
            // children then have full paths such as "Site::Roads".
            var layer = new Layer { Name = name, ParentLayerId = parent?.Id ?? Guid.Empty };
            // Colour takes "r,g,b" text such as "255,0,0"; without it the layer keeps the colour a
            // new Layer has.
            if (colour != null) layer.Color = Colour(colour);
            _rhino.Layers.Add(layer);
            return layer;
        }

        /// <summary>Adds a line at y = the object count, on the layer, with its own colour if given, and key/value pairs.</summary>
        private Guid AddObject(Layer layer, string colour = null, params string[] pairs)
        {
            // A null layer falls back to layer index 0.
            var attributes = new ObjectAttributes { LayerIndex = layer?.Index ?? 0 };
            if (colour != null)
            {
                attributes.ObjectColor = Colour(colour);
                // ColorSource must be set as well, or the object keeps showing its layer's colour;
                // the colour tests rely on this, e.g. the object on the Blue layer with its own
                // 0,255,0.
                attributes.ColorSource = ObjectColorSource.ColorFromObject;
            }
            // pairs alternate key and value, so "use","road","width","12" sets two user strings.
            for (int i = 0; i < pairs.Length; i += 2) attributes.SetUserString(pairs[i], pairs[i + 1]);
            // The count is read before the add, so the first object lies at y = 0, the next at y =
            // 1, and so on; tests tell objects apart by their start Y.
            return _rhino.Objects.Add(Line(0, _rhino.Objects.Count, 10, _rhino.Objects.Count), attributes);
        }

        private static Color Colour(string rgb)
        {
            // Splits "r,g,b" into three ints; FromArgb with three arguments gives an opaque
            // colour, so only the RGB channels differ between colours.
            var c = rgb.Split(',').Select(int.Parse).ToArray();
            return Color.FromArgb(c[0], c[1], c[2]);
        }

        private static PolylineCurve Line(double x0, double y0, double x1, double y1) =>
            new PolylineCurve(new[] { new Point3d(x0, y0, 0), new Point3d(x1, y1, 0) });

        /// <summary>
        /// A closed five-point outline from (0,0) to (size,size), turned into a planar Brep at
        /// 0.001 tolerance; the first Brep of the result is used.
        /// </summary>
        private static Brep Square(double size) => Brep.CreatePlanarBreps(new[] { new PolylineCurve(new[] {
            new Point3d(0, 0, 0), new Point3d(size, 0, 0), new Point3d(size, size, 0), new Point3d(0, size, 0), new Point3d(0, 0, 0) }) }, 0.001)[0];

        private Dictionary<string, string> UserStrings(Guid id)
        {
            // Looks the object up again on each call, so it returns the strings as they are now,
            // after any ModifyAttributes; keys map to values so that whole dictionaries can be
            // compared.
            var strings = _rhino.Objects.Find(id).Attributes.GetUserStrings();
            return strings.AllKeys.ToDictionary(k => k, k => strings[k]);
        }

        /// <summary>
        /// Lists each path of an output's tree with its item count, e.g. "{0}:1 {1}:2" for one item
        /// in branch {0} and two in {1}, in the tree's path order.
        /// </summary>
        private static string Branches(GH_Component c, string nick) =>
            string.Join(" ", c.Out(nick).VolatileData.Paths.Select(p => p + ":" + c.Out(nick).VolatileData.get_Branch(p).Count));

        private static string TempFile(string text)
        {
            // GetTempFileName creates an empty file with a unique name, which the text then
            // overwrites.
            var file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// A non-null crs adds a named crs member, e.g. "EPSG:2263", before the features array;
        /// features is already comma-joined feature text.
        /// </summary>
        private static string Collection(string features, string crs = null) =>
            "{\"type\":\"FeatureCollection\"," + (crs == null ? "" : "\"crs\":{\"type\":\"name\",\"properties\":{\"name\":\"" + crs + "\"}},") +
            "\"features\":[" + features + "]}";

        /// <summary>
        /// The coordinates are raw JSON text, and every feature gets one "name" property, "x"
        /// unless given.
        /// </summary>
        private static string Feature(string type, string coordinates, string name = "x") =>
            "{\"type\":\"Feature\",\"properties\":{\"name\":\"" + name + "\"},\"geometry\":{\"type\":\"" + type + "\",\"coordinates\":" + coordinates + "}}";

        // ---- one test a job ----

        [Fact]
        public void BakeWithAttributes_AddsEachGeometryWithTheUserStrings_OnClick()
        {
            var doc = new GH_Document();
            var bake = doc.Add<Bake_With_Attributes>();
            // A line and a circle, each to be baked with both pairs, use=park and zone=A.
            bake.Set("Geo", Line(0, 0, 5, 0), new ArcCurve(new Circle(new Point3d(0, 0, 0), 2)));
            bake.Set("K", "use", "zone");
            bake.Set("V", "park", "A");
            // A plain solution bakes nothing: the status asks for the click, and the Rhino
            // document stays empty.
            doc.NewSolution(false);
            Assert.Equal(new object[] { "Click Bake button to bake geometry" }, bake.Items("Stat"));
            Assert.Empty(_rhino.Objects);

            // After the click the ID output lists the new objects in the same order as the
            // document, and each object carries both user strings.
            bake.Click();
            var ids = bake.Items<Guid>("ID");
            Assert.Equal(new object[] { "Baked 2 object(s)." }, bake.Items("Stat"));
            Assert.Equal(ids, _rhino.Objects.Select(o => o.Id));
            Assert.All(ids, id => Assert.Equal(new Dictionary<string, string> { ["use"] = "park", ["zone"] = "A" }, UserStrings(id)));
        }

        [Fact]
        public void EditObjectAttributes_AppliesThePairsByGuidText_AgainOnRefresh()
        {
            // The object starts with use=road; the edit overwrites use and adds lanes.
            var id = AddObject(null, null, "use", "road");
            var doc = new GH_Document();
            var edit = doc.Add<Edit_Object_Attributes>();
            // The id goes in as text, not as a Guid.
            edit.Set("ID", id.ToString());
            edit.Set("K", "use", "lanes");
            edit.Set("V", "avenue", "4");
            // The edit is applied during the solution itself, without a click.
            doc.NewSolution(false);
            Assert.Equal(new object[] { "User text successfully updated." }, edit.Items("Stat"));
            Assert.Equal(new Dictionary<string, string> { ["use"] = "avenue", ["lanes"] = "4" }, UserStrings(id));

            // Putting use back to road through ModifyAttributes lets the click show that a refresh
            // applies the pairs again.
            var reset = new ObjectAttributes();
            reset.SetUserString("use", "road");
            _rhino.Objects.ModifyAttributes(id, reset, true);
            edit.Click();
            Assert.Equal("avenue", UserStrings(id)["use"]);
        }

        [Fact]
        public void ExtractObjectAttributesUpd_ReadsKeysValuesAndFullLayerPath_AgainOnToggle()
        {
            // Roads is a child of Site, so Ref gives the full path "Site::Roads" rather than just
            // the layer name.
            var roads = AddLayer("Roads", AddLayer("Site"));
            var id = AddObject(roads, null, "use", "road", "width", "12");
            var doc = new GH_Document();
            var extract = doc.Add<Extract_Object_Attributes_Upd>();
            extract.Set("ID", id.ToString());
            doc.NewSolution(false);
            Assert.Equal(new object[] { "use", "width" }, extract.Items("Key"));
            Assert.Equal(new object[] { "road", "12" }, extract.Items("Val"));
            Assert.Equal(new object[] { "Site::Roads" }, extract.Items("Ref"));

            // Duplicate keeps the existing strings, so only width changes, from 12 to 15, which
            // the click then reads again.
            var changed = _rhino.Objects.Find(id).Attributes.Duplicate();
            changed.SetUserString("width", "15");
            _rhino.Objects.ModifyAttributes(id, changed, true);
            extract.Click();
            Assert.Equal(new object[] { "road", "15" }, extract.Items("Val"));
        }

        [Fact]
        public void ExtractObjectAttributes_ReadsReferencedGeometry_WithLayerName()
        {
            // Parks sits under Site, yet this component's Ref is the plain name "Parks", unlike
            // the full path from the _Upd component.
            var id = AddObject(AddLayer("Parks", AddLayer("Site")), null, "use", "park");
            var goo = (IGH_GeometricGoo)GH_Convert.ToGoo(_rhino.Objects.Find(id).Geometry);
            // Setting ReferenceID to the object's id makes the goo count as referenced geometry;
            // goo without one only gets a warning, as the error test shows.
            goo.ReferenceID = id;
            var doc = new GH_Document();
            var extract = doc.Add<Extract_Object_Attributes>();
            extract.Set("G", goo);
            doc.NewSolution(false);
            Assert.Equal(new object[] { "use" }, extract.Items("Key"));
            Assert.Equal(new object[] { "park" }, extract.Items("Val"));
            Assert.Equal(new object[] { "Parks" }, extract.Items("Ref"));

            var changed = _rhino.Objects.Find(id).Attributes.Duplicate();
            changed.SetUserString("trees", "6");
            _rhino.Objects.ModifyAttributes(id, changed, true);
            // After trees=6 is added to the object, the click reads the keys again, now use and
            // trees.
            extract.Click();
            Assert.Equal(new object[] { "use", "trees" }, extract.Items("Key"));
        }

        [Fact]
        public void ReferenceByColor_SortsObjectsIntoTheBranchOfTheirFirstMatchingColour()
        {
            var red = AddLayer("Red", null, "255,0,0");
            AddObject(red);                          // y = 0, red from its layer: matches colours 0 and 2
            // This object sits on the Blue layer but takes its colour from itself, so it shows
            // green, which is in none of the target colours.
            AddObject(AddLayer("Blue", null, "0,0,255"), "0,255,0");
            AddObject(null);                         // black
            var doc = new GH_Document();
            var colour = doc.Add<Reference_by_Color>();
            // Three target colours give branch indices 0, 1 and 2. The red object matches both 0
            // and 2, yet it only appears in branch {0}, its first match.
            colour.Set("C", "255,0,0", "0,0,255", "250,0,0");
            doc.NewSolution(false);
            // Only one branch comes out, because the green and black objects match none of the
            // targets.
            Assert.Equal("{0}:1", Branches(colour, "Obj"));

            AddObject(red, "0,0,250");               // y = 3, its own blue
            // The click reads the document again: the new object's own 0,0,250 matches blue at
            // index 1, so it goes to {1} even though its layer is red.
            colour.Click();
            Assert.Equal("{0}:1 {1}:1", Branches(colour, "Obj"));
            // The start Y tells the objects apart: 0 is the first object and 3 the fourth.
            Assert.Equal(new[] { 0.0, 3.0 }, colour.Items<Curve>("Obj").Select(c => c.PointAtStart.Y));
            // Idx holds 0 and 1, the indices of the colours that matched.
            Assert.Equal(new object[] { 0, 1 }, colour.Items("Idx"));
        }

        [Fact]
        public void RefereceByLayer_GivesOneBranchPerLayer_WithSublayersAndRemap()
        {
            var site = AddLayer("Site");
            var roads = AddLayer("Roads", site);
            var lanes = AddLayer("Lanes", roads);
            var parks = AddLayer("Parks", site);
            AddLayer("Water");
            // Objects are added in the order site, roads, roads, lanes, parks. That gives one
            // object on Site, two on Roads, one on Lanes and one on Parks. Water is a separate
            // top-level layer.
            var ids = new[] { AddObject(site), AddObject(roads), AddObject(roads), AddObject(lanes), AddObject(parks) };
            var doc = new GH_Document();
            var layers = doc.Add<Referece_by_Layer_Upd>();
            layers.Set("L", "Site");
            doc.NewSolution(false);
            // Before any click only Site's own object comes out, in branch {1}.
            Assert.Equal("{1}:1", Branches(layers, "Geo"));

            // After this click sublayers are included, and the paths nest as the layers do: {1;0}
            // is Roads with two objects, {1;0;0} is Lanes under it, and {1;1} is Parks.
            layers.Click(0, -37);
            Assert.Equal("{1}:1 {1;0}:2 {1;0;0}:1 {1;1}:1", Branches(layers, "Geo"));
            // The Guid order matches the order in which the objects were added.
            Assert.Equal(ids, layers.Items<Guid>("Guid"));
            Assert.Equal(new object[] { "Site", "Site::Roads", "Site::Roads", "Site::Roads::Lanes", "Site::Parks" }, layers.Items("LPath"));
            Assert.Equal(new object[] { "Site", "Roads", "Roads", "Lanes", "Parks" }, layers.Items("LName"));

            // The second click turns the nested paths into {0} to {3} in the same order, alike on
            // all four outputs.
            layers.Click(0, -14);
            foreach (var nick in new[] { "Geo", "Guid", "LPath", "LName" })
                Assert.Equal("{0}:1 {1}:2 {2}:1 {3}:1", Branches(layers, nick));
        }

        [Fact]
        public void ImportGeoJson_ReadsEveryGeometryType_ProjectingDegreesToMetres()
        {
            // One feature of each of six geometry types, with coordinates given in thousandths of
            // a degree.
            var file = TempFile(Collection(string.Join(",",
                Feature("Point", "[0.001,0.002]", "well"),
                Feature("MultiPoint", "[[0,0],[0.002,0]]"),
                Feature("LineString", "[[0,0],[0.001,0]]"),
                Feature("MultiLineString", "[[[0,0],[0,0.001]],[[0.001,0],[0.001,0.001]]]"),
                Feature("Polygon", "[[[0,0],[0.001,0],[0.001,0.001],[0,0.001],[0,0]]]"),
                Feature("MultiPolygon", "[[[[0,0],[0.001,0],[0,0.001]]],[[[0.002,0],[0.003,0],[0.002,0.001]]]]"))));
            var doc = new GH_Document();
            var import = doc.Add<Import_GEOJSON>();
            import.Set("File", file);
            doc.NewSolution(false);
            // The solution alone reads nothing; the file is imported only after the click.
            Assert.True(import.Out("Pts").VolatileData.IsEmpty);

            import.Click(0, -37);
            // The expected values show the scale: 0.001 degree is 111.32 in X and 110.54 in Y. So
            // the Point at (0.001, 0.002) becomes (111.32, 221.08), and the MultiPoint adds (0,0)
            // and (222.64,0).
            Assert.Equal(new[] { new Point3d(111.32, 221.08, 0), new Point3d(0, 0, 0), new Point3d(222.64, 0, 0) },
                import.Items<Point3d>("Pts").Select(p => new Point3d(Math.Round(p.X, 6), Math.Round(p.Y, 6), p.Z)));
            var curves = import.Items<Curve>("Crv");
            // One LineString plus a MultiLineString of two lines gives three curves; the third
            // runs from (0.001,0) to (0.001,0.001), so it ends at Y 110.54.
            Assert.Equal(3, curves.Count);
            Assert.Equal(111.32, curves[0].PointAtEnd.X, 6);
            Assert.Equal(110.54, curves[2].PointAtEnd.Y, 6);
            var boxes = import.Items<Brep>("Poly").Select(b => b.GetBoundingBox(true)).ToList();
            // There is one box for the Polygon and one for each triangle of the MultiPolygon; the
            // second triangle spans 0.002 to 0.003 degrees, which is 222.64 to 333.96.
            Assert.Equal(new[] { 111.32, 111.32, 333.96 }, boxes.Select(b => Math.Round(b.Max.X, 6)));
            Assert.Equal(new[] { 0, 0, 222.64 }, boxes.Select(b => Math.Round(b.Min.X, 6)));
            // Prop holds one JSON string per feature, six in all; the first is the Point's, whose
            // name is "well".
            Assert.Equal(6, import.Items("Prop").Count);
            Assert.Equal("well", (string)JObject.Parse((string)import.Items("Prop")[0])["name"]);
        }

        [Fact]
        public void ExportGeoJson_WritesPointsCurvesAndPolygonRings_WithPropertiesByIndex()
        {
            // A fresh path that does not exist yet, so the File.Exists check proves that the
            // solution alone writes nothing.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".geojson");
            var doc = new GH_Document();
            var export = doc.Add<Export_GEOJSON>();
            export.Set("Pts", new Point3d(1, 2, 0));
            export.Set("Crv", Line(0, 0, 10, 0), new LineCurve(new Point3d(3, 3, 0), new Point3d(3, 3, 0))); // no length: skipped
            export.Set("Poly", Square(10));
            export.Set("File", file);
            // Props pair with features by index: the first is JSON, the second plain text, and the
            // third feature has none.
            export.Set("Props", "{\"name\":\"well\"}", "road");
            doc.NewSolution(false);
            Assert.False(File.Exists(file));

            export.Click();
            var json = JObject.Parse(File.ReadAllText(file));
            // The GJ output holds exactly the text written to the file.
            Assert.Equal((string)export.Items("GJ")[0], File.ReadAllText(file));
            Assert.Equal(new object[] { file }, export.Items("Path"));
            // Count is three (the point, the line and the square) because the zero-length line is
            // not written.
            Assert.Equal(new object[] { 3 }, export.Items("Count"));
            // With no EPSG input, no crs member is written.
            Assert.Null(json["crs"]);
            var features = (JArray)json["features"];
            Assert.Equal(new[] { "Point", "LineString", "Polygon" }, features.Select(f => (string)f["geometry"]["type"]));
            // Coordinates keep Z and are written as doubles, so (1,2,0) becomes [1.0,2.0,0.0].
            Assert.Equal("[1.0,2.0,0.0]", features[0]["geometry"]["coordinates"].ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal("[[0.0,0.0,0.0],[10.0,0.0,0.0]]", features[1]["geometry"]["coordinates"].ToString(Newtonsoft.Json.Formatting.None));
            var ring = features[2]["geometry"]["coordinates"].Single();
            // The square's outline is written as a closed ring of 101 positions with the first
            // equal to the last. Every position lies on the edge, with x or y within 0.001 of 0 or
            // 10.
            Assert.Equal(101, ring.Count());
            Assert.Equal(ring.First().ToString(), ring.Last().ToString());
            Assert.All(ring, p => Assert.True(Math.Abs((double)p[0] - 5) > 4.999 || Math.Abs((double)p[1] - 5) > 4.999));
            // A property that parses as a JSON object is written as it is, plain text is wrapped
            // as {"value": ...}, and a feature without a property gets an empty object.
            Assert.Equal(new[] { "{\"name\":\"well\"}", "{\"value\":\"road\"}", "{}" },
                features.Select(f => f["properties"].ToString(Newtonsoft.Json.Formatting.None)));
        }

        // ---- the chains of one definition ----

        [Fact]
        public void BakedIds_FeedEditThenExtract()
        {
            var doc = new GH_Document();
            var bake = doc.Add<Bake_With_Attributes>();
            var edit = doc.Add<Edit_Object_Attributes>();
            var extract = doc.Add<Extract_Object_Attributes_Upd>();
            bake.Set("Geo", Line(0, 0, 1, 0), Line(0, 1, 1, 1));
            bake.Set("K", "use");
            bake.Set("V", "plaza");
            // Edit and extract both take bake's ID output, so the values checked after bake's
            // click come through this wiring with the two new ids.
            edit.Wire("ID", bake, "ID");
            edit.Set("K", "use", "height");
            edit.Set("V", "market", "9");
            extract.Wire("ID", bake, "ID");
            doc.NewSolution(false);
            bake.Click();
            // Both ids are edited, and each object's keys come in a branch of its own.
            Assert.Equal(new object[] { "User text successfully updated.", "User text successfully updated." }, edit.Items("Stat"));
            Assert.Equal("{0;0}:2 {0;1}:2", Branches(extract, "Key"));
            // The edit replaced plaza with market and added height, and extract reads both back
            // for each object.
            Assert.Equal(new object[] { "use", "height", "use", "height" }, extract.Items("Key"));
            Assert.Equal(new object[] { "market", "9", "market", "9" }, extract.Items("Val"));
            // The baked objects report the layer named Default.
            Assert.Equal(new object[] { "Default", "Default" }, extract.Items("Ref"));
        }

        [Fact]
        public void LayerIds_FeedExtract()
        {
            var site = AddLayer("Site");
            AddObject(site, null, "use", "square");
            AddObject(site, null, "use", "park");
            var doc = new GH_Document();
            var layers = doc.Add<Referece_by_Layer_Upd>();
            var extract = doc.Add<Extract_Object_Attributes_Upd>();
            layers.Set("L", "Site");
            // The Guid output feeds extract directly, and the values come out in the order the
            // objects were added, with no click needed.
            extract.Wire("ID", layers, "Guid");
            doc.NewSolution(false);
            Assert.Equal(new object[] { "square", "park" }, extract.Items("Val"));
            Assert.Equal(new object[] { "Site", "Site" }, extract.Items("Ref"));
        }

        [Fact]
        public void ExportedFile_ReadsBack_WithItsCrsDetected()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".geojson");
            var doc = new GH_Document();
            var export = doc.Add<Export_GEOJSON>();
            var import = doc.Add<Import_GEOJSON>();
            export.Set("Pts", new Point3d(1000, 2000, 5));
            export.Set("File", file);
            // An EPSG code on export adds a crs member, which the import reads back.
            export.Set("EPSG", "3857");
            import.Wire("File", export, "Path");
            doc.NewSolution(false);
            export.Click();
            Assert.Equal("urn:ogc:def:crs:EPSG::3857", (string)JObject.Parse(File.ReadAllText(file))["crs"]["properties"]["name"]);

            import.Click(0, -37);
            // The point comes back within 1e-6 of what was written, Z included, and a remark
            // reports the EPSG code detected from the file.
            var p = import.Items<Point3d>("Pts").Single();
            Assert.True(p.DistanceTo(new Point3d(1000, 2000, 5)) < 1e-6);
            Assert.Contains("Auto-detected EPSG:3857 from GeoJSON", import.RuntimeMessages(GH_RuntimeMessageLevel.Remark));
        }

        // ---- rules and error paths ----

        [Fact]
        public void BakeWithAttributes_ReportsAKeyValueCountMismatch_AndBakesNothing()
        {
            var doc = new GH_Document();
            var bake = doc.Add<Bake_With_Attributes>();
            bake.Set("Geo", Line(0, 0, 1, 0));
            // Two keys for one value fail the count check; the message appears both as an error
            // and in Stat, and nothing is baked.
            bake.Set("K", "use", "zone");
            bake.Set("V", "park");
            doc.NewSolution(false);
            bake.Click();
            Assert.Equal(new[] { "Keys and values count must match." }, bake.Errors());
            Assert.Equal(new object[] { "Keys and values count must match." }, bake.Items("Stat"));
            Assert.Empty(_rhino.Objects);
        }

        [Theory]
        [InlineData("not-a-guid", 1, "Invalid GUID format.")]
        [InlineData("missing", 1, "Rhino object not found.")]
        [InlineData("object", 2, "Keys and values count must match.")]
        public void EditObjectAttributes_ReportsBadInput(string target, int keys, string status)
        {
            var id = AddObject(null, null, "use", "road");
            var doc = new GH_Document();
            var edit = doc.Add<Edit_Object_Attributes>();
            // target picks the id text: "object" gives the real id, "missing" a new Guid absent
            // from the document, and anything else is passed as raw text.
            edit.Set("ID", target == "object" ? id.ToString() : target == "missing" ? Guid.NewGuid().ToString() : target);
            // keys takes one or two keys against the single value; only the "object" row has two
            // keys, so only it reaches the count check.
            edit.Set("K", new[] { "use", "zone" }.Take(keys).ToArray());
            edit.Set("V", "avenue");
            doc.NewSolution(false);
            Assert.Equal(new object[] { status }, edit.Items("Stat"));
            // In every row the object's use string stays road.
            Assert.Equal("road", UserStrings(id)["use"]);
        }

        [Fact]
        public void ExtractObjectAttributes_ReportsBadIdsAndUnreferencedGeometry()
        {
            // Geometry whose ReferenceID matches no object in the document.
            var gone = (IGH_GeometricGoo)GH_Convert.ToGoo(Line(0, 0, 1, 0));
            gone.ReferenceID = Guid.NewGuid();
            var doc = new GH_Document();
            var badText = doc.Add<Extract_Object_Attributes_Upd>();
            var missing = doc.Add<Extract_Object_Attributes_Upd>();
            var internalGeometry = doc.Add<Extract_Object_Attributes>();
            var deleted = doc.Add<Extract_Object_Attributes>();
            // Five digits are not GUID text, so this component fails on the format; the next one
            // gets valid text for an absent object.
            badText.Set("ID", "12345");
            missing.Set("ID", Guid.NewGuid().ToString());
            // Plain geometry with no reference id only warns.
            internalGeometry.Set("G", Line(0, 0, 1, 0));
            deleted.Set("G", gone);
            doc.NewSolution(false);
            Assert.Equal(new[] { "Invalid GUID format." }, badText.Errors());
            Assert.Equal(new[] { "Object not found." }, missing.Errors());
            Assert.Equal(new[] { "Please input referenced geometry from Rhino." }, internalGeometry.Warnings());
            Assert.Equal(new[] { "Rhino object not found." }, deleted.Errors());
            // None of the four components produces any keys.
            Assert.All(new GH_Component[] { badText, missing, internalGeometry, deleted }, c => Assert.Empty(c.Items("Key")));
        }

        [Theory]
        [InlineData("110,100,100", 10.0, true)]
        [InlineData("111,100,100", 10.0, false)]
        [InlineData("100,89,100", 10.9, false)]
        [InlineData("100,100,89", 11.0, true)]
        public void ReferenceByColor_MatchesEachChannelWithinTheWholeTolerance(string input, double tolerance, bool matches)
        {
            // The grey layer is 100,100,100, and each row changes one channel. A difference of 10
            // with T 10 matches, 11 with T 10 fails, 11 with T 10.9 fails, and 11 with T 11.0
            // matches, so the limit is inclusive.
            AddObject(AddLayer("Grey", null, "100,100,100"));
            var doc = new GH_Document();
            var colour = doc.Add<Reference_by_Color>();
            colour.Set("C", input);
            colour.Set("T", tolerance);
            doc.NewSolution(false);
            Assert.Equal(matches ? 1 : 0, colour.Items("Obj").Count);
        }

        [Fact]
        public void RefereceByLayer_ReportsAnUnknownLayer()
        {
            AddLayer("Site");
            var doc = new GH_Document();
            var layers = doc.Add<Referece_by_Layer_Upd>();
            layers.Set("L", "Roads");
            doc.NewSolution(false);
            Assert.Equal(new[] { "Layer 'Roads' not found." }, layers.Errors());
            Assert.Empty(layers.Items("Geo"));
        }

        /// <summary>
        /// Each row gives the file's crs (or none), the EPSG input, whether to click a second time,
        /// the point, and its expected X and Y. Without a crs, 4326 scales 0.5 and 0.25 degrees to
        /// 55660 and 27635, 3857 and 32618 keep the values, and 2263 turns 3937 and 7874 into 1200
        /// and 2400.
        /// </summary>
        [Theory]
        [InlineData(null, 4326, false, 0.5, 0.25, 55660.0, 27635.0)]
        [InlineData(null, 3857, false, 1000, 2000, 1000, 2000)]
        [InlineData(null, 2263, false, 3937, 7874, 1200, 2400)]
        [InlineData(null, 32618, false, 1000, 2000, 1000, 2000)]
        [InlineData("EPSG:2263", 4326, false, 3937, 7874, 1200, 2400)]
        [InlineData("urn:ogc:def:crs:EPSG::2263", 3857, false, 3937, 7874, 3937, 7874)]
        [InlineData(null, 4326, true, 10, 60, -55.658317, -110.54)]
        [InlineData(null, 3857, true, 1000, 2000, -0.001, -0.001)]
        public void ImportGeoJson_ConvertsByEpsg_TheFilesCrsUnlessAnotherIsGiven(string crs, int epsg, bool remap, double x, double y, double ex, double ey)
        {
            // FormattableString.Invariant keeps a decimal point in the JSON numbers whatever the
            // machine's culture.
            var points = Feature("Point", FormattableString.Invariant($"[{x},{y}]"));
            // Remap rows add a second point 0.002 further along each axis. After the second click,
            // the 3857 row expects -0.001 in each axis, the first point's offset from the midpoint
            // of the two. The 4326 row expects -55.658317 and -110.54.
            if (remap) points += "," + Feature("Point", FormattableString.Invariant($"[{x + 0.002},{y + 0.002}]"));
            var file = TempFile(Collection(points, crs));
            var doc = new GH_Document();
            var import = doc.Add<Import_GEOJSON>();
            import.Set("File", file);
            import.Set("EPSG", epsg);
            doc.NewSolution(false);
            import.Click(0, -37);
            if (remap) import.Click(0, -14);
            var p = import.Items<Point3d>("Pts")[0];
            // X and Y are compared to four decimal places.
            Assert.Equal(ex, p.X, 4);
            Assert.Equal(ey, p.Y, 4);
        }

        [Theory]
        [InlineData(null, "File not found: ")]
        [InlineData(" \n", "GeoJSON file is empty")]
        [InlineData("{\"type\":\"GeometryCollection\",\"geometries\":[]}", "Unsupported GeoJSON type: GeometryCollection. Expected 'FeatureCollection' or 'Feature'")]
        public void ImportGeoJson_ReportsAMissingEmptyOrUnsupportedFile(string content, string error)
        {
            // A null content row uses a path that is never created, so the not-found error is
            // checked.
            var file = content == null ? Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".geojson") : TempFile(content);
            var doc = new GH_Document();
            var import = doc.Add<Import_GEOJSON>();
            import.Set("File", file);
            doc.NewSolution(false);
            import.Click(0, -37);
            // The not-found message ends with the file's path; the other messages are fixed text.
            Assert.Equal(new[] { content == null ? error + file : error }, import.Errors());
            // None of these errors produces any properties.
            Assert.True(import.Out("Prop").VolatileData.IsEmpty);
        }
    }
}
