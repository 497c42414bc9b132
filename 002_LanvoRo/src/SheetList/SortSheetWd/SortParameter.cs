/*
 * Describes one parameter that sheets can be sorted by. It keeps the display name plus a built-in
 * id, so that saved sort rules can be matched back to it later.
 */
using Autodesk.Revit.DB;

namespace LanvoRo.SheetList.SortSheetWd
{
    public class SortParameter
    {
        public string ParamName { get; set; }
        public bool IsBuiltIn { get; set; }
        public BuiltInParameter Bip { get; set; }
        public SortParameter() { }
        public SortParameter(Parameter parameter)
        {
            ParamName = parameter.Definition.Name;

            // 1. Check if it's a built-in parameter (InternalDefinition)
            if (parameter.Definition is InternalDefinition internalDef && internalDef.BuiltInParameter != BuiltInParameter.INVALID)
            {
                IsBuiltIn = true;
                Bip = internalDef.BuiltInParameter;
            }
            // 2. Check if it's a negative ElementId (built-in parameter id)
            else if (parameter.Id.Value < 0)
            {
                IsBuiltIn = true;
                Bip = (BuiltInParameter)parameter.Id.Value;
            }
            else
            {
                // 3. Custom user-created parameters
                IsBuiltIn = false;
                Bip = BuiltInParameter.INVALID;
            }
        }
    }
}
