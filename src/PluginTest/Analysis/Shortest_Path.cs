using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO; // Added for MemoryStream
using MiveRix.Properties;

namespace PluginTest.Analysis
{
    /// <summary>
    /// Builds an undirected weighted graph from the curve endpoints and runs Dijkstra on it. Each
    /// curve counts as one edge weighted by its full length, so the route can only turn at curve
    /// ends, never partway along a curve.
    /// </summary>
    public class Shortest_Path : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the Shortest_Path class.
        /// </summary>
        public Shortest_Path()
          : base("Shortest Path", "Shortest Path", "Computes the shortest path between two points along a network of curves", "OPlan", "Analysis")
        {
            
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // All three inputs are required, so a missing one ends the solve before any graph is
            // built.
            pManager.AddPointParameter("Start Point", "S", "Start point of the path", GH_ParamAccess.item);
            pManager.AddPointParameter("End Point", "E", "End point of the path", GH_ParamAccess.item);
            pManager.AddCurveParameter("Network Curves", "C", "Network curves to analyze", GH_ParamAccess.list);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // The output is a polyline through the chosen nodes rather than the source curves, so
            // curved edges come out as straight segments.
            pManager.AddCurveParameter("Shortest Path Curves", "C", "Shortest path as a curves", GH_ParamAccess.item);
            pManager.AddNumberParameter("Path Lengths", "L", "Shortest path lengths", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d startPoint = Point3d.Unset;
            Point3d endPoint = Point3d.Unset;
            List<Curve> roadLines = new List<Curve>();

            // Each early return leaves the outputs empty without adding a message of its own.
            if (!DA.GetData(0, ref startPoint)) return;
            if (!DA.GetData(1, ref endPoint)) return;
            if (!DA.GetDataList(2, roadLines)) return;

            if (roadLines == null || roadLines.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Road lines cannot be null or empty.");
                return;
            }

            // Use the document's absolute tolerance for node matching
            double snapTolerance = Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            // Build graph with per-endpoint snap
            var graph = new Dictionary<Point3d, List<Tuple<Point3d, double>>>();
            // The first point seen within tolerance becomes the node, so later endpoints snap to
            // it rather than to an average position.
            var nodes = new List<Point3d>();
            int skipped = 0;

            foreach (var curve in roadLines)
            {
                // Null curves are counted and reported after the loop instead of stopping the
                // solve.
                if (curve == null) { skipped++; continue; }

                // Each endpoint is snapped independently against all known nodes
                var start = GetOrAddNode(curve.PointAtStart, nodes, snapTolerance);
                // A curve whose two ends snap to the same node becomes a self-loop, which never
                // shortens a path.
                var end   = GetOrAddNode(curve.PointAtEnd,   nodes, snapTolerance);
                double length = curve.GetLength();

                if (!graph.ContainsKey(start)) graph[start] = new List<Tuple<Point3d, double>>();
                if (!graph.ContainsKey(end))   graph[end]   = new List<Tuple<Point3d, double>>();

                // Edges are stored both ways so the graph is undirected; a repeated curve just
                // adds a parallel edge.
                graph[start].Add(new Tuple<Point3d, double>(end,   length));
                graph[end].Add(new Tuple<Point3d, double>(start, length));
            }

            if (skipped > 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"{skipped} null item(s) in Network Curves were skipped.");

            // This is reached only when every curve was null, because each non-null curve adds at
            // least one key.
            if (graph.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "No valid curves found in Network Curves.");
                return;
            }

            // Find nearest graph nodes to the input Start and End points
            Point3d closestStart = FindClosestNode(graph, startPoint);
            Point3d closestEnd   = FindClosestNode(graph, endPoint);

            // Both ends snap to the nearest node with no distance limit, so a point far from the
            // network still gets a route. When both snap to the same node, the path has a single
            // point.
            var path = Dijkstra(graph, closestStart, closestEnd);

            if (path != null)
            {
                DA.SetData(0, new Polyline(path));
                // This length is the sum of the curve lengths used as Dijkstra weights, the
                // shortest of parallel edges, so a half-circle edge of radius 1 adds about 3.14.
                DA.SetData(1, Enumerable.Range(1, path.Count - 1).Sum(i => graph[path[i - 1]].Where(e => e.Item1 == path[i]).Min(e => e.Item2)));
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No path found between start and end points.");
            }
        }

