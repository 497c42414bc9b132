using Autodesk.Revit.DB;

namespace LanvoRo.Others
{
    public static class ElementIdExtension
    {
        /// <summary>The id's number (ElementId.Value since Revit 2024).</summary>
        public static long GetIdValue(this ElementId id) => id.Value;
    }
}
