// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Colors), written for this project's build and
// tests; it is not Autodesk's library. See stubs/README.md.
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByLayer,
        ByBlock,
        ByAci
    }

    /// <summary>An AutoCAD color index: 1-255, 256 = by layer, 0 = by block.</summary>
    public sealed class Color
    {
        private Color(short colorIndex)
        {
            ColorIndex = colorIndex;
        }

        public short ColorIndex { get; }

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex) =>
            new Color(colorMethod == ColorMethod.ByLayer ? (short)256 : colorMethod == ColorMethod.ByBlock ? (short)0 : colorIndex);

        internal static Color FromIndex(short colorIndex) => new Color(colorIndex);
    }
}
