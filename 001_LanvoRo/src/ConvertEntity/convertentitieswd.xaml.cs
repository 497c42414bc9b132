/*
 * Builds a dialog that retargets the layer, dimension style, text style and hatch pattern of a
 * selected set of drawing entities. The constructor wraps each selected entity in an
 * EntityExtension, fills parallel record and name lists from the layer, dimension style and text
 * style tables plus a sorted list of hatch pattern names, and then presets each target index from
 * the selection. The OK handler finds the selected entities again by id inside one transaction,
 * adds the entities of selected block references' definitions, and applies the layer, dimension,
 * text and hatch changes in that order before closing.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Windows.Data;
using LanvoRo.Lib;
using LanvoRo.Support;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.ConvertEntity
{
    /// <summary>
    /// Interaction logic for ConvertEntitiesWd.xaml
    /// </summary>
    public partial class ConvertEntitiesWd : Window
      {
        /// <summary>
        /// Target indexes point into the name lists and into the record lists built alongside them;
        /// the static ones keep their value across dialog instances until SetTargetList assigns
        /// them again.
        /// </summary>
        public static int TargetDimIndex { get; set; }
        public static int TargetLayerIndex { get; set; }
        public int TargetTextIndex { get; set; }
        /// <summary>
        /// Each record list is filled in the same loop and order as its name list, so an index
        /// chosen in a name list selects the matching record here.
        /// </summary>
        readonly List<DimStyleTableRecord> _dimStyles = new List<DimStyleTableRecord>();
        readonly List<LayerTableRecord> _layers = new List<LayerTableRecord>();
        readonly List<TextStyleTableRecord> _textStyles = new List<TextStyleTableRecord>();
        public List<string> DimStyleList { get; set; } = new List<string>();
        public List<string> LayerNameList { get; set; } = new List<string>();
        public List<string> TextStyleList { get; set; } = new List<string>();
        /// <summary>
        /// Applied to every converted hatch together with the chosen pattern name.
        /// </summary>
        public double PatternScale { get; set; } = 1.0;
        public static int TargetHatchIndex { get; set; }
        public List<string> HatchList { get; set; } = new List<string>();
        /// <summary>
        /// Static, but reassigned to a fresh collection in every constructor, so it holds only the
        /// selection of the most recently opened dialog.
        /// </summary>
        public static ObservableCollection<EntityExtension> EntityExtensions { get; set; } = new ObservableCollection<EntityExtension>();
        public ConvertEntitiesWd(PromptSelectionResult psr)
        {
            InitializeComponent();
            DataContext = this;
            SetupLanguage();
            Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(Path.Combine(AppConfig.Instance.ImageFolder, "About.ico")));
            MainWindow.Title = "CONVERT ENTITIES - VER: " + AppConfig.AssemVersion;
            EntityExtensions = new ObservableCollection<EntityExtension>();
            var acDoc = Application.DocumentManager.MdiActiveDocument;

            // The foreach drains the lazy iterator to its end, which is what lets BuildEntityList
            // commit and dispose its transaction.
            foreach (var entity in BuildEntityList(acDoc, psr))
            {
                EntityExtensions.Add(new EntityExtension(entity));
            }
            // The lists must exist before SetTargetList, which resolves names to indexes in them.
            BuildLayerList();
            BuildDimList();
            BuildTextList();
            BuildHatchList();
            SetTargetList();
        }
        private void SetupLanguage()
        {
            Title = Localization.TranslationManager.Translate("Quick_WinTitle", "QUICK CONVERT");
            colType.Header = Localization.TranslationManager.Translate("Quick_ColType", "Type");
            colId.Header = Localization.TranslationManager.Translate("Quick_ColId", "Object Id");
            lblToLayer.Text = Localization.TranslationManager.Translate("Quick_LblToLayer", "Convert to Layer");
            lblToDim.Content = Localization.TranslationManager.Translate("Quick_LblToDim", "Convert to Dim Style");
            lblToText.Content = Localization.TranslationManager.Translate("Quick_LblToText", "Convert to Text Style");
            lblToHatch.Content = Localization.TranslationManager.Translate("Quick_LblToHatch", "Convert to Hatch");
            lblHatchScale.Text = Localization.TranslationManager.Translate("Quick_LblHatchScale", "Pattern Scale:");
            btnOK.Content = Localization.TranslationManager.Translate("Common_BtnOK", "OK");
            btnCancel.Content = Localization.TranslationManager.Translate("Common_BtnCancel", "CANCEL");
        }
          /// <summary>
          /// Yields inside the using block, so the transaction stays open while the caller
          /// enumerates and is committed only after the last selected object; an object that is not
          /// an Entity comes out as null.
          /// </summary>
          private IEnumerable<Entity> BuildEntityList(Document doc, PromptSelectionResult psr)
          {
              using (var tr = doc.Database.TransactionManager.StartTransaction())
              {
                  foreach (var ss in psr.Value)
                  {
                      yield return tr.GetObject(ss.ObjectId, OpenMode.ForRead) as Entity;
                  }
                  tr.Commit();
              }

          }
        //==========> START LAYER LIST
        private void BuildLayerList()
        {
            var acCurDb = Application.DocumentManager.MdiActiveDocument.Database;
            using (Application.DocumentManager.MdiActiveDocument.LockDocument()) // Lock the document for write operations
            using (var acTrans = acCurDb.TransactionManager.StartTransaction())
            using (var acLyrTbl = acCurDb.LayerTableId.OpenAs<LayerTable>(true))
            {
                foreach (var objId in acLyrTbl)
                {
                    // Use the extension method to get a specific type
                    var layer = objId.GetObjectAs<LayerTableRecord>(openErased: true);
                    // The record object is kept after the transaction ends; the convert commands
                    // read only its Id.
                    _layers.Add(layer);
                    LayerNameList.Add(layer.Name); // Add name to the list
                }
                acTrans.Commit();
            }
        }
        //==========> END LAYER LIST

        //==========> START DIM LIST
        private void BuildDimList()
        {
            var acCurDb = Application.DocumentManager.MdiActiveDocument.Database;
            using (Application.DocumentManager.MdiActiveDocument.LockDocument()) // Lock the document for write operations
            using (var acTrans = acCurDb.TransactionManager.StartTransaction())
            using (var acDimTbl = acCurDb.DimStyleTableId.OpenAs<DimStyleTable>(true))
            {
                foreach (var objId in acDimTbl)
                {
                    // Use the extension method to get a specific type
                    var dimStyle = objId.GetObjectAs<DimStyleTableRecord>(openErased: true);
                    _dimStyles.Add(dimStyle);
                    DimStyleList.Add(dimStyle.Name); // Add name to the list
                }
                acTrans.Commit();
            }
        }
        //==========> END DIM LIST

        //==========> START TEXT LIST
        private void BuildTextList()
        {
            var acCurDb = Application.DocumentManager.MdiActiveDocument.Database;
            using (Application.DocumentManager.MdiActiveDocument.LockDocument()) // Lock the document for write operations
            using (var acTrans = acCurDb.TransactionManager.StartTransaction())
            using (var acTxtTbl = acCurDb.TextStyleTableId.OpenAs<TextStyleTable>(true))
            {
                foreach (var objId in acTxtTbl)
                {
                    var textStyle = objId.GetObjectAs<TextStyleTableRecord>(openErased: true);
                    _textStyles.Add(textStyle);
                    TextStyleList.Add(textStyle.Name);

                }
                acTrans.Commit();
            }
        }
        //==========> END TEXT LIST

        //==========> START HATCH LIST
        private void BuildHatchList()
        {
            // Retrieve all available hatch patterns from AutoCAD
            foreach (var hatch in HatchPatterns.Instance.AllPatterns)
            {
                // Names are collected as text and then reordered below with every digit run
                // left-padded with zeros to ten places for comparison only, so numbers order by
                // value: ANSI4 compares as ANSI0000000004 and sorts before ANSI31
                // (ANSI0000000031), while the stored names stay unchanged.
                HatchList.Add(hatch.ToString());
            }

            // Sort the hatch patterns numerically
            HatchList = HatchList.OrderBy(s => Regex.Replace(s, @"(\d+)", match => match.Value.PadLeft(10, '0'))).ToList();
        }
        //==========> END HATCH LIST

        private void SetTargetList()
        {

            // Each target is preset from the first entity of the matching kind in selection order.
            // The transaction that read the selection has ended, so the entities are opened again
            // by id for as long as this method reads them.
            using var tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
            var entList = EntityExtensions.Select(ext => (Entity)tr.GetObject(ext.EntityId, OpenMode.ForRead)).ToList();

            // Resolve Layer Index

            var firstEntity = entList.FirstOrDefault();
            // IndexOf gives -1 when the first entity's layer name is not in LayerNameList.
            TargetLayerIndex = LayerNameList.IndexOf(firstEntity.Layer);

            //Resolve Dimension Index
            var dmRc = entList.FirstOrDefault(ent => ent is Dimension) as Dimension;
            if (dmRc == null)
            {
                // With no dimension selected, the first style is taken, since TargetDimIndex is
                // static and may hold an index of a drawing with more styles; ConvertDimCmd still
                // indexes _dimStyles with it.
                TargetDimIndex = 0;
                DimListCtrl.IsEnabled = false;
            }
            else
            {
                // Gives -1 if the style name is not listed.
                TargetDimIndex = DimStyleList.IndexOf(dmRc.DimensionStyleName);

            }
            // Resolve Text Index
            var txRc = entList.FirstOrDefault(ent => ent is MText || ent is DBText);
            // The first MText or DBText in selection order decides the text style index; with
            // none, TargetTextIndex keeps its value, 0 for a new dialog, and the list control is
            // disabled.
            if (txRc == null) 
            {
                TextListCtrl.IsEnabled = false;
            }
            else
            {
                // Only one of the two type tests can match, since an entity is either MText or
                // DBText.
                if (txRc is MText mtxEnt)
                {
                    TargetTextIndex = TextStyleList.IndexOf(mtxEnt.TextStyleName);

                }
                if (txRc is DBText dtxEnt)
                {
                    TargetTextIndex = TextStyleList.IndexOf(dtxEnt.TextStyleName);

                }

            }
            // Resolve Hatch Index
            var htRc = entList.FirstOrDefault(ent => ent is Hatch) as Hatch;
            if (htRc == null) 
            {
                HatchListCtrl.IsEnabled = false;
            }
            else
            {
                // A pattern name not found in HatchList gives -1, which ConvertHatchCmd treats as
                // nothing to do.
                TargetHatchIndex = HatchList.IndexOf(htRc.PatternName);

            }

        }

        /// <summary>
        /// Yields each object of the block record that TryGetObjectAs returns as an Entity,
        /// skipping ids for which it returns null.
        /// </summary>
        private static IEnumerable<Entity> GetEntities(BlockTableRecord btr)
        {
            foreach (var id in btr)
            {
                Entity ent = id.TryGetObjectAs<Entity>();
                if (ent != null)
                    yield return ent;
            }
        }

        //==========>START CONVERT COMMANDS        

        private void Cancel_btn(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ConvertAllBtn(object sender, RoutedEventArgs e)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var database = doc.Database;

            // The transaction is started before the lock and committed only after the lock's using
            // block ends and all four conversions have run.
            using (var tr = database.TransactionManager.StartTransaction())
            {
                using (doc.LockDocument())
                {

                    var allEntities = new List<Entity>();

                    // FilterEntities is lazy, so its scan of every block record happens here,
                    // inside this transaction.
                    foreach (var ent in FilterEntities(database))
                    {
                        allEntities.Add(ent);


                        if (ent is BlockReference br)
                        {
                            // Adds the entities of the referenced block's definition, one level
                            // deep; changing them changes every reference to that block, and
                            // selecting two references to one block lists its entities twice, so
                            // each is converted twice with the same target.
                            allEntities.AddRange(GetEntitiesWithinBlock(br));
                        }

                    }

                    // Order matters: ConvertLayerCmd upgrades each listed entity to write, and the
                    // three later commands assign properties without upgrading.
                    ConvertLayerCmd(allEntities);

                    ConvertDimCmd(allEntities);

                    ConvertTextCmd(allEntities);
                    ConvertHatchCmd(allEntities);

                }

                tr.Commit();
            }

            Close();
        }

        /// <summary>
        /// Scans every block table record, not just the current space, opening each entity and
        /// yielding those whose id is in the selection; the cost grows with drawing size times
        /// selection size, since List.Contains is a linear search. The block table is disposed when
        /// the enumeration ends.
        /// </summary>
        private IEnumerable<Entity> FilterEntities(Database database)
        {
            using (var blockTable = database.BlockTableId.GetObjectAs<BlockTable>())
            {
                // Convert EntityExtensions into a list of ObjectIds for easier lookup
                var entityIds = EntityExtensions.Select(ext => ext.EntityId).ToList();

                foreach (var blockId in blockTable)
                {
                    var blockTableRecord = blockId.GetObjectAs<BlockTableRecord>(true);

                    foreach (var ent in GetEntities(blockTableRecord))
                    {
                        if (entityIds.Contains(ent.Id))
                        {
                            yield return ent;
                        }
                    }
                }
            }
        }
        private static IEnumerable<Entity> GetEntitiesWithinBlock(BlockReference br)
        {
            // Each id in the definition is opened for read and cast to Entity directly, with no
            // recursion into nested blocks.
            return ((BlockTableRecord)br.BlockTableRecord.GetObject(OpenMode.ForRead)).Cast<ObjectId>()
                .Select(id => (Entity)id.GetObject(OpenMode.ForRead));
        }

        //==========>START CONVERT COMMANDS
        private void ConvertLayerCmd(List<Entity> entities)
        {
            // TargetLayerIndex indexes _layers, which shares its order with LayerNameList.
            var target = _layers[TargetLayerIndex];
            foreach (var entity in entities)
            {
                if (!entity.IsWriteEnabled)
                    entity.UpgradeOpen();

                entity.SetLayerId(target.Id, true);

            }
        }
        private void ConvertDimCmd(List<Entity> entities)

        {
            // The style is looked up before the loop, even when no entity in the list is a
            // Dimension.
            var target = _dimStyles[TargetDimIndex];
            foreach (var entity in entities)
            {
                if (entity is Dimension dim)
                {
                    dim.DimensionStyle = target.Id;

                }
            }
        }
        private void ConvertTextCmd(List<Entity> entities)

        {
            var target = _textStyles[TargetTextIndex];
            foreach (var entity in entities)
            {
                if (entity is MText txt)
                {
                    txt.TextStyleId = target.Id;

                }
                if (entity is DBText dTxt)
                {
                    dTxt.TextStyleId = target.Id;

                }
            }
        }
        private void ConvertHatchCmd(List<Entity> entities)
        {
            // A value of -1 is what IndexOf left when the first selected hatch's pattern name was
            // not in HatchList.
            if (TargetHatchIndex < 0)
                return; // No valid index selected

            var target = HatchList[TargetHatchIndex];

            foreach (var entity in entities)
            {
                if (entity is Hatch htch)
                {
                    // Scale is assigned before SetHatchPattern so the pattern set next uses it;
                    // the existing PatternType is kept and only the pattern name changes.
                    htch.PatternScale = PatternScale;

                    htch.SetHatchPattern(htch.PatternType, target);
                }
            }
        }
    }
}
//==========>END CONVERT COMMANDS
