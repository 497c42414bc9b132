/*
 * Builds a WPF dialog that lists every layer of the active drawing and moves all entities on the
 * ticked layers onto one target layer. BuildLayerList wraps each layer table record in a
 * LayerExtension, sorts them naturally, and derives LayerNameList from the sorted collection, so
 * TargetLayerIndex points into both. On OK, every block table record is walked in a new
 * transaction, and entities on ticked layers are reassigned to the target. The target's color and
 * flags are shown when the target view's selection changes.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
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

public partial class ConvertLayers
{
    /// <summary>
    /// Static and rebuilt by BuildLayerList; its IsSelected ticks drive GetSelectedEntities.
    /// </summary>
    public static ObservableCollection<LayerExtension> LayerExtensions { get; set; } = new();

    public List<string> LayerNameList { get; set; }

    public ConvertLayers()
    {
        InitializeComponent();
        DataContext = this;
        Icon = new BitmapImage(new Uri(Path.Combine(AppConfig.Instance.ImageFolder, "About.ico")));

        SetupLanguage();
        BuildLayerList();
    }

    private void SetupLanguage()
    {
        Title = Localization.TranslationManager.Translate("Lay_WinTitle", "CONVERT LAYERS");
        lblGuidePick.Text = Localization.TranslationManager.Translate("Lay_GuidePick", "Convert all elements with selected layer:");
        lblConvertTo.Text = Localization.TranslationManager.Translate("Lay_LblConvertTo", "Convert to...");
        lblColorDetail.Text = Localization.TranslationManager.Translate("Lay_LblColorDetail", "- Color:");
        colColor.Header = Localization.TranslationManager.Translate("Lay_ColColor", "Color");
        MultiSelect.Content = Localization.TranslationManager.Translate("Lay_ColHeader", "Layers");
        btnOK.Content = Localization.TranslationManager.Translate("Common_BtnOK", "OK");
        btnCancel.Content = Localization.TranslationManager.Translate("Common_BtnCancel", "CANCEL");
    }

    public static int TargetLayerIndex { get; set; }

    private void BuildLayerList()
    {
        // A new collection is assigned rather than cleared, so each dialog starts with only this
        // drawing's layers.
        LayerExtensions = new ObservableCollection<LayerExtension>();
        var db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

        using (var docLock = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Each id in the layer table becomes one entry.
                using (LayerTable layersTable = db.LayerTableId.OpenAs<LayerTable>(true, true, true))
                    foreach (ObjectId layerID in layersTable)
                    {
                        LayerTableRecord layer = layerID.GetObjectAs<LayerTableRecord>(true, false, true);
                        LayerExtensions.Add(new LayerExtension(layer));
                    }
                tr.Commit();
            }
        }

        // Digit runs are padded to ten digits so numbers sort by value: L2 and L10 compare as
        // L0000000002 and L0000000010, putting L2 first.
        LayerExtensions = new ObservableCollection<LayerExtension>(LayerExtensions
            .OrderBy(s => System.Text.RegularExpressions.Regex.Replace(s.FullName, @"(\d+)", match => match.Value.PadLeft(10, '0'))));

        // Built after sorting, so position i names the same layer as LayerExtensions[i].
        LayerNameList = LayerExtensions.Select(ext => ext.FullName).ToList();
        // Evaluates to 0 when there is at least one layer and -1 otherwise.
        TargetLayerIndex = LayerNameList.FindIndex(ext => ext == LayerNameList.FirstOrDefault());
    }

    private void TargetView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Shows the layer at TargetLayerIndex, which must lie within LayerExtensions.
        LayerExtension ext = LayerExtensions[TargetLayerIndex];
        ColorBgr.Background = ext.ColorBrush;
        // LineWeight is cast to int so its numeric value is printed instead of the enum name.
        LayerProperties.Text =
            $"- Is Frozen: {ext.IsFrozen}\n" +
            $"- Is Hidden: {ext.IsHidden}\n" +
            $"- Is Locked: {ext.IsLocked}\n" +
            $"- Line Weight: {(int)ext.LineWeight}";
    }

    /// <summary>
    /// Scans all block table records, so entities in model space, layouts and block definitions are
    /// all candidates; an entity matches when its layer ObjectId equals that of a ticked entry.
    /// </summary>
    private static List<Entity> GetSelectedEntities(Database database)
    {
        var entArray = new List<Entity>();
        var extensions = LayerExtensions.Where(ext => ext.IsSelected).ToList();
        var ids = extensions.Select(ext => ext.LayerId).ToList();

        using (BlockTable acBlkTbl = database.BlockTableId.GetObjectAs<BlockTable>(false, false, true))
            foreach (ObjectId id in acBlkTbl)
                foreach (Entity ent in GetEntities(id.GetObjectAs<BlockTableRecord>(false, false, true)))
                    if (ids.Contains(ent.LayerId))
                        entArray.Add(ent);
        return entArray;
    }

    private void ConvertLayersBtn(object sender, RoutedEventArgs e)
    {
        Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
        Database database = doc.Database;
        // The target's record is fetched before the transaction, and only its Id is used below.
        LayerTableRecord targetLayer = LayerExtensions[TargetLayerIndex].Layer;

        using (doc.LockDocument())
        {
            using (Transaction tr = database.TransactionManager.StartTransaction())
            {
                var selectedEntities = GetSelectedEntities(database);
                foreach (Entity ent in selectedEntities)
                    ent.SetLayerId(targetLayer.Id, true);

                tr.Commit();
            }
        }
        Close();
    }

    /// <summary>
    /// Yields each object in the block record that TryGetObjectAs returns as an Entity and skips
    /// the nulls.
    /// </summary>
    private static IEnumerable<Entity> GetEntities(BlockTableRecord btr)
    {
        foreach (ObjectId id in btr)
        {
            var ent = id.TryGetObjectAs<Entity>(true, true);
            if (ent != null)
                yield return ent;
        }
    }

    private void SelectAll_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var ext in LayerExtensions)
            ext.IsSelected = true;
    }

    private void SelectNone_Checked(object sender, RoutedEventArgs e)
    {
        foreach (var ext in LayerExtensions)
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
