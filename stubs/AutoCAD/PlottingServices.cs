// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.PlottingServices), written for this project's
// build and tests; it is not Autodesk's library. See stubs/README.md.
// The host's plot devices are a short fixed list, each with its ISO papers. A plot to file writes a
// plain text file that names what was plotted (not PDF); a plot that is not to a file goes nowhere.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.PlottingServices
{
    /// <summary>A paper of a plot device: its canonical and display names, size and margins (mm).</summary>
    internal sealed class PlotMedia
    {
        internal PlotMedia(string name, string localeName, Point2d size, Extents2d margins)
        {
            Name = name;
            LocaleName = localeName;
            Size = size;
            Margins = margins;
        }

        internal string Name { get; }

        internal string LocaleName { get; }

        internal Point2d Size { get; }

        internal Extents2d Margins { get; }
    }

    public class PlotConfigInfo
    {
        internal PlotConfigInfo(string deviceName)
        {
            DeviceName = deviceName;
        }

        public string DeviceName { get; }
    }

    public static class PlotConfigManager
    {
        /// <summary>Each device with its papers: ISO A4 to A0, landscape and portrait.</summary>
        internal static readonly (string Device, PlotMedia[] Media)[] DeviceMedia =
        {
            ("None", Iso("ISO", 0, "A4", "A3").ToArray()),
            ("DWG To PDF.pc3", Iso("ISO_full_bleed", 0, "A4", "A3", "A2", "A1", "A0").Concat(Iso("ISO", 5, "A4", "A3", "A2", "A1", "A0")).ToArray())
        };

        public static PlotConfigInfo[] Devices => DeviceMedia.Select(d => new PlotConfigInfo(d.Device)).ToArray();

        internal static PlotMedia[] MediaOf(string device) =>
            DeviceMedia.FirstOrDefault(d => d.Device == device).Media ?? throw new Runtime.Exception("eInvalidInput: no plot device " + device);

        private static IEnumerable<PlotMedia> Iso(string prefix, double margin, params string[] sizes)
        {
            var longSide = new Dictionary<string, (double, double)>
            {
                ["A4"] = (297, 210), ["A3"] = (420, 297), ["A2"] = (594, 420), ["A1"] = (841, 594), ["A0"] = (1189, 841)
            };
            foreach (string size in sizes)
            {
                (double w, double h) = longSide[size];
                foreach ((double width, double height) in new[] { (w, h), (h, w) })
                {
                    string dimensions = string.Format(CultureInfo.InvariantCulture, "({0:0.00}_x_{1:0.00}_MM)", width, height);
                    string name = $"{prefix}_{size}_{dimensions}";
                    yield return new PlotMedia(name, name.Replace('_', ' '), new Point2d(width, height), new Extents2d(margin, margin, margin, margin));
                }
            }
        }
    }

    public enum ProcessPlotState
    {
        NotPlotting,
        BackgroundPlotInProgress,
        ForegroundPlotInProgress
    }

    public static class PlotFactory
    {
        /// <summary>Plotting from an engine's BeginPlot until its EndPlot (or Dispose).</summary>
        public static ProcessPlotState ProcessPlotState { get; internal set; }

        public static PlotEngine CreatePublishEngine() => new PlotEngine();
    }

    public class PlotInfo
    {
        /// <summary>The layout to plot.</summary>
        public ObjectId Layout { get; set; }

        /// <summary>Settings to plot with instead of the layout's own.</summary>
        public PlotSettings OverrideSettings { get; set; }

        /// <summary>The settings the validator accepted.</summary>
        internal PlotSettings ValidatedSettings { get; set; }
    }

    public enum MatchingPolicy
    {
        MatchEnabled
    }

    public class PlotInfoValidator
    {
        public MatchingPolicy MediaMatchingPolicy { get; set; }

        /// <summary>The layout must be one, and the settings must name a device that can plot and one of its papers.</summary>
        public void Validate(PlotInfo info)
        {
            var layout = info.Layout.Database?.Find(info.Layout.HandleValue) as Layout
                ?? throw new Runtime.Exception("eInvalidInput: the plot info names no layout");
            PlotSettings settings = info.OverrideSettings ?? layout;
            if (settings.PlotConfigurationName == null || settings.PlotConfigurationName == "None"
                || PlotConfigManager.MediaOf(settings.PlotConfigurationName).All(m => m.Name != settings.CanonicalMediaName))
            {
                throw new Runtime.Exception("eInvalidPlotInfo: no plot device or paper set");
            }

            info.ValidatedSettings = settings;
        }
    }

    public class PlotPageInfo
    {
    }

    /// <summary>Only the type of BeginPlot's first parameter here: the stand-in shows no progress.</summary>
    public class PlotProgressDialog
    {
    }

    /// <summary>Plots validated documents page by page; a document plotted to a file is written at EndDocument.</summary>
    public class PlotEngine : IDisposable
    {
        private PlotInfo _info;
        private string _documentName;
        private string _fileName;
        private int _pages;

        internal PlotEngine()
        {
        }

        public void BeginPlot(PlotProgressDialog plotProgressDialog, object parameters) =>
            PlotFactory.ProcessPlotState = ProcessPlotState.ForegroundPlotInProgress;

        public void BeginDocument(PlotInfo plotInfo, string documentName, object parameters, int copies, bool plotToFile, string fileName)
        {
            if (PlotFactory.ProcessPlotState == ProcessPlotState.NotPlotting) throw new Runtime.Exception("eInvalidPlotState: BeginPlot first");
            if (plotInfo.ValidatedSettings == null) throw new Runtime.Exception("eInvalidPlotInfo: validate the plot info first");

            _info = plotInfo;
            _documentName = documentName;
            _fileName = plotToFile ? fileName ?? throw new Runtime.Exception("eInvalidInput: no file to plot to") : null;
            _pages = 0;
        }

        public void BeginPage(PlotPageInfo pageInfo, PlotInfo plotInfo, bool lastPage, object parameters) => _pages++;

        public void BeginGenerateGraphics(object parameters)
        {
        }

        public void EndGenerateGraphics(object parameters)
        {
        }

        public void EndPage(object parameters)
        {
        }

        public void EndDocument(object parameters)
        {
            if (_fileName == null) return;

            PlotSettings settings = _info.ValidatedSettings;
            var layout = (Layout)_info.Layout.Database.Find(_info.Layout.HandleValue);
            Extents2d window = settings.PlotWindowArea;
            var text = new StringBuilder()
                .AppendLine($"Plot of {_documentName}, layout {layout.LayoutName}")
                .AppendLine($"Device: {settings.PlotConfigurationName}")
                .AppendLine($"Paper: {settings.CanonicalMediaName}, {settings.PlotRotation}")
                .AppendLine(settings.PlotType == PlotType.Window
                    ? FormattableString.Invariant($"Area: window {window.MinPoint.X},{window.MinPoint.Y} - {window.MaxPoint.X},{window.MaxPoint.Y}")
                    : $"Area: {settings.PlotType}")
                .AppendLine($"Scale: {(settings.UseStandardScale ? settings.StdScaleType.ToString() : "custom")}, centered: {settings.PlotCentered}")
                .AppendLine($"Pages: {_pages}");
            File.WriteAllText(_fileName, text.ToString());
        }

        public void EndPlot(object parameters) => PlotFactory.ProcessPlotState = ProcessPlotState.NotPlotting;

        public void Dispose() => PlotFactory.ProcessPlotState = ProcessPlotState.NotPlotting;
    }
}
