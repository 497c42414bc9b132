/*
 * Runs a dialog of six cascading dropdowns that pick up to six sort parameters in priority order.
 * The constructor builds the parameter list, fills every dropdown, restores the last saved choices
 * from a JSON file, and then enables or disables each dropdown based on the one before it. That
 * order matters because restored choices must exist in the lists before the cascade is checked.
 * Changing any dropdown reruns the cascade, guarded by _isUpdating. OK collects the chosen
 * parameters into SelectedSortRules and saves all six slots back to the JSON file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using LanvoRo.ThisApp;
using Newtonsoft.Json;

namespace LanvoRo.SheetList.SortSheetWd
{
    public partial class SortSheetsWindow : Window
    {
        public List<SortParameter> SelectedSortRules { get; private set; }
        private List<SortParameter> _availableParams { get; }
        private readonly List<ComboBox> _sortCombos;
        private string _none = "<None>";
        private bool _isUpdating = false; // Prevents infinite loop during UI toggling

        /// <summary>
        /// LoadSettings and SaveSettings share this JSON file; its path comes from AppConfig.
        /// </summary>
        private readonly string _configPath = AppConfig.Instance.Paths.SortSettingsPath;
        public SortSheetsWindow(List<ViewSheet> allSheetViews)
        {
            InitializeComponent();

            // 1. Iterate through allSheetViews and extract valid parameters
            _availableParams = InitParametersClass.InitParameters(allSheetViews);

            // 2. Bind to UI and Set Defaults
            _sortCombos = new List<ComboBox>
            {
                cbSort1, cbSort2, cbSort3, cbSort4, cbSort5, cbSort6
            };
            // PopulateComboBoxes must run first, because LoadSettings selects items from each
            // ItemsSource. The SelectionChanged handlers it attaches also rerun the cascade as
            // each saved choice is applied.
            PopulateComboBoxes();
            LoadSettings();
            UpdateCascadingState();           

           
        }

        private void OnSortSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedItem inside UpdateCascadingState raises SelectionChanged again, and
            // this flag makes those nested events return at once.
            if (_isUpdating) return;
            UpdateCascadingState();
        }

        /// <summary>
        /// Evaluates the dropdowns sequentially. If a dropdown is "<None>", 
        /// it disables and clears all subsequent dropdowns.
        /// </summary>
        private void UpdateCascadingState()
        {
            _isUpdating = true;
            try
            {
                // The loop stops at Count - 1 because each pass sets the combo after the current
                // one. Example: if cbSort2 is <None>, cbSort3 is disabled and reset, so cbSort3 is
                // <None> when its own pass disables cbSort4, and so on through cbSort6.
                for (int i = 0; i < _sortCombos.Count - 1; i++)
                {
                    var currentCombo = _sortCombos[i];
                    var nextCombo = _sortCombos[i + 1];
                    var selectedParam = currentCombo.SelectedItem as SortParameter;

                    // If current is <None> or empty, disable the next combo
                    bool isCurrentNone = selectedParam == null || selectedParam.ParamName == _none;

                    // The first dropdown is never disabled; only the dropdowns after an unset one
                    // are.
                    if (isCurrentNone)
                    {
                        nextCombo.IsEnabled = false;
                        // Reset next combo to <None> so it doesn't hold a hidden sort state
                        nextCombo.SelectedItem = _availableParams.FirstOrDefault(p => p.ParamName == _none);
                    }
                    else
                    {
                        nextCombo.IsEnabled = true;
                    }
                }
            }
            finally
            {
                _isUpdating = false;
            }
        }

        //Setup and Populate Dropdowns
        private void PopulateComboBoxes()
        {
            var combos = new List<ComboBox>() { cbSort1, cbSort2, cbSort3, cbSort4, cbSort5, cbSort6 };

            foreach (var cb in combos)
            {
                cb.ItemsSource = _availableParams;
                cb.DisplayMemberPath = "ParamName";
                // Each dropdown starts on the <None> entry. If the list has no such entry, the
                // selection stays null, which the cascade also treats as <None>.
                cb.SelectedItem = _availableParams.FirstOrDefault(p => p.ParamName == _none);

                // Attach the event handler here for all 6 comboboxes
                cb.SelectionChanged += OnSortSelectionChanged;
            }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            SelectedSortRules = new List<SortParameter>();
            var combos = new List<ComboBox>() { cbSort1, cbSort2, cbSort3, cbSort4, cbSort5, cbSort6 };

            foreach (var cb in combos)
            {
                // The cascade resets everything after the first <None>, so the chosen rules form
                // an unbroken run starting at cbSort1, in priority order.
                if (cb.SelectedItem is SortParameter selectedParam && selectedParam.ParamName != _none)
                {
                    SelectedSortRules.Add(selectedParam);
                }
            }

            // Save the settings to JSON before closing
            SaveSettings();

            // Setting DialogResult ends ShowDialog with true; after Cancel, SelectedSortRules
            // stays null.
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void SaveSettings()
        {
            try
            {
                var config = new SortConfiguration();
                var combos = new List<ComboBox> { cbSort1, cbSort2, cbSort3, cbSort4, cbSort5, cbSort6 };

                foreach (var cb in combos)
                {
                    // All six slots are saved, <None> included, so each saved rule keeps its
                    // position and LoadSettings can map rule i back to dropdown i.
                    if (cb.SelectedItem is SortParameter param)
                    {
                        // Bip is stored as its numeric value; LoadSettings later matches built-in
                        // parameters by this number and custom ones by name.
                        config.Rules.Add(new SortConfigItem
                        {
                            ParamName = param.ParamName,
                            IsBuiltIn = param.IsBuiltIn,
                            BipId = (long)param.Bip
                        });
                    }
                }

                string json = JsonConvert.SerializeObject(config, Formatting.Indented);
                // Any serialize or write exception is caught and ignored, and BtnOK_Click still
                // closes the dialog with true.
                File.WriteAllText(_configPath, json);
            }
            catch (Exception) 
            {
            }
        }

        private void LoadSettings()
        {
            if (!File.Exists(_configPath))
                return; // Exit if no saved settings exist

            try
            {
                string json = File.ReadAllText(_configPath);
                var config = JsonConvert.DeserializeObject<SortConfiguration>(json);

                // An empty file deserializes to null, which leaves every dropdown on its default.
                if (config == null || config.Rules == null)
                    return;

                var combos = new List<ComboBox> { cbSort1, cbSort2, cbSort3, cbSort4, cbSort5, cbSort6 };

                // Match saved rules to the available dropdown items
                for (int i = 0; i < combos.Count; i++)
                {
                    // Saved rules beyond six are ignored, and dropdowns without a saved rule keep
                    // <None>.
                    if (i < config.Rules.Count)
                    {
                        var rule = config.Rules[i];
                        var cb = combos[i];

                        SortParameter matchedParam = null;

                        // A saved parameter that is not in this document's list leaves its
                        // dropdown unchanged.
                        if (rule.IsBuiltIn)
                        {
                            matchedParam = _availableParams.FirstOrDefault(p => p.IsBuiltIn && (long)p.Bip == rule.BipId);
                        }
                        else
                        {
                            matchedParam = _availableParams.FirstOrDefault(p => !p.IsBuiltIn && p.ParamName == rule.ParamName);
                        }

                        if (matchedParam != null)
                        {
                            cb.SelectedItem = matchedParam;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Handle corrupt JSON or parsing errors silently
            }
        }


    }
}
