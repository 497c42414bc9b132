/*
 * Works out each sheet's paper size, height and width, and caches the three lists in a JSON file
 * matched by document title, sheet count and a key of the sheets in their order and the title
 * blocks with their sizes. GetPaperSizeEachSheet first tries ReadSheetList and returns the cached
 * lists on a hit. Otherwise it rebuilds them from each sheet's title block and saves them through
 * WriteSheetList. The lists live in static fields, so every caller gets the
 * same list instances until the next rebuild.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

#endregion

namespace LanvoRo.ThisApp;

public static class ViewTools
{
    /// <summary>
    /// The three lists stay index-aligned with the vsList passed in, so entry i of each belongs to
    /// sheet i.
    /// </summary>
    private static List<string> _sizeList = [];
    private static List<double> _heightList = [];
    private static List<double> _widthList = [];

    public static (List<string> paperSize, List<double> heightList, List<double> widthList) GetPaperSizeEachSheet(
        Document doc, List<ViewSheet> vsList)
    {
        // A cache match skips every element query.
        if (ReadSheetList(doc, vsList)) return (_sizeList, _heightList, _widthList);
        _sizeList = [];
        _heightList = [];
        _widthList = [];
        foreach (var vs in vsList)
            try
            {
                // SHEET_WIDTH and SHEET_HEIGHT are the title block's parameters.
                var titleBlock = new FilteredElementCollector(doc, vs.Id)
                    .OfCategory(BuiltInCategory.OST_TitleBlocks)
                    .WhereElementIsNotElementType().ToElements().FirstOrDefault();

                // A sheet with no title block, or one that cannot be printed, gets "?!" and zero
                // sizes.
                if (titleBlock is null || vs.CanBePrinted == false)
                {
                    _sizeList.Add("?!");
                    _heightList.Add(0);
                    _widthList.Add(0);
                    continue;
                }

                var h = titleBlock.get_Parameter(BuiltInParameter.SHEET_HEIGHT);
                var w = titleBlock.get_Parameter(BuiltInParameter.SHEET_WIDTH);
                var h0 = h.AsValueString();
                var w0 = w.AsValueString();
                var hw = $"{w0}x{h0}";
                // Example: value strings "420" and "297" give "420x297", which GetPaperSize maps
                // to "420x297 (A3)". The height and width lists keep the raw internal-unit
                // doubles.
                _sizeList.Add(GetPaperSize(hw));
                _heightList.Add(h.AsDouble());
                _widthList.Add(w.AsDouble());
            }
            catch (Exception)
            {
                _sizeList.Add("?");
                _heightList.Add(0);
                _widthList.Add(0);
            }

        WriteSheetList(doc, vsList);

        return (_sizeList, _heightList, _widthList);
    }

    /// <summary>
    /// Tests run in order and the first hit wins, so "297x210" matches A4 before A3 is tried. A
    /// string that matches nothing comes back unchanged.
    /// </summary>
    internal static string GetPaperSize(string sheetSize)
    {
        return sheetSize.Contains("297") && sheetSize.Contains("210") ? "297x210 (A4)"
            : sheetSize.Contains("420") && sheetSize.Contains("297") ? "420x297 (A3)"
            : sheetSize.Contains("594") && sheetSize.Contains("420") ? "594x420 (A2)"
            : sheetSize.Contains("840") && sheetSize.Contains("594") ? "840x594 (A1)"
            : sheetSize.Contains("1190") && sheetSize.Contains("840") ? "1190x840 (A0)"
            : sheetSize;
    }

    /// <summary>
    /// Any missing file, bad JSON or mismatch returns false, which makes the caller rebuild the
    /// lists.
    /// </summary>
    private static bool ReadSheetList(Document doc, List<ViewSheet> vsList)
    {
        try
        {
            if (!File.Exists(AppConfig.Instance.Paths.SheetListFile)) return false;
            var jsonRead = File.ReadAllText(AppConfig.Instance.Paths.SheetListFile);
            var mtNames = Newtonsoft.Json.JsonConvert.DeserializeObject<EvvaliaMayman>(jsonRead);

            if (doc.Title != mtNames.DocTitle || vsList.Count != mtNames.SheetCount ||
                GetSheetKey(doc, vsList) != mtNames.SheetKey) return false;

            _sizeList = mtNames.sizeList;
            _heightList = mtNames.heightList;
            _widthList = mtNames.widthList;

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Overwrites the cache file; exceptions here are not caught.
    /// </summary>
    private static void WriteSheetList(Document doc, List<ViewSheet> vsList)
    {
        var mtNames = new EvvaliaMayman
        {
            sizeList = _sizeList,
            heightList = _heightList,
            widthList = _widthList,
            DocTitle = doc.Title,
            SheetCount = vsList.Count,
            SheetKey = GetSheetKey(doc, vsList)
        };
        var json = Newtonsoft.Json.JsonConvert.SerializeObject(mtNames, Newtonsoft.Json.Formatting.Indented);
        File.WriteAllText(AppConfig.Instance.Paths.SheetListFile, json);
    }

    /// <summary>
    /// What the sizes rest on: the sheets' ids in the order given, and each title block's id and
    /// size, so other or reordered sheets and a changed title block miss the cache.
    /// </summary>
    private static string GetSheetKey(Document doc, List<ViewSheet> vsList) =>
        string.Join(",", vsList.Select(vs => vs.Id)) + ";" + string.Join(",",
            new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_TitleBlocks).WhereElementIsNotElementType()
                .Select(tb => $"{tb.Id}:{tb.get_Parameter(BuiltInParameter.SHEET_WIDTH)?.AsDouble()}x{tb.get_Parameter(BuiltInParameter.SHEET_HEIGHT)?.AsDouble()}"));

    public class EvvaliaMayman
    {
        public string DocTitle;
        public List<double> heightList;
        public double SheetCount;
        public string SheetKey;
        public List<string> sizeList;
        public List<double> widthList;
    }
}
