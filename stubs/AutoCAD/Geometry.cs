// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Geometry), written for this project's build and
// tests; it is not Autodesk's library. See stubs/README.md.
using Newtonsoft.Json;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        [JsonConstructor]
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static Point2d Origin => new Point2d(0, 0);

        public double X { get; }

        public double Y { get; }

        public override string ToString() => $"({X},{Y})";
    }

    public struct Point3d
    {
        [JsonConstructor]
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public Vector3d GetVectorTo(Point3d point) => new Vector3d(point.X - X, point.Y - Y, point.Z - Z);

        public override string ToString() => $"({X},{Y},{Z})";

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public override string ToString() => $"({X},{Y},{Z})";
    }

    /// <summary>
    /// The transforms the add-in builds (displacements, uniform scalings and their products) all
    /// have the form p -> Scale * p + Move, so that is what is kept.
    /// </summary>
    public struct Matrix3d
    {
        private Matrix3d(double scale, Vector3d move)
        {
            Scale = scale;
            Move = move;
        }

        internal double Scale { get; }

        internal Vector3d Move { get; }

        public static Matrix3d Displacement(Vector3d vector) => new Matrix3d(1, vector);

        /// <summary>Scales about the center: p -> center + s * (p - center).</summary>
        public static Matrix3d Scaling(double scaleAll, Point3d center) =>
            new Matrix3d(scaleAll, new Vector3d((1 - scaleAll) * center.X, (1 - scaleAll) * center.Y, (1 - scaleAll) * center.Z));

        /// <summary>a * b applies b first, then a.</summary>
        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            Point3d move = a.Apply(new Point3d(b.Move.X, b.Move.Y, b.Move.Z));
            return new Matrix3d(a.Scale * b.Scale, new Vector3d(move.X, move.Y, move.Z));
        }

        internal Point3d Apply(Point3d p) => new Point3d(Scale * p.X + Move.X, Scale * p.Y + Move.Y, Scale * p.Z + Move.Z);
    }
}
