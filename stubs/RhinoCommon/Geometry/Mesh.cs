// Stand-in for RhinoCommon (the host's SDK, not served by any registry): meshes and area
// properties.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// MeshingParameters carries no settings here, so every brep face gets one fixed tessellation.
    /// RhinoCommon's meshing parameters control mesh density.
    /// </summary>
    public class MeshingParameters
    {
        public static MeshingParameters FastRenderMesh => new MeshingParameters();
    }

    public class Mesh : GeometryBase
    {
        public MeshVertexList Vertices { get; } = new MeshVertexList();
        public MeshFaceList Faces { get; }

        public Mesh() { Faces = new MeshFaceList(this); }

        public override bool IsValid => Faces.Count > 0 && Faces.All(f => f.All(i => i >= 0 && i < Vertices.Count));

        /// <summary>One mesh per face: planar regions triangulated, swept and ruled faces in quads.</summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            if (brep == null || brep.Faces.Count == 0) return null;
            return brep.Faces.Select(f => f.Tessellate()).Where(m => m.Faces.Count > 0).ToArray();
        }

        public override bool Transform(Transform xform)
        {
            for (int i = 0; i < Vertices.Count; i++) Vertices[i] = xform * Vertices[i];
            return true;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices);

        public override GeometryBase Duplicate()
        {
            var m = new Mesh();
            m.Vertices.AddRange(Vertices);
            foreach (var f in Faces) m.Faces.AddFace(f);
            return m;
        }

        /// <summary>Area and area centroid of its triangles (a quad as two).</summary>
        internal (double area, Vector3d moment) AreaMoment()
        {
            double area = 0;
            var moment = new Vector3d();
            foreach (var f in Faces)
                for (int k = 1; k + 1 < f.Length; k++)
                {
                    Point3d a = Vertices[f[0]], b = Vertices[f[k]], c = Vertices[f[k + 1]];
                    double t = Vector3d.CrossProduct(b - a, c - a).Length / 2;
                    area += t;
                    moment += ((a + b + c) / 3 - Point3d.Origin) * t;
                }
            return (area, moment);
        }
    }

    public class MeshVertexList : List<Point3d> { }

    /// <summary>Faces as lists of 3 or 4 vertex indices.</summary>
    public class MeshFaceList : IEnumerable<int[]>
    {
        readonly Mesh _mesh;
        readonly List<int[]> _faces = new List<int[]>();

        internal MeshFaceList(Mesh mesh) { _mesh = mesh; }

        public int Count => _faces.Count;
        internal int AddFace(int a, int b, int c) => AddFace(new[] { a, b, c });
        internal int AddFace(int a, int b, int c, int d) => AddFace(new[] { a, b, c, d });
        internal int AddFace(int[] face) { _faces.Add((int[])face.Clone()); return _faces.Count - 1; }

        /// <summary>The average of the face's corners.</summary>
        public Point3d GetFaceCenter(int faceIndex)
        {
            var f = _faces[faceIndex];
            var sum = new Point3d();
            foreach (var i in f) sum += _mesh.Vertices[i];
            return sum / f.Length;
        }

        public IEnumerator<int[]> GetEnumerator() => _faces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class AreaMassProperties
    {
        public double Area { get; private set; }
        public Point3d Centroid { get; private set; }

        /// <summary>The region a closed planar curve bounds; null for an open or non-planar curve.</summary>
        public static AreaMassProperties Compute(Curve closedPlanarCurve) => Compute(closedPlanarCurve, 1e-6);

        public static AreaMassProperties Compute(Curve closedPlanarCurve, double planarTolerance)
        {
            if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed || !closedPlanarCurve.TryGetPlane(out var plane, planarTolerance)) return null;
            var (area, centroid) = Regions.AreaCentroid(closedPlanarCurve, plane);
            return new AreaMassProperties { Area = area, Centroid = centroid };
        }

        /// <summary>The summed area of the brep's faces and their area centroid.</summary>
        public static AreaMassProperties Compute(Brep brep)
        {
            // The area is summed over mesh triangles, so a curved face gives a faceted
            // approximation, whereas RhinoCommon integrates over the brep's surfaces.
            var meshes = Mesh.CreateFromBrep(brep, null);
            if (meshes == null || meshes.Length == 0) return null;
            double area = 0;
            var moment = new Vector3d();
            foreach (var m in meshes)
            {
                var (a, mo) = m.AreaMoment();
                area += a;
                moment += mo;
            }
            return area > 0 ? new AreaMassProperties { Area = area, Centroid = Point3d.Origin + moment / area } : null;
        }
    }
}
