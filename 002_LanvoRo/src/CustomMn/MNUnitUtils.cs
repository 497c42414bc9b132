namespace LanvoRo.CustomMn
{
    public static class MNUnitUtils
    {
        /// <summary>Revit keeps lengths in feet; one foot is 304.8 mm.</summary>
        public static double FeetToMm(double feet) => feet * 304.8;
    }
}
