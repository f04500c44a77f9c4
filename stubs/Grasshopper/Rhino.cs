// Stand-in for RhinoCommon's Rhino.Geometry (Rhino, the CAD host, is not served): only the members that
// GhostBat and the host example call, each in its plainest form. A curve or surface keeps the points it was
// made through, a sphere's brep its centre and radius, a mesh its vertices and faces; a transform moves them;
// ToString shows them. Nothing is fitted, evaluated or drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public struct Point3f
    {
        public Point3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }

    public struct Vector3f
    {
        public float X, Y, Z;
    }

    /// <summary>A translation: the only transform GhostBat makes.</summary>
    public struct Transform
    {
        private double dx, dy, dz;

        public static Transform Translation(double dx, double dy, double dz) => new Transform { dx = dx, dy = dy, dz = dz };

        public static Point3d operator *(Transform t, Point3d p) => new Point3d(p.X + t.dx, p.Y + t.dy, p.Z + t.dz);
    }

    public abstract class GeometryBase
    {
        /// <summary>The points the geometry was made through (a mesh's vertices, a brep's centre).</summary>
        public List<Point3d> Points { get; internal set; } = new List<Point3d>();

        public virtual bool IsValid => Points.Count > 0;

        public virtual GeometryBase Duplicate()
        {
            var copy = (GeometryBase)MemberwiseClone();
            copy.Points = new List<Point3d>(Points);
            return copy;
        }

        public bool Transform(Transform xform)
        {
            for (int i = 0; i < Points.Count; i++)
                Points[i] = xform * Points[i];
            return true;
        }

        public override string ToString() => GetType().Name + " " + string.Join(" ", Points.Select(p => "(" + p + ")"));
    }

    public class Curve : GeometryBase
    {
        /// <summary>
        /// The degree is ignored and the points are kept as given, while RhinoCommon fits a curve
        /// of that degree through them.
        /// </summary>
        public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree) =>
            new NurbsCurve { Points = points.ToList() };
    }

    public class NurbsCurve : Curve { }

    public class NurbsSurface : GeometryBase
    {
        /// <summary>
        /// The counts, degrees and closed flags are all ignored here; RhinoCommon uses them to
        /// build the surface.
        /// </summary>
        public static NurbsSurface CreateThroughPoints(IEnumerable<Point3d> points, int uCount, int vCount, int uDegree, int vDegree, bool uClosed, bool vClosed) =>
            new NurbsSurface { Points = points.ToList() };
    }

    public class Brep : GeometryBase
    {
        public double Radius { get; internal set; }

        public override string ToString() => base.ToString() + " r=" + Radius.ToString(CultureInfo.InvariantCulture);
    }

    public struct Sphere
    {
        private readonly Point3d center;
        private readonly double radius;

        public Sphere(Point3d center, double radius)
        {
            this.center = center;
            this.radius = radius;
        }

        public Brep ToBrep() => new Brep { Points = { center }, Radius = radius };
    }

    public struct Circle
    {
        private readonly Point3d center;
        private readonly double radius;

        public Circle(Point3d center, double radius)
        {
            this.center = center;
            this.radius = radius;
        }

        /// <summary>A closed curve through the circle's four quadrant points.</summary>
        public NurbsCurve ToNurbsCurve()
        {
            var curve = new NurbsCurve();
            // Five points are kept, the last equal to the first, while RhinoCommon gives an exact
            // rational circle.
            for (int i = 0; i <= 4; i++)
                curve.Points.Add(new Point3d(center.X + radius * Math.Round(Math.Cos(i * Math.PI / 2)), center.Y + radius * Math.Round(Math.Sin(i * Math.PI / 2)), center.Z));
            return curve;
        }
    }

    public class Mesh : GeometryBase
    {
        internal List<Vector3f> VertexNormals = new List<Vector3f>();

        public MeshVertexList Vertices => new MeshVertexList(this);
        public MeshFaceList Faces { get; private set; } = new MeshFaceList();
        public MeshVertexNormalList Normals => new MeshVertexNormalList(this);

        public override bool IsValid => base.IsValid && Faces.Count > 0 && Faces.All(f => f.All(v => v >= 0 && v < Points.Count));

        public override GeometryBase Duplicate()
        {
            var copy = (Mesh)base.Duplicate();
            copy.Faces = new MeshFaceList();
            copy.Faces.AddRange(Faces.Select(f => (int[])f.Clone()));
            copy.VertexNormals = new List<Vector3f>(VertexNormals);
            return copy;
        }

        public Mesh DuplicateMesh() => (Mesh)Duplicate();

        public override string ToString() => base.ToString() + " faces " + string.Join(" ", Faces.Select(f => "[" + string.Join(",", f) + "]"));
    }

    public class MeshFaceList : List<int[]>
    {
        public int AddFace(int a, int b, int c, int d)
        {
            Add(new[] { a, b, c, d });
            return Count - 1;
        }
    }

    public class MeshVertexList
    {
        private readonly Mesh mesh;

        internal MeshVertexList(Mesh mesh) => this.mesh = mesh;

        public int Count => mesh.Points.Count;

        public Point3f this[int index] => new Point3f((float)mesh.Points[index].X, (float)mesh.Points[index].Y, (float)mesh.Points[index].Z);

        public int Add(double x, double y, double z)
        {
            mesh.Points.Add(new Point3d(x, y, z));
            return Count - 1;
        }

        public bool SetVertex(int index, Point3f vertex)
        {
            mesh.Points[index] = new Point3d(vertex.X, vertex.Y, vertex.Z);
            return true;
        }
    }

    public class MeshVertexNormalList
    {
        private readonly Mesh mesh;

        internal MeshVertexNormalList(Mesh mesh) => this.mesh = mesh;

        /// <summary>Each vertex's normal is the normalized sum of the normals of the faces around it.</summary>
        public bool ComputeNormals()
        {
            var points = mesh.Points;
            var sums = new double[points.Count, 3];
            foreach (var f in mesh.Faces)
            {
                Point3d a = points[f[0]], b = points[f[1]], c = points[f[2]];
                double ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z, vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
                foreach (int v in f)
                {
                    sums[v, 0] += uy * vz - uz * vy;
                    sums[v, 1] += uz * vx - ux * vz;
                    sums[v, 2] += ux * vy - uy * vx;
                }
            }
            mesh.VertexNormals.Clear();
            for (int v = 0; v < points.Count; v++)
            {
                double length = Math.Sqrt(sums[v, 0] * sums[v, 0] + sums[v, 1] * sums[v, 1] + sums[v, 2] * sums[v, 2]);
                mesh.VertexNormals.Add(length > 0 ? new Vector3f { X = (float)(sums[v, 0] / length), Y = (float)(sums[v, 1] / length), Z = (float)(sums[v, 2] / length) } : new Vector3f());
            }
            return true;
        }
    }
}
