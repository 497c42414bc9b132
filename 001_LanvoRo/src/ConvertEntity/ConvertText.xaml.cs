/*
 * Window that lists the drawing's text styles with check boxes plus a target style, then reassigns
 * every MText and DBText using a checked style to the target. The constructor builds the naturally
 * sorted style list into the static TextExtensions and TextStyleList, and TargetTextIndex picks
 * the target. ConvertTextBtn locks the document, opens one transaction, gathers matching entities
 * from every block table record through GetSelectedEntities and GetEntities, sets their style,
 * commits and closes.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using LanvoRo.Lib;
using LanvoRo.Localization;
using LanvoRo.Support;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Linq;
using System.Windows;

namespace LanvoRo.ConvertEntity
{
    public partial class ConvertText : Window
    {
        /// <summary>
        /// Static, so it is shared by all window instances; BuildTextList replaces it on each
        /// construction and the static GetSelectedEntities reads it.
        /// </summary>
        public static ObservableCollection<TextExtension> TextExtensions { get; set; } = new ObservableCollection<TextExtension>();
        public List<string> TextStyleList { get; set; }
        /// <summary>
        /// Static index into TextExtensions naming the target style, read by the selection-change
        /// handler and ConvertTextBtn.
        /// </summary>
        public static int TargetTextIndex { get; set; }

        public ConvertText()
        {
            InitializeComponent();
            DataContext = this;

            Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(
                System.IO.Path.Combine(AppConfig.Instance.ImageFolder, "About.ico")
            ));
            SetupLanguage();
            BuildTextList();
        }
        private void SetupLanguage()
        {
            Title = TranslationManager.Translate("Txt_WinTitle", "CONVERT TEXT");
            lblGuidePick.Text = TranslationManager.Translate("Txt_GuidePick", "Convert all elements with selected text styles:");
            lblConvertTo.Text = TranslationManager.Translate("Dim_LblConvertTo", "Convert to...");
            MultiSelect.Content = TranslationManager.Translate("Txt_ColHeader", "Text Styles");
            btnOK.Content = TranslationManager.Translate("Common_BtnOK", "OK");
            btnCancel.Content = TranslationManager.Translate("Common_BtnCancel", "CANCEL");
        }
        
        /// <summary>
        /// Reads every text style record into a fresh collection, then sorts it and derives the
        /// name list and default target.
        /// </summary>
        private void BuildTextList()
        {
            TextExtensions = new ObservableCollection<TextExtension>();
            var database = Application.DocumentManager.MdiActiveDocument.Database;
            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            using (var tr = database.TransactionManager.StartTransaction())
            {
                using (var textStyleTable = database.TextStyleTableId.OpenAs<TextStyleTable>(true, true, true))
                {
                    foreach (var objectId in textStyleTable)
                    {
                        var textStyle = objectId.GetObjectAs<TextStyleTableRecord>(true, false, true);
                        TextExtensions.Add(new TextExtension(textStyle));
                    }
                }
                tr.Commit();
            }

            // Natural sort: each digit run is left-padded to 10 characters before comparing, so
            // "Style2" becomes "Style0000000002" and sorts before "Style10" ("Style0000000010").
            TextExtensions = new ObservableCollection<TextExtension>(TextExtensions.OrderBy(s => System.Text.RegularExpressions.Regex.Replace(s.FullName, @"(\d+)", match => match.Value.PadLeft(10, '0'))));
            TextStyleList = TextExtensions.Select(ext => ext.FullName).ToList();
            // Finds the first name equal to the list's first element: index 0 for a non-empty
            // list, -1 for an empty one.
            TargetTextIndex = TextStyleList.FindIndex(ext => ext == TextStyleList.FirstOrDefault());
        }

        /// <summary>
        /// Shows the font file and text size of the style at TargetTextIndex when the target
        /// selection changes.
        /// </summary>
        private void TargetView_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var textStyle = TextExtensions[TargetTextIndex].TextStyle;
            TextProperties.Text = $"Font: {textStyle.FileName}\n" +
                                      $"Size: {textStyle.TextSize}\n";
        }

        /// <summary>
        /// Walks every block table record, layouts and block definitions alike, keeping MText and
        /// DBText whose style id is checked; the caller changes them inside its own transaction.
        /// </summary>
        private static (List<MText> mTexts, List<DBText> dbTexts) GetSelectedEntities(Database database)
        {
            var mTexts = new List<MText>();
            var dbTexts = new List<DBText>();

            // With nothing checked, selectedIds is empty and both returned lists stay empty.
            var selectedItems = TextExtensions.Where(ext => ext.IsSelected).ToList();
            var selectedIds = selectedItems.Select(ext => ext.TextStyleId).ToList();


            using (var bt = database.BlockTableId.GetObjectAs<BlockTable>(false, false, true))
            {
                foreach (var btrId in bt)
                {
                    var btr = btrId.GetObjectAs<BlockTableRecord>(false, false, true);
                    foreach (var ent in GetEntities(btr))
                    {
                        if (ent is MText mText)
                        {
                            if (selectedIds.Contains(mText.TextStyleId)) { mTexts.Add(mText); }
                        }

                        // DBText also matches subclasses such as AttributeDefinition, so attribute
                        // definitions using a checked style are converted too.
                        if (ent is DBText dbText)
                        {
                            if (selectedIds.Contains(dbText.TextStyleId)) { dbTexts.Add(dbText); }
                        }
                    }
                }
            }

            return (mTexts, dbTexts);
        }

        /// <summary>
        /// All style changes are committed together in one transaction, then the window closes.
        /// </summary>
        private void ConvertTextBtn(object sender, RoutedEventArgs e)
        {
            var document = Application.DocumentManager.MdiActiveDocument;
            var database = document.Database;
            var targetStyle = TextExtensions[TargetTextIndex].TextStyle;

            using (document.LockDocument())
            using (var tr = database.TransactionManager.StartTransaction())
            {
                var (texts, dbTexts) = GetSelectedEntities(database);

                // Apply new text style
                foreach (var text in texts)
                    text.TextStyleId = targetStyle.Id;
                foreach (var dbText in dbTexts)
                    dbText.TextStyleId = targetStyle.Id;

                tr.Commit();
            }

            Close();
        }

        /// <summary>
        /// Lazily yields each object TryGetObjectAs returns as an Entity, skipping null results.
        /// </summary>
        private static IEnumerable<Entity> GetEntities(BlockTableRecord btr)
        {
            foreach (var id in btr)
            {
                var ent = id.TryGetObjectAs<Entity>(true, true);
                if (ent != null)
                    yield return ent;
            }
        }

        private void SelectAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (TextExtension textExtension in TextExtensions)
            {
                textExtension.IsSelected = true;
            }
        }

        private void SelectNone_Checked(object sender, RoutedEventArgs e)
        {
            foreach (TextExtension textExtension in TextExtensions)
            {
                textExtension.IsSelected = false;
            }
        }

        /// <summary>
        /// Clears only the grid's row selection; IsSelected flags on the entries are left
        /// unchanged.
        /// </summary>
        private void Click_Click(object sender, RoutedEventArgs e)
        {
            FilterViewDt.UnselectAll();
        }

        private void Cancel_btn(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
