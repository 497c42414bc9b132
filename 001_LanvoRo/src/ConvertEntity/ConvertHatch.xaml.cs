/*
 * Builds a WPF dialog that lists the hatch patterns used in the active drawing and re-patterns the
 * hatches the user ticks. On construction, BuildHatchList wraps each HATCH entity in a
 * HatchExtension and fills HatchList with every available pattern name. On OK, the hatches are
 * selected again in a new transaction and filtered by the ticked pattern names. Each match then
 * gets the pattern at TargetHatchIndex and the PatternScale value, which are static and so carry
 * over between dialogs.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows.Data;
using LanvoRo.Lib;
using LanvoRo.Support;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LanvoRo.ConvertEntity;

/// <summary>
/// Interaction logic for ConvertHatch.xaml
/// </summary>
public partial class ConvertHatch
{
    /// <summary>
    /// Names from HatchPatterns.Instance.AllPatterns, naturally sorted; TargetHatchIndex indexes
    /// this list.
    /// </summary>
    public List<string> HatchList { get; set; } = new();

    /// <summary>
    /// Static, so its ticks are read by the static GetSelectedEntities; BuildHatchList clears it
    /// and then replaces it with a sorted copy.
    /// </summary>
    public static ObservableCollection<HatchExtension> HatchExtensions { get; set; } = new();

    public ConvertHatch()
    {
        InitializeComponent();
        DataContext = this;
        Icon = new BitmapImage(new Uri(Path.Combine(AppConfig.Instance.ImageFolder, "About.ico")));

        SetupLanguage();
        BuildHatchList();
    }

    private void SetupLanguage()
    {
        Title = Localization.TranslationManager.Translate("Hatch_WinTitle", "CONVERT HATCH");
        lblGuidePick.Text = Localization.TranslationManager.Translate("Hatch_GuidePick", "Pick all hatches with selected hatch patterns:");
        lblConvertTo.Text = Localization.TranslationManager.Translate("Hatch_LblConvertTo", "Convert to...");
        lblScale.Text = Localization.TranslationManager.Translate("Hatch_LblScale", "Scale:");
        MultiSelect.Content = Localization.TranslationManager.Translate("Hatch_ColHeader", "Hatch Patterns");
        btnOK.Content = Localization.TranslationManager.Translate("Common_BtnOK", "OK");
        btnCancel.Content = Localization.TranslationManager.Translate("Common_BtnCancel", "CANCEL");
    }

    public static int TargetHatchIndex { get; set; }
    public static double PatternScale { get; set; }

    private void BuildHatchList()
    {
        HatchExtensions.Clear();
        Document dwg = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

        using (Transaction tr = dwg.Database.TransactionManager.StartTransaction())
        {
            // GetAllHatches is an iterator, so FirstOrDefault and the foreach below each enumerate
            // it and each runs SelectAll. With no hatches the method returns here, leaving both
            // lists empty and the static target values unchanged.
            var selectedHatches = GetAllHatches(dwg, tr);
            if (selectedHatches.FirstOrDefault() == null)
                return;

            foreach (var hatch in selectedHatches)
                HatchExtensions.Add(new HatchExtension(hatch));
            tr.Commit();
        }

        // Every digit run is padded to ten digits so numbers compare by value: P2 and P10 become
        // P0000000002 and P0000000010, putting P2 first. FullName is the key given to
        // CusDistinctBy.
        HatchExtensions = new ObservableCollection<HatchExtension>(HatchExtensions
            .CusDistinctBy(ext => ext.FullName)
            .OrderBy(s => System.Text.RegularExpressions.Regex.Replace(s.FullName, @"(\d+)", match => match.Value.PadLeft(10, '0')))
            .ToList());

        foreach (HatchRibbonItem pattern in HatchPatterns.Instance.AllPatterns)
            HatchList.Add(pattern.ToString());
        HatchList = HatchList
            .OrderBy(s => System.Text.RegularExpressions.Regex.Replace(s, @"(\d+)", match => match.Value.PadLeft(10, '0'))).ToList();

        // FindIndex of the first element gives 0 for a non-empty list and -1 for an empty one.
        TargetHatchIndex = HatchList.FindIndex(ext => ext == HatchList.FirstOrDefault());
        // Seeds the scale from the HatchExtensions entry at that same index.
        PatternScale = HatchExtensions[TargetHatchIndex].HatchObj.PatternScale;
    }

    private void TargetView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {


    }

    /// <summary>
    /// Lazily yields hatches whose PatternName exactly matches, case-sensitively, the FullName of a
    /// ticked entry; the ticked names are captured when enumeration starts.
    /// </summary>
    private static IEnumerable<Hatch> GetSelectedEntities(IEnumerable<Hatch> allHatches)
    {
        var extensions = HatchExtensions.Where(ext => ext.IsSelected).ToList();
        var patternNames = extensions.Select(ext => ext.FullName).ToList();

        foreach (var hatch in allHatches)
        {
            if (patternNames.Contains(hatch.PatternName))
                yield return hatch;
        }
    }

    private IEnumerable<Hatch> GetAllHatches(Document doc, Transaction transaction)
    {
        SelectionFilter filter = new SelectionFilter(new[] { new TypedValue((int)DxfCode.Start, "HATCH") });
        PromptSelectionResult psr = doc.Editor.SelectAll(filter);

        if (psr.Status is PromptStatus.None or PromptStatus.Error)
            yield break;

        using (doc.LockDocument())
        {
            foreach (SelectedObject so in psr.Value)
            {
                // Opened for write because ConvertHatchBtn changes scale and pattern on these same
                // objects.
                Hatch hatch = (Hatch)transaction.GetObject(so.ObjectId, OpenMode.ForWrite);
                    yield return hatch;
            }
        }
    }

    private void ConvertHatchBtn(object sender, RoutedEventArgs e)
    {
        // Nothing was found when the dialog was built, so it closes without touching the drawing.
        if (!HatchExtensions.Any())
        {
            Close();
            return;
        }

        Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
        Database database = doc.Database;
        // TargetHatchIndex must be a valid index into HatchList here.
        string name = HatchList[TargetHatchIndex]; //target pattern

        using (doc.LockDocument())
        {
            using (Transaction tr = database.TransactionManager.StartTransaction())
            {
                var allHatches = GetAllHatches(doc, tr);
                var selectedEntities = GetSelectedEntities(allHatches);
                foreach (Hatch ent in selectedEntities)
                {
                    // The scale is set before the pattern is reapplied; the hatch keeps its
                    // current PatternType and only its pattern name changes.
                    ent.PatternScale = PatternScale;
                    ent.SetHatchPattern(ent.PatternType, name);
                }
                tr.Commit();
            }
        }
        Close();
    }

    private void SelectAll_Checked(object sender, RoutedEventArgs e)
    {
        if (!HatchExtensions.Any()) return;
        foreach (var ext in HatchExtensions)
            ext.IsSelected = true;
    }

    private void SelectNone_Checked(object sender, RoutedEventArgs e)
    {
        if (!HatchExtensions.Any()) return;
        foreach (var ext in HatchExtensions)
            ext.IsSelected = false;
    }

    private void Click_Click(object sender, RoutedEventArgs e)
    {
        // Clears the row selection in FilterViewDt.
        FilterViewDt.UnselectAll();
    }

    private void Cancel_btn(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
