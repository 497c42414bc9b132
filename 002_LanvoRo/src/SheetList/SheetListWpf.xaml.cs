/*
 * Builds the sheet list for a multi-sheet CAD export: on load it gathers every non-template
 * drawing sheet from the view model's document, orders it by saved sort rules or by sheet number,
 * and wraps each sheet with its paper size in rows of the grid's bound collection. Sort rules
 * chosen in a separate dialog re-sort the same sheet list and rebuild the rows, while a JSON
 * memory file carries checked sheet numbers and arrangement across rebuilds and sessions. Rows can
 * be checked one by one, all at once, or by sheet set, and dragged into a new order. The rows left
 * in the view model when OK is pressed are what the caller receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LanvoRo.LanvoRoMessageBox;
using LanvoRo.Windows;
using Newtonsoft.Json;
using LanvoRo;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using LanvoRo.SheetList.SortSheetWd;
using LanvoRo.ThisApp;
using System.Threading.Tasks;
using LanvoRo.DataGridLib;
using System.Windows.Input;
using System.Windows.Media;

namespace LanvoRo.SheetList
{
    /// <summary>
    /// Interaction logic for SheetListWpf.xaml
    /// </summary>
    public partial class SheetListWpf : Window
    {
        /// <summary>
        /// Holds the document, sheet lists, sheet sets and arrangement flags that the window's
        /// bindings and every handler read and write.
        /// </summary>
        private readonly PribenexSheetsTo1DwgVm _vm;
        private ObservableCollection<ViewExtensionSheet> _fullViewExtension;
        /// <summary>
        /// Placed first in the paper size list so that list always offers an "all sizes" entry.
        /// </summary>
        private readonly string _all = "-All-";
        /// <summary>
        /// Shown in the rules label whenever sheets are in plain sheet-number order.
        /// </summary>
        private string _default = "-Default-";
        private string _empty = "-Empty-";
        /// <summary>
        /// Marks an unused rule slot, and such rules are dropped when rules are loaded or applied.
        /// </summary>
        private string _none = "<None>";
        private Parameter parameter = null;

        /// <summary>
        /// The press position and pressed row are shared by the press, move and drop handlers, so a
        /// drop always refers to the row last pressed.
        /// </summary>
        private System.Windows.Point _startPoint;
        private ViewExtensionSheet _sourceItem;

        public SheetListWpf(PribenexSheetsTo1DwgVm viewModel, bool multiLayouts = true)
        {
            InitializeComponent();
            
            // Set the DataContext
            DataContext = viewModel;
            _vm = viewModel;

            Icon = AppConfig.Instance.IconWindow;

            // A single-layout export has no horizontal or vertical choice, so the arrangement row
            // is hidden but still takes its space.
            if (!multiLayouts)
            {
                Arrangement.Visibility = ArrangementPanel.Visibility = Visibility.Hidden;
            }

            viewModel.PaperSizeList.Insert(0, _all);
            // Distinct removes a duplicate "-All-" if the list already had one, and a new list is
            // assigned rather than the old one changed in place.
            _vm.PaperSizeList = _vm.PaperSizeList.Distinct().ToList();

            
        }

        private async void SheetListWpf_OnLoaded(object sender, RoutedEventArgs e)
        {
            
            // The window finishes loading while LoadAllSheets shows its own waiting window over
            // it; a failure while collecting or sorting the sheets is shown.
            try { await LoadAllSheets(); }
            catch (Exception ex) { MyMsgBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

         private async void RuleBtn_OnClick(object sender, RoutedEventArgs e)
         {
            try
            {
                // Saves the current checks before the rows are cleared, so ReadJson can restore
                // them on the re-sorted rows.
                WriteJson();
                SortSheetsWindow sortWindow =
                    new SortSheetsWindow( _vm.AllSheetViews);
                sortWindow.Owner = this;

                var result = sortWindow.ShowDialog();

                ProgressWindow progressWindow = new ProgressWindow(false);
                progressWindow.Show();
                try
                {

                    // PopulateDataGrid only appends, so the old rows must go first or every sheet
                    // would appear twice.
                    _vm.AllViewsExtension.Clear();

                    // A cancelled dialog and an accepted dialog with no rules both fall back to
                    // sheet-number order.
                    if (result != true ||
                        !sortWindow.SelectedSortRules.Any())
                    {
                        
                        CurrentRules.Text = _default;
                        // Each run of digits is padded to ten places, so "A2" becomes
                        // "A0000000002" and "A10" becomes "A0000000010", and A2 comes before A10.
                        var sortedList = _vm.AllSheetViews
                            .OrderBy(
                                sheet =>
                                    Regex.Replace(sheet.SheetNumber, @"(\d+)",
                                        match => match.Value.PadLeft(10, '0')),
                                new AlphanumericComparer()).ToList();

                        await PopulateDataGrid(sortedList);
                        ReadJson();
                        progressWindow.Close();

                        return;
                    }

                    var rules = sortWindow.SelectedSortRules;
                    await LoadRules(rules);
                    ReadJson();
                }
                catch (Exception ex)
                {
                    MyMsgBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    progressWindow.Close();
                }
            }
            catch (Exception ex)
            {
                MyMsgBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
         }


        /// <summary>
        /// Sorts the sheets by the rules in order, with the first rule as the main key and each
        /// later rule breaking ties, then stores the result and rebuilds the rows.
        /// </summary>
        private async Task LoadRules(List<SortParameter> rules)
        {
            List<ViewSheet> sortedList = null;

            List<string> ruleNameList = new List<string>();
            
            // The sort reads sheet parameters, so it runs on the UI thread: the Revit API may be
            // called from no other.
            var comparer = new AlphanumericComparer();
            IOrderedEnumerable<ViewSheet> query = null;

            // The first rule is always the main key; only later rules are checked for the
            // <None> marker.
            var firstRule = rules[0];
            ruleNameList.Add(firstRule.ParamName);

            query = _vm.AllSheetViews
                .OrderBy(x => GetParamValue(x, firstRule), comparer);

            for (int i = 1; i < rules.Count; i++)
            {
                var rule = rules[i];

                if (rule.ParamName.Equals(_none))
                    continue;

                ruleNameList.Add(rule.ParamName);

                query = query.ThenBy(x => GetParamValue(x, rule), comparer);
            }

            // The ordered query is lazy, so ToList is what actually runs the sort.
            sortedList = query.ToList();

            // The label is a UI element, so it is set through its dispatcher; with rules "Sheet
            // Number" and "Sheet Name" it reads "Sheet Number > Sheet Name".
            CurrentRules.Dispatcher.Invoke(() =>
            {
                CurrentRules.Text = string.Join(" > ", ruleNameList);
            });
            
            // Later sorts start from this order, and the rule dialog is also opened with it.
            _vm.AllSheetViews = sortedList;

            await PopulateDataGrid(_vm.AllSheetViews);
        }

        /// <summary>
        /// Returns the text a rule sorts on: built-in rules read the parameter by its built-in id,
        /// others look it up by name.
        /// </summary>
        private string GetParamValue(ViewSheet sheet, SortParameter rule)
        {
            if (sheet == null) return "";

            Parameter p = null;
    
            if (rule.IsBuiltIn)
                p = sheet.get_Parameter(rule.Bip);
            else
                p = sheet.LookupParameter(rule.ParamName);

            // A missing or unset parameter yields an empty string, so the comparer always gets a
            // non-null key.
            if (p == null || !p.HasValue)
            {
                return ""; 
            }

            // The formatted value string is preferred and the raw string is only used when it is
            // null.
            return p.AsValueString() ?? p.AsString() ?? "";
        }

        

        
        /// <summary>
        /// Collects the sheets, applies the saved rules if any still match the document's
        /// parameters, and then restores saved checks and arrangement.
        /// </summary>
        private async Task LoadAllSheets()
        {
            LoadingWpf waitingWindow = new LoadingWpf();
            waitingWindow.Owner = this;

            try
            {
                waitingWindow.Show();

                _vm.AllViewsExtension = new ObservableCollection<ViewExtensionSheet>();
                
                // The collector and sort run on the UI thread, the only one the Revit API may be
                // called from, while the waiting window is up.
                _vm.AllSheetViews = new FilteredElementCollector(_vm.Doc)
                    .OfClass(typeof(ViewSheet))
                    .Cast<ViewSheet>()
                    .Where(v => v.IsTemplate == false && v.ViewType == ViewType.DrawingSheet)
                    .OrderBy(sheet => Regex.Replace(sheet.SheetNumber, @"(\d+)",
                        match => match.Value.PadLeft(10, '0')),
                        new AlphanumericComparer())
                    .ToList();

                // A null or empty result means no usable saved rules, so the sheets keep their
                // sheet-number order.
                var sortParameters = LoadSettingsForStatus();

                if (sortParameters == null || sortParameters.Count == 0)
                {
                    CurrentRules.Text = _default;
                    await PopulateDataGrid(_vm.AllSheetViews);
                }
                else
                {
                    await LoadRules(sortParameters);
                }

                // Runs after the rows exist, because saved checks are matched against the rows by
                // sheet number.
                ReadJson();
            }
            finally
            {
                // Closed in finally so a failure while collecting or sorting still removes the
                // waiting window.
                waitingWindow.Close();
            }
        }


        /// <summary>
        /// Wraps each sheet with its paper size, height and width and appends the rows to the bound
        /// collection in the given order.
        /// </summary>
        private async Task PopulateDataGrid(List<ViewSheet> allSheetViews)
        {
            var tempViewExtensions = new List<ViewExtensionSheet>();
            var tempPaperSizes = new List<string>();
    
            try
            {
                // The three lists in the result are read by the same index as allSheetViews, so
                // index i always describes sheet i.
                var paperSizeList = ViewTools.GetPaperSizeEachSheet(_vm.Doc, allSheetViews);

                for (int total = allSheetViews.Count, i = 0; i < total; i++)
                {
                    var v = allSheetViews[i];
                    var paperSize = paperSizeList.Item1[i];
                    var height = paperSizeList.Item2[i];
                    var width = paperSizeList.Item3[i];

                    var viewExtension = new ViewExtensionSheet(v, paperSize, height, width);
                    tempViewExtensions.Add(viewExtension);
                    tempPaperSizes.Add(paperSize);
            
                    // Yields to the UI thread once per sheet so the progress or waiting window
                    // keeps repainting during long lists.
                    await Task.Delay(1);
                }

                // Update collections once at the end, each paper size listed once
                _vm.PaperSizeList.AddRange(tempPaperSizes.Except(_vm.PaperSizeList).ToList());
        
                // Add all extensions at once
                foreach (var ext in tempViewExtensions)
                {
                    // Rows are appended only after every sheet is wrapped, so a failure part way
                    // adds no rows at all.
                    _vm.AllViewsExtension.Add(ext);
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user rather than thrown, so callers carry on with
                // whatever rows exist.
                MyMsgBox.Show(ex.Message, "LanvoRo Notification!", MessageBoxButton.OK, MessageBoxImage.None);
            }
        }
        

        /// <summary>
        /// Unchecking one row's box also unchecks every sheet in the view model's
        /// SelectedViewsExtension list.
        /// </summary>
        private void UnCheckedClick(object sender, RoutedEventArgs e)
        {
            // ToList forces the Select to run, which is what applies the assignment to each item.
            _vm.SelectedViewsExtension.Select(v => v.IsSelected = false).ToList();
        }

        private void CheckedClick(object sender, RoutedEventArgs e)
        {
            _vm.SelectedViewsExtension.Select(v => v.IsSelected = true).ToList();
        }


        /// <summary>
        /// Clears highlighted cells after a box is clicked so the next check acts only on rows
        /// chosen afresh.
        /// </summary>
        private void Click_Click(object sender, RoutedEventArgs e)
        {
            DataGridDWG.UnselectAllCells();
        }

        


        /// <summary>
        /// The memory file is written before the dialog closes so the next opening restores these
        /// choices.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            WriteJson();
            this.DialogResult = true;
        }

        private void SelectAll_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var viewExtensionSheet in _vm.AllViewsExtension)
            {
                viewExtensionSheet.IsSelected = true;
            }
        }

        private void SelectNone_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var viewExtensionSheet in _vm.AllViewsExtension)
            {
                viewExtensionSheet.IsSelected = false;
            }
        }
        
        /// <summary>
        /// Records the document title, the sheet numbers of checked rows and both arrangement flags
        /// in the sheet list memory file; any write failure is ignored.
        /// </summary>
        private void WriteJson()
        {
            try
            {
                // 1. Prepare the data object
                var sheetListClass = new SheetListClass();
                sheetListClass.DocTitle = _vm.Doc.Title;
                sheetListClass.SelectedSheets = _vm.AllViewsExtension.Where(sheet => sheet.IsSelected)
                    .Select(v => v.SheetNumber).ToList();
                sheetListClass.AlignHorizontal = _vm.AlignHorizontal;
                sheetListClass.AlignVertical = _vm.AlignVertical;
                string json = JsonConvert.SerializeObject(sheetListClass, Formatting.Indented);
               
                System.IO.File.WriteAllText(AppConfig.Instance.Paths.SheetListMemFile, json);

            }
            catch (Exception ) { }

        }

        /// <summary>
        /// Restores the arrangement on every call, but checked sheets only when the file was
        /// written for a document with the same title.
        /// </summary>
        public void ReadJson()
        {
            try
            {
                // 1. Read the Json string
                string jsonFromFile = System.IO.File.ReadAllText(AppConfig.Instance.Paths.SheetListMemFile);

                // 2. Deserialize back into your object
                var sheetListClass = JsonConvert.DeserializeObject<SheetListClass>(jsonFromFile);
                _vm.AlignHorizontal = sheetListClass.AlignHorizontal;
                _vm.AlignVertical = sheetListClass.AlignVertical;

                // Sheet numbers from another document would check unrelated sheets, so selection
                // restore stops here.
                if (_vm.Doc.Title != sheetListClass.DocTitle)
                {
                    return;
                }

                var savedSelectedSheets = sheetListClass.SelectedSheets;


                if (_vm.AllViewsExtension.Any())
                {
                    foreach (var allViewExtension in _vm.AllViewsExtension)
                    {
                        // Matching only sets checks and never clears one, so rows already checked
                        // stay checked.
                        if (savedSelectedSheets.Any(s => s.Equals(allViewExtension.SheetNumber)))
                        {
                            allViewExtension.IsSelected = true;
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds saved rules from the sort settings file by matching each one against the
        /// parameters found on the current sheets.
        /// </summary>
        private List<SortParameter> LoadSettingsForStatus()
        {
            string filePath = AppConfig.Instance.Paths.SortSettingsPath;
    
            if (!System.IO.File.Exists(filePath)) return null;

            try
            {
                string json = System.IO.File.ReadAllText(filePath);
                var config = JsonConvert.DeserializeObject<SortConfiguration>(json);
        
                if (config?.Rules == null) return null;

                var parameters = InitParametersClass.InitParameters(_vm.AllSheetViews);
                var list = new List<SortParameter>();
                // At most six rules are read; a rule whose parameter no longer exists on any sheet
                // is dropped rather than failing the load.
                for (int i = 0; i < config.Rules.Count && i < 6; i++)
                {
                    var rule = config.Rules[i];
                    // Built-in rules match on the numeric parameter id, and others on the exact
                    // parameter name.
                    var match = rule.IsBuiltIn
                        ? parameters.FirstOrDefault(p => p.IsBuiltIn && (long)p.Bip == rule.BipId)
                        : parameters.FirstOrDefault(p => !p.IsBuiltIn && p.ParamName == rule.ParamName);

                    if (match != null && match.ParamName != _none)
                        list.Add(match);
                }
                return list;
            }
            catch { return null; }
        }
        

        

        /// <summary>
        /// Only changes made while the drop-down is open are acted on, so a value set through the
        /// binding does not overwrite the user's checks.
        /// </summary>
        private void SheetSetControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!SheetSetControl.IsDropDownOpen)
                return;

            // Case 1: User selected the Uncheck All
            if (_vm.SelectedSheetSet == _vm.SheetSetList.LastOrDefault())
            {
                foreach (var s in _vm.AllViewsExtension)
                    s.IsSelected = false;
                return;
            }

            SelectBySheetSet();
        }
        
        private void SelectBySheetSet()
        {
            // The name list and ViewSheetSets are paired by index, so both must keep the same
            // order.
            var viewSheetSet = _vm.ViewSheetSets[_vm.SheetSetList.IndexOf(_vm.SelectedSheetSet)];
            var viewSetOrdered = viewSheetSet.Views;

            List<ViewExtensionSheet> selectedViews = new List<ViewExtensionSheet>();
            foreach (var item in viewSetOrdered)
            {
                if (item is ViewSheet s)
                {
                    // Sheets in the set that have no row give null here, which never matches a row
                    // below.
                    selectedViews.Add(_vm.AllViewsExtension.FirstOrDefault(sheet => sheet.ElementId == s.Id));
                }
            }
            
            // Every row is set, so checks from earlier choices are cleared and only the set's
            // sheets stay checked.
            foreach (var item in _vm.AllViewsExtension)
            {
                if (selectedViews.Contains(item))
                {
                    item.IsSelected = true;
                }
                else
                {
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Remembers where the grip was pressed and which row it belongs to, for the move handler's
        /// drag threshold.
        /// </summary>
        private void DragHandle_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
            var btn = sender as FrameworkElement;
            _sourceItem = btn?.DataContext as ViewExtensionSheet;
        }

        private void DragHandle_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _sourceItem != null)
            {
                System.Windows.Point mousePos = e.GetPosition(null);
                // A drag only begins after the pointer passes the system's minimum drag distance,
                // so a plain click on the grip does not start one.
                if (Math.Abs(mousePos.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(mousePos.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    DragDrop.DoDragDrop(sender as DependencyObject, _sourceItem, DragDropEffects.Move);
                }
            }
        }

        /// <summary>
        /// Moves the dragged row to the dropped-on row's position; dragging row 1 onto row 4 puts
        /// it at index 4 and shifts rows 2 to 4 up by one.
        /// </summary>
        private void DataGrid_Drop(object sender, DragEventArgs e)
        {
            var targetRow = GetDataGridRow(e.OriginalSource as DependencyObject);
            if (targetRow == null) return;
    
            var targetItem = targetRow.DataContext as ViewExtensionSheet;
            // A drop onto the same row, or with nothing remembered, changes nothing.
            if (_sourceItem != null && targetItem != null && _sourceItem != targetItem)
            {
                var collection = _vm.AllViewsExtension;
                int oldIndex = collection.IndexOf(_sourceItem);
                int newIndex = collection.IndexOf(targetItem);

                if (oldIndex != -1 && newIndex != -1)
                {
                    collection.Move(oldIndex, newIndex);
                    // The row and the grid both handle Drop; marking it handled keeps the bubbling
                    // drop from moving the row a second time.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree from the drop point and stops at the grid itself, so a drop on
        /// a header or empty area gives null.
        /// </summary>
        private DataGridRow GetDataGridRow(DependencyObject dep)
        {
            while (dep != null && !(dep is DataGridRow) && !(dep is DataGrid))
                dep = VisualTreeHelper.GetParent(dep);
            return dep as DataGridRow;
        }

        private static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject => child.GetParent<T>();

        /// <summary>
        /// Pressing anywhere on a row outside a check box starts a drag at once, with no distance
        /// threshold.
        /// </summary>
        private void DataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 1. Check if the click was on a ToggleButton or inside one
            var originalSource = e.OriginalSource as DependencyObject;
            // Clicks on a ToggleButton, or inside one found by FindVisualParent, are left alone so
            // the check box still toggles.
            if (originalSource is System.Windows.Controls.Primitives.ToggleButton || 
                FindVisualParent<System.Windows.Controls.Primitives.ToggleButton>(originalSource) != null)
            {
                return; // Let the Checkbox handle its own click
            }

            // 2. Otherwise, if the user clicked anywhere else on the row, start the drag
            var row = sender as DataGridRow;
            if (row != null)
            {
                _sourceItem = row.DataContext as ViewExtensionSheet;
                if (_sourceItem != null)
                {
                    // DoDragDrop blocks until the drop ends, and Handled stops the grid's own row
                    // selection for this press.
                    DragDrop.DoDragDrop(row, _sourceItem, DragDropEffects.Move);
                    e.Handled = true; // Prevents selection box or other standard behaviors
                }
            }
        }
    }
    
    
    
    
}
