/*
 * Shows a dialog inside AutoCAD that lists the drawing's dimension styles. The user ticks source
 * styles and picks one target style, and every dimension that uses a ticked style is moved to the
 * target. BuildDimList fills the static DimExtensions collection from the style table when the
 * window is built, and the select handlers change IsSelected on those same entries. ConvertDimsBtn
 * then reads the ticks and TargetDimIndex, collects the matching dimensions through
 * GetSelectedEntities and GetEntities, and reassigns them inside one locked transaction.
 * DimExtensions and TargetDimIndex are static, so they are shared across windows and rebuilt
 * whenever a new one is constructed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

using LanvoRo.Lib;
using LanvoRo.Support;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LanvoRo.ConvertEntity
{
    /// <summary>
    /// Interaction logic for ConvertDims.xaml
    /// </summary>
    public partial class ConvertDims : Window
    {
        public List<string> DimStyleList { get; set; }
        /// <summary>
        /// Index of the target style, shared by the selection handler and ConvertDimsBtn. It is
        /// valid for DimExtensions and DimStyleList alike because both lists are built in the same
        /// sorted order.
        /// </summary>
        public static int TargetDimIndex { get; set; } 
        public static ObservableCollection<DimExtension> DimExtensions { get; set; } = new ObservableCollection<DimExtension>();

        public ConvertDims()
        {
            InitializeComponent();
            // The window is its own binding source, so the XAML resolves DimStyleList and the
            // other properties against this instance.
            DataContext = this;
            Icon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Path.Combine(AppConfig.Instance.ImageFolder, "About.ico"))); // Set the icon of the window

            SetupLanguage();
            BuildDimList();
        }

        void SetupLanguage()
        {
            this.Title = LanvoRo.Localization.TranslationManager.Translate("Dim_WinTitle", "CONVERT DIMS");
            lblGuidePick.Text = LanvoRo.Localization.TranslationManager.Translate("Dim_GuidePick", "Pick all elements with selected dim styles:");
            lblConvertTo.Text = LanvoRo.Localization.TranslationManager.Translate("Dim_LblConvertTo", "Convert to...");
            MultiSelect.Content = LanvoRo.Localization.TranslationManager.Translate("Dim_ColHeader", "Dimension Styles");
            
            btnOK.Content = LanvoRo.Localization.TranslationManager.Translate("Common_BtnOK", "OK");
            btnCancel.Content = LanvoRo.Localization.TranslationManager.Translate("Common_BtnCancel", "CANCEL");
        }

        void BuildDimList()
        {
            DimExtensions = new ObservableCollection<DimExtension>();
            Database database = Application.DocumentManager.MdiActiveDocument.Database;
            
            // The active document is locked while the style table is read inside a transaction.
            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    using (var dimStyleTable = database.DimStyleTableId.OpenAs<DimStyleTable>(true, true, true))
                    {
                        foreach (ObjectId objectId in dimStyleTable)
                        {
                            var dimStyle = objectId.GetObjectAs<DimStyleTableRecord>(true, false, true);
                            DimExtensions.Add(new DimExtension(dimStyle));
                        }
                    }

                    transaction.Commit();
                }
            }
            // This gives a natural sort: each run of digits is left-padded to 10 characters before
            // comparing. For example, "Dim 2" becomes "Dim 0000000002", which sorts before "Dim
            // 0000000010", so "Dim 2" comes ahead of "Dim 10".
            DimExtensions = new ObservableCollection<DimExtension>(DimExtensions
                .OrderBy(s => Regex.Replace(s.FullName, @"(\d+)", match => match.Value.PadLeft(10, '0'))));
            DimStyleList = DimExtensions.Select(ext => ext.FullName).ToList();
            // This compares against the first name, so the result is 0 whenever the list has
            // entries, even with duplicate names. It is -1 when the drawing has no styles.
            TargetDimIndex = DimStyleList.FindIndex(ext => ext == DimStyleList.FirstOrDefault());
        }

        private void TargetView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shows the scale of the style at TargetDimIndex, the same entry ConvertDimsBtn later
            // applies.
            var dimStyle = DimExtensions[TargetDimIndex].DimStyle;
            this.DimProperties.Text = $"Scale: {dimStyle.Dimscale}";
        }

        static List<Dimension> GetSelectedEntities(Database database)
        {
            var result = new List<Dimension>();
            // Only ticked styles count as sources. With nothing ticked, the result is empty and
            // the conversion changes no dimensions.
            List<DimExtension> dimExts = DimExtensions.Where(ext => ext.IsSelected).ToList();
            List<ObjectId> selectedDimStyleIds = dimExts.Select(ext => ext.DimStyleId).ToList();

            using (BlockTable blockTable = database.BlockTableId.GetObjectAs<BlockTable>(false, false, true))
            {
                foreach (ObjectId blockId in blockTable)
                {
                    // Walks every block table record, not only model space, so dimensions in
                    // layouts and inside block definitions are converted too.
                    foreach (Entity entity in GetEntities(blockId.GetObjectAs<BlockTableRecord>(false, false, true)))
                    {
                        if (entity is Dimension dimension)
                        {
                            if (selectedDimStyleIds.Contains(dimension.DimensionStyle))
                            {
                                result.Add(dimension);
                            }
                        }
                    }
                }
            }
            return result;
        }

        private void ConvertDimsBtn(object sender, RoutedEventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database database = doc.Database;
            // The target is taken before the transaction starts, from the list built when the
            // window opened.
            var dimStyle = DimExtensions[TargetDimIndex].DimStyle;

            using (doc.LockDocument())
            {
                using (Transaction tr = database.TransactionManager.StartTransaction())
                {
                    List<Dimension> dimensions = GetSelectedEntities(database);
                    foreach (var dim in dimensions)
                    {
                        dim.DimensionStyle = dimStyle.Id;
                    }
                    // All reassignments are committed together. If an exception occurs before this
                    // line, the uncommitted transaction is disposed and none of the dimensions
                    // change.
                    tr.Commit();
                }
            }
            this.Close();
        }

        // Get list of entity in a BTR
        static System.Collections.Generic.IEnumerable<Entity> GetEntities(BlockTableRecord btr)
        {
            foreach (ObjectId objectId in btr)
            {
                // Objects that come back null are skipped, so callers only ever receive entities.
                Entity? ent = objectId.TryGetObjectAs<Entity>(true, true);
                if (ent != null)
                    yield return ent;
            }
        }

        private void SelectAll_Checked(object sender, RoutedEventArgs e)
        {
            // Ticks every style as a source, including the target style itself. Dimensions that
            // already use the target are then reassigned to the same style.
            foreach (DimExtension ext in DimExtensions)
            {
                ext.IsSelected = true;
            }
        }

        private void SelectNone_Checked(object sender, RoutedEventArgs e)
        {
            foreach (DimExtension ext in DimExtensions)
            {
                ext.IsSelected = false;
            }
        }

        private void Click_Click(object sender, RoutedEventArgs e)
        {
            FilterViewDt.UnselectAll();
        }

        // Xu ly khi nguoi dung click vao nut Cancel
        private void Cancel_btn(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
