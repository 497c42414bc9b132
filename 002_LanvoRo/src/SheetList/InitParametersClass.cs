/*
 * Builds the parameter choices for sorting sheets. "<None>" always comes first, followed by the
 * parameters of the first sheet, one per distinct name, sorted by name.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using LanvoRo.SheetList.SortSheetWd;

#endregion

namespace LanvoRo.SheetList;

public static class InitParametersClass
{
    private static string _none = "<None>";
    public static List<SortParameter> InitParameters(List<ViewSheet> allSheetViews)
    {
        var paras = new List<SortParameter> { new() { ParamName = _none } };

        var vs = allSheetViews.FirstOrDefault();
        if (vs is null) return paras;

        var dictGather = new Dictionary<string, SortParameter>();

        // Only the first sheet is read, and for a duplicate name the first parameter seen is kept.
        foreach (Parameter para in vs.Parameters)
        {
            if (string.IsNullOrWhiteSpace(para.Definition.Name)) continue;
            if (!dictGather.ContainsKey(para.Definition.Name))
                dictGather.Add(para.Definition.Name, new SortParameter(para));
        }


        paras.AddRange(dictGather.Values.OrderBy(x => x.ParamName).ToList());

        return paras;
    }
}
