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

        public override string ToString() => $"({X},{Y},{Z})";
    }
}
