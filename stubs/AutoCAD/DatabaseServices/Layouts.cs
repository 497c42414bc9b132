// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices: page setups, layouts and the
// validator that sets their plot settings), written for this project's build and tests; it is not
// Autodesk's library. See stubs/README.md.
// The plot devices and their paper sizes are the stand-in's own short list
// (PlottingServices.PlotConfigManager).
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.Runtime;
using Newtonsoft.Json;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum PlotType
    {
        Extents,
        Window
    }

    public enum StdScaleType
    {
        ScaleToFit
    }

    public enum PlotRotation
    {
        Degrees000,
        Degrees090
    }

    public enum PlotPaperUnit
    {
        Millimeters
    }

    public struct Extents2d
    {
        public Extents2d(double minX, double minY, double maxX, double maxY)
            : this(new Point2d(minX, minY), new Point2d(maxX, maxY))
        {
        }

        [JsonConstructor]
        internal Extents2d(Point2d minPoint, Point2d maxPoint)
        {
            MinPoint = minPoint;
            MaxPoint = maxPoint;
        }

        public Point2d MinPoint { get; }

        public Point2d MaxPoint { get; }
    }

    /// <summary>
    /// A page setup: the plot device, the paper (canonical media name with its size and margins, in
    /// millimetres) and how the sheet is placed on it. Named ones are listed in the
    /// ACAD_PLOTSETTINGS dictionary; every layout carries its own.
    /// </summary>
    public class PlotSettings : DBObject
    {
        internal PlotSettings()
        {
        }

        public PlotSettings(bool modelType)
        {
            ModelType = modelType;
        }

        [JsonProperty("PlotSettingsName")]
        internal string Name;

        [JsonProperty]
        public bool ModelType { get; internal set; }

        [JsonProperty]
        public string PlotConfigurationName { get; internal set; }

        [JsonProperty]
        internal string CanonicalMediaName;

        [JsonProperty]
        public Point2d PlotPaperSize { get; internal set; }

        [JsonProperty]
        public Extents2d PlotPaperMargins { get; internal set; }

        [JsonProperty]
        internal PlotRotation PlotRotation;

        [JsonProperty]
        internal PlotType PlotType;

        [JsonProperty]
        internal PlotPaperUnit PlotPaperUnits;

        [JsonProperty]
        internal bool UseStandardScale;

        [JsonProperty]
        internal StdScaleType StdScaleType;

        [JsonProperty]
        internal bool PlotCentered;

        [JsonProperty]
        internal Extents2d PlotWindowArea;

        internal override string EntryName => Name;

        /// <summary>Takes over every plot setting of the other page setup.</summary>
        public void CopyFrom(RXObject otherObject)
        {
            foreach (FieldInfo field in typeof(PlotSettings).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                field.SetValue(this, field.GetValue(otherObject));
            }
        }
    }

    /// <summary>A tab: "Model" (TabOrder 0) shows model space, the sheets show their paper-space block.</summary>
    public class Layout : PlotSettings
    {
        [JsonProperty]
        public string LayoutName { get; internal set; }

        [JsonProperty]
        public int TabOrder { get; internal set; }

        [JsonProperty]
        public ObjectId BlockTableRecordId { get; internal set; }

        internal override string EntryName => LayoutName;

        /// <summary>The viewports on the sheet, its own paper-space viewport first.</summary>
        public ObjectIdCollection GetViewports() =>
            new ObjectIdCollection(Db.Owned(BlockTableRecordId.HandleValue).OfType<Viewport>().Select(v => v.ObjectId).ToArray());
    }

    /// <summary>Works on the layouts of the working database (the active document's).</summary>
    public class LayoutManager
    {
        public static LayoutManager Current { get; } = new LayoutManager();

        private static Database Db => HostApplicationServices.WorkingDatabase;

        /// <summary>The current tab (CTAB); "Model" is model space.</summary>
        public string CurrentLayout
        {
            get => Db.CurrentLayoutName;
            set => Db.CurrentLayoutName = (Find(value) ?? throw new Runtime.Exception("eKeyNotFound: " + value)).LayoutName;
        }

        /// <summary>Null when no layout has the name.</summary>
        public ObjectId GetLayoutId(string name) => Find(name)?.ObjectId ?? ObjectId.Null;

        /// <summary>Adds a sheet after the last tab, with its own paper-space block and viewport.</summary>
        public ObjectId CreateLayout(string newName)
        {
            if (Find(newName) != null) throw new Runtime.Exception("eDuplicateKey: " + newName);

            BlockTable blocks = Db.Table<BlockTable>();
            var block = new BlockTableRecord { RecordName = blocks.FreeName("*Paper_Space") };
            blocks.Add(block);
            var layout = new Layout
            {
                LayoutName = newName,
                TabOrder = Db.Live<Layout>().Max(l => l.TabOrder) + 1,
                BlockTableRecordId = block.ObjectId
            };
            Db.Add(layout, Db.LayoutDictionaryId);
            block.LayoutId = layout.ObjectId;
            block.AppendEntity(new Viewport { On = true });
            return layout.ObjectId;
        }

        /// <summary>
        /// Erases the sheet with its block and what is on it; the tabs after it move up. When it was
        /// current, the first remaining sheet becomes current. Model cannot be deleted.
        /// </summary>
        public void DeleteLayout(string name)
        {
            Layout layout = Find(name) ?? throw new Runtime.Exception("eKeyNotFound: " + name);
            if (layout.ModelType) throw new Runtime.Exception("eInvalidInput: the Model layout cannot be deleted");

            Database db = Db;
            foreach (DBObject gone in db.Owned(layout.BlockTableRecordId.HandleValue).ToList()
                         .Append(db.Find(layout.BlockTableRecordId.HandleValue)).Append(layout))
            {
                db.Changing(gone);
                gone.Erased = true;
            }

            foreach (Layout later in db.Live<Layout>().Where(l => l.TabOrder > layout.TabOrder))
            {
                db.Changing(later);
                later.TabOrder--;
            }

            if (string.Equals(db.CurrentLayoutName, layout.LayoutName, StringComparison.OrdinalIgnoreCase))
            {
                db.CurrentLayoutName = db.Live<Layout>().Where(l => !l.ModelType).OrderBy(l => l.TabOrder).FirstOrDefault()?.LayoutName ?? "Model";
            }
        }

        private static Layout Find(string name) =>
            Db.Live<Layout>().FirstOrDefault(l => string.Equals(l.LayoutName, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Sets a page setup's plot settings. A device must be one of PlotConfigManager's, and a paper
    /// one of that device's media; choosing the paper sets its size and margins.
    /// </summary>
    public class PlotSettingsValidator
    {
        public static PlotSettingsValidator Current { get; } = new PlotSettingsValidator();

        public StringCollection GetPlotDeviceList()
        {
            var devices = new StringCollection();
            devices.AddRange(PlotConfigManager.DeviceMedia.Select(d => d.Device).ToArray());
            return devices;
        }

        /// <summary>Without a media name the current paper stays if the device has it, else its first paper is taken.</summary>
        public void SetPlotConfigurationName(PlotSettings plotSet, string plotDeviceName, string mediaName)
        {
            PlotMedia[] media = PlotConfigManager.MediaOf(plotDeviceName);
            plotSet.PlotConfigurationName = plotDeviceName;
            SetCanonicalMediaName(plotSet, mediaName
                ?? (media.Any(m => m.Name == plotSet.CanonicalMediaName) ? plotSet.CanonicalMediaName : media[0].Name));
        }

        public StringCollection GetCanonicalMediaNameList(PlotSettings plotSet)
        {
            var names = new StringCollection();
            names.AddRange(PlotConfigManager.MediaOf(plotSet.PlotConfigurationName).Select(m => m.Name).ToArray());
            return names;
        }

        public void SetCanonicalMediaName(PlotSettings plotSet, string mediaName)
        {
            PlotMedia media = Media(plotSet, mediaName);
            plotSet.CanonicalMediaName = media.Name;
            plotSet.PlotPaperSize = media.Size;
            plotSet.PlotPaperMargins = media.Margins;
        }

        public string GetLocaleMediaName(PlotSettings plotSet, string canonicalName) => Media(plotSet, canonicalName).LocaleName;

        public string GetLocaleMediaName(PlotSettings plotSet, int index) => PlotConfigManager.MediaOf(plotSet.PlotConfigurationName)[index].LocaleName;

        public void SetPlotType(PlotSettings plotSet, PlotType plotType) => plotSet.PlotType = plotType;

        public void SetPlotPaperUnits(PlotSettings plotSet, PlotPaperUnit plotPaperUnits) => plotSet.PlotPaperUnits = plotPaperUnits;

        public void SetUseStandardScale(PlotSettings plotSet, bool useStandard) => plotSet.UseStandardScale = useStandard;

        public void SetStdScaleType(PlotSettings plotSet, StdScaleType scaleType) => plotSet.StdScaleType = scaleType;

        public void SetPlotCentered(PlotSettings plotSet, bool isCentered) => plotSet.PlotCentered = isCentered;

        public void SetPlotRotation(PlotSettings plotSet, PlotRotation rotationType) => plotSet.PlotRotation = rotationType;

        public void SetPlotWindowArea(PlotSettings plotSet, Extents2d window) => plotSet.PlotWindowArea = window;

        /// <summary>The device and media lists are fixed here, so there is nothing to reload.</summary>
        public void RefreshLists(PlotSettings plotSet)
        {
        }

        private static PlotMedia Media(PlotSettings plotSet, string name) =>
            PlotConfigManager.MediaOf(plotSet.PlotConfigurationName).FirstOrDefault(m => m.Name == name)
            ?? throw new Runtime.Exception("eInvalidInput: " + name + " is no media of " + plotSet.PlotConfigurationName);
    }
}
