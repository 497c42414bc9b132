// Stand-in for the Revit API (Autodesk.Revit.DB: DWG export setups, options and layer tables),
// written for this project's build and tests; it is not Autodesk's library. The exported "DWG" is
// the AutoCAD stand-in's JSON drawing file, not DWG. See stubs/README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public enum ExportUnit
    {
        Default,
        Millimeter,
        Inch
    }

    public enum TextTreatment
    {
        Approximate
    }

    public enum ACADVersion
    {
        R2018
    }

    public enum ExportColorMode
    {
        TrueColorPerView
    }

    /// <summary>A named DWG export setup of the document; its options change only through SetDWGExportOptions.</summary>
    public class ExportDWGSettings : Element
    {
        [JsonProperty]
        internal DWGExportOptions Options = new DWGExportOptions();

        public static ExportDWGSettings FindByName(Document document, string name) =>
            document.Elements.OfType<ExportDWGSettings>().FirstOrDefault(s => s.Name == name);

        /// <summary>A new setup starts from default options with the document's export layer table.</summary>
        public static ExportDWGSettings Create(Document document, string name) =>
            Create(document, name, new DWGExportOptions { Layers = document.LayerTable.ToList() });

        public static ExportDWGSettings Create(Document document, string name, DWGExportOptions options)
        {
            if (FindByName(document, name) != null)
            {
                throw new Exceptions.ArgumentException($"The name '{name}' is already in use by another DWG export setup.");
            }

            var settings = new ExportDWGSettings { Name = name, Options = options.Copy() };
            document.Add(settings);
            return settings;
        }

        /// <summary>A copy: editing it changes nothing until it is set back.</summary>
        public DWGExportOptions GetDWGExportOptions() => Options.Copy();

        public void SetDWGExportOptions(DWGExportOptions options)
        {
            Document.CheckModifiable();
            Options = options.Copy();
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class DWGExportOptions
    {
        [JsonProperty("LayerMapping")]
        private string _layerMapping = "";

        [JsonProperty]
        public bool MergedViews { get; set; }

        [JsonProperty]
        public bool HideReferencePlane { get; set; }

        [JsonProperty]
        public TextTreatment TextTreatment { get; set; }

        [JsonProperty]
        public ACADVersion FileVersion { get; set; }

        [JsonProperty]
        public ExportColorMode Colors { get; set; }

        [JsonProperty]
        public ExportUnit TargetUnit { get; set; }

        [JsonProperty("LayerTable")]
        internal List<ExportLayerInfo> Layers { get; set; } = new List<ExportLayerInfo>();

        /// <summary>
        /// The layer mapping the layer table comes from. Naming an existing file loads its rows
        /// (tab-separated: category, subcategory, layer, colour[, cut layer, cut colour]; lines
        /// starting with '#' are comments) as the new layer table.
        /// </summary>
        public string LayerMapping
        {
            get => _layerMapping;
            set
            {
                _layerMapping = value;
                if (File.Exists(value))
                {
                    Layers = File.ReadAllLines(value).Where(line => line.Trim().Length > 0 && !line.StartsWith("#"))
                        .Select(line => ExportLayerInfo.Parse(line.Split('\t'))).ToList();
                }
            }
        }

        /// <summary>The options of the document's setup of that name, or null when there is none.</summary>
        public static DWGExportOptions GetPredefinedOptions(Document document, string name) =>
            ExportDWGSettings.FindByName(document, name)?.GetDWGExportOptions();

        public ExportLayerTable GetExportLayerTable() => new ExportLayerTable(Layers);

        public void SetExportLayerTable(ExportLayerTable table) => Layers = table.Rows.ToList();

        internal DWGExportOptions Copy() => JObject.FromObject(this, Document.Serializer).ToObject<DWGExportOptions>(Document.Serializer);
    }

    /// <summary>The layer and colour each category exports to; its rows cannot be edited, only replaced.</summary>
    public class ExportLayerTable
    {
        internal readonly List<ExportLayerInfo> Rows;

        internal ExportLayerTable(IEnumerable<ExportLayerInfo> rows)
        {
            Rows = rows.ToList();
        }

        public IList<ExportLayerKey> GetKeys() => Rows.Select(r => new ExportLayerKey(r.CategoryName, r.SubCategoryName)).ToList();

        public ExportLayerInfo this[ExportLayerKey key] =>
            Rows.FirstOrDefault(r => r.CategoryName == key.CategoryName && r.SubCategoryName == key.SubCategoryName)
            ?? throw new KeyNotFoundException($"No layer for {key.CategoryName}/{key.SubCategoryName}.");
    }

    public class ExportLayerKey
    {
        internal ExportLayerKey(string categoryName, string subCategoryName)
        {
            CategoryName = categoryName;
            SubCategoryName = subCategoryName;
        }

        public string CategoryName { get; }

        public string SubCategoryName { get; }
    }

    /// <summary>One row of a layer table; the project file lists rows with their category names.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ExportLayerInfo
    {
        [JsonProperty]
        internal string CategoryName = "";

        [JsonProperty]
        internal string SubCategoryName = "";

        [JsonProperty]
        public string LayerName { get; internal set; } = "";

        [JsonProperty]
        public int ColorNumber { get; internal set; } = -1;

        [JsonProperty]
        public string CutLayerName { get; internal set; } = "";

        [JsonProperty]
        public int CutColorNumber { get; internal set; } = -1;

        internal static ExportLayerInfo Parse(string[] fields)
        {
            string Field(int i) => i < fields.Length ? fields[i].Trim() : "";
            int Number(int i) => int.TryParse(Field(i), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : -1;
            return new ExportLayerInfo
            {
                CategoryName = Field(0), SubCategoryName = Field(1), LayerName = Field(2), ColorNumber = Number(3),
                CutLayerName = Field(4), CutColorNumber = Number(5)
            };
        }
    }

    /// <summary>
    /// Writes a view as a drawing of the AutoCAD stand-in (stubs/README.md): layer 0, the Standard
    /// text and dimension styles, an empty model space, and one paper layout named
    /// "&lt;number&gt; - &lt;name&gt;" whose paper size (PlotPaperSize, mm) is the box of the sheet's
    /// title blocks (each at its position). The layout holds the sheet's own viewport, then one
    /// viewport for each viewport on the sheet, side by side across the paper, each showing its
    /// part at 1:1.
    /// </summary>
    internal static class DrawingFile
    {
        internal static void Write(string fileName, View view)
        {
            string layout = view is ViewSheet sheet ? $"{sheet.SheetNumber} - {sheet.Name}" : view.Name;
            List<Element> titleBlocks = new FilteredElementCollector(view.Document, view.Id).OfCategory(BuiltInCategory.OST_TitleBlocks).ToList();
            double Size(Func<Element, double> start, BuiltInParameter size) => titleBlocks.Count == 0 ? 0
                : (titleBlocks.Max(t => start(t) + (t.get_Parameter(size)?.AsDouble() ?? 0)) - titleBlocks.Min(start)) * 304.8;
            double width = Size(t => t.Position.X, BuiltInParameter.SHEET_WIDTH);
            double height = Size(t => t.Position.Y, BuiltInParameter.SHEET_HEIGHT);

            var objects = new List<object>
            {
                new { Type = "BlockTable", Handle = "1" },
                new { Type = "LayerTable", Handle = "2" },
                new { Type = "DBDictionary", Handle = "3", Name = "ACAD_LAYOUT" },
                new { Type = "DBDictionary", Handle = "4", Name = "ACAD_PLOTSETTINGS" },
                new { Type = "TextStyleTable", Handle = "5" },
                new { Type = "DimStyleTable", Handle = "6" },
                new { Type = "LayerTableRecord", Handle = "10", Owner = "2", Name = "0" },
                new { Type = "TextStyleTableRecord", Handle = "11", Owner = "5", Name = "Standard" },
                new { Type = "DimStyleTableRecord", Handle = "12", Owner = "6", Name = "Standard" },
                new { Type = "BlockTableRecord", Handle = "20", Owner = "1", Name = "*Model_Space", LayoutId = "30" },
                new { Type = "BlockTableRecord", Handle = "21", Owner = "1", Name = "*Paper_Space", LayoutId = "31" },
                new { Type = "Layout", Handle = "30", Owner = "3", LayoutName = "Model", ModelType = true, TabOrder = 0, BlockTableRecordId = "20" },
                new
                {
                    Type = "Layout", Handle = "31", Owner = "3", LayoutName = layout, TabOrder = 1, BlockTableRecordId = "21",
                    PlotConfigurationName = "None", PlotPaperSize = new { X = width, Y = height }
                },
                new
                {
                    Type = "Viewport", Handle = "40", Owner = "21", LayerId = "10", On = true,
                    CenterPoint = new { X = width / 2, Y = height / 2, Z = 0 }, Width = width, Height = height
                }
            };
            List<Element> viewports = new FilteredElementCollector(view.Document, view.Id).OfCategory(BuiltInCategory.OST_Viewports).ToList();
            for (int i = 0; i < viewports.Count; i++)
            {
                double partWidth = width / viewports.Count, x = partWidth * (i + 0.5);
                objects.Add(new
                {
                    Type = "Viewport", Handle = (0x41 + i).ToString("X"), Owner = "21", LayerId = "10", On = true,
                    CenterPoint = new { X = x, Y = height / 2, Z = 0 }, Width = partWidth, Height = height,
                    ViewTarget = new { X = 0, Y = 0, Z = 0 }, ViewCenter = new { X = x, Y = height / 2 }, ViewHeight = height
                });
            }

            var drawing = new { Header = new { CLAYER = "10", CTAB = layout }, Objects = objects };
            File.WriteAllText(fileName, JsonConvert.SerializeObject(drawing, Formatting.Indented));
        }
    }
}