        /// <summary>
        /// This is a linear scan over all keys. On an empty graph, First throws, which the caller
        /// prevents by checking the count first.
        /// </summary>
        private Point3d FindClosestNode(Dictionary<Point3d, List<Tuple<Point3d, double>>> graph, Point3d pt)
        {
            return graph.Keys.OrderBy(n => n.DistanceTo(pt)).First();
        }

        /// <summary>
        /// This is a linear search, so building the graph costs time proportional to the curve
        /// count times the node count.
        /// </summary>
        private Point3d GetOrAddNode(Point3d pt, List<Point3d> nodes, double tolerance)
        {
            foreach (var node in nodes)
                if (node.DistanceTo(pt) <= tolerance)
                    return node;

            nodes.Add(pt);
            return pt;
        }

        /// <summary>
        /// Returns the node sequence from start to end, or null when end cannot be reached. Picking
        /// the minimum by sorting on every pass makes this quadratic or worse in the node count.
        /// </summary>
        private List<Point3d> Dijkstra(Dictionary<Point3d, List<Tuple<Point3d, double>>> graph, Point3d start, Point3d end)
        {
            var distances = new Dictionary<Point3d, double>();
            var previousNodes = new Dictionary<Point3d, Point3d>();
            var nodes = new List<Point3d>();

            foreach (var node in graph.Keys)
            {
                // MaxValue marks a node as not yet reached; the unreachable check below depends on
                // this exact value.
                distances[node] = double.MaxValue;
                previousNodes[node] = default(Point3d);
                nodes.Add(node);
            }

            distances[start] = 0;

            while (nodes.Count > 0)
            {
                // Once removed, a node is never revisited. This holds because all edge weights are
                // curve lengths and so are non-negative.
                var closestNode = nodes.OrderBy(n => distances[n]).First();
                nodes.Remove(closestNode);

                // Remaining nodes are unreachable from the start
                if (distances[closestNode] == double.MaxValue)
                    return null;

                // The search stops as soon as end is settled, since its distance is final at this
                // point.
                if (closestNode == end)
                {
                    var path = new List<Point3d>();
                    // The walk goes backward through the predecessors until it reaches start. When
                    // start equals end, the loop is skipped and the path is just that one point.
                    while (previousNodes.ContainsKey(closestNode) && !closestNode.Equals(start))
                    {
                        path.Add(closestNode);
                        closestNode = previousNodes[closestNode];
                    }
                    path.Add(start);
                    path.Reverse();
                    return path;
                }

                foreach (var neighbor in graph[closestNode])
                {
                    var alt = distances[closestNode] + neighbor.Item2;
                    if (alt < distances[neighbor.Item1])
                    {
                        distances[neighbor.Item1] = alt;
                        previousNodes[neighbor.Item1] = closestNode;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The Icon used in the Grasshopper panel and the toolbar.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                // A new bitmap is created each time the icon is read, and it is not disposed here.
                using (MemoryStream ms = new MemoryStream(Resources.A_Shortest_Path))
                {
                    using (Bitmap originalImage = new Bitmap(ms))
                    {
                        // Resize the image to 25x25 pixels
                        Bitmap resizedImage = new Bitmap(25, 25);
                        using (Graphics graphics = Graphics.FromImage(resizedImage))
                        {
                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            graphics.DrawImage(originalImage, 0, 0, 25, 25);
                        }
                        return resizedImage;
                    }
                }
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("97A3C155-B68F-4252-BA70-8F3AC87BB298"); }
        }
    }
}
